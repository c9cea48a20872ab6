/*
 * Settings row with a check box whose click can push its state into a shared PropertyModel. When
 * that model asks for other properties to be updated, the click stores the check state in
 * TreeSlider as 1 or 0, then raises Loaded on each element in PropertiesToUpdate so their Loaded
 * handlers run again against the new value.
 */
using System.Windows;
using System.Windows.Controls;
using TextModule;

namespace TreeSettingsModule.UserControls
{
    /// <summary>
    /// Interaction logic for TreeCheckBox.xaml
    /// </summary>
    public partial class TreeCheckBox : UserControl
    {
        public TreeCheckBox()
        {
            InitializeComponent();
        }

        public string Title
        {
            get { return (string)CheckTitle.Text; }
            set { CheckTitle.Text = (string)value; }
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
            DependencyProperty.Register("Visible", typeof(bool), typeof(TreeCheckBox), new PropertyMetadata(false));

        /// <summary>
        /// PropModel is read without a null check, so it must be assigned before the box can be
        /// clicked; the state comes from PropModel.TreeCheck, not from the sender.
        /// </summary>
        private void Checkbox_Click(object sender, RoutedEventArgs e)
        {
            if (PropModel.UpdateOtherProperties)
            {
                if (PropModel.TreeCheck)
                {
                    PropModel.TreeSlider = 1;
                }
                else
                {
                    PropModel.TreeSlider = 0;
                }

                foreach (UIElement item in PropModel.PropertiesToUpdate)
                {
                    item.RaiseEvent(new RoutedEventArgs(LoadedEvent));
                }
            }
        }
    }
}
