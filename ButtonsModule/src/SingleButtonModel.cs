/*
 * Holds one button's display name and raises PropertyChanged with the property's name whenever it
 * is set, so that bound views update.
 */
using System.ComponentModel;

namespace ButtonsModule
{
    public class SingleButtonModel : INotifyPropertyChanged
    {
        private string _buttondisplayname;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so it cannot become null between the check
            // and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public string ButtonDisplayName 
        {
            get { return _buttondisplayname;}
            set 
            { _buttondisplayname = value;
            // Raised on every set, even when the value is unchanged.
            OnPropertyChanged("ButtonDisplayName");
            }
        }



    }
}
