using System.Windows.Controls;

namespace GenericGUI
{
    /// <summary>
    /// Holds the tab control TC of a "Tabs" node; each tab's content is a region the shell names.
    /// </summary>
    public partial class RenratixTabControl : UserControl
    {
        public RenratixTabControl()
        {
            InitializeComponent();
        }
    }
}
