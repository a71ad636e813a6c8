/*
 * Starts the application's UI. The XAML markup is loaded first. Once the framework is ready, a
 * desktop run gets one fixed-size window that holds the scaled menu, and a single-view platform
 * gets the menu directly.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using SunStone_CrossPlatform.Views;

namespace SunStone_CrossPlatform
{
    public partial class App : Application
    {
        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public override void OnFrameworkInitializationCompleted()
        {
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                // The menu is laid out at 1800×1000; the Viewbox scales all of it into the window.
                desktop.MainWindow = new Window
                {
                    Title = "SunStone",
                    Width = 1800,
                    Height = 1000,
                    Content = new Viewbox { Child = new MainView() }
                };
            }
            else if (ApplicationLifetime is ISingleViewApplicationLifetime singleView)
            {
                // There is no Viewbox here, so the view takes whatever size the single-view host
                // gives it.
                singleView.MainView = new MainView();
            }

            base.OnFrameworkInitializationCompleted();
        }
    }
}
