/*
 * Converts a Maya date entered in the view into a Western calendar date. The Find button takes one
 * of two paths. If all five Long Count boxes are blank, it searches a year range for every day
 * that matches the selected Tzolk'in and Haab' pair, stepping one Calendar Round at a time.
 * Otherwise it turns the Long Count into a day count, shows that day's date and sets the Tzolk'in
 * and Haab' selectors to the same day. Both paths add one correlation constant to reach a Julian
 * Day Number and share the static Gregorian and Julian converters; input errors are reported
 * through ShowMessageAsync.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Media;
using System;
using System.Collections.Generic;

namespace SunStone_CrossPlatform.Views
{
    public partial class MayaToWesternView : UserControl
    {
        /// <summary>
        /// Julian Day Number that Long Count day zero maps to; both paths add a day count to it.
        /// </summary>
        private const long GMT_CORRELATION = 584283L;
        /// <summary>
        /// Length of the Calendar Round, 52 × 365 = 18980, the least common multiple of the 260-day
        /// Tzolk'in and the 365-day Haab', so any Tzolk'in and Haab' pair repeats exactly every
        /// 18980 days.
        /// </summary>
        private const long CALENDAR_ROUND_DAYS = 18980L;

        public MayaToWesternView()
        {
            InitializeComponent();

            // The check boxes draw their own box; the view's style shows the tick when checked.
            SearchFromBceCheckBox.Template = CreateCheckTemplate();
            SearchToBceCheckBox.Template = CreateCheckTemplate();
            DisplayJulianDateCheckBox.Template = CreateCheckTemplate();
        }

        /// <summary>
        /// Builds a template that lays out the tick box and the check box's content side by side
        /// with 8 pixels between them; a fresh template is built for each of the three check boxes.
        /// </summary>
        private static FuncControlTemplate CreateCheckTemplate()
        {
            return new FuncControlTemplate((control, scope) =>
            {
                var root = new StackPanel
                {
                    Orientation = Avalonia.Layout.Orientation.Horizontal,
                    Spacing = 8
                };

                var box = BuildCheckMarkBox(scope);

                // The box hides the tick as a local value, which outranks any style, so it is
                // hidden at template priority instead.
                box.Child?.ClearValue(Visual.IsVisibleProperty);
                box.Child?.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);
                root.Children.Add(box);

                var presenter = new ContentPresenter
                {
                    VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
                };
                // Template binding lets the presenter show whatever Content the templated check
                // box holds, so the label text set in markup still appears.
                presenter[!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty);
                root.Children.Add(presenter);

                return root;
            });
        }

        /// <summary>
        /// Under a single-view lifetime the whole view is replaced with a new MainView; on desktop
        /// the window hosting this view is closed instead.
        /// </summary>
        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            if (Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.ISingleViewApplicationLifetime lifetime)
            {
                lifetime.MainView = new MainView();
            }
            else if (TopLevel.GetTopLevel(this) is Window window)
            {
                window.Close();
            }
        }

        private async void FindWesternDateButton_Click(object? sender, RoutedEventArgs e)
        {
            // ---------- LONG COUNT ----------
            if (string.IsNullOrWhiteSpace(BaktunTextBox.Text) &&
                string.IsNullOrWhiteSpace(KatunTextBox.Text) &&
                string.IsNullOrWhiteSpace(TunTextBox.Text) &&
                string.IsNullOrWhiteSpace(UinalTextBox.Text) &&
                string.IsNullOrWhiteSpace(KinTextBox.Text))
            {
                // The Calendar Round search needs all four selections; SelectedIndex is -1 while
                // nothing is chosen.
                if (TzolkinNumberComboBox.SelectedIndex == -1 ||
                    TzolkinNameComboBox.SelectedIndex == -1 ||
                    HaabDayComboBox.SelectedIndex == -1 ||
                    HaabMonthComboBox.SelectedIndex == -1)
                {
                    await ShowMessageAsync("Incomplete Maya Date",
                        "Please select a complete Tzolk'in and Haab' date.");

                    return;
                }

                // ---------- Tzolk'in ----------
                int tzolkinNumber = TzolkinNumberComboBox.SelectedIndex + 1;
                // Name and Haab' indices are used zero-based as they stand, while the Tzolk'in
                // number list starts at 1, hence the + 1 above.
                int tzolkinName = TzolkinNameComboBox.SelectedIndex;

                // ---------- Haab' ----------
                int haabDay = HaabDayComboBox.SelectedIndex;
                int haabMonth = HaabMonthComboBox.SelectedIndex;

                // Index 18 is the five-day Wayeb', so day indices 5 to 19 don't exist there.
                if (haabMonth == 18 && haabDay > 4)
                {
                    await ShowMessageAsync("Invalid Haab' Date",
                        "Wayeb' contains only days 0 through 4.");

                    return;
                }

                if (!long.TryParse(
                    SearchFromYearTextBox.Text,
                    out long searchFromYear)
                    || searchFromYear < 1)
                {
                    await ShowMessageAsync(
                        "Invalid Search Range",
                        "Please enter a valid beginning year greater than zero.");

                    return;
                }

                if (!long.TryParse(
                    SearchToYearTextBox.Text,
                    out long searchToYear)
                    || searchToYear < 1)
                {
                    await ShowMessageAsync(
                        "Invalid Search Range",
                        "Please enter a valid ending year greater than zero.");

                    return;
                }

                // BCE years become astronomical years, so 1 BCE is 0 and 10 BCE is -9; this lets
                // the converters work on one continuous year line.
                long startYear =
                    SearchFromBceCheckBox.IsChecked == true
                        ? 1 - searchFromYear
                        : searchFromYear;

                long endYear =
                    SearchToBceCheckBox.IsChecked == true
                        ? 1 - searchToYear
                        : searchToYear;

                if (startYear > endYear)
                {
                    await ShowMessageAsync(
                        "Invalid Search Range",
                        "The beginning of the search range must occur before the ending.");

                    return;
                }

                // The range bounds are always taken from Gregorian January 1 and December 31,
                // whichever calendar is chosen for display.
                long rangeStartJdn =
                    GregorianToJDN(startYear, 1, 1);

                long rangeEndJdn =
                    GregorianToJDN(endYear, 12, 31);

                var matchingDates =
                    new List<string>();

                // Position of the day within the 365-day Haab', from 0 to 364; for example, month
                // 3 day 7 gives 67, and Wayeb' day 2 gives 362.
                int haabDayNumber =
                    haabMonth == 18
                        ? 360 + haabDay
                        : haabMonth * 20 + haabDay;

                // ---------- Find FIRST occurrence in one Calendar Round ----------
                long firstMatchingCount = -1;

                // Scans one full Calendar Round from Long Count day zero, using the same offsets
                // as the Long Count path below. Because the pattern repeats every 18980 days, a
                // pair that can occur at all is found exactly once here.
                for (
                    long count = 0;
                    count < CALENDAR_ROUND_DAYS;
                    count++)
                {
                    int currentTzolkinNumber =
                        (int)((count + 3) % 13) + 1;

                    int currentTzolkinName =
                        (int)((count + 19) % 20);

                    int currentHaabDay =
                        (int)((count + 348) % 365);

                    if (currentTzolkinNumber == tzolkinNumber &&
                        currentTzolkinName == tzolkinName &&
                        currentHaabDay == haabDayNumber)
                    {
                        firstMatchingCount = count;
                        break;
                    }
                }

                // Some pairs never occur together, because Tzolk'in names and Haab' day positions
                // only meet in fixed combinations, so the scan can finish without a match.
                if (firstMatchingCount == -1)
                {
                    WesternDateResultText.Text =
                        "No valid Calendar Round date matches the selected Tzolk'in and Haab' combination.";

                    return;
                }

                // Gregorian correlation
                long firstMatchingJdn =
                    GMT_CORRELATION + firstMatchingCount;

                // Move forward/backward to nearest occurrence
                // relative to the selected range
                while (
                    firstMatchingJdn <
                    rangeStartJdn)
                {
                    firstMatchingJdn +=
                        CALENDAR_ROUND_DAYS;
                }

                while (
                    firstMatchingJdn -
                    CALENDAR_ROUND_DAYS >=
                    rangeStartJdn)
                {
                    firstMatchingJdn -=
                        CALENDAR_ROUND_DAYS;
                }

                // ---------- Search through requested range ----------
                for (
                    long jdn = firstMatchingJdn;
                    jdn <= rangeEndJdn;
                    jdn += CALENDAR_ROUND_DAYS)
                {
                    long year;
                    int month;
                    int day;

                    // The check box changes only how each day is written; the day numbers searched
                    // stay the same.
                    if (
                        DisplayJulianDateCheckBox.IsChecked == true)
                    {
                        JDNToJulian(
                            jdn,
                            out year,
                            out month,
                            out day);
                    }
                    else
                    {
                        JDNToGregorian(
                            jdn,
                            out year,
                            out month,
                            out day);
                    }

                    long displayYear;
                    string era;

                    // Converts astronomical years back to BCE numbering: year 0 shows as 1 BCE and
                    // -9 as 10 BCE.
                    if (year <= 0)
                    {
                        displayYear = 1 - year;
                        era = "BCE";
                    }
                    else
                    {
                        displayYear = year;
                        era = "CE";
                    }

                    // Index 0 is left empty so the 1-based month from the converters indexes the
                    // name directly.
                    string[] monthNames =
                    {
                        "",
                        "January",
                        "February",
                        "March",
                        "April",
                        "May",
                        "June",
                        "July",
                        "August",
                        "September",
                        "October",
                        "November",
                        "December"
                    };

                    string dateText =
                        monthNames[month] +
                        " " +
                        day +
                        ", " +
                        displayYear +
                        " " +
                        era;

                    matchingDates.Add(dateText);
                }

                // The list is empty when the range holds no occurrence, for instance a range
                // shorter than 52 years that falls between two matches.
                if (matchingDates.Count == 0)
                {
                    WesternDateResultText.Text =
                        "No matching dates were found within the requested range.";
                }
                else
                {
                    WesternDateResultText.Text =
                        string.Join(
                            Environment.NewLine,
                            matchingDates);
                }

                return;
            }

            // This path is reached when any Long Count box holds text, and then all five must
            // parse; a blank box among filled ones fails here.
            if (!long.TryParse(BaktunTextBox.Text, out long baktun) ||
                !long.TryParse(KatunTextBox.Text, out long katun) ||
                !long.TryParse(TunTextBox.Text, out long tun) ||
                !long.TryParse(UinalTextBox.Text, out long uinal) ||
                !long.TryParse(KinTextBox.Text, out long kin))
            {
                await ShowMessageAsync(
                    "Invalid Long Count",
                    "Please enter a complete Long Count using numbers only.");

                return;
            }

            // Uinal stops at 17 because 18 uinal make one tun; baktun has no upper bound here.
            if (baktun < 0 ||
                katun < 0 || katun > 19 ||
                tun < 0 || tun > 19 ||
                uinal < 0 || uinal > 17 ||
                kin < 0 || kin > 19)
            {
                await ShowMessageAsync(
                    "Invalid Long Count",
                    "Please enter a valid Long Count.\n\n" +
                    "Baktun: 0 or greater\n" +
                    "Katun: 0–19\n" +
                    "Tun: 0–19\n" +
                    "Uinal: 0–17\n" +
                    "Kin: 0–19");

                return;
            }

            // Place values are 1, 20, 360, 7200 and 144000 days. For example, 9.12.11.5.18 gives
            // 1296000 + 86400 + 3960 + 100 + 18 = 1386478 days.
            long daysSinceLongCountZero =
                baktun * 144000L +
                katun * 7200L +
                tun * 360L +
                uinal * 20L +
                kin;

            long longCountJdn =
                GMT_CORRELATION + daysSinceLongCountZero;

            long resultYear;
            int resultMonth;
            int resultDay;

            if (DisplayJulianDateCheckBox.IsChecked == true)
            {
                JDNToJulian(
                    longCountJdn,
                    out resultYear,
                    out resultMonth,
                    out resultDay);
            }
            else
            {
                JDNToGregorian(
                    longCountJdn,
                    out resultYear,
                    out resultMonth,
                    out resultDay);
            }

            string[] monthsResult =
            {
                "",
                "January",
                "February",
                "March",
                "April",
                "May",
                "June",
                "July",
                "August",
                "September",
                "October",
                "November",
                "December"
            };

            long displayYearResult;
            string eraResult;

            if (resultYear <= 0)
            {
                displayYearResult =
                    1 - resultYear;

                eraResult = "BCE";
            }
            else
            {
                displayYearResult =
                    resultYear;

                eraResult = "CE";
            }

            // The result is written in the same "Month D, Y ERA" form as each line of the Calendar
            // Round search.
            WesternDateResultText.Text =
                monthsResult[resultMonth] +
                " " +
                resultDay +
                ", " +
                displayYearResult +
                " " +
                eraResult;

            // Same offsets as the Calendar Round search. Day 0 gives (0 + 3) % 13 + 1 = 4, name
            // index 19, and Haab' day 348 = 17 × 20 + 8. daysSinceLongCountZero is never negative
            // here, so % gives nonnegative results.
            long currentTzolkinNumberCalculation =
                (daysSinceLongCountZero + 3L) % 13L + 1L;

            // For example, Long Count 0.0.0.1.0, which is 20 days, gives Tzolk'in number (23 % 13)
            // + 1 = 11, name index 39 % 20 = 19 and Haab' day 368 % 365 = 3.
            int currentTzolkinNameCalculation =
                (int)((daysSinceLongCountZero + 19L) % 20L);

            long haabDayNumberCalculation =
                (daysSinceLongCountZero + 348L) % 365L;

            int haabMonthNumberCalculation;
            long haabDayCalculation;

            // Haab' days 360 to 364 belong to Wayeb', index 18, with days 0 to 4; otherwise there
            // are 20 days per month, so day 191 is month 9 day 11.
            if (haabDayNumberCalculation >= 360)
            {
                haabMonthNumberCalculation = 18;
                haabDayCalculation =
                    haabDayNumberCalculation - 360;
            }
            else
            {
                haabMonthNumberCalculation =
                    (int)(haabDayNumberCalculation / 20);

                haabDayCalculation =
                    haabDayNumberCalculation % 20;
            }

            // Filling the selectors from the Long Count keeps both inputs on the same day; the
            // Tzolk'in number list is 1-based, so 1 is subtracted.
            TzolkinNumberComboBox.SelectedIndex =
                (int)currentTzolkinNumberCalculation - 1;

            TzolkinNameComboBox.SelectedIndex =
                currentTzolkinNameCalculation;

            HaabDayComboBox.SelectedIndex =
                (int)haabDayCalculation;

            HaabMonthComboBox.SelectedIndex =
                haabMonthNumberCalculation;
        }

        /// <summary>
        /// Converts a Julian Day Number to a proleptic Gregorian date, with the year in
        /// astronomical numbering (0 = 1 BCE). The cycle counts divide with FloorDivide, so day
        /// numbers before 4800 BCE, where a is negative, still round down.
        /// </summary>
        private static void JDNToGregorian(
            long jdn,
            out long year,
            out int month,
            out int day)
        {
            // Counts days from an epoch with March as the first month of the year, so the leap day
            // falls at the end of each counted year. b is the count of whole centuries, and c is
            // the day within the current century.
            long a = jdn + 32044;
            long b = FloorDivide(4 * a + 3, 146097);
            long c = a - FloorDivide(146097 * b, 4);
            // c lies between 0 and 146096 after the floored step, so plain division is enough from
            // here on: d is the year within the century, e the day since March 1, and m the month
            // counted from March, 0 to 11.
            long d = (4 * c + 3) / 1461;
            long e = c - 1461 * d / 4;
            // For example, JDN 2451545 gives b = 67, c = 36465, d = 99, e = 306 and m = 10, which
            // yields January 1, 2000.
            long m = (5 * e + 2) / 153;

            day =
                (int)(e - (153 * m + 2) / 5 + 1);

            // m values 10 and 11 are January and February, so m / 10 equals 1 for them; it maps
            // them to months 1 and 2 and, in the year formula, moves them into the next year.
            month =
                (int)(m + 3 - 12 * (m / 10));

            year =
                100 * b + d - 4800 + m / 10;
        }


        /// <summary>
        /// Converts a Julian Day Number to a proleptic Julian calendar date with an astronomical
        /// year, in the same March-based way as JDNToGregorian but with a single 1461-day four-year
        /// cycle and no century rule. c is the year counted from the epoch and d the day since
        /// March 1.
        /// </summary>
        private static void JDNToJulian(
            long jdn,
            out long year,
            out int month,
            out int day)
        {
            long b = jdn + 32082;
            // FloorDivide keeps c correct when b is negative, so d stays between 0 and 365 for the
            // plain divisions that follow.
            long c = FloorDivide(4 * b + 3, 1461);
            long d = b - FloorDivide(1461 * c, 4);
            long m = (5 * d + 2) / 153;

            day =
                (int)(d - (153 * m + 2) / 5 + 1);

            month =
                (int)(m + 3 - 12 * (m / 10));

            year =
                c - 4800 + m / 10;
        }


        /// <summary>
        /// Proleptic Gregorian date to Julian Day Number, taking an astronomical year; this is the
        /// inverse of JDNToGregorian.
        /// </summary>
        private static long GregorianToJDN(
            long year,
            int month,
            int day)
        {
            // a is 1 for January and February and 0 otherwise, which counts those two months as
            // months 10 and 11 of the previous March-based year.
            long a = (14 - month) / 12;
            long y = year + 4800 - a;
            long m = month + 12 * a - 3;

            // The 4800-year offset keeps y positive for years back to -4799; earlier years make it
            // negative, so the leap-year divisions use FloorDivide to round down.
            return
                day +
                (153 * m + 2) / 5 +
                365 * y +
                FloorDivide(y, 4) -
                FloorDivide(y, 100) +
                FloorDivide(y, 400) -
                32045;
        }

        /// <summary>
        /// Integer division rounded down, where C#'s own division rounds negative quotients toward
        /// zero. The divisor is always positive.
        /// </summary>
        private static long FloorDivide(long dividend, long divisor)
        {
            // For example, -7 divided by 4 gives quotient -1 and remainder -3 from DivRem, so 1 is
            // subtracted to give -2; for 7 divided by 4 the remainder is 3 and the quotient 1
            // stays.
            return Math.DivRem(dividend, divisor, out long remainder) - (remainder < 0 ? 1 : 0);
        }

        private async System.Threading.Tasks.Task ShowMessageAsync(string title, string message)
        {
            // With no desktop window as owner, for instance under a single-view lifetime, the
            // message opens in a flyout over the view instead.
            if (TopLevel.GetTopLevel(this) is not Window parentWindow)
            {
                // The flyout returns at once without waiting to be dismissed, unlike the dialog
                // path below; callers return right after awaiting either way.
                FlyoutBase.SetAttachedFlyout(this, new Flyout
                {
                    Placement = PlacementMode.Center,
                    Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 430 }
                });
                FlyoutBase.ShowAttachedFlyout(this);
                return;
            }

            var okButton = new Button
            {
                Content = "OK",
                Width = 100,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center
            };

            var dialog = new Window
            {
                Title = title,
                Width = 480,
                Height = 240,
                CanResize = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = new StackPanel
                {
                    Margin = new Thickness(25),
                    Spacing = 22,
                    Children =
                    {
                        new TextBlock
                        {
                            Text = message,
                            TextWrapping = TextWrapping.Wrap,
                            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center
                        },
                        okButton
                    }
                }
            };

            // The dialog has no other close action besides the window frame, so the OK button
            // closes it and ends the await below.
            okButton.Click += (_, _) => dialog.Close();

            // Modal to the parent window, so the task completes only after the dialog closes.
            await dialog.ShowDialog(parentWindow);
        }
    }
}
