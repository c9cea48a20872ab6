using CommonModule;
using CommonModule.XMLErrorMessages;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using TrackpadModule;

namespace TreeSettingsModule
{
    /// <summary>
    /// What the other modules take from the settings tree after a read (DecodeReadSettings): the
    /// settings that formulas use, the XY axis limits, the trackpad's size, resolution, finger
    /// count and Rx/Tx mapping, and the trackpad input grid's registers.
    /// </summary>
    public partial class TreeSettingsModel
    {
        /// <summary>Set by CheckTrackpadValues when what the trackpad streams changed.</summary>
        public bool IsVariableStreamingUpdateNeccesary { get; set; }

        /// <summary>Tree settings named by the Trackpad module's attributes (AmountOfRxs, MaxFingers, ...).</summary>
        public Dictionary<string, PropertyModel> TrackpadPropertyModels { get; } = new Dictionary<string, PropertyModel>();

        /// <summary>The Rx/Tx mapping settings, Rx entries first, then Tx.</summary>
        public List<PropertyModel> RxTxMappingPropertyModels { get; } = new List<PropertyModel>();

        private static readonly string[] TrackpadTreeAttributes = { "AmountOfRxs", "AmountOfTxs", "XResolution", "YResolution", "MaxFingers", "SwitchXYBit" };

        private static XmlNode TreeXmlNode => ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree");

        /// <summary>Whether the chip XML has the module (also as Name_n).</summary>
        public bool IsModuleAvailable(string moduleName)
        {
            XmlNode modules = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules");
            return modules != null && modules.ChildNodes.Cast<XmlNode>().Any(n => n.Name == moduleName || n.Name.StartsWith(moduleName + "_"));
        }

        /// <summary>Gives every setting path that a formula uses (SettingPathsForMath_Logging) its value.</summary>
        public void UpdateSettingsInSettingPathsForMath()
        {
            Dictionary<string, int> paths = ICModel.CurrentIC.SettingPathsForMath_Logging;
            foreach (string path in paths.Keys.ToList())
            {
                PropertyModel property = ByteDictionary.FindSetting(TreeXmlNode, path);
                if (property != null)
                {
                    paths[path] = ByteDictionary.SettingValue(property);
                }
            }
        }

        /// <summary>
        /// The Text modules of this version show streamed values only and hold no maximum that a
        /// tree setting could set, so a read leaves them as they are.
        /// </summary>
        public void CheckSliderMaxForTextModules()
        {
        }

        /// <summary>An XY module's XMin/XMax/YMin/YMax that name a tree setting take its value as axis limit.</summary>
        public void CheckXYMinMax()
        {
            foreach (XYModule.XYModel xy in XYModule.XYModule.XYModels)
            {
                if (xy.XYNode == null)
                {
                    continue;
                }
                if (TryGetTreeValue(xy.XYNode.Attributes["XMin"]?.Value, out int xMin)) xy.xaxis.Minimum = xMin;
                if (TryGetTreeValue(xy.XYNode.Attributes["XMax"]?.Value, out int xMax)) xy.xaxis.Maximum = xMax;
                if (TryGetTreeValue(xy.XYNode.Attributes["YMin"]?.Value, out int yMin)) xy.yaxis.Minimum = yMin;
                if (TryGetTreeValue(xy.XYNode.Attributes["YMax"]?.Value, out int yMax)) xy.yaxis.Maximum = yMax;
                xy.XYPlotModel.InvalidatePlot(false);
            }
        }

        /// <summary>
        /// Takes the trackpad's Rxs (columns), Txs (rows), resolution, finger count, XY switch and
        /// Rx/Tx mapping from the attributes of /IC/Modules/Trackpad (a number or a tree path),
        /// sizes the finger lists, and redraws the trackpad. A change of size, fingers or mapping
        /// changes what is streamed (IsVariableStreamingUpdateNeccesary).
        /// </summary>
        public void CheckTrackpadValues()
        {
            XmlNode trackpadNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");
            if (trackpadNode == null)
            {
                return;
            }
            TrackpadModel trackpad = TrackpadModel.trackpadModel;
            bool streamingChanged = false;

            int rows = TrackpadValue(trackpadNode, "AmountOfTxs", trackpad.AmountOfRows);
            int columns = TrackpadValue(trackpadNode, "AmountOfRxs", trackpad.AmountOfColumns);
            streamingChanged |= rows != trackpad.AmountOfRows || columns != trackpad.AmountOfColumns;
            trackpad.AmountOfRows = rows;
            trackpad.AmountOfColumns = columns;
            trackpad.AmountOfCells = rows * columns;
            trackpad.XResolution = TrackpadValue(trackpadNode, "XResolution", trackpad.XResolution);
            trackpad.YResolution = TrackpadValue(trackpadNode, "YResolution", trackpad.YResolution);
            // The canvas is the resolution fitted into the pane that SetupTrackpadModel measured,
            // aspect kept, so the 20-pixel ticks and markers keep their size on screen; before the
            // pane is laid out, the resolution itself.
            double scale = System.Math.Min(trackpad.TrackpadWidth / System.Math.Max(trackpad.XResolution, 1), trackpad.TrackpadHeight / System.Math.Max(trackpad.YResolution, 1));
            if (scale <= 0) scale = 1;
            trackpad.XResolutionScaled = trackpad.XResolution * scale;
            trackpad.YResolutionScaled = trackpad.YResolution * scale;
            if (trackpadNode.Attributes["SwitchXYBit"] != null)
            {
                trackpad.SwitchXY = TrackpadValue(trackpadNode, "SwitchXYBit", trackpad.SwitchXY ? 1 : 0) != 0;
            }

            int fingers = TrackpadValue(trackpadNode, "MaxFingers", trackpad.MaxAmountOfFingers);
            trackpad.MaxAmountOfFingers = fingers;
            if (fingers != trackpad.PrevMaxAmountOfFingers)
            {
                trackpad.PrevMaxAmountOfFingers = fingers;
                trackpad.MaxFingersChanged = true;
                SizeFingerLists(trackpad, fingers);
                streamingChanged = true;
            }

            if (trackpad.RxTxMappingAvailable)
            {
                if (RxTxMappingPropertyModels.Count == 0)
                {
                    SetupTrackpadPropertyModels();
                }
                List<int> mapping = RxTxMappingPropertyModels.Select(p => p.TreeSlider).ToList();
                if (!mapping.SequenceEqual(trackpad.PrevRxTxMapping))
                {
                    streamingChanged = true;
                    trackpad.PrevRxTxMapping = new ObservableCollection<int>(mapping);
                }
                trackpad.RxTxMapping = new ObservableCollection<int>(mapping);
                DrawRXTXClass.DrawRxTx();
            }

            IsVariableStreamingUpdateNeccesary = streamingChanged;
            DrawTPClass.DrawTrackpad();
        }

        /// <summary>Redraws the trackpad input grid, whose cells show the register values just read.</summary>
        public void UpdateGridFromByteDictionary()
        {
            if (TrackpadModel.trackpadModel.TrackpadInputGridNode != null)
            {
                DrawTPInputGridClass.DrawTPInputGrid();
            }
        }

        /// <summary>
        /// Finds the tree settings that the Trackpad module's attributes name, and the Rx/Tx
        /// mapping settings (the first setting of each byte under the RxTxMapping tree node).
        /// </summary>
        public void SetupTrackpadPropertyModels()
        {
            TrackpadPropertyModels.Clear();
            RxTxMappingPropertyModels.Clear();
            XmlNode trackpadNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");
            if (trackpadNode == null)
            {
                return;
            }
            foreach (string attribute in TrackpadTreeAttributes)
            {
                string value = trackpadNode.Attributes[attribute]?.Value;
                PropertyModel property = value != null && !int.TryParse(value, out _) ? ByteDictionary.FindSetting(TreeXmlNode, value) : null;
                if (property != null)
                {
                    TrackpadPropertyModels[attribute] = property;
                }
            }
            string mappingPath = trackpadNode.Attributes["RxTxMapping"]?.Value;
            XmlNode mappingNode = mappingPath != null ? TreeXmlNode.SelectSingleNode(mappingPath) : null;
            if (mappingNode != null)
            {
                foreach (XmlNode byteNode in mappingNode.ChildNodes)
                {
                    XmlNode setting = byteNode.FirstChild;
                    PropertyModel property = setting != null ? ByteDictionary.FindSetting(TreeXmlNode, mappingNode.Name + "/" + byteNode.Name + "/" + setting.Name) : null;
                    if (property != null)
                    {
                        RxTxMappingPropertyModels.Add(property);
                    }
                }
            }
        }

        /// <summary>
        /// Gives each register of the trackpad input grid (the PopUpSettings CustomDialog
        /// "TrackpadInputGrid") its settings and cell controls. An "int" entry has one value per
        /// channel (MaxChannels), AmountOfBytesPerChannel bytes each, bits BitIndex; its cells are
        /// keyed by channel ("0", "1", ...) and their Tag is the channel's byte. A "bool" entry has
        /// one bit per Rx in AmountOfBytesPerTx bytes per Tx; its cells are keyed "tx-rx". The
        /// registers are the bytes of the tree block at the entry's StartAddress, so they are read,
        /// written and exported with the tree.
        /// </summary>
        public void AddTrackpadInputGridToTree()
        {
            TrackpadModel trackpad = TrackpadModel.trackpadModel;
            TrackpadInputGridDictionary.Clear();
            XmlNode gridNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectNodes("//CustomDialog").Cast<XmlNode>()
                .FirstOrDefault(n => n.Attributes["Name"]?.Value.ToLower() == "trackpadinputgrid");
            trackpad.TrackpadInputGridNode = gridNode;
            if (gridNode == null || !XMLValidator.IsTrackpadInputGridValid(gridNode, false))
            {
                trackpad.TrackpadInputGridNode = null;
                return;
            }
            int maxChannels = int.Parse(gridNode.Attributes["MaxChannels"].Value);
            int maxTxs = int.Parse(gridNode.Attributes["MaxTxs"].Value);
            int maxRxs = int.Parse(gridNode.Attributes["MaxRxs"].Value);

            foreach (XmlNode entry in gridNode.ChildNodes)
            {
                string start = entry.Attributes["StartAddress"].Value;
                if (!TreeXmlNode.ChildNodes.Cast<XmlNode>().Any(block => block.Attributes?["StartAddress"]?.Value.ToLower() == start.ToLower()))
                {
                    XMLValidator.AddMessage("ERROR", "PopUpSettings", start, entry.Name, "'Trackpad Input Grid': no Tree memory block has 'StartAddress' '" + start + "'.");
                    continue;
                }
                // The keys the read and the write use for the block's bytes ("0x40_3").
                string key0 = "0x" + start.Split('x')[1] + "_";
                Dictionary<string, UIElement> cells = new Dictionary<string, UIElement>();

                if (entry.Attributes["DataType"].Value.ToLower() == "bool")
                {
                    int bytesPerTx = int.Parse(entry.Attributes["AmountOfBytesPerTx"].Value);
                    for (int tx = 0; tx < maxTxs; tx++)
                    {
                        for (int rx = 0; rx < maxRxs && rx < bytesPerTx * 8; rx++)
                        {
                            string key = tx + "-" + rx;
                            PropertyModel bit = new PropertyModel { Name = entry.Name + key, PropertyName = entry.Name + key, TypeOfControl = "TreeCheck", Index = rx % 8 };
                            GridByte(key0, tx * bytesPerTx + rx / 8, entry.Name).Properties.Add(bit);
                            CheckBox cell = new CheckBox();
                            CommonFunctions.BindData(bit, cell, "TreeCheck", ToggleButton.IsCheckedProperty);
                            cells[key] = cell;
                        }
                    }
                }
                else
                {
                    string[] bits = entry.Attributes["BitIndex"].Value.Split('-');
                    int first = int.Parse(bits[0]);
                    int last = int.Parse(bits[bits.Length - 1]);
                    int bytesPerChannel = int.TryParse(entry.Attributes["AmountOfBytesPerChannel"]?.Value, out int perChannel) ? perChannel : (last > 7 ? 2 : 1);
                    for (int channel = 0; channel < maxChannels; channel++)
                    {
                        string key = channel.ToString();
                        int byteIndex = channel * bytesPerChannel;
                        PropertyModel value = new PropertyModel { Name = entry.Name + key, PropertyName = entry.Name + key };
                        if (last <= 7 || first > 7)
                        {
                            // The field lies in one byte of the channel.
                            byteIndex += first > 7 ? 1 : 0;
                            value.TypeOfControl = "TreeSlider";
                            value.StartIndex = first % 8;
                            value.EndIndex = last % 8;
                            GridByte(key0, byteIndex, entry.Name).Properties.Add(value);
                        }
                        else
                        {
                            // Bits first..7 of the first byte are the low bits, bits 0..last-8 of the next byte the rest.
                            value.TypeOfControl = "MultiByteProperty_0";
                            value.StartIndex = first;
                            value.EndIndex = 7;
                            value.MultiByteStartIndex = 0;
                            value.MultiByteEndIndex = 7 - first;
                            value.OtherAddress = key0 + (byteIndex + 1);
                            PropertyModel high = new PropertyModel
                            {
                                Name = value.Name, PropertyName = value.PropertyName, TypeOfControl = "MultiByteProperty_1",
                                StartIndex = 0, EndIndex = last - 8, MultiByteStartIndex = 8 - first, MultiByteEndIndex = last - first,
                                OtherAddress = key0 + byteIndex
                            };
                            GridByte(key0, byteIndex, entry.Name).Properties.Add(value);
                            GridByte(key0, byteIndex + 1, entry.Name).Properties.Add(high);
                        }
                        TextBlock cell = new TextBlock { Tag = byteIndex };
                        CommonFunctions.BindData(value, cell, "TreeSlider", TextBlock.TextProperty);
                        cells[key] = cell;
                    }
                }
                TrackpadInputGridDictionary[entry.Name] = cells;
            }
        }

        /// <summary>The register at key0 + index, added to the map when the tree gave the block no byte nodes.</summary>
        private static ByteModel GridByte(string key0, int index, string name)
        {
            ByteModel register = ByteDictionary.GetByte(key0 + index);
            if (register == null)
            {
                register = new ByteModel { Name = name + "_" + index };
                ByteDictionary.SetByte(key0 + index, register);
            }
            return register;
        }

        /// <summary>A Trackpad attribute's value: a number, or the value of the tree setting it names.</summary>
        private int TrackpadValue(XmlNode trackpadNode, string attribute, int fallback)
        {
            if (TrackpadPropertyModels.TryGetValue(attribute, out PropertyModel property))
            {
                return ByteDictionary.SettingValue(property);
            }
            return TryGetTreeValue(trackpadNode.Attributes[attribute]?.Value, out int value) ? value : fallback;
        }

        /// <summary>A number, or the value of the tree setting that the text names.</summary>
        private bool TryGetTreeValue(string numberOrPath, out int value)
        {
            value = 0;
            if (string.IsNullOrEmpty(numberOrPath))
            {
                return false;
            }
            if (int.TryParse(numberOrPath, out value))
            {
                return true;
            }
            PropertyModel property = ByteDictionary.FindSetting(TreeXmlNode, numberOrPath);
            if (property == null)
            {
                return false;
            }
            value = ByteDictionary.SettingValue(property);
            return true;
        }

        /// <summary>At least one entry per finger in each list that the trackpad's frame decoding and finger panels index.</summary>
        private static void SizeFingerLists(TrackpadModel trackpad, int fingers)
        {
            void Size<T>(IList<T> list, System.Func<int, T> create)
            {
                // Entries past the finger count stay: the lists must be at least this long, and
                // the line colours may be the chip XML's own.
                while (list.Count < fingers) list.Add(create(list.Count));
            }
            Size(trackpad.FingerX, _ => 0);
            Size(trackpad.FingerY, _ => 0);
            Size(trackpad.FingerTouchStrength, _ => 0);
            Size(trackpad.FingerArea, _ => 0);
            Size(trackpad.FingerID, _ => 0);
            Size(trackpad.FingerActivityColor, _ => (Brush)Brushes.Transparent);
            Size(trackpad.PrevFingerX, _ => 0.0);
            Size(trackpad.PrevFingerY, _ => 0.0);
            Size(trackpad.FingerCounter, _ => 0);
            Size(trackpad.CurrentTouchStrengths, _ => 0);
            Size(trackpad.PrevTouchStrengths, _ => 0);
            Size(trackpad.XYLineColor, i => Colors.Black);
            Size(trackpad.CircleMarkers, i => new Ellipse
            {
                Width = trackpad.XYMarkerSize,
                Height = trackpad.XYMarkerSize,
                Fill = new SolidColorBrush(trackpad.XYLineColor[i])
            });
            Size(trackpad.WheelOutput, _ => 0);
            Size(trackpad.Angle, _ => 0.0);
            Size(trackpad.WheelFingerTouchStrength, _ => 0);
            Size(trackpad.WheelFingerArea, _ => 0);
            Size(trackpad.WheelFingerActivityColor, _ => (Brush)Brushes.Transparent);
            Size(trackpad.WheelXYLineColor, _ => Colors.Black);
            Size(trackpad.CircleTick, _ => new Ellipse());
            Size(trackpad.tickadded, _ => false);
        }
    }
}
