/*
 * A legend entry for one plot line shows a caption and a colour swatch. Its checkbox shows or
 * hides the series at Index in the scope model chosen by scope_id, then calls
 * UpdateEnabledCHsInXML so the enabled-channel record follows.
 */
using OxyPlot.Series;

using System.Windows.Controls;
using System.Windows.Media;

namespace ScopeModule
{
    /// <summary>
    /// Interaction logic for DashLegendItemView.xaml
    /// </summary>
    public partial class DashLegendItemView : UserControl
    {
        public DashLegendItemView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The handlers read scope_id and Index on every event to find the model and its line, so
        /// set both before the checkbox is used.
        /// </summary>
        public int scope_id { get; set; }
        public int Index { get; set; }
        public string Text { get { return LegendText.Text; } set { LegendText.Text = value; } }
        /// <summary>
        /// The setter gives the same brush to both swatches, but the getter reads only LegendColor.
        /// </summary>
        public Brush Color { get { return LegendColor.Fill; } set { LegendColor.Fill = value; LegendColor2.Fill = value; } }

        private void LegendCheck_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate state counts as unchecked and
            // hides the line.
            if (LegendCheck.IsChecked == true)
                ((Series)ScopeModule1.scopeModels[scope_id].Lines[Index]).IsVisible = true;
            else
                ((Series)ScopeModule1.scopeModels[scope_id].Lines[Index]).IsVisible = false;
            ScopeModule1.scopeModels[scope_id].UpdateEnabledCHsInXML();

        }

        private void LegendCheck_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            ((Series)ScopeModule1.scopeModels[scope_id].Lines[Index]).IsVisible = true;
            ScopeModule1.scopeModels[scope_id].UpdateEnabledCHsInXML();
        }

        private void LegendCheck_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            ((Series)ScopeModule1.scopeModels[scope_id].Lines[Index]).IsVisible = false;
            ScopeModule1.scopeModels[scope_id].UpdateEnabledCHsInXML();
        }
    }
}
