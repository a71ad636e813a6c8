/*
 * Handles the buttons of the SunStone home screen. Each handler checks which application lifetime
 * is running: in a single-view (browser) lifetime it swaps the lifetime's MainView for a page it
 * builds, and in a desktop-style setup it opens a modal window owned by the window that hosts this
 * control. The calendar pages scale their content with a Viewbox whose stretch changes between
 * Fill and Uniform depending on the host's aspect ratio. The About and Notes pages in the browser
 * get a button that returns to a newly built MainView.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace SunStone_CrossPlatform.Views
{
    public partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replaces the whole browser view with a black page. The content is centred at a fixed
        /// size, scaled down to fit, and has a return button in the corner.
        /// </summary>
        private static void ShowBrowserInfoPage(ISingleViewApplicationLifetime browser, UserControl content, double maximumWidth, double maximumHeight)
        {
            Grid page = new Grid { Background = Brushes.Black };

            // Fixing the content to the maximum size, combined with the Viewbox's
            // MaxWidth/MaxHeight, keeps the content from growing past 1:1 while Uniform still
            // shrinks it. For example, 650x690 content on a 1300x600 page scales by 600/690, about
            // 0.87.
            content.Width = maximumWidth;
            content.Height = maximumHeight;

            Viewbox viewbox = new Viewbox
            {
                Stretch = Stretch.Uniform,
                MaxWidth = maximumWidth,
                MaxHeight = maximumHeight,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Child = content
            };

            Button closeButton = new Button
            {
                Content = "Back to SunStone",
                Width = 200,
                Height = 52,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(25)
            };

            // A new MainView is built on return, so the browser gets a fresh home screen instead
            // of the instance that opened this page.
            closeButton.Click += (_, _) => browser.MainView = new MainView();

            page.Children.Add(viewbox);
            // Added after the viewbox so the button is drawn above the content where they overlap.
            page.Children.Add(closeButton);

            browser.MainView = page;
        }
    
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
        // Browser/WASM
        if (Application.Current?.ApplicationLifetime is ISingleViewApplicationLifetime browser)
        {
        // A browser tab cannot be closed from here, so the view is replaced with a farewell
        // message instead.
        browser.MainView = new Border
        {
            Background = Brushes.Black,
            Child = new TextBlock
            {
                Text = "Thank you for using SunStone!\n\nYou may now close this browser tab.",
                Foreground = Brushes.White,
                FontSize = 28,
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            }
        };

        return;
    }
        
        // Desktop
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
        // If the lifetime is neither single-view nor classic desktop, the click does nothing.
        desktop.Shutdown();
    }
}

        private async void About_Click(object sender, RoutedEventArgs e)
        {
        // Browser: keep About inside SunStone instead of opening a normal browser window.
        if (Application.Current?.ApplicationLifetime is ISingleViewApplicationLifetime browser)
        {
        // 650x690 matches the size of the desktop About window, so both platforms show the page at
        // the same size.
        ShowBrowserInfoPage(browser, new AboutView(), 650, 690);
        return;
    }

    // Desktop/Android
    if (TopLevel.GetTopLevel(this) is not Window owner)
        return;

    // Fixed size with CanResize false, because AboutView is laid out for exactly 650x690.
    var aboutWindow = new Window
    {
        Title = "About SunStone",
        Width = 650,
        Height = 690,
        CanResize = false,
        ShowInTaskbar = false,
        WindowStartupLocation = WindowStartupLocation.CenterOwner,
        Content = new AboutView()
    };

        // Awaiting keeps the handler suspended until the dialog closes; the owner window stays
        // blocked while it is open.
        await aboutWindow.ShowDialog(owner);
}

        private async void Notes_Click(object sender, RoutedEventArgs e)
        {
        // Browser: keep Notes inside SunStone instead of opening a normal browser window.
        if (Application.Current?.ApplicationLifetime is ISingleViewApplicationLifetime browser)
        {
        ShowBrowserInfoPage(browser, new NotesView(), 800, 650);
        return;
    }

    // Desktop/Android
    if (TopLevel.GetTopLevel(this) is not Window owner)
        return;

    // Unlike About, this window can be resized, so the notes can be given more room.
    var notesWindow = new Window
    {
        Title = "Notes on Calendar Conversion",
        Width = 800,
        Height = 650,
        CanResize = true,
        ShowInTaskbar = false,
        WindowStartupLocation = WindowStartupLocation.CenterOwner,
        Content = new NotesView()
    };

        await notesWindow.ShowDialog(owner);
}

        /// <summary>
        /// Builds a Viewbox whose stretch follows its own bounds, using the same 2.0 threshold as
        /// the desktop calendar window.
        /// </summary>
        private static Viewbox CreateBrowserCalendarView(UserControl content)
        {
            var viewbox = new Viewbox
            {
                Stretch = Stretch.Fill,
                Child = content
            };

            viewbox.SizeChanged += (_, _) =>
            {
                double browserWidth = viewbox.Bounds.Width;
                double browserHeight = viewbox.Bounds.Height;

                // Before layout gives a height, the division would produce infinity or NaN, so the
                // stretch is left unchanged.
                if (browserHeight <= 0)
                    return;

                double aspectRatio = browserWidth / browserHeight;
                // A 1920x1080 area (1.78) stays Fill and is distorted to cover the screen; a
                // 2560x1080 area (2.37) switches to Uniform so very wide screens do not
                // over-stretch the content.
                viewbox.Stretch = aspectRatio >= 2.0 ? Stretch.Uniform : Stretch.Fill;
            };

            return viewbox;
        }

        /// <summary>
        /// Builds a maximized dialog window for a calendar view. ModernToMayaView gets a separate
        /// layered layout with a full-window backdrop; every other view goes into a Viewbox whose
        /// stretch adapts to the window shape.
        /// </summary>
        private static Window CreateCalendarWindow(string title, UserControl content)
        {
            var viewbox = new Viewbox
            {
                Stretch = Stretch.Uniform,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Child = content
            };

            // The black background fills the bars left around the content when the stretch is
            // Uniform.
            var window = new Window
            {
                Title = title,
                WindowState = WindowState.Maximized,
                Background = Brushes.Black
            };

                if (content is ModernToMayaView)
                {
                    // If the view's root content is not a Grid, the special layout is skipped and
                    // the generic Viewbox path below is used.
                    var originalGrid = content.Content as Grid;

                    if (originalGrid is not null)
                    {
                        // Clearing the background lets the window-wide backdrop show through
                        // behind the view.
                        originalGrid.Background = Brushes.Transparent;

                        foreach (Control child in originalGrid.Children)
                        {
                            // Only the first Image child that spans two rows and uses Fill stretch
                            // is hidden, because the loop stops at the first match. This removes
                            // the view's own background so it does not duplicate the backdrop.
                            if (child is Image image &&
                                Grid.GetRowSpan(image) == 2 &&
                                image.Stretch == Stretch.Fill)
                            {
                                image.IsVisible = false;
                                break;
                            }
                        }

                        // The decoded bitmap no longer needs the asset stream, and it is released
                        // when the window closes.
                        using var backdropStream = AssetLoader.Open(new Uri(
                            "avares://SunStone_CrossPlatform/Assets/General_Images/Misty_Teal_Jungle_Ruins_Expanded_Screen_01.png"));
                        var backdrop = new Bitmap(backdropStream);
                        window.Closed += (_, _) => backdrop.Dispose();

                        // Hit testing is off so pointer input passes through the backdrop to the
                        // calendar controls above it.
                        var globalBackground = new Image
                        {
                            Source = backdrop,
                            Stretch = Stretch.Fill,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            IsHitTestVisible = false
                        };

                        var centeredPage = new Grid();
                        // Grid children draw in insertion order, so the backdrop is beneath the
                        // scaled view.
                        centeredPage.Children.Add(globalBackground);
                        centeredPage.Children.Add(viewbox);

                        window.Content = centeredPage;
                        // Returning here skips the SizeChanged handler, so this window keeps its
                        // Uniform stretch at every size.
                        return window;
                    }
                }

            window.Content = viewbox;

            window.SizeChanged += (_, _) =>
            {
                double windowWidth = window.ClientSize.Width;
                double windowHeight = window.ClientSize.Height;

                // Guards against a zero client height, for example while the window is minimized,
                // which would leave the ratio undefined.
                if (windowHeight <= 0)
                    return;

                double aspectRatio = windowWidth / windowHeight;
                // Same rule as the browser view: below 2:1 the content is stretched to cover the
                // window, and at 2:1 or wider it keeps its proportions.
                viewbox.Stretch = aspectRatio >= 2.0 ? Stretch.Uniform : Stretch.Fill;
            };

            return window;
        }

        private async void ModernToMaya_Click(object sender, RoutedEventArgs e)
        {
            // In the browser the converter replaces the whole view. No window or backdrop is
            // involved, only a black page holding the scaled view.
            if (Application.Current?.ApplicationLifetime is ISingleViewApplicationLifetime browser)
            {
                var page = new Grid { Background = Brushes.Black };
                var calendarViewbox = new Viewbox
                {
                Stretch = Stretch.Fill,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
            Child = new ModernToMayaView()
};


                page.Children.Add(calendarViewbox);
                
        page.SizeChanged += (_, _) =>
        {
        double pageWidth = page.Bounds.Width;
        double pageHeight = page.Bounds.Height;

        // A page that has not been measured yet has zero height; skipping it avoids a meaningless
        // ratio.
        if (pageHeight <= 0)
            return;

            double aspectRatio = pageWidth / pageHeight;

            // The browser pages use 2.2 rather than 2.0. A 2000x1000 page (2.0) stays Fill, while
            // 2200x1000 (2.2) switches to Uniform.
            calendarViewbox.Stretch = aspectRatio >= 2.2
            ? Stretch.Uniform
            : Stretch.Fill;
        };

                browser.MainView = page;
                return;
            }

            // If this control is not hosted inside a Window there is no owner for a dialog, so
            // nothing opens.
            if (TopLevel.GetTopLevel(this) is not Window parentWindow)
                return;

            var converterWindow = CreateCalendarWindow("Modern Calendar to Maya Calendar", new ModernToMayaView());
            await converterWindow.ShowDialog(parentWindow);
        }


        private async void MayaToWestern_Click(object sender, RoutedEventArgs e)
        {
            // Same browser page construction as ModernToMaya_Click, with the Maya-to-Western view
            // as the child.
            if (Application.Current?.ApplicationLifetime is ISingleViewApplicationLifetime browser)
            {
                var page = new Grid { Background = Brushes.Black };
                var calendarViewbox = new Viewbox
                {
                Stretch = Stretch.Fill,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
            Child = new MayaToWesternView()
};


                page.Children.Add(calendarViewbox);
                
        page.SizeChanged += (_, _) =>
        {
        double pageWidth = page.Bounds.Width;
        double pageHeight = page.Bounds.Height;

        if (pageHeight <= 0)
            return;

            double aspectRatio = pageWidth / pageHeight;

            // Same 2.2 threshold as the other browser calendar pages.
            calendarViewbox.Stretch = aspectRatio >= 2.2
            ? Stretch.Uniform
            : Stretch.Fill;
        };

                browser.MainView = page;
                return;
            }

            if (TopLevel.GetTopLevel(this) is not Window parentWindow)
                return;

            // This view is not ModernToMayaView, so CreateCalendarWindow gives it the plain
            // Viewbox with adaptive stretch.
            var converterWindow = CreateCalendarWindow("Maya Calendar to Western Calendar", new MayaToWesternView());
            await converterWindow.ShowDialog(parentWindow);
        }

        private async void Distance_Click(object sender, RoutedEventArgs e)
        {
            // Same browser page construction as the other converters, hosting the date-distance
            // view.
            if (Application.Current?.ApplicationLifetime is ISingleViewApplicationLifetime browser)
            {
                var page = new Grid { Background = Brushes.Black };
                var calendarViewbox = new Viewbox
                {
                Stretch = Stretch.Fill,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
            Child = new DistanceView()
};


                page.Children.Add(calendarViewbox);
                
        page.SizeChanged += (_, _) =>
        {
        double pageWidth = page.Bounds.Width;
        double pageHeight = page.Bounds.Height;

        if (pageHeight <= 0)
            return;

            double aspectRatio = pageWidth / pageHeight;

            calendarViewbox.Stretch = aspectRatio >= 2.2
            ? Stretch.Uniform
            : Stretch.Fill;
        };

                browser.MainView = page;
                return;
            }

            if (TopLevel.GetTopLevel(this) is not Window parentWindow)
                return;

            // Opened as a modal dialog like the other converters; the handler resumes after it
            // closes.
            var converterWindow = CreateCalendarWindow("Distance Between Two Dates", new DistanceView());
            await converterWindow.ShowDialog(parentWindow);
        }
    }
}
