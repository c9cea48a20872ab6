/*
 * Holds the code for the statistics panel of one scope, with start and stop buttons. The panel's
 * DataContext is the ScopeModel that ScopeView assigns. Restart clears every statistic on each
 * line model, sets IsFirstSample and IsStatsActive, and starts dt_stats. Stop clears IsStatsActive
 * and stops dt_stats. The two buttons switch their enabled states, so only one of them can be used
 * at a time.
 */
using System.Windows;
using System.Windows.Controls;

namespace ScopeModule
{
    /// <summary>
    /// Interaction logic for ScopeStatsView.xaml
    /// </summary>
    public partial class ScopeStatsView : UserControl
    {
        public ScopeStatsView()
        {
            this.InitializeComponent();
        }

        private void RestartStatsButton_Click(object sender, RoutedEventArgs e)
        {
            // DataContext must be a ScopeModel here; otherwise the 'as' cast gives null and the
            // loop below throws.
            StopButton.IsEnabled = true;
            RestartStatsButton.IsEnabled = false;

            // Every statistic is a string, so each one is reset to the text "0" and not to a
            // number. This gives every line a clean display before new samples arrive.
            for (int k = 0; k < (this.DataContext as ScopeModel).LineModels.Count; k++)
            {
                (this.DataContext as ScopeModel).LineModels[k].Minimum = "0";
                (this.DataContext as ScopeModel).LineModels[k].Maximum = "0";
                (this.DataContext as ScopeModel).LineModels[k].Range = "0";
                (this.DataContext as ScopeModel).LineModels[k].Median = "0";
                (this.DataContext as ScopeModel).LineModels[k].Mode = "0";
                (this.DataContext as ScopeModel).LineModels[k].Mean = "0";
                (this.DataContext as ScopeModel).LineModels[k].AmountOfOutliers = "0";
                (this.DataContext as ScopeModel).LineModels[k].AmountOfPoints = "0";
                (this.DataContext as ScopeModel).LineModels[k].StandardDeviation = "0";
                (this.DataContext as ScopeModel).LineModels[k].IQR = "0";
                (this.DataContext as ScopeModel).LineModels[k].Skewness = "0";
                (this.DataContext as ScopeModel).LineModels[k].Variance = "0";
                (this.DataContext as ScopeModel).LineModels[k].Percentile_10 = "0";
                (this.DataContext as ScopeModel).LineModels[k].Percentile_25 = "0";
                (this.DataContext as ScopeModel).LineModels[k].Percentile_75 = "0";
                (this.DataContext as ScopeModel).LineModels[k].Percentile_90 = "0";
            }

            (this.DataContext as ScopeModel).IsFirstSample = true;
            (this.DataContext as ScopeModel).IsStatsActive = true;
            (this.DataContext as ScopeModel).dt_stats.Start();
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ScopeModel).IsFirstSample = true;    
            (this.DataContext as ScopeModel).IsStatsActive = false;

            StopButton.IsEnabled = false;
            RestartStatsButton.IsEnabled = true;
            (this.DataContext as ScopeModel).dt_stats.Stop();  
        }
    }
}
