using System.Windows.Controls;

namespace TrackpadModule
{
    /// <summary>
    /// One cell of the 2-D trackpad grid. TrackpadView.DrawGrid sets its DataContext to the cell's
    /// TrackpadCellModel and fills CustomStreamingOptionPane with one panel per custom option.
    /// </summary>
    public partial class TrackpadSingleCell : UserControl
    {
        public TrackpadSingleCell()
        {
            InitializeComponent();
        }
    }
}
