using System.Windows;
using System.Windows.Controls;
using CommonModule;

namespace IQS625
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl
    {
        /// <summary>
        /// Holds an empty grid; the shell hosts one instance in its About window.
        /// </summary>
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
