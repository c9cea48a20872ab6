/*
 * Builds one numeric input per receive/transmit mapping slot of the current trackpad and binds
 * each input to its entry in the IC's XML settings document. The panels are built when the control
 * loads and rebuilt whenever the redraw event is published, and both paths take the same steps.
 * They clear the panels, split the slot indices at the column count into the RX and TX panels,
 * then look up the property for each slot's node and bind it. Both paths read shared state from
 * the trackpad model and ICModel.CurrentIC, so they do nothing until that model reports a mapping
 * as available.
 */
using CommonModule;
using Prism.Events;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

namespace TreeSettingsModule.PopUpSettings.CustomDialogs
{
    /// <summary>
    /// Interaction logic for RxTxSettings.xaml
    /// </summary>
    public partial class RxTxSettings : System.Windows.Controls.UserControl
    {
        public RxTxSettings()
        {
            InitializeComponent();

            // Subscribes this instance so each publish of the draw event rebuilds the panels; the
            // handler marshals to the UI thread itself, so publishers may run on any thread.
            EventAg.DrawRxTxMappingEventAggregator.GetEvent<PubSubEvent>().Subscribe(() => ReDrawRxTxSettings());
        }

        /// <summary>
        /// When the user control is loaded we's gonna create all new pins this load is when user selected a properly mapped trackpad and no phantom trackpad
        /// This is gonna works especially when a new layer is been import and the user didnt find mapping correct in lab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Without an available mapping the panels are left untouched, so whatever they held
            // before stays on screen.
            if (TrackpadModule.TrackpadModel.trackpadModel.RxTxMappingAvailable)
            {
                // Clearing first keeps repeated Loaded events, which WPF raises each time the
                // control is put back into the tree, from stacking duplicate rows.
                RxPanel.Children.Clear(); 
                TxPanel.Children.Clear();

                // Indices run from 0 to columns + rows - 1: with 3 columns and 2 rows, i = 0..2 go
                // to the RX panel and i = 3..4 go to the TX panel.
                for (int i = 0; i < (TrackpadModule.TrackpadModel.trackpadModel.AmountOfColumns + TrackpadModule.TrackpadModel.trackpadModel.AmountOfRows); i++)
                {
                    IntegerUpDown integerUpDown = new IntegerUpDown();
                    if (TrackpadModule.TrackpadModel.trackpadModel.AmountOfColumns > i) // The ones that are RX AKA gets X position vertically
                    {
                        integerUpDown = new IntegerUpDown { Margin = new Thickness(5, 1, 1, 1), Foreground = Brushes.Blue, Background = Brushes.LightBlue, FontWeight = FontWeights.Bold };

                        StackPanel controlContainer = new StackPanel { Orientation = Orientation.Horizontal };
                        // The D2 format zero-pads the index, so slot 3 reads "RX_TX_MAP_03: " even
                        // in the TX panel; labels carry the overall slot index, not a position
                        // within their panel.
                        controlContainer.Children.Add(new TextBlock { Text = $"RX_TX_MAP_{i:D2}: ", Margin = new Thickness(1, 2, 1, 0) });
                        controlContainer.Children.Add(integerUpDown);
                        RxPanel.Children.Add(controlContainer);
                    }
                    else if ((TrackpadModule.TrackpadModel.trackpadModel.AmountOfColumns + TrackpadModule.TrackpadModel.trackpadModel.AmountOfRows) > i)
                    {
                        integerUpDown = new IntegerUpDown { Margin = new Thickness(5, 1, 1, 1), Foreground = Brushes.Green, Background = Brushes.LightGreen, FontWeight = FontWeights.Bold };

                        StackPanel controlContainer = new StackPanel { Orientation = Orientation.Horizontal };
                        controlContainer.Children.Add(new TextBlock { Text = $"RX_TX_MAP_{i:D2}: ", Margin = new Thickness(1, 2, 1, 0) });
                        controlContainer.Children.Add(integerUpDown);
                        TxPanel.Children.Add(controlContainer);
                    }
                    else
                    {
                        integerUpDown = new IntegerUpDown { Margin = new Thickness(5, 1, 1, 1), Foreground = Brushes.Black, Background = Brushes.LightGray, FontWeight = FontWeights.Bold };

                        StackPanel controlContainer = new StackPanel { Orientation = Orientation.Horizontal };
                        controlContainer.Children.Add(new TextBlock { Text = $"RX_TX_MAP_{i:D2}: ", Margin = new Thickness(1, 2, 1, 0) });
                        controlContainer.Children.Add(integerUpDown);
                        UnassignedPanel.Children.Add(controlContainer);
                    }
                    // Only a lower bound of 0 is set here; no upper limit is applied in this
                    // method.
                    integerUpDown.Minimum = 0;

                    // Bind to node
                    var trackpadModuleNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");
                    // The Trackpad node's RxTxMapping attribute names a child of /IC/Modules/Tree,
                    // and the first child of that node's i-th child is the setting for slot i. The
                    // named node therefore needs at least columns + rows children, each with a
                    // child element of its own.
                    var trackpadNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + trackpadModuleNode.Attributes["RxTxMapping"].Value).ChildNodes[i].ChildNodes[0];
                    PropertyModel property;
                    // A cache hit binds the cached PropertyModel directly; on a miss the byte is
                    // fetched by the parent node's Address attribute, and the first property whose
                    // Name equals the node's name is bound.
                    if (ByteDictionary._propertyCache.TryGetValue(trackpadNode, out property))
                        CommonFunctions.BindData(property, integerUpDown, "TreeSlider", IntegerUpDown.ValueProperty);
                    else
                    {
                        var findProperties = ByteDictionary.GetByte(trackpadNode.ParentNode.Attributes["Address"].Value).Properties.ToList();
                        foreach (var x in findProperties)
                        {
                            // If no property name matches, the input is still added to its panel
                            // but stays unbound.
                            if (x.Name == trackpadNode.Name)
                            {
                                CommonFunctions.BindData(x, integerUpDown, "TreeSlider", IntegerUpDown.ValueProperty);
                                break;
                            }
                        }
                    }
                }                    
            }
        }

        public void ReDrawRxTxSettings()
        {
            // Invoke runs the rebuild synchronously on the UI thread, so the publisher waits until
            // the panels are rebuilt; WPF throws if its controls are touched from a thread other
            // than the one that owns them.
            Application.Current.Dispatcher.Invoke(() => {
                // This body repeats UserControl_Loaded step for step, so any change to the layout
                // or binding has to be made in both places to keep load and redraw consistent.
                if (TrackpadModule.TrackpadModel.trackpadModel.RxTxMappingAvailable)
                {
                    TxPanel.Children.Clear();
                    RxPanel.Children.Clear();

                    for (int i = 0; i < (TrackpadModule.TrackpadModel.trackpadModel.AmountOfColumns + TrackpadModule.TrackpadModel.trackpadModel.AmountOfRows); i++)
                    {
                        IntegerUpDown integerUpDown = new IntegerUpDown();
                        // The column count is the split point: indices below it are RX, and the
                        // rest, up to columns + rows, are TX.
                        if (TrackpadModule.TrackpadModel.trackpadModel.AmountOfColumns > i) // The ones that are RX AKA gets X position vertically
                        {
                            integerUpDown = new IntegerUpDown { Margin = new Thickness(5, 1, 1, 1), Foreground = Brushes.Blue, Background = Brushes.LightBlue, FontWeight = FontWeights.Bold };

                            StackPanel controlContainer = new StackPanel { Orientation = Orientation.Horizontal };
                            controlContainer.Children.Add(new TextBlock { Text = $"RX_TX_MAP_{i:D2}: ", Margin = new Thickness(1, 2, 1, 0) });
                            controlContainer.Children.Add(integerUpDown);
                            RxPanel.Children.Add(controlContainer);
                        }
                        else if ((TrackpadModule.TrackpadModel.trackpadModel.AmountOfColumns + TrackpadModule.TrackpadModel.trackpadModel.AmountOfRows) > i)
                        {
                            integerUpDown = new IntegerUpDown { Margin = new Thickness(5, 1, 1, 1), Foreground = Brushes.Green, Background = Brushes.LightGreen, FontWeight = FontWeights.Bold };

                            StackPanel controlContainer = new StackPanel { Orientation = Orientation.Horizontal };
                            controlContainer.Children.Add(new TextBlock { Text = $"RX_TX_MAP_{i:D2}: ", Margin = new Thickness(1, 2, 1, 0) });
                            controlContainer.Children.Add(integerUpDown);
                            TxPanel.Children.Add(controlContainer);
                        }
                        else
                        {
                            integerUpDown = new IntegerUpDown { Margin = new Thickness(5, 1, 1, 1), Foreground = Brushes.Black, Background = Brushes.LightGray, FontWeight = FontWeights.Bold };

                            StackPanel controlContainer = new StackPanel { Orientation = Orientation.Horizontal };
                            controlContainer.Children.Add(new TextBlock { Text = $"RX_TX_MAP_{i:D2}: ", Margin = new Thickness(1, 2, 1, 0) });
                            controlContainer.Children.Add(integerUpDown);
                            UnassignedPanel.Children.Add(controlContainer);
                        }
                        integerUpDown.Minimum = 0;

                        // Bind to node
                        var trackpadModuleNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");
                        // Same node lookup as on load, but each redraw queries the current IC
                        // document again, so it picks up a mapping that was loaded after this
                        // control was created.
                        var trackpadNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + trackpadModuleNode.Attributes["RxTxMapping"].Value).ChildNodes[i].ChildNodes[0];
                        PropertyModel property;
                        if (ByteDictionary._propertyCache.TryGetValue(trackpadNode, out property))
                            CommonFunctions.BindData(property, integerUpDown, "TreeSlider", IntegerUpDown.ValueProperty);
                        else
                        {
                            var findProperties = ByteDictionary.GetByte(trackpadNode.ParentNode.Attributes["Address"].Value).Properties.ToList();
                            foreach (var x in findProperties)
                            {
                                if (x.Name == trackpadNode.Name)
                                {
                                    CommonFunctions.BindData(x, integerUpDown, "TreeSlider", IntegerUpDown.ValueProperty);
                                    break;
                                }
                            }
                        }
                    }
                }
            });
        }
    }
}
