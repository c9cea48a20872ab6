using System.Windows;
using System.Windows.Controls;

namespace ButtonsModule
{
    /// <summary>
    /// The button bar: one button per child of /IC/Modules/Buttons, enabled once streaming
    /// starts. The shared model rebuilds the buttons when CreateButtonsView publishes
    /// GenerateButtons, and marks them after each settings read.
    /// </summary>
    public partial class ButtonsView : UserControl
    {
        public ButtonsView()
        {
            InitializeComponent();
            this.DataContext = ButtonsModel.buttonsModel;
            ButtonsModel.buttonsModel.GenerateButtons();
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is ButtonNodeModel button)
            {
                await ButtonsModel.buttonsModel.ClickButton(button);
            }
        }
    }
}
