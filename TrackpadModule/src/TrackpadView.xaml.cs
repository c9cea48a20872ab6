/*
 * Reads the Trackpad node of the current IC description, plus any saved session values, into the
 * shared TrackpadModel.trackpadModel singleton, then builds the visual trackpad from that state.
 * The constructor binds the view to the model and subscribes DrawGrid to the DrawTP event, and the
 * first Loaded event runs SetupTrackpadModel once. DrawGrid marshals onto the UI thread and
 * rebuilds several things in turn: the per-finger panels, the channel grid of cells, the
 * trackpadDict map of "row-col" keys to cell models, and the 3D bar view. StreamingOptionsChange
 * pauses device streaming, drains queued frames, re-registers streaming and logging, and restarts.
 * It then updates each cell's visible fields and the session settings. Most state lives on the
 * model singleton and on the static RxTx mapping window, so every instance of this view shares it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;
using Prism.Events;
using CommonModule;
using BackEnd;
using System.Windows.Threading;
using HelixToolkit.Wpf;
using System.Windows.Media.Media3D;
using Xceed.Wpf.Toolkit;

namespace TrackpadModule
{
    public partial class TrackpadView : UserControl
    {
        /// <summary>
        /// Built in the constructor with inactive brushes as defaults and a DataTrigger that
        /// switches to the active brushes when FinalDisplayedValue equals "true". Its binding has
        /// no Source, so it resolves against the DataContext of whatever Border carries it. The
        /// per-flag badges in DrawGrid use CloneBadgeStyleWithSource instead, which pins the source
        /// explicitly.
        /// </summary>
        private readonly System.Windows.Style BadgeStyle;

        // Badge ON/OFF color constants (kept neutral; child borders override with explicit source-constaining bindings)
        private static readonly SolidColorBrush BadgeInactiveBackground = (SolidColorBrush)new BrushConverter().ConvertFrom("#E5E7EB"); // Light gray
        /// <summary>
        /// The foreground setters target TextElement.ForegroundProperty, an inherited property, so
        /// the TextBlock inside a badge Border takes its text colour from the Border without a
        /// setter of its own.
        /// </summary>
        private static readonly SolidColorBrush BadgeInactiveForeground = (SolidColorBrush)new BrushConverter().ConvertFrom("#9CA3AF"); // Medium gray
        /// <summary>
        /// Paired in every trigger with Brushes.White as the foreground. The three brushes are
        /// static, so BadgeStyle and each cloned badge style share the same instances.
        /// </summary>
        private static readonly SolidColorBrush BadgeActiveBackground = (SolidColorBrush)new BrushConverter().ConvertFrom("#3B82F6"); // Blue

        /// <summary>
        /// Guard for UserControl_Loaded. WPF raises Loaded each time the control is attached to a
        /// visual tree. Without this flag, SetupTrackpadModel would run again and append another
        /// copy of the custom finger properties, the custom streaming option lists and their radio
        /// buttons.
        /// </summary>
        bool IsUserControlLoaded;
        /// <summary>
        /// One tooltip instance is reused for the whole 3D view. Initialize3DHistogram sets its
        /// placement, and Trackpad3DView_MouseMove swaps its content and opens it, closing it
        /// first.
        /// </summary>
        private readonly ToolTip _histogramToolTip = new ToolTip();

        /// <summary>
        /// Static, so every TrackpadView and the static window below share one RxTxMapping control.
        /// A UIElement can have only one parent, so this control can live only inside
        /// RxTxMappingWindow.
        /// </summary>
        public static RxTxMapping RxTxUC = new RxTxMapping();

        /// <summary>
        /// Created once with the type and never disposed. RxTxMappingWindow_Closing cancels the
        /// close and hides the window, so RxTxMappingButton_Click can call Show on this same
        /// instance again.
        /// </summary>
        public static Window RxTxMappingWindow = new Window()
        {
            Title = "RxTx Mapping",
            Content = RxTxUC,
            Width = 700,
            Height = 200,
            WindowStartupLocation = WindowStartupLocation.CenterScreen
        };
        /// <summary>
        /// True only until the first DrawGrid run. On later runs TPCanvas has just been cleared, so
        /// TrackpadCanvasGrid must be added back as a child before cells are placed in it.
        /// </summary>
        bool firstdraw = true;
        /// <summary>
        /// Cycles 0, 1, 2, 3 and back to 0, selecting the absolute angle RotateButton_Click
        /// applies: 90, 180, 270, then 360.
        /// </summary>
        int rotate_click_counter = 0;
        /// <summary>
        /// Receives the items StreamingOptionsChange dequeues while draining TPCollection. The
        /// contents are discarded.
        /// </summary>
        List<Byte> values;
        /// <summary>
        /// The bar whose tooltip is currently open, or null after CloseHistogramToolTip.
        /// Trackpad3DView_MouseMove compares against it so moving within the same bar does not
        /// reopen the tooltip.
        /// </summary>
        BoxVisual3D _currentTooltipBar = null;
        /// <summary>
        /// Lets HeatMap3DCheck_Click show the calibration notification at most once per view
        /// instance. It becomes false only when the notification is actually shown.
        /// </summary>
        bool firstheatmapactivate = true;
        /// <summary>
        /// Only sets up the binding context, the event subscription and the badge style. Reading
        /// the IC description waits for Loaded, because SetupTrackpadModel needs laid-out sizes.
        /// </summary>
        public TrackpadView()
        {
            // Must run first, because the named elements from XAML are null until
            // InitializeComponent creates them.
            InitializeComponent();
            // All XAML bindings in this view resolve against the shared model singleton rather
            // than a per-view model.
            DataContext = TrackpadModel.trackpadModel;
            // Prism calls DrawGrid on the publisher's thread by default. DrawGrid wraps its body
            // in Dispatcher.Invoke, so the publisher can be any thread.
            EventAg.DrawTPEventAggregator.GetEvent<PubSubEvent>().Subscribe(DrawGrid);

            // The inactive brushes go in as plain setters and the active ones only through the
            // trigger. A badge therefore stays grey until the bound value becomes "true".
            BadgeStyle = new Style(typeof(Border));
            BadgeStyle.Setters.Add(new Setter(Border.BackgroundProperty, BadgeInactiveBackground));
            BadgeStyle.Setters.Add(new Setter(TextElement.ForegroundProperty, BadgeInactiveForeground));

            // The trigger fires only when the bound FinalDisplayedValue matches "true". Any other
            // value, including a missing property, leaves the inactive setters in effect.
            DataTrigger badgeTrigger = new DataTrigger
            {
                Binding = new System.Windows.Data.Binding("FinalDisplayedValue")
                {
                    Mode = System.Windows.Data.BindingMode.OneWay,
                    UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
                },
                Value = "true"
            };
            badgeTrigger.Setters.Add(new Setter(Border.BackgroundProperty, BadgeActiveBackground));
            badgeTrigger.Setters.Add(new Setter(TextElement.ForegroundProperty, Brushes.White));
            // The trigger is added after its setters. A Style seals when first applied, and after
            // that its setters and triggers can no longer be changed.
            BadgeStyle.Triggers.Add(badgeTrigger);
        }

        /// <summary>
        /// Runs SetupTrackpadModel at most once for the lifetime of this view, however often Loaded
        /// is raised.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsUserControlLoaded) { return; }

            // Called here and not in the constructor because it reads ActualWidth and
            // ActualHeight, which stay zero until layout has run.
            SetupTrackpadModel();

            // Set only after setup returns. If SetupTrackpadModel throws, for example on an
            // unparsable number, the next Loaded event tries again.
            IsUserControlLoaded = true;
        }

        /// <summary>
        /// Fills the model from the description in a fixed order. First come XML attribute
        /// defaults, then session overrides, then the streaming-option choice. Next comes either
        /// the index-based or the address-based branch, then RxTx availability, custom or standard
        /// finger data, 2D settings, the settings panel and the custom streaming buttons. Missing
        /// attributes are reported to XMLErrorMessages.XMLValidator as WARNING, INFO or ERROR, and
        /// setup carries on. The log window is shown at the end when any ERROR or ACTION entry
        /// exists.
        /// </summary>
        public void SetupTrackpadModel()
        {
            // The model owns the finger panel and DrawGrid fills it. Here it is hosted inside this
            // view's border, which requires that the panel has no other parent at this point.
            FingerDataBorder.Child = TrackpadModel.trackpadModel.FingerDataStackPanel;
            // Width comes from the trackpad column and height from the whole main grid. Both come
            // from the first completed layout pass.
            TrackpadModel.trackpadModel.TrackpadWidth = TrackpadColumn.ActualWidth;
            TrackpadModel.trackpadModel.TrackpadHeight = MainGrid.ActualHeight;

            // An absolute XPath into the current IC document. If the description has no
            // /IC/Modules/Trackpad element, Node is null and the first attribute read below throws
            // NullReferenceException.
            TrackpadModel.trackpadModel.TrackpadNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");
            XmlNode Node = TrackpadModel.trackpadModel.TrackpadNode;

            // Lower-cased so the switch further down can match "counts", "deltas" and the rest
            // regardless of how the XML spells them. A missing attribute yields "counts".
            String StreamingOption = Node.Attributes["StreamingOption"]?.Value.ToLower() ?? "counts";

            // XML Validation
            if (Node.Attributes["StreamingOption"] == null)
            {
                // Only a warning. The "counts" default from the line above still applies.
                XMLErrorMessages.XMLValidator.AddMessage("WARNING", "Trackpad", "'StreamingOption' attribute undefined. 'Counts' will streamed at startup for new installs.");
            }


            // Determine Touch Status start address from either new or legacy attribute
            String TouchStatusValOrStartAdd = Node.Attributes["TouchStatusStartAddress"]?.Value;
            // The newer TouchStatusStartAddress takes precedence and the legacy TouchStatusValues
            // is the fallback. Only presence matters here; the text itself is not parsed.
            if (TouchStatusValOrStartAdd == null)
            {
                TouchStatusValOrStartAdd = Node.Attributes["TouchStatusValues"]?.Value;
            }
            if (TouchStatusValOrStartAdd != null)
            {
                // Missing StreamTouch counts as "true". Any other text, compared
                // case-insensitively, turns touch streaming off. If neither touch attribute
                // exists, StreamTouchBitsEnabled is left as the model already had it.
                if ((Node.Attributes["StreamTouch"]?.Value.ToLower() ?? "true") == "true")
                {
                    TrackpadModel.trackpadModel.StreamTouchBitsEnabled = true;
                }
                else
                {
                    TrackpadModel.trackpadModel.StreamTouchBitsEnabled = false;
                }
                // XML Validation
                if (Node.Attributes["StreamTouch"] == null)
                {
                    XMLErrorMessages.XMLValidator.AddMessage("WARNING", "Trackpad", "'StreamTouch' attribute undefined. 'StreamTouch' will be 'true' at startup for new installs.");
                }

            }



            // Same precedence as touch status: SnapStatusStartAddress first, legacy
            // SnapStatusValues second.
            String SnapStatusValOrStartAdd = Node.Attributes["SnapStatusStartAddress"]?.Value;
            if (SnapStatusValOrStartAdd == null)
            {
                SnapStatusValOrStartAdd = Node.Attributes["SnapStatusValues"]?.Value;
            }
            if (SnapStatusValOrStartAdd != null)
            {
                // Unlike touch, missing StreamSnap defaults to "false", so snap bits are streamed
                // only when the XML asks for them.
                if ((Node.Attributes["StreamSnap"]?.Value.ToLower() ?? "false") == "true")
                {
                    TrackpadModel.trackpadModel.StreamSnapBitsEnabled = true;
                }
                else
                {
                    TrackpadModel.trackpadModel.StreamSnapBitsEnabled = false;
                }
                // XML Validation
                if (Node.Attributes["StreamSnap"] == null)
                {
                    XMLErrorMessages.XMLValidator.AddMessage("WARNING", "Trackpad", "'StreamSnap' attribute undefined. 'StreamSnap' will be 'false' at startup for new installs.");
                }
            }


            // Cleared first so the colours below replace the list rather than append to it.
            TrackpadModel.trackpadModel.XYLineColor.Clear();
            XmlAttribute LineColorAttribute = Node.Attributes["LineColors"];
            if (LineColorAttribute != null && !string.IsNullOrEmpty(LineColorAttribute.Value))
            {
                // A comma-separated list of hex colours, trimmed and converted in order. A value
                // with three entries gives fingers 0, 1 and 2 their line colours through the
                // XYLineColor[i] bindings built in DrawGrid.
                string[] Colors = LineColorAttribute.Value.Split(',');
                foreach (string color in Colors)
                {
                    TrackpadModel.trackpadModel.XYLineColor.Add(TrackpadModel.trackpadModel.ConvertHexToColor(color.Trim()));
                }
            }
            else
            {
                // XML Validation
                XMLErrorMessages.XMLValidator.AddMessage("WARNING", "Trackpad", "'LineColors' attribute undefined. Defaulting to standard color palette for new installs.");

                // Ten fallback colours, so the XYLineColor[i] bindings in DrawGrid resolve for
                // finger indexes 0 through 9.
                TrackpadModel.trackpadModel.XYLineColor.Add((Color)Colors.Red);
                TrackpadModel.trackpadModel.XYLineColor.Add((Color)Colors.Blue);
                TrackpadModel.trackpadModel.XYLineColor.Add((Color)Colors.Green);
                TrackpadModel.trackpadModel.XYLineColor.Add((Color)Colors.Orange);
                TrackpadModel.trackpadModel.XYLineColor.Add((Color)Colors.Purple);
                TrackpadModel.trackpadModel.XYLineColor.Add((Color)Colors.Cyan);
                TrackpadModel.trackpadModel.XYLineColor.Add((Color)Colors.Magenta);
                TrackpadModel.trackpadModel.XYLineColor.Add((Color)Colors.Brown);
                TrackpadModel.trackpadModel.XYLineColor.Add((Color)Colors.Gray);
                TrackpadModel.trackpadModel.XYLineColor.Add((Color)Colors.Black);
            }


            // Int32.Parse throws FormatException on text that is not an integer. Only a missing
            // attribute falls back to 3.
            TrackpadModel.trackpadModel.XYLineThickness = Int32.Parse(Node.Attributes["LineThickness"]?.Value ?? "3");

            // XML Validation
            if (Node.Attributes["LineThickness"] == null)
            {
                XMLErrorMessages.XMLValidator.AddMessage("WARNING", "Trackpad", "'LineThickness' attribute undefined. 'LineThickness' will be '3' at startup for new installs.");
            }

            // Marker size follows the same pattern: parse the attribute or fall back to 5.
            TrackpadModel.trackpadModel.XYMarkerSize = Int32.Parse(Node.Attributes["MarkerSize"]?.Value ?? "5");

            // XML Validation
            if (Node.Attributes["MarkerSize"] == null)
            {
                XMLErrorMessages.XMLValidator.AddMessage("WARNING", "Trackpad", "'MarkerSize' attribute undefined. 'MarkerSize' will be '5' at startup for new installs.");
            }



            // This only ever sets the flag to true. When the attribute is "false",
            // MarkerCheckEnabled keeps whatever value the model already holds.
            if ((Node.Attributes["MarkerChecked"]?.Value.ToLower() ?? "true") == "true")
            {
                TrackpadModel.trackpadModel.MarkerCheckEnabled = true;
            }

            // XML Validation
            if (Node.Attributes["MarkerChecked"] == null)
            {
                XMLErrorMessages.XMLValidator.AddMessage("WARNING", "Trackpad", "'MarkerChecked' attribute undefined. 'MarkerChecked' will be 'true' at startup' for new installs.");
            }


            // Same one-way pattern as MarkerChecked. A "false" value leaves LineCheckEnabled
            // untouched.
            if ((Node.Attributes["LineChecked"]?.Value.ToLower() ?? "true") == "true")
            {
                TrackpadModel.trackpadModel.LineCheckEnabled = true;
            }

            // XML Validation
            if (Node.Attributes["LineChecked"] == null)
            {
                XMLErrorMessages.XMLValidator.AddMessage("WARNING", "Trackpad", "'LineChecked' attribute undefined. 'LineChecked' will be 'true' at startup for new installs.");
            }



            // Both wheel values are optional, and no default is written when they are missing.
            // WheelResolution becomes mandatory, as an ERROR, only later in the address branch
            // when WheelOutputStartAddress exists.
            if (Node.Attributes["WheelAngleOffset"]?.Value != null)
            {
                TrackpadModel.trackpadModel.WheelAngleOffset = Int32.Parse(Node.Attributes["WheelAngleOffset"]?.Value);
            }

            if (Node.Attributes["WheelResolution"]?.Value != null)
            {
                TrackpadModel.trackpadModel.WheelResolution = Int32.Parse(Node.Attributes["WheelResolution"]?.Value);
            }


            // Only "big", in any case, sets big-endian. Any other text, or no attribute, leaves
            // IsBigEndian as the model has it.
            if (Node.Attributes["Endian"]?.Value.ToLower() == "big")
            {
                TrackpadModel.trackpadModel.IsBigEndian = true;
            }


            // XML Validation
            if (Node.Attributes["Endian"] == null)
            {
                XMLErrorMessages.XMLValidator.AddMessage("WARNING", "Trackpad", "'Endian' attribute undefined. 'Endian' will be treated as 'little'.");
            }




            // load the users settings after default (above) have already been set....
            if (Session.thisSession.Trackpad != null)
            {
                // A session value overrides the XML default set above, and applies even when no
                // snap status attribute is defined. A session section without StreamSnap turns
                // snap streaming off.
                if ((Session.thisSession.Trackpad.StreamSnap ?? "false") == "true")
                {
                    TrackpadModel.trackpadModel.StreamSnapBitsEnabled = true;
                }
                else
                {
                    TrackpadModel.trackpadModel.StreamSnapBitsEnabled = false;
                }

                // The touch attribute check is repeated so the session StreamTouch value only
                // applies when the description defines touch status at all, matching the XML path
                // above.
                String TouchStatusStartAddOrValue = Node.Attributes["TouchStatusStartAddress"]?.Value;
                if (TouchStatusStartAddOrValue == null)
                {
                    TouchStatusStartAddOrValue = Node.Attributes["TouchStatusValues"]?.Value;
                }
                if (TouchStatusStartAddOrValue != null)
                {
                    if ((Session.thisSession.Trackpad.StreamTouch ?? "true") == "true")
                    {
                        TrackpadModel.trackpadModel.StreamTouchBitsEnabled = true;
                    }
                    else
                    {
                        TrackpadModel.trackpadModel.StreamTouchBitsEnabled = false;
                    }
                }

                // When a session section exists, its LineThickness always wins. If that entry is
                // null, the result is 3 even when the XML gave another number. For example, XML
                // LineThickness="5" with no session value ends as 3.
                TrackpadModel.trackpadModel.XYLineThickness = Int32.Parse(Session.thisSession.Trackpad.LineThickness ?? "3");
                // Session colours replace the list only when present. Otherwise the XML or default
                // palette built above stays.
                if (Session.thisSession.Trackpad.LineColors != null)
                {
                    TrackpadModel.trackpadModel.XYLineColor.Clear();
                    String[] Colors = Session.thisSession.Trackpad.LineColors.Split(',');
                    foreach (String color in Colors)
                    {
                        TrackpadModel.trackpadModel.XYLineColor.Add(TrackpadModel.trackpadModel.ConvertHexToColor(color));
                    }
                }

                // The session text replaces the XML choice as-is. The switch below then decides
                // which stream flag it turns on.
                if(Session.thisSession?.Trackpad?.StreamingOption != null)
                {
                    StreamingOption = Session.thisSession.Trackpad.StreamingOption;
                }
                if (Session.thisSession?.Trackpad?.DoNotShowCalibNotifAgain != null)
                {
                    // Stored as text. Only the exact string "true" enables the flag, and anything
                    // else clears it.
                    if (Session.thisSession?.Trackpad?.DoNotShowCalibNotifAgain == "true")
                    {
                        TrackpadModel.trackpadModel.DoNotShowCalibNotifAgain = true;
                    }
                    else
                    {
                        TrackpadModel.trackpadModel.DoNotShowCalibNotifAgain = false;
                    }
                }
            }

            // Turns on exactly one stream flag and does not clear the others, so flags set earlier
            // on the model stay as they were. "aticompensation" and "asccompensation" both enable
            // the ATI compensation flag. Any unmatched text, such as a "custom_0" saved by
            // StreamingOptionsChange, falls to the default and enables counts.
            switch (StreamingOption)
            {
                case "counts":
                    TrackpadModel.trackpadModel.StreamCountsEnabled = true;
                    break;
                case "countsandreferences":
                    TrackpadModel.trackpadModel.StreamCountsAndRefEnabled = true;
                    break;
                case "none":
                    TrackpadModel.trackpadModel.StreamNoneEnabled = true;
                    break;
                case "deltas":
                    TrackpadModel.trackpadModel.StreamDeltasEnabled = true;
                    break;
                case "aticompensation":
                    TrackpadModel.trackpadModel.StreamATICompensationEnabled = true;
                    break;
                case "asccompensation":
                    TrackpadModel.trackpadModel.StreamATICompensationEnabled = true;
                    break;
                default:
                    TrackpadModel.trackpadModel.StreamCountsEnabled = true;
                    break;
            }

            // Index-based descriptions locate each data block by a start index instead of an
            // address. Each missing index collapses its display and clears the matching stream
            // flag, which can override the choice just made. For example, StreamingOption "deltas"
            // without DeltaValuesStartIndex ends with StreamDeltasEnabled false, and unless
            // another flag was already set, ComputeCellVisibility falls back to its final counts
            // layout.
            if (Node.Attributes["IsIndexUsed"]?.Value.ToLower() == "true")
            {
                TrackpadModel.trackpadModel.IsIndexUsed = true;

                // Is Index Used = TRUE

                if (Node.Attributes["IsIndexUsed"]?.Value.ToLower() == "true")
                {
                    // Index Values

                    if (Node.Attributes["CountValuesStartIndex"] != null)
                    {
                        // Parsed with Int32.Parse, so non-numeric text throws and aborts the rest
                        // of setup.
                        TrackpadModel.trackpadModel.CountValuesStartIndex = Int32.Parse(Node.Attributes["CountValuesStartIndex"]?.Value);
                        TrackpadModel.trackpadModel.CountsVisibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        TrackpadModel.trackpadModel.CountsVisibility = System.Windows.Visibility.Collapsed;
                        // Both count modes are switched off together, since counts-and-references
                        // needs the count block as well.
                        TrackpadModel.trackpadModel.StreamCountsEnabled = false;
                        TrackpadModel.trackpadModel.StreamCountsAndRefEnabled = false;
                        // XML Validation - Done below because no mixing of Index and Address allowed
                    }
                    if (Node.Attributes["ReferenceValuesStartIndex"] != null)
                    {
                        TrackpadModel.trackpadModel.ReferenceValuesStartIndex = Int32.Parse(Node.Attributes["ReferenceValuesStartIndex"]?.Value);
                        TrackpadModel.trackpadModel.CountsAndRefVisibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        TrackpadModel.trackpadModel.CountsAndRefVisibility = System.Windows.Visibility.Collapsed;
                        // A missing reference index disables only the counts-and-references mode.
                        // Plain counts stay available.
                        TrackpadModel.trackpadModel.StreamCountsAndRefEnabled = false;
                        // XML Validation - Done below because no mixing of Index and Address allowed
                    }
                    if (Node.Attributes["DeltaValuesStartIndex"] != null)
                    {
                        TrackpadModel.trackpadModel.DeltaValuesStartIndex = Int32.Parse(Node.Attributes["DeltaValuesStartIndex"]?.Value);
                        TrackpadModel.trackpadModel.DeltaVisibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        TrackpadModel.trackpadModel.DeltaVisibility = System.Windows.Visibility.Collapsed;
                        TrackpadModel.trackpadModel.StreamDeltasEnabled = false;
                        // XML Validation - Done below because no mixing of Index and Address allowed
                    }
                    if (Node.Attributes["ATICompensationValuesStartIndex"] != null)
                    {
                        TrackpadModel.trackpadModel.ATICompensationValuesStartIndex = Int32.Parse(Node.Attributes["ATICompensationValuesStartIndex"]?.Value);
                        TrackpadModel.trackpadModel.ATICompensationVisibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        TrackpadModel.trackpadModel.ATICompensationVisibility = System.Windows.Visibility.Collapsed;
                        TrackpadModel.trackpadModel.StreamATICompensationEnabled = false;
                        // XML Validation - Done below because no mixing of Index and Address allowed
                    }
                    if (Node.Attributes["TouchStatusStartIndex"] != null)
                    {
                        TrackpadModel.trackpadModel.TouchStatusStartIndex = Int32.Parse(Node.Attributes["TouchStatusStartIndex"]?.Value);
                        TrackpadModel.trackpadModel.TouchVisibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        TrackpadModel.trackpadModel.TouchVisibility = System.Windows.Visibility.Collapsed;
                        // Touch streaming is disabled when there is no touch index, overriding
                        // both the XML StreamTouch and the session value read above.
                        TrackpadModel.trackpadModel.StreamTouchBitsEnabled = false;
                        // XML Validation - Done below because no mixing of Index and Address allowed
                    }
                    if (Node.Attributes["SnapStatusStartIndex"] != null)
                    {
                        TrackpadModel.trackpadModel.SnapStatusStartIndex = Int32.Parse(Node.Attributes["SnapStatusStartIndex"]?.Value);
                        TrackpadModel.trackpadModel.SnapVisibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        TrackpadModel.trackpadModel.SnapVisibility = System.Windows.Visibility.Collapsed;
                        TrackpadModel.trackpadModel.StreamSnapBitsEnabled = false;
                        // XML Validation - Done below because no mixing of Index and Address allowed
                    }

                    if (Node.Attributes["RelativeXYStartIndex"] != null)
                    {
                        TrackpadModel.trackpadModel.RelativeXYStartIndex = Int32.Parse(Node.Attributes["RelativeXYStartIndex"]?.Value);
                        TrackpadModel.trackpadModel.RelativeXYVisibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        TrackpadModel.trackpadModel.RelativeXYVisibility = System.Windows.Visibility.Collapsed;
                        // Relative XY is disabled through the model here. The address branch below
                        // instead sets RelativeGrid.Visibility on the element directly.
                        TrackpadModel.trackpadModel.RelativeXYAvailable = false;
                    }


                    // Finger Data

                    if (Node.Attributes["FingerStartIndex"] != null)
                    {
                        TrackpadModel.trackpadModel.FingerStartIndex = Int32.Parse(Node.Attributes["FingerStartIndex"]?.Value);
                        TrackpadModel.trackpadModel.FingerDataVisibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        TrackpadModel.trackpadModel.FingerDataVisibility = System.Windows.Visibility.Collapsed;
                        // No FingerStartIndex hides the finger panel and marks finger data as
                        // unavailable.
                        TrackpadModel.trackpadModel.AnyFingerDataAvailable = false;
                    }
                }
            }
            // Runs once the index fields above are set and before the address branch sets its own
            // visibility flags.
            TrackpadModel.trackpadModel.ValidateXMLVariables();


            // RxTx Mapping
            if ((Node.Attributes["RxTxMapping"]?.Value != null))
            {
                // Only presence is recorded. The RxTxMapping values themselves are read elsewhere,
                // and DrawGrid and Trackpad3DView_MouseMove set this flag back to false when a
                // lookup into the mapping goes out of range.
                TrackpadModel.trackpadModel.RxTxMappingAvailable = true;
            }
            else
            {
                TrackpadModel.trackpadModel.RxTxMappingAvailable = false;
            }


            // XML Validation
            if ((Node.Attributes["RxTxMapping"] == null))
            {
                XMLErrorMessages.XMLValidator.AddMessage("INFO", "Trackpad", "'RxTxMapping' attribute undefined. Necessary to be defined if RxTxSettings custom dialog used.");
            }


            // Relative XY

            if (TrackpadModel.trackpadModel.IsIndexUsed == false)
            {
                // The address-based branch. Here every feature is switched on or off only by
                // whether its start address, or its legacy attribute name, is present. The values
                // are not parsed.
                if ((Node.Attributes["RelativeXYStartAddress"]?.Value != null))
                {
                    RelativeGrid.Visibility = System.Windows.Visibility.Visible;
                    TrackpadModel.trackpadModel.RelativeXYAvailable = true;
                }
                else
                {
                    RelativeGrid.Visibility = Visibility.Collapsed;
                    TrackpadModel.trackpadModel.RelativeXYAvailable = false;
                }

                // XML Validation
                if (Node.Attributes["RelativeXYStartAddress"] == null)
                {
                    XMLErrorMessages.XMLValidator.AddMessage("INFO", "Trackpad", "'RelativeXYStartAddress' attribute undefined. 'RelativeXY' won't be displayed.");
                }





                // Finger Data

                if ((Node.Attributes["FingerStartAddress"]?.Value != null))
                {
                    // FingersXYAvailable gates the whole finger-panel rebuild in DrawGrid. Without
                    // FingerStartAddress, no XYLineControl is ever created.
                    TrackpadModel.trackpadModel.FingersXYAvailable = true;
                }
                else
                {
                    TrackpadModel.trackpadModel.FingersXYAvailable = false;
                }

                //// XML Validation
                if (Node.Attributes["FingerStartAddress"] == null)
                {
                    XMLErrorMessages.XMLValidator.AddMessage("INFO", "Trackpad", "'FingerStartAddress' attribute undefined. 'FingersXY' won't be displayed.");
                }



                if ((Node.Attributes["FingerIDStartAddress"]?.Value != null))
                {
                    // Finger IDs are optional and produce no message. DrawGrid binds the FingerID
                    // row only when this is true.
                    TrackpadModel.trackpadModel.FingersIDAvailable = true;
                }
                else
                {
                    TrackpadModel.trackpadModel.FingersIDAvailable = false;
                }
                //// XML Validation - not done because no message needed


                // Count and Reference Values

                String CountValuesStartAddressOrValue = Node.Attributes["CountValuesStartAddress"]?.Value;
                if (CountValuesStartAddressOrValue == null)
                {
                    CountValuesStartAddressOrValue = Node.Attributes["TrackpadCountValues"]?.Value;
                }

                // Only visibility is set in this branch. Unlike the index branch, a missing count
                // block does not clear StreamCountsEnabled.
                if (CountValuesStartAddressOrValue != null)
                {
                    TrackpadModel.trackpadModel.CountsVisibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    TrackpadModel.trackpadModel.CountsVisibility = System.Windows.Visibility.Collapsed;
                }

                // XML Validation
                if (Node.Attributes["CountValuesStartAddress"] == null && Node.Attributes["TrackpadCountValues"] == null)
                {
                    XMLErrorMessages.XMLValidator.AddMessage("INFO", "Trackpad", "'CountValuesStartAddress' attribute undefined. 'Counts' won't be displayed, unless defined under custom streaming options..");
                }


                String ReferenceValuesStartAddressOrValue = Node.Attributes["ReferenceValuesStartAddress"]?.Value;
                if (ReferenceValuesStartAddressOrValue == null)
                {
                    ReferenceValuesStartAddressOrValue = Node.Attributes["TrackpadReferenceValues"]?.Value;
                }

                if (ReferenceValuesStartAddressOrValue != null)
                {
                    TrackpadModel.trackpadModel.CountsAndRefVisibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    TrackpadModel.trackpadModel.CountsAndRefVisibility = System.Windows.Visibility.Collapsed;
                }

                // XML Validation
                if (Node.Attributes["ReferenceValuesStartAddress"] == null && Node.Attributes["TrackpadReferenceValues"] == null)
                {
                    XMLErrorMessages.XMLValidator.AddMessage("INFO", "Trackpad", "'ReferenceValuesStartAddress' attribute undefined. 'References' won't be displayed, unless defined under custom streaming options..");
                }


                // Delta Values
                String DeltaValuesStartAddressOrValue = Node.Attributes["DeltaValuesStartAddress"]?.Value;
                if (DeltaValuesStartAddressOrValue == null)
                {
                    DeltaValuesStartAddressOrValue = Node.Attributes["TrackpadDeltaValues"]?.Value;
                }

                if (DeltaValuesStartAddressOrValue != null)
                {
                    TrackpadModel.trackpadModel.DeltaVisibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    TrackpadModel.trackpadModel.DeltaVisibility = System.Windows.Visibility.Collapsed;
                }

                // XML Validation
                if (Node.Attributes["DeltaValuesStartAddress"] == null && Node.Attributes["TrackpadDeltaValues"] == null)
                {
                    XMLErrorMessages.XMLValidator.AddMessage("INFO", "Trackpad", "'DeltaValuesStartAddress' attribute undefined. 'Deltas' won't be displayed, unless defined under custom streaming options.");
                }

                // ATI Compensation
                String ATICompensationValuesStartAddressOrValue = Node.Attributes["ATICompensationValuesStartAddress"]?.Value;
                if (ATICompensationValuesStartAddressOrValue == null)
                {
                    ATICompensationValuesStartAddressOrValue = Node.Attributes["TrackpadATICompensationValues"]?.Value;
                }

                if (ATICompensationValuesStartAddressOrValue != null)
                {
                    TrackpadModel.trackpadModel.ATICompensationVisibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    TrackpadModel.trackpadModel.ATICompensationVisibility = System.Windows.Visibility.Collapsed;
                }

                // XML Validation
                if (Node.Attributes["ATICompensationValuesStartAddress"] == null && Node.Attributes["TrackpadATICompensationValues"] == null)
                {
                    XMLErrorMessages.XMLValidator.AddMessage("INFO", "Trackpad", "'ATICompensationValuesStartAddress' attribute undefined. 'ATICompensationValues' won't be displayed, unless defined under custom streaming options.");
                }



                // Touch Data
                String TouchStatusStartAddOrValue = Node.Attributes["TouchStatusStartAddress"]?.Value;
                if (TouchStatusStartAddOrValue == null)
                {
                    TouchStatusStartAddOrValue = Node.Attributes["TouchStatusValues"]?.Value;
                }

                if (TouchStatusStartAddOrValue != null)
                {
                    TrackpadModel.trackpadModel.TouchVisibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    TrackpadModel.trackpadModel.TouchVisibility = System.Windows.Visibility.Collapsed;
                }

                // XML Validation
                if (Node.Attributes["TouchStatusStartAddress"] == null && Node.Attributes["TouchStatusValues"] == null)
                {
                    XMLErrorMessages.XMLValidator.AddMessage("INFO", "Trackpad", "'TouchStatusStartAddress' attribute undefined. 'Touch Status' won't be displayed.");
                }

                String SnapStatusStartAddOrValue = Node.Attributes["SnapStatusStartAddress"]?.Value;
                if (SnapStatusStartAddOrValue == null)
                {
                    SnapStatusStartAddOrValue = Node.Attributes["SnapStatusValues"]?.Value;
                }

                if (SnapStatusStartAddOrValue != null)
                {
                    TrackpadModel.trackpadModel.SnapVisibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    TrackpadModel.trackpadModel.SnapVisibility = System.Windows.Visibility.Collapsed;
                }

                // XML Validation
                if (Node.Attributes["SnapStatusStartAddress"] == null && Node.Attributes["SnapStatusValues"] == null)
                {
                    XMLErrorMessages.XMLValidator.AddMessage("INFO", "Trackpad", "'SnapStatusStartAddress' attribute undefined. 'Snap Status' won't be displayed.");
                }


                // Wheel Output
                if ((Node.Attributes["WheelOutputStartAddress"]?.Value != null))
                {
                    // A wheel output address switches DrawGrid to the circular display: it draws
                    // an ellipse and replaces the finger panels with CircularDisplayControls.
                    TrackpadModel.trackpadModel.CircularDisplayActive = true;

                    // XML Validation
                    if (Node.Attributes["WheelResolution"] == null)
                    {
                        // Logged as ERROR, so the log window opens at the end of setup, while the
                        // circular display stays active.
                        XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", "'WheelResolution' attribute undefined, has to be defined if 'WheelOutputStartAddress' is defined.");
                    }
                }
                else
                {
                    TrackpadModel.trackpadModel.CircularDisplayActive = false;

                    // XML Validation
                    XMLErrorMessages.XMLValidator.AddMessage("INFO", "Trackpad", "'WheelOutputStartAddress' attribute undefined. 'Wheel Output' won't be displayed.");
                }
            }  //End of if IsIndexUsed is false




            // Custom Finger Data
            String OverrideFingerData = Node.Attributes["OverrideFingerData"]?.Value;

            // Case-insensitive match on "pxm". DrawGrid later flips the canvas vertically for this
            // layout.
            if (OverrideFingerData?.ToLower() == "pxm")
            {
                TrackpadModel.trackpadModel.IsPXMFingerData = true;
            }
            
            // A CustomFingerData child replaces the standard x, y, touchstrength and area list.
            // Each child element describes one field decoded from a finger's bytes.
            if (Node.SelectSingleNode("CustomFingerData") != null)
            {
                TrackpadModel.trackpadModel.IsCustomFingerDataDefined = true;

                // Amount of Bytes per Finger Defined

                if (Node.SelectSingleNode("CustomFingerData").Attributes["AmountOfBytesPerFinger"] != null)
                {
                    // Int32.Parse throws on non-numeric text. When the attribute is missing,
                    // AmountOfBytesPerFinger keeps the model's existing value and an ERROR is
                    // logged.
                    TrackpadModel.trackpadModel.AmountOfBytesPerFinger = Int32.Parse(Node.SelectSingleNode("CustomFingerData").Attributes["AmountOfBytesPerFinger"].Value);
                }
                else
                {
                    XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", "'AmountOfBytesPerFinger' attribute undefined for 'CustomFingerData'.");
                }

                // ChildNodes also yields comment and text nodes, whose Attributes is null, so only
                // element children are read here. Entries are appended in document order, and
                // DrawGrid relies on that order to pair each property with its per-finger clone.
                foreach (XmlNode ChildNode in Node.SelectSingleNode("CustomFingerData").ChildNodes)
                {
                    if (ChildNode.NodeType != XmlNodeType.Element) continue;
                    // A property object is created and added for every element child, even when
                    // required attributes are missing. Its unset fields then remain at their
                    // defaults.
                    CustomFingerDataProperty CFD = new CustomFingerDataProperty();

                    if (ChildNode.Attributes["Name"] != null)
                    {
                        CFD.Name = ChildNode.Attributes["Name"].Value;
                    }
                    else
                    {
                        XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", $"'CustomFingerData' child node '{ChildNode.Name}': 'Name' undefined.");
                    }

                    if (ChildNode.Attributes["ByteIndex"] != null)
                    {
                        // ByteIndex, BitIndex and TotalValueIndex are kept as the raw attribute
                        // text. Only BitIndex is inspected in this file, by DrawGrid, to choose
                        // between a badge and a text field.
                        CFD.ByteIndex = ChildNode.Attributes["ByteIndex"].Value;
                    }
                    else
                    {
                        XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", $"'CustomFingerData' child node '{ChildNode.Name}': 'ByteIndex' undefined.");
                    }

                    if (ChildNode.Attributes["BitIndex"] != null)
                    {
                        CFD.BitIndex = ChildNode.Attributes["BitIndex"].Value;
                    }
                    else
                    {
                        XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", $"'CustomFingerData' child node '{ChildNode.Name}': 'BitIndex' undefined.");
                    }

                    if (ChildNode.Attributes["TotalValueIndex"] != null)
                    {
                        // TotalValueIndex is required only when BitIndex is a range. For example,
                        // BitIndex "3" with no TotalValueIndex logs nothing, while BitIndex "0-7"
                        // logs an ERROR. When BitIndex is missing too, the error is logged again
                        // here.
                        CFD.TotalValueIndex = ChildNode.Attributes["TotalValueIndex"].Value;
                    }
                    else if (CFD.BitIndex != null)
                    {
                        if (CFD.BitIndex.Contains('-'))
                        {
                            XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", $"'CustomFingerData' child node '{ChildNode.Name}': 'TotalValueIndex' undefined.");
                        }
                    }
                    else
                    {
                        XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", $"'CustomFingerData' child node '{ChildNode.Name}': 'TotalValueIndex' undefined.");
                    }

                    if (ChildNode.Attributes["IsFingerX"]?.Value.ToLower() == "true")
                    {
                        // Setting IsFingerX also marks X as available on the model. DrawGrid
                        // checks IsFingerX before IsFingerY, so an entry flagged as both is shown
                        // only as X.
                        CFD.IsFingerX = true;
                        TrackpadModel.trackpadModel.XAvailable = true;
                    }

                    if (ChildNode.Attributes["IsFingerY"]?.Value.ToLower() == "true")
                    {
                        CFD.IsFingerY = true;
                        TrackpadModel.trackpadModel.YAvailable = true;
                    }

                    if (ChildNode.Attributes["IsFingerConfidence"]?.Value.ToLower() == "true")
                    {
                        CFD.IsFingerConfidence = true;
                        TrackpadModel.trackpadModel.FingerConfidenceAvailable = true;
                        // The confidence feature is shown by setting the element's Visibility
                        // directly, in addition to the model flag.
                        FingerConfidenceFeature.Visibility = System.Windows.Visibility.Visible;

                        if (ChildNode.Attributes["DrawIf"] != null)
                        {
                            // DrawIf is read only for confidence entries. Other entries ignore the
                            // attribute.
                            CFD.Confidence_DrawIf = ChildNode.Attributes["DrawIf"].Value;
                        }
                    }
                    if (ChildNode.Attributes["Tooltip"] != null)
                    {
                        CFD.Tooltip = ChildNode.Attributes["Tooltip"].Value;
                    }

                    // Entries are appended without clearing, which is one reason the
                    // IsUserControlLoaded guard must keep this method from running twice.
                    TrackpadModel.trackpadModel.CustomFingerDataProperties.Add(CFD);
                }
            }
            else
            {
                // XML Validation
                TrackpadModel.trackpadModel.FingerDataAvailable = (Node.Attributes["FingerDataAvailable"]?.Value ?? "x,y,touchstrength,area").Split(',').ToList();
                // The list comes from a comma split without trimming or lower-casing, so the
                // switch below needs exact lower-case names. For example, "x, y" yields " y",
                // which logs an ERROR and leaves YAvailable unset.
                if (Node.Attributes["FingerDataAvailable"] == null)
                {
                    XMLErrorMessages.XMLValidator.AddMessage("WARNING", "Trackpad", "'FingerDataAvailable' undefined, 'x,y,touchstrength,area' will be used.");
                }


                foreach (string fingerdata in TrackpadModel.trackpadModel.FingerDataAvailable)
                {
                    switch (fingerdata)
                    {
                        case "x":
                            TrackpadModel.trackpadModel.XAvailable = true;
                            break;
                        case "y":
                            TrackpadModel.trackpadModel.YAvailable = true;
                            break;
                        case "touchstrength":
                            TrackpadModel.trackpadModel.TSAvailable = true;
                            break;
                        case "area":
                            TrackpadModel.trackpadModel.AreaAvailable = true;
                            break;
                        default:

                            XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", $"'FingerDataAvailable' contains a reference to '{fingerdata}' which is not an available option.");
                            break;
                    }
                }
            }


            //////// Assorted variables to be set






            // 2D Arrays
            if (Node.Attributes["MaxRxs"]?.Value != null) TrackpadModel.trackpadModel.MaxRxs = Int32.Parse(Node.Attributes["MaxRxs"]?.Value);
            if (Node.Attributes["MaxTxs"]?.Value != null) TrackpadModel.trackpadModel.MaxTxs = Int32.Parse(Node.Attributes["MaxTxs"]?.Value);
            if (Node.Attributes["Is2D"]?.Value.ToLower() == "true") TrackpadModel.trackpadModel.Is2D = true;
            if (Node.Attributes["IsTouch2D"]?.Value.ToLower() == "true") TrackpadModel.trackpadModel.IsTouch2D = true;
            if (Node.Attributes["IsTouch2D"] == null)
            {
                XMLErrorMessages.XMLValidator.AddMessage("INFO", "Trackpad", "'IsTouch2D' attribute is undefined. Handled as 'false'. If 'true', touch data will be interpreted in a 2D array.");
            }
            // The row width in bytes is parsed whenever present. Its absence is an ERROR only when
            // IsTouch2D was set on the line just above.
            if (Node.Attributes["AmountOfTouchBytesPerRow_2D"] != null) TrackpadModel.trackpadModel.TouchBytesPerRow_2D = Int32.Parse(Node.Attributes["AmountOfTouchBytesPerRow_2D"]?.Value);
            else if (TrackpadModel.trackpadModel.IsTouch2D) XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", "'AmountOfTouchBytesPerRow_2D' attribute is undefined. Neccessary to define when 'IsTouch2D = true'.");

            // Streaming Options
            TrackpadModel.trackpadModel.HiddenOptions = Node.Attributes["Hide"]?.Value?.Split(',')?.ToList();
            // Case-insensitive check. A zero-star width collapses the settings column.
            // HideButton_Click toggles between the same two states, 0 and 0.45 star.
            if (string.Equals(Node.Attributes["IsPanelHiddenAtStartUp"]?.Value, "true", StringComparison.OrdinalIgnoreCase))
            {
                PanelColumn.Width = new GridLength(0, GridUnitType.Star);
                HideButton.Visibility = Visibility.Collapsed;
                ShowSettingsFloatingButton.Visibility = Visibility.Visible;
            }
            else
            {
                PanelColumn.Width = new GridLength(0.45, GridUnitType.Star);
                HideButton.Visibility = Visibility.Visible;
                ShowSettingsFloatingButton.Visibility = Visibility.Collapsed;
            }

            // A missing attribute takes the visible-panel path above and is logged as INFO only.
            if (Node.Attributes["IsPanelHiddenAtStartUp"] == null)
            {
                XMLErrorMessages.XMLValidator.AddMessage("INFO", "Trackpad", "'IsPanelHiddenAtStartUp' attribute is undefined. Will be handled as 'false'.");
            }


            // Each element child adds one entry to CustomStreamingOptionNames,
            // CustomStreamingOptionAmountsOfBytes, CustomStreamingOptionsEnabled and
            // CustomStreamingOptionsVisibility. BitIndices, StartAddresses and StartIndices are
            // added only when their attributes exist. The start-address and start-index
            // collections are replaced here, while the other lists are appended to.
            if (Node.SelectSingleNode("CustomStreamingOptions") != null)
            {
                TrackpadModel.trackpadModel.CustomStreamingOptionsStartAddresses = new ObservableCollection<string>();
                TrackpadModel.trackpadModel.CustomStreamingOptionStartIndices = new List<int>();


                // Counts only element children, so it matches the position of this option in
                // CustomStreamingOptionsEnabled, which the radio button binding below indexes.
                int customStreamingIndex = 0;
                foreach (XmlNode ChildNode in Node.SelectSingleNode("CustomStreamingOptions").ChildNodes)
                {
                    if (ChildNode.NodeType != XmlNodeType.Element) continue;
                    string customStreamingOptionName = "";
                    if (ChildNode.Attributes["Name"] != null)
                    {
                        // Text after the first colon is dropped from the button label only. For
                        // "Label:extra" the button shows "Label", while CustomStreamingOptionNames
                        // keeps "Label:extra", which StreamingOptionsChange later uses as the heat
                        // map legend title.
                        if (ChildNode.Attributes["Name"].Value.Contains(":"))
                        {
                            customStreamingOptionName = ChildNode.Attributes["Name"].Value.Split(':')[0];
                        }
                        else
                        {
                            customStreamingOptionName = ChildNode.Attributes["Name"].Value;
                        }
                    }
                    else
                    {
                        XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", $"'CustomStreamingOptions' child node '{ChildNode.Name}': 'Name' attribute undefined.");
                    }

                    // Address-based descriptions need StartAddress and index-based ones need
                    // StartIndex. Only the attribute matching IsIndexUsed is read.
                    if (!TrackpadModel.trackpadModel.IsIndexUsed)
                    {
                        if (ChildNode.Attributes["StartAddress"] != null)
                        {
                            TrackpadModel.trackpadModel.CustomStreamingOptionsStartAddresses.Add(ChildNode.Attributes["StartAddress"].Value);
                        }
                        else
                        {
                            XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", $"'CustomStreamingOptions' child node '{ChildNode.Name}': 'StartAddress' attribute undefined.");
                        }
                    }


                    else
                    {
                        if (ChildNode.Attributes["StartIndex"] != null)
                        {
                            // Parsed with Int32.Parse, so non-numeric text throws.
                            TrackpadModel.trackpadModel.CustomStreamingOptionStartIndices.Add(Int32.Parse(ChildNode.Attributes["StartIndex"].Value));
                        }
                        else
                        {
                            XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", $"'CustomStreamingOptions' child node '{ChildNode.Name}': 'StartIndex' attribute undefined.");
                        }
                    }

                    // Appended even when Name is missing, as null, so the name list stays aligned
                    // with the enabled list.
                    TrackpadModel.trackpadModel.CustomStreamingOptionNames.Add(ChildNode.Attributes["Name"]?.Value);

                    if (ChildNode.Attributes["BitIndex"] != null)
                    {
                        TrackpadModel.trackpadModel.CustomStreamingOptionBitIndices.Add(ChildNode.Attributes["BitIndex"].Value);
                    }
                    else
                    {
                        XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", $"'CustomStreamingOptions' child node '{ChildNode.Name}': 'BitIndex' attribute undefined.");
                    }

                    // Records 1 byte when IsBitIndexOnlyOneByte accepts the BitIndex text, which
                    // can be null here, and 2 bytes otherwise.
                    if (TrackpadModel.trackpadModel.IsBitIndexOnlyOneByte(ChildNode.Attributes["BitIndex"]?.Value))
                    {
                        TrackpadModel.trackpadModel.CustomStreamingOptionAmountsOfBytes.Add(1);
                    }
                    else
                    {
                        TrackpadModel.trackpadModel.CustomStreamingOptionAmountsOfBytes.Add(2);
                    }




                    // Each option starts unselected and hidden. Selecting its radio button writes
                    // true into this slot through the IsChecked binding.
                    TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled.Add(false);
                    TrackpadModel.trackpadModel.CustomStreamingOptionsVisibility.Add(Visibility.Collapsed);

                    // The shared GroupName makes these buttons mutually exclusive with each other
                    // and with any other radio button in that group in the same scope.
                    RadioButton radioButton = new RadioButton()
                    {
                        Content = new TextBlock() { Text = customStreamingOptionName, TextWrapping = TextWrapping.Wrap },
                        HorizontalAlignment = HorizontalAlignment.Left,
                        GroupName = "StreamingOptions",
                        Margin = new Thickness(0, 3, 0, 3)
                    };
                    if (ChildNode.Attributes["IsEngineering"]?.Value.ToLower() == "true")
                    {
                        // Engineering options follow the model's EngineeringSettingsVisibility
                        // instead of always being visible.
                        BindData(TrackpadModel.trackpadModel, radioButton, "EngineeringSettingsVisibility", VisibilityProperty);
                    }

                    // The click handler restarts streaming with the new choice. IsChecked binds
                    // two-way by default, so the list slot is already updated when
                    // StreamingOptionsChange reads it.
                    radioButton.Click += new RoutedEventHandler(StreamingOptionsChange);
                    // An indexer path into the model's list. It relies on customStreamingIndex
                    // matching this option's position in CustomStreamingOptionsEnabled.
                    BindData(TrackpadModel.trackpadModel, radioButton, $"CustomStreamingOptionsEnabled[{customStreamingIndex}]", RadioButton.IsCheckedProperty);
                    CustomStreamingOptionsPanel.Children.Add(radioButton);
                    customStreamingIndex++;
                }
            }

            // Show XML Error Message if there are any that need to be shown
            if (ICModel.CurrentIC.Errors.Any(error => error.Type == "ERROR" || error.Type == "ACTION"))
            {
                XMLErrorMessages.XMLValidator.LogWindow.Show();
            }

        } // End of SetupTrackpadModel




        /// <summary>
        /// Rebuilds everything drawn from the model: finger panels when needed, the grid of channel
        /// cells, the cell lookup map and the 3D bars. It is the subscriber of the DrawTP event.
        /// </summary>
        public void DrawGrid()
        {
            // Invoke is synchronous, so the publisher waits until the whole rebuild has finished
            // on the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                
                // Finger panels are rebuilt only when finger XY data exists and the model reports
                // a changed finger count. The flag is reset at the end of this block, so later
                // redraws reuse the existing panels.
                if (TrackpadModel.trackpadModel.FingersXYAvailable && TrackpadModel.trackpadModel.MaxFingersChanged)
                {
                    // Removes the old XYLineControls. Their bindings go with them because the new
                    // controls get fresh bindings.
                    TrackpadModel.trackpadModel.FingerDataStackPanel.Children.Clear();

                    for (int i = 0; i < 10; i++)
                    {
                        // Each finger gets its own deep copies of the property objects through
                        // Clone, so decoded values for one finger do not overwrite another
                        // finger's display. Finger i reads list AllCustomFingerData[i].
                        TrackpadModel.trackpadModel.AllCustomFingerData.Add(TrackpadModel.trackpadModel.CustomFingerDataProperties.Select(obj => (CustomFingerDataProperty)obj.Clone()).ToList());
                    }


                    for (int i = 0; i < TrackpadModel.trackpadModel.MaxAmountOfFingers; i++)
                    {
                        XYLineControl xyc = new XYLineControl();

                        // Finger numbers are shown 1-based while binding indexes stay 0-based. For
                        // example, finger index 0 is labelled "1" and binds
                        // FingerActivityColor[0].
                        xyc.FingerNumberText.Text = (i + 1).ToString();
                        BindData(TrackpadModel.trackpadModel, xyc.ControlBorder, $"FingerActivityColor[{i}]", Border.BackgroundProperty);
                        BindData(TrackpadModel.trackpadModel, xyc.ColorPickerXY, $"XYLineColor[{i}]", Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty);

                        // The grid row for the finger ID field. It is used only when
                        // FingersIDAvailable is true.
                        int rowIndex = 2;

                        if (TrackpadModel.trackpadModel.IsCustomFingerDataDefined)
                        {
                            int index = 0;
                            int amountOfTextBoxes = 0;
                            foreach (CustomFingerDataProperty CFD in TrackpadModel.trackpadModel.CustomFingerDataProperties)
                            {
                                // index walks CustomFingerDataProperties in the same order the
                                // clones were made, so fingerCopy is this finger's copy of CFD.
                                CustomFingerDataProperty fingerCopy = TrackpadModel.trackpadModel.AllCustomFingerData[i][index];

                                // X and Y go into the fixed fields of the control. Every other
                                // entry becomes either a badge or a name/value text pair.
                                if (CFD.IsFingerX)
                                {
                                    BindData(fingerCopy, xyc.XValue, "FinalDisplayedValue", TextBlock.TextProperty);
                                    xyc.XValueLabel.Visibility = System.Windows.Visibility.Visible;
                                    xyc.XValue.Visibility = System.Windows.Visibility.Visible;
                                }
                                else if (CFD.IsFingerY)
                                {
                                    BindData(fingerCopy, xyc.YValue, "FinalDisplayedValue", TextBlock.TextProperty);
                                    xyc.YValueLabel.Visibility = System.Windows.Visibility.Visible;
                                    xyc.YValue.Visibility = System.Windows.Visibility.Visible;
                                }
                                else if (!CFD.BitIndex.Contains(',') && !CFD.BitIndex.Contains('-')) // True or False Values
                                {
                                    TextBlock nameOfBool = new TextBlock()
                                    { 
                                        FontSize = 9,
                                        FontWeight = FontWeights.Bold,
                                        VerticalAlignment = VerticalAlignment.Center,
                                        Text = fingerCopy.Name 
                                    };

                                    Border StatusFlag = new Border()
                                    {
                                        CornerRadius = new CornerRadius(3),
                                        Padding = new Thickness(4, 1, 4, 1),
                                        Margin = new Thickness(0, 2, 4, 0),
                                        VerticalAlignment = VerticalAlignment.Center,
                                        Child = nameOfBool
                                    };

                                    if( CFD.Tooltip != null )
                                    {
                                        StatusFlag.ToolTip = CFD.Tooltip;
                                    }

                                    // Each badge gets its own style whose trigger binds straight
                                    // to this finger's copy. The Border's inherited DataContext is
                                    // the model singleton, not the copy.
                                    StatusFlag.Style = CloneBadgeStyleWithSource(fingerCopy);
                                    xyc.StatusFlagsPanel.Children.Add(StatusFlag);
                                }
                                else
                                {
                                    // Multi-bit fields show the name with a colon and a value
                                    // bound to this finger's copy.
                                    TextBlock nameOfBool = new TextBlock() { VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.WrapWithOverflow };
                                    TextBlock valueOfBool = new TextBlock() { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };

                                    nameOfBool.FontSize = 10;
                                    nameOfBool.Foreground = Brushes.Black;
                                    nameOfBool.Text = fingerCopy.Name + ":";
                                    if( CFD.Tooltip != null )
                                    {
                                        nameOfBool.ToolTip = CFD.Tooltip;
                                    }

                                    valueOfBool.FontSize = 10;
                                    valueOfBool.FontWeight = FontWeights.Medium;
                                    valueOfBool.Foreground = Brushes.Black;
                                    BindData(fingerCopy, valueOfBool, "FinalDisplayedValue", TextBlock.TextProperty);

                                    // Set custom finger data to be displayed 2 per row

                                    int thisRowIndex = 3 + (amountOfTextBoxes / 2);
                                    // Two fields per row, starting at row 3. Field 0 goes to row 3
                                    // in columns 0 and 1, field 1 to row 3 in columns 3 and 4, and
                                    // field 2 to row 4 in columns 0 and 1.
                                    bool isLeftColumn = (amountOfTextBoxes % 2 == 0);
                                    int columnOffset = isLeftColumn ? 0 : 3;
                                    int valueColumnOffset = isLeftColumn ? 1 : 4;
                                    // Ensure the RowDefinitions exist (avoid NRE when executing row assignments)
                                    while (xyc.TelemetryGrid.RowDefinitions.Count <= (thisRowIndex + 1))
                                    {
                                        // insert new row before the last (status flags) row if needed
                                        xyc.TelemetryGrid.RowDefinitions.Insert(xyc.TelemetryGrid.RowDefinitions.Count - 1, new RowDefinition { Height = GridLength.Auto });
                                    }
                                    // Row and column are set before the elements are added to
                                    // TelemetryGrid. These attached values take effect once the
                                    // elements are children of the grid.
                                    Grid.SetRow(nameOfBool, thisRowIndex);
                                    Grid.SetColumn(nameOfBool, columnOffset);
                                    Grid.SetRow(valueOfBool, thisRowIndex);
                                    Grid.SetColumn(valueOfBool, valueColumnOffset);

                                    nameOfBool.Margin = new Thickness(0, 1, 4, 1);
                                    valueOfBool.Margin = new Thickness(0, 1, 0, 1);

                                    xyc.TelemetryGrid.Children.Add(nameOfBool);
                                    xyc.TelemetryGrid.Children.Add(valueOfBool);
                                    // Counts only text pairs, so badges and X/Y entries do not
                                    // shift the two-per-row layout.
                                    amountOfTextBoxes++;
                                }
                                // Advances for every property, badges and X/Y included, keeping it
                                // aligned with the clone list it indexes.
                                index++;
                            }
                            // ensure status flags row remains last
                            Grid.SetRow(xyc.StatusFlagsPanel, xyc.TelemetryGrid.RowDefinitions.Count - 1);
                        }
                        else
                        {
                            // The standard path trims and lower-cases each name, so " Y" still
                            // binds Y here, even though SetupTrackpadModel logged it as an unknown
                            // option.
                            foreach (string FingerDataAvailable in TrackpadModel.trackpadModel.FingerDataAvailable)
                            {
                                switch (FingerDataAvailable.ToLower().Trim())
                                {
                                    case "x":
                                        BindData(TrackpadModel.trackpadModel, xyc.XValue, $"FingerX[{i}]", TextBlock.TextProperty);
                                        xyc.XValueLabel.Visibility = System.Windows.Visibility.Visible;
                                        xyc.XValue.Visibility = System.Windows.Visibility.Visible;

                                        break;
                                    case "y":
                                        BindData(TrackpadModel.trackpadModel, xyc.YValue, $"FingerY[{i}]", TextBlock.TextProperty);
                                        xyc.YValueLabel.Visibility = System.Windows.Visibility.Visible;
                                        xyc.YValue.Visibility = System.Windows.Visibility.Visible;

                                        break;
                                    case "touchstrength":
                                        BindData(TrackpadModel.trackpadModel, xyc.TouchStrengthValue, $"FingerTouchStrength[{i}]", TextBlock.TextProperty);
                                        xyc.TouchStrengthLabel.Visibility = System.Windows.Visibility.Visible;
                                        xyc.TouchStrengthValue.Visibility = System.Windows.Visibility.Visible;

                                        break;
                                    case "area":
                                        BindData(TrackpadModel.trackpadModel, xyc.AreaValue, $"FingerArea[{i}]", TextBlock.TextProperty);
                                        xyc.AreaValueLabel.Visibility = System.Windows.Visibility.Visible;
                                        xyc.AreaValue.Visibility = System.Windows.Visibility.Visible;

                                        break;
                                }
                            }
                        }
                        // The ID is placed on row 2 explicitly, whatever row the XAML gave it.
                        if (TrackpadModel.trackpadModel.FingersIDAvailable)
                        {
                            BindData(TrackpadModel.trackpadModel, xyc.FingerID, $"FingerID[{i}]", TextBlock.TextProperty);
                            xyc.FingerID.SetValue(System.Windows.Controls.Grid.RowProperty, rowIndex);
                            xyc.FingerID.Visibility = System.Windows.Visibility.Visible;
                            xyc.FingerIDValueLabel.Visibility = System.Windows.Visibility.Visible;
                        }

                        xyc.Margin = new Thickness(3, 0, 3, 0);
                        TrackpadModel.trackpadModel.FingerDataStackPanel.Children.Add(xyc);
                    }
                    // Cleared so the next DrawGrid call skips the panel rebuild unless the model
                    // flags a change again.
                    TrackpadModel.trackpadModel.MaxFingersChanged = false;
                }


                // TPCanvas is null until the assignment a few lines down has run once, so the
                // first call skips this clear.
                if (TrackpadModel.trackpadModel.TPCanvas != null) TrackpadModel.trackpadModel.TPCanvas.Children.Clear();
                TrackpadCanvasGrid.Children.Clear();
                TrackpadCanvasGrid.ColumnDefinitions.Clear();
                TrackpadCanvasGrid.RowDefinitions.Clear();
                // Cleared because the loop below adds a key for every cell, and Dictionary.Add
                // throws ArgumentException on a key that already exists.
                TrackpadModel.trackpadModel.trackpadDict.Clear();
                TrackpadModel.trackpadModel.TPCanvas = TrackpadCanvas;

                // From the second draw on, the canvas has just been emptied, so the grid has to be
                // put back before cells are added.
                if (firstdraw == false)
                {
                    TrackpadModel.trackpadModel.TPCanvas.Children.Add(TrackpadCanvasGrid);
                }
                firstdraw = false;

                // The wheel layout replaces the XYLineControls just built with one
                // CircularDisplayControl per finger. It uses 3 columns above 5 fingers and 2
                // otherwise. For example, with 6 fingers, finger index 4 goes to column 1, row 1.
                if (TrackpadModel.trackpadModel.CircularDisplayActive == true)
                {
                    Ellipse ellipse = new Ellipse
                    {
                        Width = TrackpadModel.trackpadModel.XResolutionScaled,
                        Height = TrackpadModel.trackpadModel.YResolutionScaled,
                        Stroke = Brushes.Black,
                        StrokeThickness = 4
                    };
                    TrackpadCanvas.Children.Add(ellipse);

                    TrackpadModel.trackpadModel.FingerDataStackPanel.Children.Clear();
                    int ColumnAmount = TrackpadModel.trackpadModel.MaxAmountOfFingers > 5 ? 3 : 2;
                    for (int counter = 0; counter < TrackpadModel.trackpadModel.MaxAmountOfFingers; counter++)
                    {
                        CircularDisplayControl CircularDisplay = new CircularDisplayControl();
                        CircularDisplay.FingerNumberText.Text = (counter + 1).ToString();
                        BindData(TrackpadModel.trackpadModel, CircularDisplay.ColorPickerXY, $"WheelXYLineColor[{counter}]", Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty);


                        BindData(TrackpadModel.trackpadModel, CircularDisplay.WheelOutputValue, $"WheelOutput[{counter}]", TextBlock.TextProperty);
                        BindData(TrackpadModel.trackpadModel, CircularDisplay.AngleValue, $"Angle[{counter}]", TextBlock.TextProperty);

                        BindData(TrackpadModel.trackpadModel, CircularDisplay.TouchStrengthValue, $"WheelFingerTouchStrength[{counter}]", TextBlock.TextProperty);
                        BindData(TrackpadModel.trackpadModel, CircularDisplay.AreaValue, $"WheelFingerArea[{counter}]", TextBlock.TextProperty);

                        BindData(TrackpadModel.trackpadModel, CircularDisplay.ControlBorder, $"WheelFingerActivityColor[{counter}]", Border.BackgroundProperty);
                        CircularDisplay.SetValue(System.Windows.Controls.Grid.ColumnProperty, counter % ColumnAmount);
                        CircularDisplay.SetValue(System.Windows.Controls.Grid.RowProperty, counter / ColumnAmount);

                        TrackpadModel.trackpadModel.FingerDataStackPanel.Children.Add(CircularDisplay);
                    }

                }

                // With SwitchXY set, the model's columns become grid rows and its rows become grid
                // columns. This is the same swap applied to each cell's Grid.Row and Grid.Column
                // below.
                for (int i = 0; i < TrackpadModel.trackpadModel.AmountOfColumns; i++)
                {
                    if (TrackpadModel.trackpadModel.SwitchXY == false)
                    {
                        TrackpadCanvasGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    }
                    else
                    {
                        TrackpadCanvasGrid.RowDefinitions.Add(new RowDefinition());
                    }
                }
                for (int i = 0; i < TrackpadModel.trackpadModel.AmountOfRows; i++)
                {
                    if (TrackpadModel.trackpadModel.SwitchXY == false)
                    {
                        TrackpadCanvasGrid.RowDefinitions.Add(new RowDefinition());
                    }
                    else
                    {
                        TrackpadCanvasGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    }
                }

                // Re-adds the finger line overlay only if it is missing. Adding a UIElement that
                // is already a child of this panel would throw.
                if (TrackpadModel.trackpadModel.TPCanvas.Children.Contains(TrackpadModel.trackpadModel.FingerLinesCanvas) == false)
                {
                    TrackpadModel.trackpadModel.TPCanvas.Children.Add(TrackpadModel.trackpadModel.FingerLinesCanvas);
                }


                // Computed once for the whole grid from the current stream flags, so every new
                // cell starts with the same visible fields.
                var (countsAndRefVis, countsVis, ltaVis, aticompVis, deltaVis, customVis) = ComputeCellVisibility();

                List<List<string>> bitIndices = new List<List<string>>();
                for (int x = 0; x < TrackpadModel.trackpadModel.CustomStreamingOptionBitIndices.Count; x++)
                {
                    // Each option's BitIndex text splits on ';' into one value slot per part. For
                    // example, "0-7;8-15" gives each cell two text blocks for that option.
                    bitIndices.Add(TrackpadModel.trackpadModel.CustomStreamingOptionBitIndices[x].Split(';').ToList());
                }


                // Counts cells in row-major order of the model's rows and columns, before any
                // SwitchXY swap. It is used for the "Channel" tooltip line.
                int channel = 0;
                for (int i = 0; i < TrackpadModel.trackpadModel.AmountOfRows; i++)
                {

                    for (int j = 0; j < TrackpadModel.trackpadModel.AmountOfColumns; j++)
                    {
                        TrackpadCellModel newCell = new TrackpadCellModel();

                        Border border = new Border();
                        if (TrackpadModel.trackpadModel.SwitchXY == false)
                        {
                            border.SetValue(Grid.RowProperty, i);
                            border.SetValue(Grid.ColumnProperty, j);
                        }
                        else
                        {
                            border.SetValue(Grid.RowProperty, j);
                            border.SetValue(Grid.ColumnProperty, i);
                        }

                        border.BorderBrush = Brushes.Black;
                        TrackpadSingleCell TrackpadCell = new TrackpadSingleCell();

                        // One stack panel per custom option, each with one TextBlock per bit-index
                        // part. Each TextBlock binds to the cell model's nested
                        // CustomStreamingValues[option][part] slot, which is filled here with
                        // empty strings so the paths resolve.
                        if (TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled.Count > 0)
                        {
                            TrackpadCell.CustomStreamingOptionPane.Children.Clear();
                            newCell.CustomStreamingValues.Clear();
  
                            for (int streamingOptionsIndex = 0; streamingOptionsIndex < TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled.Count; streamingOptionsIndex++)
                            {
                                StackPanel customStackPanel = new StackPanel();

                                newCell.CustomStreamingValues.Add(new ObservableCollection<string>());
                                for (int bitIndicesIndex = 0, amountOfIndices = bitIndices[streamingOptionsIndex].Count; bitIndicesIndex < amountOfIndices; bitIndicesIndex++)
                                {
                                    TextBlock newTextBlock = new TextBlock();
                                    customStackPanel.Children.Add(newTextBlock);

                                    newCell.CustomStreamingValues[streamingOptionsIndex].Add("");

                                    BindData(newCell, newTextBlock, $"CustomStreamingValues[{streamingOptionsIndex}][{bitIndicesIndex}]", TextBlock.TextProperty);
                                }
                                // A cell's block for an option is visible only while that option's
                                // CustomStreamingOptionsVisibility slot is Visible, which
                                // StreamingOptionsChange sets.
                                BindData(TrackpadModel.trackpadModel, customStackPanel, $"CustomStreamingOptionsVisibility[{streamingOptionsIndex}]", StackPanel.VisibilityProperty);
                                TrackpadCell.CustomStreamingOptionPane.Children.Add(customStackPanel);
                            }
                        }

                        border.Child = TrackpadCell;

                        // The mapping array holds Rx labels for columns 0 to AmountOfColumns-1
                        // first, then Tx labels for rows. For example, with 4 columns, row 1 reads
                        // RxTxMapping[5] and column 2 reads RxTxMapping[2]. On any exception the
                        // cell gets no tooltip, the flag is cleared, and later cells take the
                        // plain tooltip branch.
                        if (TrackpadModel.trackpadModel.RxTxMappingAvailable)
                        {
                            try
                            {
                                if (TrackpadModel.trackpadModel.SwitchXY == false)
                                {
                                    // Originally, the cell tool-tip was to display data indices based on their position in a matrix.
                                    // For newer investigations, the cell tool-tip is to display the data indices based on their actual position, 
                                    // then it will additionally display the Rx and Tx coordinates
                                    TrackpadCell.ToolTip = $"Channel {channel}" + Environment.NewLine + 
                                        $"Row {i} (Tx{TrackpadModel.trackpadModel.RxTxMapping[TrackpadModel.trackpadModel.AmountOfColumns + i]})" + Environment.NewLine +
                                        $"Col {j} (Rx{TrackpadModel.trackpadModel.RxTxMapping[j]})";
                                }
                                else
                                {
                                    TrackpadCell.ToolTip = $"Channel {channel}" + Environment.NewLine + 
                                        $"Row {j} (Tx{TrackpadModel.trackpadModel.RxTxMapping[TrackpadModel.trackpadModel.AmountOfColumns + i]})" + Environment.NewLine +
                                        $"Col {i} (Rx{TrackpadModel.trackpadModel.RxTxMapping[j]})";
                                }
                            }
                            catch
                            {
                                MessageClass.PublishMessage("RxTxMapping is out of bounds and has been disabled!", Brushes.Red);
                                TrackpadModel.trackpadModel.RxTxMappingAvailable = false;
                            }
                        }
                        else
                        {
                            // Without a mapping, the tooltip shows row and column in the displayed
                            // orientation, swapped when SwitchXY is set.
                            TrackpadCell.ToolTip = $"Channel {channel}" + Environment.NewLine + 
                                $"Row {(TrackpadModel.trackpadModel.SwitchXY == false ? i : j)}" + Environment.NewLine +
                                $"Col { (TrackpadModel.trackpadModel.SwitchXY == false ? j : i)}";
                        }

                        ApplyCellVisibility(TrackpadCell, (countsAndRefVis, countsVis, ltaVis, aticompVis, deltaVis, customVis));
                        // Each cell's inner bindings resolve against its own TrackpadCellModel,
                        // which is also the object stored in trackpadDict below.
                        TrackpadCell.DataContext = newCell;
                        border.BorderThickness = new Thickness(1);
                        TrackpadCanvasGrid.Children.Add(border);
                        if (TrackpadModel.trackpadModel.SwitchXY == false)
                        {
                            // Keys are "row-col" in the unswapped frame. For example, with
                            // SwitchXY set, i=2 and j=5 store "5-2". Trackpad3DView_MouseMove
                            // builds its lookup key the same way.
                            TrackpadModel.trackpadModel.trackpadDict.Add($"{i}-{j}", newCell);
                        }
                        else
                        {
                            TrackpadModel.trackpadModel.trackpadDict.Add($"{j}-{i}", newCell);
                        }


                        channel++;
                    }
                }

                // Settings are re-enabled only after the grid and map are complete, the same
                // signal StreamingOptionsChange uses around its restart.
                TrackpadModel.trackpadModel.TrackpadSettingsEnabled = true;


                // A y scale of -1 about the canvas centre mirrors the drawing vertically. The text
                // is then flipped back by a second -1 scale on each TextBlock, and two mirrors
                // cancel.
                if( TrackpadModel.trackpadModel.IsPXMFingerData )
                {
                    // Flip the canvas around the x-axis
                    TrackpadCanvas.RenderTransform = new ScaleTransform(1, -1);
                    TrackpadCanvas.RenderTransformOrigin = new Point(0.5, 0.5);

                    // Reset TextBlocks back to 'right side up'
                    ApplyTransformToTextBlocks(TrackpadCanvas);
                }

                // Initialize 3D heat map bars
                Initialize3DHistogram();
            });
        }


        /// <summary>
        /// The first true flag wins, checked in the order none, counts, counts-and-references, ATI
        /// compensation, deltas, custom. When no flag is set, the result matches the counts layout.
        /// StreamingOptionsChange tests deltas before ATI compensation, so the two differ only if
        /// both flags are true at once.
        /// </summary>
        private (Visibility countsAndRefVis, Visibility countsVis, Visibility ltaVis, Visibility aticompVis, Visibility deltaVis, Visibility customVis) ComputeCellVisibility()
        {
            TrackpadModel model = TrackpadModel.trackpadModel;
            if (model.StreamNoneEnabled) return ( Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed );
            if (model.StreamCountsEnabled) return ( Visibility.Visible, Visibility.Visible, Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed );
            if (model.StreamCountsAndRefEnabled) return ( Visibility.Visible, Visibility.Visible, Visibility.Visible, Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed );
            if (model.StreamATICompensationEnabled) return ( Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed, Visibility.Visible, Visibility.Collapsed, Visibility.Collapsed );
            if (model.StreamDeltasEnabled) return ( Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed, Visibility.Visible, Visibility.Collapsed );
            if (model.CustomStreamingOptionsEnabled.Contains(true)) return ( Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed, Visibility.Visible );
            return ( Visibility.Visible, Visibility.Visible, Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed, Visibility.Collapsed );
        }

        /// <summary>
        /// Copies the six tuple values onto the matching parts of a cell, in the same order
        /// ComputeCellVisibility returns them.
        /// </summary>
        private void ApplyCellVisibility(TrackpadSingleCell cell, (Visibility countsAndRefVis, Visibility countsVis, Visibility ltaVis, Visibility aticompVis, Visibility deltaVis, Visibility customVis) vis)
        {
            cell.CountsAndRefViewbox.Visibility = vis.countsAndRefVis;
            cell.CountsText.Visibility = vis.countsVis;
            cell.LTAText.Visibility = vis.ltaVis;
            cell.ATICompensationViewbox.Visibility = vis.aticompVis;
            cell.DeltaViewbox.Visibility = vis.deltaVis;
            cell.CustomStreamingOptionViewbox.Visibility = vis.customVis;
        }

        /// <summary>
        /// Builds a fresh style per badge because a sealed Style cannot be altered. Setting Source
        /// on the trigger binding ties each badge to one finger's property copy regardless of the
        /// Border's DataContext.
        /// </summary>
        private static Style CloneBadgeStyleWithSource(object source)
        {
            Style style = new Style(typeof(Border))
            {
                Setters =
            {
                new Setter(Border.BackgroundProperty, BadgeInactiveBackground),
                new Setter(TextElement.ForegroundProperty, BadgeInactiveForeground)
            }
            };
            DataTrigger trigger = new DataTrigger
            {
                Binding = new System.Windows.Data.Binding("FinalDisplayedValue")
                {
                    Source = source,
                    Mode = System.Windows.Data.BindingMode.OneWay,
                    UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
                },
                Value = "true"
            };
            trigger.Setters.Add(new Setter(Border.BackgroundProperty, BadgeActiveBackground));
            trigger.Setters.Add(new Setter(TextElement.ForegroundProperty, Brushes.White));
            style.Triggers.Add(trigger);
            return style;
        }


        /// <summary>
        /// Expects every Border under the canvas grids to hold a TrackpadSingleCell whose Content
        /// is a Grid. It finds all TextBlocks inside the cell's viewboxes and mirrors them back so
        /// they read upright under the flipped canvas.
        /// </summary>
        private void ApplyTransformToTextBlocks(UIElement element)
        {
            var grids = CommonFunctions.FindVisualChildren<Grid>(element);
            foreach (Grid child in grids)
            {
                var borders = CommonFunctions.FindVisualChildren<Border>(child);


                foreach (Border border in borders)
                {
                    var singleCell = border.Child as TrackpadSingleCell;
                    Grid containingGrid = singleCell.Content as Grid;

                    var viewbox = CommonFunctions.FindVisualChildren<Viewbox>(containingGrid);

                    foreach (Viewbox box in viewbox)
                    {
                        StackPanel panel = box.Child as StackPanel;

                        var textBlocks = CommonFunctions.FindVisualChildren<TextBlock>(panel);
                        foreach (TextBlock textBlock in textBlocks)
                        {
                            textBlock.RenderTransform = new ScaleTransform(1, -1);
                            textBlock.RenderTransformOrigin = new Point(0.5, 0.5);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Sets a binding with an explicit Source and the given path. The binding mode is the
        /// target property's default, for example two-way for IsChecked and one-way for
        /// TextBlock.Text.
        /// </summary>
        public static void BindData(object Source, Control control, string propToBind, DependencyProperty propToBindTo)
        {
            System.Windows.Data.Binding myBinding = new System.Windows.Data.Binding(propToBind);
            myBinding.Source = Source;
            myBinding.Path = new PropertyPath(propToBind);
            control.SetBinding(propToBindTo, myBinding);
        }

        /// <summary>
        /// Same body as the Control overload. Calls with a Control argument pick the more specific
        /// overload, and all other elements, such as TextBlock and Border, use this one.
        /// </summary>
        public static void BindData(object Source, FrameworkElement control, string propToBind, DependencyProperty propToBindTo)
        {
            System.Windows.Data.Binding myBinding = new System.Windows.Data.Binding(propToBind);
            myBinding.Source = Source;
            myBinding.Path = new PropertyPath(propToBind);
            control.SetBinding(propToBindTo, myBinding);
        }

        /// <summary>
        /// Unlike BindData, it fixes the mode to OneWay and goes through BindingOperations, so it
        /// accepts any UIElement target.
        /// </summary>
        void BindData2(object source, UIElement target, string path, DependencyProperty property)
        {
            System.Windows.Data.Binding badgeBinding = new System.Windows.Data.Binding(path)
            {
                Source = source,
                Mode = System.Windows.Data.BindingMode.OneWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            };
            System.Windows.Data.BindingOperations.SetBinding(target, property, badgeBinding);
        }

        /// <summary>
        /// Removes every drawn finger line and then puts back one circle marker per finger. It
        /// requires CircleMarkers to hold at least MaxAmountOfFingers entries.
        /// </summary>
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            TrackpadModel.trackpadModel.FingerLinesCanvas.Children.Clear();
            for (int i = 0; i < TrackpadModel.trackpadModel.MaxAmountOfFingers; i++)
            {
                TrackpadModel.trackpadModel.FingerLinesCanvas.Children.Add(TrackpadModel.trackpadModel.CircleMarkers[i]);
            }

        }

        /// <summary>
        /// Each click replaces the transform with an absolute angle around half the X and Y
        /// resolution, rather than adding to the current one. Four clicks give 90, 180, 270 and
        /// then 360, which is the unrotated view, and the counter returns to 0.
        /// </summary>
        private void RotateButton_Click(object sender, RoutedEventArgs e)
        {
            RotateTransform rotation = new RotateTransform();
            if (rotate_click_counter == 0)
            {
                rotation.Angle = 90;
                rotation.CenterX = TrackpadModel.trackpadModel.XResolution / 2;
                rotation.CenterY = TrackpadModel.trackpadModel.YResolution / 2;
                rotate_click_counter++;
            }
            else if (rotate_click_counter == 1)
            {
                rotation.Angle = 180;
                rotation.CenterX = TrackpadModel.trackpadModel.XResolution / 2;
                rotation.CenterY = TrackpadModel.trackpadModel.YResolution / 2;
                rotate_click_counter++;
            }
            else if (rotate_click_counter == 2)
            {
                rotation.Angle = 270;
                rotation.CenterX = TrackpadModel.trackpadModel.XResolution / 2;
                rotation.CenterY = TrackpadModel.trackpadModel.YResolution / 2;
                rotate_click_counter++;
            }
            else if (rotate_click_counter == 3)
            {
                rotation.Angle = 360;
                rotation.CenterX = TrackpadModel.trackpadModel.XResolution / 2;
                rotation.CenterY = TrackpadModel.trackpadModel.YResolution / 2;
                rotate_click_counter = 0;
            }
            TrackpadCanvas.RenderTransform = rotation;
        }
        /// <summary>
        /// Toggles only the lower finger data panel. No model state changes.
        /// </summary>
        private void DetailShowButton_Click(object sender, RoutedEventArgs e)
        {
            if (BottomFingerDataPanel.Visibility == Visibility.Visible)
            {
                BottomFingerDataPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                BottomFingerDataPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Applies a new streaming choice. Settings are disabled, streaming for device 1 is paused
        /// and pending frames are drained. Finger counters are reset, variable streaming and
        /// logging are rebuilt, and streaming restarts before settings are re-enabled. Each cell's
        /// visible fields, the heat map legend title and the session values are then updated to
        /// match.
        /// </summary>
        private void StreamingOptionsChange(object sender, RoutedEventArgs e)
        {
            DeviceWrapper device = DeviceDictionary.GetDevDict(1);
            TrackpadModel.trackpadModel.TrackpadSettingsEnabled = false;
            TrackpadModel.trackpadModel.dt.Stop();

            // Tool types are matched by a case-insensitive substring, so a type name containing
            // both "ct" and "ds200" would take both paths.
            if (device.TypeOfTool.ToLower().Contains("ct"))
            {
                DeviceDictionary.GetDevDict(1).StopStreaming();
            }
            if (device.TypeOfTool.ToLower().Contains("ds200"))
            {
                device.HoldStreamingQueue();
                device.ClearQueue();
                device.ds200.ds200queue.Take(device.ds200.ds200queue.Count);
                device.ds200.streaming_queue.Take(device.ds200.streaming_queue.Count);
                device.ds200.newPacket = new BackEnd.Frame();
            }
            // Drains only as many items as were queued when the loop started. Anything enqueued
            // during the drain stays for the next consumer.
            for (int i = 0, queued = TrackpadModel.trackpadModel.TPCollection.Count; i < queued; i++)
            {
                TrackpadModel.trackpadModel.TPCollection.TryDequeue(out values);
            }

            for (int i = 0; i < TrackpadModel.trackpadModel.FingerCounter.Count; i++)
            {
                TrackpadModel.trackpadModel.FingerCounter[i] = 0;
            }
            // Streaming and logging are reconfigured while the ds200 queue is held. The hold is
            // released just before the restart.
            AddVariableStreamingClass.AddVariableStreaming();
            UpdateTrackpadLoggingClass.UpdateTrackpadLogging();

            if (device.TypeOfTool.ToLower().Contains("ds200"))
            {
                device.ReleaseStreamingQueue();
            }
            ReStartStreamingClass.ReStartStreaming();

            TrackpadModel.trackpadModel.TrackpadSettingsEnabled = true;
            // Signals the model that the streaming setup has been rebuilt.
            TrackpadModel.trackpadModel.VariableStreamingDone = true;
            TrackpadModel.trackpadModel.dt.Start();

            XmlNode Node = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");

            int customStreamingButtonNumber = 0;
            // The session is written inside this per-cell loop, so with no cells on the grid
            // nothing is saved, nor without a session trackpad section. Cells are found by
            // walking the visual tree of TrackpadCanvasGrid.
            foreach (TrackpadSingleCell element in CommonFunctions.FindVisualChildren<TrackpadSingleCell>(TrackpadCanvasGrid))
            {
                // With touch streaming off, the cell colour is reset to transparent so no stale
                // touch highlight remains. The session StreamTouch is written either way.
                if (TrackpadModel.trackpadModel.StreamTouchBitsEnabled == false)
                {
                    ((TrackpadCellModel)element.DataContext).CellColor = Brushes.Transparent;
                    if (Session.thisSession?.Trackpad != null) { Session.thisSession.Trackpad.StreamTouch = "false"; }
                }
                else
                {
                    if (Session.thisSession?.Trackpad != null) { Session.thisSession.Trackpad.StreamTouch = "true"; }
                }

                if (TrackpadModel.trackpadModel.StreamSnapBitsEnabled == false)
                {
                    ((TrackpadCellModel)element.DataContext).CellColor = Brushes.Transparent;
                    // The session StreamSnap is saved only when the description defines
                    // StreamSnap, whereas StreamTouch is saved unconditionally.
                    if (Node.Attributes["StreamSnap"] != null && Session.thisSession?.Trackpad != null)
                    {
                        Session.thisSession.Trackpad.StreamSnap = "false";
                    }
                }
                else if (Node.Attributes["StreamSnap"] != null && Session.thisSession?.Trackpad != null)
                {
                    Session.thisSession.Trackpad.StreamSnap = "true";
                }

                // The same checks as ComputeCellVisibility, with deltas tested before ATI
                // compensation. The legend title follows the chosen mode, and "none" keeps
                // "Counts".
                if (TrackpadModel.trackpadModel.StreamNoneEnabled)
                {
                    element.CountsAndRefViewbox.Visibility = System.Windows.Visibility.Collapsed;
                    element.CountsText.Visibility = System.Windows.Visibility.Collapsed;
                    element.LTAText.Visibility = System.Windows.Visibility.Collapsed;
                    element.ATICompensationViewbox.Visibility = System.Windows.Visibility.Collapsed;
                    element.DeltaViewbox.Visibility = System.Windows.Visibility.Collapsed;
                    element.CustomStreamingOptionViewbox.Visibility = System.Windows.Visibility.Collapsed;
                    if (Session.thisSession?.Trackpad != null) { Session.thisSession.Trackpad.StreamingOption = "none"; }

                    TrackpadModel.trackpadModel.HeatMapLegendTitle = "Counts";
                }
                else if (TrackpadModel.trackpadModel.StreamCountsEnabled)
                {
                    element.CountsAndRefViewbox.Visibility = System.Windows.Visibility.Visible;
                    element.CountsText.Visibility = System.Windows.Visibility.Visible;
                    element.LTAText.Visibility = System.Windows.Visibility.Collapsed;
                    element.ATICompensationViewbox.Visibility = System.Windows.Visibility.Collapsed;
                    element.DeltaViewbox.Visibility = System.Windows.Visibility.Collapsed;
                    element.CustomStreamingOptionViewbox.Visibility = System.Windows.Visibility.Collapsed;
                    if (Session.thisSession?.Trackpad != null) { Session.thisSession.Trackpad.StreamingOption = "counts"; }

                    TrackpadModel.trackpadModel.HeatMapLegendTitle = "Counts";
                }
                else if (TrackpadModel.trackpadModel.StreamCountsAndRefEnabled)
                {
                    element.CountsAndRefViewbox.Visibility = System.Windows.Visibility.Visible;
                    element.CountsText.Visibility = System.Windows.Visibility.Visible;
                    element.LTAText.Visibility = System.Windows.Visibility.Visible;
                    element.ATICompensationViewbox.Visibility = System.Windows.Visibility.Collapsed;
                    element.DeltaViewbox.Visibility = System.Windows.Visibility.Collapsed;
                    element.CustomStreamingOptionViewbox.Visibility = System.Windows.Visibility.Collapsed;
                    if (Session.thisSession?.Trackpad != null) { Session.thisSession.Trackpad.StreamingOption = "countsandreferences"; }

                    TrackpadModel.trackpadModel.HeatMapLegendTitle = "Counts";
                }
                else if (TrackpadModel.trackpadModel.StreamDeltasEnabled)
                {
                    element.CountsAndRefViewbox.Visibility = System.Windows.Visibility.Collapsed;
                    element.CountsText.Visibility = System.Windows.Visibility.Collapsed;
                    element.LTAText.Visibility = System.Windows.Visibility.Collapsed;
                    element.ATICompensationViewbox.Visibility = System.Windows.Visibility.Collapsed;
                    element.DeltaViewbox.Visibility = System.Windows.Visibility.Visible;
                    element.CustomStreamingOptionViewbox.Visibility = System.Windows.Visibility.Collapsed;
                    if (Session.thisSession?.Trackpad != null) { Session.thisSession.Trackpad.StreamingOption = "deltas"; }

                    TrackpadModel.trackpadModel.HeatMapLegendTitle = "Deltas";
                }
                else if (TrackpadModel.trackpadModel.StreamATICompensationEnabled)
                {
                    element.CountsAndRefViewbox.Visibility = System.Windows.Visibility.Collapsed;
                    element.CountsText.Visibility = System.Windows.Visibility.Collapsed;
                    element.LTAText.Visibility = System.Windows.Visibility.Collapsed;
                    element.ATICompensationViewbox.Visibility = System.Windows.Visibility.Visible;
                    element.DeltaViewbox.Visibility = System.Windows.Visibility.Collapsed;
                    element.CustomStreamingOptionViewbox.Visibility = System.Windows.Visibility.Collapsed;
                    if (Session.thisSession?.Trackpad != null) { Session.thisSession.Trackpad.StreamingOption = "aticompensation"; }

                    TrackpadModel.trackpadModel.HeatMapLegendTitle = "ATI Compensation";
                }
                else if (TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled.Contains(true))
                {
                    element.CountsAndRefViewbox.Visibility = System.Windows.Visibility.Collapsed;
                    element.CountsText.Visibility = System.Windows.Visibility.Collapsed;
                    element.LTAText.Visibility = System.Windows.Visibility.Collapsed;
                    element.ATICompensationViewbox.Visibility = System.Windows.Visibility.Collapsed;
                    element.DeltaViewbox.Visibility = System.Windows.Visibility.Collapsed;
                    element.CustomStreamingOptionViewbox.Visibility = System.Windows.Visibility.Visible;
                    if (Session.thisSession?.Trackpad != null) { Session.thisSession.Trackpad.StreamingOption = "custom_" + customStreamingButtonNumber; }

                    // The legend title is the full Name, colon part included, of the first enabled
                    // custom option.
                    TrackpadModel.trackpadModel.HeatMapLegendTitle = TrackpadModel.trackpadModel.CustomStreamingOptionNames[TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled.IndexOf(true)];

                    // Mirrors the enabled list into the visibility list, so each cell's per-option
                    // stack panel, bound in DrawGrid, shows only the selected option's values.
                    for (int i = 0; i < TrackpadModel.trackpadModel.CustomStreamingOptionsVisibility.Count; i++)
                    {
                        if (TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled[i])
                        {
                            TrackpadModel.trackpadModel.CustomStreamingOptionsVisibility[i] = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            TrackpadModel.trackpadModel.CustomStreamingOptionsVisibility[i] = System.Windows.Visibility.Collapsed;
                        }
                    }
                    customStreamingButtonNumber++;
                }
            }
        }

        /// <summary>
        /// Clicking the canvas does the same reset as ClearButton_Click: it removes the drawn lines
        /// and keeps one marker per finger.
        /// </summary>
        private void TrackpadCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TrackpadModel.trackpadModel.FingerLinesCanvas.Children.Clear();
            for (int i = 0; i < TrackpadModel.trackpadModel.MaxAmountOfFingers; i++)
            {
                TrackpadModel.trackpadModel.FingerLinesCanvas.Children.Add(TrackpadModel.trackpadModel.CircleMarkers[i]);
            }
        }

        /// <summary>
        /// A zero-star width means the settings column is hidden. The hide and floating show
        /// buttons always end in opposite visibility states.
        /// </summary>
        private void HideButton_Click(object sender, RoutedEventArgs e)
        {
            if (PanelColumn.Width.Value > 0)
            {
                PanelColumn.Width = new GridLength(0, GridUnitType.Star);
                HideButton.Visibility = Visibility.Collapsed;
                ShowSettingsFloatingButton.Visibility = Visibility.Visible;
            }
            else
            {
                PanelColumn.Width = new GridLength(0.45, GridUnitType.Star);
                ShowSettingsFloatingButton.Visibility = Visibility.Collapsed;
                HideButton.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Shows the shared static window without making it modal.
        /// </summary>
        private void RxTxMappingButton_Click(object sender, RoutedEventArgs e)
        {
            //Attach the closing event handler
            RxTxMappingWindow.Closing += RxTxMappingWindow_Closing;

            //make window visible
            RxTxMappingWindow.Show();
        }

        /// <summary>
        /// A closed WPF Window cannot be shown again. Cancelling the close and hiding the window
        /// keeps the static instance reusable.
        /// </summary>
        private void RxTxMappingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancel the close operation
            e.Cancel = true;

            // Hide the window instead
            RxTxMappingWindow.Hide();
        }

        /// <summary>
        /// Both up-down controls land here, but only LineThickness is saved, and only when the
        /// description defines it and a session trackpad section exists.
        /// </summary>
        private void IntegerUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The description is looked up again so the save below can check whether it defines
            // LineThickness.
            XmlNode Node = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");

            //new values will be in user.config
            if (Node.Attributes["LineThickness"]?.Value != null && Session.thisSession?.Trackpad != null)
            {
                Session.thisSession.Trackpad.LineThickness = TrackpadModel.trackpadModel.XYLineThickness.ToString();
            }

        }

        /// <summary>
        /// Line mode takes precedence over marker mode. With neither enabled, both label
        /// visibilities stay as they were.
        /// </summary>
        private void LineCheck_Click(object sender, RoutedEventArgs e)
        {
            if (TrackpadModel.trackpadModel.LineCheckEnabled)
            {
                TrackpadModel.trackpadModel.LineLabelVisibility = Visibility.Visible;
                TrackpadModel.trackpadModel.MarkerLabelVisibility = Visibility.Collapsed;
            }
            else if (TrackpadModel.trackpadModel.MarkerCheckEnabled)
            {
                TrackpadModel.trackpadModel.LineLabelVisibility = Visibility.Collapsed;
                TrackpadModel.trackpadModel.MarkerLabelVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Switching to 3D hides the 2D view and the finger panel. The heat map scale and gesture
        /// demo reappear only if their features are already active, then streaming is restarted
        /// with the current choice.
        /// </summary>
        private void ThreeDToggle_Checked(object sender, RoutedEventArgs e)
        {
            TrackpadModel.trackpadModel.IsTrackpad3D = true;
            Trackpad2DView.Visibility = Visibility.Collapsed;
            TrackpadModel.trackpadModel.ThreeDViewPortVisibility = Visibility.Visible;
            TrackpadModel.trackpadModel.FingerDataVisibility = Visibility.Collapsed;
            TrackpadModel.trackpadModel.ThreeDVisibility = Visibility.Visible;
            if (TrackpadModel.trackpadModel.Is3DHeatMapActive)
            {
                TrackpadModel.trackpadModel.HeatMapScaleVisibility = Visibility.Visible;
            }
            if (TrackpadModel.trackpadModel.IsGestureDemoActive)
            {
                TrackpadModel.trackpadModel.GestureDemoVisibility = Visibility.Visible;
            }
            StreamingOptionsChange(sender, e);
        }

        /// <summary>
        /// Restores the 2D view, hides all 3D-only elements regardless of their feature flags, and
        /// restarts streaming.
        /// </summary>
        private void ThreeDToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            TrackpadModel.trackpadModel.IsTrackpad3D = false;
            Trackpad2DView.Visibility = Visibility.Visible;
            TrackpadModel.trackpadModel.ThreeDViewPortVisibility = Visibility.Collapsed;
            TrackpadModel.trackpadModel.FingerDataVisibility = Visibility.Visible;
            TrackpadModel.trackpadModel.ThreeDVisibility = Visibility.Collapsed;
            TrackpadModel.trackpadModel.HeatMapScaleVisibility = Visibility.Collapsed;
            TrackpadModel.trackpadModel.GestureDemoVisibility = Visibility.Collapsed;
            StreamingOptionsChange(sender, e);
        }

        /// <summary>
        /// Rebuilds the bar view from scratch. It uses MaxTxs by MaxRxs bars for 2D descriptions
        /// and AmountOfRows by AmountOfColumns otherwise. Every bar is registered in _histogramBars
        /// and _histogramBarInfo in row-major order, and Trackpad3DView_MouseMove relies on that
        /// registry to map a hit back to a row and column.
        /// </summary>
        private void Initialize3DHistogram()
        {

            // Clearing the viewport children below also removes any gesture spheres, so the demo
            // is marked hidden here.
            TrackpadModel.trackpadModel.GestureDemoVisibility = Visibility.Collapsed;

            // Clear existing visuals
            Trackpad3DView.Children.Clear();
            // Lights are added again because Children.Clear removed them along with the old bars.
            Trackpad3DView.Children.Add(new DefaultLights());

            var model = TrackpadModel.trackpadModel;
            model._histogramRows = model.Is2D ? model.MaxTxs : model.AmountOfRows;
            model._histogramColumns = model.Is2D ? model.MaxRxs : model.AmountOfColumns;
            model._histogramBars.Clear();
            model._histogramBarInfo.Clear();
            double spacing = model.HistogramCellSize;
            double gap = model.HistogramGap;
            // Centre of the bar grid. For example, with 3 rows and a cell size of 1, centerX is 1,
            // halfway between bar centres at 0 and 2.
            double centerX = (model._histogramRows - 1) * spacing / 2;
            double centerY = (model._histogramColumns - 1) * spacing / 2;
            // Thin pad behind the bars so the grid is visible even with zero counts.
            var basePlate = new BoxVisual3D
            {
                Width = model._histogramColumns * spacing,
                Length = model._histogramRows * spacing,
                Height = 0.05,
                Center = new System.Windows.Media.Media3D.Point3D(centerX, centerY, -0.025),
                Fill = Brushes.LightGray
            };
            // In BoxVisual3D, Length runs along X and Width along Y, matching bars whose x comes
            // from the row and y from the column. The plate's centre at z = -0.025 puts its top
            // face at z = 0.
            Trackpad3DView.Children.Add(basePlate);
            int index = 0;
            for (int row = 0; row < model._histogramRows; row++)
            {
                for (int col = 0; col < model._histogramColumns; col++)
                {
                    // Each bar is one cell size minus the gap on each side, with an initial height
                    // of 2. With its centre at half the height, its base sits on z = 0.
                    var bar = new BoxVisual3D
                    {
                        Width = spacing - gap,
                        Length = spacing - gap,
                        Height = 2,
                        Fill = Brushes.LightGray
                    };
                    // Rows and columns are placed in reverse. With 3 rows and a cell size of 1,
                    // row 0 sits at x = 2 and row 2 at x = 0.
                    double x = (model._histogramRows - 1 - row) * spacing;
                    double y = (model._histogramColumns - 1 - col) * spacing;
                    bar.Center = new System.Windows.Media.Media3D.Point3D(x, y, bar.Height / 2);
                    Trackpad3DView.Children.Add(bar);
                    model._histogramBars.Add(bar);
                    // Stores the running index with the row and column. The tooltip shows this
                    // index as the channel.
                    model._histogramBarInfo[bar] = (index, row, col);
                    model._previousBarHeights = new double[model._histogramBars.Count];
                    model._previousBarColors = new Color[model._histogramBars.Count];
                    for (int i = 0; i < model._previousBarHeights.Length; ++i)
                        model._previousBarHeights[i] = double.NaN;
                    index++;
                }
            }
            // The camera is reset on every rebuild, so grid size changes are framed correctly.
            SetDefault3DView();

            // Hover preview: a follow-cursor ToolTip whose content is updated per bar on mouse move.
            _histogramToolTip.PlacementTarget = Trackpad3DView;
            // Placement at the mouse with StaysOpen makes the tooltip follow the cursor. Only
            // Trackpad3DView_MouseMove and CloseHistogramToolTip open and close it.
            _histogramToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
            _histogramToolTip.StaysOpen = true;
            _histogramToolTip.IsHitTestVisible = false;
        }

        /// <summary>
        /// Adds two spheres, centred over the grid, on top of the existing bars without clearing
        /// them. The sphere diameter is a quarter of the shorter grid side. For example, an 8 by 12
        /// grid with cell size 1 gives diameter 2 and radius 1, with centre z = 2.
        /// </summary>
        private void Initialize3DGestureDemo()
        {
            var model = TrackpadModel.trackpadModel;
            model.GestureDemoVisibility = Visibility.Visible;
            // Tells the model that the next gesture update is the first one since the spheres were
            // created.
            model.FirstUpdate3DGesture = true;
            model._histogramRows = model.Is2D ? model.MaxTxs : model.AmountOfRows;
            model._histogramColumns = model.Is2D ? model.MaxRxs : model.AmountOfColumns;
            double spacing = model.HistogramCellSize;
            double areaWidth = model._histogramColumns * spacing;
            double areaHeight = model._histogramRows * spacing;

            double centerX = (model._histogramRows - 1) * spacing / 2;
            double centerY = (model._histogramColumns - 1) * spacing / 2;

            model._gestureSphereSize = Math.Min(areaWidth, areaHeight) * 0.25;
            double radius = model._gestureSphereSize / 2;
            double lift = radius;
            double z = lift + radius;

            model._gestureSphere1 = new SphereVisual3D
            {
                Radius = radius,
                Center = new System.Windows.Media.Media3D.Point3D(centerX, centerY, z),
                Fill = Brushes.Gray,
            };
            Trackpad3DView.Children.Add(model._gestureSphere1);
            model._gestureSphere2 = new SphereVisual3D
            {
                Radius = radius,
                Center = new System.Windows.Media.Media3D.Point3D(centerX, centerY, z),
                Fill = Brushes.Gray,
            };
            Trackpad3DView.Children.Add(model._gestureSphere2);
            SetDefault3DView();
        }

        /// <summary>
        /// Aims at the grid centre on the z = 0 plane from a fixed diagonal, at a distance of 1.6
        /// times the longer grid side. For a 10 by 10 grid with cell size 1, the target is (4.5,
        /// 4.5, 0) and the distance is 16. Dividing by the direction length of about 1.246 puts the
        /// camera near (17.34, -1.92, 7.06).
        /// </summary>
        private void SetDefault3DView()
        {
            var model = TrackpadModel.trackpadModel;
            double spacing = model.HistogramCellSize;
            double areaWidth = model._histogramRows * spacing;
            double areaHeight = model._histogramColumns * spacing;

            Point3D target = new Point3D((model._histogramRows - 1) * spacing / 2, (model._histogramColumns - 1) * spacing / 2, 0);

            // The value (1.6) is a distance factor (e.g., 1.4 = closer, 2.0 = farther).
            double dist = Math.Max(areaWidth, areaHeight) * 1.6;

            // Diagonal look from top-front-right, slightly elevated
            Vector3D dir = new Vector3D(1.0, -0.5, 0.55);
            // Normalised so the distance factor sets the actual distance. Without it, the raw
            // vector length of about 1.246 would scale the distance too.
            dir.Normalize();

            // Position CAMERA so we look at target: position = target + dir*radius, look = target - position
            Point3D position = target + dir * dist;

            // Z is up, matching the bars, which grow along Z.
            Trackpad3DView.Camera = new PerspectiveCamera
            {
                Position = position,
                LookDirection = target - position,
                UpDirection = new Vector3D(0, 0, 1),
                FieldOfView = 45
            };
        }

        /// <summary>
        /// Shows a tooltip for the front-most bar under the cursor. The checks run in order: the
        /// cursor must be inside the viewport, the tooltip feature must be on, and a registered bar
        /// must be hit. Each failure closes any open tooltip.
        /// </summary>
        private void Trackpad3DView_MouseMove(object sender, MouseEventArgs e)
        {

            // Check if mouse is outside the Trackpad3DView bounds
            Point mousePos = e.GetPosition(Trackpad3DView);

            // Check if mouse is outside the viewport bounds manually
            if (mousePos.X < 0 || mousePos.Y < 0 || mousePos.X >= Trackpad3DView.ActualWidth || mousePos.Y >= Trackpad3DView.ActualHeight)
            {
                // Close tooltip if mouse is outside viewport
                CloseHistogramToolTip();
                return;
            }

            if (!TrackpadModel.trackpadModel.Is3DTooltipActive)
            {
                // Close tooltip if disabled
                CloseHistogramToolTip();
                return;
            }
            var pos = e.GetPosition(Trackpad3DView);
            // Hits come ordered from nearest to farthest. The base plate is a BoxVisual3D too, but
            // it is not in _histogramBarInfo, so it is skipped.
            var hits = Viewport3DHelper.FindHits(Trackpad3DView.Viewport, pos, null);
            BoxVisual3D hoveredBar = null;
            foreach (var hit in hits)
            {
                if (hit.Visual is BoxVisual3D box && TrackpadModel.trackpadModel._histogramBarInfo.ContainsKey(box))
                {
                    hoveredBar = box;
                    break; // Only use the first (front) bar
                }
            }
            if (hoveredBar == null)
            {
                CloseHistogramToolTip();
                return;
            }
            var info = TrackpadModel.trackpadModel._histogramBarInfo[hoveredBar];
            // Builds the same "row-col" key DrawGrid stored, swapped when SwitchXY is set. When
            // the bar grid dimensions differ from the cell grid, as for 2D descriptions, the key
            // may be missing, and model2D is then null when passed on.
            string key = TrackpadModel.trackpadModel.SwitchXY ? $"{info.col}-{info.row}" : $"{info.row}-{info.col}";
            TrackpadModel.trackpadModel.trackpadDict.TryGetValue(key, out var model2D);
            double histogramValue = TrackpadModel.trackpadModel.GetHistogramValue(model2D);

            // Additionally display row, column and specific data channel associated with row and column
            string tooltipContent;
            // Uses the same mapping layout as the DrawGrid cell tooltips: Rx labels by column,
            // then Tx labels after AmountOfColumns. Only IndexOutOfRangeException is caught. It
            // disables the mapping and falls back to the plain text.
            if (TrackpadModel.trackpadModel.RxTxMappingAvailable)
            {
                try
                {
                    // originally, this logic was to show the row and column based on position x and y, but now it shows actual row, col and indices of rx and tx
                    int row = TrackpadModel.trackpadModel.SwitchXY ? info.col : info.row;
                    int col = TrackpadModel.trackpadModel.SwitchXY ? info.row : info.col;
                    int rxIndex = info.col;
                    int txIndex = TrackpadModel.trackpadModel.AmountOfColumns + info.row;
                    int rxLabel= TrackpadModel.trackpadModel.RxTxMapping[rxIndex];
                    int txLabel= TrackpadModel.trackpadModel.RxTxMapping[txIndex];
                    tooltipContent =
                        $"Channel {info.index}" + Environment.NewLine +
                        $"Row {row} (Tx{ txLabel })" + Environment.NewLine +
                        $"Col {col} (Rx{ rxLabel})" +  Environment.NewLine +
                        $"Value: {histogramValue}";
                }
                catch (IndexOutOfRangeException)
                {
                    MessageClass.PublishMessage("RxTxMapping is out of bounds and has been disabled!", Brushes.Red);
                    TrackpadModel.trackpadModel.RxTxMappingAvailable = false;

                    int row = TrackpadModel.trackpadModel.SwitchXY ? info.col : info.row;
                    int col = TrackpadModel.trackpadModel.SwitchXY ? info.row : info.col;
                    tooltipContent =
                        $"Channel {info.index}" + Environment.NewLine +
                        $"Row {row}" + Environment.NewLine +
                        $"Col {col}" + Environment.NewLine +
                        $"Value: {histogramValue}";
                }
                
            }
            else
            {
                int row = TrackpadModel.trackpadModel.SwitchXY ? info.col : info.row;
                int col = TrackpadModel.trackpadModel.SwitchXY ? info.row : info.col;
                tooltipContent =
                    $"Channel {info.index}" + Environment.NewLine +
                    $"Row {row}" + Environment.NewLine +
                    $"Col {col}" + Environment.NewLine +
                    $"Value: {histogramValue}";
            }
            // Content is replaced only when the cursor moves to a different bar. While it stays on
            // one bar, the text keeps the value read when that bar was first hovered.
            if (_currentTooltipBar != hoveredBar)
            {
                // Close any previous tooltip before showing the new one
                _histogramToolTip.IsOpen = false;
                _histogramToolTip.Content = tooltipContent;
                _currentTooltipBar = hoveredBar;
                _histogramToolTip.IsOpen = true;
            }
        }
        /// <summary>
        /// Also forgets the current bar, so the next hover over any bar, even the same one, reopens
        /// the tooltip with fresh content.
        /// </summary>
        private void CloseHistogramToolTip()
        {
            // Hide the tooltip
            _histogramToolTip.IsOpen = false;
            _currentTooltipBar = null;
        }

        /// <summary>
        /// On the first activation of the heat map, the calibration notification is shown unless
        /// the user has opted out. Streaming then restarts, and recalibration and the colour scale
        /// follow the heat map flag.
        /// </summary>
        private void HeatMap3DCheck_Click(object sender, RoutedEventArgs e)
        {
            if (firstheatmapactivate )
            {
                if (TrackpadModel.trackpadModel.Is3DHeatMapActive)
                {
                    if (TrackpadModel.trackpadModel.DoNotShowCalibNotifAgain == false)
                    {
                        HeatMapCalibrationNotification.Visibility = Visibility.Visible;
                        firstheatmapactivate = false;
                    }
                }
            }
            StreamingOptionsChange(sender, e);

            if (TrackpadModel.trackpadModel.Is3DHeatMapActive == false)
            {
                TrackpadModel.trackpadModel.RecalibrateHeatMapIsEnabled = false;
                TrackpadModel.trackpadModel.HeatMapScaleVisibility = Visibility.Collapsed;
            }
            else
            {
                TrackpadModel.trackpadModel.RecalibrateHeatMapIsEnabled = true;
                TrackpadModel.trackpadModel.HeatMapScaleVisibility = Visibility.Visible;
            }
        }

        private void Reset3DCameraButton_Click(object sender, RoutedEventArgs e)
        {
            // Puts the camera back at the diagonal view for the current grid size.
            SetDefault3DView();
        }

        /// <summary>
        /// Turning the demo on adds spheres to the existing scene. Turning it off rebuilds the bar
        /// view, whose Children.Clear removes the spheres.
        /// </summary>
        private void ShowGestureCheck_Click(object sender, RoutedEventArgs e)
        {
            if (TrackpadModel.trackpadModel.IsGestureDemoActive)
            {
                Initialize3DGestureDemo();
            }
            else
            {
                Initialize3DHistogram();
            }
        }

        private void DoneCalibrationButton_Click(object sender, RoutedEventArgs e)
        {
            // Hides the notification and re-enables recalibration, the same result as
            // Button_Click.
            HeatMapCalibrationNotification.Visibility = Visibility.Collapsed;
            TrackpadModel.trackpadModel.RecalibrateHeatMapIsEnabled = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            HeatMapCalibrationNotification.Visibility = Visibility.Collapsed;
            TrackpadModel.trackpadModel.RecalibrateHeatMapIsEnabled = true;
        }

        /// <summary>
        /// Expects Session.thisSession.Trackpad to be non-null. The value is stored as the text
        /// "true" or "false", the form SetupTrackpadModel reads back at start-up.
        /// </summary>
        private void DoNotShowCalibNotifAgain_Click(object sender, RoutedEventArgs e)
        {
            if (TrackpadModel.trackpadModel.DoNotShowCalibNotifAgain)
            {
                Session.thisSession.Trackpad.DoNotShowCalibNotifAgain = "true";
            }
            else
            {
                Session.thisSession.Trackpad.DoNotShowCalibNotifAgain = "false";
            }
        }

        private void CalibrateHeatmapButton_Click(object sender, RoutedEventArgs e)
        {
            // The range is reset before it is set again, in that order, so the new colour range is
            // computed fresh.
            TrackpadModel.trackpadModel.ResetStreamingColourRange();
            TrackpadModel.trackpadModel.SetStreamingColourRange();
        }

        private void Trackpad3DView_MouseLeave(object sender, MouseEventArgs e)
        {
            // MouseMove stops firing once the pointer has left the viewport, so its bounds check
            // cannot close the tooltip. This handler does.
            CloseHistogramToolTip();
        }
    }
}
