/*
 * Group header for a tree of settings, shaped like the byte header: Title goes straight to the
 * GroupHeader text, IsBasic notifies bindings through PropertyChanged, and Visible is a dependency
 * property defaulting to false. IsAdvanced is an extra flag that starts true and raises no change
 * notice, so a binding to it does not see later changes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TextModule;

namespace TreeSettingsModule.UserControls
{
    /// <summary>
    /// Interaction logic for TreeGroupTitle.xaml
    /// </summary>
    public partial class TreeGroupTitle : UserControl, INotifyPropertyChanged
    {
        public bool _visible = false;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsAdvanced { get; set; } = true;
        public bool _isbasic = true;

        public TreeGroupTitle()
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
                // Fires on every assignment, including one that leaves the value unchanged.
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
            DependencyProperty.Register("Visible", typeof(bool), typeof(TreeGroupTitle), new PropertyMetadata(false));

    }
}
