/*
 * Builds the grid view from the shared GridModel: it parses the configuration, creates one cell
 * view per cell, and adds option controls bound to SelectionOptions. Clicking an option stops the
 * timer, restarts the device stream for the new selection and resumes drawing. Visibility changes
 * turn drawing on and off.
 */
using CommonModule;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml;
using TrackpadModule;

namespace GridModule
{
    /// <summary>
    /// Interaction logic for GridModuleView.xaml
    /// </summary>
    public partial class GridModuleView : UserControl
    {
        /// <summary>
        /// The options container switches between these two widths.
        /// </summary>
        private bool isExpanded = false;
        private readonly double collapsedWidth = 30;
        private readonly double expandedWidth = 250;

        public GridModuleView()
        {
            InitializeComponent();

            // Must come first, because DrawGrid and DrawPanel read GridNode, the grid size and
            // SelectionOptions.
            GridModel.gridModel.SetupGridModel();
            DrawGrid();
            this.DataContext = GridModel.gridModel;
        }

        private bool IsFirstCheck = true;

        /// <summary>
        /// Adds rows and columns, then one cell per position. Each cell model is stored in gridDict
        /// under "row-col", and the cell view is added to MainGrid.
        /// </summary>
        public void DrawGrid()
        {
            // Add columns
            for (int i = 0; i < GridModel.gridModel.AmountOfColumns; i++)
            {
                MainGrid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            // Add rows
            for (int i = 0; i < GridModel.gridModel.AmountOfRows; i++)
            {
                MainGrid.RowDefinitions.Add(new RowDefinition());
            }

            int globalindex = 0;
            // Populate grid cells
            for (int row = 0; row < GridModel.gridModel.AmountOfRows; row++)
            {
                for (int col = 0; col < GridModel.gridModel.AmountOfColumns; col++)
                {
                    GridCellModel myModel = new GridCellModel();
                    GridCellView myView = new GridCellView();

                    // Compared case-insensitively. A missing attribute counts as "false".
                    string cycleTooltipEnabled = GridModel.gridModel.GridNode.Attributes["CycleTooltipEnabled"]?.Value.ToLower() ?? "false";
                    if (cycleTooltipEnabled == "true")
                    {
                        myView.ToolTip = "Cycle " + row.ToString();
                    }

                    string channelTooltipEnabled = GridModel.gridModel.GridNode.Attributes["ChannelTooltipEnabled"]?.Value.ToLower() ?? "false";
                    if (channelTooltipEnabled == "true")
                    {
                        if (myView.ToolTip != null)
                        {
                            // globalindex counts cells row-major: with 13 columns, row 2, column 4
                            // is "Cycle 2" then "Channel 30".
                            myView.ToolTip = myView.ToolTip.ToString() + Environment.NewLine + "Channel "  + globalindex.ToString();
                        }
                        else
                        {
                            myView.ToolTip = "Channel " + globalindex.ToString();
                        }
                    }
                    globalindex = globalindex + 1;
                    

                    // Bind model data to view properties
                    myView.SetValue(Grid.RowProperty, row);
                    myView.SetValue(Grid.ColumnProperty, col);
                    // Only the first column has a left edge and only the first row a top edge, so
                    // shared borders are drawn once.
                    myView.GridCellBorder.BorderThickness = new Thickness(col == 0 ? 1 : 0, row == 0 ? 1 : 0, 1, 1);

                    // Add GridCells to Model and View
                    GridModel.gridModel.gridDict.Add($"{row}-{col}", myModel);

                    CommonFunctions.BindData(myModel, myView.ValuesPanel, "DisplayValues", ItemsControl.ItemsSourceProperty);
                    // Starts at the same Transparent brush that Dt_Tick and the reset code compare
                    // against.
                    myModel.CellColor = Brushes.Transparent;
                    CommonFunctions.BindData(myModel, myView, "CellColor", Control.BackgroundProperty);
                    MainGrid.Children.Add(myView);
                }
            }

            DrawPanel();
        }

        /// <summary>
        /// The index i runs across both loops so that control i binds to SelectionOptions[i], in
        /// the order SetupGridModel created them.
        /// </summary>
        public void DrawPanel()
        {
            TextBlock optionsDockPanelText = new TextBlock();
            optionsDockPanelText.Text = "STREAMING OPTIONS";
            optionsDockPanelText.FontWeight = FontWeights.Bold;
            StreamingOptions.Children.Add(optionsDockPanelText);
            optionsDockPanelText.Margin = new Thickness(0, 0, 0, 5);

            int i = 0;
            if (GridModel.gridModel.GridNode.SelectSingleNode("IntegerDisplay") != null)
            foreach (XmlNode node in GridModel.gridModel.GridNode.SelectSingleNode("IntegerDisplay"))
            {
                RadioButton radioButton = new RadioButton();
                radioButton.Click += StreamingOption_Click;

                TextBlock checkBoxTextBlock = new TextBlock();
                checkBoxTextBlock.Text = node.Attributes["Name"].Value;
                checkBoxTextBlock.TextWrapping = TextWrapping.Wrap;
                checkBoxTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                radioButton.Content = checkBoxTextBlock;
                // A shared group name allows only one integer option at a time. Color options use
                // check boxes, so several can be on.
                radioButton.GroupName = "IntegerStreamingValues";
                StreamingOptions.Children.Add(radioButton);
                radioButton.Margin = new Thickness(0, 0, 0, 5);

                // Bind the RadioButton's checked status to the matching selection model's IsSelected property
                CommonFunctions.BindData(GridModel.gridModel, radioButton, $"SelectionOptions[{i}].IsSelected", System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty); // GridModel.gridModel.SelectionOptions = Items Sources
                // The first integer option starts selected.
                if (i == 0)
                {
                    GridModel.gridModel.SelectionOptions[i].IsSelected = true; // Set the first RadioButton's selected property to true
                }
                i++;
            }

            if (GridModel.gridModel.GridNode.SelectSingleNode("ColorDisplay") != null)
            {
                foreach (XmlNode node in GridModel.gridModel.GridNode.SelectSingleNode("ColorDisplay"))
                {
                    StackPanel colorValuesStackPanel = new StackPanel();
                    colorValuesStackPanel.Orientation = Orientation.Horizontal;
                    Rectangle rectangle = new Rectangle();
                    rectangle.Height = 10;
                    rectangle.Width = 20;
                    // The swatch comes from the same ColorRGB attribute that SetupGridModel uses
                    // for painting cells.
                    rectangle.Fill = CommonFunctions.GetSolidColorBrushFromRGB(node.Attributes["ColorRGB"].Value);
                    rectangle.Margin = new Thickness(2, 0, 0, 0);
                    CheckBox streamingOptionCheckBox = new CheckBox();
                    streamingOptionCheckBox.Click += StreamingOption_Click;
                    TextBlock checkBoxTextBlock = new TextBlock();
                    checkBoxTextBlock.Text = node.Attributes["Name"].Value;
                    checkBoxTextBlock.TextWrapping = TextWrapping.Wrap;
                    checkBoxTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                    streamingOptionCheckBox.Content = checkBoxTextBlock;
                    colorValuesStackPanel.Margin = new Thickness(0, 5, 0, 5);
                    colorValuesStackPanel.Children.Add(streamingOptionCheckBox);
                    colorValuesStackPanel.Children.Add(rectangle);
                    StreamingOptions.Children.Add(colorValuesStackPanel);

                    // Bind the CheckBox's checked status to the matching selection model's IsSelected property
                    CommonFunctions.BindData(GridModel.gridModel, streamingOptionCheckBox, $"SelectionOptions[{i}].IsSelected", System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty); // GridModel.gridModel.SelectionOptions = Items Sources
                    // i is 0 here only when there are no integer options, so the first color
                    // option is preselected only in that case.
                    if (i == 0)
                    {
                        GridModel.gridModel.SelectionOptions[i].IsSelected = true; // Set the first option's selected property to true
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread, which the wait below does not block. The order is: lock the
        /// panel, stop the timer, drop samples in the old layout, restart the device stream, then
        /// resume drawing.
        /// </summary>
        private async void StreamingOption_Click(object sender, RoutedEventArgs e)
        {
           
            // Disabled first so that further clicks cannot start a second restart.
            GridModel.gridModel.IsStreamingOptionsEnabled = false;

            System.Threading.Thread.Sleep(100);
            GridModel.gridModel.dt.Stop();
            

            List<byte> sample;
            // Drops samples laid out for the old selection.
            do { } while (GridModel.gridModel.GridValues.TryDequeue(out sample));

            foreach (KeyValuePair<string, GridCellModel> pair in GridModel.gridModel.gridDict)
            {
                // Disabled LightGray cells keep their marker color.
                if(pair.Value.CellColor != Brushes.LightGray)
                {
                    pair.Value.CellColor = Brushes.Transparent;
                }          
            }

            //Stop an start streaming in a target-dependent manner

            BackEnd.DeviceDictionary.GetDevDict(1)?.StopStreaming();

            // Cleared so that the wait below holds until the restart sets it true again.
            ICModel.CurrentIC.IsStreaming = false;      

            AddVariableStreamingClass.AddVariableStreaming();
            ReStartStreamingClass.ReStartStreaming();

            IsFirstCheck = false;
            // The next drawn sample rebuilds each cell's value list for the new selection.
            GridModel.gridModel.IsFirstSample = true;

            // Goes on only once ICModel.CurrentIC.IsStreaming turns true. Until then the UI thread
            // stays free.
            while (!ICModel.CurrentIC.IsStreaming) // Wait until restreaming done
            {
                // Polls every 100 ms with no time limit. If IsStreaming never turns true, the
                // timer stays stopped and the options stay disabled.
                await System.Threading.Tasks.Task.Delay(100);
            }

            TrackpadModel.trackpadModel.VariableStreamingDone = true;
            GridModel.gridModel.dt.Start();
            GridModel.gridModel.IsStreamingOptionsEnabled = true;

        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
          
            // Animates over 300 ms from the current state's width to the other one, then flips the
            // flag and the arrow.
            double fromWidth = isExpanded ? expandedWidth : collapsedWidth;
            double toWidth = isExpanded ? collapsedWidth : expandedWidth;

            var animation = new DoubleAnimation
            {
                From = fromWidth,
                To = toWidth,
                Duration = TimeSpan.FromMilliseconds(300),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
            };

            OptionsContainer.BeginAnimation(WidthProperty, animation);
            isExpanded = !isExpanded;
            ToggleButton.Content = isExpanded ? "⮜" : "⮞";
        }


        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (GridModel.gridModel != null)
            {
                // sender is this control; its visibility decides whether Dt_Tick draws or discards
                // samples.
                if ((sender as UserControl).IsVisible)
                {
                    GridModel.gridModel.IsGridActive = true;
                }
                else
                {
                    GridModel.gridModel.IsGridActive = false;
                }
            }
        }
    }
}
