using System.Windows.Controls;

namespace CTManagerModule
{
    /// <summary>
    /// The "Version Info" window's content: the 700-series application and library versions that
    /// CTManagerModel.Read700VersionInfo read from the device (DataContext = ctManModel).
    /// </summary>
    public partial class VersionInfo700 : UserControl
    {
        public VersionInfo700()
        {
            InitializeComponent();
        }
    }
}
