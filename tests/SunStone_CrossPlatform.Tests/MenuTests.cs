/*
 * Headless UI tests for the main menu. Buttons are found by their caption and clicked. The test
 * then checks the windows the host window owns, both for the info dialogs and for each calculator
 * window and its Home button.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Media;
using SunStone_CrossPlatform.Views;
using Xunit;

namespace SunStone_CrossPlatform.Tests
{
    public class MenuTests
    {
        private static Button MenuButton(MainView menu, string text)
        {
            // A caption may be plain string content or a TextBlock's text. The first button
            // matching either is taken, so captions must be unique.
            return menu.GetLogicalDescendants().OfType<Button>()
                .First(b => (b.Content as string ?? (b.Content as TextBlock)?.Text) == text);
        }

        [AvaloniaTheory]
        [InlineData("About", typeof(AboutView))]
        [InlineData("Notes on Calendar Conversion", typeof(NotesView))]
        public void InfoButtonsOpenTheirDialogs(string button, Type viewType)
        {
            var menu = new MainView();
            var window = TestApp.Show(menu);

            TestApp.Click(MenuButton(menu, button));

            var dialog = Assert.Single(window.OwnedWindows);
            Assert.IsType(viewType, dialog.Content);
            dialog.Close();
        }

        [AvaloniaTheory]
        [InlineData("Modern Calendar -> Mayan Calendar", typeof(ModernToMayaView))]
        [InlineData("Mayan Calendar -> Modern Calendar", typeof(MayaToWesternView))]
        [InlineData("Distance Between Two Dates", typeof(DistanceView))]
        public void CalculatorsOpenInTheirOwnWindowAndHomeClosesIt(string button, Type viewType)
        {
            var menu = new MainView();
            var window = TestApp.Show(menu);

            TestApp.Click(MenuButton(menu, button));

            var calculatorWindow = Assert.Single(window.OwnedWindows);
            // The calculator window may wrap the view, so its logical tree is searched for exactly
            // one control of the expected type.
            var view = (UserControl)calculatorWindow.GetLogicalDescendants().Single(c => c.GetType() == viewType);

            if (view is ModernToMayaView)
            {
                // The view's own backdrop gives way to the one laid under the whole window.
                var backdrop = ((Grid)view.Content!).Children.OfType<Image>().First();
                Assert.False(backdrop.IsVisible);
                Assert.Equal(Stretch.Fill, backdrop.Stretch);
            }

            TestApp.Click(view, "HomeButton");

            // Home must both remove the window from the owner's list and hide it.
            Assert.Empty(window.OwnedWindows);
            Assert.False(calculatorWindow.IsVisible);
        }
    }
}
