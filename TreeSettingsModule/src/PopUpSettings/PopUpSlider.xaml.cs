/*
 * Wraps a slider and an up-down box that share one integer range: setting SliderMax or SliderMin
 * writes the limit to both controls, while reading either one returns the up-down box's limit.
 * Properties and KeyToUpdate are plain strings stored for callers.
 */
using System.Windows;
using System.Windows.Controls;

namespace TreeSettingsModule.PopUpSettings
{
    /// <summary>
    /// Interaction logic for PopUpSlider.xaml
    /// </summary>
    public partial class PopUpSlider : System.Windows.Controls.UserControl
    {
        public PopUpSlider()
        {
            InitializeComponent();
        }
        public int SliderMax
        {
            get { return (int)TreeUpDown.Maximum; }
            set { TreeSlider.Maximum = value; TreeUpDown.Maximum = value; }
        }

        public int SliderMin
        {
            get { return (int)TreeUpDown.Minimum; }
            set { TreeSlider.Minimum = value; TreeUpDown.Minimum = value; }
        }

        public string Properties { get; set; }


        public string KeyToUpdate { get; set; }


    }
}
