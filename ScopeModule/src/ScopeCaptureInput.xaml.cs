/*
 * Exports scope data from the window's ScopeModel DataContext to a CSV or TXT file. The checkbox
 * handler switches between saving every buffered point and saving a slider-chosen X range. The
 * value-changed handler shows how many points that range covers. The save button checks the
 * sliders and turns the chosen X values into list indexes relative to the first buffered point. It
 * then builds a header of enabled channel labels plus one row per sample, and writes the text to
 * the path picked in a SaveFileDialog.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using CommonModule;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Series;
using Xceed.Wpf.Toolkit;
using static System.Net.Mime.MediaTypeNames;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace ScopeModule
{
    /// <summary>
    /// Interaction logic for ScopeCaptureInput.xaml
    /// </summary>
    public partial class ScopeCaptureInput : Window
    {
        public ScopeCaptureInput()
        {
            InitializeComponent();
        }

        private void SaveEntireRangeCheck_Click(object sender, RoutedEventArgs e)
        {
            // Checked means everything is saved, so the range sliders are disabled and the
            // selected-points text, which would not describe the export, is hidden.
            if (SaveEntireRangeCheck.IsChecked.Value)
            {
                this.RangePanel.IsEnabled = false;
                this.AmountOfPointsSelected.Visibility = Visibility.Hidden;
            }
            else
            {
                this.RangePanel.IsEnabled = true;
                this.AmountOfPointsSelected.Visibility = Visibility.Visible;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The sliders are compared even when the entire range is being saved, so an inverted
            // or equal pair still blocks the export.
            if ((int)this.MaximumSlider.Value <= (int)this.MinimumSlider.Value)
            {
                System.Windows.MessageBox.Show("Maximum must be larger than minimum", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The first and last X values of the first line bound the buffer. Lines[0] must exist
            // and hold at least one point, otherwise First() throws.
            int startRange = (int)(this.DataContext as ScopeModel).Lines[0].Points.First().X;
            int endRange = (int)(this.DataContext as ScopeModel).Lines[0].Points.Last().X;

            int saveMin = startRange;
            int saveMax = endRange;

            // The sliders were set when the window opened; points dropped from the front since
            // (past MaxAmountOfPoints) are no longer there to save.
            if (!SaveEntireRangeCheck.IsChecked.Value)
            {
                saveMin = Math.Max((int)this.MinimumSlider.Value, startRange);
                saveMax = (int)this.MaximumSlider.Value;
            }
            // Each point is treated as one X step, so an X value minus the first X gives its list
            // index. Example: X runs from 100 to 599 and the sliders are at 150 and 200, giving
            // indexes 50 to 100, which is 51 rows.
            int indexOfStartRange = saveMin - startRange;
            int indexOfEndRange = indexOfStartRange +  saveMax - saveMin;

            StringBuilder sb = new StringBuilder();
            int i = 0;
            sb.Append("SAMPLE NR,");

            // IsCHsEnabled is indexed by position, here in step with ScopeNode's child nodes and
            // below in step with Lines. Header labels and row columns line up only while all three
            // keep the same order.
            foreach (var ch in (this.DataContext as ScopeModel).ScopeNode.ChildNodes)
            {

                if ((this.DataContext as ScopeModel).IsCHsEnabled[i])
                    sb.Append(((XmlNode)ch).Attributes["Label"].Value + ",");
                i++;
            }
            // Drops the trailing comma; if no channel is enabled, it removes the comma after
            // SAMPLE NR instead.
            sb.Remove(sb.Length - 1, 1);

            int j = 0;
            StringBuilder sbBuffer = new StringBuilder();
            
            for (int x = indexOfStartRange; x <= indexOfEndRange; x++)
            {
                // InvariantCulture keeps '.' as the decimal separator, so formatted numbers never
                // add commas to the row.
                sbBuffer.Append(((this.DataContext as ScopeModel).Lines[0].Points[x].X).ToString(CultureInfo.InvariantCulture) + ",");
                foreach (var ln in (this.DataContext as ScopeModel).Lines)
                {
                    if ((this.DataContext as ScopeModel).IsCHsEnabled[j])
                        sbBuffer.Append(ln.Points[x].Y.ToString(CultureInfo.InvariantCulture) + ",");
                    j++;
                }
                // The channel counter resets for each row, so every row checks the same
                // IsCHsEnabled flags.
                j = 0;
                sbBuffer.Remove(sbBuffer.Length - 1, 1);
                sbBuffer.Append(Environment.NewLine);
            }
            sb.Append(Environment.NewLine);
            sb.Append(sbBuffer);
            
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = ICModel.CurrentIC.DeviceName + "_scopecapture";
            saveFileDialog.DefaultExt = ".csv"; // Default file extension
            saveFileDialog.Filter = "CSV File (.csv)|*.csv|TXT File (.txt)|*.txt"; // Filter files by extension

            // Set the initial directory for the SaveFileDialog
            saveFileDialog.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Obvevo\Resources";

            bool? result = saveFileDialog.ShowDialog();

            string filePath = null;

            // A cancelled dialog returns false, and then nothing is written.
            if (result == true)
            {
                // Get the selected file path
                filePath = saveFileDialog.FileName;

                // Save data to the file
                try
                {
                    // WriteAllText replaces any existing file content; an IOException is shown in
                    // a message box instead of being propagated.
                    File.WriteAllText(filePath, sb.ToString());
                }
                catch (IOException ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void MinimumSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if ((int)this.MaximumSlider.Value <= (int)this.MinimumSlider.Value)
            {
                this.AmountOfPointsSelected.Text = "";
                return;
            }
            // The count includes both ends, so sliders at 150 and 200 show 51 points selected.
            this.AmountOfPointsSelected.Text = (this.MaximumSlider.Value - this.MinimumSlider.Value + 1).ToString() + " points selected";
        }
    }
}
