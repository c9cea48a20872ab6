/*
 * Wraps the SliderControl defined in the markup and exposes its maximum, orientation and value as
 * pass-through properties. Nothing is stored in this class, so every read and write goes straight
 * to the inner slider.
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

        public double Max 
        { 
            get { return SliderControl.Maximum; }
            set { SliderControl.Maximum = value; }
        }

        public Orientation SliderOrientation
        {
            get { return SliderControl.Orientation; }
            set { SliderControl.Orientation = value; }
        }

        public double CustomValue 
        { 
            get { return SliderControl.Value; }
            set { SliderControl.Value = value; }
        }
    }
}
