/*
 * Builds a tabbed editor for a trackpad's per-channel settings, with one tab per child of the
 * trackpad's input-grid XML node, each showing a rows-by-columns matrix of controls taken from a
 * shared dictionary on the tree model. "bool" tabs place checkboxes in the cells, while "int" tabs
 * place clickable value cells with an integer edit box below them. Clicking a cell records it as
 * that tab's selected cell and loads its value into the edit box through two-way bindings to model
 * lists indexed by tab. Editing the box writes the value back to the cell and to the matching
 * byte's slider, and signed tabs also show the two's-complement reading. The tab index travels
 * through control names such as "EditBox_2" or "NewBorder_2", which the handlers parse back.
 */
using BackEnd;
using CommonModule;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Prism.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using TrackpadModule;
using Xceed.Wpf.Toolkit;

namespace TreeSettingsModule.PopUpSettings.CustomDialogs
{
	/// <summary>
	/// Interaction logic for TrackpadInputGrid.xaml
	/// </summary>
	public partial class TrackpadInputGrid : UserControl
	{
		/// <summary>
		/// Set after the first Loaded draw, because WPF can raise Loaded again whenever the control
		/// is re-attached to the visual tree.
		/// </summary>
		private bool loaded = false;
		
		/// <summary>
		/// While true, each cell control is detached from its previous Viewbox before reuse, since
		/// a WPF element can have only one parent.
		/// </summary>
		private bool firstdraw = true;
		
		/// <summary>
		/// True while a cell click is pushing its value into the edit box, so the resulting
		/// ValueChanged does not write that value back into the same cell.
		/// </summary>
		bool IsMouseDownEvent = false;

		/// <summary>
		/// One entry per tab, indexed like the tab. It starts as a placeholder TextBlock that is
		/// not in the dictionary, so edits have no effect on any cell until one is clicked.
		/// </summary>
		private List<TextBlock> ListOfSelectedTextboxes = new List<TextBlock>();

		public TrackpadInputGrid()
		{
			InitializeComponent();
			// Lets other modules request a redraw through the Prism event aggregator.
			EventAg.DrawTPInputGridEventAggregator.GetEvent<PubSubEvent>().Subscribe(() => DrawInputGrid());
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			//this is to prevent double drawing
			if (loaded == false)
			{
				DrawInputGrid();
				loaded = true;
			}
		}

		public void DrawInputGrid()
		{
			// Invoke runs the rebuild synchronously on the UI thread, so a redraw requested from
			// another thread can still touch the controls.
			System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
			{
				MainGrid.Children.Clear();
				int tabId = 0;
				TabControl tabControl = new TabControl { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
				int jIndex = 0;
				// Each child node becomes one tab. jIndex counts the tabs and is the index shared
				// by ListOfSelectedTextboxes and the three model lists appended at the end of the
				// loop.
				foreach (XmlNode xmlNode in TrackpadModel.trackpadModel.TrackpadInputGridNode.ChildNodes)
				{
					TabItem item = new TabItem { Header = xmlNode.Attributes["Name"].Value, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
					Grid grid = new Grid();
					tabControl.Items.Add(item);
					item.Content = grid;
					//Draw Matrix
					Viewbox viewbox = new Viewbox();
					// The inner grid has the scaled sensor size, and the Viewbox stretches it to
					// fill the tab.
					Grid mainGrid = new Grid { Width = TrackpadModel.trackpadModel.XResolutionScaled, Height = TrackpadModel.trackpadModel.YResolutionScaled };
					viewbox.Child = mainGrid;
					ListOfSelectedTextboxes.Add(new TextBlock());
					// With SwitchXY the matrix is transposed: model columns become grid rows and
					// model rows become grid columns, and each cell's placement below swaps row
					// and col to match.
					for (int col = 0; col < TrackpadModel.trackpadModel.AmountOfColumns; col++)
					{
						if (TrackpadModel.trackpadModel.SwitchXY == false)
							mainGrid.ColumnDefinitions.Add(new ColumnDefinition());
						else
							mainGrid.RowDefinitions.Add(new RowDefinition());
					}
					for (int row = 0; row < TrackpadModel.trackpadModel.AmountOfRows; row++)
					{
						if (TrackpadModel.trackpadModel.SwitchXY == false)
							mainGrid.RowDefinitions.Add(new RowDefinition());
						else
							mainGrid.ColumnDefinitions.Add(new ColumnDefinition());
					}
					// Channel number shown in tooltips. It counts cells row by row within the tab,
					// so with 4 columns the cell at row 1, col 2 is channel 6.
					int byteCount = 0;
					switch (xmlNode.Attributes["DataType"].Value.ToLower())
					{
						case "bool":
							for (int row = 0; row < TrackpadModel.trackpadModel.AmountOfRows; row++)
							{
								for (int col = 0; col < TrackpadModel.trackpadModel.AmountOfColumns; col++)
								{
									Border border = new Border();
									Viewbox v = new Viewbox();
									// Cells are keyed "row-col" under the node name, for example
									// "1-2". A missing key throws KeyNotFoundException.
									var checkBox = TreeSettingsModel.treeModel.TrackpadInputGridDictionary[xmlNode.Name][row + "-" + col] as CheckBox;
									checkBox.Click += BoolCheck_Click;
									if (firstdraw)
									{
										if (checkBox.Parent != null)
											(checkBox.Parent as Viewbox).Child = null;
									}
									v.Child = checkBox;

									if (TrackpadModel.trackpadModel.SwitchXY == false)
									{
										border.SetValue(Grid.RowProperty, row);
										border.SetValue(Grid.ColumnProperty, col);
										v.SetValue(Grid.RowProperty, row);
										v.SetValue(Grid.ColumnProperty, col);
									}
									else
									{
										border.SetValue(Grid.RowProperty, col);
										border.SetValue(Grid.ColumnProperty, row);
										v.SetValue(Grid.RowProperty, col);
										v.SetValue(Grid.ColumnProperty, row);
									}
									if (TrackpadModel.trackpadModel.SwitchXY == false)
									{
										if (TrackpadModel.trackpadModel.RxTxMappingAvailable)
										{
											try
											{
												// Tx labels are read after the column entries of
												// RxTxMapping, and Rx labels from its start. With 10
												// columns, row 2 reads RxTxMapping[12]. An
												// out-of-range index leaves this cell without a
												// tooltip and turns mapping off for every later
												// cell.
												v.ToolTip = "Channel " + byteCount + Environment.NewLine + "Row " + row + " (Tx" + TrackpadModel.trackpadModel.RxTxMapping[TrackpadModel.trackpadModel.AmountOfColumns + row] + ")"
																										+ Environment.NewLine + "Col " + col + " (Rx" + TrackpadModel.trackpadModel.RxTxMapping[col] + ")";
											}
											catch
											{
												MessageClass.PublishMessage("RxTxMapping is out of bounds and has been disabled!", Brushes.Red);
												TrackpadModel.trackpadModel.RxTxMappingAvailable = false;
											}
										}
										else
											v.ToolTip = "Channel " + byteCount + Environment.NewLine + "Row " + row + Environment.NewLine + "Col " + col;
									}
									else
									{
										if (TrackpadModel.trackpadModel.RxTxMappingAvailable)
										{
											try
											{
												v.ToolTip = "Channel " + byteCount + Environment.NewLine + "Row " + col + " (Tx" + TrackpadModel.trackpadModel.RxTxMapping[TrackpadModel.trackpadModel.AmountOfColumns + row] + ")"
																										+ Environment.NewLine + "Col " + row + " (Rx" + TrackpadModel.trackpadModel.RxTxMapping[col] + ")";
											}
											catch
											{
												MessageClass.PublishMessage("RxTxMapping is out of bounds and has been disabled!", Brushes.Red);
												TrackpadModel.trackpadModel.RxTxMappingAvailable = false;
											}
										}
										else
											v.ToolTip = "Channel " + byteCount + Environment.NewLine + "Row " + col + Environment.NewLine + "Col " + row;
									}

									border.BorderBrush = Brushes.Black;
									border.BorderThickness = new Thickness(1, 1, 1, 1);
									mainGrid.Children.Add(v);
									// The border is added after the Viewbox so it is drawn on top.
									// With no Background set, its interior is not hit-testable, so
									// clicks still reach the checkbox.
									mainGrid.Children.Add(border);

									byteCount++;
								}
							}
							break;
						case "int":
							// Two rows: the matrix Viewbox, added at the end without a row, goes
							// to row 0, and the edit panel goes to row 1.
							grid.RowDefinitions.Add(new RowDefinition());
							grid.RowDefinitions.Add(new RowDefinition());
							StackPanel stackPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
							stackPanel.Height = 55;
							TextBlock name = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5) };
							IntegerUpDown editBox = new IntegerUpDown { Margin = new Thickness(5) };
							// The "_index" suffix is parsed back in NewEditBox_ValueChanged to
							// find this tab's node and selected cell.
							editBox.Name = "EditBox_" + jIndex;
							editBox.ValueChanged += NewEditBox_ValueChanged;
							stackPanel.Children.Add(name);
							stackPanel.Children.Add(editBox);
							if (xmlNode.Attributes["IsSigned"].Value.ToLower() == "true")
							{
								// The name "FinalVal" is how NewEditBox_ValueChanged locates this
								// block within the edit box's parent panel.
								TextBlock finalVal = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5), Name = "FinalVal" };
								stackPanel.Children.Add(finalVal);
								BindData(TreeSettingsModel.treeModel.TrackpadInputGridFinalValues, editBox, "[" + jIndex + "]", TextBlock.TextProperty);
							}
							// The indexer path "[jIndex]" binds the edit box to this tab's slot in
							// the selected-values list. The slot itself is appended at the end of
							// this loop pass.
							BindData(TreeSettingsModel.treeModel.TrackpadInputGridSelectedValues, editBox, "[" + jIndex + "]", IntegerUpDown.ValueProperty);
							BindData(TreeSettingsModel.treeModel.TrackpadInputGridSelectedValuesText, name, "[" + jIndex + "]", TextBlock.TextProperty);
							stackPanel.SetValue(Grid.RowProperty, 1);
							grid.Children.Add(stackPanel);
							int byteCountCol = 0;
							for (int row = 0; row < TrackpadModel.trackpadModel.AmountOfRows; row++)
							{
								for (int col = 0; col < TrackpadModel.trackpadModel.AmountOfColumns; col++)
								{
									// A Transparent background, unlike null, makes the whole cell
									// area clickable.
									Border border = new Border { Background = Brushes.Transparent };
									Viewbox v = new Viewbox();
									// Int cells are keyed by a plain running index in row-major
									// order ("0", "1", ...), not by "row-col".
									var textBlock = TreeSettingsModel.treeModel.TrackpadInputGridDictionary[xmlNode.Name][byteCountCol + ""] as TextBlock;
									textBlock.Name = "NewText_" + jIndex;
									border.Name = "NewBorder_" + jIndex;
									border.MouseLeftButtonDown += NewText_MouseLeftButtonDown;
									textBlock.Margin = new Thickness(1);
									if (firstdraw)
									{
										if (textBlock.Parent != null)
											(textBlock.Parent as Viewbox).Child = null;
									}
									v.Child = textBlock;
									if (TrackpadModel.trackpadModel.SwitchXY == false)
									{
										border.SetValue(Grid.RowProperty, row);
										border.SetValue(Grid.ColumnProperty, col);
										v.SetValue(Grid.RowProperty, row);
										v.SetValue(Grid.ColumnProperty, col);
									}
									else
									{
										border.SetValue(Grid.RowProperty, col);
										border.SetValue(Grid.ColumnProperty, row);
										v.SetValue(Grid.RowProperty, col);
										v.SetValue(Grid.ColumnProperty, row);
									}
									if (TrackpadModel.trackpadModel.SwitchXY == false)
									{
										if (TrackpadModel.trackpadModel.RxTxMappingAvailable)
										{
											try
											{
												v.ToolTip = "Channel " + byteCount + Environment.NewLine + "Row " + row + " (Tx" + TrackpadModel.trackpadModel.RxTxMapping[TrackpadModel.trackpadModel.AmountOfColumns + row] + ")"
																										+ Environment.NewLine + "Col " + col + " (Rx" + TrackpadModel.trackpadModel.RxTxMapping[col] + ")";
												// The tooltip is copied to the border only when
												// mapping succeeds. The click handler falls back to
												// the Viewbox tooltip otherwise.
												border.ToolTip = v.ToolTip.ToString();
											}
											catch
											{
												MessageClass.PublishMessage("RxTxMapping is out of bounds and has been disabled!", Brushes.Red);
												TrackpadModel.trackpadModel.RxTxMappingAvailable = false;
											}
										}
										else
											v.ToolTip = "Channel " + byteCount + Environment.NewLine + "Row " + row + Environment.NewLine + "Col " + col;
									}
									else
									{
										if (TrackpadModel.trackpadModel.RxTxMappingAvailable)
										{
											try
											{
												v.ToolTip = "Channel " + byteCount + Environment.NewLine + "Row " + col + " (Tx" + TrackpadModel.trackpadModel.RxTxMapping[TrackpadModel.trackpadModel.AmountOfColumns + row] + ")"
																										+ Environment.NewLine + "Col " + row + " (Rx" + TrackpadModel.trackpadModel.RxTxMapping[col] + ")";
												border.ToolTip = v.ToolTip.ToString();
											}
											catch
											{
												MessageClass.PublishMessage("RxTxMapping is out of bounds and has been disabled!", Brushes.Red);
												TrackpadModel.trackpadModel.RxTxMappingAvailable = false;
											}
										}
										else
											v.ToolTip = "Channel " + byteCount + Environment.NewLine + "Row " + col + Environment.NewLine + "Col " + row;
									}

									border.BorderBrush = Brushes.Black;
									border.BorderThickness = new Thickness(1, 1, 1, 1);
									border.Child = v;
									mainGrid.Children.Add(border);
									byteCount++;
									byteCountCol++;
								}
							}
							break;
					}
					// Appends this tab's slots so that list index equals jIndex for the bindings
					// created above.
					TreeSettingsModel.treeModel.TrackpadInputGridSelectedValuesText.Add("");
					TreeSettingsModel.treeModel.TrackpadInputGridFinalValues.Add("");
					TreeSettingsModel.treeModel.TrackpadInputGridSelectedValues.Add(0);
					jIndex++;

					tabId++;
					grid.Children.Add(viewbox);
				}
				MainGrid.Children.Add(tabControl);
			}));
		}

		private void NewEditBox_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			IntegerUpDown editBox = sender as IntegerUpDown;
			// Logic to handle value change
			if (editBox.Value.HasValue)
			{
				// Recovers the tab index from the name, for example "EditBox_2" gives 2.
				var selectedIndex = int.Parse(editBox.Name.Split('_')[1]);
				var selectedValue = editBox.Value.Value;
				var node = TrackpadModel.trackpadModel.TrackpadInputGridNode.ChildNodes[selectedIndex];
				string selectedTag = node.Name;
				string startAddress = node.Attributes["StartAddress"].Value;
				TextBlock selectedTextBlock = ListOfSelectedTextboxes[selectedIndex];
				if (selectedTextBlock != null)
				{
					// Skipped during a cell click, because the value came from that cell.
					if (!IsMouseDownEvent)
						selectedTextBlock.Text = selectedValue + "";
					// Only a text block that is really one of this node's cells is written
					// through. The placeholder has no key, so FirstOrDefault returns a null key
					// and the step is skipped.
					if (!string.IsNullOrEmpty(TreeSettingsModel.treeModel.TrackpadInputGridDictionary[selectedTag].FirstOrDefault(x => x.Value == selectedTextBlock).Key))
					{
						// The byte is looked up by the node's start address plus the cell's Tag.
						var b = ByteDictionary.GetByte(startAddress + "_" + selectedTextBlock.Tag);

						if (b != null && b.Properties.Count > 0)
							b.Properties.First().TreeSlider = selectedValue;
					}
				}

				if (node.Attributes["IsSigned"]?.Value.ToLower() == "true")
				{
					// Bit width of the channel. A single range such as "0-5" gives 6 bits. For
					// multi-byte channels the comma-separated ranges are summed, so "0-7,0-3"
					// gives 8 + 4 = 12.
					int bitlength = 0;
					if (TrackpadModel.trackpadModel.TrackpadInputGridNode.ChildNodes[selectedIndex].Attributes["AmountOfBytesPerChannel"].Value.ToLower() == "1")
						bitlength = int.Parse(TrackpadModel.trackpadModel.TrackpadInputGridNode.ChildNodes[selectedIndex].Attributes["BitIndex"].Value.Split('-')[1]) - int.Parse(TrackpadModel.trackpadModel.TrackpadInputGridNode.ChildNodes[selectedIndex].Attributes["BitIndex"].Value.Split('-')[0]) + 1;
					else
					{
						foreach (string s in TrackpadModel.trackpadModel.TrackpadInputGridNode.ChildNodes[selectedIndex].Attributes["BitIndex"].Value.Split(','))
						{
							bitlength += int.Parse(s.Split('-')[1]) - int.Parse(s.Split('-')[0]) + 1;
						}
					}

					var FinalValueBlock= MahApps.Metro.Controls.TreeHelper.FindChild<TextBlock>(editBox.Parent, "FinalVal");
					FinalValueBlock.Text = "Final Value: " + GetTwosComplement(selectedValue, bitlength);
				}
			}

			// Also cleared here because the click handler's value assignment raises this event
			// synchronously.
			IsMouseDownEvent = false;
		}

		private void NewText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Tab index from the border name, for example "NewBorder_3" gives 3.
			var ID = int.Parse((sender as Border).Name.Split('_')[1]);
			ListOfSelectedTextboxes[ID] = (sender as Border).Child as Viewbox != null ? (((sender as Border).Child as Viewbox).Child as TextBlock) : null;
			IsMouseDownEvent = true;
			// Clears the highlight from every cell of this tab's matrix before marking the clicked
			// one.
			foreach (Border g in CommonFunctions.FindVisualChildren<Border>((sender as Border).Parent))
			{
				g.Background = Brushes.Transparent;
			}
			// Assigning the selected value updates the edit box through its two-way binding. The
			// flag set above stops that change from being written back to the cell. If the cell
			// text is not an integer, Parse throws FormatException.
			TreeSettingsModel.treeModel.TrackpadInputGridSelectedValues[ID] = int.Parse(((((sender as Border).Child as Viewbox).Child) as TextBlock).Text);
			// Reset here because ValueChanged does not fire when the value is unchanged.
			IsMouseDownEvent = false;
			// The label under the matrix shows the clicked cell's channel and position tooltip.
			TreeSettingsModel.treeModel.TrackpadInputGridSelectedValuesText[ID] = ((sender as Border).ToolTip ?? ((sender as Border).Child as Viewbox)?.ToolTip)?.ToString();

			(sender as Border).Background = Brushes.LightGreen;
		}

		private void BoolCheck_Click(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Two-way binding of a Control property to an indexed path on Source. A separate overload
		/// exists for TextBlock because TextBlock is not a Control.
		/// </summary>
		public void BindData(object Source, Control control, string propToBind, DependencyProperty propToBindTo, IValueConverter converter = null)
		{
			// Create a new binding for the control property
			Binding myBinding = new Binding
			{
				Source = Source,
				Path = new PropertyPath(propToBind),
				Mode = BindingMode.TwoWay,
				Converter = converter
			};
			// Bind the property of the control to the source
			control.SetBinding(propToBindTo, myBinding);
		}

		public void BindData(object Source, TextBlock control, string propToBind, DependencyProperty propToBindTo, IValueConverter converter = null)
		{
			// Create a new binding for the control property
			Binding myBinding = new Binding
			{
				Source = Source,
				Path = new PropertyPath(propToBind),
				Mode = BindingMode.TwoWay,
				Converter = converter
			};
			// Bind the property of the control to the source
			control.SetBinding(propToBindTo, myBinding);
		}

		/// <summary>
		/// Reads the low amountofbits bits of value as a signed number. For example, 61 with 6 bits
		/// is 111101; its top bit is set, so the bits are inverted to 000010 = 2, one is added to
		/// get 3, and the result is "-3". amountofbits must be 1 to 16, or the index check below
		/// throws.
		/// </summary>
		public string GetTwosComplement(int value, int amountofbits)
		{
			byte[] baBytes = new byte[2];
			baBytes[0] = (byte)value;
			baBytes[1] = (byte)(value >> 8);

			// BitArray lists bits least significant first, so Take keeps the low bits, and index
			// amountofbits-1 is the sign bit.
			int[] local_Array = new BitArray(baBytes).Cast<bool>().Select(bit => bit ? 1 : 0).ToArray().Take(amountofbits).ToArray();
			if (local_Array[amountofbits-1] == 1)
			{
				StringBuilder fullpayloadinbits = new StringBuilder();
				// Walking from the top bit down inverts each bit and builds the binary string most
				// significant bit first.
				for (int i = amountofbits-1; i >= 0; i--)
				{
					if (local_Array[i] == 0)
						local_Array[i] = 1;
					else if (local_Array[i] == 1)
						local_Array[i] = 0;

					fullpayloadinbits.Append(local_Array[i].ToString());
				}
				int displacementDecimal = Convert.ToInt32(fullpayloadinbits.ToString(), 2);
				int oneDecimal = Convert.ToInt32("1", 2);
				return (Convert.ToInt32(Convert.ToString(displacementDecimal + oneDecimal, 2), 2) * -1).ToString();
			}
			else
				return value.ToString();
		}

	}
}
