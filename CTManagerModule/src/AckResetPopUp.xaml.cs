/*
 * Shows a pop-up window bound to the shared CTManagerModel instance; its button calls Close on the
 * XAML element PopUpWindow.
 */
using System.Windows;
using System.Windows.Controls;

namespace CTManagerModule {
    /// <summary>
    /// Interaction logic for AckResetPopUp.xaml
    /// </summary>
    public partial class AckResetPopUp : Window {
        public AckResetPopUp() {
            InitializeComponent();
            DataContext = CTManagerModel.ctManModel;
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            PopUpWindow.Close();
        }
    }
}
