/*
 * Headless test host. The assembly attribute points the Avalonia test runner at BuildAvaloniaApp.
 * The helpers show content, click buttons, read text and close dialogs, and each one flushes the
 * UI dispatcher so tests see finished results.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(SunStone_CrossPlatform.Tests.TestApp))]

namespace SunStone_CrossPlatform.Tests
{
    public static class TestApp
    {
        public static AppBuilder BuildAvaloniaApp()
        {
            // Configures the real App class on the headless platform, so its XAML resources load.
            return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
        }

        public static Window Show(Control content)
        {
            var window = new Window { Content = content };
            window.Show();
            // Runs queued UI jobs so that layout and templates exist before the test looks up
            // controls.
            Dispatcher.UIThread.RunJobs();
            return window;
        }

        public static void Click(Button button)
        {
            // Raises the Click routed event directly rather than simulating pointer input. Running
            // jobs afterwards lets any work the handler posts, such as dialogs, take effect.
            button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
        }

        public static void Click(Control view, string buttonName)
        {
            Click(view.FindControl<Button>(buttonName)!);
        }

        public static string? Text(Control view, string name)
        {
            return view.FindControl<TextBlock>(name)!.Text;
        }

        /// <summary>
        /// The message of the one dialog the window owns, which is then closed.
        /// </summary>
        public static string? CloseDialog(Window owner)
        {
            // Fails the test unless the owner has exactly one owned window.
            var dialog = Assert.Single(owner.OwnedWindows);
            string? message = dialog.GetLogicalDescendants().OfType<TextBlock>().First().Text;
            dialog.Close();
            Dispatcher.UIThread.RunJobs();
            return message;
        }
    }
}
