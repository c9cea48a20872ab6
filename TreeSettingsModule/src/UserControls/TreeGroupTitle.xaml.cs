/*
 * Header control for a group in the tree. It has the same Title, IsBasic and Visible members as
 * the byte header, plus an IsAdvanced flag. IsBasic notifies bindings through PropertyChanged,
 * while IsAdvanced is a plain auto-property that notifies nothing.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TreeSettingsModule.UserControls
{
    /// <summary>
    /// Interaction logic for TreeGroupTitle.xaml
    /// </summary>
    public partial class TreeGroupTitle : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to true; changing it raises no PropertyChanged, so bindings do not see the
        /// change.
        /// </summary>
        public bool IsAdvanced { get; set; } = true;
        public bool _visible = false;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Backing field for IsBasic, true until set otherwise.
        /// </summary>
        public bool _isbasic = true;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Shows (true, the default) or collapses the control. It is a dependency property so it
        /// can be a binding target.
        /// </summary>
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(TreeGroupTitle), new PropertyMetadata(true, (d, e) => ((UIElement)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public TreeGroupTitle()
        {
            InitializeComponent();
        }

        public string Title
        {
            get
            {
                return GroupHeader.Text;
            }
            set
            {
                GroupHeader.Text = value;
            }
        }

        /// <summary>
        /// The setter stores the value and raises PropertyChanged("IsBasic").
        /// </summary>
        public bool IsBasic
        {
            get
            {
                return _isbasic;
            }
            set
            {
                _isbasic = value;
                OnPropertyChanged("IsBasic");
            }
        }

        /// <summary>
        /// Wraps VisibleProperty; false collapses the control through the registered callback.
        /// </summary>
        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }
    }
}
