/*
 * Holds two addressing flags and a memory block title as bindable state, raising PropertyChanged
 * with the property name on every set so bound WPF views refresh; the two flags are independent
 * and start as 8-bit on and 16-bit off.
 */
using System.ComponentModel;
using System.Windows;

namespace TreeSettingsModule
{
    public class CreateTreeModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }


        public bool Addressing_8bit
        {
            get { return _addressing_8bit; }
            set { _addressing_8bit = value; OnPropertyChanged("Addressing_8bit"); }
        }

        public bool Addressing_16bit
        {
            get { return _addressing_16bit; }
            set { _addressing_16bit = value; OnPropertyChanged("Addressing_16bit"); }
        }

        
        public string MemoryBlockTitle
        {
            get {  return _MemoryBlockTitle; }
            set {  _MemoryBlockTitle = value; OnPropertyChanged("MemoryBlockTitle"); }
        }

        private bool _addressing_8bit = true; 
        private bool _addressing_16bit = false;

        private string _MemoryBlockTitle;



        /// <summary>
        /// One shared instance, created when the type loads, for callers that bind to a common
        /// model.
        /// </summary>
        public static CreateTreeModel createTreeModel = new CreateTreeModel();
    }
}
