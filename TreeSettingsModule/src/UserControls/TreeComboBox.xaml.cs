/*
 * Labelled combo box for one tree property. When the selection changes and the bound PropertyModel
 * asks for it, the index of the selected option is copied into TreeSlider. Each dependent element
 * is then told to refresh by raising its Loaded event.
 */
using CommonModule;
using System.Windows;
using System.Windows.Controls;

namespace TreeSettingsModule.UserControls
{
    /// <summary>
    /// Interaction logic for TreeComboBox.xaml
    /// </summary>
    public partial class TreeComboBox : UserControl
    {
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(TreeComboBox), new PropertyMetadata(true, (d, e) => ((UIElement)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public TreeComboBox()
        {
            InitializeComponent();
        }

        public string Title
        {
            get
            {
                return ComboText.Text;
            }
            set
            {
                ComboText.Text = value;
            }
        }

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        public PropertyModel PropModel { get; set; }

        private void ComboBoxControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler can fire before PropModel is assigned, so it does nothing while
            // PropModel is null.
            if (PropModel != null)
            {
                if (PropModel.UpdateOtherProperties)
                {
                    // The selected option is the first true entry in TreeRadioOptions. For
                    // example, [false, true, false] gives 1, and a list with no true entry gives
                    // -1.
                    PropModel.TreeSlider = PropModel.TreeRadioOptions.IndexOf(true);
                    foreach (UIElement element in PropModel.PropertiesToUpdate)
                    {
                        // Raising LoadedEvent reruns each dependent element's Loaded handlers, so
                        // they read the updated model again.
                        element.RaiseEvent(new RoutedEventArgs(Button.LoadedEvent));
                    }
                }
            }
        }
    }
}
