/*
 * Builds a WPF grid view at run time from the shared GridModel. The constructor sets up the model,
 * then DrawGrid adds row and column definitions and one bound cell per position, storing each
 * cell's model in gridDict, and DrawPanel adds the streaming option controls read from the model's
 * XML node. Every option control is bound to a SelectionOptions entry and shares one click
 * handler, which stops the display timer and the device, clears queued values and cell colours,
 * restarts streaming and waits for it before resuming. A side panel expands and collapses by
 * animated width, and visibility is mirrored into IsGridActive.
 */
using BackEnd;
using CommonModule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using System.Windows.Media.Animation;
using System.Threading;
using System.Threading.Tasks;
using GridModule;
using TrackpadModule;

namespace GridModule
{
    /// <summary>
    /// Interaction logic for GridModuleView.xaml
    /// </summary>
    public partial class GridModuleView : UserControl
    {
        /// <summary>
        /// These are the two widths the options panel animates between; isExpanded starts false, so
        /// the first toggle click goes from 30 to 250.
        /// </summary>
        private readonly double collapsedWidth = 30;
        private readonly double expandedWidth = 250;
        private bool isExpanded = false;
        private bool IsFirstCheck = true;

        public GridModuleView()
        {
            // SetupGridModel runs before DrawGrid, which reads the row and column counts, GridNode
            // and gridDict from the same shared model; DataContext is set only after the cells
            // exist.
            InitializeComponent();
            GridModel.gridModel.SetupGridModel();
            DrawGrid();
            this.DataContext = GridModel.gridModel;
        }

        public void DrawGrid()
        {
            // index counts cells in row-major order and becomes the channel number: with 4
            // columns, the cell at row 1, column 2 is channel 1*4+2 = 6.
            int index = 0;
            //DRAWING THE COLUMNS
            for (int i = 0; i < GridModel.gridModel.AmountOfColumns; i++)
            {
                ColumnDefinition columnDefinition = new ColumnDefinition();
                // Definitions are added to whatever MainGrid already holds rather than replacing
                // them; each gets the default star size, so rows and columns share the space
                // equally.
                MainGrid.ColumnDefinitions.Add(columnDefinition);
            }
            //DRAWING THE ROWS
            for (int i = 0; i < GridModel.gridModel.AmountOfRows; i++)
            {
                RowDefinition rowDefinition = new RowDefinition();
                MainGrid.RowDefinitions.Add(rowDefinition);
            }
            //DRAWING THE CELLS
            index = 0;
            for (int i = 0; i < GridModel.gridModel.AmountOfRows; i++)
            {
                for (int j = 0; j < GridModel.gridModel.AmountOfColumns; j++)
                {
                    GridCellModel gridCellViewModel = new GridCellModel();

                    GridCellView gridCellView = new GridCellView();

                    // Append to ToolTip from GridModel gridModel.GridNode.Attributes - CycleTooltipEnabled, ChannelTooltipEnabled
                    if (GridModel.gridModel.GridNode.Attributes["CycleTooltipEnabled"]?.Value.ToLower() == "true")
                    {
                        // The attribute is compared to "true" ignoring case; a missing attribute
                        // yields null through ?. and adds no tooltip. The cycle number is the row
                        // index i.
                        gridCellView.ToolTip = "Cycle " + i.ToString();
                    }
                    if (GridModel.gridModel.GridNode.Attributes["ChannelTooltipEnabled"]?.Value.ToLower() == "true")
                    {
                        // When both attributes are on, the channel line goes under the cycle line,
                        // e.g. "Cycle 1" then "Channel 6".
                        if (gridCellView.ToolTip != null)
                        {
                            gridCellView.ToolTip += Environment.NewLine + "Channel " + index.ToString();
                        }
                        else
                        {
                            gridCellView.ToolTip = "Channel " + index.ToString();
                        }
                    }
                    // This is incremented for every cell whether or not a tooltip is shown, so the
                    // channel number stays tied to the cell's position.
                    index += 1;

                    gridCellView.SetValue(Grid.RowProperty, i);
                    gridCellView.SetValue(Grid.ColumnProperty, j);
                    // Left and top borders are set only on the first column and row, while right
                    // and bottom borders are set on every cell, so each line between neighbours is
                    // drawn once, 1 unit thick.
                    gridCellView.GridCellBorder.BorderThickness = new Thickness(j == 0 ? 1 : 0, i == 0 ? 1 : 0, 1, 1);
                    // The cell model is stored under a "row-col" key such as "1-2";
                    // StreamingOption_Click later walks these entries to reset colours.
                    GridModel.gridModel.gridDict.Add(String.Format("{0}-{1}", i, j), gridCellViewModel);
                    CommonFunctions.BindData(gridCellViewModel, gridCellView.ValuesPanel, "DisplayValues", ItemsControl.ItemsSourceProperty);
                    // The colour starts transparent before CellColor is bound to the cell's
                    // Background.
                    gridCellViewModel.CellColor = Brushes.Transparent;
                    CommonFunctions.BindData(gridCellViewModel, gridCellView, "CellColor", Control.BackgroundProperty);
                    MainGrid.Children.Add(gridCellView);
                }
            }
            //DRAWING THE PANELS
            DrawPanel();
            return;
        }

        public void DrawPanel()
        {
            TextBlock textBlock = new TextBlock();
            textBlock.Text = "STREAMING OPTIONS";
            textBlock.FontWeight = FontWeights.Bold;
            StreamingOptions.Children.Add(textBlock);
            textBlock.Margin = new Thickness(0, 0, 0, 5);
            // index runs across both loops, so integer options take the first SelectionOptions
            // slots and colour options follow: with 3 integer entries, the first colour entry
            // binds to SelectionOptions[3].
            int index = 0;
            if (GridModel.gridModel.GridNode.SelectSingleNode("IntegerDisplay") != null)
            foreach (XmlNode item in GridModel.gridModel.GridNode.SelectSingleNode("IntegerDisplay"))
            {
                RadioButton radioButton = new RadioButton();
                radioButton.Click += StreamingOption_Click;

                TextBlock label = new TextBlock();
                label.Text = item.Attributes["Name"].Value;
                label.TextWrapping = TextWrapping.Wrap; // Ensure text wraps properly
                label.TextTrimming = TextTrimming.CharacterEllipsis; // Optional: Handles text overflow gracefully

                radioButton.Content = label;

                // The shared group name lets only one integer option be checked at a time; each
                // XML child must carry a Name attribute.
                radioButton.GroupName = "IntegerStreamingValues";
                StreamingOptions.Children.Add(radioButton);
                radioButton.Margin = new Thickness(0, 0, 0, 5);
                CommonFunctions.BindData(GridModel.gridModel, radioButton, String.Format("SelectionOptions[{0}].IsSelected", index), System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty);
                // Only the overall first option is pre-selected, set through the model so the
                // binding checks the control.
                if (index == 0)
                    GridModel.gridModel.SelectionOptions[index].IsSelected = true;

                index++;
            }
            // DRAWING BIT MASKS
            if (GridModel.gridModel.GridNode.SelectSingleNode("ColorDisplay") != null)
            {
                foreach (XmlNode item in GridModel.gridModel.GridNode.SelectSingleNode("ColorDisplay"))
                {
                    StackPanel stackPanel = new StackPanel();
                    stackPanel.Orientation = Orientation.Horizontal;

                    // Create and Add the Rect Colour Filter:
                    Rectangle rectangle = new Rectangle();
                    rectangle.Height = 10;
                    rectangle.Width = 20;
                    // ColorRGB holds three comma-separated decimal numbers, e.g. "255,128,0" gives
                    // R=255, G=128, B=0; fewer than three parts fails on indexing and non-numeric
                    // parts fail in int.Parse.
                    string[] RGB = item.Attributes["ColorRGB"].Value.Split(',');
                    string R = RGB[0];
                    string G = RGB[1];
                    string B = RGB[2];
                    rectangle.Fill = new SolidColorBrush(Color.FromRgb((byte)int.Parse(R), (byte)int.Parse(G), (byte)int.Parse(B)));
                    rectangle.Margin = new Thickness(2, 0, 0, 0);

                    // Create and Add CheckBox Element:
                    CheckBox checkBoxUC = new CheckBox();
                    checkBoxUC.Click += StreamingOption_Click;
                    // Create and add the text label with wrapping enabled
                    TextBlock labelUC = new TextBlock();
                    labelUC.Text = item.Attributes["Name"].Value;
                    labelUC.TextWrapping = TextWrapping.Wrap; // Ensure text wraps properly
                    labelUC.TextTrimming = TextTrimming.CharacterEllipsis; // Optional: Handles text overflow gracefully
                    checkBoxUC.Content = labelUC;

                    // Add CheckBox Container:
                    stackPanel.Margin = new Thickness(0, 5, 0, 5);

                    stackPanel.Children.Add(checkBoxUC);
                    stackPanel.Children.Add(rectangle);

                    // Add to Panel:
                    StreamingOptions.Children.Add(stackPanel);

                    CommonFunctions.BindData(GridModel.gridModel, checkBoxUC, String.Format("SelectionOptions[{0}].IsSelected", index), System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty);
                    // This branch is reached only when there are no IntegerDisplay entries, since
                    // otherwise index is already past 0.
                    if (index == 0)
                        GridModel.gridModel.SelectionOptions[index].IsSelected = true;
                    index++;
                }
            }
        }


        /// <summary>
        /// Shared by radio buttons and mask checkboxes: it halts the timer, drops queued samples,
        /// stops the device and waits until streaming restarts.
        /// </summary>
        private async void StreamingOption_Click(object sender, RoutedEventArgs e)
        {
			// Options are disabled first and re-enabled only at the end, after streaming is back.
			// Thread.Sleep blocks the UI thread for 100 ms before the timer stops.
			GridModel.gridModel.IsStreamingOptionsEnabled = false;
			Thread.Sleep(100);
			GridModel.gridModel.dt.Stop();
			
			while (GridModel.gridModel.GridValues.TryDequeue(out _));
			
			// Cells whose CellColor is the shared Brushes.LightGray instance keep it, and all
			// others go back to transparent; the test compares references.
			foreach (KeyValuePair<string, GridCellModel> kvp in GridModel.gridModel.gridDict)
			{
				if (kvp.Value.CellColor != Brushes.LightGray)
					kvp.Value.CellColor = Brushes.Transparent;
			}
			
			// If no device is returned for key 1, the ?. skips the stop call.
			DeviceDictionary.GetDevDict(1)?.StopStreaming();
			
			// IsStreaming is cleared before the restart calls, so the wait loop below ends only
			// once streaming is flagged as running again.
			ICModel.CurrentIC.IsStreaming = false;

			
			AddVariableStreamingClass.AddVariableStreaming();
			ReStartStreamingClass.ReStartStreaming();

			IsFirstCheck = false;
			GridModel.gridModel.IsFirstSample = true;
			
			// Polls every 100 ms without blocking the UI thread until IsStreaming turns true
			// again.
			while (!ICModel.CurrentIC.IsStreaming)
			{
				// There is no timeout: if IsStreaming never becomes true, the timer stays stopped
				// and the options stay disabled.
				await Task.Delay(100);
			}
			TrackpadModule.TrackpadModel.trackpadModel.VariableStreamingDone = true;
			GridModel.gridModel.dt.Start();
			GridModel.gridModel.IsStreamingOptionsEnabled = true;
		}

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // Animation start and target width
            double fromWidth = isExpanded ? expandedWidth : collapsedWidth;
            double toWidth = isExpanded ? collapsedWidth : expandedWidth;

            // Animate width
            var animation = new DoubleAnimation
            {
                From = fromWidth,
                To = toWidth,
                Duration = TimeSpan.FromMilliseconds(300),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
            };

            OptionsContainer.BeginAnimation(Grid.WidthProperty, animation);

            // Update state
            isExpanded = !isExpanded;

            // Change button icon
            ToggleButton.Content = isExpanded ? "⮜" : "⮞";
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The null check skips the update if the shared model is not set; otherwise
            // IsGridActive follows IsVisible in both directions.
            if (GridModel.gridModel != null)
            {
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
