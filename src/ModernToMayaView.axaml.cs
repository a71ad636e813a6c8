/*
 * Converts a Western calendar date, read from the form as month, day, year and BCE and Julian
 * flags, into a Julian Day Number. From that number it shows the matching Maya Long Count,
 * Tzolk'in, Haab' and Lord of the Night, each with number and glyph images loaded from the app's
 * assets. The same day number drives a Moon and Venus panel, computed either from fixed Maya cycle
 * arithmetic or from CosineKitty astronomy calls, and drawn as lit shapes in a 100-unit box.
 * Convert and the prior-day and next-day buttons share one path: read and validate the form, build
 * the day number, refuse days before Long Count zero, then refresh every display. Stepping also
 * writes the shifted date back into the form. Messages open in a modal window, or in a flyout when
 * no window hosts the view.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;
using System.Threading.Tasks;

namespace SunStone_CrossPlatform.Views
{
    public partial class ModernToMayaView : UserControl
    {
        /// <summary>
        /// Day number treated as Long Count 0.0.0.0.0, and every Maya count subtracts it first.
        /// Conversion and stepping both refuse any day below it, so the display methods only
        /// receive day counts of zero or more.
        /// </summary>
        private const long GMT_CORRELATION = 584283;
        /// <summary>
        /// LoadAsset appends a subfolder and file name to this prefix, for example
        /// "Numbers/05_02.png".
        /// </summary>
        private const string AssetRoot = "avares://SunStone_CrossPlatform/Assets/";

        // Day signs and months in calendar order, so the offsets below index them directly: the
        // Long Count zero day is sign 19 (Ajaw) and month 17 (Kumk'u). The glyph file names
        // follow the same order.
        private static readonly string[] TzolkinNames =
        {
            "Imix", "Ik'", "Ak'b'al", "K'an", "Chikchan", "Kimi", "Manik'", "Lamat", "Muluk", "Ok",
            "Chuwen", "Eb'", "B'en", "Ix", "Men", "K'ib'", "Kab'an", "Etz'nab'", "Kawak", "Ajaw"
        };

        /// <summary>
        /// Parallel to TzolkinNames: DisplayTzolkin uses the same daySign index (0 to 19) for both
        /// arrays, so the two must keep the same order and length.
        /// </summary>
        private static readonly string[] TzolkinGlyphFiles =
        {
            "Imix_01.png", "Ik_01.png", "Akbal_01.png", "Kan_01.png", "Chikchan_01.png",
            "Kimi_01.png", "Manik_01.png", "Lamat_01.png", "Muluk_01.png", "Ok_01.png",
            "Chuwen_01.png", "Eb_01.png", "Ben_01.png", "Ix_01.png", "Men_01.png",
            "Kib_01.png", "Kaban_01.png", "Etznab_01.png", "Kawak_01.png", "Ajaw_01.png"
        };

        /// <summary>
        /// The eighteen 20-day months come first, then the 5-day Wayeb' at index 18. DisplayHaab
        /// picks index 18 only for the last five positions of the year.
        /// </summary>
        private static readonly string[] HaabMonths =
        {
            "Pop", "Wo'", "Sip", "Sotz'", "Sek", "Xul", "Yaxk'in", "Mol", "Ch'en", "Yax",
            "Sak'", "Keh", "Mak", "K'ank'in", "Muwan", "Pax", "K'ayab", "Kumk'u", "Wayeb'"
        };

        /// <summary>
        /// Parallel to HaabMonths and indexed by the same monthIndex, so the order must match entry
        /// for entry.
        /// </summary>
        private static readonly string[] HaabGlyphFiles =
        {
            "Pop_01.png", "Wo_01.png", "Sip_01.png", "Sotz_01.png", "Sek_01.png",
            "Xul_01.png", "Yaxkin_01.png", "Mol_01.png", "Chen_01.png", "Yax_01.png",
            "Sak_01.png", "Keh_01.png", "Mak_01.png", "Kankin_01.png", "Muwan_01.png",
            "Pax_01.png", "Kayab_01.png", "Kumku_01.png", "Wayeb_01.png"
        };

        public ModernToMayaView()
        {
            // This has to run before the loop, because it creates the named radio buttons that the
            // loop restyles.
            InitializeComponent();

            // The model buttons draw their own ring and dot; the view's style shows the dot when
            // a button is checked.
            foreach (var radio in new[] { MayaAstronomyRadio, ModernAstronomyRadio })
            {
                radio.Template = CreateRadioTemplate();

                // The template hides the dot as a local value, which outranks any style, so it is
                // hidden at template priority instead.
                radio.TemplateApplied += (_, args) =>
                {
                    var dot = args.NameScope.Find<Control>("InnerCircle");
                    // Clearing removes the local value set by the template. Without this step,
                    // that local value would still win over the template-priority value and over
                    // the style that should reveal the dot.
                    dot?.ClearValue(IsVisibleProperty);
                    dot?.SetValue(IsVisibleProperty, false, BindingPriority.Template);
                };
            }
        }

        /// <summary>
        /// Returns to the main screen. In single-view hosts it swaps the root view for a new
        /// MainView. In windowed hosts it closes the window that holds this view.
        /// </summary>
        private void HomeButton_Click(object? sender, RoutedEventArgs e)
        {
            if (Application.Current?.ApplicationLifetime is ISingleViewApplicationLifetime singleView)
            {
                singleView.MainView = new MainView();
                return;
            }

            if (TopLevel.GetTopLevel(this) is Window window)
            {
                window.Close();
            }
        }

        /// <summary>
        /// Awaiting this call completes when the dialog closes in windowed hosts. In the flyout
        /// case it returns at once, and only the message is shown, not the title.
        /// </summary>
        private async Task ShowMessageAsync(string title, string message)
        {
            // Without a host window, as in single-view lifetimes, the message opens in a flyout
            // over the view instead.
            if (TopLevel.GetTopLevel(this) is not Window parentWindow)
            {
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
                HorizontalAlignment = HorizontalAlignment.Center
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
                            HorizontalAlignment = HorizontalAlignment.Center
                        },
                        okButton
                    }
                }
            };

            okButton.Click += (_, _) => dialog.Close();
            // ShowDialog blocks input to the owner window until the OK handler above closes the
            // dialog.
            await dialog.ShowDialog(parentWindow);
        }

        /// <summary>
        /// Invalid input produces only a message, and the current displays stay as they were. Valid
        /// input goes through the same ShowConvertedDateAsync path as the step buttons.
        /// </summary>
        private async void ConvertDate_Click(object sender, RoutedEventArgs e)
        {
            if (!TryReadWesternDate(out var year, out var month, out var day, out var isBCE, out var isJulian))
            {
                await ShowMessageAsync("Invalid Date", "Please enter a valid month, day, and year.");
                return;
            }

            long jdn = WesternDateToJDN(year, month, day, isBCE, isJulian);
            await ShowConvertedDateAsync(jdn);
        }

        private bool TryReadWesternDate(
            out int year,
            out int month,
            out int day,
            out bool isBCE,
            out bool isJulian)
        {
            // An empty selection has SelectedIndex -1, which becomes 0 here. IsValidWesternDate
            // then rejects that month or day.
            month = MonthComboBox.SelectedIndex + 1;
            day = DayComboBox.SelectedIndex + 1;
            isBCE = BceCheckBox.IsChecked == true;
            isJulian = JulianCheckBox.IsChecked == true;

            year = 0;

            // The year is typed as a positive number, and the era comes from the BCE checkbox.
            // Zero, negatives and non-numbers all fail here.
            if (!int.TryParse(YearTextBox.Text, out year) || year < 1)
            {
                return false;
            }

            return IsValidWesternDate(year, month, day, isBCE, isJulian);
        }

        private static bool IsValidWesternDate(
            int year,
            int month,
            int day,
            bool isBCE,
            bool isJulian)
        {
            if (year < 1 || month < 1 || month > 12)
            {
                return false;
            }

            // Astronomical numbering has a year 0. So 1 BCE becomes 0 and 5 BCE becomes -4, which
            // lets the divisibility tests below find BCE leap years.
            long astronomicalYear =
                isBCE ? 1 - year : year;

            bool leapYear;

            if (isJulian)
            {
                // The C# remainder of a negative year is negative or zero, so the == 0 test still
                // works. For example, -4 % 4 is 0, which makes 5 BCE a leap year.
                leapYear = astronomicalYear % 4 == 0;
            }
            else
            {
                // Gregorian rule: a century year is a leap year only when it is divisible by 400.
                // So 1900 has 28 February days and 2000 has 29.
                leapYear =
                    astronomicalYear % 4 == 0 &&
                    (
                        astronomicalYear % 100 != 0 ||
                        astronomicalYear % 400 == 0
                    );
            }

            // The month check above already excludes other values, so the default arm is never
            // selected.
            int maxDay = month switch
            {
                1 => 31,
                2 => leapYear ? 29 : 28,
                3 => 31,
                4 => 30,
                5 => 31,
                6 => 30,
                7 => 31,
                8 => 31,
                9 => 30,
                10 => 31,
                11 => 30,
                12 => 31,
                _ => 0,
            };

            return day >= 1 && day <= maxDay;
        }

        private static long WesternDateToJDN(
            int year,
            int month,
            int day,
            bool isBCE,
            bool isJulian)
        {
            // Uses the same astronomical year as the validation, so a BCE date maps to zero or
            // negative years before the offset below.
            long astronomicalYear =
                isBCE
                    ? 1 - year
                    : year;

            // a is 1 for January and February and 0 otherwise. The year is then counted from
            // March, which puts the leap day at its end, and m runs from 0 (March) to 11
            // (February).
            long a =
                (14 - month) / 12;

            // Adding 4800 keeps y positive for years back to -4800, so the integer divisions below
            // truncate the way floor division would.
            long y =
                astronomicalYear + 4800 - a;

            long m =
                month + 12 * a - 3;

            if (isJulian)
            {
                // (153*m+2)/5 counts the days before month m in the March-based year; for example
                // m=1 (April) gives 31. The Julian branch adds one leap day every four years, with
                // no century corrections.
                return
                    day +
                    (153 * m + 2) / 5 +
                    365 * y +
                    y / 4 -
                    32083;
            }

            // Worked example: 1 January 2000, Gregorian, gives a=1, y=6799 and m=10. The sum is 1
            // + 306 + 2481635 + 1699 - 67 + 16 - 32045 = 2451545.
            return
                day +
                (153 * m + 2) / 5 +
                365 * y +
                y / 4 -
                y / 100 +
                y / 400 -
                32045;
        }

        private async Task ShowConvertedDateAsync(long jdn)
        {
            // Rejects days before Long Count zero, so that the display methods never see a
            // negative day count.
            if (jdn < GMT_CORRELATION)
            {
                await ShowMessageAsync(
                    "SunStone",
                    "This date occurs before the beginning of the Maya Long Count.");

                return;
            }

            // Each display reads only jdn, so their order does not matter.
            DisplayLongCount(jdn);
            DisplayTzolkin(jdn);
            DisplayHaab(jdn);
            DisplayLordOfNight(jdn);
            DisplayAstronomicalCycles(jdn);
        }

        private void DisplayAstronomicalCycles(long jdn)
        {
            if (MayaAstronomyRadio.IsChecked == true)
            {
                // The age runs from 1 to the month length, while the phase math below expects a
                // count that starts at 0 on the first day of the month.
                var (age, length) = CalculateMayaLunarAge(jdn);

                int illuminatedAge = age - 1;

                LunarCycleText.Text =
                    $"Lunar age: {illuminatedAge} of {length}";

                var (moonIllumination, moonWaxing) =
                    CalculateMayaLunarPhase(illuminatedAge, length);

                DrawMoonPhase(moonIllumination, moonWaxing);

                // The Maya mode has no separate illumination readout, so the text left by the
                // modern mode is cleared.
                MoonIlluminationText.Text = "";

                var (phase, day) = CalculateMayaVenusCycle(jdn);

                double venusIllumination = 0;
                bool venusWaxing = false;

                // The Morning Star is drawn growing from 0% over its 236 days, lit on the left.
                // The Evening Star shrinks from 100% over 250 days, lit on the right. For example,
                // day 126 of the Evening Star gives (1 - 125/250) * 100 = 50%.
                if (phase == "Morning Star")
                {
                    venusIllumination = (day - 1) / 236.0 * 100.0;
                    venusWaxing = false;
                }
                else if (phase == "Evening Star")
                {
                    double risen = (day - 1) / 250.0;
                    venusIllumination = (1 - risen) * 100.0;
                    venusWaxing = true;
                }

                // Both "Invisible" phases keep 0% illumination, so DrawVenusPhase clears the
                // shape.
                DrawVenusPhase(venusIllumination, venusWaxing);

                VenusCycleText.Text = "Phase: " + phase;
                VenusIlluminationText.Text = $"Day: {day}";

                EclipseText.Text = CalculateMayaEclipseWarning(jdn);

                return;
            }

            // Modern mode: every value comes from CosineKitty. The JDN minus 2451545 gives days
            // from the J2000 epoch at noon.
            var moon = CalculateModernLunarPhase(jdn);

            // A Moon phase angle below 180° lies between new and full Moon, so the Moon is waxing
            // and lit on the right.
            bool modernMoonWaxing =
                CosineKitty.Astronomy.MoonPhase(
                    new CosineKitty.AstroTime(jdn - 2451545.0))
                < 180;

            DrawMoonPhase(moon.Illumination, modernMoonWaxing);

            LunarCycleText.Text =
                "Phase: " + moon.Phase;

            MoonIlluminationText.Text =
                $"Illumination: {moon.Illumination:F1}%";

            var venus = CalculateModernVenus(jdn);

            // Venus is drawn lit on the right when it is an evening object, and on the left when
            // it is a morning object.
            bool modernVenusEvening =
                CosineKitty.Astronomy.Elongation(
                    CosineKitty.Body.Venus,
                    new CosineKitty.AstroTime(jdn - 2451545.0))
                        .visibility ==
                    CosineKitty.Visibility.Evening;

            DrawVenusPhase(
                venus.Illumination,
                modernVenusEvening);

            VenusCycleText.Text =
                "Phase: " + venus.Phase;

            VenusIlluminationText.Text =
                $"Illumination: {venus.Illumination:F1}%\n" +
                $"Elongation: {venus.Elongation:F1}°";

            EclipseText.Text =
                CalculateModernEclipse(jdn);
        }

        /// <summary>
        /// Names the Venus phase from its elongation from the Sun and its visibility side. It also
        /// returns the lit fraction as a percentage and the elongation in degrees.
        /// </summary>
        private static (string Phase, double Illumination, double Elongation) CalculateModernVenus(long jdn)
        {
            var time =
                new CosineKitty.AstroTime(jdn - 2451545.0);

            var elongation =
                CosineKitty.Astronomy.Elongation(
                    CosineKitty.Body.Venus,
                    time);

            double angle = elongation.elongation;

            string phase;

            // Within 10° of the Sun, the phase is named conjunction no matter which side Venus is
            // on.
            if (angle < 10)
            {
                phase = "Near Conjunction";
            }
            else
            {
                phase =
                    elongation.visibility ==
                    CosineKitty.Visibility.Morning
                        ? "Morning Star"
                        : "Evening Star";
            }

            var illumination =
                CosineKitty.Astronomy.Illumination(
                    CosineKitty.Body.Venus,
                    time);

            return (
                Phase: phase,
                Illumination: illumination.phase_fraction * 100.0,
                Elongation: angle
            );
        }

        /// <summary>
        /// Splits the 0–360° Sun–Moon longitude angle into eight 45° bins, each centred on its
        /// named phase; "New Moon" wraps across 0°. For example, 100° falls in [67.5, 112.5) and is
        /// named First Quarter.
        /// </summary>
        private static (string Phase, double Illumination) CalculateModernLunarPhase(long jdn)
        {
            var time =
                new CosineKitty.AstroTime(jdn - 2451545.0);

            double angle =
                CosineKitty.Astronomy.MoonPhase(time);

            var illumination =
                CosineKitty.Astronomy.Illumination(
                    CosineKitty.Body.Moon,
                    time);

            string phase;

            if (angle < 22.5 || angle >= 337.5)
            {
                phase = "New Moon";
            }
            else if (angle < 67.5)
            {
                phase = "Waxing Crescent";
            }
            else if (angle < 112.5)
            {
                phase = "First Quarter";
            }
            else if (angle < 157.5)
            {
                phase = "Waxing Gibbous";
            }
            else if (angle < 202.5)
            {
                phase = "Full Moon";
            }
            else if (angle < 247.5)
            {
                phase = "Waning Gibbous";
            }
            else if (angle < 292.5)
            {
                phase = "Last Quarter";
            }
            else
            {
                phase = "Waning Crescent";
            }

            return (
                Phase: phase,
                Illumination: illumination.phase_fraction * 100.0
            );
        }

        private static double CalculateMayaMeanLunation()
        {
            // About 29.5309 days per month, the same 11960/405 ratio that CalculateMayaLunarAge
            // uses.
            return 11960.0 / 405.0;
        }

        private static (int Age, int Length) CalculateMayaLunarAge(long jdn)
        {
            long cycle = 11960;

            // Folds the day into a 11960-day cycle of 405 months, counting from the code's fixed
            // reference day. The "+ cycle" step keeps the position from 0 to 11959 for days before
            // that reference.
            long position =
                ((jdn - 859723) % cycle + cycle) % cycle;

            // Each month boundary is ceil(k * 11960 / 405), so the months are 29 or 30 days long.
            // Position 0 gives month 0, days 0 to 29, length 30. Position 60 gives month 2,
            // starting at ceil(59.06) = 60 and ending at 89, length 29.
            long monthIndex =
                (position * 405) / cycle;

            long monthStart =
                (monthIndex * cycle + 405 - 1) / 405;

            long monthEnd =
                ((monthIndex + 1) * cycle + 405 - 1) / 405;

            // Flooring the month index means monthStart <= position < monthEnd. So the age always
            // runs from 1 to the length.
            int age =
                (int)(position - monthStart) + 1;

            int length =
                (int)(monthEnd - monthStart);

            return (age, length);
        }

        private static (double Illumination, bool Waxing) CalculateMayaLunarPhase(
            int lunarAge,
            int monthLength)
        {
            // Illumination follows (1 - cos) / 2 over the month. Age 0 gives 0%, and age 15 of 30
            // gives 100%. The Moon counts as waxing before the halfway point.
            double fraction =
                (double)lunarAge / monthLength;

            double angle =
                2.0 * Math.PI * fraction;

            double illumination =
                (1.0 - Math.Cos(angle)) / 2.0 * 100.0;

            bool waxing = fraction < 0.5;

            return (illumination, waxing);
        }

        private static (string Phase, int Day) CalculateMayaVenusCycle(long jdn)
        {
            // Fixed day number where the 584-day cycle starts with the Morning Star.
            const long Epoch = 2062523;

            const int MorningStarDays = 236;
            const int SuperiorConjunctionDays = 90;
            const int EveningStarDays = 250;
            const int InferiorConjunctionDays = 8;

            const int Cycle = MorningStarDays + SuperiorConjunctionDays + EveningStarDays + InferiorConjunctionDays;

            // The double modulo keeps phaseDay from 0 to 583 even when jdn is before Epoch. Each
            // returned day is 1-based within its phase.
            int phaseDay =
                (int)(((jdn - Epoch) % Cycle + Cycle) % Cycle);

            if (phaseDay < MorningStarDays)
            {
                return ("Morning Star", phaseDay + 1);
            }

            if (phaseDay < MorningStarDays + SuperiorConjunctionDays)
            {
                return ("Invisible", phaseDay - MorningStarDays + 1);
            }

            if (phaseDay < MorningStarDays + SuperiorConjunctionDays + EveningStarDays)
            {
                return ("Evening Star", phaseDay - (MorningStarDays + SuperiorConjunctionDays) + 1);
            }

            return ("Invisible", phaseDay - (MorningStarDays + SuperiorConjunctionDays + EveningStarDays) + 1);
        }

        /// <summary>
        /// Draws the lit part of a disc of radius 45 centred at (50, 50). The disc is bounded by
        /// the outer half-circle on the lit side and an elliptical terminator.
        /// </summary>
        private void DrawVenusPhase(double illumination, bool illuminatedRight)
        {
            double fraction = Math.Clamp(illumination / 100.0, 0.0, 1.0);

            // Near 0% the shape is removed, and near 100% a full circle is used. This avoids
            // degenerate figures at the ends.
            if (fraction <= 0.0001)
            {
                VenusIlluminatedPath.Data = null;
                return;
            }

            if (fraction >= 0.9999)
            {
                VenusIlluminatedPath.Data =
                    new EllipseGeometry(new Rect(5, 5, 90, 90));

                return;
            }

            // Terminator half-width as a share of the radius. At 25% it is 0.5, which keeps the
            // curve on the lit side and gives a crescent. At 50% it is 0, a straight line. At 75%
            // it is -0.5, which bulges to the dark side and gives a gibbous shape.
            double terminator =
                1.0 - 2.0 * fraction;

            var geometry = new StreamGeometry();

            using (var context = geometry.Open())
            {
                context.BeginFigure(new Point(50, 5), true);

                // Runs from the top point (50, 5) to the bottom (50, 95) along the outer edge. The
                // sign of the cosine picks the right or left half.
                for (int i = 1; i <= 120; i++)
                {
                    double a =
                        -Math.PI / 2 + Math.PI * i / 120.0;

                    double x =
                        50 +
                        (illuminatedRight ? 1 : -1) *
                        45 * Math.Cos(a);

                    double y =
                        50 + 45 * Math.Sin(a);

                    context.LineTo(new Point(x, y), true);
                }

                // Comes back from bottom to top along the terminator ellipse, ending on the start
                // point so the closed figure can be filled.
                for (int i = 119; i >= 0; i--)
                {
                    double a =
                        -Math.PI / 2 + Math.PI * i / 120.0;

                    double x =
                        50 +
                        (illuminatedRight ? 1 : -1) *
                        45 * terminator * Math.Cos(a);

                    double y =
                        50 + 45 * Math.Sin(a);

                    context.LineTo(new Point(x, y), true);
                }

                context.EndFigure(true);
            }

            VenusIlluminatedPath.Data = geometry;
        }

        private static string CalculateMayaEclipseWarning(long jdn)
        {
            // Intervals in days between successive eclipse-possible dates. Their running sums mark
            // the critical days within one 11959-day cycle.
            int[] syzygy =
            {
                177, 177, 148, 177, 177, 177, 178, 177, 177, 177,
                177, 177, 148, 178, 177, 177, 177, 177, 148, 177,
                177, 177, 178, 177, 177, 148, 177, 177, 178, 177,
                177, 177, 177, 177, 177, 148, 178, 177, 177, 177,
                177, 148, 177, 177, 177, 177, 177, 177, 148, 177,
                177, 178, 177, 177, 177, 177, 177, 148, 177, 178,
                177, 177, 177, 177, 148, 177, 177, 177, 177
            };

            int total = 0;
            int periodSum = 0;
            int shortPeriodCount = 0;

            foreach (var period in syzygy)
            {
                total++;
                periodSum += period;

                if (period == 148)
                {
                    shortPeriodCount++;
                }
            }

            // Fail fast if the table does not contain
            // the expected Dresden Codex values.
            if (total != 69 ||
                periodSum != 11959 ||
                shortPeriodCount != 9)
            {
                throw new InvalidOperationException(
                    "Dresden eclipse table validation failed.");
            }

            const int mayaEpoch = 2163271;
            const int cycle = 11959;

            // Only days from mayaEpoch to mayaEpoch + 11959 are compared. Any other day reports
            // "Uncalibrated" rather than wrapping around.
            long relative = jdn - mayaEpoch;

            if (relative < 0 || relative > cycle)
            {
                return "Maya warning: Uncalibrated";
            }

            long day = relative;
            int criticalSum = 0;

            foreach (int period in syzygy)
            {
                criticalSum += period;

                // The last running sum equals the cycle length, so the final critical day wraps to
                // 0.
                int criticalDay =
                    criticalSum % cycle;

                long distance =
                    Math.Abs(day - criticalDay);

                // The distance is measured around the cycle, so a day near one end of the cycle
                // counts as close to a critical day near the other end.
                distance =
                    Math.Min(distance,
                             cycle - distance);

                // A day within two days of any critical day is flagged. For example, relative day
                // 175 is 2 from the first critical day, 177.
                if (distance <= 2)
                {
                    return "Maya warning: Possible";
                }
            }

            return "Maya warning: None";
        }

        private static string CalculateModernEclipse(long jdn)
        {
            // Maya and modern days begin at midnight.
            // Convert Julian Day Number to Julian Date before noon.
            double dayStart =
                jdn - 0.5 - 2451545.0;

            double dayEnd =
                dayStart + 1.0;

            // CosineKitty returns the first eclipse after the start time. Starting two days early
            // makes sure an eclipse that peaks during this day is still found.
            var searchStart =
                new CosineKitty.AstroTime(
                    dayStart - 2.0);   // allow penumbral onset

            var lunar =
                CosineKitty.Astronomy.SearchLunarEclipse(
                    searchStart);

            // An eclipse is reported only when its peak, in days from J2000 UT, falls inside this
            // day's midnight-to-midnight window.
            if (lunar.peak.ut >= dayStart &&
                lunar.peak.ut < dayEnd)
            {
                return $"Lunar eclipse: {lunar.kind}";
            }

            var solar =
                CosineKitty.Astronomy.SearchGlobalSolarEclipse(
                    searchStart);
            if (solar.peak.ut >= dayStart &&
                solar.peak.ut < dayEnd)
            {
                return $"Solar eclipse: {solar.kind}";
            }

            return "Eclipse: None";
        }

        /// <summary>
        /// Uses the same geometry as DrawVenusPhase: a waxing Moon is lit on the right and a waning
        /// one on the left.
        /// </summary>
        private void DrawMoonPhase(double illumination, bool waxing)
        {
            double fraction = Math.Clamp(illumination / 100.0, 0.0, 1.0);

            if (fraction <= 0.0001)
            {
                MoonIlluminatedPath.Data = null;
                return;
            }

            if (fraction >= 0.9999)
            {
                MoonIlluminatedPath.Data =
                    new EllipseGeometry(new Rect(5, 5, 90, 90));

                return;
            }

            double terminator = 1.0 - 2.0 * fraction;

            var geometry = new StreamGeometry();

            using (var context = geometry.Open())
            {
                context.BeginFigure(new Point(50, 5), true);

                for (int i = 1; i <= 120; i++)
                {
                    double a =
                        -Math.PI / 2 + Math.PI * i / 120.0;

                    double x =
                        50 + (waxing ? 1 : -1) * 45 * Math.Cos(a);

                    double y =
                        50 + 45 * Math.Sin(a);

                    context.LineTo(new Point(x, y), true);
                }

                for (int i = 119; i >= 0; i--)
                {
                    double a =
                        -Math.PI / 2 + Math.PI * i / 120.0;

                    double x =
                        50 + (waxing ? 1 : -1) * 45 * terminator * Math.Cos(a);

                    double y =
                        50 + 45 * Math.Sin(a);

                    context.LineTo(new Point(x, y), true);
                }

                context.EndFigure(true);
            }

            MoonIlluminatedPath.Data = geometry;
        }

        private void DisplayLongCount(long jdn)
        {
            // Place values are 144000, 7200, 360, 20 and 1. Worked example: JDN 2451545 gives
            // 1867262 days. That splits as baktun 12, remainder 139262; katun 19, remainder 2462;
            // tun 6, remainder 302; uinal 15; kin 2. The result is 12.19.6.15.2.
            long days = jdn - GMT_CORRELATION;

            long baktun = days / 144000;
            long remainder = days % 144000;

            long katun = remainder / 7200;
            remainder %= 7200;

            long tun = remainder / 360;
            remainder %= 360;

            long uinal = remainder / 20;
            long kin = remainder % 20;

            BaktunText.Text = baktun.ToString();
            KatunText.Text = katun.ToString();
            TunText.Text = tun.ToString();
            UinalText.Text = uinal.ToString();
            KinText.Text = kin.ToString();

            // A checked cast makes an oversized baktun throw instead of wrapping.
            DisplayMayaNumber(checked((int)baktun), BaktunNumberGlyphs);
            DisplayMayaNumber((int)katun, KatunNumberGlyphs);
            DisplayMayaNumber((int)tun, TunNumberGlyphs);
            DisplayMayaNumber((int)uinal, UinalNumberGlyphs);
            DisplayMayaNumber((int)kin, KinNumberGlyphs);

            LongCountText.Text =
                $"{baktun}.{katun}.{tun}.{uinal}.{kin}";
        }

        private void DisplayTzolkin(long jdn)
        {
            long days = jdn - GMT_CORRELATION;

            // Day zero is 4 Ajaw, so the offsets are 3 and 19. For JDN 2451545, (1867262 + 3) % 13
            // + 1 = 11 and (1867262 + 19) % 20 = 1, which gives 11 Ik'.
            int number = (int)(((days + 3) % 13) + 1);
            int daySign = (int)((days + 19) % 20);

            TzolkinText.Text =
                $"{number} {TzolkinNames[daySign]}";

            DisplayMayaNumber(number, TzolkinNumberGlyphs);

            TzolkinDayGlyph.Source =
                LoadAsset("Tzolkin/" + TzolkinGlyphFiles[daySign]);
        }

        private void DisplayHaab(long jdn)
        {
            long days = jdn - GMT_CORRELATION;

            // Day zero falls at position 348, which is 8 Kumk'u. For JDN 2451545 the position is
            // 270, which gives month 13, day 10: 10 K'ank'in.
            long haabPosition = (days + 348) % 365;

            int monthIndex;
            int day;

            if (haabPosition < 360)
            {
                monthIndex = (int)(haabPosition / 20);
                day = (int)(haabPosition % 20);
            }
            else
            {
                monthIndex = 18; // Uayeb
                // Positions 360 to 364 are Wayeb' days 0 to 4.
                day = (int)(haabPosition - 360);
            }

            HaabText.Text = $"{day} {HaabMonths[monthIndex]}";

            DisplayMayaNumber(day, HaabNumberGlyphs);

            HaabMonthGlyph.Source =
                LoadAsset("Haab/" + HaabGlyphFiles[monthIndex]);
        }

        /// <summary>
        /// Builds a bar-and-dot numeral in the panel, replacing whatever was there before. The dot
        /// glyph for value % 5 goes first, then one bar per five. For example, 13 gives "03_02.png"
        /// followed by two bars. A value of 0 uses its own zero image.
        /// </summary>
        private void DisplayMayaNumber(int value, StackPanel targetPanel)
        {
            targetPanel.Children.Clear();

            if (value == 0)
            {
                AddMayaNumberImage(targetPanel, "00_02.png");
                return;
            }

            int fives = value / 5;
            int remainder = value % 5;

            if (remainder > 0)
            {
                string fileName =
                    remainder.ToString("00") + "_02.png";

                AddMayaNumberImage(targetPanel, fileName);
            }

            for (int i = 0; i < fives; i++)
            {
                AddMayaNumberImage(targetPanel, "05_02.png");
            }
        }

        private void AddMayaNumberImage(
            StackPanel targetPanel,
            string fileName)
        {
            var image = new Image
            {
                Source = LoadAsset("Numbers/" + fileName),
                Width = 28,
                Height = 70,
                Stretch = Stretch.Uniform,
                Margin = new Thickness(1, 0, 1, 0)
            };

            targetPanel.Children.Add(image);
        }

        /// <summary>
        /// The URI is built from AssetRoot. The bitmap is decoded from the stream before the using
        /// block disposes of it, and a missing asset makes AssetLoader throw.
        /// </summary>
        private static Bitmap LoadAsset(string relativePath)
        {
            var uri =
                new Uri(AssetRoot + relativePath);

            using var stream =
                AssetLoader.Open(uri);

            return new Bitmap(stream);
        }

        private void DisplayLordOfNight(long jdn)
        {
            long days = jdn - GMT_CORRELATION;

            // The guard in ShowConvertedDateAsync already excludes this case, so this branch just
            // clears the display.
            if (days < 0)
            {
                LordOfNightText.Text = "";
                LordOfNightGlyph.Source = null;
                return;
            }

            // Gives G1 to G9, and day zero is G9. For JDN 2451545 the result is 1867270 % 9 + 1 =
            // G5.
            int nightSign = (int)(((days + 8) % 9) + 1);

            LordOfNightText.Text = $"G{nightSign}";

            LordOfNightGlyph.Source =
                LoadAsset($"LordsOfNight/G{nightSign}_01.png");
        }

        private async void PriorDayButton_Click(object sender, RoutedEventArgs e)
        {
            await StepWesternDateAsync(-1);
        }

        private async void NextDayButton_Click(object sender, RoutedEventArgs e)
        {
            await StepWesternDateAsync(1);
        }

        /// <summary>
        /// Reads the form, moves the day number by direction, and converts it back in the same
        /// calendar. The form is rewritten before the displays refresh. The Julian checkbox is left
        /// as it is, so a step from 28 February 1900 gives 1 March in Gregorian but 29 February in
        /// Julian.
        /// </summary>
        private async Task StepWesternDateAsync(int direction)
        {
            if (!TryReadWesternDate(
                    out int year,
                    out int month,
                    out int day,
                    out bool isBCE,
                    out bool isJulian))
            {
                await ShowMessageAsync(
                    "SunStone",
                    "Please enter a valid date first.");

                return;
            }

            long jdn =
                WesternDateToJDN(year, month, day, isBCE, isJulian);

            // Stepping on the day number handles month, year and era changes without any calendar
            // rules here. For example, 31 December 1 BCE plus one day becomes 1 January 1 CE.
            jdn += direction;

            // The step can cross Long Count zero, so the check is repeated here. The form keeps
            // the old date when the step is refused.
            if (jdn < GMT_CORRELATION)
            {
                await ShowMessageAsync(
                    "SunStone",
                    "This date occurs before the beginning of the Maya Long Count.");

                return;
            }

            JDNToWesternDate(
                jdn,
                isJulian,
                out int newYear,
                out int newMonth,
                out int newDay,
                out bool newIsBCE);

            MonthComboBox.SelectedIndex = newMonth - 1;
            DayComboBox.SelectedIndex = newDay - 1;
            YearTextBox.Text = newYear.ToString();
            BceCheckBox.IsChecked = newIsBCE;

            await ShowConvertedDateAsync(jdn);
        }

        /// <summary>
        /// Inverse of WesternDateToJDN. Worked example, Gregorian 2451545: b=2483589, c=67
        /// (400-year blocks), dd=36465, e=99 (4-year blocks), f=306 (day of the March-based year),
        /// m=10. That gives day 1, month 1, year 2000.
        /// </summary>
        private static void JDNToWesternDate(
            long jdn,
            bool isJulian,
            out int year,
            out int month,
            out int day,
            out bool isBCE)
        {
            long y;
            long monthNumber;
            long d;

            if (isJulian)
            {
                long c = jdn + 32082;

                long dd =
                    (4 * c + 3) / 1461;

                long e =
                    c - 1461 * dd / 4;

                long m =
                    (5 * e + 2) / 153;

                d =
                    e - (153 * m + 2) / 5 + 1;

                // m 0 to 9 map to March to December. m 10 and 11 become January and February, and
                // the year increases by one.
                monthNumber =
                    m + 3 - 12 * (m / 10);

                y =
                    dd - 4800 + m / 10;
            }
            else
            {
                long b = jdn + 32044;

                long c =
                    (4 * b + 3) / 146097;

                long dd =
                    b - 146097 * c / 4;

                long e =
                    (4 * dd + 3) / 1461;

                long f =
                    dd - 1461 * e / 4;

                long m =
                    (5 * f + 2) / 153;

                d =
                    f - (153 * m + 2) / 5 + 1;

                monthNumber =
                    m + 3 - 12 * (m / 10);

                y =
                    100 * c + e - 4800 + m / 10;
            }

            // Astronomical year 0 becomes 1 BCE and -4 becomes 5 BCE, matching the form's
            // positive-year-plus-checkbox input.
            if (y <= 0)
            {
                isBCE = true;
                year = checked((int)(1 - y));
            }
            else
            {
                isBCE = false;
                year = checked((int)y);
            }

            month = (int)monthNumber;
            day = (int)d;
        }
    }
}
