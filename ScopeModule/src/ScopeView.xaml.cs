/*
 * Holds the code for one scope view. The constructor creates the view's ScopeModel, registers it
 * in ScopeModule1.scopeModels and connects the statistics window. On its first Loaded event, the
 * view builds the legend from the scope node's children. Each entry is bound to IsCHsEnabled at
 * its channel's position, and a Select All box comes last. Button handlers reset the plot's axes
 * and show the shared help window and this scope's statistics window. Both windows are hidden, not
 * closed, when the user closes them. Changes in visibility are written to IsScopeActive.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System;
using System.ComponentModel;
using CommonModule;
using System.Linq;
using System.Windows.Media;
using OxyPlot;

namespace ScopeModule
{
    /// <summary>
    /// Interaction logic for ScopeView.xaml
    /// </summary>
    public partial class ScopeView : UserControl
    {
        /// <summary>
        /// Set after the legend is built, so later Loaded events do not add the entries a second
        /// time.
        /// </summary>
        bool done = false;
        CheckBox SelectAllCheck = new CheckBox() { Content = "Select All", IsChecked = true, HorizontalAlignment = System.Windows.HorizontalAlignment.Center };

        ScopeModel scopeModel;

        public ScopeView()
        {
            // The model is read by ScopeModule1.ModelCounter, used as a list index. This works
            // because the new model is appended at that index, which holds while the list grows
            // only here. The counter goes up last, so every line until then refers to the same new
            // model.
            this.InitializeComponent();

            // add the model to the list of models
            ScopeModule1.scopeModels.Add(new ScopeModel() { scope_id = ScopeModule1.ModelCounter });

            ScopeModule1.scopeModels[ScopeModule1.ModelCounter].SetupScopeModel();

            // Set the datacontext to model so xaml bindings will update when model is updated
            this.DataContext = ScopeModule1.scopeModels[ScopeModule1.ModelCounter];

            // set and initialize the scope stats view
            ScopeModule1.scopeModels[ScopeModule1.ModelCounter].scopeStatsView = new ScopeStatsView() { DataContext = ScopeModule1.scopeModels[ScopeModule1.ModelCounter] };
            // The statistics view shares this model as its DataContext and becomes the content of
            // the model's own ScopeStatsWindow.
            ScopeModule1.scopeModels[ScopeModule1.ModelCounter].ScopeStatsWindow.Content = ScopeModule1.scopeModels[ScopeModule1.ModelCounter].scopeStatsView;

            ScopeModule1.ModelCounter++;

            // Lets the capture button's tooltip appear even when the button is disabled.
            ToolTipService.SetShowOnDisabled(this.SaveScopeCaptureButton, true);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            scopeModel = this.DataContext as ScopeModel;
            #region Legend population
            // Solid and dashed lines take colours from ColorDictionary with separate counters. For
            // example, the children Solid, Dashed, Solid use colour keys 0, 0 and 1, and their
            // channel indices are 0, 1 and 2.
            int solid_counter = 0;
            int dash_counter = 0;
            // Populate the scope panel with regions that populate the legend
            int channel_index = 0;
            if (done == false)
            {
                foreach (System.Xml.XmlNode Node in scopeModel.ScopeNode.ChildNodes)
                {
                    try
                    {
                        // A child without a Style, Label or well-formed ColorRGB attribute throws
                        // here or below. A colour key missing from ColorDictionary does the same.
                        // Each such case ends in the catch block.
                        if (Node.Attributes["Style"].Value == "Solid")
                        {
                            LegendItemView tempLegendItem = new LegendItemView() { scope_id = scopeModel.scope_id, Text = Node.Attributes["Label"].Value, Color = new SolidColorBrush(System.Windows.Media.Color.FromRgb(scopeModel.ColorDictionary[solid_counter].R, scopeModel.ColorDictionary[solid_counter].G, scopeModel.ColorDictionary[solid_counter].B))};
                            // handle custom line color configuration
                            if (Node.Attributes["ColorRGB"] != null) 
                            {
                                // ColorRGB is read as "r,g,b". Each part is parsed as an int and
                                // cast to a byte, and the result replaces the default colour from
                                // the palette.
                                tempLegendItem.Color = (new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)int.Parse(Node.Attributes["ColorRGB"].Value.Split(',')[0]), (byte)int.Parse(Node.Attributes["ColorRGB"].Value.Split(',')[1]), (byte)int.Parse(Node.Attributes["ColorRGB"].Value.Split(',')[2]))));
                            }

                            tempLegendItem.Index = channel_index;
                            // The check box is bound to IsCHsEnabled at this channel's index, so
                            // the model's enabled flags and the legend stay in step.
                            CommonFunctions.BindData(scopeModel, tempLegendItem.LegendCheck, "IsCHsEnabled[" + channel_index.ToString() + "]", ToggleButton.IsCheckedProperty);
                            solid_counter++;
                            LegendPanel.Children.Add(tempLegendItem);
                        }
                        else if (Node.Attributes["Style"].Value == "Dashed")
                        {
                            DashLegendItemView tempDashLegendItem = new DashLegendItemView() { scope_id = scopeModel.scope_id, Text = Node.Attributes["Label"].Value, Color = new SolidColorBrush(System.Windows.Media.Color.FromRgb(scopeModel.ColorDictionary[dash_counter].R, scopeModel.ColorDictionary[dash_counter].G, scopeModel.ColorDictionary[dash_counter].B)) };
                            // handle custom line color configuration
                            if (Node.Attributes["ColorRGB"] != null)
                            {
                                tempDashLegendItem.Color = (new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)int.Parse(Node.Attributes["ColorRGB"].Value.Split(',')[0]), (byte)int.Parse(Node.Attributes["ColorRGB"].Value.Split(',')[1]), (byte)int.Parse(Node.Attributes["ColorRGB"].Value.Split(',')[2]))));
                            }

                            tempDashLegendItem.Index = channel_index;
                            CommonFunctions.BindData(scopeModel, tempDashLegendItem.LegendCheck, "IsCHsEnabled[" + channel_index.ToString() + "]", ToggleButton.IsCheckedProperty);
                            dash_counter++;
                            LegendPanel.Children.Add(tempDashLegendItem);
                        }
                    }
                    catch
                    {
                        System.Windows.MessageBox.Show("Scope: " + Node.Name + " has a problem with its definition");
                        // A message box is shown first, and then the exception is rethrown, so a
                        // bad scope definition stops the loading of the legend.
                        throw new Exception("Scope: " + Node.Name + " has a problem with its definition");
                    }
                    // This counter goes up for every child, including ones with an unknown Style
                    // that add no entry. Index therefore always matches the child's position,
                    // which the series in Lines and IsCHsEnabled also use.
                    channel_index++;
                }
                SelectAllCheck.Click += SelectAllCheck_Click;
                LegendPanel.Children.Add(SelectAllCheck);
                done = true;
            }
            #endregion
        }

        private void SelectAllCheck_Click(object sender, RoutedEventArgs e)
        {
            // Sets every check box in the legend panel, including the Select All box itself, to
            // the state of the Select All box. The enabled channels are then written to the XML.
            foreach (CheckBox checkBox in CommonModule.CommonFunctions.FindVisualChildren<CheckBox>(LegendPanel))
            {
                if (SelectAllCheck.IsChecked.Value == true)
                {
                    checkBox.IsChecked = true;
                }
                else
                {
                    checkBox.IsChecked = false;
                }
            }
            scopeModel.UpdateEnabledCHsInXML();
        }

        #region Button click handlers
        private void ResetXAxisButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting Minimum and Maximum to NaN turns OxyPlot's automatic range back on. Reset
            // clears zoom and pan, and InvalidatePlot(true) redraws the plot with its data
            // updated.
            scopeModel.xaxis.Minimum = Double.NaN;
            scopeModel.xaxis.Maximum = Double.NaN;
            scopeModel.xaxis.Reset();
            scopeModel.ScopePlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// A double-click on the plot resets both axes at once, in the same way as the two reset
        /// buttons.
        /// </summary>
        private void scopePlotView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            scopeModel.xaxis.Minimum = Double.NaN;
            scopeModel.xaxis.Maximum = Double.NaN;
            scopeModel.xaxis.Reset();

            scopeModel.yaxis.Minimum = Double.NaN;
            scopeModel.yaxis.Maximum = Double.NaN;
            scopeModel.yaxis.Reset();

            scopeModel.ScopePlotModel.InvalidatePlot(true);
        }

        private void ResetYAxisButton_Click(object sender, RoutedEventArgs e)
        {
            scopeModel.yaxis.Minimum = Double.NaN;
            scopeModel.yaxis.Maximum = Double.NaN;
            scopeModel.yaxis.Reset();
            scopeModel.ScopePlotModel.InvalidatePlot(true);
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            ScopeModel.HelpDialogWindow.Closing += HelpDialogWindow_Closing;
            ScopeModel.HelpDialogWindow.Show();
            ScopeModel.HelpDialogWindow.Activate();
            ScopeModel.HelpDialogWindow.BringIntoView();
            if(ScopeModel.HelpDialogWindow.WindowState == WindowState.Minimized)
                ScopeModel.HelpDialogWindow.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Cancelling the close keeps the window object alive. It is only hidden, so it can be
        /// shown again later.
        /// </summary>
        private void HelpDialogWindow_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            ScopeModel.HelpDialogWindow.Hide();
        }

        private void LegendPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            scopeModel.UpdateEnabledCHsInXML();
        }

        private void SaveScopeCaptureButton_Click(object sender, RoutedEventArgs e)
        {
            scopeModel.SaveScopeCapture();          
        }

        private void ScopeStatsButton_Click(object sender, RoutedEventArgs e)
        {
            // Each scope has its own statistics window, unlike the shared help window. It is
            // shown, activated and restored if it was minimized.
            scopeModel.ScopeStatsWindow.Closing += ScopeStatsWindow_Closing;
            scopeModel.ScopeStatsWindow.Show();
            scopeModel.ScopeStatsWindow.Activate();
            scopeModel.ScopeStatsWindow.BringIntoView();
            if (scopeModel.ScopeStatsWindow.WindowState == WindowState.Minimized)
                scopeModel.ScopeStatsWindow.WindowState = WindowState.Normal;
        }

        private void ScopeStatsWindow_Closing(object sender, CancelEventArgs e)
        {
            //necessary to prevent it from closing and deleting the window
            e.Cancel = true;
            scopeModel.ScopeStatsWindow.Hide();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Visibility can change before the DataContext is a ScopeModel, so the type is checked
            // first.
            if (this.DataContext is ScopeModel)
            {
                if ((sender as UserControl).IsVisible)
                {
                    (this.DataContext as ScopeModel).IsScopeActive = true;
                }
                else
                {
                    (this.DataContext as ScopeModel).IsScopeActive = false;
                }
            }
        }
        #endregion
    }
}
