/*
 * Headless UI tests for the distance calculator. Each test fills two dates through the view's
 * named controls and clicks Calculate. It then reads the total days, the Long Count-style distance
 * and its direction, or the error dialog when the input is refused.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using SunStone_CrossPlatform.Views;
using Xunit;

namespace SunStone_CrossPlatform.Tests
{
    public class DistanceTests
    {
        /// <summary>
        /// Combo boxes are zero-based, so month and day are shifted down by one. The date argument
        /// selects the control prefix, Date1 or Date2, and the year goes in as raw text so that
        /// invalid years can be tested.
        /// </summary>
        private static void SetDate(DistanceView view, int date, int month, int day, string year, bool bce = false, bool julian = false)
        {
            view.FindControl<ComboBox>($"Date{date}MonthComboBox")!.SelectedIndex = month - 1;
            view.FindControl<ComboBox>($"Date{date}DayComboBox")!.SelectedIndex = day - 1;
            view.FindControl<TextBox>($"Date{date}YearTextBox")!.Text = year;
            view.FindControl<CheckBox>($"Date{date}BceCheckBox")!.IsChecked = bce;
            view.FindControl<CheckBox>($"Date{date}JulianCheckBox")!.IsChecked = julian;
        }

        [AvaloniaTheory]
        [InlineData(2000, 2001, "Date 2 occurs 366 days after Date 1.")]
        [InlineData(2001, 2000, "Date 2 occurs 366 days before Date 1.")]
        public void DistanceIsGivenInDaysAndAsAMayaNumber(int year1, int year2, string direction)
        {
            var view = new DistanceView();
            TestApp.Show(view);
            SetDate(view, 1, 1, 1, year1.ToString());
            SetDate(view, 2, 1, 1, year2.ToString());

            TestApp.Click(view, "CalculateDistanceButton");

            Assert.Equal("366", TestApp.Text(view, "TotalDaysText"));
            // 366 days is 1 Tun (360 days) plus 6 Kin, which gives 0.0.1.0.6. The count is the
            // same whichever date comes first; only the direction text changes.
            Assert.Equal("0.0.1.0.6", TestApp.Text(view, "DistanceNumberText"));
            Assert.Equal(direction, TestApp.Text(view, "DistanceDirectionText"));
        }

        [AvaloniaTheory]
        // The Julian calendar runs 13 days behind the Gregorian in 2000.
        [InlineData("2000", false, "2000", true, "13")]
        // 1 BCE is a leap year and directly precedes 1 CE.
        [InlineData("1", true, "1", false, "366")]
        public void ErasAndCalendarsAreCountedOnOneDayLine(string year1, bool bce1, string year2, bool julian2, string days)
        {
            var view = new DistanceView();
            TestApp.Show(view);
            SetDate(view, 1, 1, 1, year1, bce: bce1);
            SetDate(view, 2, 1, 1, year2, julian: julian2);

            TestApp.Click(view, "CalculateDistanceButton");

            Assert.Equal(days, TestApp.Text(view, "TotalDaysText"));
        }

        [AvaloniaTheory]
        [InlineData("", 1, "Please enter a valid year for Date 2.")]
        [InlineData("0", 1, "Please enter a valid year for Date 2.")]
        [InlineData("2001", 30, "Date 2 is not a valid calendar date.")]
        public void InvalidDatesAreRefusedAndLeaveTheResults(string year2, int day2, string message)
        {
            // A valid calculation is made first so the test can check that a refused second one
            // leaves those results in place.
            var view = new DistanceView();
            var window = TestApp.Show(view);
            SetDate(view, 1, 1, 1, "2000");
            SetDate(view, 2, 1, 1, "2001");
            TestApp.Click(view, "CalculateDistanceButton");

            // Date 2 becomes February of the given year. Day 30 is never valid in February, while
            // the empty and zero years use day 1 so that only the year is at fault.
            SetDate(view, 2, 2, day2, year2);
            TestApp.Click(view, "CalculateDistanceButton");

            Assert.Equal(message, TestApp.CloseDialog(window));
            Assert.Equal("366", TestApp.Text(view, "TotalDaysText"));
            Assert.Equal("0.0.1.0.6", TestApp.Text(view, "DistanceNumberText"));
        }
    }
}
