/*
 * Code-behind for an Avalonia user control defined by AXAML markup.
 */
using Avalonia.Controls;

namespace SunStone_CrossPlatform.Views
{
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            // Builds the controls declared in the markup.
            InitializeComponent();
        }
    }
}
