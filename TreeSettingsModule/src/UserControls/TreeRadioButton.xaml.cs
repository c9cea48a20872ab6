/*
 * Radio button with a settable label. GroupNameRadio passes through to the inner RadioButton's
 * GroupName, and WPF lets only one button in a group be checked at a time.
 */
using System.Windows.Controls;

namespace TreeSettingsModule.UserControls
{
    /// <summary>
    /// Interaction logic for TreeRadioButton.xaml
    /// </summary>
    public partial class TreeRadioButton : UserControl
    {
        public TreeRadioButton()
        {
            InitializeComponent();
        }

        public string Title
        {
            get
            {
                return RadioText.Text;
            }
            set
            {
                RadioText.Text = value;
            }
        }

        /// <summary>
        /// Buttons given the same value here check and uncheck each other.
        /// </summary>
        public string GroupNameRadio
        {
            get
            {
                return RadioButton.GroupName;
            }
            set
            {
                RadioButton.GroupName = value;
            }
        }
    }
}
