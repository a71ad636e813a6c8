/*
 * Builds a small bordered box holding a hidden check-mark path, and registers that path by name so
 * a template using the box can find it and show it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace SunStone_CrossPlatform.Views
{
    public partial class MayaToWesternView : UserControl
    {
        // Indicator box shared by the view's three check templates.
        private static Border BuildCheckMarkBox(INameScope nameScope)
        {
            // Starts hidden, so the box looks empty until other code makes the path visible.
            var checkMark = new Path
            {
                Name = "CheckMark",
                Data = Geometry.Parse("M 3,9 L 7,13 L 15,4"),
                Stroke = new ImmutableSolidColorBrush(0xFF161616),
                StrokeThickness = 2.5,
                StrokeLineCap = PenLineCap.Round,
                StrokeJoin = PenLineJoin.Round,
                IsVisible = false
            };
            // With a null scope, registration is skipped and a lookup of "CheckMark" in that
            // template will not find the path.
            nameScope?.Register("CheckMark", checkMark);

            // The 18-unit size fits the path's coordinates, which stay within 3 to 15.
            return new Border
            {
                Width = 18,
                Height = 18,
                Background = new ImmutableSolidColorBrush(0xFFF4F1E8),
                BorderBrush = new ImmutableSolidColorBrush(0xFFD6B96B),
                BorderThickness = new Thickness(2),
                CornerRadius = new CornerRadius(3),
                Child = checkMark
            };
        }
    }
}
