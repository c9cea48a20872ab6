/*
 * Wraps a WPF slider in a user control and forwards its maximum, orientation and value straight to
 * the inner SliderControl, so callers can set them without reaching into the XAML element.
 */
using System.Windows.Controls;

namespace SliderModule
{
    /// <summary>
    /// Interaction logic for CustomSlider.xaml
    /// </summary>
    public partial class CustomSlider : UserControl
    {
        public CustomSlider()
        {
            InitializeComponent();
        }

        /// <summary>
        /// There is no backing field because the value lives only in SliderControl, so it is usable
        /// only after InitializeComponent has created that element.
        /// </summary>
        public double Max {
            get
            {
               return SliderControl.Maximum;
            }
            set
            {
                SliderControl.Maximum = value;
            }
        }
        public Orientation SliderOrientation
        {
            get
            {
                return SliderControl.Orientation;
            }
            set
            {
                SliderControl.Orientation = value;
            }
        }
        public double CustomValue
        {
            get
            {
                return SliderControl.Value;
            }
            set
            {
               SliderControl.Value = value;
            }
        }

    }
}
