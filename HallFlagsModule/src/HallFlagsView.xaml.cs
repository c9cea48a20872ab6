using System.Windows.Controls;

namespace HallFlagsModule
{
    /// <summary>
    /// The N and S pole charts with the output and reference texts. CTManager fills
    /// HallFlagsQueue and calls StartHallFlags when streaming starts; the view only binds.
    /// </summary>
    public partial class HallFlagsView : UserControl
    {
        public HallFlagsView()
        {
            InitializeComponent();
            // Every view binds to the same shared model and plots.
            this.DataContext = HallFlagsModel.hallFlagsModel;
        }
    }
}
