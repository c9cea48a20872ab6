/*
 * Builds a tabbed editor for trackpad settings. Each tab holds a grid of cells, one per trackpad
 * channel, copied from controls in a per-property dictionary. DrawInputGrid walks the child nodes
 * of an XML description. It makes one tab for each node whose name has an entry in
 * TreeSettingsModel.treeModel.TrackpadInputGridDictionary. Boolean tabs copy check boxes, and
 * integer tabs copy text cells plus an edit panel. Clicking an integer cell stores that cell per
 * tab and loads its number into the edit box. Editing the number then writes it back to the
 * matching ByteDictionary property. The tab index (counter) is baked into control names and used
 * as the index into the shared per-tab lists.
 */
using CommonModule;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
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
        /// Guards UserControl_Loaded so the grid is drawn only on the first Loaded event, because
        /// Loaded can fire again when the control re-enters the visual tree.
        /// </summary>
        private Boolean loaded = false;
        /// <summary>
        /// Set true when an integer cell is clicked and cleared on every exit from
        /// NewEditBox_ValueChanged.
        /// </summary>
        private Boolean IsMouseDownEvent = false;
        Boolean firstdraw = true;
        /// <summary>
        /// Indexed by tab counter: the TextBlock of the cell last clicked in that tab, or a
        /// placeholder without a Tag until a cell is clicked.
        /// </summary>
        List<TextBlock> ListOfSelectedTextboxes = new List<TextBlock>();
        public TrackpadInputGrid()
        {
            InitializeComponent();

            // Redraws whenever the Prism event on this aggregator is published, so other modules
            // can rebuild the grid after the model changes.
            EventAg.DrawTPInputGridEventAggregator.GetEvent<PubSubEvent>().Subscribe(() => DrawInputGrid());
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!loaded)
            {
                DrawInputGrid();
                loaded = true;
            }
        }


        /// <summary>
        /// Rebuilds all tabs from scratch on each call; MainGrid is cleared first, so repeated
        /// calls replace rather than append.
        /// </summary>
        public void DrawInputGrid()
        {
            // Invoke runs the build synchronously on the UI thread, so callers on other threads,
            // such as event publishers, can call this and wait for it.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var trackpadModel = TrackpadModel.trackpadModel;
                var treeModel = TreeSettingsModel.treeModel;
                // With no XML description the method leaves whatever grid is already shown
                // untouched.
                if(trackpadModel.TrackpadInputGridNode == null)
                {
                    return;
                }
                MainGrid.Children.Clear();

                TabControl tabControl = new TabControl
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                };

                int counter = 0;
                // counter advances only when a tab is actually created, so it equals the tab
                // index; NewEditBox_ValueChanged relies on the same skipping rule to map an index
                // back to its node.
                foreach (XmlNode childNode in trackpadModel.TrackpadInputGridNode.ChildNodes)
                {
                    string property = childNode.Name;
                    // Every child node must carry a DataType attribute; the indexer returns null
                    // for a missing one and .Value would then throw.
                    string dataType = childNode.Attributes["DataType"].Value.ToLowerInvariant();

                    // Nodes without a dictionary entry get no tab and do not consume a counter
                    // value.
                    if (treeModel.TrackpadInputGridDictionary.TryGetValue(property, out var propertyElementDictionary))
                    {
                        TabItem tabItem = new TabItem
                        {
                            Header = childNode.Attributes["Name"].Value,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch
                        };

                        Grid newGrid = new Grid();

                        tabItem.Content = newGrid;
                        tabControl.Items.Add(tabItem);

                        Viewbox viewbox = new Viewbox();
                        // The inner grid has the scaled trackpad resolution as a fixed size, and
                        // the surrounding Viewbox stretches it to fit the tab.
                        Grid TrackpadInnerGrid = new Grid
                        {
                            Width = trackpadModel.XResolutionScaled,
                            Height = trackpadModel.YResolutionScaled
                        };

                        viewbox.Child = TrackpadInnerGrid;


                        // With SwitchXY the layout is transposed: for 4 columns and 3 rows the
                        // grid normally gets 4 columns and 3 rows, but switched it gets 3 columns
                        // and 4 rows.
                        for (int col = 0; col < trackpadModel.AmountOfColumns; col++)
                        {
                            if (!trackpadModel.SwitchXY)
                            {
                                TrackpadInnerGrid.ColumnDefinitions.Add(new ColumnDefinition());
                            }
                            else
                            {
                                TrackpadInnerGrid.RowDefinitions.Add(new RowDefinition());
                            }
                        }

                        for (int row = 0; row < trackpadModel.AmountOfRows; row++)
                        {
                            if (!trackpadModel.SwitchXY)
                            {
                                TrackpadInnerGrid.RowDefinitions.Add(new RowDefinition());
                            }
                            else
                            {
                                TrackpadInnerGrid.ColumnDefinitions.Add(new ColumnDefinition());
                            }
                        }

                        // Advances for every cell, including skipped ones, so a cell's channel
                        // number is row * AmountOfColumns + col; with 4 columns, row 2 col 1 is
                        // channel 9.
                        int CoordinateCounter = 0;
                        if (dataType == "bool")
                        {
                            for (int row = 0; row < trackpadModel.AmountOfRows; row++)
                            {
                                for (int col = 0; col < trackpadModel.AmountOfColumns; col++)
                                {
                                    // Boolean cells are keyed as "row-col", e.g. "2-1", while
                                    // integer cells use a flat index.
                                    var key = $"{row}-{col}";
                                    if (!propertyElementDictionary.TryGetValue(key, out var element))
                                    {
                                        CoordinateCounter++;
                                        continue;
                                    }

                                    if (!(element is CheckBox checkBox))
                                    {
                                        CoordinateCounter++;
                                        continue;
                                    }

                                    // A fresh CheckBox is built and the original's IsChecked
                                    // binding copied onto it, so the grid cell edits the same
                                    // source as the dictionary's control.
                                    var newCheckBox = new CheckBox();

                                    // Copy the binding if present.
                                    var bindingExpression = BindingOperations.GetBindingBase(
                                        checkBox,
                                        ToggleButton.IsCheckedProperty
                                    );
                                    if (bindingExpression != null)
                                    {
                                        newCheckBox.SetBinding(ToggleButton.IsCheckedProperty, bindingExpression);
                                    }

                                    newCheckBox.Click += BoolCheck_Click;

                                    // Wrap in Border + Viewbox
                                    var border = new Border
                                    {
                                        BorderBrush = Brushes.Black,
                                        BorderThickness = new Thickness(1),
                                    };

                                    var cellViewbox = new Viewbox { Child = newCheckBox };

                                    // Position
                                    SetCellPosition(border, row, col, trackpadModel.SwitchXY);
                                    SetCellPosition(cellViewbox, row, col, trackpadModel.SwitchXY);

                                    // ToolTip
                                    cellViewbox.ToolTip = GetCellToolTip(CoordinateCounter, row, col, trackpadModel);

                                    border.Child = cellViewbox;
                                    TrackpadInnerGrid.Children.Add(border);

                                    CoordinateCounter++;
                                }
                            }
                        }
                        else if (dataType == "int")
                        {
                            // Row 0 takes the trackpad Viewbox, which is added later without a row
                            // set, and row 1 takes the edit panel.
                            newGrid.RowDefinitions.Add(new RowDefinition());
                            newGrid.RowDefinitions.Add(new RowDefinition());

                            var txtStackPanel = new StackPanel
                            {
                                Orientation = Orientation.Horizontal,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                Height = 55
                            };

                            var txt = new TextBlock
                            {
                                VerticalAlignment = VerticalAlignment.Center,
                                Margin = new Thickness(5)
                            };

                            // The name carries the tab index after the underscore;
                            // NewEditBox_ValueChanged parses it back out.
                            var newEditBox = new IntegerUpDown
                            {
                                Margin = new Thickness(5),
                                Name = "EditBox_" + counter.ToString(),
                            };

                            // Changing this value writes to the ByteDictionary entry of the cell
                            // last clicked in this tab.
                            newEditBox.ValueChanged += NewEditBox_ValueChanged;

                            txtStackPanel.Children.Add(txt);
                            txtStackPanel.Children.Add(newEditBox);

                            // Unlike NewEditBox_ValueChanged, this line requires the IsSigned
                            // attribute to be present on integer nodes.
                            if (childNode.Attributes["IsSigned"].Value.ToLowerInvariant() == "true")
                            {
                                var txtFinalVal = new TextBlock
                                {
                                    VerticalAlignment = VerticalAlignment.Center,
                                    Margin = new Thickness(5),
                                    Name = "FinalVal",
                                };

                                txtStackPanel.Children.Add(txtFinalVal);

                                BindData(
                                    treeModel.TrackpadInputGridFinalValues,
                                    newEditBox,
                                    $"[{counter}]",
                                    TextBlock.TextProperty
                                );
                            }

                            // Two-way binding of the edit box to SelectedValues[counter]; a cell
                            // click writes the cell's number there, which is how the number
                            // reaches the edit box.
                            BindData(
                                treeModel.TrackpadInputGridSelectedValues,
                                newEditBox,
                                $"[{counter}]",
                                IntegerUpDown.ValueProperty
                            );

                            // The label shows SelectedValuesText[counter], which a cell click
                            // fills with the clicked cell's tooltip.
                            BindData(
                                treeModel.TrackpadInputGridSelectedValuesText,
                                txt,
                                $"[{counter}]",
                                TextBlock.TextProperty
                            );

                            Grid.SetRow(txtStackPanel, 1);
                            newGrid.Children.Add(txtStackPanel);
                            // cellIndex and CoordinateCounter advance together, so in integer tabs
                            // the key equals the channel number: with 4 columns, row 1 col 3 has
                            // key "7".
                            int cellIndex = 0;

                            for (int row = 0; row < trackpadModel.AmountOfRows; row++)
                            {
                                for (int col = 0; col < trackpadModel.AmountOfColumns; col++)
                                {
                                    var key = cellIndex.ToString(); // "0", "1", "2", ...

                                    if (!propertyElementDictionary.TryGetValue(key, out var element))
                                    {
                                        CoordinateCounter++;
                                        cellIndex++;
                                        continue;
                                    }

                                    if (!(element is TextBlock textBlock))
                                    {
                                        CoordinateCounter++;
                                        cellIndex++;
                                        continue;
                                    }

                                    // The Tag is copied because NewEditBox_ValueChanged uses it
                                    // both to build the ByteDictionary key and to find this cell's
                                    // dictionary key again.
                                    var newTextBlock = new TextBlock
                                    {
                                        Tag = textBlock.Tag,
                                        Margin = new Thickness(1)
                                    };

                                    var bindingExpression =
                                        BindingOperations.GetBindingBase(textBlock, TextBlock.TextProperty);

                                    if (bindingExpression != null)
                                    {
                                        newTextBlock.SetBinding(TextBlock.TextProperty, bindingExpression);
                                    }

                                    // The name carries the tab index for the click handler. The
                                    // Transparent background, unlike a null one, makes the whole
                                    // cell area hit-testable for mouse clicks.
                                    var border = new Border
                                    {
                                        Name = "NewBorder_" + counter.ToString(),
                                        Background = Brushes.Transparent,
                                        BorderBrush = Brushes.Black,
                                        BorderThickness = new Thickness(1),
                                    };

                                    border.MouseLeftButtonDown += NewText_MouseLeftButtonDown;

                                    var cellViewbox = new Viewbox { Child = newTextBlock };

                                    SetCellPosition(border, row, col, trackpadModel.SwitchXY);
                                    SetCellPosition(cellViewbox, row, col, trackpadModel.SwitchXY);

                                    // The same tooltip text is put on the border; the click
                                    // handler copies it into SelectedValuesText as the label for
                                    // the edit box.
                                    string tip = GetCellToolTip(CoordinateCounter, row, col, trackpadModel);

                                    cellViewbox.ToolTip = tip;
                                    border.ToolTip = tip;

                                    border.Child = cellViewbox;
                                    TrackpadInnerGrid.Children.Add(border);

                                    CoordinateCounter++;
                                    cellIndex++;
                                }
                            }
                        }

                        // ---- Ensure lists are big enough, WITHOUT index-out-of-range ----
                        EnsureListSize(ListOfSelectedTextboxes, counter, () => new TextBlock());
                        EnsureListSize(treeModel.TrackpadInputGridSelectedValuesText, counter, () => string.Empty);
                        EnsureListSize(treeModel.TrackpadInputGridFinalValues, counter, () => string.Empty);
                        EnsureListSize(treeModel.TrackpadInputGridSelectedValues, counter, () => 0);


                        // Added after the cells so the Viewbox holds the finished inner grid; for
                        // non-int tabs it is the tab's only child.
                        newGrid.Children.Add(viewbox);
                        counter++;
                    }
                }

                // The TabControl is attached only once every tab has been built.
                MainGrid.Children.Add(tabControl);
            }));
        }

        /// <summary>
        /// Places an element at (row, column), or at (column, row) when SwitchXY is set, matching
        /// the transposed row and column definitions.
        /// </summary>
        private static void SetCellPosition(UIElement element, int row, int column, bool switchXY)
        {
            Grid.SetRow(element, switchXY ? column : row);
            Grid.SetColumn(element, switchXY ? row : column);
        }

        /// <summary>
        /// Builds the "Channel / Row / Col" tooltip. Row and Col show the transposed position when
        /// SwitchXY is set; the Tx/Rx lookups use the untransposed row and column.
        /// </summary>
        private static string GetCellToolTip(int counter, int row, int column, TrackpadModel trackpadModel)
        {
            var logicalRow = trackpadModel.SwitchXY ? column : row;
            var logicalCol = trackpadModel.SwitchXY ? row : column;

            if (trackpadModel.RxTxMappingAvailable)
            {
                try
                {
                    // RxTxMapping holds the column (Rx) entries first and the row (Tx) entries
                    // after them: with 10 columns, row 2 reads entry 12 and column 3 reads entry
                    // 3.
                    return "Channel " + counter + Environment.NewLine +
                           "Row " + logicalRow + " (Tx" + trackpadModel.RxTxMapping[trackpadModel.AmountOfColumns + row] + ")" + Environment.NewLine +
                           "Col " + logicalCol + " (Rx" + trackpadModel.RxTxMapping[column] + ")";
                }
                catch
                {
                    // Any failure during the lookup turns the mapping off on the shared model, so
                    // this cell and all later tooltips, including those of later redraws, use the
                    // plain format.
                    MessageClass.PublishMessage("RxTxMapping is out of bounds and has been disabled!", Brushes.Red);
                    trackpadModel.RxTxMappingAvailable = false;
                }
            }

            return "Channel " + counter + Environment.NewLine +
                   "Row " + logicalRow + Environment.NewLine +
                   "Col " + logicalCol;
        }

        /// <summary>
        /// Appends defaults until index is a valid position: a list of 2 with index 3 gets 2 new
        /// items. A negative index adds nothing.
        /// </summary>
        private static void EnsureListSize<T>(IList<T> list, int index, Func<T> createDefault)
        {
            while (list.Count <= index)
            {
                list.Add(createDefault());
            }
        }

        /// <summary>
        /// Pushes an edited integer back to the model: it finds the tab's XML node, then the last
        /// clicked cell's ByteDictionary property, and for signed values it also refreshes the
        /// Final Value text.
        /// </summary>
        private void NewEditBox_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // 1) Source control
            if (!(sender is IntegerUpDown editBox) || editBox.Value == null)
            {
                IsMouseDownEvent = false;
                return;
            }

            // 2) Get our index
            // control.Name = "EditBox_" + property
            string[] nameSplit = editBox.Name.Split('_');
            // The index after the underscore is the tab index, which also indexes the per-tab
            // lists.
            if (nameSplit.Length < 2 || !int.TryParse(nameSplit[1], out int property))
            {
                IsMouseDownEvent = false;
                return;
            }

            var trackpadModel = TrackpadModel.trackpadModel;
            var treeModel     = TreeSettingsModel.treeModel;

            // 3) Guard against missing / out-of-range input-grid node
            System.Xml.XmlNode inputGridNode = trackpadModel.TrackpadInputGridNode;
            System.Xml.XmlNode childNode = null;
            // Repeats DrawInputGrid's rule of only counting nodes with a dictionary entry, so the
            // parsed index finds the node of the tab that owns this edit box.
            if (inputGridNode != null && property >= 0)
            {
                // Tabs exist only for child nodes with a dictionary entry, so count those.
                int tabIndex = 0;
                foreach (System.Xml.XmlNode node in inputGridNode.ChildNodes)
                {
                    if (!treeModel.TrackpadInputGridDictionary.TryGetValue(node.Name, out _))
                    {
                        continue;
                    }
                    if (tabIndex == property)
                    {
                        childNode = node;
                        break;
                    }
                    tabIndex++;
                }
            }
            if (childNode == null)
            {
                IsMouseDownEvent = false;
                return;
            }

            // Value was checked for null above, so the conversion receives a number.
            int value = Convert.ToInt32(editBox.Value);
            string propertyElement = childNode.Name;               // e.g. ContactRejection, Sensitivity, etc.
            // The node must carry a StartAddress attribute; it prefixes the ByteDictionary key.
            string startAddress    = childNode.Attributes["StartAddress"].Value;

            // 4) Left-hand TextBlock
            TextBlock leftSidetxt = null;
            // The index is bounds-checked because the list is only padded by DrawInputGrid.
            if (property < ListOfSelectedTextboxes.Count)
            {
                leftSidetxt = ListOfSelectedTextboxes[property];
            }

            // 5) Keep ByteDictionary in sync (for the cell that owns this textblock)
            if (leftSidetxt != null)
            {
                // A placeholder entry or a cell without a Tag yields no key, and then the
                // ByteDictionary update is skipped.
                string numAsText = leftSidetxt.Tag?.ToString();
                if (!string.IsNullOrEmpty(numAsText))
                {
                    // The byte key is "<StartAddress>_<Tag>", so each cell's Tag selects its byte
                    // within the property's address range.
                    var byteModel = ByteDictionary.GetByte(startAddress + "_" + numAsText);

                    if (byteModel != null &&
                        treeModel.TrackpadInputGridDictionary.TryGetValue(propertyElement, out var propertyElementDictionary))
                    {
                        // Find the key in the per-property dictionary whose element is this TextBlock (Tag == numAsText)
                        string matchingKey = null;
                        // Takes the first dictionary entry whose TextBlock has the same Tag, so
                        // each Tag is expected to be unique within one property.
                        foreach (var kvp in propertyElementDictionary)
                        {
                            if (kvp.Value is TextBlock tb &&
                                tb.Tag != null &&
                                tb.Tag.ToString() == numAsText)
                            {
                                matchingKey = kvp.Key;
                                break;
                            }
                        }

                        if (!string.IsNullOrEmpty(matchingKey))
                        {
                            // Full property name is the property element name followed by the grid key
                            string expectedPropertyName = propertyElement + matchingKey;

                            var prop = byteModel.Properties
                                                .FirstOrDefault(p => p.PropertyName == expectedPropertyName);
                            if (prop != null)
                            {
                                // Only the property whose name matches gets the new value; if no
                                // byte, key or property name matches, the edit changes nothing in
                                // the model.
                                prop.TreeSlider = value;
                            }
                        }
                    }
                }
            }

            // 6) Update "Final Value" overlay (two's complement if signed)
            if (childNode.Attributes["IsSigned"] != null &&
                childNode.Attributes["IsSigned"].Value.ToLowerInvariant() == "true")
            {
                // amount is the bit width of the field. For one byte per channel it comes from a
                // single "low-high" range: "0-5" gives 6. Otherwise the comma-separated ranges are
                // summed: "0-7,0-3" gives 8 + 4 = 12.
                int amount = 0;
                string bitIndex = childNode.Attributes["BitIndex"].Value;
                var bytesPerChannel = childNode.Attributes["AmountOfBytesPerChannel"];
                if (bytesPerChannel != null && bytesPerChannel.Value == "1")
                {
                    string[] splitBits = bitIndex.Split('-');
                    amount = int.Parse(splitBits[1]) - int.Parse(splitBits[0]) + 1;
                }
                else
                {
                    foreach (string segment in bitIndex.Split(','))
                    {
                        string[] splitBits = segment.Split('-');
                        amount += int.Parse(splitBits[1]) - int.Parse(splitBits[0]) + 1;
                    }
                }

                // The FinalVal TextBlock lives in the same StackPanel as the edit box and only
                // exists when the node was signed when the grid was drawn.
                var txtFinalVal = MahApps.Metro.Controls.TreeHelper.FindChild<TextBlock>(editBox.Parent, "FinalVal");
                if (txtFinalVal != null)
                {
                    // The entered value and the bit width are passed to GetTwosComplement to
                    // produce the displayed final value.
                    txtFinalVal.Text = "Final Value: " + CommonFunctions.GetTwosComplement(value, amount);
                }
            }

            // The flag is cleared on every path out of this handler, including each early return.
            IsMouseDownEvent = false;
        }

        private void NewText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The tab index comes from the border name "NewBorder_<counter>", set when the cell
            // was drawn.
            int counter = int.Parse((sender as Border).Name.Split('_')[1]);
            // Remembers the clicked cell for this tab; the index exists because DrawInputGrid
            // padded the list for every tab.
            ListOfSelectedTextboxes[counter] = ((sender as Border).Child as Viewbox).Child as TextBlock;
            IsMouseDownEvent = true;

            // All borders under the clicked border's parent are reset to Transparent first, and
            // this border is turned LightGreen at the end, so at most one cell per grid stays
            // highlighted.
            var allBorders = CommonFunctions.FindVisualChildren<Border>((sender as Border).Parent);
            foreach (Border item in allBorders)
            {
                item.Background = Brushes.Transparent;
            }

            // int.Parse requires the cell text to be an integer. Through the edit box's two-way
            // binding, this value is what reaches the edit box.
            TreeSettingsModel.treeModel.TrackpadInputGridSelectedValues[counter] =
                int.Parse((((sender as Border).Child as Viewbox).Child as TextBlock).Text);

            // The cell's tooltip becomes the label next to the edit box.
            TreeSettingsModel.treeModel.TrackpadInputGridSelectedValuesText[counter] =
                (sender as Border).ToolTip.ToString();

            (sender as Border).Background = Brushes.LightGreen;
        }

        private void BoolCheck_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Creates a two-way binding whose path is an indexer such as "[3]" into the Source list,
        /// so the control reads and writes that list element.
        /// </summary>
        public void BindData(object Source, Control control, string propToBind, DependencyProperty propToBindTo, 
            IValueConverter converter = null)
        {
            Binding newBinding = new Binding(propToBind)
            {
                Source = Source,
                Path = new PropertyPath(propToBind),
                Mode = BindingMode.TwoWay,
                Converter = converter
            };
            control.SetBinding(propToBindTo, newBinding);
        }
        /// <summary>
        /// Separate overload because TextBlock derives from FrameworkElement, not Control; the
        /// binding it builds is identical.
        /// </summary>
        public void BindData(object Source, TextBlock control, string propToBind, DependencyProperty propToBindTo,
            IValueConverter converter = null)
        {
            Binding newBinding = new Binding(propToBind)
            {
                Source = Source,
                Path = new PropertyPath(propToBind),
                Mode = BindingMode.TwoWay,
                Converter = converter
            };
            control.SetBinding(propToBindTo, newBinding);
        }
    }
}
