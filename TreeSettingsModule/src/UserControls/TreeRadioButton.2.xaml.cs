/*
 * Settings row with a radio button whose Title and GroupNameRadio pass straight through to the
 * inner text and the button's GroupName; buttons sharing a group name are mutually exclusive.
 */
using System.Windows;
using System.Windows.Controls;
using TextModule;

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
            get { return (string)RadioText.Text; }
            set { RadioText.Text = (string)value; }
        }

        public string GroupNameRadio
        {
            get { return (string)RadioButton.GroupName; }
            set { RadioButton.GroupName = (string)value; }
        }
        
    }
}
