using Avalonia.Controls;

namespace SunStone_CrossPlatform.Views
{
    public partial class ModernFromMayaView : UserControl
    {
    }
}
