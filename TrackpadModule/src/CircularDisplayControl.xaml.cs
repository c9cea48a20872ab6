using System.Windows.Controls;

namespace TrackpadModule
{
    /// <summary>
    /// Output, angle, touch strength and area of one wheel finger, shown in place of the finger
    /// panels when the trackpad description defines WheelOutputStartAddress.
    /// </summary>
    public partial class CircularDisplayControl : UserControl
    {
        public CircularDisplayControl()
        {
            InitializeComponent();
        }
    }
}
