/*
 * Builds the logging option panels from the loaded IC XML document and binds them to the shared
 * LoggingModel.logModel. CreateLoggingView runs from the constructor and reads
 * /IC/Modules/Logging. It reports configuration problems through XMLValidator, turns each group
 * and child into checkboxes bound to LoggingOptions entries, and prepares mxparser math
 * expressions for them. CreateTrackpadLoggingView runs each time the trackpad update event fires
 * and rebuilds the trackpad panel, adding one bool to TPLogGroups per checkbox in a fixed section
 * order. Select-all handlers change the bound values, and the start and stop buttons pass a chosen
 * file to the model and switch its panel and button state.
 */
using CommonModule;
using CommonModule.XMLErrorMessages;
using EventsModule;
using Microsoft.Win32;
using org.mariuszgromada.math.mxparser;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;
using TreeSettingsModule;
using TrackpadModule;

namespace CTManagerModule
{
    /// <summary>
    /// Interaction logic for LoggingView.xaml
    /// </summary>
    public partial class LoggingView : UserControl
    {
        /// <summary>
        /// Position of the next LoggingOptions entry. It is built into each option checkbox's
        /// binding path, so it must advance exactly once per option added.
        /// </summary>
        int counter = 0;
        /// <summary>
        /// Set only at the end of a successful CreateLoggingView. An early return because the
        /// Logging node is missing leaves it false, so a later call tries the build again.
        /// </summary>
        bool IsCreated = false;
        /// <summary>
        /// Running index into TPLogGroups for trackpad checkboxes. It is reset at each rebuild and
        /// shared by all trackpad sections, so a checkbox's index depends on every section built
        /// before it.
        /// </summary>
        int tp_logcounter = 0;
        /// <summary>
        /// Subscribes before building, so trackpad updates and event-triggered logging reach this
        /// control from creation on. The plain logging panel is built here at once, but the
        /// trackpad panel waits for the update event.
        /// </summary>
        public LoggingView()
        {
            InitializeComponent();
            EventAg.UpdateTrackpadLoggingEventAggregator.GetEvent<PubSubEvent>().Subscribe(CreateTrackpadLoggingView);
            // Event-triggered logging is handled directly by the shared model; no method of this
            // control is involved.
            EventAg.StartEventLoggingEventAggregator.GetEvent<PubSubEvent>().Subscribe(LoggingModel.logModel.StartLoggingWithEvent);
            CreateLoggingView();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Turns the Logging module node into grouped option checkboxes, one LoggingOptions entry
        /// per option, and sets the initial state of each group's and the global Select All box.
        /// Problems in the XML are recorded through XMLValidator and do not stop the build, except
        /// where a required attribute is read without a null check.
        /// </summary>
        public void CreateLoggingView()
        {
            // A call after a successful build returns at once, so panels, LoggingOptions entries
            // and Click handlers are not added twice.
            if (IsCreated) return;

            // The absolute XPath is evaluated against the current IC document, and the result is
            // kept on the shared model. A missing node ends the build with nothing added and
            // IsCreated still false.
            LoggingModel.logModel.LoggingNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Logging");

            if (LoggingModel.logModel.LoggingNode == null)
                return;

            // A Logging module needs either a Streaming/Logging definition or a Trackpad module as
            // its data source. With neither, an error is recorded, but the build continues.
            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming/Logging") == null && ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad") == null)
            {
                XMLValidator.AddMessage("ERROR", "Logging", "'Logging' node defined under 'Modules', but not defined under 'Streaming' and no 'Trackpad' module found.");
            }

            // The comparison ignores case, so "True" also enables it. Any value other than true
            // leaves LogWithStreaming as it was, and only a missing attribute adds the warning.
            if ((LoggingModel.logModel.LoggingNode.Attributes["LogWithStreaming"]?.Value.ToLower() ?? "false") == "true")
                LoggingModel.logModel.LogWithStreaming = true;
            else if (LoggingModel.logModel.LoggingNode.Attributes["LogWithStreaming"] == null)
                XMLValidator.AddMessage("WARNING", "Logging", "'LogWithStreaming' attribute undefined, will be set to 'false' by default.");

            // LogWithEvent is switched on only for a true value, but the block below runs whenever
            // the attribute exists, even when its value is "false".
            if ((LoggingModel.logModel.LoggingNode.Attributes["LogWithEvent"]?.Value.ToLower() ?? "false") == "true")
                LoggingModel.logModel.LogWithEvent = true;

            if (LoggingModel.logModel.LoggingNode.Attributes["LogWithEvent"] != null)
            {
                // Walks the events models in order and marks each one it visits for event logging.
                // It stops at the first model whose Events node has an element with
                // IsLoggingEvent='true', so models after that one are not marked.
                foreach (EventsModel eventsModel in EventsModule.EventsModule.EventsModels)
                {
                    eventsModel.LogWithEvent = true;
                    // The three queries use the same XPath, so the lists are parallel: position k
                    // in each belongs to the same node. Only position 0, the first matching node
                    // in document order, is used below.
                    List<string> loggingNames = eventsModel.EventsNode.SelectNodes(".//*[@IsLoggingEvent='true']").Cast<XmlNode>().Select(n => n.Attributes["Name"]?.Value).ToList();
                    List<string> loggingBits = eventsModel.EventsNode.SelectNodes(".//*[@IsLoggingEvent='true']").Cast<XmlNode>().Select(n => n.Attributes["BitIndex"]?.Value).ToList();
                    List<string> loggingValues = eventsModel.EventsNode.SelectNodes(".//*[@IsLoggingEvent='true']").Cast<XmlNode>().Select(n => n.Attributes["ValueToStartLogging"]?.Value).ToList();

                    string valueSetOrCleared = "";
                    // A BitIndex containing '-' gets no " Set"/" Cleared" suffix, and neither does
                    // a ValueToStartLogging other than "1" or "0". For example, BitIndex "3" with
                    // value "1" and name "Ready" shows "Ready Set". A node without BitIndex gives
                    // a null entry and also gets no suffix.
                    if (loggingBits.Count > 0 && loggingBits[0]?.Contains('-') == false)
                    {
                        // loggingValues[0] is null when that node lacks ValueToStartLogging. Null
                        // matches neither string, so the suffix stays empty.
                        if (loggingValues[0] == "1")
                            valueSetOrCleared = " Set";
                        else if (loggingValues[0] == "0")
                            valueSetOrCleared = " Cleared";
                    }


                    // A model with no logging node sets no name and the loop moves on. The name
                    // kept is therefore the one from the first model that has a logging node.
                    if (loggingNames.Count > 0)
                    {
                        LoggingModel.logModel.LoggingEventName = loggingNames[0] + valueSetOrCleared;
                        break;
                    }
                        
                }
                // Shown whenever the LogWithEvent attribute exists, whether or not any events
                // model supplied a name.
                LoggingModel.logModel.EventLoggingVisibility = Visibility.Visible;
            }

            // Restarts the option index. The binding paths below assume the n-th option added in
            // this build sits at position n of LoggingOptions.
            counter = 0;

            // Stays true only if no option starts disabled. Its final value becomes the initial
            // state of the global SelectAllCheck.
            bool SelectAllValue = true;
            
            // Options under Modules/Logging need a Streaming/Logging definition. A Logging node
            // with only attributes and no children does not trigger this error.
            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming/Logging") == null && LoggingModel.logModel.LoggingNode.ChildNodes.Count != 0)
            {
                XMLValidator.AddMessage("ERROR", "Logging", "'Logging' node defined under 'Modules' with child nodes, but not defined under 'Streaming'.");
            }

            // Each child of the Logging node is one group: a two-row Grid. The first row holds a
            // scrolling StackPanel with a bold heading and the option checkboxes. The second row,
            // 20 pixels high, holds the group's Select All box.
            foreach (XmlNode LoggingGroup in LoggingModel.logModel.LoggingNode.ChildNodes)
            {
                Grid loggingGroupingGrid = new Grid();
                loggingGroupingGrid.RowDefinitions.Add(new RowDefinition());
                loggingGroupingGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20, GridUnitType.Pixel) });
                ScrollViewer LoggingScrollViewer = new ScrollViewer() { Margin = new Thickness(5) };
                LoggingScrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Visible);
                StackPanel LoggingStackPanel = new StackPanel() { Orientation = Orientation.Vertical, Margin = new Thickness(0,0,2,0) };
                LoggingScrollViewer.Content = LoggingStackPanel;
                // The ScrollViewer must be the Grid's first child, because
                // Selectallcountscheck_Click reaches the option checkboxes through Children[0].
                loggingGroupingGrid.Children.Add(LoggingScrollViewer);
                LoggingGroupsPanel.Children.Add(loggingGroupingGrid);
                // A group without Name is reported with its element name as the path and gets the
                // heading "<EMPTY>".
                if (LoggingGroup.Attributes["Name"] == null)
                {
                    XMLValidator.AddMessage("ERROR", "Logging", "", LoggingGroup.Name, "'Name' attribute undefined.");
                }
                TextBlock LoggingText = new TextBlock()
                {
                    Text = LoggingGroup.Attributes["Name"]?.Value ?? "<EMPTY>",
                    FontWeight = FontWeights.Bold,
                    TextDecorations = TextDecorations.Underline
                };
                LoggingStackPanel.Children.Add(LoggingText);

                // Becomes false if any option in this group starts disabled, which leaves the
                // group's Select All box unticked.
                bool logGroupValue = true;

                // Each child of a group is one log option. A missing Label is reported with
                // "group/option" element names as the path, and the checkbox shows "<EMPTY>".
                foreach (XmlNode loggingChild in LoggingGroup.ChildNodes)
                {
                    if (loggingChild.Attributes["Label"] == null)
                    {
                        XMLValidator.AddMessage("ERROR", "Logging", "", LoggingGroup.Name + "/" + loggingChild.Name, "'Label' attribute undefined.");
                    }

                    CheckBox SingleLoggingCheckBox = new CheckBox { Content = loggingChild.Attributes["Label"]?.Value ?? "<EMPTY>" };

                    SingleLogOptionModel singleLogOption = new SingleLogOptionModel();
                    // SignedValue is kept as text and defaults to "false". DisplayStyle comes from
                    // the group, not the option, so all options in a group share it; the default
                    // is "int".
                    singleLogOption.SignedValue = (loggingChild.Attributes["SignedValue"]?.Value ?? "false");
                    singleLogOption.DisplayStyle = LoggingGroup.Attributes["Display"]?.Value ?? "int";
                    // Index falls back to StreamingIndex when Index is absent. The fallback is
                    // read without a null check, so one of the two attributes must be present or
                    // this line throws.
                    singleLogOption.Index = loggingChild.Attributes["Index"]?.Value ?? loggingChild.Attributes["StreamingIndex"].Value;
                    singleLogOption.Label = loggingChild.Attributes["Label"]?.Value ?? "<EMPTY>";

                    // Math is set up only when a Math child exists and XMLValidator accepts it.
                    // Otherwise the option keeps its default math settings.
                    if (loggingChild.SelectSingleNode("Math") != null && XMLValidator.IsMathNodeValid("Logging", loggingChild.SelectSingleNode("Math")))
                    {
                        singleLogOption.IsMathDefined = true;
                        singleLogOption.MathExpression = new Expression(loggingChild.SelectSingleNode("Math").Attributes["Expression"]?.Value);
                        // Both lists come from comma-separated attributes with each item trimmed,
                        // and a missing attribute gives an empty list. Example: Arguments="a=2,
                        // b=i:1" yields "a=2" and "b=i:1".
                        singleLogOption.MathArguments = loggingChild.SelectSingleNode("Math").Attributes["Arguments"]?.Value.Split(',').Select(x => x.Trim()).ToList() ?? new List<string>();
                        singleLogOption.SignedArguments = loggingChild.SelectSingleNode("Math").Attributes["SignedArguments"]?.Value.Split(',').Select(x => x.Trim()).ToList() ?? new List<string>();
                        // DecimalPlaces must be an integer string when present, because
                        // Int32.Parse throws on anything else. A missing attribute means 0.
                        singleLogOption.DecimalPlaces = Int32.Parse(loggingChild.SelectSingleNode("Math").Attributes["DecimalPlaces"]?.Value ?? "0");

                        // Every math expression gets a "value" argument starting at 0. "prevvalue"
                        // and "prevcalcvalue" are added only when the expression text contains
                        // them, and the two flags record which ones were added.
                        singleLogOption.MathExpression.addArguments(new Argument("value", 0));
                        // This is a plain substring test on the expression text. "prevcalcvalue"
                        // does not contain "prevvalue", so the two checks are independent of each
                        // other.
                        if (loggingChild.SelectSingleNode("Math").Attributes["Expression"]?.Value.Contains("prevvalue") == true)
                        {
                            singleLogOption.IsPrevValueUsedInMath = true;
                            singleLogOption.MathExpression.addArguments(new Argument("prevvalue", 0));
                        }
                        if (loggingChild.SelectSingleNode("Math").Attributes["Expression"]?.Value.Contains("prevcalcvalue") == true)
                        {
                            singleLogOption.IsPrevCalcValueUsedInMath = true;
                            singleLogOption.MathExpression.addArguments(new Argument("prevcalcvalue", 0));
                        }


                        if (singleLogOption.MathArguments != null)
                        {
                            foreach (var argument in singleLogOption.MathArguments)
                            {

                                // Each argument has the form "name=source". One that contains "i:"
                                // anywhere adds its name with 0. Otherwise a numeric source
                                // becomes a constant, so "k=2.5" adds k = 2.5. A non-numeric
                                // source is treated as a setting path: "k=Gain" registers "Gain"
                                // in SettingPathsForMath_Logging with 0 and adds k = 0.
                                if (argument.Contains("i:"))
                                {
                                    singleLogOption.MathExpression.addArguments(new Argument(argument.Split('=')[0], 0));
                                }
                                else
                                {
                                    // A non-"i:" argument without '=' has no element at index 1,
                                    // and this line throws.
                                    if (!Double.TryParse(argument.Split('=')[1], out double margumentvalue))
                                    {
                                        // ContainsKey stops a path that several options or
                                        // arguments share from being added twice. The dictionary
                                        // belongs to the current IC, not to this control.
                                        if (!ICModel.CurrentIC.SettingPathsForMath_Logging.ContainsKey(argument.Split('=')[1]))
                                            ICModel.CurrentIC.SettingPathsForMath_Logging.Add(argument.Split('=')[1], 0);

                                        singleLogOption.MathExpression.addArguments(new Argument(argument.Split('=')[0], 0));
                                    }
                                    else
                                        singleLogOption.MathExpression.addArguments(new Argument(argument.Split('=')[0], Double.Parse(argument.Split('=')[1])));
                                }
                            }
                        }
                    }



                    // An option's own IsEnabled wins, and the group's IsEnabled applies only to
                    // options that lack one. Example: in a group with IsEnabled="false", an option
                    // without the attribute is disabled, while an option with IsEnabled="True" is
                    // enabled. Case is ignored in the comparison.
                    if (loggingChild.Attributes["IsEnabled"] == null && LoggingGroup.Attributes["IsEnabled"] != null)
                    {
                        // A value other than true or false sets nothing and does not clear the
                        // select-all flags.
                        if ((LoggingGroup.Attributes["IsEnabled"]?.Value.ToLower() ?? "true") == "true")
                            singleLogOption.IsEnabled = true;
                        else if ((LoggingGroup.Attributes["IsEnabled"]?.Value.ToLower() ?? "true") == "false")
                        {
                            singleLogOption.IsEnabled = false;
                            logGroupValue = false;
                            SelectAllValue = false;
                        }
                    }
                    else
                    {
                        // With neither attribute present, the default "true" enables the option.
                        if ((loggingChild.Attributes["IsEnabled"]?.Value.ToLower() ?? "true") == "true")
                            singleLogOption.IsEnabled = true;
                        else if ((loggingChild.Attributes["IsEnabled"]?.Value.ToLower() ?? "true") == "false")
                        {
                            singleLogOption.IsEnabled = false;
                            logGroupValue = false;
                            SelectAllValue = false;
                        }
                    }


                    LoggingModel.logModel.LoggingOptions.Add(singleLogOption);

                    // The entry was just added to the model, so this path points at it. Example:
                    // the fourth option overall has counter 3 and binds to
                    // "LoggingOptions[3].IsEnabled".
                    BindData(LoggingModel.logModel, SingleLoggingCheckBox, "LoggingOptions[" + counter.ToString() + "].IsEnabled", ToggleButton.IsCheckedProperty);

                    LoggingStackPanel.Children.Add(SingleLoggingCheckBox);

                    // Only options with an Index attribute are checked, and only when
                    // Streaming/Logging exists. StreamingIndex values are not checked.
                    // AmountOfBytes is passed as "0" when the attribute is missing.
                    if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming/Logging") != null && loggingChild.Attributes["Index"] != null)
                    {
                        XMLValidator.IsStreamingIndexValid(
                           ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming/Logging").Attributes["AmountOfBytes"]?.Value ?? "0",
                           loggingChild.Attributes["Index"].Value,
                           LoggingGroup.Name + "/" + loggingChild.Name,
                           "Logging", "Index");
                    }
                    // Advanced once per option after binding, which keeps counter equal to the
                    // next LoggingOptions position.
                    counter++;
                }

                CheckBox selectAllCountsCheck = new CheckBox
                {
                    Margin = new Thickness(5, 1, 5, 1),
                };
                selectAllCountsCheck.Content = "Select All";
                // If the group's IsEnabled is true or absent, the box shows whether all its
                // options start enabled. If it is "false", the box is unticked. Any other value
                // leaves the CheckBox default.
                if ((LoggingGroup.Attributes["IsEnabled"]?.Value.ToLower() ?? "true") == "true")
                    selectAllCountsCheck.IsChecked = logGroupValue;
                else if ((LoggingGroup.Attributes["IsEnabled"]?.Value.ToLower() ?? "true") == "false")
                    selectAllCountsCheck.IsChecked = false;

                loggingGroupingGrid.Children.Add(selectAllCountsCheck);

                // Row 1 is the 20-pixel row. The click handler reaches the options through this
                // box's Parent Grid.
                selectAllCountsCheck.SetValue(Grid.RowProperty, 1);
                selectAllCountsCheck.Click += Selectallcountscheck_Click;
            }

            // Ticked only if every option across all groups started enabled.
            SelectAllCheck.IsChecked = SelectAllValue;

            // A Logging node with no groups hides its tab. Otherwise the logging tab is selected
            // only when no trackpad node has been stored yet, so a trackpad tab selected by an
            // earlier trackpad build stays selected.
            if (LoggingModel.logModel.LoggingNode.ChildNodes.Count == 0)
                LoggingModuleTab.Visibility = Visibility.Collapsed;
            else if (LoggingModel.logModel.TPNode == null)
                LoggingModuleTab.IsSelected = true;

            // Any ERROR or ACTION entry in the IC's error list opens the validator log window,
            // whether it came from this build or an earlier step. WARNING entries alone do not
            // open it.
            if (ICModel.CurrentIC.Errors.Any(error => error.Type == "ERROR" || error.Type == "ACTION"))
            {
                XMLValidator.LogWindow.Show();
            }

            // Set only after every group has been built, so a throw part way through leaves it
            // false.
            IsCreated = true;
        }

        /// <summary>
        /// Rebuilds the trackpad logging panel from scratch on every call. If the Trackpad node is
        /// missing, the old panel and TPLogGroups are left as they were. Each section appears only
        /// when the node has one of its two attributes and the matching TrackpadModel flag is set.
        /// Every checkbox adds one true to TPLogGroups and binds to that position. Sections are
        /// added in a fixed order: finger data, counts, references, deltas, ATI compensation,
        /// touch, snap, then custom options. Reordering them shifts every later index.
        /// </summary>
        public void CreateTrackpadLoggingView()
        {
            LoggingModel.logModel.TPNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");

            if (LoggingModel.logModel.TPNode != null)
            {
                // Restarted so the first checkbox of this rebuild binds to TPLogGroups index 0.
                tp_logcounter = 0;

                // Showing and selecting the trackpad tab happens before the sections are built and
                // does not depend on which sections appear.
                TPTab.IsSelected = true;
                TPTab.Visibility = Visibility.Visible;

                // Clearing the panel and replacing the collection together keeps checkboxes and
                // TPLogGroups entries one-to-one after a rebuild.
                TPLoggingGroupsPanel.Children.Clear();
                // A new collection rather than a cleared one. The bindings below go through the
                // model's TPLogGroups property, so they resolve against this new instance.
                LoggingModel.logModel.TPLogGroups = new System.Collections.ObjectModel.ObservableCollection<bool>();

                // The finger data group is created when either attribute exists, even if the
                // checks inside add no checkboxes. In that case it shows only a heading and Select
                // All.
                if (LoggingModel.logModel.TPNode.Attributes["RelativeXYStartAddress"] != null || LoggingModel.logModel.TPNode.Attributes["FingerStartAddress"] != null)
                {
                    Grid loggingGroupingGridFingers = new Grid();
                    loggingGroupingGridFingers.RowDefinitions.Add(new RowDefinition());
                    loggingGroupingGridFingers.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20, GridUnitType.Pixel) });
                    ScrollViewer LoggingScrollViewer = new ScrollViewer() { Margin = new Thickness(5) };
                    LoggingScrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Visible);
                    StackPanel LoggingStackPanel = new StackPanel() { Orientation = Orientation.Vertical, Margin = new Thickness(0, 0, 2, 0) };
                    LoggingScrollViewer.Content = LoggingStackPanel;
                    loggingGroupingGridFingers.Children.Add(LoggingScrollViewer);
                    TPLoggingGroupsPanel.Children.Add(loggingGroupingGridFingers);
                    TextBlock LoggingText = new TextBlock()
                    {
                        Text = "Finger Data",
                        FontWeight = FontWeights.Bold,
                        TextDecorations = TextDecorations.Underline
                    };
                    LoggingStackPanel.Children.Add(LoggingText);

                    // Relative X and Y need both the attribute and RelativeXYAvailable. They take
                    // the first two indices of the rebuild, 0 and 1.
                    if (LoggingModel.logModel.TPNode.Attributes["RelativeXYStartAddress"] != null && TrackpadModel.trackpadModel.RelativeXYAvailable)
                    {
                        CheckBox SingleXYCheckBox = new CheckBox { Content = "Relative X" };

                        LoggingModel.logModel.TPLogGroups.Add(true);

                        // The entry is added before the binding is made, so the index in the path
                        // points at the entry just added.
                        BindData(LoggingModel.logModel, SingleXYCheckBox, "TPLogGroups[" + tp_logcounter.ToString() + " ]", ToggleButton.IsCheckedProperty);

                        LoggingStackPanel.Children.Add(SingleXYCheckBox);
                        tp_logcounter++;


                        CheckBox SingleXYCheckBox2 = new CheckBox { Content = "Relative Y" };

                        LoggingModel.logModel.TPLogGroups.Add(true);

                        BindData(LoggingModel.logModel, SingleXYCheckBox2, "TPLogGroups[" + tp_logcounter.ToString() + " ]", ToggleButton.IsCheckedProperty);

                        LoggingStackPanel.Children.Add(SingleXYCheckBox2);
                        tp_logcounter++;
                    }

                    if (LoggingModel.logModel.TPNode.Attributes["FingerStartAddress"] != null && TrackpadModel.trackpadModel.FingersXYAvailable)
                    {
                        // Without custom finger data, each finger gets X and Y, then Touch
                        // Strength and Area when available. Example: MaxAmountOfFingers 2,
                        // TSAvailable true and AreaAvailable false give Finger0 X, Finger0 Y,
                        // Finger0 Touch Strength, Finger1 X, Finger1 Y and Finger1 Touch Strength:
                        // six entries.
                        if (!TrackpadModel.trackpadModel.IsCustomFingerDataDefined)
                        {
                            for (int i = 0; i < TrackpadModel.trackpadModel.MaxAmountOfFingers; i++)
                            {

                                CheckBox SingleXYCheckBox = new CheckBox { Content = "Finger" + i.ToString() + " X" };

                                LoggingModel.logModel.TPLogGroups.Add(true);

                                BindData(LoggingModel.logModel, SingleXYCheckBox, "TPLogGroups[" + tp_logcounter.ToString() + " ]", ToggleButton.IsCheckedProperty);

                                LoggingStackPanel.Children.Add(SingleXYCheckBox);
                                tp_logcounter++;

                                CheckBox SingleXYCheckBox2 = new CheckBox { Content = "Finger" + i.ToString() + " Y" };

                                LoggingModel.logModel.TPLogGroups.Add(true);

                                BindData(LoggingModel.logModel, SingleXYCheckBox2, "TPLogGroups[" + tp_logcounter.ToString() + " ]", ToggleButton.IsCheckedProperty);

                                LoggingStackPanel.Children.Add(SingleXYCheckBox2);
                                tp_logcounter++;

                                if (TrackpadModel.trackpadModel.TSAvailable)
                                {
                                    CheckBox SingleTsCheckBox = new CheckBox { Content = "Finger" + i.ToString() + " Touch Strength" };

                                    LoggingModel.logModel.TPLogGroups.Add(true);

                                    BindData(LoggingModel.logModel, SingleTsCheckBox, "TPLogGroups[" + tp_logcounter.ToString() + " ]", ToggleButton.IsCheckedProperty);

                                    LoggingStackPanel.Children.Add(SingleTsCheckBox);
                                    tp_logcounter++;
                                }

                                if (TrackpadModel.trackpadModel.AreaAvailable)
                                {
                                    CheckBox SingleAreaCheckBox = new CheckBox { Content = "Finger" + i.ToString() + " Area" };

                                    LoggingModel.logModel.TPLogGroups.Add(true);

                                    BindData(LoggingModel.logModel, SingleAreaCheckBox, "TPLogGroups[" + tp_logcounter.ToString() + " ]", ToggleButton.IsCheckedProperty);

                                    LoggingStackPanel.Children.Add(SingleAreaCheckBox);
                                    tp_logcounter++;
                                }
                            }
                        }
                        else
                        {
                            // With custom finger data, each inner list is one finger and each
                            // property in it is one checkbox. The checkbox label is the finger
                            // number plus the property Name.
                            int fingerCount = 0;
                            foreach (List<CustomFingerDataProperty> fingerData in TrackpadModel.trackpadModel.AllCustomFingerData)
                            {
                                foreach (CustomFingerDataProperty fingerDataType in fingerData)
                                {
                                    CheckBox SingleFdCheckBox = new CheckBox { Content = "Finger" + fingerCount.ToString() + " " + fingerDataType.Name };

                                    LoggingModel.logModel.TPLogGroups.Add(true);

                                    BindData(LoggingModel.logModel, SingleFdCheckBox, "TPLogGroups[" + tp_logcounter.ToString() + " ]", ToggleButton.IsCheckedProperty);

                                    LoggingStackPanel.Children.Add(SingleFdCheckBox);
                                    tp_logcounter++;
                                }
                                fingerCount++;
                                // The check follows the increment. With MaxAmountOfFingers 3,
                                // fingers 0, 1 and 2 are built and the loop then stops, ignoring
                                // any further lists.
                                if (fingerCount == TrackpadModel.trackpadModel.MaxAmountOfFingers)
                                    break;
                            }
                        }
                    }

                    CheckBox selectAllFingersCheck = new CheckBox
                    {
                        Margin = new Thickness(5, 1, 5, 1)
                    };
                    selectAllFingersCheck.Content = "Select All";
                    // Starts ticked because every entry in this group was added as true.
                    selectAllFingersCheck.IsChecked = true;
                    loggingGroupingGridFingers.Children.Add(selectAllFingersCheck);

                    selectAllFingersCheck.SetValue(Grid.RowProperty, 1);
                    selectAllFingersCheck.Click += Selectallcountscheck_Click;
                }


                // Counts appear when StreamCountsAndRefEnabled or StreamCountsEnabled is set.
                // References below need StreamCountsAndRefEnabled alone.
                if (LoggingModel.logModel.TPNode.Attributes["TrackpadCountValues"] != null || LoggingModel.logModel.TPNode.Attributes["CountValuesStartAddress"] != null)
                {
                    if (TrackpadModel.trackpadModel.StreamCountsAndRefEnabled || TrackpadModel.trackpadModel.StreamCountsEnabled)
                    {
                        Grid loggingGroupingGrid = new Grid();
                        loggingGroupingGrid.RowDefinitions.Add(new RowDefinition());
                        loggingGroupingGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20, GridUnitType.Pixel) });
                        ScrollViewer LoggingScrollViewer = new ScrollViewer() { Margin = new Thickness(5) };
                        LoggingScrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Visible);
                        StackPanel LoggingStackPanel = new StackPanel() { Orientation = Orientation.Vertical, Margin = new Thickness(0, 0, 2, 0) };
                        LoggingScrollViewer.Content = LoggingStackPanel;
                        loggingGroupingGrid.Children.Add(LoggingScrollViewer);
                        TPLoggingGroupsPanel.Children.Add(loggingGroupingGrid);
                        TextBlock LoggingText = new TextBlock()
                        {
                            Text = "Counts",
                            FontWeight = FontWeights.Bold,
                            TextDecorations = TextDecorations.Underline
                        };
                        LoggingStackPanel.Children.Add(LoggingText);

                        // i numbers channels within this section only, while tp_logcounter keeps
                        // counting across sections.
                        int i = 0;
                        // Channels are numbered row by row. Example: 3 rows by 4 columns gives CH0
                        // to CH11, with row 1 column 0 as CH4. If finger data used six entries,
                        // CH0 here binds to TPLogGroups index 6.
                        for (int TxRow = 0; TxRow < TrackpadModel.trackpadModel.AmountOfRows; TxRow++)
                        {
                            for (int RxCol = 0; RxCol < TrackpadModel.trackpadModel.AmountOfColumns; RxCol++)
                            {
                                CheckBox SingleCountsCheckBox = new CheckBox { Content = "CH" + i.ToString() };
                                // Here the entry and checkbox are added before binding. The index
                                // still matches because tp_logcounter is read before it is
                                // increased.
                                LoggingModel.logModel.TPLogGroups.Add(true);
                                LoggingStackPanel.Children.Add(SingleCountsCheckBox);

                                BindData(LoggingModel.logModel, SingleCountsCheckBox, "TPLogGroups[" + tp_logcounter.ToString() + "]", ToggleButton.IsCheckedProperty);
                                i++;
                                tp_logcounter++;
                            }
                        }


                        CheckBox selectAllCountsCheck = new CheckBox
                        {
                            Margin = new Thickness(5, 1, 5, 1)
                        };
                        selectAllCountsCheck.Content = "Select All";
                        selectAllCountsCheck.IsChecked = true;
                        loggingGroupingGrid.Children.Add(selectAllCountsCheck);

                        selectAllCountsCheck.SetValue(Grid.RowProperty, 1);
                        selectAllCountsCheck.Click += Selectallcountscheck_Click;
                    }
                }


                // References use the same rows-by-columns layout and channel numbering as counts,
                // and their indices follow directly after the counts section.
                if (LoggingModel.logModel.TPNode.Attributes["TrackpadReferenceValues"] != null || LoggingModel.logModel.TPNode.Attributes["ReferenceValuesStartAddress"] != null)
                {
                    if (TrackpadModel.trackpadModel.StreamCountsAndRefEnabled)
                    {
                        Grid loggingGroupingGrid = new Grid();
                        loggingGroupingGrid.RowDefinitions.Add(new RowDefinition());
                        loggingGroupingGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20, GridUnitType.Pixel) });
                        ScrollViewer LoggingScrollViewer = new ScrollViewer() { Margin = new Thickness(5) };
                        LoggingScrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Visible);
                        StackPanel LoggingStackPanel = new StackPanel() { Orientation = Orientation.Vertical, Margin = new Thickness(0, 0, 2, 0) };
                        LoggingScrollViewer.Content = LoggingStackPanel;
                        loggingGroupingGrid.Children.Add(LoggingScrollViewer);
                        TPLoggingGroupsPanel.Children.Add(loggingGroupingGrid);
                        TextBlock LoggingText = new TextBlock()
                        {
                            Text = "References",
                            FontWeight = FontWeights.Bold,
                            TextDecorations = TextDecorations.Underline
                        };
                        LoggingStackPanel.Children.Add(LoggingText);

                        int i = 0;
                        for (int TxRow = 0; TxRow < TrackpadModel.trackpadModel.AmountOfRows; TxRow++)
                        {
                            for (int RxCol = 0; RxCol < TrackpadModel.trackpadModel.AmountOfColumns; RxCol++)
                            {
                                CheckBox SingleRefCheckBox = new CheckBox { Content = "CH" + i.ToString() };
                                LoggingModel.logModel.TPLogGroups.Add(true);

                                BindData(LoggingModel.logModel, SingleRefCheckBox, "TPLogGroups[" + tp_logcounter.ToString() + " ]", ToggleButton.IsCheckedProperty);

                                LoggingStackPanel.Children.Add(SingleRefCheckBox);
                                i++;
                                tp_logcounter++;
                            }
                        }

                        CheckBox selectAllCountsCheck = new CheckBox
                        {
                            Margin = new Thickness(5, 1, 5, 1)
                        };
                        selectAllCountsCheck.Content = "Select All";
                        selectAllCountsCheck.IsChecked = true;
                        loggingGroupingGrid.Children.Add(selectAllCountsCheck);

                        selectAllCountsCheck.SetValue(Grid.RowProperty, 1);
                        selectAllCountsCheck.Click += Selectallcountscheck_Click;
                    }
                }


                // Deltas appear only with StreamDeltasEnabled and one of the two delta attributes.
                // Their indices continue after any earlier sections.
                if (LoggingModel.logModel.TPNode.Attributes["TrackpadDeltaValues"] != null || LoggingModel.logModel.TPNode.Attributes["DeltaValuesStartAddress"] != null)
                {
                    if (TrackpadModel.trackpadModel.StreamDeltasEnabled)
                    {
                        Grid loggingGroupingGrid = new Grid();
                        loggingGroupingGrid.RowDefinitions.Add(new RowDefinition());
                        loggingGroupingGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20, GridUnitType.Pixel) });
                        ScrollViewer LoggingScrollViewer = new ScrollViewer() { Margin = new Thickness(5) };
                        LoggingScrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Visible);
                        StackPanel LoggingStackPanel = new StackPanel() { Orientation = Orientation.Vertical, Margin = new Thickness(0, 0, 2, 0) };
                        LoggingScrollViewer.Content = LoggingStackPanel;
                        loggingGroupingGrid.Children.Add(LoggingScrollViewer);
                        TPLoggingGroupsPanel.Children.Add(loggingGroupingGrid);
                        TextBlock LoggingText = new TextBlock()
                        {
                            Text = "Deltas",
                            FontWeight = FontWeights.Bold,
                            TextDecorations = TextDecorations.Underline
                        };
                        LoggingStackPanel.Children.Add(LoggingText);

                        int i = 0;
                        for (int TxRow = 0; TxRow < TrackpadModel.trackpadModel.AmountOfRows; TxRow++)
                        {
                            for (int RxCol = 0; RxCol < TrackpadModel.trackpadModel.AmountOfColumns; RxCol++)
                            {
                                CheckBox SingleDeltaCheckBox = new CheckBox { Content = "CH" + i.ToString() };

                                LoggingModel.logModel.TPLogGroups.Add(true);

                                BindData(LoggingModel.logModel, SingleDeltaCheckBox, "TPLogGroups[" + tp_logcounter.ToString() + " ]", ToggleButton.IsCheckedProperty);
                                LoggingStackPanel.Children.Add(SingleDeltaCheckBox);
                                i++;
                                tp_logcounter++;
                            }
                        }

                        CheckBox selectAllCountsCheck = new CheckBox
                        {
                            Margin = new Thickness(5, 1, 5, 1)
                        };
                        selectAllCountsCheck.Content = "Select All";
                        selectAllCountsCheck.IsChecked = true;
                        loggingGroupingGrid.Children.Add(selectAllCountsCheck);

                        selectAllCountsCheck.SetValue(Grid.RowProperty, 1);
                        selectAllCountsCheck.Click += Selectallcountscheck_Click;
                    }
                }


                // ATI compensation needs StreamATICompensationEnabled and one of its two
                // attributes. It adds one checkbox per channel, rows times columns.
                if (LoggingModel.logModel.TPNode.Attributes["TrackpadATICompensationValues"] != null || LoggingModel.logModel.TPNode.Attributes["ATICompensationValuesStartAddress"] != null)
                {
                    if (TrackpadModel.trackpadModel.StreamATICompensationEnabled)
                    {
                        Grid loggingGroupingGrid = new Grid();
                        loggingGroupingGrid.RowDefinitions.Add(new RowDefinition());
                        loggingGroupingGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20, GridUnitType.Pixel) });
                        ScrollViewer LoggingScrollViewer = new ScrollViewer() { Margin = new Thickness(5) };
                        LoggingScrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Visible);
                        StackPanel LoggingStackPanel = new StackPanel() { Orientation = Orientation.Vertical, Margin = new Thickness(0, 0, 2, 0) };
                        LoggingScrollViewer.Content = LoggingStackPanel;
                        loggingGroupingGrid.Children.Add(LoggingScrollViewer);
                        TPLoggingGroupsPanel.Children.Add(loggingGroupingGrid);
                        TextBlock LoggingText = new TextBlock()
                        {
                            Text = "ATI Compensation",
                            FontWeight = FontWeights.Bold,
                            TextDecorations = TextDecorations.Underline
                        };
                        LoggingStackPanel.Children.Add(LoggingText);

                        int i = 0;
                        for (int TxRow = 0; TxRow < TrackpadModel.trackpadModel.AmountOfRows; TxRow++)
                        {
                            for (int RxCol = 0; RxCol < TrackpadModel.trackpadModel.AmountOfColumns; RxCol++)
                            {
                                CheckBox SingleATICompensationCheckBox = new CheckBox { Content = "CH" + i.ToString() };

                                LoggingModel.logModel.TPLogGroups.Add(true);

                                BindData(LoggingModel.logModel, SingleATICompensationCheckBox, "TPLogGroups[" + tp_logcounter.ToString() + " ]", ToggleButton.IsCheckedProperty);
                                LoggingStackPanel.Children.Add(SingleATICompensationCheckBox);
                                i++;
                                tp_logcounter++;
                            }
                        }

                        CheckBox selectAllCountsCheck = new CheckBox
                        {
                            Margin = new Thickness(5, 1, 5, 1)
                        };
                        selectAllCountsCheck.Content = "Select All";
                        selectAllCountsCheck.IsChecked = true;
                        loggingGroupingGrid.Children.Add(selectAllCountsCheck);

                        selectAllCountsCheck.SetValue(Grid.RowProperty, 1);
                        selectAllCountsCheck.Click += Selectallcountscheck_Click;
                    }
                }


                // Touch status needs StreamTouchBitsEnabled and one of its two attributes. It uses
                // the same per-channel layout.
                if (LoggingModel.logModel.TPNode.Attributes["TouchStatusValues"] != null || LoggingModel.logModel.TPNode.Attributes["TouchStatusStartAddress"] != null)
                {
                    if (TrackpadModel.trackpadModel.StreamTouchBitsEnabled)
                    {
                        Grid loggingGroupingGrid = new Grid();
                        loggingGroupingGrid.RowDefinitions.Add(new RowDefinition());
                        loggingGroupingGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20, GridUnitType.Pixel) });
                        ScrollViewer LoggingScrollViewer = new ScrollViewer() { Margin = new Thickness(5) };
                        LoggingScrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Visible);
                        StackPanel LoggingStackPanel = new StackPanel() { Orientation = Orientation.Vertical, Margin = new Thickness(0, 0, 2, 0) };
                        LoggingScrollViewer.Content = LoggingStackPanel;
                        loggingGroupingGrid.Children.Add(LoggingScrollViewer);
                        TPLoggingGroupsPanel.Children.Add(loggingGroupingGrid);
                        TextBlock LoggingText = new TextBlock()
                        {
                            Text = "Touch",
                            FontWeight = FontWeights.Bold,
                            TextDecorations = TextDecorations.Underline
                        };
                        LoggingStackPanel.Children.Add(LoggingText);

                        int i = 0;
                        for (int TxRow = 0; TxRow < TrackpadModel.trackpadModel.AmountOfRows; TxRow++)
                        {
                            for (int RxCol = 0; RxCol < TrackpadModel.trackpadModel.AmountOfColumns; RxCol++)
                            {
                                CheckBox SingleTouchCheckBox = new CheckBox { Content = "CH" + i.ToString() };

                                LoggingModel.logModel.TPLogGroups.Add(true);

                                BindData(LoggingModel.logModel, SingleTouchCheckBox, "TPLogGroups[" + tp_logcounter.ToString() + " ]", ToggleButton.IsCheckedProperty);
                                LoggingStackPanel.Children.Add(SingleTouchCheckBox);
                                i++;
                                tp_logcounter++;
                            }
                        }

                        CheckBox selectAllCountsCheck = new CheckBox
                        {
                            Margin = new Thickness(5, 1, 5, 1)
                        };
                        selectAllCountsCheck.Content = "Select All";
                        selectAllCountsCheck.IsChecked = true;
                        loggingGroupingGrid.Children.Add(selectAllCountsCheck);

                        selectAllCountsCheck.SetValue(Grid.RowProperty, 1);
                        selectAllCountsCheck.Click += Selectallcountscheck_Click;
                    }
                }


                // Snap status needs StreamSnapBitsEnabled and one of its two attributes. It is the
                // last fixed section before the custom options.
                if (LoggingModel.logModel.TPNode.Attributes["SnapStatusValues"] != null || LoggingModel.logModel.TPNode.Attributes["SnapStatusStartAddress"] != null)
                {
                    if (TrackpadModel.trackpadModel.StreamSnapBitsEnabled)
                    {
                        Grid loggingGroupingGrid = new Grid();
                        loggingGroupingGrid.RowDefinitions.Add(new RowDefinition());
                        loggingGroupingGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20, GridUnitType.Pixel) });
                        ScrollViewer LoggingScrollViewer = new ScrollViewer() { Margin = new Thickness(5) };
                        LoggingScrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Visible);
                        StackPanel LoggingStackPanel = new StackPanel() { Orientation = Orientation.Vertical, Margin = new Thickness(0, 0, 2, 0) };
                        LoggingScrollViewer.Content = LoggingStackPanel;
                        loggingGroupingGrid.Children.Add(LoggingScrollViewer);
                        TPLoggingGroupsPanel.Children.Add(loggingGroupingGrid);
                        TextBlock LoggingText = new TextBlock()
                        {
                            Text = "Snap",
                            FontWeight = FontWeights.Bold,
                            TextDecorations = TextDecorations.Underline
                        };
                        LoggingStackPanel.Children.Add(LoggingText);

                        int i = 0;
                        for (int TxRow = 0; TxRow < TrackpadModel.trackpadModel.AmountOfRows; TxRow++)
                        {
                            for (int RxCol = 0; RxCol < TrackpadModel.trackpadModel.AmountOfColumns; RxCol++)
                            {
                                CheckBox SingleSnapCheckBox = new CheckBox { Content = "CH" + i.ToString() };

                                LoggingModel.logModel.TPLogGroups.Add(true);

                                BindData(LoggingModel.logModel, SingleSnapCheckBox, "TPLogGroups[" + tp_logcounter.ToString() + " ]", ToggleButton.IsCheckedProperty);
                                LoggingStackPanel.Children.Add(SingleSnapCheckBox);
                                i++;
                                tp_logcounter++;
                            }
                        }

                        CheckBox selectAllCountsCheck = new CheckBox
                        {
                            Margin = new Thickness(5, 1, 5, 1)
                        };
                        selectAllCountsCheck.Content = "Select All";
                        selectAllCountsCheck.IsChecked = true;
                        loggingGroupingGrid.Children.Add(selectAllCountsCheck);

                        selectAllCountsCheck.SetValue(Grid.RowProperty, 1);
                        selectAllCountsCheck.Click += Selectallcountscheck_Click;
                    }
                }


                // Custom options are considered when the node has a CustomStreamingOptions child
                // and at least one entry in CustomStreamingOptionsEnabled is true.
                if (LoggingModel.logModel.TPNode.SelectSingleNode("CustomStreamingOptions") != null && TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled.Contains((true)))
                {
                    int i = 0;
                    // Child nodes and CustomStreamingOptionsEnabled are read side by side by
                    // position i. i advances for every child, enabled or not, which keeps the
                    // positions aligned.
                    foreach (XmlNode customStreamingType in LoggingModel.logModel.TPNode.SelectSingleNode("CustomStreamingOptions").ChildNodes)
                    {
                        if (TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled[i])
                        {
                            Grid loggingGroupingGrid = new Grid();
                            loggingGroupingGrid.RowDefinitions.Add(new RowDefinition());
                            loggingGroupingGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20, GridUnitType.Pixel) });

                            ScrollViewer LoggingScrollViewer = new ScrollViewer() { Margin = new Thickness(5) };
                            LoggingScrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Visible);
                            StackPanel LoggingStackPanel = new StackPanel() { Orientation = Orientation.Vertical, Margin = new Thickness(0, 0, 2, 0) };
                            LoggingScrollViewer.Content = LoggingStackPanel;
                            loggingGroupingGrid.Children.Add(LoggingScrollViewer);
                            TPLoggingGroupsPanel.Children.Add(loggingGroupingGrid);
                            // The heading comes from the child's Name attribute, read without a
                            // null check, so each enabled child needs one.
                            TextBlock LoggingText = new TextBlock()
                            {
                                Text = customStreamingType.Attributes["Name"].Value,
                                FontWeight = FontWeights.Bold,
                                TextDecorations = TextDecorations.Underline
                            };
                            LoggingStackPanel.Children.Add(LoggingText);

                            // j restarts for each custom option, so every enabled custom section
                            // lists channels from CH0.
                            int j = 0;
                            for (int TxRow = 0; TxRow < TrackpadModel.trackpadModel.AmountOfRows; TxRow++)
                            {
                                for (int RxCol = 0; RxCol < TrackpadModel.trackpadModel.AmountOfColumns; RxCol++)
                                {
                                    CheckBox SingleCustomCheckBox = new CheckBox { Content = "CH" + j.ToString() };

                                    LoggingModel.logModel.TPLogGroups.Add(true);

                                    BindData(LoggingModel.logModel, SingleCustomCheckBox, "TPLogGroups[" + tp_logcounter.ToString() + " ]", ToggleButton.IsCheckedProperty);
                                    LoggingStackPanel.Children.Add(SingleCustomCheckBox);
                                    j++;
                                    tp_logcounter++;
                                }
                            }

                            CheckBox selectAllCountsCheck = new CheckBox
                            {
                                Margin = new Thickness(5, 1, 5, 1)
                            };
                            selectAllCountsCheck.Content = "Select All";
                            selectAllCountsCheck.IsChecked = true;
                            loggingGroupingGrid.Children.Add(selectAllCountsCheck);

                            selectAllCountsCheck.SetValue(Grid.RowProperty, 1);
                            selectAllCountsCheck.Click += Selectallcountscheck_Click;
                        }

                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Shared Click handler for every per-group Select All box in both panels. It relies on the
        /// layout built above: the sender's Parent is the group Grid, its Children[0] is the
        /// ScrollViewer, and that viewer's Content is the StackPanel of options. Each CheckBox
        /// found under that StackPanel takes the sender's state. The Select All box sits in row 1,
        /// outside the StackPanel, so it is not changed. IsChecked binds two-way by default, so
        /// each change reaches the bound LoggingOptions or TPLogGroups entry.
        /// </summary>
        private void Selectallcountscheck_Click(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox checkbox in CommonFunctions.FindVisualChildren<CheckBox>(((((sender as CheckBox).Parent) as Grid).Children[0] as ScrollViewer).Content as StackPanel))
            {
                // These Select All boxes are not three-state, so IsChecked holds true or false
                // after a click.
                if ((sender as CheckBox).IsChecked.Value)
                    checkbox.IsChecked = true;
                else
                    checkbox.IsChecked = false;
            }
        }

        /// <summary>
        /// Binds propToBindTo on control to propToBind on Source, using the property's default
        /// binding mode. For ToggleButton.IsChecked that mode is two-way, so ticking a box writes
        /// back to the model. The path may contain an indexer, as in "LoggingOptions[3].IsEnabled".
        /// </summary>
        public void BindData(object Source, Control control, string propToBind, DependencyProperty propToBindTo)
        {
            var b = new System.Windows.Data.Binding(propToBind);
            b.Source = Source;
            b.Path = new PropertyPath(propToBind);
            control.SetBinding(propToBindTo, b);
        }

        /// <summary>
        /// Asks for a log file, makes sure it can be written, then locks the option panels and
        /// starts logging on the shared model.
        /// </summary>
        private void StartLoggingButton_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog file_dialog = new SaveFileDialog();
            DateTime dt = System.DateTime.Now;
            // The default name is the device name, a timestamp in yyyyMMdd_HHmmss format, and
            // "_log". The extension is .csv unless the TXT filter is chosen.
            string datetime = dt.ToString("yyyyMMdd_HHmmss");
            string PreviousFileName = ICModel.CurrentIC.DeviceName + "_" + datetime + "_log";
            file_dialog.FileName = PreviousFileName;
            file_dialog.DefaultExt = ".csv";
            file_dialog.Filter = "CSV File (.csv)|*.csv|TXT File (.txt)|*.txt";
            string documentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The dialog opens in a subfolder of the user's Documents folder.
            file_dialog.InitialDirectory = documentsFolder + "\\Obvevo\\Resources";

            bool? dialog_result = file_dialog.ShowDialog();
            string FileName = null;


            if (dialog_result == true)
            {
                FileName = file_dialog.FileName;
                try
                {
                    // Writing empty text creates the file or empties an existing one before
                    // logging starts. An IOException is shown in a message box and the method
                    // returns with the model unchanged.
                    File.WriteAllText(FileName, string.Empty);
                }
                catch (IOException IoException)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(IoException.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            else
            {
                // A cancelled dialog returns without changing the model.
                return;
            }

            // The option panels and global select-all are disabled while logging runs, so the
            // selection cannot be changed from the view.
            LoggingModel.logModel.StartLoggingButtonContent = "Logging...";
            LoggingModel.logModel.LoggingGroupsPanelEnabled = false;
            LoggingModel.logModel.TPLoggingGroupsPanelEnabled = false;
            LoggingModel.logModel.SelectAllCheckEnabled = false;

            // The file name and DoLogging are stored on the model before StartLogging is called.
            // The start and stop button states switch only after that call returns.
            LoggingModel.logModel.FileName = FileName;
            LoggingModel.logModel.DoLogging = true;
            LoggingModel.logModel.StartLogging();

            LoggingModel.logModel.StartLoggingButtonEnabled = false;
            LoggingModel.logModel.StopLoggingButtonEnabled = true;
        }

        /// <summary>
        /// async void because it is an event handler. It awaits the model's StopLogging and changes
        /// nothing on this control itself.
        /// </summary>
        private async void StopLoggingButton_Click(object sender, RoutedEventArgs e)
        {
            await LoggingModel.logModel.StopLogging();
        }

        private void StartLoggingWithStreamingCheck_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Sets IsEnabled on every option in all groups. The bindings update the option checkboxes,
        /// but the per-group Select All boxes keep their own state.
        /// </summary>
        private void SelectAllCheck_Click(object sender, RoutedEventArgs e)
        {
            if (SelectAllCheck.IsChecked.Value)
            {
                for (int i = 0; i < LoggingModel.logModel.LoggingOptions.Count; i++)
                {
                    LoggingModel.logModel.LoggingOptions[i].IsEnabled = true;
                }
            }
            else
            {
                for (int i = 0; i < LoggingModel.logModel.LoggingOptions.Count; i++)
                {
                    LoggingModel.logModel.LoggingOptions[i].IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Passes the request to the settings tree model, which writes the setting parameter values
        /// to a file.
        /// </summary>
        private void SettingParameterButton_Click(object sender, RoutedEventArgs e)
        {
            TreeSettingsModel.treeModel.WriteSettingParameterValuesToFile();
        }

        /// <summary>
        /// Writes each TPLogGroups entry through the indexer. ObservableCollection then raises a
        /// replace notification and an Item[] property change, which updates the indexer-bound
        /// checkboxes. The per-section Select All boxes are not changed.
        /// </summary>
        private void SelectAllTPCheck_Click(object sender, RoutedEventArgs e)
        {
            if (SelectAllTPCheck.IsChecked.Value)
            {
                for (int i = 0; i < LoggingModel.logModel.TPLogGroups.Count; i++)
                {
                    LoggingModel.logModel.TPLogGroups[i] = true;
                }
            }
            else
            {
                for (int i = 0; i < LoggingModel.logModel.TPLogGroups.Count; i++)
                {
                    LoggingModel.logModel.TPLogGroups[i] = false;
                }
            }
        }

    }
}
