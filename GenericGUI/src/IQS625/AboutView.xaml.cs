/*
 * Code-behind for the About panel shown in the shell's About window.
 */
using System.Windows.Controls;

namespace IQS625
{
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            this.InitializeComponent();
        }
    }
}
