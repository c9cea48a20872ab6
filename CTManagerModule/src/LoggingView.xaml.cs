/*
 * Builds the logging tab from the current IC's XML document. The Modules/Logging node becomes
 * groups of checkboxes bound by position to LoggingModel.logModel.LoggingOptions, built once per
 * view. The Trackpad node becomes per-channel and per-finger checkboxes bound to TPLogGroups, each
 * paired at the same position with a TPLogColumns entry whose delegate reads the live value at log
 * time; this part is cleared and rebuilt whenever the trackpad logging event fires. Every binding
 * path is an index taken from a running counter, so items must be appended to the model lists in
 * the same order as their checkboxes. The start button truncates a chosen file, locks the panels
 * and hands off to the model's StartLogging, and stop awaits StopLogging.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml;
using BindingHelper;
using CommonModule;
using CTManagerModule.CalibrationControl;
using CTManagerModule.EDSControl;
using Microsoft.Win32;
using Prism.Events;
using TrackpadModule;
using TreeSettingsModule;
using EventsModule;

using Xceed.Wpf.Toolkit;

using ScopeModule;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Collections.Generic;
using org.mariuszgromada.math.mxparser;
using CommonModule.XMLErrorMessages;
using CommonModule.Requests;
using BackEnd;
using CalibrationIQS624_5Module;
using ButtonsModule;
using SliderModule;
using TemperatureModule;
using System.Windows.Controls.Primitives;
using HallFlagsModule;



namespace CTManagerModule
{
    /// <summary>
    /// Interaction logic for LoggingView.xaml
    /// </summary>
    public partial class LoggingView
    {
        /// <summary>
        /// Running position of the next LoggingOptions entry across all groups; it becomes the
        /// index in each checkbox's binding path.
        /// </summary>
        int counter;
        /// <summary>
        /// Set only at the end of a full build, so a build that returned early because the Logging
        /// node was missing is retried on the next call.
        /// </summary>
        bool IsCreated;

        /// <summary>
        /// Next free position in TPLogGroups and TPLogColumns; reset together with both lists on
        /// each trackpad rebuild so binding indices line up.
        /// </summary>
        int tp_logcounter = 0; //TP Logging

        public LoggingView()
        {
            this.InitializeComponent();

            // Subscriptions are made before the first build, so a trackpad or event-start
            // publication can reach this view as soon as it is constructed.
            EventAg.UpdateTrackpadLoggingEventAggregator.GetEvent<PubSubEvent>().Subscribe(CreateTrackpadLoggingView);
            EventAg.StartEventLoggingEventAggregator.GetEvent<PubSubEvent>().Subscribe(LoggingModel.logModel.StartLoggingWithEvent);

            CreateLoggingView();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
        public void CreateLoggingView()
        {
            if(IsCreated)
            {
                return;
            }
            // Returning here leaves IsCreated false, so nothing is built and the tab keeps its
            // XAML defaults until a later call finds the node.
            LoggingModel.logModel.LoggingNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Logging");
            if (LoggingModel.logModel.LoggingNode == null)
            {
                return;
            }

            //For errors in Streaming and Trackpad
            if(ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming/Logging") == null && ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad") == null)
            {
                XMLValidator.AddMessage("ERROR", "Logging", "'Logging' node defined under 'Modules', but not defined under 'Streaming' and no 'Trackpad' module found.");
            }


            //Logging with Streaming gets defined first automatically here
            //Since this will be checked if they select start logging event, the other function won't run until it's selected
            if ((LoggingModel.logModel.LoggingNode.Attributes["LogWithStreaming"]?.Value.ToLower() ?? "false") == "true")
            {
                LoggingModel.logModel.LogWithStreaming = true;
            }
            else if(LoggingModel.logModel.LoggingNode.Attributes["LogWithStreaming"] == null)
            {
                XMLValidator.AddMessage("INFO", "Logging", "'LogWithStreaming' attribute undefined, will be set to 'false' by default.");
            }

            if((LoggingModel.logModel.LoggingNode.Attributes["LogWithEvent"]?.Value.ToLower() ?? "false") == "true")
            {
                LoggingModel.logModel.LogWithEvent = true;
            }

            //Get the event name to start logging with event 
            if(LoggingModel.logModel.LoggingNode.Attributes["LogWithEvent"] != null)
            {
                // Each model visited gets LogWithEvent set, and the loop stops at the first model
                // that has a node marked IsLoggingEvent='true', so later models are not visited.
                foreach (EventsModel EModel in EventsModule1.EventsModels)
                {
                    EModel.LogWithEvent = true;

                    List<string> xmlconds = EModel.EventsNode.SelectNodes(".//*[@IsLoggingEvent='true']").Cast<XmlNode>().Select(n => n.Attributes["Name"]?.Value).ToList();
                    List<string> BitInds = EModel.EventsNode.SelectNodes(".//*[@IsLoggingEvent='true']").Cast<XmlNode>().Select(n => n.Attributes["BitIndex"]?.Value).ToList();
                    List<string> BitVals = EModel.EventsNode.SelectNodes(".//*[@IsLoggingEvent='true']").Cast<XmlNode>().Select(n => n.Attributes["ValueToStartLogging"]?.Value).ToList();
                    string stateofEvent = "";
                    // A single bit index appends a state word. For example, Name "Ready", BitIndex
                    // "3" and ValueToStartLogging "1" give "Ready Set", while a ranged BitIndex
                    // such as "2-4" gives just "Ready".
                    if (BitInds.Count > 0 && BitInds[0] != null && !BitInds[0].Contains('-'))
                    {
                        if(BitVals[0] == "1")
                        {
                            stateofEvent = " Set";
                        }
                        else if(BitVals[0] == "0")
                        {
                            stateofEvent = " Cleared";
                        }
                    }
                    if(xmlconds.Count > 0)
                    {
                        LoggingModel.logModel.LoggingEventName = xmlconds[0] + stateofEvent;
                        break;
                    }

                }
                LoggingModel.logModel.EventLoggingVisibility = Visibility.Visible;
            }         
                

            counter = 0;
            bool allEnabled = true;

            // Child groups only make sense with a Streaming/Logging definition, so this is
            // reported but the groups are still built below.
            if(ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming/Logging") == null && LoggingModel.logModel.LoggingNode.ChildNodes.Count != 0)
            {
                XMLValidator.AddMessage("ERROR", "Logging", "'Logging' node defined under 'Modules' with child nodes, but not defined under 'Streaming'.");
            }
            foreach (XmlNode optionNode in LoggingModel.logModel.LoggingNode.ChildNodes)
            {
                //Create new Grid to enable a separate ScrollViewer
                Grid mainGrid = new Grid();
                mainGrid.RowDefinitions.Add(new RowDefinition());
                mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20, GridUnitType.Pixel) });


                ScrollViewer scrollViewer = new ScrollViewer { Margin = new Thickness(5) };
                scrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Visible);

                StackPanel logGroupstackPanel = new StackPanel { Orientation = Orientation.Vertical, Margin = new Thickness(0, 0, 2, 0) };
                
                scrollViewer.Content = logGroupstackPanel;

                mainGrid.Children.Add(scrollViewer);

                LoggingGroupsPanel.Children.Add(mainGrid);

                if (optionNode.Attributes["Name"] == null)
                {
                    XMLValidator.AddMessage("ERROR", "Logging", "", optionNode.Name, "'Name' attribute undefined.");
                }

                // A group without a Name is still shown, headed "<EMPTY>", after the error above
                // is recorded.
                TextBlock GroupNameText = new TextBlock() { Text = optionNode.Attributes["Name"]?.Value ?? "<EMPTY>", FontWeight = FontWeights.Bold, TextDecorations = TextDecorations.Underline };
                logGroupstackPanel.Children.Add(GroupNameText);
                bool groupAllEnabled = true;

                foreach (XmlNode subOptionNode in optionNode.ChildNodes)
                {
                    if (subOptionNode.Attributes["Label"] == null)
                    {
                        XMLValidator.AddMessage("ERROR", "Logging", "", optionNode.Name + "/" + subOptionNode.Name, "'Label' attribute undefined.");
                    }
                    CheckBox checkBoxNode = new CheckBox { Content = subOptionNode.Attributes["Label"]?.Value ?? "<EMPTY>" };

                    SingleLogOptionModel singleLogOption = new SingleLogOptionModel();
                    // SignedValue defaults to "false" per option, while DisplayStyle comes from
                    // the parent group's Display attribute, defaulting to "int", so every option
                    // in a group shares it.
                    singleLogOption.SignedValue = subOptionNode.Attributes["SignedValue"]?.Value ?? "false";
                    singleLogOption.DisplayStyle = optionNode.Attributes["Display"]?.Value ?? "int";

                    // Index is preferred and StreamingIndex is the fallback when Index is absent.
                    singleLogOption.Index = subOptionNode.Attributes["Index"]?.Value ?? subOptionNode.Attributes["StreamingIndex"].Value;
                    singleLogOption.Label = subOptionNode.Attributes["Label"]?.Value ?? "<EMPTY>";

                    if (subOptionNode.SelectSingleNode("Math") != null)
                    {
                        // Only a Math node that passes validation is compiled; otherwise
                        // IsMathDefined is left unset and the option logs its raw value.
                        if (XMLValidator.IsMathNodeValid("Logging", subOptionNode.SelectSingleNode("Math")))
                        {
                            singleLogOption.IsMathDefined = true;
                            singleLogOption.MathExpression = new Expression(subOptionNode.SelectSingleNode("Math").Attributes["Expression"]?.Value);
                            singleLogOption.MathArguments = subOptionNode.SelectSingleNode("Math").Attributes["Arguments"]?.Value.Split(',').Select(x => x.Trim()).ToList() ?? new List<string>();
                            singleLogOption.SignedArguments = subOptionNode.SelectSingleNode("Math").Attributes["SignedArguments"]?.Value.Split(',').Select(x => x.Trim()).ToList() ?? new List<string>();
                            singleLogOption.DecimalPlaces = int.Parse(subOptionNode.SelectSingleNode("Math").Attributes["DecimalPlaces"]?.Value ?? "0");                            
                            // Every expression gets a "value" argument, plus "prevvalue" and
                            // "prevcalcvalue" arguments only when the expression text mentions
                            // them.
                            singleLogOption.MathExpression.addArguments(new Argument("value", 0));

                            //Search to see if expression uses previous value
                            if ((bool)subOptionNode.SelectSingleNode("Math").Attributes["Expression"]?.Value.Contains("prevvalue"))
                            {
                                singleLogOption.IsPrevValueUsedInMath = true;
                                singleLogOption.MathExpression.addArguments(new Argument("prevvalue", 0));
                            }
                            //Search to see if expression uses previous calculated value
                            if ((bool)subOptionNode.SelectSingleNode("Math").Attributes["Expression"]?.Value.Contains("prevcalcvalue"))
                            {
                                singleLogOption.IsPrevCalcValueUsedInMath = true;
                                singleLogOption.MathExpression.addArguments(new Argument("prevcalcvalue", 0));
                            }

                            if (singleLogOption.MathArguments != null)
                            {
                                // Each entry is name=right-hand side. Entries containing "i:" get
                                // a zero argument named by the text before '='. A numeric right
                                // side such as "gain=1.5" becomes a constant 1.5. Any other right
                                // side, such as "k=Some/Path", is registered once in
                                // SettingPathsForMath_Logging with 0 and gives a zero argument
                                // "k".
                                foreach (string argument in singleLogOption.MathArguments)
                                {
                                    if (argument.Contains("i:"))
                                    {
                                        singleLogOption.MathExpression.addArguments(new Argument(argument.Split('=')[0], 0));
                                    }
                                    else
                                    {
                                        if(!double.TryParse(argument.Split('=')[1], out _))
                                        {
                                            if(!ICModel.CurrentIC.SettingPathsForMath_Logging.ContainsKey(argument.Split('=')[1]))
                                            {
                                                ICModel.CurrentIC.SettingPathsForMath_Logging.Add(argument.Split('=')[1], 0);
                                            }
                                            singleLogOption.MathExpression.addArguments(new Argument(argument.Split('=')[0], 0));
                                        }
                                        else
                                        {
                                            singleLogOption.MathExpression.addArguments(new Argument(argument.Split('=')[0], double.Parse(argument.Split('=')[1])));
                                        }

                                        
                                    }
                                    
                                }
                            }


                        }
                    }


                    // A sub-option without IsEnabled inherits its group's IsEnabled when the group
                    // has one; otherwise its own value decides, defaulting to enabled. For
                    // example, group IsEnabled="false" with no sub attribute disables the option
                    // and unchecks both the group's and the overall Select All. Values other than
                    // true or false leave IsEnabled unchanged.
                    if ((subOptionNode.Attributes["IsEnabled"] == null) && (optionNode.Attributes["IsEnabled"] != null))
                    {
                        if ((optionNode.Attributes["IsEnabled"]?.Value.ToLower() ?? "true") == "true")
                        {
                            singleLogOption.IsEnabled = true;
                        }
                        else if ((optionNode.Attributes["IsEnabled"]?.Value.ToLower() ?? "true") == "false")
                        {
                            singleLogOption.IsEnabled = false;
                            groupAllEnabled = false;
                            allEnabled = false;
                        }
                    }
                    else if        ((subOptionNode.Attributes["IsEnabled"]?.Value.ToLower() ?? "true") == "true")
                    {
                        singleLogOption.IsEnabled = true;
                    }
                    else if ((subOptionNode.Attributes["IsEnabled"]?.Value.ToLower() ?? "true") == "false")
                    {
                        singleLogOption.IsEnabled = false;
                        groupAllEnabled = false;
                        allEnabled = false;
                    }
                    LoggingModel.logModel.LoggingOptions.Add(singleLogOption);

                    // The option was just appended, so counter is its index provided
                    // LoggingOptions was empty when this build started.
                    BindData(LoggingModel.logModel, checkBoxNode, "LoggingOptions[" + counter + "].IsEnabled", ToggleButton.IsCheckedProperty);
                    logGroupstackPanel.Children.Add(checkBoxNode);


                    //Check here for out of range index
                    if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming/Logging") != null)
                    {
                        if (subOptionNode.Attributes["Index"] != null)
                        {
                            XMLValidator.IsStreamingIndexValid(ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming/Logging").Attributes["AmountOfBytes"]?.Value ?? "0", subOptionNode.Attributes["Index"].Value, optionNode.Name + "/" + subOptionNode.Name, "Logging", "Index");
                        }
                    }
                    counter++;
                }

                CheckBox SelectAllGroup = new CheckBox() { Margin = new Thickness(5, 1, 5, 1) };
                SelectAllGroup.Content = "Select All";
                // The group Select All mirrors whether every option ended up enabled; a group
                // IsEnabled that is neither true nor false leaves it unset.
                if ((optionNode.Attributes["IsEnabled"]?.Value.ToLower() ?? "true") == "true")
                {
                    SelectAllGroup.IsChecked = groupAllEnabled;
                }
                else if ((optionNode.Attributes["IsEnabled"]?.Value.ToLower() ?? "true") == "false")
                {
                    SelectAllGroup.IsChecked = false;
                }
                mainGrid.Children.Add(SelectAllGroup);
                SelectAllGroup.SetValue(Grid.RowProperty, 1);
                SelectAllGroup.Click += Selectallcountscheck_Click;
            }
            // The overall Select All is checked only if no option in any group was disabled.
            SelectAllCheck.IsChecked = allEnabled;

            // With no groups the tab is hidden; otherwise it is selected unless a trackpad node is
            // already known, in which case the trackpad tab keeps focus.
            if (LoggingModel.logModel.LoggingNode.ChildNodes.Count == 0)
            {
                LoggingModuleTab.Visibility = Visibility.Collapsed;
            }
            else if (LoggingModel.logModel.TPNode == null)
            {
                LoggingModuleTab.IsSelected = true;
            }

            // The validation window opens only when an ERROR or ACTION message exists, so INFO
            // messages alone stay silent.
            if(ICModel.CurrentIC.Errors.Any( error => error.Type == "ERROR" || error.Type == "ACTION"))
            {
                XMLValidator.LogWindow.Show();
            }

            IsCreated = true;
        }
        /// <summary>
        /// Rebuilds trackpad logging choices from scratch on every call, reading the trackpad
        /// model's current streaming flags to decide which groups appear.
        /// </summary>
        public void CreateTrackpadLoggingView()
        {
            var TPNode = ICModel.CurrentIC.ICDocument.DocumentElement;
            var LoggingNode = TPNode.SelectSingleNode("/IC/Modules/Logging");
            LoggingModel.logModel.TPNode = TPNode.SelectSingleNode("/IC/Modules/Trackpad");
            var TPNode1 = LoggingModel.logModel.TPNode;
            var TPModel = TrackpadModel.trackpadModel;

            // Without a Trackpad node the earlier panel and lists stay as they were.
            if (TPNode1 == null)
                return;

            tp_logcounter = 0;            
            TPTab.IsSelected = true;
            TPTab.Visibility = Visibility.Visible;

            //Clear out always, since user can go back and forth between EDS c settings
            TPLoggingGroupsPanel.Children.Clear();
            LoggingModel.logModel.TPLogGroups = new ObservableCollection<bool>();
            LoggingModel.logModel.TPLogColumns = new List<(string Label, Func<object> Value)>();

            //Finger Data
            if (TPNode1.Attributes["RelativeXYStartAddress"] != null || 
                TPNode1.Attributes["FingerStartAddress"] != null)
            {
                CreateFingerDataView(TPNode1, TPModel);
            }

            // Counts appear when either count-streaming mode is on, whereas references below need
            // the combined counts-and-references mode.
            bool shouldCreateCounts = ((TPNode1.Attributes["TrackpadCountValues"] != null ||
                    TPNode1.Attributes["CountValuesStartAddress"] != null) && (TPModel.StreamCountsAndRefEnabled || TPModel.StreamCountsEnabled));
            CreateChannelLoggingGroup("Counts", shouldCreateCounts, TPModel, cell => cell.Counts);

            bool shouldCreateReferences = ((TPNode1.Attributes["TrackpadReferenceValues"] != null ||
                    TPNode1.Attributes["ReferenceValuesStartAddress"] != null) && (TPModel.StreamCountsAndRefEnabled));
            CreateChannelLoggingGroup("References", shouldCreateReferences, TPModel, cell => cell.LTA);

            bool shouldCreateDeltas = ((TPNode1.Attributes["TrackpadDeltaValues"] != null ||
                    TPNode1.Attributes["DeltaValuesStartAddress"] != null) && TPModel.StreamDeltasEnabled);
            CreateChannelLoggingGroup("Deltas", shouldCreateDeltas, TPModel, cell => cell.Delta);

            bool shouldCreateATI = ((TPNode1.Attributes["TrackpadATICompensationValues"] != null ||
                    TPNode1.Attributes["ATICompensationValuesStartAddress"] != null) && TPModel.StreamATICompensationEnabled);
            CreateChannelLoggingGroup("ATI Compensation", shouldCreateATI, TPModel, cell => cell.ATICompensation);

            bool shouldCreateTouchStatus = ((TPNode1.Attributes["TouchStatusValues"] != null ||
                    TPNode1.Attributes["TouchStatusStartAddress"] != null) && TPModel.StreamTouchBitsEnabled);
            CreateChannelLoggingGroup("Touch", shouldCreateTouchStatus, TPModel, cell => cell.TouchActive ? 1 : 0);

            bool shouldCreateSnapStatus = ((TPNode1.Attributes["SnapStatusValues"] != null ||
                TPNode1.Attributes["SnapStatusStartAddress"] != null) && TPModel.StreamSnapBitsEnabled);
            CreateChannelLoggingGroup("Snap", shouldCreateSnapStatus, TPModel, cell => cell.SnapActive ? 1 : 0);

            var customOptions = TPNode1.SelectSingleNode("CustomStreamingOptions");

            // CustomStreamingOptionsEnabled is read by element position, so it needs an entry for
            // every element child of CustomStreamingOptions. Each enabled child becomes a channel
            // group named by its Name attribute.
            if (customOptions != null && TPModel.CustomStreamingOptionsEnabled.Contains(true))
            {
                // Counts element children only, matching the positions in
                // CustomStreamingOptionsEnabled; option is a per-iteration copy so each delegate
                // keeps its own index.
                int counter = 0;
                foreach (XmlNode child in customOptions.ChildNodes)
                {
                    if (child.NodeType != XmlNodeType.Element) continue;
                    int option = counter;
                    if (TPModel.CustomStreamingOptionsEnabled[counter])
                        CreateChannelLoggingGroup(child.Attributes["Name"].Value, true, TPModel, cell => string.Join(" ", cell.CustomStreamingValues[option]));
                    counter++;
                }
            }
        }
        /// <summary>
        /// Adds one scrolling group with a header and a checkbox per trackpad channel, or nothing
        /// when shouldCreate is false.
        /// </summary>
        private void CreateChannelLoggingGroup(string headerText, bool shouldCreate, dynamic tpModel, Func<TrackpadCellModel, object> cellValue)
        {
            if (!shouldCreate)
                return;

            Grid gridForScroll = new Grid();
            gridForScroll.RowDefinitions.Add(new RowDefinition());
            gridForScroll.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20, GridUnitType.Pixel) });

            StackPanel stackPanel = new StackPanel()
            { Orientation = Orientation.Vertical, Margin = new Thickness(0, 0, 2, 0) };

            ScrollViewer scrollViewer = new ScrollViewer { Margin = new Thickness(5), Content = stackPanel };
            scrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Visible);

            gridForScroll.Children.Add(scrollViewer);

            TPLoggingGroupsPanel.Children.Add(gridForScroll);

            //Create header
            TextBlock channelText = new TextBlock()
            { Text = headerText, FontWeight = FontWeights.Bold, TextDecorations = TextDecorations.Underline };
            stackPanel.Children.Add(channelText);

            int amountOfRows = tpModel.AmountOfRows;
            int amountOfColumns = tpModel.AmountOfColumns;

            int channelIndex = 0;
            // Channels are numbered row by row. With 2 rows and 3 columns, CH4 is row 1, column 1
            // and CH5 is row 1, column 2, looked up as "1-2", or as "2-1" when SwitchXY is set.
            for (int row = 0; row < amountOfRows; row++)
            {
                for (int column = 0; column < amountOfColumns; column++)
                {
                    // The channel's cell as the trackpad keys it (Dt_Tick): row-column, or column-row with SwitchXY.
                    int r = row, c = column;
                    // The dictionary lookup and SwitchXY are evaluated each time the column is
                    // logged, not when the checkbox is built.
                    Func<object> value = () => cellValue(TrackpadModel.trackpadModel.trackpadDict[TrackpadModel.trackpadModel.SwitchXY ? $"{c}-{r}" : $"{r}-{c}"]);
                    // The checkbox shows just "CH4" while the log column is labelled "Deltas CH4",
                    // keeping columns from different groups distinct.
                    AddLogGroupCheckbox(stackPanel, $"CH{channelIndex}", value, $"{headerText} CH{channelIndex}");
                    channelIndex++;
                }
            }

            AddSelectAllCheckbox(gridForScroll);
        }

        /// <summary>
        /// Adds the finger data group: relative X/Y when available, then per-finger values, either
        /// the fixed X, Y, touch strength and area set or the model's custom properties.
        /// </summary>
        private void CreateFingerDataView(XmlNode tpNode, dynamic tpModel)
        {
            Grid gridForScroll = new Grid();
            gridForScroll.RowDefinitions.Add(new RowDefinition());
            gridForScroll.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20, GridUnitType.Pixel) });

            StackPanel stackPanel = new StackPanel()
            { Orientation = Orientation.Vertical, Margin = new Thickness(0, 0, 2, 0) };

            ScrollViewer scrollViewer = new ScrollViewer { Margin = new Thickness(5), Content = stackPanel };
            scrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Visible);

            gridForScroll.Children.Add(scrollViewer);

            TPLoggingGroupsPanel.Children.Add(gridForScroll);

            TextBlock channelText = new TextBlock()
            { Text = "Finger Data", FontWeight = FontWeights.Bold, TextDecorations = TextDecorations.Underline };
            stackPanel.Children.Add(channelText);

            //Relative X & Y
            if ((tpNode.Attributes["RelativeXYStartAddress"] != null) && (tpModel.RelativeXYAvailable))
            {
                // The delegates read the trackpad model at log time, so they always see the latest
                // values.
                AddLogGroupCheckbox(stackPanel, "Relative X", () => TrackpadModel.trackpadModel.RelativeX);
                AddLogGroupCheckbox(stackPanel, "Relative Y", () => TrackpadModel.trackpadModel.RelativeY);
            }

            //Fingers X & Y
            if ((tpNode.Attributes["FingerStartAddress"] != null) && (tpModel.FingersXYAvailable))
            {
                if (!tpModel.IsCustomFingerDataDefined)
                {
                    for (int i = 0; i < tpModel.MaxAmountOfFingers; i++)
                    {
                        // Copy of i so each delegate indexes its own finger.
                        int finger = i;
                        AddLogGroupCheckbox(stackPanel, $"Finger{i} X", () => TrackpadModel.trackpadModel.FingerX[finger]);
                        AddLogGroupCheckbox(stackPanel, $"Finger{i} Y", () => TrackpadModel.trackpadModel.FingerY[finger]);

                        if (tpModel.TSAvailable)
                            AddLogGroupCheckbox(stackPanel, $"Finger{i} Touch Strength", () => TrackpadModel.trackpadModel.FingerTouchStrength[finger]);

                        if (tpModel.AreaAvailable)
                            AddLogGroupCheckbox(stackPanel, $"Finger{i} Area", () => TrackpadModel.trackpadModel.FingerArea[finger]);
                    }
                }
                else
                {
                    // Each item is one finger's collection of custom properties, labelled "FingerN
                    // Name"; at most MaxAmountOfFingers items are used.
                    var allFingerData = tpModel.AllCustomFingerData;
                    int counter = 0;

                    foreach (dynamic item in allFingerData)
                    {
                        foreach(dynamic subItem in item)
                        {
                            // A fresh local per property, so each delegate reads the
                            // FinalDisplayedValue of its own property.
                            CustomFingerDataProperty property = subItem;
                            AddLogGroupCheckbox(stackPanel, $"Finger{counter} {subItem.Name}", () => property.FinalDisplayedValue);
                        }                        
                        counter++;
                        if (counter == tpModel.MaxAmountOfFingers)
                            break;
                    }
                }
            }
            AddSelectAllCheckbox(gridForScroll);
        }

        /// <summary>A trackpad checkbox and its log column (LoggingModel.TPLogColumns): value, labelled label or content.</summary>
        private void AddLogGroupCheckbox(StackPanel panel, string content, Func<object> value, string label = null)
        {
            var lgCheckbox = new CheckBox { Content = content };
            LoggingModel.logModel.TPLogGroups.Add(true);
            LoggingModel.logModel.TPLogColumns.Add((label ?? content, value));
            // The list entry and column were appended at position tp_logcounter, so the binding
            // and the column stay paired; the counter advances only after the binding is made.
            BindData(LoggingModel.logModel, lgCheckbox, $"TPLogGroups[{tp_logcounter}]", ToggleButton.IsCheckedProperty);
            panel.Children.Add(lgCheckbox);
            tp_logcounter += 1;
        }
        /// <summary>
        /// Starts checked because every entry in TPLogGroups is appended as true.
        /// </summary>
        private void AddSelectAllCheckbox(Grid parentGrid)
        {
            // Row 1 of the group grid, below the scrolling list.
            CheckBox SelectAllCheckbox = new CheckBox()
            { Margin = new Thickness(5, 1, 5, 1), Content = "Select All", IsChecked = true };
            SelectAllCheckbox.SetValue(Grid.RowProperty, 1);
            SelectAllCheckbox.Click += Selectallcountscheck_Click;
            parentGrid.Children.Add(SelectAllCheckbox);
        }

        //Selects All Logging Group CheckBoxes
        private void Selectallcountscheck_Click(object sender, RoutedEventArgs e)
        {
            // Walks from the clicked box to its grid, then to the first child ScrollViewer and its
            // StackPanel, so this only works with the layout built above. IsChecked binds two-way
            // by default, so setting each box writes through to the bound model entry.
            foreach (var logGroupCheckbox in CommonFunctions.FindVisualChildren<CheckBox>((((sender as CheckBox).Parent as Grid).Children[0] as ScrollViewer).Content as StackPanel))
            {
                if ((sender as CheckBox).IsChecked == true)
                {
                    logGroupCheckbox.IsChecked = true;
                }
                else
                {
                    logGroupCheckbox.IsChecked = false;
                }
            }
        }

        public void BindData(object Source, Control control, string propToBind, DependencyProperty propToBindTo)
        {
            // IsChecked binds two-way by default, so clicks write straight into the indexed list
            // element named by propToBind.
            Binding binding = new Binding(propToBind);
            binding.Source = Source;
            binding.Path = new PropertyPath(propToBind);
            control.SetBinding(propToBindTo, binding);
        }

        private void StartLoggingButton_Click(object sender, RoutedEventArgs e)
        {
            #region Create File
            SaveFileDialog dlg = new SaveFileDialog();
            DateTime localDate = DateTime.Now;
            string formatted = localDate.ToString("yyyyMMdd_HHmmss");
            // Default name is the device name, the local time as yyyyMMdd_HHmmss, and "_log".
            dlg.FileName = ICModel.CurrentIC.DeviceName + "_" + formatted + "_log"; // Default file name
            dlg.DefaultExt = ".csv"; // Default file extension
            dlg.Filter = "CSV File (.csv)|*.csv|TXT File (.txt)|*.txt"; // Filter files by extension  
            string defaultFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            dlg.InitialDirectory = defaultFolder + @"\Obvevo\Resources";
            bool? result = dlg.ShowDialog();

            string filename = null;

            // Process save file dialog box results
            if (result == true)
            {
                // Save Document
                filename = dlg.FileName;
                try
                {
                    // Creates or empties the file up front. An IOException is shown and aborts
                    // before any model state changes, and cancelling the dialog returns the same
                    // way.
                    File.WriteAllText(filename, string.Empty);
                }
                catch (IOException ex)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            else
            {
                return;
            }
            #endregion

            // Panels and select-all boxes are locked so logging choices cannot change mid-log;
            // FileName and DoLogging must be set before StartLogging runs.
            LoggingModel.logModel.StartLoggingButtonContent = "Logging...";
            LoggingModel.logModel.LoggingGroupsPanelEnabled = false;
            LoggingModel.logModel.TPLoggingGroupsPanelEnabled = false;
            LoggingModel.logModel.SelectAllCheckEnabled = false;
            LoggingModel.logModel.FileName = filename;
            LoggingModel.logModel.DoLogging = true;
            LoggingModel.logModel.StartLogging();
            //This is after StartLogging, since if LogWithEvent, it's a delayed startup
            LoggingModel.logModel.StartLoggingButtonEnabled = false;
            LoggingModel.logModel.StopLoggingButtonEnabled = true;

        }
        /// <summary>
        /// Async void event handler, so the click returns while StopLogging finishes in the
        /// background.
        /// </summary>
        private async void StopLoggingButton_Click(object sender, RoutedEventArgs e)
        {
            await LoggingModel.logModel.StopLogging();
        }
        private void StartLoggingWithStreamingCheck_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Sets every option through the model only; the per-group Select All boxes are left as
        /// they are.
        /// </summary>
        private void SelectAllCheck_Click(object sender, RoutedEventArgs e)
        {
            if (SelectAllCheck.IsChecked == true)
            {
                for (int i = 0; i < LoggingModel.logModel.LoggingOptions.Count; i++)
                    LoggingModel.logModel.LoggingOptions[i].IsEnabled = true;
            }
            else
            {
                for (int i = 0; i < LoggingModel.logModel.LoggingOptions.Count; i++)
                    LoggingModel.logModel.LoggingOptions[i].IsEnabled = false;
            }
        }

        private void SettingParameterButton_Click(object sender, RoutedEventArgs e)
        {
            TreeSettingsModel.treeModel.WriteSettingParameterValuesToFile();
        }

        /// <summary>
        /// Each entry is replaced through the indexer, and ObservableCollection's replace
        /// notification refreshes the indexed checkbox bindings.
        /// </summary>
        private void SelectAllTPCheck_Click(object sender, RoutedEventArgs e)
        {
            if (SelectAllTPCheck.IsChecked == true)
            {
                for (int i = 0; i < LoggingModel.logModel.TPLogGroups.Count; i++)
                    LoggingModel.logModel.TPLogGroups[i] = true;
            }
            else
            {
                for (int i = 0; i < LoggingModel.logModel.TPLogGroups.Count; i++)
                    LoggingModel.logModel.TPLogGroups[i] = false;
            }
        }

    }
}
