/*
 * Holds the code for the help dialog. Its OK button hides the help window that all scopes share
 * and keeps it for reuse.
 */
using System.Windows;
using System.Windows.Controls;

namespace ScopeModule
{
    /// <summary>
    /// Interaction logic for HelpDialog.xaml
    /// </summary>
    public partial class HelpDialog : UserControl
    {
        public HelpDialog()
        {
            this.InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // HelpDialogWindow is static on ScopeModel, so every scope uses this one window.
            // Hiding it, rather than closing it, lets HelpButton_Click show the same instance
            // again.
            ScopeModel.HelpDialogWindow.Hide();
        }
    }
}
