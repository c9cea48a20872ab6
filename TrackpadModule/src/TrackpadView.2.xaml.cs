/*
 * Sets up and drives a trackpad view: it reads the chip's /IC/Modules/Trackpad XML node and any
 * stored session values into the shared TrackpadModel.trackpadModel singleton, and it logs each
 * missing or inconsistent attribute to XMLValidator. DrawGrid later uses those flags and
 * collections to build the per-finger panels and the grid of channel cells. It runs whenever the
 * DrawTP event is published, and it marshals onto the UI thread. The button handlers clear finger
 * lines, rotate the canvas, collapse panels and show the RxTx mapping window.
 * StreamingOptionsChange stops streaming, drains the queued frames, re-registers variables and
 * restarts. It then updates every cell's visibility and writes the choice back to the session.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using BackEnd;
using System.Windows.Threading;
using System.Windows.Input;
using Prism.Events;
using CommonModule;
using System.Windows.Shapes;
using System.Xml;
using System.Windows.Media;
using System.Runtime;
using System.Linq;
using Xceed.Wpf.Toolkit;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media.Media3D;
using CommonModule.XMLErrorMessages;

namespace TrackpadModule
{
    /// <summary>
    /// Interaction logic for TrackpadView.xaml
    /// </summary>
    public partial class TrackpadView : UserControl
    {

        /// <summary>
        /// Static, so every TrackpadView instance and the mapping window below share this one
        /// RxTxMapping control.
        /// </summary>
        public static RxTxMapping RxTxUC = new RxTxMapping();
        /// <summary>
        /// Created once by the static initializer and never disposed. RxTxMappingWindow_Closing
        /// cancels the close and hides it, so the same Window object can be shown again from
        /// RxTxMappingButton_Click.
        /// </summary>
        public static Window RxTxMappingWindow = new Window { Title = "RxTx Mapping", Content = RxTxUC, Width = 700, Height = 200, WindowStartupLocation = WindowStartupLocation.CenterScreen };


        /// <summary>
        /// Constructor of TrackpadView.
        /// 
        /// Inherits User Control.
        /// 
        /// Starts various observing.
        /// Links the DataContext to the ViewModel.
        /// </summary>
        public TrackpadView()
        {
            // InitializeComponent must run first so the named XAML elements used by the handlers
            // and DrawGrid exist.
            InitializeComponent();
            // The XAML bindings resolve against the shared model singleton, so every view of this
            // type shows the same trackpad state.
            DataContext = TrackpadModel.trackpadModel;
            // Each publish of the parameterless DrawTP event rebuilds the grid. DrawGrid wraps its
            // work in Dispatcher.Invoke, so a publish from a background thread still updates the
            // UI on the main thread.
            EventAg.DrawTPEventAggregator.GetEvent<PubSubEvent>().Subscribe(() => DrawGrid());
        }

        /// <summary>
        /// Guards UserControl_Loaded, because WPF raises Loaded again each time the control
        /// re-enters the visual tree. It becomes true only after the whole load sequence finishes,
        /// so an exception partway through lets the next Loaded event run the setup again.
        /// </summary>
        private bool IsUserControlLoaded = false;
        /// <summary>
        /// Rotation step, 0 to 3, cycled by RotateButton_Click; it chooses which absolute angle the
        /// next click applies.
        /// </summary>
        private int rotate_click_counter = 0;
        /// <summary>
        /// Receives each item dequeued while StreamingOptionsChange drains TPCollection; the
        /// contents are discarded.
        /// </summary>
        private List<byte> values;
        /// <summary>
        /// DrawGrid leaves TrackpadCanvasGrid out of TPCanvas on its first call only, then adds it
        /// on every later call.
        /// </summary>
        private bool firstdraw = true;

        /// <summary>
        /// Method that is launched upon the loading of the TrackpadView.
        /// 
        /// Places the finger data panel in the bottom panel.
        /// Gets the information from the XMLDocument and the stored session regarding the Trackpad.
        /// Reports undefined attributes to the XML validator.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Second and later Loaded events skip the setup so that radio buttons, custom
            // properties and list entries are not added twice.
            if (IsUserControlLoaded)
            {
                return;
            }

            // The finger panel belongs to the model and is hosted here; DrawGrid fills it with one
            // control per finger.
            FingerDataBorder.Child = TrackpadModel.trackpadModel.FingerDataStackPanel;

            // Get the total width of the trackpad column.
            TrackpadModel.trackpadModel.TrackpadWidth = TrackpadColumn.ActualWidth;
            // These are layout sizes at Loaded time; they are not refreshed if the window is
            // resized later.
            TrackpadModel.trackpadModel.TrackpadHeight = MainGrid.ActualHeight;

            // Absolute XPath into the current chip document; all the attribute reads that follow
            // assume this node exists.
            XmlNode TrackpadNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");

            //Streaming options

            string streamingOptionsValue = TrackpadNode.Attributes["StreamingOption"]?.Value.ToLower() ?? "counts";

            if (TrackpadNode.Attributes["StreamingOption"] == null)
            {
                XMLValidator.AddMessage("WARNING", "Trackpad", $"'StreamingOption' attribute undefined. 'Counts' will streamed at startup for new installs.");
            }

            // Ensure spatial data is defined before allowing control.

            // Touch status
            if ((TrackpadNode.Attributes["TouchStatusStartAddress"]?.Value ?? TrackpadNode.Attributes["TouchStatusValues"]?.Value) != null)
            {
                // Touch streaming is configured only when either the touch start address or the
                // touch value list is defined. A missing StreamTouch counts as "true", and any
                // value other than "true" in any case disables it.
                if ((TrackpadNode.Attributes["StreamTouch"]?.Value.ToLower() ?? "true") == "true")
                {
                    TrackpadModel.trackpadModel.StreamTouchBitsEnabled = true;
                }
                else
                {
                    TrackpadModel.trackpadModel.StreamTouchBitsEnabled = false;
                }

                if (TrackpadNode.Attributes["StreamTouch"] == null)
                {
                    XMLValidator.AddMessage("WARNING", "Trackpad", $"'StreamTouch' attribute undefined. 'StreamTouch' will be 'true' at startup for new installs.");
                }
            }

            // Snap status
            if ((TrackpadNode.Attributes["SnapStatusStartAddress"]?.Value ?? TrackpadNode.Attributes["SnapStatusValues"]?.Value) != null)
            {
                // Same pattern as touch status, but a missing StreamSnap defaults to false.
                if ((TrackpadNode.Attributes["StreamSnap"]?.Value.ToLower() ?? "false") == "true")
                {
                    TrackpadModel.trackpadModel.StreamSnapBitsEnabled = true;
                }
                else
                {
                    TrackpadModel.trackpadModel.StreamSnapBitsEnabled = false;
                }
                if (TrackpadNode.Attributes["StreamSnap"] == null)
                {
                    XMLValidator.AddMessage("WARNING", "Trackpad", $"'StreamSnap' attribute undefined. 'StreamSnap' will be 'false' at startup for new installs.");
                }
            }

            // Cleared first so the palette holds only the entries loaded here. DrawGrid binds
            // finger i to XYLineColor[i], so the order of the colors is the order of the fingers.
            TrackpadModel.trackpadModel.XYLineColor.Clear();
            if (TrackpadNode.Attributes["LineColors"] != null && !string.IsNullOrEmpty(TrackpadNode.Attributes["LineColors"].Value))
            {
                // Comma-separated list; each entry is trimmed before conversion, so "#FF0000,
                // #0000FF" yields two colors.
                string[] colors = TrackpadNode.Attributes["LineColors"].Value.Split(',');
                foreach (var color in colors)
                {
                    TrackpadModel.trackpadModel.XYLineColor.Add(TrackpadModel.trackpadModel.ConvertHexToColor(color.Trim()));
                }
            }
            else
            {
                XMLValidator.AddMessage("WARNING", "Trackpad", $"'LineColors' attribute undefined. Defaulting to standard color palette for new installs.");
                // Ten default colors are added in a fixed order, giving fingers 1 to 10 a distinct
                // line color each.
                TrackpadModel.trackpadModel.XYLineColor.Add(Colors.Red);
                TrackpadModel.trackpadModel.XYLineColor.Add(Colors.Blue);
                TrackpadModel.trackpadModel.XYLineColor.Add(Colors.Green);
                TrackpadModel.trackpadModel.XYLineColor.Add(Colors.Orange);
                TrackpadModel.trackpadModel.XYLineColor.Add(Colors.Purple);
                TrackpadModel.trackpadModel.XYLineColor.Add(Colors.Cyan);
                TrackpadModel.trackpadModel.XYLineColor.Add(Colors.Magenta);
                TrackpadModel.trackpadModel.XYLineColor.Add(Colors.Brown);
                TrackpadModel.trackpadModel.XYLineColor.Add(Colors.Gray);
                TrackpadModel.trackpadModel.XYLineColor.Add(Colors.Black);
            }

            // int.Parse throws FormatException if the attribute holds a non-integer; when the
            // attribute is absent the default "3" is parsed.
            TrackpadModel.trackpadModel.XYLineThickness = int.Parse(TrackpadNode.Attributes["LineThickness"]?.Value ?? "3");
            if (TrackpadNode.Attributes["LineThickness"] == null)
            {
                XMLValidator.AddMessage("WARNING", "Trackpad", $"'LineThickness' attribute undefined. 'LineThickness' will be '3' at startup for new installs.");
            }
            TrackpadModel.trackpadModel.XYMarkerSize = int.Parse(TrackpadNode.Attributes["MarkerSize"]?.Value ?? "5");
            if (TrackpadNode.Attributes["MarkerSize"] == null)
            {
                XMLValidator.AddMessage("WARNING", "Trackpad", $"'MarkerSize' attribute undefined. 'MarkerSize' will be '5' at startup for new installs.");
            }
            // Only sets the flag to true; an explicit "false" leaves whatever the model already
            // held. LineChecked below behaves the same way.
            if ((TrackpadNode.Attributes["MarkerChecked"]?.Value.ToLower() ?? "true") == "true")
            {
                TrackpadModel.trackpadModel.MarkerCheckEnabled = true;
            }
            if(TrackpadNode.Attributes["MarkerChecked"] == null)
            {
                XMLValidator.AddMessage("WARNING", "Trackpad", $"'MarkerChecked' attribute undefined. 'MarkerChecked' will be 'true' at startup' for new installs.");
            }
            if ((TrackpadNode.Attributes["LineChecked"]?.Value.ToLower() ?? "true") == "true")
            {
                TrackpadModel.trackpadModel.LineCheckEnabled = true;
            }
            if(TrackpadNode.Attributes["LineChecked"] == null)
            {
                XMLValidator.AddMessage("WARNING", "Trackpad", $"'LineChecked' attribute undefined. 'LineChecked' will be 'true' at startup for new installs.");
            }
            // Applied only when present, with no warning when absent; a non-integer value makes
            // int.Parse throw.
            if (TrackpadNode.Attributes["WheelAngleOffset"]?.Value != null)
            {
                TrackpadModel.trackpadModel.WheelAngleOffset = int.Parse(TrackpadNode.Attributes["WheelAngleOffset"]?.Value);
            }
            // Only "big", in any case, switches to big-endian; any other value, or no attribute,
            // leaves the model's current setting.
            if (TrackpadNode.Attributes["Endian"]?.Value.ToLower() == "big")
            {
                TrackpadModel.trackpadModel.IsBigEndian = true;
            }
            if(TrackpadNode.Attributes["Endian"] == null)
            {
                XMLValidator.AddMessage("WARNING", "Trackpad", $"'Endian' attribute undefined. 'Endian' will be treated as 'little'.");
            }
            // Session values override what was just read from XML. Snap streaming is restored
            // unconditionally, but touch streaming only when touch status data is defined in the
            // XML.
            if (Session.thisSession.Trackpad != null) // If user has stored session settings from previously running the program, bring them back from session storage. This is so user
            {                                         // does not have to set all their settings from scratch.
                if ((Session.thisSession.Trackpad.StreamSnap ?? "false") == "true")
                {
                    TrackpadModel.trackpadModel.StreamSnapBitsEnabled = true;
                }
                else
                {
                    TrackpadModel.trackpadModel.StreamSnapBitsEnabled = false;
                }
                if ((TrackpadNode.Attributes["TouchStatusStartAddress"]?.Value ?? TrackpadNode.Attributes["TouchStatusValues"]?.Value) != null)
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
                // A session without a LineThickness falls back to 3, replacing any XML thickness
                // read above.
                TrackpadModel.trackpadModel.XYLineThickness = int.Parse(Session.thisSession.Trackpad.LineThickness ?? "3");
                // Session colors replace the XML palette entirely; each split entry is passed to
                // ConvertHexToColor without trimming.
                if (Session.thisSession.Trackpad.LineColors != null)
                {
                    TrackpadModel.trackpadModel.XYLineColor.Clear();
                    string[] colors = Session.thisSession.Trackpad.LineColors.Split(',');
                    foreach (var color in colors)
                    {
                        TrackpadModel.trackpadModel.XYLineColor.Add(TrackpadModel.trackpadModel.ConvertHexToColor(color));
                    }
                }

                // The stored option replaces the XML one without lowercasing, so it must already
                // be lowercase to match a case below. A stored value such as "custom_0", which
                // StreamingOptionsChange can write, matches no case and falls to counts.
                if (Session.thisSession?.Trackpad?.StreamingOption != null)
                {
                    streamingOptionsValue = Session.thisSession.Trackpad.StreamingOption;
                }
            }

            // Sets exactly one streaming flag true; the other flags are not touched here. The
            // index-mode checks below may turn the chosen flag off again if its data is not
            // defined.
            switch (streamingOptionsValue)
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
                // This value turns on the same ATI compensation flag as "aticompensation".
                case "asccompensation":
                    TrackpadModel.trackpadModel.StreamATICompensationEnabled = true;
                    break;
                default:
                    TrackpadModel.trackpadModel.StreamCountsEnabled = true;
                    break;
            }

            // Index mode reads start indices instead of start addresses. The nested check repeats
            // the same condition, so everything inside runs whenever index mode is on.
            if (TrackpadNode.Attributes["IsIndexUsed"]?.Value.ToLower() == "true") // Check whether if StartAddresses or StartIndices are to be used for the spatial data.
            {
                TrackpadModel.trackpadModel.IsIndexUsed = true;
                if (TrackpadNode.Attributes["IsIndexUsed"]?.Value.ToLower() == "true") // Checks whether the trackpad contains counts, references, etc. and if it should be
                { // displayed in the tooltip when hovering over a cell.
                    // Each section follows one rule: if the start index is present, parse it and
                    // show the section; otherwise collapse it and clear the streaming flag that
                    // depends on it. For example, with no CountValuesStartIndex, the default
                    // "counts" choice ends with no streaming flag set.
                    if (TrackpadNode.Attributes["CountValuesStartIndex"] != null)
                    {
                        TrackpadModel.trackpadModel.CountValuesStartIndex = int.Parse(TrackpadNode.Attributes["CountValuesStartIndex"]?.Value);
                        TrackpadModel.trackpadModel.CountsVisibility = Visibility.Visible;
                    }
                    else
                    {
                        TrackpadModel.trackpadModel.CountsVisibility = Visibility.Collapsed;
                        // Counts-and-references also needs the count values, so both count-based
                        // modes are turned off.
                        TrackpadModel.trackpadModel.StreamCountsEnabled = false;
                        TrackpadModel.trackpadModel.StreamCountsAndRefEnabled = false;
                    }

                    if (TrackpadNode.Attributes["ReferenceValuesStartIndex"] != null)
                    {
                        TrackpadModel.trackpadModel.ReferenceValuesStartIndex = int.Parse(TrackpadNode.Attributes["ReferenceValuesStartIndex"]?.Value);
                        TrackpadModel.trackpadModel.CountsAndRefVisibility = Visibility.Visible;
                    }
                    else
                    {
                        TrackpadModel.trackpadModel.CountsAndRefVisibility = Visibility.Collapsed;
                        TrackpadModel.trackpadModel.StreamCountsAndRefEnabled = false;
                    }

                    if (TrackpadNode.Attributes["DeltaValuesStartIndex"] != null)
                    {
                        TrackpadModel.trackpadModel.DeltaValuesStartIndex = int.Parse(TrackpadNode.Attributes["DeltaValuesStartIndex"]?.Value);
                        TrackpadModel.trackpadModel.DeltaVisibility = Visibility.Visible;
                    }
                    else
                    {
                        TrackpadModel.trackpadModel.DeltaVisibility = Visibility.Collapsed;
                        TrackpadModel.trackpadModel.StreamDeltasEnabled = false;
                    }

                    if (TrackpadNode.Attributes["ATICompensationValuesStartIndex"] != null)
                    {
                        TrackpadModel.trackpadModel.ATICompensationValuesStartIndex = int.Parse(TrackpadNode.Attributes["ATICompensationValuesStartIndex"]?.Value);
                        TrackpadModel.trackpadModel.ATICompensationVisibility = Visibility.Visible;
                    }
                    else
                    {
                        TrackpadModel.trackpadModel.ATICompensationVisibility = Visibility.Collapsed;
                        TrackpadModel.trackpadModel.StreamATICompensationEnabled = false;
                    }

                    if (TrackpadNode.Attributes["TouchStatusStartIndex"] != null)
                    {
                        TrackpadModel.trackpadModel.TouchStatusStartIndex = int.Parse(TrackpadNode.Attributes["TouchStatusStartIndex"]?.Value);
                        TrackpadModel.trackpadModel.TouchVisibility = Visibility.Visible;
                    }
                    else
                    {
                        TrackpadModel.trackpadModel.TouchVisibility = Visibility.Collapsed;
                        // Turning touch streaming off here overrides any earlier XML or session
                        // choice, because index mode has no touch index to read from.
                        TrackpadModel.trackpadModel.StreamTouchBitsEnabled = false;
                    }

                    if (TrackpadNode.Attributes["SnapStatusStartIndex"] != null)
                    {
                        TrackpadModel.trackpadModel.SnapStatusStartIndex = int.Parse(TrackpadNode.Attributes["SnapStatusStartIndex"]?.Value);
                        TrackpadModel.trackpadModel.SnapVisibility = Visibility.Visible;
                    }
                    else
                    {
                        TrackpadModel.trackpadModel.SnapVisibility = Visibility.Collapsed;
                        TrackpadModel.trackpadModel.StreamSnapBitsEnabled = false;
                    }

                    if (TrackpadNode.Attributes["RelativeXYStartIndex"] != null)
                    {
                        TrackpadModel.trackpadModel.RelativeXYStartIndex = int.Parse(TrackpadNode.Attributes["RelativeXYStartIndex"]?.Value);
                        TrackpadModel.trackpadModel.RelativeXYVisibility = Visibility.Visible;
                    }
                    else
                    {
                        TrackpadModel.trackpadModel.RelativeXYVisibility = Visibility.Collapsed;
                        // In index mode, relative XY and finger data availability come only from
                        // these index attributes. The address-mode block below is skipped
                        // entirely.
                        TrackpadModel.trackpadModel.RelativeXYAvailable = false;
                    }

                    if (TrackpadNode.Attributes["FingerStartIndex"] != null)
                    {
                        TrackpadModel.trackpadModel.FingerStartIndex = int.Parse(TrackpadNode.Attributes["FingerStartIndex"]?.Value);
                        TrackpadModel.trackpadModel.FingerDataVisibility = Visibility.Visible;
                    }
                    else
                    {
                        TrackpadModel.trackpadModel.FingerDataVisibility = Visibility.Collapsed;
                        TrackpadModel.trackpadModel.AnyFingerDataAvailable = false;
                    }
                }
            }

            // Runs after the index values above are stored and before the address-mode checks.
            TrackpadModel.trackpadModel.ValidateXMLVariables();

            // DrawGrid reads this flag to build RxTx tooltips, and turns it off itself if a lookup
            // into the mapping fails.
            if (TrackpadNode.Attributes["RxTxMapping"]?.Value != null) // Checks if the RxTxMapping is available for the trackpad or not.
            {
                TrackpadModel.trackpadModel.RxTxMappingAvailable = true;
            }
            else
            {
                TrackpadModel.trackpadModel.RxTxMappingAvailable = false;
            }
            if (TrackpadNode.Attributes["RxTxMapping"] == null)
            {
                XMLValidator.AddMessage("INFO", "Trackpad", $"'RxTxMapping' attribute undefined. Necessary to be defined if RxTxSettings custom dialog used.");
            }

            // Address mode: each data kind is available when either its StartAddress attribute or
            // its alternate attribute form is present. Unlike index mode, these checks do not
            // change the streaming flags.
            if (!TrackpadModel.trackpadModel.IsIndexUsed)
            {

                if (TrackpadNode.Attributes["RelativeXYStartAddress"]?.Value != null) // Checks if the relative X and Y are available or not.
                {
                    // Here the relative XY grid in the view is toggled directly, as well as the
                    // model flag.
                    RelativeGrid.Visibility = Visibility.Visible;
                    TrackpadModel.trackpadModel.RelativeXYAvailable = true;
                }
                else
                {
                    RelativeGrid.Visibility = Visibility.Collapsed;
                    TrackpadModel.trackpadModel.RelativeXYAvailable = false;
                }
                if (TrackpadNode.Attributes["RelativeXYStartAddress"] == null)
                {
                    XMLValidator.AddMessage("INFO", "Trackpad", $"'RelativeXYStartAddress' attribute undefined. 'RelativeXY' won't be displayed.");
                }

                // FingersXYAvailable is one of the two conditions DrawGrid checks before
                // rebuilding the per-finger panels.
                if (TrackpadNode.Attributes["FingerStartAddress"]?.Value != null) // Checks if the finger X and Y are available or not.
                {
                    TrackpadModel.trackpadModel.FingersXYAvailable = true;
                }
                else
                {
                    TrackpadModel.trackpadModel.FingersXYAvailable = false;
                }
                if (TrackpadNode.Attributes["FingerStartAddress"] == null)
                {
                    XMLValidator.AddMessage("INFO", "Trackpad", $"'FingerStartAddress' attribute undefined. 'FingersXY' won't be displayed.");
                }

                if (TrackpadNode.Attributes["FingerIDStartAddress"]?.Value != null) // Checks if the finger IDs are available or not.
                {
                    TrackpadModel.trackpadModel.FingersIDAvailable = true;
                }
                else
                {
                    TrackpadModel.trackpadModel.FingersIDAvailable = false;
                }

                // The null-coalescing chain is non-null when either attribute exists. The warning
                // check that follows requires both to be missing before it logs.
                if ((TrackpadNode.Attributes["CountValuesStartAddress"]?.Value ?? TrackpadNode.Attributes["TrackpadCountValues"]?.Value) != null) // Checks if the counts are available or not.
                {
                    TrackpadModel.trackpadModel.CountsVisibility = Visibility.Visible;
                }
                else
                {
                    TrackpadModel.trackpadModel.CountsVisibility = Visibility.Collapsed;
                }
                if (TrackpadNode.Attributes["CountValuesStartAddress"] == null && TrackpadNode.Attributes["TrackpadCountValues"] == null)
                {
                    XMLValidator.AddMessage("INFO", "Trackpad", $"'CountValuesStartAddress' attribute undefined. 'Counts' won't be displayed, unless defined under custom streaming options..");
                }

                if ((TrackpadNode.Attributes["ReferenceValuesStartAddress"]?.Value ?? TrackpadNode.Attributes["TrackpadReferenceValues"]?.Value) != null) // Checks if the counts with references are available or not.
                {
                    TrackpadModel.trackpadModel.CountsAndRefVisibility = Visibility.Visible;
                }
                else
                {
                    TrackpadModel.trackpadModel.CountsAndRefVisibility = Visibility.Collapsed;
                }
                if (TrackpadNode.Attributes["ReferenceValuesStartAddress"] == null && TrackpadNode.Attributes["TrackpadReferenceValues"] == null)
                {
                    XMLValidator.AddMessage("INFO", "Trackpad", $"'ReferenceValuesStartAddress' attribute undefined. 'References' won't be displayed, unless defined under custom streaming options..");
                }

                if ((TrackpadNode.Attributes["DeltaValuesStartAddress"]?.Value ?? TrackpadNode.Attributes["TrackpadDeltaValues"]?.Value) != null) // Checks if the deltas are available or not.
                {
                    TrackpadModel.trackpadModel.DeltaVisibility = Visibility.Visible;
                }
                else
                {
                    TrackpadModel.trackpadModel.DeltaVisibility = Visibility.Collapsed;
                }
                if (TrackpadNode.Attributes["DeltaValuesStartAddress"] == null && TrackpadNode.Attributes["TrackpadDeltaValues"] == null)
                {
                    XMLValidator.AddMessage("INFO", "Trackpad", $"'DeltaValuesStartAddress' attribute undefined. 'Deltas' won't be displayed, unless defined under custom streaming options.");
                }

                if ((TrackpadNode.Attributes["ATICompensationValuesStartAddress"]?.Value ?? TrackpadNode.Attributes["TrackpadATICompensationValues"]?.Value) != null) // Checks if the ATI compensations data are available or not.
                {
                    TrackpadModel.trackpadModel.ATICompensationVisibility = Visibility.Visible;
                }
                else
                {
                    TrackpadModel.trackpadModel.ATICompensationVisibility = Visibility.Collapsed;
                }
                if (TrackpadNode.Attributes["ATICompensationValuesStartAddress"] == null && TrackpadNode.Attributes["TrackpadATICompensationValues"] == null)
                {
                    XMLValidator.AddMessage("INFO", "Trackpad", $"'ATICompensationValuesStartAddress' attribute undefined. 'ATICompensationValues' won't be displayed, unless defined under custom streaming options.");
                }

                if ((TrackpadNode.Attributes["TouchStatusStartAddress"]?.Value ?? TrackpadNode.Attributes["TouchStatusValues"]?.Value) != null) // Checks if the touch status data are available or not.
                {
                    TrackpadModel.trackpadModel.TouchVisibility = Visibility.Visible;
                }
                else
                {
                    TrackpadModel.trackpadModel.TouchVisibility = Visibility.Collapsed;
                }
                if (TrackpadNode.Attributes["TouchStatusStartAddress"] == null && TrackpadNode.Attributes["TouchStatusValues"] == null)
                {
                    XMLValidator.AddMessage("INFO", "Trackpad", $"'TouchStatusStartAddress' attribute undefined. 'Touch Status' won't be displayed.");
                }

                if ((TrackpadNode.Attributes["SnapStatusStartAddress"]?.Value ?? TrackpadNode.Attributes["SnapStatusValues"]?.Value) != null) // Checks if the snap status data are available or not.
                {
                    TrackpadModel.trackpadModel.SnapVisibility = Visibility.Visible;
                }
                else
                {
                    TrackpadModel.trackpadModel.SnapVisibility = Visibility.Collapsed;
                }
                if (TrackpadNode.Attributes["SnapStatusStartAddress"] == null && TrackpadNode.Attributes["SnapStatusValues"] == null)
                {
                    XMLValidator.AddMessage("INFO", "Trackpad", $"'SnapStatusStartAddress' attribute undefined. 'Snap Status' won't be displayed.");
                }

                // A wheel output address switches DrawGrid to the circular display: an ellipse on
                // the canvas plus one circular control per finger. WheelResolution is then
                // mandatory, so its absence is logged as an ERROR.
                if (TrackpadNode.Attributes["WheelOutputStartAddress"]?.Value != null)
                {
                    TrackpadModel.trackpadModel.CircularDisplayActive = true;

                    if (TrackpadNode.Attributes["WheelResolution"] == null)
                    {
                        XMLValidator.AddMessage("ERROR", "Trackpad", $"'WheelResolution' attribute undefined, has to be defined if 'WheelOutputStartAddress' is defined.");
                    }
                }
                else
                {
                    TrackpadModel.trackpadModel.CircularDisplayActive = false;
                    XMLValidator.AddMessage("INFO", "Trackpad", $"'WheelOutputStartAddress' attribute undefined. 'Wheel Output' won't be displayed.");
                }
            }

            // Get finger data parsing configuration.

            if (TrackpadNode.Attributes["OverrideFingerData"]?.Value.ToLower() == "pxm")
            {
                // DrawGrid flips the canvas vertically for this format, then flips the cell text
                // back so it stays readable.
                TrackpadModel.trackpadModel.IsPXMFingerData = true;
            }

            // Custom finger data describes each finger field as a child element. The parsed
            // properties serve as templates that DrawGrid clones for every finger.
            if (TrackpadNode.SelectSingleNode("CustomFingerData") != null)
            {
                TrackpadModel.trackpadModel.IsCustomFingerDataDefined = true;

                if (TrackpadNode.SelectSingleNode("CustomFingerData").Attributes["AmountOfBytesPerFinger"] != null)
                {
                    // The cast to XmlElement is needed for GetAttributeNode; the value must parse
                    // as an integer.
                    TrackpadModel.trackpadModel.AmountOfBytesPerFinger = int.Parse(((XmlElement)TrackpadNode.SelectSingleNode("CustomFingerData")).GetAttributeNode("AmountOfBytesPerFinger").Value);
                }
                else
                {
                    XMLValidator.AddMessage("ERROR", "Trackpad", $"'AmountOfBytesPerFinger' attribute undefined for 'CustomFingerData'.");
                }

                foreach (XmlNode child in TrackpadNode.SelectSingleNode("CustomFingerData").ChildNodes)
                {
                    // Comments and whitespace text nodes are skipped, so only element children
                    // become properties.
                    if (child.NodeType != XmlNodeType.Element) continue;
                    CustomFingerDataProperty custom = new();

                    if (child.Attributes["Name"] != null)
                    {
                        custom.Name = child.Attributes["Name"].Value;
                    }
                    else
                    {
                        XMLValidator.AddMessage("ERROR", "Trackpad", $"'CustomFingerData' child node '{child.Name}': 'Name' undefined.");
                    }

                    if (child.Attributes["ByteIndex"] != null)
                    {
                        custom.ByteIndex = child.Attributes["ByteIndex"].Value;
                    }
                    else
                    {
                        XMLValidator.AddMessage("ERROR", "Trackpad", $"'CustomFingerData' child node '{child.Name}': 'ByteIndex' undefined.");
                    }

                    if (child.Attributes["BitIndex"] != null)
                    {
                        custom.BitIndex = child.Attributes["BitIndex"].Value;
                    }
                    else
                    {
                        XMLValidator.AddMessage("ERROR", "Trackpad", $"'CustomFingerData' child node '{child.Name}': 'BitIndex' undefined.");
                    }

                    if (child.Attributes["TotalValueIndex"] != null)
                    {
                        custom.TotalValueIndex = child.Attributes["TotalValueIndex"].Value;
                    }
                    else
                    {
                        // TotalValueIndex is required when BitIndex is missing or spans a range
                        // with '-'. For example, BitIndex "0-11" without it logs an error, while
                        // BitIndex "3" does not.
                        if (custom.BitIndex != null)
                        {
                            if (custom.BitIndex.Contains('-'))
                            {
                                XMLValidator.AddMessage("ERROR", "Trackpad", $"'CustomFingerData' child node '{child.Name}': 'TotalValueIndex' undefined.");
                            }
                        }
                        else
                        {
                            XMLValidator.AddMessage("ERROR", "Trackpad", $"'CustomFingerData' child node '{child.Name}': 'TotalValueIndex' undefined.");
                        }

                    }

                    // Flagging a child as X or Y also marks the finger-level X or Y value as
                    // available in the model.
                    if (child.Attributes["IsFingerX"]?.Value.ToLower() == "true")
                    {
                        custom.IsFingerX = true;
                        TrackpadModel.trackpadModel.XAvailable = true;
                    }
                    if (child.Attributes["IsFingerY"]?.Value.ToLower() == "true")
                    {
                        custom.IsFingerY = true;
                        TrackpadModel.trackpadModel.YAvailable = true;
                    }
                    if (child.Attributes["IsFingerConfidence"]?.Value.ToLower() == "true")
                    {
                        custom.IsFingerConfidence = true;
                        TrackpadModel.trackpadModel.FingerConfidenceAvailable = true;
                        // The confidence feature control in the view is shown as soon as any child
                        // is flagged as confidence.
                        FingerConfidenceFeature.Visibility = Visibility.Visible;

                        // DrawIf is read only for confidence children and is kept on the property.
                        if (child.Attributes["DrawIf"] != null)
                        {
                            custom.Confidence_DrawIf = child.Attributes["DrawIf"].Value;
                        }
                    }
                    if (child.Attributes["Tooltip"] != null)
                    {
                        custom.Tooltip = child.Attributes["Tooltip"].Value;
                    }

                    // Every element child is added, even when required attributes were missing and
                    // errors were logged, so the list order matches the XML order.
                    TrackpadModel.trackpadModel.CustomFingerDataProperties.Add(custom);
                }

            }
            else
            {
                // Without custom finger data, the available fields come from a comma list or from
                // the default "x,y,touchstrength,area". Entries are compared as split, so "x, y"
                // reaches the default branch for " y" and logs an error, although DrawGrid trims
                // them later.
                TrackpadModel.trackpadModel.FingerDataAvailable = TrackpadNode.Attributes["FingerDataAvailable"]?.Value.Split(',').ToList() ?? ("x,y,touchstrength,area").Split(',').ToList();
                if (TrackpadNode.Attributes["FingerDataAvailable"] == null)
                {
                    XMLValidator.AddMessage("WARNING", "Trackpad", $"'FingerDataAvailable' undefined, 'x,y,touchstrength,area' will be used.");
                }

                foreach (var dataPoint in TrackpadModel.trackpadModel.FingerDataAvailable)
                {
                    switch (dataPoint)
                    {
                        case "x": TrackpadModel.trackpadModel.XAvailable = true; break;
                        case "y": TrackpadModel.trackpadModel.YAvailable = true; break;
                        case "touchstrength": TrackpadModel.trackpadModel.TSAvailable = true; break;
                        case "area": TrackpadModel.trackpadModel.AreaAvailable = true; break;
                        default: XMLValidator.AddMessage("ERROR", "Trackpad", $"'FingerDataAvailable' contains a reference to '{dataPoint}' which is not an available option."); break;
                    }
                }
            }

            if (TrackpadNode.Attributes["MaxRxs"]?.Value != null)
            {
                TrackpadModel.trackpadModel.MaxRxs = int.Parse(TrackpadNode.Attributes["MaxRxs"]?.Value);
            }

            if (TrackpadNode.Attributes["MaxTxs"]?.Value != null)
            {
                TrackpadModel.trackpadModel.MaxTxs = int.Parse(TrackpadNode.Attributes["MaxTxs"]?.Value);
            }

            if (TrackpadNode.Attributes["Is2D"]?.Value.ToLower() == "true")
            {
                TrackpadModel.trackpadModel.Is2D = true;
            }

            if (TrackpadNode.Attributes["IsTouch2D"]?.Value.ToLower() == "true")
            {
                TrackpadModel.trackpadModel.IsTouch2D = true;
            }
            if (TrackpadNode.Attributes["IsTouch2D"] == null)
            {
                XMLValidator.AddMessage("INFO", "Trackpad", $"'IsTouch2D' attribute is undefined. Handled as 'false'. If 'true', touch data will be interpreted in a 2D array.");
            }

            // Bytes per 2D touch row are parsed whenever present; their absence is an error only
            // when IsTouch2D is true.
            if (TrackpadNode.Attributes["AmountOfTouchBytesPerRow_2D"] != null)
            {
                TrackpadModel.trackpadModel.TouchBytesPerRow_2D = int.Parse(TrackpadNode.Attributes["AmountOfTouchBytesPerRow_2D"]?.Value);
            }
            else if (TrackpadModel.trackpadModel.IsTouch2D)
            {
                XMLValidator.AddMessage("ERROR", "Trackpad", $"'AmountOfTouchBytesPerRow_2D' attribute is undefined. Neccessary to define when 'IsTouch2D = true'.");
            }

            // Null when no Hide attribute exists; otherwise a list split on commas without
            // trimming.
            TrackpadModel.trackpadModel.HiddenOptions = TrackpadNode.Attributes["Hide"]?.Value.Split(',').ToList();

            if (TrackpadNode.Attributes["IsPanelHiddenAtStartUp"]?.Value.ToLower() == "true")
            {
                // A zero-star width collapses the side panel; HideButton_Click restores it to 0.45
                // star.
                PanelColumn.Width = new GridLength(0, GridUnitType.Star);
                HideButton.Content = "Show Panel";
            }
            if (TrackpadNode.Attributes["IsPanelHiddenAtStartUp"] == null)
            {
                XMLValidator.AddMessage("WARNING", "Trackpad", $"'IsPanelHiddenAtStartUp' attribute is undefined. Will be handled as 'false'.");
            }

            // Custom streaming options are stored in parallel lists indexed by child position:
            // names, bit indices, byte counts, enabled flags and visibility. Address or index
            // lists get an entry only when their attribute exists, so positions stay aligned only
            // when every child defines it.
            if (TrackpadNode.SelectSingleNode("CustomStreamingOptions") != null)
            {
                TrackpadModel.trackpadModel.CustomStreamingOptionsStartAddresses = new ObservableCollection<string>();
                TrackpadModel.trackpadModel.CustomStreamingOptionStartIndices = new List<int>();
                // Position of this option in the parallel lists; it forms the binding path
                // CustomStreamingOptionsEnabled[n], so element order decides which list entry a
                // radio button drives.
                int counter = 0; // Keep track of the '_x' prefix added to indicate which custom streaming option it is (e.g. 'SignalToNoiseRatio_1')
                foreach (XmlNode child in TrackpadNode.SelectSingleNode("CustomStreamingOptions").ChildNodes)
                {
                    if (child.NodeType != XmlNodeType.Element) continue;
                    string customName = "";
                    if (child.Attributes["Name"] != null)
                    {
                        // Only the text before the first colon is shown on the button, so
                        // "SNR:extra" is labelled "SNR". The full attribute value is stored in the
                        // names list below.
                        if (child.Attributes["Name"].Value.Contains(":"))
                        {
                            customName = child.Attributes["Name"].Value.Split(':')[0];
                        }
                        else
                        {
                            customName = child.Attributes["Name"].Value;
                        }
                    }
                    else
                    {
                        XMLValidator.AddMessage("ERROR", "Trackpad", $"'CustomStreamingOptions' child node '{child.Name}': 'Name' attribute undefined.");
                    }

                    if (!TrackpadModel.trackpadModel.IsIndexUsed)
                    {
                        if (child.Attributes["StartAddress"] != null)
                        {
                            TrackpadModel.trackpadModel.CustomStreamingOptionsStartAddresses.Add(child.Attributes["StartAddress"].Value);
                        }
                        else
                        {
                            XMLValidator.AddMessage("ERROR", "Trackpad", $"'CustomStreamingOptions' child node '{child.Name}': 'StartAddress' attribute undefined.");
                        }
                    }
                    else
                    {
                        if (child.Attributes["StartIndex"] != null)
                        {
                            TrackpadModel.trackpadModel.CustomStreamingOptionStartIndices.Add(int.Parse(child.Attributes["StartIndex"].Value));
                        }
                        else
                        {
                            XMLValidator.AddMessage("ERROR", "Trackpad", $"'CustomStreamingOptions' child node '{child.Name}': 'StartIndex' attribute undefined.");
                        }
                    }

                    // The full Name, including anything after a colon, is stored; it is null when
                    // the attribute is missing.
                    TrackpadModel.trackpadModel.CustomStreamingOptionNames.Add(child.Attributes["Name"]?.Value);
                    if (child.Attributes["BitIndex"] != null)
                    {
                        TrackpadModel.trackpadModel.CustomStreamingOptionBitIndices.Add(child.Attributes["BitIndex"].Value);
                    }
                    else
                    {
                        XMLValidator.AddMessage("ERROR", "Trackpad", $"'CustomStreamingOptions' child node '{child.Name}': 'BitIndex' attribute undefined.");
                    }

                    // The option is recorded as 1 byte wide when the model reports that its bit
                    // index fits in one byte, otherwise as 2 bytes.
                    if (TrackpadModel.trackpadModel.IsBitIndexOnlyOneByte(child.Attributes["BitIndex"]?.Value))
                    {
                        TrackpadModel.trackpadModel.CustomStreamingOptionAmountsOfBytes.Add(1);
                    }
                    else
                    {
                        TrackpadModel.trackpadModel.CustomStreamingOptionAmountsOfBytes.Add(2);
                    }

                    // Every custom option starts unchecked and with its cell panels collapsed;
                    // StreamingOptionsChange later sets visibility from the enabled flags.
                    TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled.Add(false);
                    TrackpadModel.trackpadModel.CustomStreamingOptionsVisibility.Add(Visibility.Collapsed);

                    // The shared GroupName makes WPF uncheck the other radio buttons in the
                    // "StreamingOptions" group when this one is checked.
                    RadioButton customRadioButton = new RadioButton
                    {
                        Content = customName,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        GroupName = "StreamingOptions",
                        Margin = new Thickness(0, 3, 0, 3)
                    };

                    if (child.Attributes["IsEngineering"]?.Value.ToLower() == "true")
                    {
                        // Engineering-only options take their Visibility from the model's
                        // EngineeringSettingsVisibility.
                        BindData(TrackpadModel.trackpadModel, customRadioButton, "EngineeringSettingsVisibility",
                                System.Windows.Controls.Primitives.ToggleButton.VisibilityProperty);
                    }
                    customRadioButton.Click += StreamingOptionsChange;
                    // IsChecked binds two-way by default, so clicking the button writes true or
                    // false into the matching CustomStreamingOptionsEnabled entry before
                    // StreamingOptionsChange reads it.
                    BindData(TrackpadModel.trackpadModel, customRadioButton, $"CustomStreamingOptionsEnabled[{counter}]",
                                System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty);

                    CustomStreamingOptionsPanel.Children.Add(customRadioButton);
                    counter++;

                }

            }

            // Set only after every step above has completed.
            IsUserControlLoaded = true;

            // The log window opens automatically only when the validator recorded at least one
            // ERROR or ACTION entry; warnings and info alone do not open it.
            if (ICModel.CurrentIC.Errors.Any(error => error.Type == "ERROR" || error.Type == "ACTION"))
            {
                XMLValidator.LogWindow.Show();
            }
        }

        /// <summary>
        /// Draws the grid structure according to the given trackpad size. In case the user has chosen to swap X and Y, the canvas structure will be automatically
        /// swapped.
        /// 
        /// The columns and rows will be defined using ColumnDefinitions and RowDefinitions. A 2D-array of CellControlObjects
        /// will be made representing each cell. The CellControlObject contains a textblock that will be bound to the value to be displayed.
        /// </summary>
        public void DrawGrid()
        {
            // Invoke the Dispatcher to make sure we are on the main thread to update UI elements.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Finger panels are rebuilt only when finger XY data exists and the finger count
                // has changed. The flag is reset at the end of the pass, so later redraws keep the
                // existing panels.
                if (TrackpadModel.trackpadModel.FingersXYAvailable && TrackpadModel.trackpadModel.MaxFingersChanged)
                {
                    TrackpadModel.trackpadModel.FingerDataStackPanel.Children.Clear();

                    // Prepare a copy of the CustomFingerData properties for each of up to 10 fingers.

                    for (int m = 0; m < 10; m++)
                    {
                        // Each of ten slots gets its own cloned copy of the template properties,
                        // so every finger has separate FinalDisplayedValue objects to bind to. The
                        // clones are appended to AllCustomFingerData, which is indexed by finger
                        // number below.
                        var clonedList = TrackpadModel.trackpadModel.CustomFingerDataProperties.Select(obj => obj.Clone()).Cast<CustomFingerDataProperty>().ToList();
                        TrackpadModel.trackpadModel.AllCustomFingerData.Add(clonedList);
                    }

                    // One XYLineControl is built per finger, up to MaxAmountOfFingers. Its border
                    // color and color picker bind by index into the model's per-finger lists.
                    for (int i = 0; i < TrackpadModel.trackpadModel.MaxAmountOfFingers; i++) // Draw the control.
                    {
                        XYLineControl xyControl = new XYLineControl();
                        // Finger numbers are shown 1-based while list indices stay 0-based, so
                        // finger index 0 is labelled "1".
                        xyControl.FingerNumberText.Text = (i + 1).ToString();
                        BindData(TrackpadModel.trackpadModel, xyControl.ControlBorder, $"FingerActivityColor[{i}]",
                                System.Windows.Controls.Border.BackgroundProperty);
                        BindData(TrackpadModel.trackpadModel, xyControl.ColorPickerXY, $"XYLineColor[{i}]",
                                Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty);

                        // Fixed grid row used for the finger ID below; nothing in this loop
                        // changes it.
                        int telemetryRow = 2;

                        if (TrackpadModel.trackpadModel.IsCustomFingerDataDefined) // Create custom drawer
                        {
                            // counter walks the template list and the finger's clone list in step.
                            // telemRow counts only telemetry entries, to place them in the
                            // two-column layout.
                            int counter = 0;
                            int telemRow = 0;

                            foreach (CustomFingerDataProperty drawerProperty in TrackpadModel.trackpadModel.CustomFingerDataProperties)
                            {
                                // Bind the value of the customFingerData properties.
                                CustomFingerDataProperty newDrawerProperty = TrackpadModel.trackpadModel.AllCustomFingerData[i][counter];

                                // X is tested before Y, so a property flagged as both is shown
                                // only as X.
                                if (drawerProperty.IsFingerX)
                                {
                                    BindData(newDrawerProperty, xyControl.XValue, "FinalDisplayedValue",
                                        System.Windows.Controls.TextBlock.TextProperty);
                                    xyControl.XValueLabel.Visibility = Visibility.Visible;
                                    xyControl.XValue.Visibility = Visibility.Visible;
                                }
                                else if (drawerProperty.IsFingerY)
                                {
                                    BindData(newDrawerProperty, xyControl.YValue, "FinalDisplayedValue",
                                        System.Windows.Controls.TextBlock.TextProperty);
                                    xyControl.YValueLabel.Visibility = Visibility.Visible;
                                    xyControl.YValue.Visibility = Visibility.Visible;
                                }
                                // Binary flag: no comma AND no dash = it's a single bit (e.g. "0" or "3").
                                else if (!drawerProperty.BitIndex.Contains(',') && !drawerProperty.BitIndex.Contains('-'))
                                {
                                    // Bit display as a small status badge
                                    TextBlock statusText = new TextBlock
                                    {
                                        FontSize = 9,
                                        FontWeight = FontWeights.Bold,
                                        VerticalAlignment = VerticalAlignment.Center
                                    };

                                    // A single-bit field becomes a small badge that shows the
                                    // field's name; its on or off state is shown only by its
                                    // colors.
                                    statusText.Text = newDrawerProperty.Name;

                                    // Container with background for better visibility
                                    Border statusContainer = new Border
                                    {
                                        CornerRadius = new CornerRadius(3),
                                        Padding = new Thickness(4, 1, 4, 1),
                                        Margin = new Thickness(0, 2, 4, 0),
                                        VerticalAlignment = VerticalAlignment.Center,
                                        Child = statusText
                                    };
                                    // The tooltip comes from the template property; the clones are
                                    // not consulted for it.
                                    if (drawerProperty.Tooltip != null) { statusContainer.ToolTip = drawerProperty.Tooltip; }

                                    // Gray background and text are the base style values; the
                                    // DataTrigger below replaces them while the bound value
                                    // matches.
                                    string? hexOff = "#E5E7EB";     // Off state (gray)
                                    string? textOff = "#9CA3AF";    // Off text (darker gray)

                                    Style borderStyle = new Style(typeof(Border));
                                    // BrushConverter turns the hex string into a brush; the cast
                                    // to SolidColorBrush matches what it returns for a plain color
                                    // string.
                                    borderStyle.Setters.Add(new Setter(Border.BackgroundProperty, (SolidColorBrush)new BrushConverter().ConvertFrom(hexOff)));
                                    borderStyle.Setters.Add(new Setter(TextElement.ForegroundProperty, (SolidColorBrush)new BrushConverter().ConvertFrom(textOff)));

                                    // Create the DataTrigger
                                    DataTrigger dataTrigger = new DataTrigger
                                    {
                                        Binding = new Binding("FinalDisplayedValue")
                                        {
                                            Source = newDrawerProperty,
                                            Mode = BindingMode.OneWay,
                                            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                        },
                                        Value = "true" // The value to match
                                    };

                                    // When this finger's FinalDisplayedValue equals "true", the
                                    // badge turns blue with white text; any other value keeps the
                                    // gray style.
                                    string? hexOn = "#3B82F6";

                                    dataTrigger.Setters.Add(new Setter(Border.BackgroundProperty, (SolidColorBrush)new BrushConverter().ConvertFrom(hexOn)));
                                    dataTrigger.Setters.Add(new Setter(TextElement.ForegroundProperty, System.Windows.Media.Brushes.White));

                                    // Add the DataTrigger to the Triggers collection
                                    borderStyle.Triggers.Add(dataTrigger);

                                    // Setting TextElement.Foreground on the Border lets the child
                                    // TextBlock inherit the text color, so one style colors both.
                                    statusContainer.Style = borderStyle;

                                    // All bit badges of a finger collect in StatusFlagsPanel,
                                    // which the layout keeps in the last grid row.
                                    xyControl.StatusFlagsPanel.Children.Add(statusContainer);
                                }
                                // Telemetry mode: array indices → side by side (Row=Label:Value).
                                else
                                {
                                    // Create label and value in same grid row for side-by-side layout
                                    TextBlock telemetryLabel = new TextBlock
                                    {
                                        VerticalAlignment = VerticalAlignment.Center,
                                        TextWrapping = TextWrapping.WrapWithOverflow
                                    };

                                    TextBlock telemetryValue = new TextBlock
                                    {
                                        VerticalAlignment = VerticalAlignment.Center,
                                        HorizontalAlignment = HorizontalAlignment.Right
                                    };

                                    telemetryLabel.FontSize = 10;
                                    telemetryLabel.Foreground = System.Windows.Media.Brushes.Black;
                                    // Multi-bit fields are shown as "Name:" with the value bound
                                    // beside it.
                                    telemetryLabel.Text = $"{newDrawerProperty.Name}:";
                                    if (drawerProperty.Tooltip != null) { telemetryLabel.ToolTip = drawerProperty.Tooltip; }

                                    telemetryValue.FontSize = 10;
                                    telemetryValue.FontWeight = FontWeights.Medium;
                                    telemetryValue.Foreground = System.Windows.Media.Brushes.Black;

                                    BindData(newDrawerProperty, telemetryValue, "FinalDisplayedValue",
                                        System.Windows.Controls.TextBlock.TextProperty);

                                    // 2 columns per row: alternate between left (Column 0) and right (Column 3)
                                    // Each pair uses 3 columns: [Label][Separator][Value over 2 rows]
                                    int gridRow = 3 + (telemRow / 2); // Start after CircularDisplay row
                                    // Items fill two per row, starting at grid row 3. telemRow 0
                                    // goes to row 3, columns 0 and 1; telemRow 1 to row 3, columns
                                    // 3 and 4; telemRow 2 to row 4, columns 0 and 1.
                                    bool isEvenItem = (telemRow % 2 == 0);
                                    int columnLabel = isEvenItem ? 0 : 3;  // Left column or right column
                                    int columnValue = isEvenItem ? 1 : 4;  // Value after label

                                    // Ensure we have enough rows
                                    while (xyControl.TelemetryGrid.RowDefinitions.Count <= gridRow + 1)
                                    {
                                        // New auto-height rows are inserted before the last
                                        // definition, so the final row stays reserved for
                                        // StatusFlagsPanel. Growing until Count exceeds gridRow +
                                        // 1 guarantees both the target row and a trailing row. For
                                        // example, gridRow 3 needs 5 definitions.
                                        xyControl.TelemetryGrid.RowDefinitions.Insert(xyControl.TelemetryGrid.RowDefinitions.Count - 1,
                                            new System.Windows.Controls.RowDefinition { Height = GridLength.Auto });
                                    }

                                    Grid.SetRow(telemetryLabel, gridRow);
                                    Grid.SetColumn(telemetryLabel, columnLabel);
                                    Grid.SetRow(telemetryValue, gridRow);
                                    Grid.SetColumn(telemetryValue, columnValue);

                                    // Label right-aligned (closer to separator)
                                    telemetryLabel.Margin = new Thickness(0, 1, 4, 1);

                                    // Value left-aligned (closer to separator)
                                    telemetryValue.Margin = new Thickness(0, 1, 0, 1);

                                    xyControl.TelemetryGrid.Children.Add(telemetryLabel);
                                    xyControl.TelemetryGrid.Children.Add(telemetryValue);

                                    // Advances only for telemetry items, so badges and X/Y fields
                                    // do not leave gaps in the two-column layout.
                                    telemRow++;
                                }

                                // Advances for every property, keeping the template list and the
                                // finger's clone list aligned.
                                counter++;
                            }

                            // StatusFlags container always last in the grid
                            Grid.SetRow(xyControl.StatusFlagsPanel, xyControl.TelemetryGrid.RowDefinitions.Count - 1);
                        }
                        else
                        {
                            // Standard fields are matched after lowercasing and trimming, and each
                            // one binds to the finger's slot in the model's per-finger lists.
                            foreach (var dataPoint in TrackpadModel.trackpadModel.FingerDataAvailable)
                            {
                                switch (dataPoint.ToLower().Trim())
                                {
                                    case "x":
                                        BindData(TrackpadModel.trackpadModel, xyControl.XValue, $"FingerX[{i}]",
                                        System.Windows.Controls.TextBlock.TextProperty);
                                        xyControl.XValueLabel.Visibility = Visibility.Visible;
                                        xyControl.XValue.Visibility = Visibility.Visible;
                                        break;
                                    case "y":
                                        BindData(TrackpadModel.trackpadModel, xyControl.YValue, $"FingerY[{i}]",
                                        System.Windows.Controls.TextBlock.TextProperty);
                                        xyControl.YValueLabel.Visibility = Visibility.Visible;
                                        xyControl.YValue.Visibility = Visibility.Visible;
                                        break;
                                    case "touchstrength":
                                        BindData(TrackpadModel.trackpadModel, xyControl.TouchStrengthValue, $"FingerTouchStrength[{i}]",
                                        System.Windows.Controls.TextBlock.TextProperty);
                                        xyControl.TouchStrengthLabel.Visibility = Visibility.Visible;
                                        xyControl.TouchStrengthValue.Visibility = Visibility.Visible;
                                        break;
                                    case "area":
                                        BindData(TrackpadModel.trackpadModel, xyControl.AreaValue, $"FingerArea[{i}]",
                                        System.Windows.Controls.TextBlock.TextProperty);
                                        xyControl.AreaValueLabel.Visibility = Visibility.Visible;
                                        xyControl.AreaValue.Visibility = Visibility.Visible;
                                        break;
                                }
                            }
                        }

                        // The finger ID is placed at the fixed row 2 in either layout branch.
                        if (TrackpadModel.trackpadModel.FingersIDAvailable)
                        {
                            BindData(TrackpadModel.trackpadModel, xyControl.FingerID, $"FingerID[{i}]",
                                        System.Windows.Controls.TextBlock.TextProperty);
                            xyControl.FingerID.SetValue(Grid.RowProperty, telemetryRow);
                            xyControl.FingerID.Visibility = Visibility.Visible;
                            xyControl.FingerIDValueLabel.Visibility = Visibility.Visible;
                        }
                        xyControl.Margin = new Thickness(3, 0, 3, 0);
                        // Draw the control.
                        Application.Current.Dispatcher.Invoke(() => // Invoke the Dispatcher to add UI elements on the main thread.
                        {
                            // DrawGrid already runs inside the dispatcher callback, so this nested
                            // Invoke on the UI thread executes immediately, in the same order as
                            // the loop.
                            TrackpadModel.trackpadModel.FingerDataStackPanel.Children.Add(xyControl);
                        });
                    }

                    // Cleared here so later DrawGrid calls skip the finger panel rebuild until the
                    // model raises the flag again.
                    TrackpadModel.trackpadModel.MaxFingersChanged = false;
                }

                // TPCanvas is shared in the model and may still be the canvas from an earlier
                // draw; the null-conditional covers the first call, before any canvas was
                // assigned.
                TrackpadModel.trackpadModel.TPCanvas?.Children.Clear(); // Reset the trackpad canvas.
                TrackpadCanvasGrid.Children.Clear();
                TrackpadCanvasGrid.ColumnDefinitions.Clear(); // Reset column and row definitions.
                TrackpadCanvasGrid.RowDefinitions.Clear();
                // The cell lookup is emptied before the loop below adds one entry per cell under a
                // "row-col" key.
                TrackpadModel.trackpadModel.trackpadDict.Clear(); // Reset dictionary that handles the grid information.
                // From here on the model draws on this view's canvas.
                TrackpadModel.trackpadModel.TPCanvas = TrackpadCanvas; // Set the active canvas the be this TrackpadView canvas

                if (!firstdraw)
                {
                    // The canvas was cleared above, so the cell grid has to be added back on every
                    // call except the first.
                    TrackpadModel.trackpadModel.TPCanvas.Children.Add(TrackpadCanvasGrid); // Public static TPCanvas can be used to redraw the canvas graphically.
                }
                firstdraw = false;

                if (TrackpadModel.trackpadModel.CircularDisplayActive)
                {
                    // The wheel ellipse uses the scaled resolution as its size and goes straight
                    // onto the canvas, not into the cell grid.
                    Ellipse wheel = new Ellipse
                    {
                        Width = TrackpadModel.trackpadModel.XResolutionScaled,
                        Height = TrackpadModel.trackpadModel.YResolutionScaled,
                        Stroke = System.Windows.Media.Brushes.Black,
                        StrokeThickness = 4
                    };
                    TrackpadCanvas.Children.Add(wheel);

                    // Circular display rows
                    TrackpadModel.trackpadModel.FingerDataStackPanel.Children.Clear();
                    // The circular display replaces the finger panel's contents with one circular
                    // control per finger. More than five fingers use 3 columns, otherwise 2. With
                    // 6 fingers, finger index 4 goes to column 1, row 1.
                    int numberOfColumns = TrackpadModel.trackpadModel.MaxAmountOfFingers > 5 ? 3 : 2;
                    for (int i = 0; i < TrackpadModel.trackpadModel.MaxAmountOfFingers; i++) // Prepare one display for each finger.
                    {
                        CircularDisplayControl circleControl = new CircularDisplayControl();
                        circleControl.FingerNumberText.Text = (i + 1).ToString();

                        BindData(TrackpadModel.trackpadModel, circleControl.ColorPickerXY, $"WheelXYLineColor[{i}]",
                                Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty);
                        BindData(TrackpadModel.trackpadModel, circleControl.WheelOutputValue, $"WheelOutput[{i}]",
                                System.Windows.Controls.TextBlock.TextProperty);
                        BindData(TrackpadModel.trackpadModel, circleControl.AngleValue, $"Angle[{i}]",
                                System.Windows.Controls.TextBlock.TextProperty);
                        BindData(TrackpadModel.trackpadModel, circleControl.TouchStrengthValue, $"WheelFingerTouchStrength[{i}]",
                                System.Windows.Controls.TextBlock.TextProperty);
                        BindData(TrackpadModel.trackpadModel, circleControl.AreaValue, $"WheelFingerArea[{i}]",
                                System.Windows.Controls.TextBlock.TextProperty);
                        BindData(TrackpadModel.trackpadModel, circleControl.ControlBorder, $"WheelFingerActivityColor[{i}]",
                                System.Windows.Controls.Border.BackgroundProperty);

                        // Arrange in grid explicitly
                        circleControl.SetValue(Grid.ColumnProperty, i % numberOfColumns);
                        circleControl.SetValue(Grid.RowProperty, i / numberOfColumns);

                        TrackpadModel.trackpadModel.FingerDataStackPanel.Children.Add(circleControl);
                    }
                }

                // The finger-line canvas is re-attached after the clear above, without adding it a
                // second time when it is already a child.
                if (!TrackpadModel.trackpadModel.TPCanvas.Children.Contains(TrackpadModel.trackpadModel.FingerLinesCanvas))
                {
                    TrackpadModel.trackpadModel.TPCanvas.Children.Add(TrackpadModel.trackpadModel.FingerLinesCanvas);
                }

                // Add columns to the canvas grid.

                for (int i = 0; i < TrackpadModel.trackpadModel.AmountOfColumns; i++)
                {
                    // With SwitchXY, the column count produces grid rows instead of columns, and
                    // the row loop below does the reverse, transposing the display.
                    if (!TrackpadModel.trackpadModel.SwitchXY)
                    {
                        TrackpadCanvasGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    }
                    else
                    {
                        TrackpadCanvasGrid.RowDefinitions.Add(new RowDefinition());
                    }
                }

                // Add rows to the canvas grid
                for (int i = 0; i < TrackpadModel.trackpadModel.AmountOfRows; i++)
                {
                    if (!TrackpadModel.trackpadModel.SwitchXY)
                    {
                        TrackpadCanvasGrid.RowDefinitions.Add(new RowDefinition());
                    }
                    else
                    {
                        TrackpadCanvasGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    }
                }

                // Draw the spatial cells
                var spatialCounter = 0;
                // Cells are visited row by row, so the channel number equals i * AmountOfColumns +
                // j. With 4 columns, row 1, column 2 is channel 6.
                for (int i = 0; i < TrackpadModel.trackpadModel.AmountOfRows; i++)
                {
                    for (int j = 0; j < TrackpadModel.trackpadModel.AmountOfColumns; j++)
                    {
                        // Each cell gets its own TrackpadCellModel, set as its DataContext and
                        // registered in trackpadDict for streaming updates.
                        TrackpadCellModel trackpadCellModel = new TrackpadCellModel();
                        Border cellBorder = new Border();

                        if (!TrackpadModel.trackpadModel.SwitchXY)
                        {
                            cellBorder.SetValue(Grid.RowProperty, i);
                            cellBorder.SetValue(Grid.ColumnProperty, j);
                        }
                        else
                        {
                            cellBorder.SetValue(Grid.RowProperty, j);
                            cellBorder.SetValue(Grid.ColumnProperty, i);
                        }

                        cellBorder.BorderBrush = System.Windows.Media.Brushes.Black;
                        TrackpadSingleCell trackpadSingleCell = new TrackpadSingleCell();

                        // Add multitude of TextBlocks with potential bindings for each bit per each custom streaming option.
                        if (TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled.Count > 0)
                        {
                            // One stacked panel of TextBlocks per custom option. Each TextBlock
                            // binds to CustomStreamingValues[option][bit] of this cell's model.
                            trackpadSingleCell.CustomStreamingOptionPane.Children.Clear();

                            trackpadCellModel.CustomStreamingValues.Clear();
                            for (int customStreamingOptionIndex = 0; customStreamingOptionIndex < TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled.Count; customStreamingOptionIndex++)
                            {
                                StackPanel textBlockPanel = new StackPanel();
                                trackpadCellModel.CustomStreamingValues.Add(new ObservableCollection<string>());
                                // The number of TextBlocks equals the number of ';'-separated
                                // parts in the option's bit index, so "0-3;4-7" yields two.
                                for (int bitIndex = 0; bitIndex < TrackpadModel.trackpadModel.CustomStreamingOptionBitIndices[customStreamingOptionIndex].Split(';')?.ToList().Count; bitIndex++)
                                {
                                    TextBlock bitBlock = new TextBlock();
                                    textBlockPanel.Children.Add(bitBlock);
                                    // An empty placeholder is added before binding, so the indexed
                                    // path already points at an existing entry.
                                    trackpadCellModel.CustomStreamingValues[customStreamingOptionIndex].Add("");
                                    BindData(trackpadCellModel, bitBlock, $"CustomStreamingValues[{(customStreamingOptionIndex).ToString()}][{bitIndex}]",
                                                System.Windows.Controls.TextBlock.TextProperty);

                                }

                                // The panel's visibility follows the option's entry in
                                // CustomStreamingOptionsVisibility, which StreamingOptionsChange
                                // updates.
                                BindData(TrackpadModel.trackpadModel, textBlockPanel, $"CustomStreamingOptionsVisibility[{customStreamingOptionIndex}]",
                                            System.Windows.Controls.Primitives.ToggleButton.VisibilityProperty);
                                trackpadSingleCell.CustomStreamingOptionPane.Children.Add(textBlockPanel);
                            }
                        }

                        cellBorder.Child = trackpadSingleCell;

                        // RxTxMapping
                        if (TrackpadModel.trackpadModel.RxTxMappingAvailable) // Binds the data to be a grid cell's tooltip, depending on if user has called a custom RxTxMapping or not.
                        {
                            try
                            {
                                // The mapping list holds Rx entries for the columns first, then Tx
                                // entries. With 4 columns, column 2 reads Rx from index 2 and row
                                // 1 reads Tx from index 5.
                                if (!TrackpadModel.trackpadModel.SwitchXY)
                                {
                                    trackpadSingleCell.ToolTip = $"Channel {spatialCounter}" + Environment.NewLine + $"Row {i} (Tx{TrackpadModel.trackpadModel.RxTxMapping[TrackpadModel.trackpadModel.AmountOfColumns + i]})" + Environment.NewLine + $"Col {j} (Rx{TrackpadModel.trackpadModel.RxTxMapping[j]})";
                                }
                                else
                                {
                                    trackpadSingleCell.ToolTip = $"Channel {spatialCounter}" + Environment.NewLine + $"Row {j} (Tx{TrackpadModel.trackpadModel.RxTxMapping[TrackpadModel.trackpadModel.AmountOfColumns + i]})" + Environment.NewLine + $"Col {i} (Rx{TrackpadModel.trackpadModel.RxTxMapping[j]})";
                                }

                            }
                            catch
                            {
                                // Any exception, such as an index past the end of the mapping,
                                // turns the mapping off for the rest of the loop. Later cells then
                                // get the plain tooltip and the user sees a red message.
                                MessageClass.PublishMessage("RxTxMapping is out of bounds and has been disabled!", System.Windows.Media.Brushes.Red);
                                TrackpadModel.trackpadModel.RxTxMappingAvailable = false;
                            }

                        }
                        else
                        {
                            // Without a mapping, the tooltip shows channel, row and column only;
                            // the row and column are swapped when SwitchXY is set.
                            trackpadSingleCell.ToolTip = $"Channel {spatialCounter}" + Environment.NewLine + $"Row {((!TrackpadModel.trackpadModel.SwitchXY) ? i : j)}" + Environment.NewLine + $"Col {((!TrackpadModel.trackpadModel.SwitchXY) ? j : i)}";
                        }

                        // Streaming Options
                        if (TrackpadModel.trackpadModel.StreamNoneEnabled)
                        {
                            // These flag checks run one after another, so a later enabled flag
                            // overrides an earlier one. An enabled custom option wins over all of
                            // them and also shows the custom viewbox.
                            trackpadSingleCell.CountsAndRefViewbox.Visibility = Visibility.Collapsed;
                            trackpadSingleCell.CountsText.Visibility = Visibility.Collapsed;
                            trackpadSingleCell.LTAText.Visibility = Visibility.Collapsed;
                            trackpadSingleCell.ATICompensationViewbox.Visibility = Visibility.Collapsed;
                            trackpadSingleCell.DeltaViewbox.Visibility = Visibility.Collapsed;
                        }
                        if (TrackpadModel.trackpadModel.StreamCountsEnabled)
                        {
                            trackpadSingleCell.CountsAndRefViewbox.Visibility = Visibility.Visible;
                            trackpadSingleCell.CountsText.Visibility = Visibility.Visible;
                            trackpadSingleCell.LTAText.Visibility = Visibility.Collapsed;
                            trackpadSingleCell.ATICompensationViewbox.Visibility = Visibility.Collapsed;
                            trackpadSingleCell.DeltaViewbox.Visibility = Visibility.Collapsed;
                        }
                        if (TrackpadModel.trackpadModel.StreamCountsAndRefEnabled)
                        {
                            trackpadSingleCell.CountsAndRefViewbox.Visibility = Visibility.Visible;
                            trackpadSingleCell.CountsText.Visibility = Visibility.Visible;
                            trackpadSingleCell.LTAText.Visibility = Visibility.Visible;
                            trackpadSingleCell.ATICompensationViewbox.Visibility = Visibility.Collapsed;
                            trackpadSingleCell.DeltaViewbox.Visibility = Visibility.Collapsed;
                        }
                        if (TrackpadModel.trackpadModel.StreamATICompensationEnabled)
                        {
                            trackpadSingleCell.CountsAndRefViewbox.Visibility = Visibility.Collapsed;
                            trackpadSingleCell.CountsText.Visibility = Visibility.Collapsed;
                            trackpadSingleCell.LTAText.Visibility = Visibility.Collapsed;
                            trackpadSingleCell.ATICompensationViewbox.Visibility = Visibility.Visible;
                            trackpadSingleCell.DeltaViewbox.Visibility = Visibility.Collapsed;
                        }
                        if (TrackpadModel.trackpadModel.StreamDeltasEnabled)
                        {
                            trackpadSingleCell.CountsAndRefViewbox.Visibility = Visibility.Collapsed;
                            trackpadSingleCell.CountsText.Visibility = Visibility.Collapsed;
                            trackpadSingleCell.LTAText.Visibility = Visibility.Collapsed;
                            trackpadSingleCell.ATICompensationViewbox.Visibility = Visibility.Collapsed;
                            trackpadSingleCell.DeltaViewbox.Visibility = Visibility.Visible;
                        }
                        if (TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled.Contains(true))
                        {
                            trackpadSingleCell.CountsAndRefViewbox.Visibility = Visibility.Collapsed;
                            trackpadSingleCell.CountsText.Visibility = Visibility.Collapsed;
                            trackpadSingleCell.LTAText.Visibility = Visibility.Collapsed;
                            trackpadSingleCell.ATICompensationViewbox.Visibility = Visibility.Collapsed;
                            trackpadSingleCell.DeltaViewbox.Visibility = Visibility.Collapsed;
                            trackpadSingleCell.CustomStreamingOptionViewbox.Visibility = Visibility.Visible;
                        }

                        // Set after the bindings are created, so the cell's XAML bindings resolve
                        // against this cell's own model.
                        trackpadSingleCell.DataContext = trackpadCellModel;

                        cellBorder.BorderThickness = new Thickness(1);
                        TrackpadCanvasGrid.Children.Add(cellBorder);

                        if (!TrackpadModel.trackpadModel.SwitchXY)
                        {
                            // Keys use the displayed row then column: normally "i-j", and with
                            // SwitchXY swapped, so i=1, j=2 becomes "2-1".
                            TrackpadModel.trackpadModel.trackpadDict.Add(i + "-" + j, trackpadCellModel);
                        }
                        else
                        {
                            TrackpadModel.trackpadModel.trackpadDict.Add(j + "-" + i, trackpadCellModel);
                        }
                        spatialCounter++;
                    }
                }

                // Settings are enabled again once the grid is fully rebuilt;
                // StreamingOptionsChange turns them off while it reconfigures streaming.
                TrackpadModel.trackpadModel.TrackpadSettingsEnabled = true;

                if (TrackpadModel.trackpadModel.IsPXMFingerData)
                {
                    // Flips the canvas vertically around its center for the PXM format; the cell
                    // text is then flipped back by ApplyTransformToTextBlocks.
                    TrackpadCanvas.RenderTransform = new ScaleTransform(1, -1);
                    TrackpadCanvas.RenderTransformOrigin = new Point(0.5, 0.5);
                    ApplyTransformToTextBlocks(TrackpadCanvas);
                }

            });
        }

        private void ApplyTransformToTextBlocks(UIElement element)
        {
            // Walks grids, their borders, each cell's content grid, its viewboxes and their
            // stacked TextBlocks. It expects every Border found to hold a TrackpadSingleCell whose
            // Content is a Grid.
            foreach (var grid in CommonModule.CommonFunctions.FindVisualChildren<Grid>(element))
            {
                foreach (var border in CommonModule.CommonFunctions.FindVisualChildren<Border>(grid))
                {
                    foreach(var viewbox in CommonModule.CommonFunctions.FindVisualChildren<Viewbox>((border.Child as TrackpadSingleCell).Content as Grid))
                    {
                        foreach (var textBlock in CommonModule.CommonFunctions.FindVisualChildren<TextBlock>(viewbox.Child as StackPanel))
                        {
                            // A second vertical flip inside the flipped canvas cancels out, so
                            // numbers read upright while cell positions stay mirrored.
                            textBlock.RenderTransform = new ScaleTransform(1, -1);
                            textBlock.RenderTransformOrigin = new Point(0.5, 0.5); // Match the parent's transform origin
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// Handles control.
        /// </summary>
        public static void BindData(object Source, Control control, String propToBind, DependencyProperty propToBindTo)
        {
            // Binds a dependency property of a Control to a named path on an arbitrary source
            // object. Paths may hold indexers such as "FingerX[2]", and the binding mode is the
            // target property's default.
            var b = new Binding(propToBind)
            {
                Source = Source,
                Path = new PropertyPath(propToBind)
            };
            control.SetBinding(propToBindTo, b);
        }

        /// <summary>
        /// Handles TextBlock.
        /// </summary>
        public static void BindData(object Source, FrameworkElement control, String propToBind, DependencyProperty propToBindTo)
        {
            // Same binding as the Control overload, for non-Control elements such as TextBlock,
            // Border and StackPanel. Overload resolution picks the Control version for anything
            // derived from Control.
            var b = new Binding(propToBind)
            {
                Source = Source,
                Path = new PropertyPath(propToBind)
            };
            control.SetBinding(propToBindTo, b);
        }

        private void BindData2(object source, UIElement target, string path, DependencyProperty property)
        {
            Binding binding = new Binding(path)
            {
                Source = source,
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            // Explicitly one-way from source to target. BindingOperations works on any
            // DependencyObject, which is why a UIElement is enough here.
            System.Windows.Data.BindingOperations.SetBinding(target, property, binding);
        }

        /// <summary>
        /// Resets the finger lines that the user has drawn on the trackpad canvas to track finger movements.
        /// </summary>
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            // Removes the drawn finger trails, then puts back one circle marker per finger.
            // CircleMarkers must hold at least MaxAmountOfFingers entries.
            TrackpadModel.trackpadModel.FingerLinesCanvas.Children.Clear();
            for (int i = 0; i < TrackpadModel.trackpadModel.MaxAmountOfFingers; i++)
            {
                TrackpadModel.trackpadModel.FingerLinesCanvas.Children.Add(TrackpadModel.trackpadModel.CircleMarkers[i]);
            }
        }

        /// <summary>
        /// Rotates the trackpad canvas 90 degrees.
        /// </summary>
        private void RotateButton_Click(object sender, RoutedEventArgs e)
        {
            RotateTransform rotate = new RotateTransform();

            // Each click applies an absolute angle rather than adding to the last one. The counter
            // cycles 0→1→2→3→0, giving 90, 180, 270, then 360, which looks like no rotation,
            // before starting over.
            if (rotate_click_counter == 0)
            {
                rotate.Angle = 90;
                rotate.CenterX = TrackpadModel.trackpadModel.XResolution / 2;
                rotate.CenterY = TrackpadModel.trackpadModel.YResolution / 2;
                rotate_click_counter++;
            }
            else if (rotate_click_counter == 1)
            {
                rotate.Angle = 180;
                rotate.CenterX = TrackpadModel.trackpadModel.XResolution / 2;
                rotate.CenterY = TrackpadModel.trackpadModel.YResolution / 2;
                rotate_click_counter++;
            }
            else if (rotate_click_counter == 2)
            {
                rotate.Angle = 270;
                rotate.CenterX = TrackpadModel.trackpadModel.XResolution / 2;
                rotate.CenterY = TrackpadModel.trackpadModel.YResolution / 2;
                rotate_click_counter++;
            }
            else if (rotate_click_counter == 3)
            {
                rotate.Angle = 360;
                rotate.CenterX = TrackpadModel.trackpadModel.XResolution / 2;
                rotate.CenterY = TrackpadModel.trackpadModel.YResolution / 2;
                rotate_click_counter = 0;
            }

            // Replaces any earlier render transform on the canvas, including the PXM flip set in
            // DrawGrid.
            TrackpadCanvas.RenderTransform = rotate;
        }

        /// <summary>
        /// Shows or hides the bottom finger data panel.
        /// </summary>
        private void DetailShowButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between Visible and Collapsed; any other starting value is treated as hidden
            // and becomes Visible.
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
        /// Changes the streaming options of cells when changed.
        /// </summary>
        private void StreamingOptionsChange(object sender, RoutedEventArgs e)
        {
            // First, stop streaming to update the settings.
            DeviceWrapper currentDevice = DeviceDictionary.GetDevDict(1);
            // Works on the device registered under key 1. Settings are locked and the display
            // timer stopped first, so no frame is drawn while streaming is reconfigured.
            TrackpadModel.trackpadModel.TrackpadSettingsEnabled = false;
            TrackpadModel.trackpadModel.dt.Stop();

            // Tool types are matched by substring, so any type containing "ct" stops streaming
            // this way. A type containing "ds200" holds and clears its queue and replaces its
            // in-progress packet with a new Frame.
            if (currentDevice.TypeOfTool.ToLower().Contains("ct"))
            {
                DeviceDictionary.GetDevDict(1).StopStreaming();
            }
            if (currentDevice.TypeOfTool.ToLower().Contains("ds200"))
            {
                currentDevice.HoldStreamingQueue();
                currentDevice.ClearQueue();

                ((SerialComms)currentDevice.ds200).newPacket = new Frame();
            }


            // Reset streaming.

            int queuedCount = TrackpadModel.trackpadModel.TPCollection.Count;
            // The count is taken once before the loop, so frames enqueued during draining are not
            // chased. Each dequeued frame lands in the values field and is dropped.
            for (int i = 0; i < queuedCount; i++)
            {
                TrackpadModel.trackpadModel.TPCollection.TryDequeue(out values);
            }

            // Per-finger counters restart at zero for the new streaming configuration.
            for (int i = 0; i < TrackpadModel.trackpadModel.FingerCounter.Count; i++)
            {
                TrackpadModel.trackpadModel.FingerCounter[i] = 0;
            }

            // Order matters: variables are re-registered and logging updated while the ds200 queue
            // is still held. Only then is the queue released and streaming restarted, before the
            // settings and timer are turned back on.
            AddVariableStreamingClass.AddVariableStreaming();

            UpdateTrackpadLoggingClass.UpdateTrackpadLogging();

            if (currentDevice.TypeOfTool.ToLower().Contains("ds200"))
            {
                currentDevice.ReleaseStreamingQueue();
            }
            ReStartStreamingClass.ReStartStreaming();

            TrackpadModel.trackpadModel.TrackpadSettingsEnabled = true;
            TrackpadModel.trackpadModel.VariableStreamingDone = true;

            TrackpadModel.trackpadModel.dt.Start();

            // The XML is read again so that StreamSnap is saved to the session only when the chip
            // defines that attribute.
            XmlNode trackpadModNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");
            // In the loop below the streaming flags are tested as an else-if chain, so the first
            // enabled flag wins. DrawGrid instead lets later flags override earlier ones.
            var customNumb = 0;
            // Set visibility 
            foreach (TrackpadSingleCell cell in CommonModule.CommonFunctions.FindVisualChildren<TrackpadSingleCell>(TrackpadCanvasGrid))
            {
                // Enable Streaming Options 
                if (!TrackpadModel.trackpadModel.StreamTouchBitsEnabled)
                {
                    ((TrackpadCellModel)cell.DataContext).CellColor = System.Windows.Media.Brushes.Transparent;
                    // Values are saved to the session only when a session trackpad section
                    // exists.
                    if (Session.thisSession?.Trackpad != null) { Session.thisSession.Trackpad.StreamTouch = "false"; }
                }
                else
                {
                    // Session writes repeat for every cell with the same value, and happen only
                    // when a session trackpad section exists.
                    if (Session.thisSession?.Trackpad != null) { Session.thisSession.Trackpad.StreamTouch = "true"; }
                }
                // When touch or snap streaming is off, the cell's color is reset to transparent so
                // no stale status color stays visible.
                if (!TrackpadModel.trackpadModel.StreamSnapBitsEnabled)
                {
                    ((TrackpadCellModel)cell.DataContext).CellColor = System.Windows.Media.Brushes.Transparent;
                    // The snap choice is saved only when the XML defines StreamSnap and a session
                    // trackpad section exists.
                    if (trackpadModNode.Attributes["StreamSnap"] != null && Session.thisSession?.Trackpad != null)
                    {
                        Session.thisSession.Trackpad.StreamSnap = "false";
                    }
                }
                else
                {
                    if (trackpadModNode.Attributes["StreamSnap"] != null && Session.thisSession?.Trackpad != null)
                    {
                        Session.thisSession.Trackpad.StreamSnap = "true";
                    }
                }
                if (TrackpadModel.trackpadModel.StreamNoneEnabled)
                {
                    cell.CountsAndRefViewbox.Visibility = Visibility.Collapsed;
                    cell.CountsText.Visibility = Visibility.Collapsed;
                    cell.LTAText.Visibility = Visibility.Collapsed;
                    cell.ATICompensationViewbox.Visibility = Visibility.Collapsed;
                    cell.DeltaViewbox.Visibility = Visibility.Collapsed;
                    // Non-custom modes also collapse the custom viewbox, which DrawGrid never
                    // collapses itself.
                    cell.CustomStreamingOptionViewbox.Visibility = Visibility.Collapsed;
                    if (Session.thisSession?.Trackpad != null) { Session.thisSession.Trackpad.StreamingOption = "none"; }
                }
                else if (TrackpadModel.trackpadModel.StreamCountsEnabled)
                {
                    cell.CountsAndRefViewbox.Visibility = Visibility.Visible;
                    cell.CountsText.Visibility = Visibility.Visible;
                    cell.LTAText.Visibility = Visibility.Collapsed;
                    cell.ATICompensationViewbox.Visibility = Visibility.Collapsed;
                    cell.DeltaViewbox.Visibility = Visibility.Collapsed;
                    cell.CustomStreamingOptionViewbox.Visibility = Visibility.Collapsed;
                    if (Session.thisSession?.Trackpad != null) { Session.thisSession.Trackpad.StreamingOption = "counts"; }
                }
                else if (TrackpadModel.trackpadModel.StreamCountsAndRefEnabled)
                {
                    cell.CountsAndRefViewbox.Visibility = Visibility.Visible;
                    cell.CountsText.Visibility = Visibility.Visible;
                    cell.LTAText.Visibility = Visibility.Visible;
                    cell.ATICompensationViewbox.Visibility = Visibility.Collapsed;
                    cell.DeltaViewbox.Visibility = Visibility.Collapsed;
                    cell.CustomStreamingOptionViewbox.Visibility = Visibility.Collapsed;
                    if (Session.thisSession?.Trackpad != null) { Session.thisSession.Trackpad.StreamingOption = "countsandreferences"; }
                }
                else if (TrackpadModel.trackpadModel.StreamDeltasEnabled)
                {
                    cell.CountsAndRefViewbox.Visibility = Visibility.Collapsed;
                    cell.CountsText.Visibility = Visibility.Collapsed;
                    cell.LTAText.Visibility = Visibility.Collapsed;
                    cell.ATICompensationViewbox.Visibility = Visibility.Collapsed;
                    cell.DeltaViewbox.Visibility = Visibility.Visible;
                    cell.CustomStreamingOptionViewbox.Visibility = Visibility.Collapsed;
                    if (Session.thisSession?.Trackpad != null) { Session.thisSession.Trackpad.StreamingOption = "deltas"; }
                }
                else if (TrackpadModel.trackpadModel.StreamATICompensationEnabled)
                {
                    cell.CountsAndRefViewbox.Visibility = Visibility.Collapsed;
                    cell.CountsText.Visibility = Visibility.Collapsed;
                    cell.LTAText.Visibility = Visibility.Collapsed;
                    cell.ATICompensationViewbox.Visibility = Visibility.Visible;
                    cell.DeltaViewbox.Visibility = Visibility.Collapsed;
                    cell.CustomStreamingOptionViewbox.Visibility = Visibility.Collapsed;
                    if (Session.thisSession?.Trackpad != null) { Session.thisSession.Trackpad.StreamingOption = "aticompensation"; }
                }
                else if (TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled.Contains(true))
                {
                    cell.CountsAndRefViewbox.Visibility = Visibility.Collapsed;
                    cell.CountsText.Visibility = Visibility.Collapsed;
                    cell.LTAText.Visibility = Visibility.Collapsed;
                    cell.ATICompensationViewbox.Visibility = Visibility.Collapsed;
                    cell.DeltaViewbox.Visibility = Visibility.Collapsed;
                    cell.CustomStreamingOptionViewbox.Visibility = Visibility.Visible;
                    // The stored option name is built from customNumb, which increases each time a
                    // cell passes through this branch.
                    if (Session.thisSession?.Trackpad != null) { Session.thisSession.Trackpad.StreamingOption = $"custom_{customNumb}"; }

                    // Each custom option's panel becomes visible exactly when its enabled entry is
                    // true; the radio group keeps a single option checked.
                    for (int i = 0; i < TrackpadModel.trackpadModel.CustomStreamingOptionsVisibility.Count; i++)
                    {
                        if (TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled[i])
                        {
                            TrackpadModel.trackpadModel.CustomStreamingOptionsVisibility[i] = Visibility.Visible;
                        }
                        else
                        {
                            TrackpadModel.trackpadModel.CustomStreamingOptionsVisibility[i] = Visibility.Collapsed;
                        }
                    }
                    customNumb++;
                }
            }


        }

        /// <summary>
        /// Clears the finger lines drawn when the user uses the mouse button to click the trackpad canvas.
        /// </summary>
        private void TrackpadCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the canvas clears the finger trails the same way the Clear button does,
            // re-adding one circle marker per finger.
            TrackpadModel.trackpadModel.FingerLinesCanvas.Children.Clear();
            for (int i = 0; i < TrackpadModel.trackpadModel.MaxAmountOfFingers; i++)
            {
                TrackpadModel.trackpadModel.FingerLinesCanvas.Children.Add(TrackpadModel.trackpadModel.CircleMarkers[i]);
            }
        }

        /// <summary>
        /// Collapses or opens the trackpad panel.
        /// </summary>
        private void HideButton_Click(object sender, RoutedEventArgs e)
        {
            // Any positive width counts as shown and collapses to zero star; a zero width reopens
            // to 0.45 star.
            if (PanelColumn.Width.Value > 0)
            {
                PanelColumn.Width = new GridLength(0, GridUnitType.Star);
            }
            else
            {
                PanelColumn.Width = new GridLength(0.45, GridUnitType.Star);
            }
        }

        private void RxTxMappingButton_Click(object sender, RoutedEventArgs e)
        {
            // Shows the shared static window; the Closing handler keeps it alive so it can be
            // opened again at any time.
            RxTxMappingWindow.Closing += new CancelEventHandler(RxTxMappingWindow_Closing);
            RxTxMappingWindow.Show();
        }

        /// <summary>
        /// We use this to avoid the window from being closed, since the user has to be able to call the window again at any time.
        /// </summary>
        private void RxTxMappingWindow_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close and hiding the window keeps the Window object valid, since WPF
            // refuses to Show a window that has been closed.
            e.Cancel = true;
            RxTxMappingWindow.Hide();
        }

        /// <summary>
        /// Sets the LineThickness for lines drawn by the user on the trackpad canvas based on the 'value' that the user has set.
        /// </summary>
        private void IntegerUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The thickness is saved to the session only when the chip XML defines LineThickness.
            // It is also saved only when a session trackpad section exists.
            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad").Attributes["LineThickness"]?.Value != null) // Checks if the LineThickness has been set or not
            {
                // The thickness is saved as a string, and only when both the XML attribute and a
                // session trackpad section exist.
                if (Session.thisSession?.Trackpad != null)
                {
                    Session.thisSession.Trackpad.LineThickness = TrackpadModel.trackpadModel.XYLineThickness.ToString();
                }
            }
        }

        private void LineCheck_Click(object sender, RoutedEventArgs e)
        {
            // Line mode wins when both options are enabled. When neither is enabled, both label
            // visibilities keep their previous values.
            if (TrackpadModel.trackpadModel.LineCheckEnabled)
            {
                TrackpadModel.trackpadModel.LineLabelVisibility = Visibility.Visible;
                TrackpadModel.trackpadModel.MarkerLabelVisibility = Visibility.Collapsed;
            }
            else if (TrackpadModel.trackpadModel.MarkerCheckEnabled)
            {
                TrackpadModel.trackpadModel.MarkerLabelVisibility = Visibility.Visible;
                TrackpadModel.trackpadModel.LineLabelVisibility = Visibility.Collapsed;
            }
        }
    }
}
