using System.Windows.Controls;

namespace TreeSettingsModule.PopUpSettings
{
    /// <summary>
    /// One titled block of settings in a pop-up settings tab: Header on top, then either a text
    /// (Content) or the settings' controls (SettingsGrid).
    /// </summary>
    public partial class BlockView : UserControl
    {
        public BlockView()
        {
            InitializeComponent();
        }

        /// <summary>A block's text goes below its header, not in place of the whole block.</summary>
        public new object Content
        {
            get => BlockContent.Content;
            set => BlockContent.Content = value;
        }
    }
}
