/*
 * Settings row with a combo box that, on a selection change, can write the chosen option's
 * position into a shared PropertyModel and make dependent elements run their Loaded handlers
 * again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TextModule;

namespace TreeSettingsModule.UserControls
{
    /// <summary>
    /// Interaction logic for TreeComboBox.xaml
    /// </summary>
    public partial class TreeComboBox : UserControl
    {
        public TreeComboBox()
        {
            InitializeComponent();
        }
        public string Title
        {
            get { return (string)ComboText.Text; }
            set { ComboText.Text = (string)value; }
        }

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        public PropertyModel PropModel
        {
            get; set;
        }

        // Using a DependencyProperty as the backing store for Visible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty VisibleProperty =
            DependencyProperty.Register("Visible", typeof(bool), typeof(TreeComboBox), new PropertyMetadata(false));

        private void ComboBoxControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes that arrive while PropModel is still null are ignored.
            if (PropModel != null)
            {
                if (PropModel.UpdateOtherProperties)
                {
                    // TreeSlider becomes the index of the first true entry, e.g. options false,
                    // true, false give 1; with no true entry IndexOf returns -1.
                    PropModel.TreeSlider = PropModel.TreeRadioOptions.IndexOf(true);
                    foreach (UIElement item in PropModel.PropertiesToUpdate)
                    {
                        // Raising Loaded by hand only re-runs the handlers attached to Loaded on
                        // each element.
                        item.RaiseEvent(new RoutedEventArgs(LoadedEvent));
                    }
                }
            }
        }
    }
}
