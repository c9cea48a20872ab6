using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace RalveVik
{
    /// <summary>
    /// The upgrade window's model: the list of progress messages, the busy indicator, the done
    /// status and the "Custom DFU" button. The upgrade writes to it from a worker
    /// thread, so changes to the message list are passed to the UI thread.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {
        public static ViewModel Instance { get; } = new ViewModel();

        /// <summary>One line of the message list, in its colour.</summary>
        public class Message
        {
            public Message(string text, Brush colour)
            {
                Text = text;
                Colour = colour;
            }

            public string Text { get; private set; }
            public Brush Colour { get; private set; }
        }

        private ViewModel()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ObservableCollection<Message> Messages { get; } = new ObservableCollection<Message>();

        /// <summary>Shown while an upgrade runs.</summary>
        public Visibility BusyVisibility
        {
            get { return _busyvisibility; }
            set
            {
                _busyvisibility = value;
                OnPropertyChanged("BusyVisibility");
            }
        }
        private Visibility _busyvisibility = Visibility.Collapsed;

        /// <summary>Shown once an upgrade is done.</summary>
        public Visibility StatusVisibility
        {
            get { return _statusvisibility; }
            set
            {
                _statusvisibility = value;
                OnPropertyChanged("StatusVisibility");
            }
        }
        private Visibility _statusvisibility = Visibility.Collapsed;

        /// <summary>
        /// Shown while the window is open for a DS200 upgrade, as its image always comes from a file (in engineering
        /// mode too: the shell shows it only for that upgrade).
        /// </summary>
        public Visibility CustomDFUButtonVisibility
        {
            get { return _customdfubuttonvisibility; }
            set
            {
                _customdfubuttonvisibility = value;
                OnPropertyChanged("CustomDFUButtonVisibility");
            }
        }
        private Visibility _customdfubuttonvisibility = Visibility.Collapsed;

        /// <summary>
        /// Runs the upgrade with the image file that the user chose through "Custom DFU"; the code that opens the
        /// window for a tool sets it (for the DS200, BackEnd.Stm32cli programs the .hex file).
        /// </summary>
        public Action<string> UpgradeWithImage { get; set; }

        /// <summary>
        /// Adds a line to the message list. May be called from any thread; a brush that is not
        /// frozen is frozen as a copy so that the UI thread can draw it.
        /// </summary>
        public void AddMessage(string message, Brush colour)
        {
            if (colour != null && !colour.IsFrozen && colour.CanFreeze)
            {
                colour = (Brush)colour.GetCurrentValueAsFrozen();
            }
            Message item = new Message(message, colour);
            OnUIThread(() => Messages.Add(item));
        }

        /// <summary>
        /// Empties the window for the next tool: clears the messages and hides the busy indicator
        /// and the status. The last DS200's upgrade is dropped with its Custom DFU button, so a
        /// pick cannot run it for another tool.
        /// </summary>
        public void ResetUpdateWindow()
        {
            OnUIThread(() => Messages.Clear());
            BusyVisibility = Visibility.Collapsed;
            StatusVisibility = Visibility.Collapsed;
            UpgradeWithImage = null;
            CustomDFUButtonVisibility = Visibility.Collapsed;
        }

        // The message list is bound to the window, so it may only change on the UI thread. Without
        // a running application there is no UI thread and the list is changed directly.
        private static void OnUIThread(Action action)
        {
            Dispatcher dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }
    }
}
