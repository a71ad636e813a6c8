/*
 * Works out the number of days between two dates entered as month and day pickers, a year box and
 * BCE and Julian check boxes, and shows that count as a Maya distance number. The click handler
 * checks each year, turns BCE years into signed years, checks the day against the month length,
 * and converts each date to a day number. It then splits the absolute difference into place values
 * and reports the direction. Bad input stops the calculation after a message, shown in a dialog or
 * a flyout. The home button swaps in a new main view or closes the window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using System;
using System.Threading.Tasks;

namespace SunStone_CrossPlatform.Views
{
    /// <summary>
    /// Calculates the distance in days between two western calendar dates
    /// and expresses it as a Maya distance number.
    /// </summary>
    public partial class DistanceView : UserControl
    {
        /// <summary>
        /// Initializes the distance view.
        /// </summary>
        public DistanceView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The handler is async void, so each failed check awaits its message and then returns
        /// before any output field is changed, leaving earlier results on screen.
        /// </summary>
        private async void CalculateDistance_Click(object? sender, RoutedEventArgs e)
        {
            // With no selection, SelectedIndex is -1, so month or day becomes 0, which the date
            // check rejects.
            int month1 = Date1MonthComboBox.SelectedIndex + 1;
            int day1 = Date1DayComboBox.SelectedIndex + 1;
            int month2 = Date2MonthComboBox.SelectedIndex + 1;
            int day2 = Date2DayComboBox.SelectedIndex + 1;

            // An empty, non-numeric or zero year fails here, so the BCE conversion below only ever
            // sees years of 1 or more.
            if (!int.TryParse(Date1YearTextBox.Text, out int enteredYear1) || enteredYear1 < 1)
            {
                await ShowMessageAsync("Invalid Date", "Please enter a valid year for Date 1.");
                return;
            }

            if (!int.TryParse(Date2YearTextBox.Text, out int enteredYear2) || enteredYear2 < 1)
            {
                await ShowMessageAsync("Invalid Date", "Please enter a valid year for Date 2.");
                return;
            }

            // BCE years are converted to astronomical numbering (1 BCE = year 0).
            int year1 = enteredYear1;
            int year2 = enteredYear2;

            if (Date1BceCheckBox.IsChecked == true)
            {
                // For example, 44 BCE becomes -43.
                year1 = 1 - enteredYear1;
            }

            if (Date2BceCheckBox.IsChecked == true)
            {
                year2 = 1 - enteredYear2;
            }

            bool julian1 = Date1JulianCheckBox.IsChecked == true;
            bool julian2 = Date2JulianCheckBox.IsChecked == true;

            if (!IsValidWesternDate(year1, month1, day1, julian1))
            {
                await ShowMessageAsync("Invalid Date", "Date 1 is not a valid calendar date.");
                return;
            }

            if (!IsValidWesternDate(year2, month2, day2, julian2))
            {
                await ShowMessageAsync("Invalid Date", "Date 2 is not a valid calendar date.");
                return;
            }

            long jdn1 = WesternDateToJDN(year1, month1, day1, julian1);
            long difference = WesternDateToJDN(year2, month2, day2, julian2) - jdn1;
            // The distance has no sign; whether Date 2 is earlier or later is kept in difference
            // and reported below.
            long totalDays = Math.Abs(difference);

            TotalDaysText.Text = totalDays.ToString("N0");

            // Maya place values are 20 kin to a winal, 18 winal to a tun, then 20 per step above
            // that. For example, 150000 days gives 1 baktun with 6000 left, 0 katun, 16 tun with
            // 240 left, 12 winal and 0 kin, shown as 1.0.16.12.0.
            long remaining = totalDays;
            long baktun = remaining / 144000;
            remaining %= 144000;
            long katun = remaining / 7200;
            remaining %= 7200;
            long tun = remaining / 360;
            remaining %= 360;
            long winal = remaining / 20;
            long kin = remaining % 20;

            DistanceNumberText.Text = $"{baktun}.{katun}.{tun}.{winal}.{kin}";

            if (difference > 0)
            {
                DistanceDirectionText.Text = $"Date 2 occurs {totalDays:N0} days after Date 1.";
            }
            else if (difference < 0)
            {
                DistanceDirectionText.Text = $"Date 2 occurs {totalDays:N0} days before Date 1.";
            }
            else
            {
                DistanceDirectionText.Text = "The two dates are the same.";
            }
        }

        private static bool IsValidWesternDate(int year, int month, int day, bool useJulianCalendar)
        {
            if (month < 1 || month > 12)
            {
                return false;
            }

            if (day < 1)
            {
                return false;
            }

            // Year 1900 is a leap year under the Julian rule only. Year 0 (1 BCE) is a leap year
            // under both rules. Negative years also work because C# gives -4 % 4 == 0.
            bool isLeapYear = useJulianCalendar
                ? year % 4 == 0
                : year % 4 == 0 && (year % 100 != 0 || year % 400 == 0);

            // The default arm gives 31 days to months 1, 3, 5, 7, 8, 10 and 12.
            int daysInMonth = month switch
            {
                2 => isLeapYear ? 29 : 28,
                4 or 6 or 9 or 11 => 30,
                _ => 31
            };

            return day <= daysInMonth;
        }

        private static long WesternDateToJDN(int year, int month, int day, bool useJulianCalendar)
        {
            // a is 1 for January and February and 0 otherwise. This shifts those months into the
            // previous year, so the year starts in March and m runs 0 to 11. The leap day then
            // falls at the end of the year, and the month term (153m+2)/5 is the same for every
            // year.
            long a = (14L - month) / 12L;
            // Adding 4800 keeps y non-negative back to 4800 BCE. Earlier BCE years make it negative,
            // so the leap-day counts below divide with FloorDivide, which rounds down either way.
            long y = year + 4800L - a;
            long m = month + 12L * a - 3L;

            if (useJulianCalendar)
            {
                return day + (153L * m + 2L) / 5L + 365L * y + FloorDivide(y, 4L) - 32083L;
            }

            return day + (153L * m + 2L) / 5L + 365L * y + FloorDivide(y, 4L) - FloorDivide(y, 100L) +
                FloorDivide(y, 400L) - 32045L;
        }

        /// <summary>
        /// Integer division rounded down, where C#'s own division rounds negative quotients toward
        /// zero. The divisor is always positive.
        /// </summary>
        private static long FloorDivide(long dividend, long divisor)
        {
            // For example, -7 / 4 gives a quotient of -1 with remainder -3, so the result is -2.
            return Math.DivRem(dividend, divisor, out long remainder) - (remainder < 0 ? 1 : 0);
        }

        private async Task ShowMessageAsync(string title, string message)
        {
            // Without a host window, as in single-view lifetimes, the message opens in a flyout
            // over the view instead.
            var parentWindow = TopLevel.GetTopLevel(this) as Window;

            if (parentWindow == null)
            {
                // Each call replaces the flyout attached to the view. The method returns as soon
                // as the flyout is shown, so the caller does not wait for it to be dismissed.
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
                Width = 440,
                Height = 200,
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
            // Awaiting the modal dialog holds the click handler until OK or the window's close
            // button closes it.
            await dialog.ShowDialog(parentWindow);
        }

        private void HomeButton_Click(object? sender, RoutedEventArgs e)
        {
            // In a single-view lifetime there is no window to close, so returning home means
            // replacing the whole main view with a new instance.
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
    }
}
