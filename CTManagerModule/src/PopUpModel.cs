/*
 * Keeps shared start-up pop-up objects in static fields: a singleton instance, two pop-up views
 * and one centered 700 by 700 window. All of them are built once, the first time the class is
 * used. The window's Closing handler hides it instead of closing it, so the same window can be
 * shown again.
 */
using CTManagerModule.StartUpPopUps;
using System;
using System.ComponentModel;
using System.Windows;

namespace CTManagerModule
{
    internal class PopUpModel : INotifyPropertyChanged
    {
        public static PopUpModel popupModel = new PopUpModel();

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public static IQS625StartUpPopUp Iqs625PopUp = new IQS625StartUpPopUp();

        public static IQS626EngineeringStartUpPopUp IQS626EngineeringStartUpPopUp = new IQS626EngineeringStartUpPopUp();

        public static Window StartUpPopUpWindow = new Window { Title = "Start Up", Width = 700, Height = 700, WindowStartupLocation = WindowStartupLocation.CenterScreen };

        //**********Events************//
        public bool DoStartStreaming { get; set; }

        void StartUpPopUpWindow_Deactivated(object sender, EventArgs e)
        {

        }

        public void StartUpPopUpWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A closed WPF window cannot be shown again, so cancelling keeps the static window
            // reusable.
            e.Cancel = true;
            StartUpPopUpWindow.Hide();
        }
        

        private void LoggingButton_Click(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
