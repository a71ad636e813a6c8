/*
 * Builds in code a control template that places a round indicator to the left of the control's
 * content, with 8 units between them. The indicator stacks an inner dot, hidden at first, over an
 * outer ring. Both shapes are registered by name in the template scope so they can be found once
 * the template is applied.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media.Immutable;

namespace SunStone_CrossPlatform.Views
{
    public partial class ModernToMayaView : UserControl
    {
        private static FuncControlTemplate CreateRadioTemplate()
        {
            // The lambda runs each time the template is built, so every control gets its own
            // shapes.
            return new FuncControlTemplate((control, scope) =>
            {
                var root = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8
                };

                var indicator = new Grid
                {
                    Width = 18,
                    Height = 18,
                    VerticalAlignment = VerticalAlignment.Center
                };

                // With no size set, the ring stretches to fill the 18 by 18 grid.
                var outerCircle = new Ellipse
                {
                    Name = "OuterCircle",
                    Fill = new ImmutableSolidColorBrush(0xFFF4E6C8),
                    Stroke = new ImmutableSolidColorBrush(0xFFD6B96B),
                    StrokeThickness = 2
                };
                scope.Register("OuterCircle", outerCircle);
                indicator.Children.Add(outerCircle);

                // Added after the ring, so it draws on top, centred at half the indicator's width.
                var innerCircle = new Ellipse
                {
                    Name = "InnerCircle",
                    Width = 9,
                    Height = 9,
                    Fill = new ImmutableSolidColorBrush(0xFF0078D4),
                    IsVisible = false,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                scope.Register("InnerCircle", innerCircle);
                indicator.Children.Add(innerCircle);

                root.Children.Add(indicator);

                var presenter = new ContentPresenter
                {
                    VerticalAlignment = VerticalAlignment.Center
                };
                // Binds the presenter's Content to the templated control's Content, so anything
                // set on the control shows here.
                presenter[!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty);
                root.Children.Add(presenter);

                return root;
            });
        }
    }
}
