/*
 * Shows the current IC's validation messages in a window whose check boxes filter what is visible.
 * The list comes from a collection view over ICModel.CurrentIC.Errors, and each check box click
 * rebuilds that view's filter and refreshes it. Closing the window only hides it through
 * XMLValidator.LogWindow, so one instance stays alive and keeps its filter state. A button opens
 * the Windows "Open with" dialog for the IC's file.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Shapes;

namespace CommonModule.XMLErrorMessages
{
    /// <summary>
    /// Interaction logic for ValidationLogWindow.xaml
    /// </summary>
    public partial class ValidationLogWindow : Window
    {
        [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr ShellExecute(
                  IntPtr hwnd,
                  string lpVerb,
                  string lpFile,
                  string lpParameters,
                  string lpDirectory,
                  int nShowCmd);

        public ValidationLogWindow()
        {
            InitializeComponent();
            DataContext = ICModel.CurrentIC;
            // ErrorsView must be set here before any check box click, because ApplyErrorFilter
            // assigns its filter to this view.
            ICModel.CurrentIC.ErrorsView = CollectionViewSource.GetDefaultView(ICModel.CurrentIC.Errors);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            XMLValidator.LogWindow.Hide();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close keeps the instance usable, so it can be shown again later.
            e.Cancel = true;
            XMLValidator.LogWindow.Hide();
        }

        private void ShowWarningsCheck_Click(object sender, RoutedEventArgs e)
        {
            ApplyErrorFilter();
        }

        private void OpenFileButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowOpenWithDialog(ICModel.CurrentIC.FileName);
            }
            catch (System.Exception ex)
            {
                // Any exception from starting the process is shown in a message box instead of
                // being passed on.
                MessageBox.Show("An unexpected error occurred: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public static void ShowOpenWithDialog(string path)
        {
            // Путь к системной DLL
            string rundll32Args = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "shell32.dll") + ",OpenAs_RunDLL " + path;

            // rundll32 calls OpenAs_RunDLL in the system shell32.dll and passes the path after a
            // space.
            System.Diagnostics.Process.Start("rundll32.exe", rundll32Args);
        }

        private void ShowNoticesCheck_Click(object sender, RoutedEventArgs e)
        {
            ApplyErrorFilter();
        }

        private void ApplyErrorFilter()
        {
            // Фильтрация коллекции

            bool showNotices = ShowNoticesCheck.IsChecked == true;
            // Both states are read once and captured by the filter, so later clicks take effect
            // only through a new call.
            bool showWarnings = ShowWarningsCheck.IsChecked == true;

            ICModel.CurrentIC.ErrorsView.Filter = item =>
            {
                if (item is XMLValidatorMessage message)
                {
                    // Проверяем, нужно ли показывать данный элемент
                    if (!showNotices && message.Type == "INFO")
                        return false;
                    // Other types are always shown: with notices unchecked, "INFO" is hidden but
                    // "ERROR" stays.
                    if (!showWarnings && message.Type == "WARNING")
                        return false;
                    return true;
                }
                // Items that are not XMLValidatorMessage are always hidden.
                return false;

            };
            ICModel.CurrentIC.ErrorsView.Refresh();
        }
    }
}
