using System.Windows.Controls;

namespace TreeSettingsModule.PopUpSettings
{
    /// <summary>
    /// The capacitance calculator block of the IQS269A and IQS5TWS pop-up settings (Tab5). It is a
    /// placeholder: the calculation itself is not in the code.
    /// </summary>
    public partial class IQS269ACapCalculationView : UserControl
    {
        public IQS269ACapCalculationView()
        {
            InitializeComponent();
        }
    }
}
