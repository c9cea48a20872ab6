/*
 * Builds labelled numeric up-down controls, one per trackpad column and row, and binds each one to
 * a register property found through the IC's XML description. Column indices go into RxPanel in
 * blue and row indices into TxPanel in green, and each label carries the running index. The same
 * build runs in UserControl_Loaded and again each time the DrawRxTxMapping event is published,
 * with that second path moved onto the UI thread. Both paths read the shared TrackpadModel and
 * ICModel singletons, so those must be populated before either runs.
 */
using CommonModule;
using Prism.Events;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using TrackpadModule;
using Xceed.Wpf.Toolkit;

namespace TreeSettingsModule.PopUpSettings.CustomDialogs
{
    /// <summary>
    /// Interaction logic for RxTxSettings.xaml
    /// </summary>
    public partial class RxTxSettings : UserControl
    {
        public RxTxSettings()
        {
            InitializeComponent();
            // Subscribing after InitializeComponent means the panels already exist if the event
            // fires. Each publish rebuilds the whole mapping through ReDrawRxTxSettings.
            EventAg.DrawRxTxMappingEventAggregator.GetEvent<PubSubEvent>().Subscribe(ReDrawRxTxSettings);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // When no mapping is available, nothing is cleared or built, so the panels keep
            // whatever they already hold.
            if (TrackpadModel.trackpadModel.RxTxMappingAvailable)
            {
                // Clearing RxPanel and TxPanel first stops a second load from appending another
                // set of rows after the existing ones.
                RxPanel.Children.Clear();
                TxPanel.Children.Clear();
                // Index i runs over the columns first and then the rows. With 3 columns and 2
                // rows, i = 0..2 go to RxPanel labelled RX_TX_MAP_00 to RX_TX_MAP_02, and i = 3..4
                // go to TxPanel labelled RX_TX_MAP_03 and RX_TX_MAP_04. The D2 format pads single
                // digits to two.
                for (int i = 0; i < TrackpadModel.trackpadModel.AmountOfColumns + TrackpadModel.trackpadModel.AmountOfRows; i++)
                {
                    // The branch below replaces this instance, and only the replacement is added
                    // to a panel and bound.
                    IntegerUpDown upDown = new IntegerUpDown();
                    if (TrackpadModel.trackpadModel.AmountOfColumns > i)
                    {
                        upDown = new IntegerUpDown() { Margin = new Thickness(5, 1, 1, 1), Foreground = Brushes.Blue, Background = Brushes.LightBlue, FontWeight = FontWeights.Bold };
                        StackPanel stackPanel = new StackPanel() { Orientation = Orientation.Horizontal };
                        stackPanel.Children.Add(new TextBlock() { Text = "RX_TX_MAP_" + (i).ToString("D2") + ": ", Margin = new Thickness(1, 2, 1, 0) });
                        stackPanel.Children.Add(upDown);
                        RxPanel.Children.Add(stackPanel);
                    }
                    else if (TrackpadModel.trackpadModel.AmountOfColumns + TrackpadModel.trackpadModel.AmountOfRows > i)
                    {
                        upDown = new IntegerUpDown() { Margin = new Thickness(5, 1, 1, 1), Foreground = Brushes.Green, Background = Brushes.LightGreen, FontWeight = FontWeights.Bold };
                        StackPanel stackPanel = new StackPanel() { Orientation = Orientation.Horizontal };
                        stackPanel.Children.Add(new TextBlock() { Text = "RX_TX_MAP_" + (i).ToString("D2") + ": ", Margin = new Thickness(1, 2, 1, 0) });
                        stackPanel.Children.Add(upDown);
                        TxPanel.Children.Add(stackPanel);
                    }
                    else
                    {
                        upDown = new IntegerUpDown() { Margin = new Thickness(5, 1, 1, 1), Foreground = Brushes.Black, Background = Brushes.LightGray, FontWeight = FontWeights.Bold };
                        StackPanel stackPanel = new StackPanel() { Orientation = Orientation.Horizontal };
                        stackPanel.Children.Add(new TextBlock() { Text = "RX_TX_MAP_" + (i).ToString("D2") + ": ", Margin = new Thickness(1, 2, 1, 0)});
                        stackPanel.Children.Add(upDown);
                        UnassignedPanel.Children.Add(stackPanel);
                    }

                    // Only a lower bound is set here, so the control keeps its own default upper
                    // limit.
                    upDown.Minimum = 0;

                    // The Trackpad node's RxTxMapping attribute names a node under
                    // /IC/Modules/Tree, and that node's i-th child describes entry i. The child's
                    // Address attribute selects the byte, and the element name of its first child
                    // selects the property inside that byte. A missing node or attribute throws
                    // here instead of skipping the entry.
                    XmlNode trackpadnode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");
                    XmlNode propertynode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + trackpadnode.Attributes["RxTxMapping"].Value).ChildNodes[i].ChildNodes[0];
                    // Only the first property whose Name matches the element name is bound,
                    // linking its TreeSlider member to the up-down's Value. If no property
                    // matches, the up-down stays unbound.
                    foreach (PropertyModel prop in ByteDictionary.GetByte(propertynode.ParentNode.Attributes["Address"].Value).Properties.ToList())
                    {
                        if (prop.Name == propertynode.Name)
                        {
                            CommonFunctions.BindData(prop, upDown,
                                nameof(prop.TreeSlider),
                                IntegerUpDown.ValueProperty
                   );
                            break;
                        }
                    }
                }

            }
        }

        public void ReDrawRxTxSettings()
        {
            // Invoke runs the rebuild synchronously on the UI thread, so the event can be
            // published from any thread and the publisher waits until the panels are rebuilt.
            Application.Current.Dispatcher.Invoke(() => {
                if (TrackpadModel.trackpadModel.RxTxMappingAvailable)
                {
                    // This is the same clear-and-rebuild as UserControl_Loaded, so every redraw
                    // replaces the rows with new controls carrying fresh bindings.
                    TxPanel.Children.Clear();
                    RxPanel.Children.Clear();
                    for (int i = 0; i < TrackpadModel.trackpadModel.AmountOfColumns + TrackpadModel.trackpadModel.AmountOfRows; i++)
                    {
                        IntegerUpDown upDown = new IntegerUpDown();
                        if (TrackpadModel.trackpadModel.AmountOfColumns > i)
                        {
                            upDown = new IntegerUpDown() { Margin = new Thickness(5, 1, 1, 1), Foreground = Brushes.Blue, Background = Brushes.LightBlue, FontWeight = FontWeights.Bold };
                            StackPanel stackPanel = new StackPanel() { Orientation = Orientation.Horizontal };
                            stackPanel.Children.Add(new TextBlock() { Text = "RX_TX_MAP_" + (i).ToString("D2") + ": ", Margin = new Thickness(1, 2, 1, 0) });
                            stackPanel.Children.Add(upDown);
                            RxPanel.Children.Add(stackPanel);
                        }
                        else if (TrackpadModel.trackpadModel.AmountOfColumns + TrackpadModel.trackpadModel.AmountOfRows > i)
                        {
                            upDown = new IntegerUpDown() { Margin = new Thickness(5, 1, 1, 1), Foreground = Brushes.Green, Background = Brushes.LightGreen, FontWeight = FontWeights.Bold };
                            StackPanel stackPanel = new StackPanel() { Orientation = Orientation.Horizontal };
                            stackPanel.Children.Add(new TextBlock() { Text = "RX_TX_MAP_" + (i).ToString("D2") + ": ", Margin = new Thickness(1, 2, 1, 0) });
                            stackPanel.Children.Add(upDown);
                            TxPanel.Children.Add(stackPanel);
                        }
                        else
                        {
                            upDown = new IntegerUpDown() { Margin = new Thickness(5, 1, 1, 1), Foreground = Brushes.Black, Background = Brushes.LightGray, FontWeight = FontWeights.Bold };
                            StackPanel stackPanel = new StackPanel() { Orientation = Orientation.Horizontal };
                            stackPanel.Children.Add(new TextBlock() { Text = "RX_TX_MAP_" + (i).ToString("D2") + ": ", Margin = new Thickness(1, 2, 1, 0) });
                            stackPanel.Children.Add(upDown);
                            UnassignedPanel.Children.Add(stackPanel);
                        }

                        upDown.Minimum = 0;

                        // The XML lookups run again for every entry on every redraw, so the next
                        // publish picks up any change to the mapping document.
                        XmlNode trackpadnode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");
                        XmlNode propertynode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + trackpadnode.Attributes["RxTxMapping"].Value).ChildNodes[i].ChildNodes[0];
                        foreach (PropertyModel prop in ByteDictionary.GetByte(propertynode.ParentNode.Attributes["Address"].Value).Properties.ToList())
                        {
                            if (prop.Name == propertynode.Name)
                            {
                                CommonFunctions.BindData(prop, upDown,
                                    nameof(prop.TreeSlider),
                                    IntegerUpDown.ValueProperty
                       );
                                break;
                            }
                        }
                    }

                }
                  } );
        }
    }
}
