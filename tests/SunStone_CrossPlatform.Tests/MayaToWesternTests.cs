/*
 * Headless UI tests for the Long Count to Western converter and its Calendar Round search. Open
 * fills the five Long Count places and the Julian box. Search picks a Tzolk'in and Haab' pair and
 * a year range. Each test clicks the one Find button and reads either the result text or the
 * single dialog the window owns.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using SunStone_CrossPlatform.Views;
using Xunit;

namespace SunStone_CrossPlatform.Tests
{
    public class MayaToWesternTests
    {
        /// <summary>
        /// The Long Count places run from largest to smallest, and each position matches the order
        /// of the dot-separated parts that Open receives.
        /// </summary>
        private static readonly string[] Places = { "Baktun", "Katun", "Tun", "Uinal", "Kin" };

        private static readonly string[] ComboNames =
        {
            "TzolkinNumberComboBox", "TzolkinNameComboBox", "HaabDayComboBox", "HaabMonthComboBox"
        };

        /// <summary>
        /// The default of four dots splits into five empty strings, which leaves every place blank.
        /// Any string passed in must split into at least five parts, or the loop indexes past the
        /// array.
        /// </summary>
        private static (MayaToWesternView View, Window Window) Open(string longCount = "....", bool julian = false)
        {
            var view = new MayaToWesternView();
            var window = TestApp.Show(view);
            string[] values = longCount.Split('.');

            for (int i = 0; i < Places.Length; i++)
            {
                view.FindControl<TextBox>(Places[i] + "TextBox")!.Text = values[i];
            }

            view.FindControl<CheckBox>("DisplayJulianDateCheckBox")!.IsChecked = julian;
            return (view, window);
        }

        private static int[] Combos(MayaToWesternView view)
        {
            // Returns the selected indices in ComboNames order, so a test can see which Calendar
            // Round the conversion filled in.
            return ComboNames.Select(name => view.FindControl<ComboBox>(name)!.SelectedIndex).ToArray();
        }

        /// <summary>
        /// combos holds indices in ComboNames order. For the Tzolk'in number the index is one less
        /// than the number, so 3 selects 4.
        /// </summary>
        private static void Search(MayaToWesternView view, int[] combos, string from, bool fromBce, string to, bool toBce)
        {
            for (int i = 0; i < ComboNames.Length; i++)
            {
                view.FindControl<ComboBox>(ComboNames[i])!.SelectedIndex = combos[i];
            }

            view.FindControl<TextBox>("SearchFromYearTextBox")!.Text = from;
            view.FindControl<CheckBox>("SearchFromBceCheckBox")!.IsChecked = fromBce;
            view.FindControl<TextBox>("SearchToYearTextBox")!.Text = to;
            view.FindControl<CheckBox>("SearchToBceCheckBox")!.IsChecked = toBce;
            TestApp.Click(view, "FindWesternDateButton");
        }

        [AvaloniaTheory]
        [InlineData("13.0.0.0.0", false, "December 21, 2012 CE")]
        [InlineData("13.0.0.0.0", true, "December 8, 2012 CE")]
        [InlineData("0.0.0.0.0", false, "August 11, 3114 BCE")]
        public void LongCountGivesTheDateAndItsCalendarRound(string longCount, bool julian, string date)
        {
            var (view, _) = Open(longCount, julian);

            TestApp.Click(view, "FindWesternDateButton");

            Assert.Equal(date, TestApp.Text(view, "WesternDateResultText"));
            // 4 Ajaw 3 K'ank'in on 13.0.0.0.0, 4 Ajaw 8 Kumk'u on 0.0.0.0.0.
            Assert.Equal(longCount == "0.0.0.0.0" ? new[] { 3, 19, 8, 17 } : new[] { 3, 19, 3, 13 }, Combos(view));
            // The Julian box's template check mark must show exactly when Julian was requested, so
            // the setting survives the conversion.
            var tick = view.FindControl<CheckBox>("DisplayJulianDateCheckBox")!.GetVisualDescendants()
                .OfType<Path>().Single(p => p.Name == "CheckMark");
            Assert.Equal(julian, tick.IsVisible);
        }

        [AvaloniaTheory]
        // 4 Ajaw 3 K'ank'in, one Calendar Round (18,980 days) apart.
        [InlineData(3, 13, "1950", false, "2020", false, "January 3, 1961 CE\nDecember 21, 2012 CE")]
        // 4 Ajaw 8 Kumk'u, on both sides of the Long Count's first day.
        [InlineData(8, 17, "3200", true, "3000", true, "August 24, 3166 BCE\nAugust 11, 3114 BCE\nJuly 30, 3062 BCE\nJuly 17, 3010 BCE")]
        public void CalendarRoundIsSearchedOverTheRange(int haabDay, int haabMonth, string from, bool fromBce, string to, bool toBce, string dates)
        {
            var (view, _) = Open();

            // Tzolk'in indices 3 and 19 give 4 Ajaw; only the Haab' day and month vary between the
            // cases.
            Search(view, new[] { 3, 19, haabDay, haabMonth }, from, fromBce, to, toBce);

            // Matches come back one per line, oldest first. In the BCE case the dates are 52 years
            // apart, for example 3166 then 3114 BCE.
            Assert.Equal(dates.Split('\n'), TestApp.Text(view, "WesternDateResultText")!.Split(System.Environment.NewLine));
        }

        [AvaloniaTheory]
        [InlineData("13.0.0.0.a", "Please enter a complete Long Count using numbers only.")]
        [InlineData("13.0...", "Please enter a complete Long Count using numbers only.")]
        [InlineData("13.0.0.18.0", "Please enter a valid Long Count.")]
        public void InvalidLongCountsAreRefused(string longCount, string message)
        {
            var (view, window) = Open(longCount);

            TestApp.Click(view, "FindWesternDateButton");

            Assert.StartsWith(message, TestApp.CloseDialog(window));
            Assert.True(string.IsNullOrEmpty(TestApp.Text(view, "WesternDateResultText")));
        }

        [AvaloniaTheory]
        [InlineData(-1, 0, "1950", "2020", "Please select a complete Tzolk'in and Haab' date.")]
        [InlineData(5, 18, "1950", "2020", "Wayeb' contains only days 0 through 4.")]
        [InlineData(3, 13, "2020", "1950", "The beginning of the search range must occur before the ending.")]
        public void InvalidCalendarRoundSearchesAreRefused(int haabDay, int haabMonth, string from, string to, string message)
        {
            var (view, window) = Open();

            Search(view, new[] { 3, 19, haabDay, haabMonth }, from, false, to, false);

            Assert.Equal(message, TestApp.CloseDialog(window));
            Assert.True(string.IsNullOrEmpty(TestApp.Text(view, "WesternDateResultText")));
        }

        [AvaloniaFact]
        public void APairThatNeverOccursIsReported()
        {
            var (view, window) = Open();

            // 1 Imix 0 Pop: Imix never falls on the first day of a Haab' month.
            Search(view, new[] { 0, 0, 0, 0 }, "1950", false, "2020", false);

            // No dialog is opened for a pair that never occurs; the outcome is written as the
            // result text instead.
            Assert.Empty(window.OwnedWindows);
            Assert.Equal("No valid Calendar Round date matches the selected Tzolk'in and Haab' combination.",
                TestApp.Text(view, "WesternDateResultText"));
        }
    }
}
