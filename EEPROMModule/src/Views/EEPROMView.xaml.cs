/*
 * Code-behind for a WPF control whose click handlers run EEPROM writes and standalone-mode changes
 * on one shared static model, EEPROMModel.E2Model, which is also the control's data context. Every
 * handler follows the same sequence: clear the model's enabled flag for its action, show the
 * loader icon, await a model method that returns a bool, report success or failure in a message
 * box, then hide the loader and restore the flag. All handlers share the loader visibility
 * property, and the two default-write handlers also share one enabled flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace EEPROMModule.Views
{
    /// <summary>
    /// Interaction logic for EEPROMView.xaml
    /// </summary>
    public partial class EEPROMView : UserControl
    {
        public EEPROMView()
        {
            this.InitializeComponent();                    
            // Bindings in the XAML resolve against this static shared model, so every instance of
            // this view reads and changes the same state.
            this.DataContext = EEPROMModel.E2Model;                       

        }

        private async void WriteDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag is cleared before the await so it stays off for the whole write; the
            // inductive handler uses the same flag, so both default writes are turned off
            // together.
            EEPROMModel.E2Model.E2WriteDefaultEnabled = false;           
            EEPROMModel.E2Model.LoaderIconVisible = System.Windows.Visibility.Visible;

            // The await lets the UI thread keep running while the write is in progress, and the
            // true or false result decides which message is shown.
            if (await EEPROMModel.E2Model.WriteDefaultPIR(false))
            {
                MessageBox.Show("Default PIR setup has been written to the EEPROM successfully!", "EEPROM", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                MessageBox.Show("Error writing to EEPROM", "Write Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            
            // MessageBox.Show is modal, so the loader stays visible and the flag stays off until
            // the user dismisses the message.
            EEPROMModel.E2Model.LoaderIconVisible = System.Windows.Visibility.Hidden;            
            EEPROMModel.E2Model.E2WriteDefaultEnabled = true;
        }


        public async void WriteDefaultIndButton_Click(object sender, RoutedEventArgs e)
        {
            EEPROMModel.E2Model.E2WriteDefaultEnabled = false;            
            EEPROMModel.E2Model.LoaderIconVisible = System.Windows.Visibility.Visible;

            if (await EEPROMModel.E2Model.WriteDefaultInductive(false))
            {
                MessageBox.Show("Default Inductive setup has been written to the EEPROM successfully!", "EEPROM", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                MessageBox.Show("Error writing to EEPROM", "Write Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            EEPROMModel.E2Model.LoaderIconVisible = System.Windows.Visibility.Hidden;
            EEPROMModel.E2Model.E2WriteDefaultEnabled = true;
        }


        private async void WriteCurrentRAMButton_Click(object sender, RoutedEventArgs e)
        {
            // Writing the current setup has its own flag, separate from the one shared by the
            // default writes.
            EEPROMModel.E2Model.E2WriteCurrentEnabled = false;        
            EEPROMModel.E2Model.LoaderIconVisible = System.Windows.Visibility.Visible;

            if (await EEPROMModel.E2Model.WriteCurrentRAM())
            {
                MessageBox.Show("Current setup has been written to the EEPROM successfully!", "EEPROM", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                MessageBox.Show("Error writing to EEPROM", "Write Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            EEPROMModel.E2Model.LoaderIconVisible = System.Windows.Visibility.Hidden;
            EEPROMModel.E2Model.E2WriteCurrentEnabled = true;
        }


        private async void StandAloneButton_Click(object sender, RoutedEventArgs e)
        {
            // Entering and exiting standalone mode use separate flags, so each handler turns off
            // only its own action.
            EEPROMModel.E2Model.EnterStandaloneEnabled = false;          
            EEPROMModel.E2Model.LoaderIconVisible = System.Windows.Visibility.Visible;

            if (await EEPROMModel.E2Model.EnterStandAlone())
            {
                MessageBox.Show("Entered StandAlone Mode successfully!", "StandAlone Mode", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                MessageBox.Show("Could not enter StandAlone Mode", "StandAlone Mode", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            EEPROMModel.E2Model.LoaderIconVisible = System.Windows.Visibility.Hidden;            
            EEPROMModel.E2Model.EnterStandaloneEnabled = true;
        }


        private async void StandAloneExitButton_Click(object sender, RoutedEventArgs e)
        {
            EEPROMModel.E2Model.ExitStandaloneEnabled = false;            
            EEPROMModel.E2Model.LoaderIconVisible = System.Windows.Visibility.Visible;

            if (await EEPROMModel.E2Model.ExitStandAlone())
            {
                MessageBox.Show("Exited StandAlone Mode successfully!", "StandAlone Mode", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                MessageBox.Show("Could not exit StandAlone Mode", "StandAlone Mode", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            EEPROMModel.E2Model.LoaderIconVisible = System.Windows.Visibility.Hidden;
            EEPROMModel.E2Model.ExitStandaloneEnabled = true;
        }


    }
}
