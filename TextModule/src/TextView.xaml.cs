using System.Windows;
using System.Windows.Controls;

namespace TextModule
{
    /// <summary>
    /// The labelled values of one Text module.
    /// </summary>
    public partial class TextView : UserControl
    {
        /// <summary>
        /// Each view creates its own model at the ModelCounter position, like ScopeView.
        /// </summary>
        public TextView()
        {
            this.InitializeComponent();

            TextModule1.TextModels.Add(new TextModel() { text_id = TextModule1.ModelCounter });
            TextModule1.TextModels[TextModule1.ModelCounter].SetupTextModel();
            this.DataContext = TextModule1.TextModels[TextModule1.ModelCounter];
            TextModule1.ModelCounter++;
        }

        /// <summary>
        /// The shell's tab tracking covers Grid, Bar and Scope only, so the view marks its model
        /// active only while it can be seen.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (this.DataContext as TextModel).IsTextActive = this.IsVisible;
        }
    }
}
