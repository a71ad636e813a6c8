/*
 * Avalonia user control for notes, whose constructor does nothing besides component
 * initialization.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace SunStone_CrossPlatform.Views
{
    /// <summary>
    /// Explanatory notes view.
    /// </summary>
    public partial class NotesView : UserControl
    {
        public NotesView()
        {
            // Builds the control's markup-defined content during construction.
            InitializeComponent();
        }
    }
}
