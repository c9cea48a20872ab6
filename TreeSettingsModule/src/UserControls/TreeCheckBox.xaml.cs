using CommonModule;
using System.Windows;
using System.Windows.Controls;
namespace TreeSettingsModule.UserControls
{
    public partial class TreeCheckBox : UserControl
    {
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(TreeCheckBox), new PropertyMetadata(true, (d, e) => ((UIElement)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public TreeCheckBox()
        {
            InitializeComponent();
        }

        public string Title
        {
            get { return CheckTitle.Text; }
            set { CheckTitle.Text = value; }
        }

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        /// <summary>
        /// Must be set before the box is toggled, because Checkbox_Click dereferences it without a
        /// null check.
        /// </summary>
        public PropertyModel PropModel { get; set; }

        /* 
         * Since checkboxes can only have 2 states, TreeCheck does not store a different value for checked and unchecked.  
         * If we want to use TreeCheck to generate the XML block, we need to update TreeSlider here.
         */
        private void Checkbox_Click(object sender, RoutedEventArgs e)
        {
            // Checked and Unchecked both arrive here. TreeSlider mirrors TreeCheck as 0 or 1 only
            // when UpdateOtherProperties is set.
            if (PropModel.UpdateOtherProperties)
            {
                if (PropModel.TreeCheck)
                {
                    // 0 = false, 1 = true
                    PropModel.TreeSlider = 1;
                }
                else
                {
                    PropModel.TreeSlider = 0;
                }
                foreach (UIElement element in PropModel.PropertiesToUpdate)
                {
                    // Raising LoadedEvent by hand reruns each dependent element's Loaded handler
                    // so it re-reads the model.
                    element.RaiseEvent(new RoutedEventArgs(Button.LoadedEvent));
                }
            }
        }
    }
}
