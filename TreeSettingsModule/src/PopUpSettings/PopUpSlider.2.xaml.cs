/*
 * A user control pairing a slider with an up-down box, whose shared range is set on both through
 * two int properties and read back from the box.
 */
using System.Windows.Controls;

namespace TreeSettingsModule.PopUpSettings
{
    /// <summary>
    /// Interaction logic for PopUpSlider.xaml
    /// </summary>
    public partial class PopUpSlider : UserControl
    {
        public PopUpSlider()
        {
            this.InitializeComponent();
        }

        public int SliderMax
        {
            // The box's Maximum is nullable, so reading it while unset throws.
            get => this.TreeUpDown.Maximum.Value;
            set
            {
                // Both controls get the same bound so they accept the same range.
                this.TreeSlider.Maximum = value;
                this.TreeUpDown.Maximum = value;
            }
        }

        public int SliderMin
        {
            get => this.TreeUpDown.Minimum.Value;
            set
            {
                this.TreeSlider.Minimum = value;
                this.TreeUpDown.Minimum = value;
            }
        }

        public string Properties { get; set; }
        public string KeyToUpdate { get; set; }
    }
}
