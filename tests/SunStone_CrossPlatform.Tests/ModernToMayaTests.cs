/*
 * Headless UI tests for the Western to Maya converter. Open sets the month, day, year, era,
 * calendar and astronomy model controls. A test then clicks Convert, Next Day or Prior Day and
 * reads the Long Count, Calendar Round, Lord of the Night, glyph panels and astronomy lines. On
 * refused input it reads the error dialog instead and checks that the earlier results are left
 * untouched.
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
    public class ModernToMayaTests
    {
        /// <summary>
        /// Month and day become zero-based combo indices. The modern flag picks which astronomy
        /// radio is checked, so exactly one model is set for each test.
        /// </summary>
        private static (ModernToMayaView View, Window Window) Open(int month, int day, string year, bool bce = false, bool julian = false, bool modern = false)
        {
            var view = new ModernToMayaView();
            var window = TestApp.Show(view);
            view.FindControl<ComboBox>("MonthComboBox")!.SelectedIndex = month - 1;
            view.FindControl<ComboBox>("DayComboBox")!.SelectedIndex = day - 1;
            view.FindControl<TextBox>("YearTextBox")!.Text = year;
            view.FindControl<CheckBox>("BceCheckBox")!.IsChecked = bce;
            view.FindControl<CheckBox>("JulianCheckBox")!.IsChecked = julian;
            view.FindControl<RadioButton>(modern ? "ModernAstronomyRadio" : "MayaAstronomyRadio")!.IsChecked = true;
            return (view, window);
        }

        /// <summary>
        /// Counts the glyph controls placed in a number panel, which shows how a value was drawn.
        /// </summary>
        private static int Glyphs(ModernToMayaView view, string panel)
        {
            return view.FindControl<StackPanel>(panel)!.Children.Count;
        }

        [AvaloniaTheory]
        [InlineData(21, false)]
        [InlineData(8, true)]
        public void EndOfTheThirteenthBaktunConverts(int day, bool julian)
        {
            // December 21, 2012 Gregorian and December 8, 2012 Julian are the same day, so both
            // must give 13.0.0.0.0.
            var (view, _) = Open(12, day, "2012", julian: julian);

            TestApp.Click(view, "ConvertButton");

            Assert.Equal("13.0.0.0.0", TestApp.Text(view, "LongCountText"));
            Assert.Equal("13", TestApp.Text(view, "BaktunText"));
            Assert.Equal("0", TestApp.Text(view, "KinText"));
            // 13 is one dot glyph and two bars; zero is its own glyph.
            Assert.Equal(3, Glyphs(view, "BaktunNumberGlyphs"));
            Assert.Equal(1, Glyphs(view, "KinNumberGlyphs"));
            Assert.Equal("4 Ajaw", TestApp.Text(view, "TzolkinText"));
            Assert.Equal("3 K'ank'in", TestApp.Text(view, "HaabText"));
            Assert.Equal("G9", TestApp.Text(view, "LordOfNightText"));
            Assert.NotNull(view.FindControl<Image>("TzolkinDayGlyph")!.Source);
            Assert.NotNull(view.FindControl<Image>("HaabMonthGlyph")!.Source);
            Assert.NotNull(view.FindControl<Image>("LordOfNightGlyph")!.Source);
        }

        [AvaloniaFact]
        public void NextDayStepsTheInputsAndTheResult()
        {
            var (view, _) = Open(12, 21, "2012");

            TestApp.Click(view, "NextDayButton");

            // Index 21 is day 22. The inputs move one day forward and the result is recomputed,
            // which adds one Kin and advances the Tzolk'in from 4 Ajaw to 5 Imix.
            Assert.Equal(11, view.FindControl<ComboBox>("MonthComboBox")!.SelectedIndex);
            Assert.Equal(21, view.FindControl<ComboBox>("DayComboBox")!.SelectedIndex);
            Assert.Equal("2012", view.FindControl<TextBox>("YearTextBox")!.Text);
            Assert.Equal("13.0.0.0.1", TestApp.Text(view, "LongCountText"));
            Assert.Equal("5 Imix", TestApp.Text(view, "TzolkinText"));
        }

        [AvaloniaFact]
        public void JulianDatesStepWithinTheJulianCalendar()
        {
            // 1900 is a leap year only in the Julian calendar.
            var (view, _) = Open(2, 28, "1900", julian: true);

            TestApp.Click(view, "NextDayButton");

            // Month index 1 and day index 28 mean February 29, a day the Gregorian calendar would
            // not have in 1900.
            Assert.Equal(1, view.FindControl<ComboBox>("MonthComboBox")!.SelectedIndex);
            Assert.Equal(28, view.FindControl<ComboBox>("DayComboBox")!.SelectedIndex);
        }

        [AvaloniaFact]
        public void PriorDayFromTheLongCountsFirstDayIsRefused()
        {
            // August 11, 3114 BCE is the Long Count's first day, 0.0.0.0.0.
            var (view, window) = Open(8, 11, "3114", bce: true);
            TestApp.Click(view, "ConvertButton");
            Assert.Equal("0.0.0.0.0", TestApp.Text(view, "LongCountText"));

            TestApp.Click(view, "PriorDayButton");

            Assert.Equal("This date occurs before the beginning of the Maya Long Count.", TestApp.CloseDialog(window));
            // Day index 10 is still the 11th, so the refused step leaves both the inputs and the
            // result unchanged.
            Assert.Equal(10, view.FindControl<ComboBox>("DayComboBox")!.SelectedIndex);
            Assert.Equal("3114", view.FindControl<TextBox>("YearTextBox")!.Text);
            Assert.Equal("0.0.0.0.0", TestApp.Text(view, "LongCountText"));
        }

        [AvaloniaFact]
        public void MayaModelGivesTheLunarAgeAndVenusDay()
        {
            var (view, _) = Open(12, 21, "2012");

            TestApp.Click(view, "ConvertButton");

            // Under the Maya model these lines report positions within cycles rather than measured
            // illumination. They give a lunar age within a 30-day cycle and a day number within
            // the Venus cycle.
            Assert.Equal("Lunar age: 3 of 30", TestApp.Text(view, "LunarCycleText"));
            Assert.Equal("Phase: Morning Star", TestApp.Text(view, "VenusCycleText"));
            Assert.Equal("Day: 145", TestApp.Text(view, "VenusIlluminationText"));
            Assert.Equal("Maya warning: Uncalibrated", TestApp.Text(view, "EclipseText"));
            Assert.NotNull(view.FindControl<Path>("MoonIlluminatedPath")!.Data);
            // The checked model button shows its dot.
            var dot = view.FindControl<RadioButton>("MayaAstronomyRadio")!.GetVisualDescendants()
                .OfType<Ellipse>().Single(e => e.Name == "InnerCircle");
            Assert.True(dot.IsVisible);
        }

        [AvaloniaTheory]
        // The Dresden table starts on a critical day; 100 days later no critical day is near.
        [InlineData(9, 18, "Maya warning: Possible")]
        [InlineData(12, 27, "Maya warning: None")]
        public void MayaEclipseWarningsFollowTheDresdenTable(int month, int day, string warning)
        {
            // Both cases use Julian year 1210 and are exactly 100 days apart, so only the distance
            // from the table's critical days changes the warning.
            var (view, _) = Open(month, day, "1210", julian: true);

            TestApp.Click(view, "ConvertButton");

            Assert.Equal(warning, TestApp.Text(view, "EclipseText"));
        }

        [AvaloniaFact]
        public void ModernModelFindsTheFullMoonAndLunarEclipse()
        {
            var (view, _) = Open(11, 8, "2022", modern: true);

            TestApp.Click(view, "ConvertButton");

            Assert.Equal("Phase: Full Moon", TestApp.Text(view, "LunarCycleText"));
            // The pattern requires one decimal place and accepts 99.5 through 100.0, so small
            // model differences still pass.
            Assert.Matches(@"^Illumination: (99\.[5-9]|100\.0)%$", TestApp.Text(view, "MoonIlluminationText"));
            Assert.Equal("Lunar eclipse: Total", TestApp.Text(view, "EclipseText"));
        }

        [AvaloniaFact]
        public void ModernModelFindsTheSolarEclipse()
        {
            var (view, _) = Open(4, 8, "2024", modern: true);

            TestApp.Click(view, "ConvertButton");

            // The modern model must name the eclipse type, here a total solar eclipse on April 8,
            // 2024.
            Assert.Equal("Solar eclipse: Total", TestApp.Text(view, "EclipseText"));
        }

        [AvaloniaFact]
        public void ModernModelGivesVenusPhaseAndElongation()
        {
            // Venus stands at its greatest eastern elongation, about 47°.
            var (view, _) = Open(1, 10, "2025", modern: true);

            TestApp.Click(view, "ConvertButton");

            Assert.Equal("Phase: Evening Star", TestApp.Text(view, "VenusCycleText"));
            // Only the whole-degree part of the elongation is fixed, which leaves the decimals
            // free.
            Assert.Contains("Elongation: 47.", TestApp.Text(view, "VenusIlluminationText"));
            // Without an eclipse, the modern model writes None after a plain Eclipse label.
            Assert.Equal("Eclipse: None", TestApp.Text(view, "EclipseText"));
        }

        /// <summary>
        /// The cases are a blank year, February 29 of a common year, and August 10, 3114 BCE, which
        /// is one day before the Long Count starts.
        /// </summary>
        [AvaloniaTheory]
        [InlineData(1, 1, "", false, "Please enter a valid month, day, and year.")]
        [InlineData(2, 29, "2023", false, "Please enter a valid month, day, and year.")]
        [InlineData(8, 10, "3114", true, "This date occurs before the beginning of the Maya Long Count.")]
        public void InvalidDatesAreRefusedAndLeaveTheResults(int month, int day, string year, bool bce, string message)
        {
            // A valid conversion runs first so the test can show that the refused input leaves its
            // results in place.
            var (view, window) = Open(12, 21, "2012");
            TestApp.Click(view, "ConvertButton");

            view.FindControl<ComboBox>("MonthComboBox")!.SelectedIndex = month - 1;
            view.FindControl<ComboBox>("DayComboBox")!.SelectedIndex = day - 1;
            view.FindControl<TextBox>("YearTextBox")!.Text = year;
            view.FindControl<CheckBox>("BceCheckBox")!.IsChecked = bce;
            TestApp.Click(view, "ConvertButton");

            Assert.Equal(message, TestApp.CloseDialog(window));
            Assert.Equal("13.0.0.0.0", TestApp.Text(view, "LongCountText"));
            Assert.Equal("4 Ajaw", TestApp.Text(view, "TzolkinText"));
        }
    }
}
