/*
 * Holds the code for one legend entry: a label, a colour swatch and a check box that shows or
 * hides one plotted series. The series is found in two steps: scope_id selects the ScopeModel in
 * ScopeModule1.scopeModels, and Index selects that model's series in Lines. Every change of
 * visibility is followed by UpdateEnabledCHsInXML, so the stored list of enabled channels follows
 * the legend.
 */
using System.Windows;
using System.Windows.Controls;
using CommonModule;
using System;

namespace ScopeModule
{
    /// <summary>
    /// Interaction logic for LegendItemView.xaml
    /// </summary>
    public partial class LegendItemView : UserControl
    {
        /// <summary>
        /// Position of the series in the model's Lines; ScopeView sets it to the channel's position
        /// among the scope node's children.
        /// </summary>
        public int Index { get; set; }
        public int scope_id { get; set; }

        /// <summary>
        /// Forwards to the LegendText element, so the label has no separate backing field.
        /// </summary>
        public string Text
        {
            get { return this.LegendText.Text; }
            set { this.LegendText.Text = value; }
        }

        public System.Windows.Media.Brush Color
        {
            get { return this.LegendColor.Fill; }
            set { this.LegendColor.Fill = value; }
        }

        public LegendItemView()
        {
            this.InitializeComponent();
        }

        private void LegendCheck_Click(object sender, RoutedEventArgs e)
        {
            if (LegendCheck.IsChecked == true)
            {
                ((OxyPlot.Series.Series)ScopeModule1.scopeModels[scope_id].Lines[Index]).IsVisible = true;
            }
            else
            {
                ((OxyPlot.Series.Series)ScopeModule1.scopeModels[scope_id].Lines[Index]).IsVisible = false;
            }

            ScopeModule1.scopeModels[scope_id].UpdateEnabledCHsInXML();
        }

        private void LegendCheck_Checked(object sender, RoutedEventArgs e)
        {
            ((OxyPlot.Series.Series)ScopeModule1.scopeModels[scope_id].Lines[Index]).IsVisible = true;
            ScopeModule1.scopeModels[scope_id].UpdateEnabledCHsInXML();
        }

        private void LegendCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            ((OxyPlot.Series.Series)ScopeModule1.scopeModels[scope_id].Lines[Index]).IsVisible = false;
            ScopeModule1.scopeModels[scope_id].UpdateEnabledCHsInXML();
        }
    }
}
