/*
 * Header control for a tree of settings that shows a title and carries two flags. Title reads and
 * writes the GroupHeader text directly, so changing it raises no change notice. IsBasic goes
 * through OnPropertyChanged so bindings see each change, while Visible is a dependency property
 * that defaults to false and can be bound or styled.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TextModule;

namespace TreeSettingsModule.UserControls
{
    /// <summary>
    /// Interaction logic for TreeByteTitle.xaml
    /// </summary>
    public partial class TreeByteTitle : UserControl, INotifyPropertyChanged
    {
        public bool _visible = false;

        /// <summary>
        /// Raises PropertyChanged with the given name; nothing happens when no handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool _isbasic = true;

        public TreeByteTitle()
        {
            InitializeComponent();
        }

        public String Title
        {
            get { return (String)GroupHeader.Text; }
            set { GroupHeader.Text = (String)value; }
        }

        public Boolean IsBasic
        {
            get
            {
                return _isbasic;
            }
            set
            {
                _isbasic = value;
                // Notifies on every set, even when the new value equals the old one.
                OnPropertyChanged(nameof(IsBasic));
            }
        }

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Visible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty VisibleProperty =
            DependencyProperty.Register("Visible", typeof(bool), typeof(TreeByteTitle), new PropertyMetadata(false));

    }
}
