/*
 * Decodes byte packets from a trackpad stream into per-cell values, touch and snap states, finger
 * traces and wheel ticks on WPF canvases, and checks the Trackpad node of the IC XML.
 * StartTrackpad starts a DispatcherTimer whose Dt_Tick drains TPCollection and locates each data
 * section in a packet, either packed back to back in a fixed order or at configured start indices.
 * It drops packets of the wrong length, writes only the last packet of each batch into
 * trackpadDict cells, and draws finger and wheel data for every packet. CalculateValue, GetInteger
 * and CreateCompositeInt turn byte and bit ranges into integers. StopTrackpad halts the timer and
 * resets the canvases.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml;
using Xceed.Wpf.Toolkit;
using CommonModule;
using CommonModule.XMLErrorMessages;

namespace TrackpadModule
{
    /// <summary>
    /// Serves as both settings store and view model. The notifying properties raise PropertyChanged
    /// only when a whole value or collection is replaced; edits to items inside an
    /// ObservableCollection raise its CollectionChanged instead. Dt_Tick reads many values through
    /// the static trackpadModel instance and others through this, so decoding expects to run on
    /// that shared instance. Per-finger collections such as FingerX, FingerCounter, PrevFingerX,
    /// CircleMarkers and FingerActivityColor are indexed by finger number and must already hold
    /// MaxAmountOfFingers entries before packets arrive.
    /// </summary>
    public class TrackpadModel:INotifyPropertyChanged
    {
        //Controller
        /// <summary>
        /// the input grid node defined in the XML
        /// </summary>
        public XmlNode TrackpadInputGridNode { get; set; }

        /// <summary>
        /// list of lists of XmlNodes, each list containing the 30 input grid nodes per Rx-Tx combination defined in the XML in case of multiple supported screens
        /// </summary>
        public List<List<XmlNode>> TrackpadInputGridNodes { get; set; } = new List<List<XmlNode>>();
        
        /// <summary>
        /// all finger properties, in case min and max were displayed on top
        /// </summary>
        public List<string> HiddenOptions = new List<string>();
        
        /// <summary>
        /// the finger properties defined in new finger structure
        /// </summary>
        public List<CustomFingerDataProperty> CustomFingerDataProperties { get; set; } = new List<CustomFingerDataProperty>();
        
        //Model
        /// <summary>
        /// indicates whether the new finger data structure with the use of the XMLBITS nodes was defined for this particular project
        /// </summary>
        public bool IsCustomFingerDataDefined { get; set; }

        /// <summary>
        /// the finger properties defined in new finger structure, in lists per finger
        /// </summary>
        public List<List<CustomFingerDataProperty>> AllCustomFingerData { get; set; } = new List<List<CustomFingerDataProperty>>();

        /// <summary>
        /// the amount of bytes for each finger stream
        /// </summary>
        public int AmountOfBytesPerFinger { get; set; }

        /// <summary>
        /// Raised by OnPropertyChanged, with each setter passing its property name as a string
        /// literal. Renaming a property means changing that literal too, or bindings stop updating.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<int> PrevRxTxMapping = new ObservableCollection<int>();

        /// <summary>
        /// Backing store for RxTxMapping. Replacing the collection through the setter notifies
        /// bindings; adding or changing items only raises the collection's own change events.
        /// </summary>
        private ObservableCollection<int> _rxtxmapping = new ObservableCollection<int>();

        /// <summary>
        /// stores the rxtxmapping
        /// </summary>
        public ObservableCollection<int> RxTxMapping
        {
            get { return _rxtxmapping; }
            set
            {
                _rxtxmapping = value;
                this.OnPropertyChanged("RxTxMapping");
            }
        }

        /// <summary>
        /// Gate for all decoding. While it is false, Dt_Tick does not touch the queue, so packets
        /// keep piling up in TPCollection until it is true again. Each per-section write inside the
        /// tick checks it again.
        /// </summary>
        public bool VariableStreamingDone = true;

        /// <summary>
        /// Chooses the key order into trackpadDict. False looks cells up as "row-column"; true, the
        /// default, looks them up as "column-row", which shows the same stream transposed. Every
        /// key built this way must exist in trackpadDict, or the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        public bool SwitchXY = true;
        
        /// <summary>
        /// the up down containers of the rx tx mapping in the trackpad settings
        /// </summary>
        public List<IntegerUpDown> RxTxMappingUpDowns { get; set; }

        /// <summary>
        /// stores the streaming address of the rxtxmapping
        /// </summary>
        public string RxTxMappingAddress{ get; set; }
        
        /// <summary>
        /// stores the resolution of the mouse wheel
        /// </summary>
        public int WheelResolution { get; set; }

        /// <summary>
        /// stores the selected angle offset
        /// </summary>
        public int WheelAngleOffset = 0;

        /// <summary>
        /// Raw coordinate range for X. Finger X values are divided by it and multiplied by
        /// XResolutionScaled to get canvas pixels. The wheel Angle is raw output divided by it,
        /// times 360. When it is 0 during line drawing, Dt_Tick sets it to 1 through the property,
        /// which also raises PropertyChanged.
        /// </summary>
        private int _xresolution;
        
        /// <summary>
        /// stores the x resolution
        /// </summary>
        public int XResolution
        {
            get { return _xresolution; }
            set
            {
                _xresolution = value;
                this.OnPropertyChanged("XResolution");
            }
        }

        /// <summary>
        /// Raw coordinate range for Y, the divisor for finger Y values. Like XResolution, Dt_Tick
        /// replaces 0 with 1 before drawing trace segments.
        /// </summary>
        private int _yresolution;
        
        /// <summary>
        /// stores the y resolution
        /// </summary>
        public int YResolution
        {
            get { return _yresolution; }
            set
            {
                _yresolution = value;
                this.OnPropertyChanged("YResolution");
            }
        }

        /// <summary>
        /// Canvas width in pixels that a raw X equal to XResolution maps to. For example,
        /// XResolution 1000, XResolutionScaled 500 and raw X 400 give 400 / 1000 * 500 = 200
        /// pixels. Half of it is the horizontal radius of the wheel tick circle.
        /// </summary>
        private double _xresolutionscaled;

        /// <summary>
        /// stores the scaled x resolution
        /// </summary>
        public double XResolutionScaled
        {
            get { return _xresolutionscaled; }
            set
            {
                _xresolutionscaled = value;
                this.OnPropertyChanged("XResolutionScaled");
            }
        }

        /// <summary>
        /// Vertical counterpart of XResolutionScaled: raw Y / YResolution * YResolutionScaled gives
        /// the canvas Y, and half of it is the vertical radius of the wheel circle. Canvas Y grows
        /// downward, so a larger raw Y is drawn lower.
        /// </summary>
        private double _yresolutionscaled;
        
        /// <summary>
        /// stores the scaled y resolution
        /// </summary>
        public double YResolutionScaled
        {
            get { return _yresolutionscaled; }
            set
            {
                _yresolutionscaled = value;
                this.OnPropertyChanged("YResolutionScaled");
            }
        }
        
        /// <summary>
        /// stores the index where the count values start
        /// </summary>
        public int CountValuesStartIndex { get; set; }
        
        /// <summary>
        /// stores the index where the reference values start
        /// </summary>
        public int ReferenceValuesStartIndex { get; set; }

        /// <summary>
        /// stores the index where the delta bits start
        /// </summary>
        public int DeltaValuesStartIndex { get; set; }

        /// <summary>
        /// stores the index where the ati compensation bits start
        /// </summary>
        public int ATICompensationValuesStartIndex { get; set; }
        
        /// <summary>
        /// stores the index where the touchstatus bits start
        /// </summary>
        public int TouchStatusStartIndex { get; set; }
        
        /// <summary>
        /// stores the index where the snapstatus bits start
        /// </summary>
        public int SnapStatusStartIndex { get; set; }

        /// <summary>
        /// stores the index where the RelativeXY values start
        /// </summary>
        public int RelativeXYStartIndex { get; set; }

        /// <summary>
        /// stores the index where the finger x,y,ts and area bytes start
        /// </summary>
        public int FingerStartIndex { get; set; }

        /// <summary>
        /// stores the indices where the custom streaming options start
        /// </summary>
        public List<int> CustomStreamingOptionStartIndices { get; set; }

        private double _trackpadheight;
        
        /// <summary>
        /// stores the height of the trackpad UI
        /// </summary>
        public double TrackpadHeight
        {
            get { return _trackpadheight; }
            set
            {
                _trackpadheight = value;
                this.OnPropertyChanged("TrackpadHeight");
            }
        }

        private double _trackpadwidth;
        
        /// <summary>
        /// stores the width of the trackpad UI
        /// </summary>
        public double TrackpadWidth
        {
            get { return _trackpadwidth; }
            set
            {
                _trackpadwidth = value;
                this.OnPropertyChanged("TrackpadWidth");
            }
        }

        /// <summary>
        /// Set only from the last packet of a batch, from two bytes read as a signed 16-bit value,
        /// so it ranges from -32768 to 32767.
        /// </summary>
        private int _relativex;
        
        /// <summary>
        /// stores the streamed value for the relative X
        /// </summary>
        public int RelativeX
        {
            get { return _relativex; }
            set
            {
                _relativex = value;
                this.OnPropertyChanged("RelativeX");
            }
        }

        /// <summary>
        /// Read from the two bytes right after RelativeX and handled the same way: signed 16-bit,
        /// last packet of the batch only.
        /// </summary>
        private int _relativey;
        
        /// <summary>
        /// stores the streamed value for the relative Y
        /// </summary>
        public int RelativeY
        {
            get { return _relativey; }
            set
            {
                _relativey = value;
                this.OnPropertyChanged("RelativeY");
            }
        }

        private ObservableCollection<string> _customstreamingoptionstartaddresses;
        
        /// <summary>
        /// stores the addresses of the custom streaming options
        /// </summary>
        public ObservableCollection<string> CustomStreamingOptionsStartAddresses
        {
            get { return _customstreamingoptionstartaddresses; }
            set
            {
                _customstreamingoptionstartaddresses = value;
                this.OnPropertyChanged("CustomStreamingOptionsStartAddresses");
            }
        }
        
        /// <summary>
        /// The Stream*Enabled flags tell Dt_Tick which sections each packet carries. In packed
        /// layout every enabled flag adds its section's size to the expected packet length. A flag
        /// that does not match what the device streams makes every packet fail the length check,
        /// and nothing is displayed.
        /// </summary>
        private bool _streamnoneenabled;
        
        /// <summary>
        /// stores whether stream none is enabled
        /// </summary>
        public bool StreamNoneEnabled
        {
            get { return _streamnoneenabled; }
            set
            {
                _streamnoneenabled = value;
                this.OnPropertyChanged("StreamNoneEnabled");
            }
        }

        /// <summary>
        /// When set, two bytes per cell are read into each cell's Counts as unsigned values. The
        /// counts block also exists when StreamCountsAndRefEnabled is set.
        /// </summary>
        private bool _streamcountsenabled;
        
        /// <summary>
        /// stores whether streaming counts is enabled
        /// </summary>
        public bool StreamCountsEnabled
        {
            get { return _streamcountsenabled; }
            set
            {
                _streamcountsenabled = value;
                this.OnPropertyChanged("StreamCountsEnabled");
            }
        }
        
        /// <summary>
        /// Enabling counts and references also reserves a counts block, because the counts section
        /// is taken when either this flag or StreamCountsEnabled is set. The reference block
        /// follows it.
        /// </summary>
        private bool _streamcountandrefsenabled;
        
        /// <summary>
        /// stores whether streaming counts and references is enabled
        /// </summary>
        public bool StreamCountsAndRefEnabled
        {
            get { return _streamcountandrefsenabled; }
            set
            {
                _streamcountandrefsenabled = value;
                this.OnPropertyChanged("StreamCountsAndRefEnabled");
            }
        }

        /// <summary>
        /// When set, a delta block of two bytes per cell is reserved after counts and references,
        /// and its values are read as signed.
        /// </summary>
        private bool _streamdeltasenabled;
        
        /// <summary>
        /// stores whether streaming deltas is enabled
        /// </summary>
        public bool StreamDeltasEnabled
        {
            get { return _streamdeltasenabled; }
            set
            {
                _streamdeltasenabled = value;
                this.OnPropertyChanged("StreamDeltasEnabled");
            }
        }

        /// <summary>
        /// When set, an ATI compensation block of two bytes per cell follows the delta block and is
        /// read unsigned.
        /// </summary>
        private bool _streamaticompensationenabled;
        
        /// <summary>
        /// stores whether streaming ati compensation is enabled
        /// </summary>
        public bool StreamATICompensationEnabled
        {
            get { return _streamaticompensationenabled; }
            set
            {
                _streamaticompensationenabled = value;
                this.OnPropertyChanged("StreamATICompensationEnabled");
            }
        }
        
        /// <summary>
        /// When set, a touch bitmap with one flag per cell is decoded. Its layout depends on Is2D,
        /// IsTouch2D, IsPXMFingerData and IsBigEndian.
        /// </summary>
        private bool _streamtouchbitsenabled;
        
        /// <summary>
        /// stores whether streaming touch bits is enabled
        /// </summary>
        public bool StreamTouchBitsEnabled
        {
            get { return _streamtouchbitsenabled; }
            set
            {
                _streamtouchbitsenabled = value;
                this.OnPropertyChanged("StreamTouchBitsEnabled");
            }
        }
        
        /// <summary>
        /// When set, a snap bitmap follows the touch bitmap. Snap flags color cells and override
        /// the touch color while both are set.
        /// </summary>
        private bool _streamsnapbitsenabled;
        
        /// <summary>
        /// stores whether streaming snap bits is enabled
        /// </summary>
        public bool StreamSnapBitsEnabled
        {
            get { return _streamsnapbitsenabled; }
            set
            {
                _streamsnapbitsenabled = value;
                this.OnPropertyChanged("StreamSnapBitsEnabled");
            }
        }

        /// <summary>
        /// lists the names of the custom streaming options
        /// </summary>
        public List<string> CustomStreamingOptionNames = new List<string>();
        
        /// <summary>
        /// contains the bit indices of the custom streaming options
        /// </summary>
        public List<string> CustomStreamingOptionBitIndices = new List<string>();
        
        /// <summary>
        /// contains the amounts of bytes of each of the custom streaming options
        /// </summary>
        public List<int> CustomStreamingOptionAmountsOfBytes = new List<int>();

        /// <summary>
        /// Only the first true entry is decoded, found with IndexOf(true); later true entries are
        /// ignored. That position also indexes CustomStreamingOptionAmountsOfBytes,
        /// CustomStreamingOptionStartIndices and CustomStreamingOptionBitIndices. These lists and
        /// every cell's CustomStreamingValues must therefore line up entry by entry.
        /// </summary>
        private ObservableCollection<bool> _customstreamingoptionsenabled = new ObservableCollection<bool>();
        
        /// <summary>
        /// contains whether each of the custom streaming options enabled
        /// </summary>
        public ObservableCollection<bool> CustomStreamingOptionsEnabled
        {
            get { return _customstreamingoptionsenabled; }
            set
            {
                _customstreamingoptionsenabled = value;
                this.OnPropertyChanged("CustomStreamingOptionsEnabled");
            }
        }

        /// <summary>
        /// Cleared by StopTrackpad when streaming stops.
        /// </summary>
        private bool _trackpadsettingsenabled;
        
        /// <summary>
        /// stores whether the trackpad settings are enabled
        /// </summary>
        public bool TrackpadSettingsEnabled
        {
            get { return _trackpadsettingsenabled; }
            set
            {
                _trackpadsettingsenabled = value;
                this.OnPropertyChanged("TrackpadSettingsEnabled");
            }
        }
        
        /// <summary>
        /// stores the index index of where the streaming of the finger area values start in byte stream
        /// </summary>
        public int fingerstreamingindex;

        /// <summary>
        /// stores the index index of where the streaming of the circular finger data values start in byte stream
        /// </summary>
        public int circularfingerstreamingindex;

        /// <summary>
        /// Selects the packet layout. When false, sections are packed back to back in a fixed
        /// order, and their summed sizes must equal the packet length. When true, each section
        /// starts at its configured *StartIndex property and no length check is made. Finger IDs
        /// and wheel data still use the running offset in both modes.
        /// </summary>
        public bool IsIndexUsed;

        /// <summary>
        /// stores the start indices of the finger streaming data per finger
        /// </summary>
        public List<int> FingerStartIndices { get; set; } = new List<int>();
        
        /// <summary>
        /// stores the finger colors
        /// </summary>
        public List<Brush> FingerBrushes = new List<Brush>() { Brushes.Green, Brushes.Orange };

        private ObservableCollection<Visibility> _customstreamingoptionsvisibility = new ObservableCollection<Visibility>();
        
        /// <summary>
        /// contains the visibilities of the different custom streaming options
        /// </summary>
        public ObservableCollection<Visibility> CustomStreamingOptionsVisibility
        {
            get { return _customstreamingoptionsvisibility; }
            set
            {
                _customstreamingoptionsvisibility = value;
                this.OnPropertyChanged("CustomStreamingOptionsVisibility");
            }
        }

        /// <summary>
        /// lists the available finger data
        /// </summary>
        public List<string> FingerDataAvailable = new List<string>();
        
        /// <summary>
        /// boolean indicating the availability of any finger data
        /// </summary>
        public bool AnyFingerDataAvailable= true;

        /// <summary>
        /// DispatcherTimer running the trackpad at the refreshrate
        /// </summary>
        public DispatcherTimer dt= new DispatcherTimer();
        
        public DispatcherTimer dt_finger1= new DispatcherTimer();

        /// <summary>
        /// concurrent queue storing the junks of data packets to process
        /// </summary>
        public ConcurrentQueue<List<byte>> TPCollection = new ConcurrentQueue<List<byte>>();

        /// <summary>
        /// Stroke thickness in pixels, read when each trace Line is created. A change affects only
        /// segments drawn afterwards.
        /// </summary>
        private int _xylinethickness = 3;
        
        /// <summary>
        /// the xy line thickness of the line measurement
        /// </summary>
        public int XYLineThickness {
            get {
                return _xylinethickness;
            }
            set {
                _xylinethickness = value;
                this.OnPropertyChanged("XYLineThickness");
            }
        }
        
        /// <summary>
        /// Marker ellipses get a diameter of five times this value and a stroke of this value, so
        /// the default 0 gives zero-sized markers. With 3, the diameter is 15 and the marker is
        /// shifted by 15 / 2 = 7 (integer division) to center it.
        /// </summary>
        private int _xymarkersize;
        
        /// <summary>
        /// the line marker size of the marker measurement
        /// </summary>
        public int XYMarkerSize
        {
            get { return _xymarkersize; }
            set
            {
                _xymarkersize = value;
                this.OnPropertyChanged("XYMarkerSize");
            }
        }
        
        /// <summary>
        /// Trace and marker colors, indexed by finger number. The ten defaults equal the MaxFingers
        /// limit that ValidateXMLVariables checks.
        /// </summary>
        private ObservableCollection<System.Windows.Media.Color> _xylinecolor = new ObservableCollection<System.Windows.Media.Color>() {Colors.DarkOrange, Colors.DarkGreen, Colors.DarkBlue, Colors.DarkRed, Colors.Pink, Colors.Purple, Colors.Maroon, Colors.Aqua, Colors.GreenYellow, Colors.Brown};
        
        /// <summary>
        /// colors of the xy lines in the trackpad module
        /// </summary>
        public ObservableCollection<System.Windows.Media.Color> XYLineColor
        {
            get { return _xylinecolor; }
            set
            {
                _xylinecolor = value;
                this.OnPropertyChanged("XYLineColor");
            }
        }

        //Trackpad interaction canvas objects storage
        private ObservableCollection<Ellipse> _circlemarkers = new ObservableCollection<Ellipse>();
        
        /// <summary>
        /// the finger circle markers in the trackpad module
        /// </summary>
        public ObservableCollection<Ellipse> CircleMarkers
        {
            get { return _circlemarkers; }
            set
            {
                _circlemarkers = value;
                this.OnPropertyChanged("CircleMarkers");
            }
        }

        /// <summary>
        /// Decoded X per finger, written by index, so it must be pre-filled with one entry per
        /// finger. In PXM mode the decoded values are read back from here to decide whether each
        /// finger is active.
        /// </summary>
        private ObservableCollection<int> _fingerx = new ObservableCollection<int>();
        
        public ObservableCollection<int> FingerX
        {
            get { return _fingerx; }
            set
            {
                _fingerx = value;
                this.OnPropertyChanged("FingerX");
            }
        }

        private ObservableCollection<int> _fingery = new ObservableCollection<int>();
        
        public ObservableCollection<int> FingerY
        {
            get { return _fingery; }
            set
            {
                _fingery = value;
                this.OnPropertyChanged("FingerY");
            }
        }

        /// <summary>
        /// Decoded touch strength per finger, indexed the same way as FingerX.
        /// </summary>
        private ObservableCollection<int> _fingertouchstrength = new ObservableCollection<int>();
        
        public ObservableCollection<int> FingerTouchStrength
        {
            get { return _fingertouchstrength; }
            set
            {
                _fingertouchstrength = value;
                this.OnPropertyChanged("FingerTouchStrength");
            }
        }

        /// <summary>
        /// Decoded area per finger. It is written only by the plain finger layout and only when
        /// AreaAvailable is set.
        /// </summary>
        private ObservableCollection<int> _fingerarea = new ObservableCollection<int>();
        
        public ObservableCollection<int> FingerArea
        {
            get { return _fingerarea; }
            set
            {
                _fingerarea = value;
                this.OnPropertyChanged("FingerArea");
            }
        }

        /// <summary>
        /// Written on every decoded packet: LightGreen marks an active finger and Transparent an
        /// inactive one.
        /// </summary>
        private ObservableCollection<Brush> _fingeractivitycolor = new ObservableCollection<Brush>();
        
        public ObservableCollection<Brush> FingerActivityColor
        {
            get { return _fingeractivitycolor; }
            set
            {
                _fingeractivitycolor = value;
                this.OnPropertyChanged("FingerActivityColor");
            }
        }

        /// <summary>
        /// One raw byte per finger, copied from the finger ID section of the batch's last packet.
        /// </summary>
        private ObservableCollection<int> _fingerid = new ObservableCollection<int>();
        
        public ObservableCollection<int> FingerID
        {
            get { return _fingerid; }
            set
            {
                _fingerid = value;
                this.OnPropertyChanged("FingerID");
            }
        }

        //used in calculation of the line drawing
        public List<double> PrevFingerX { get; set; } = new List<double>();

        /// <summary>
        /// Previous Y per finger, in raw units. Together with PrevFingerX it is the start point of
        /// the next trace segment.
        /// </summary>
        public List<double> PrevFingerY { get; set; } = new List<double>();
        
        /// <summary>
        /// Per-finger trace state. A value of 0 means the next active packet only records a start
        /// point; any other value means a segment is drawn from the stored point. It is reset to 0
        /// whenever the finger goes inactive, so separate touches are never joined by a line.
        /// </summary>
        public List<int> FingerCounter { get; set; } = new List<int>();

        /// <summary>
        /// Starts empty and horizontally centered; StopTrackpad clears its children.
        /// </summary>
        public StackPanel FingerDataStackPanel { get; set; } = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Center

        };
        
        /// <summary>
        /// stores the current touchstrengths of the fingers, towards the end of a batch of finger touchstrengths to determine synchronity
        /// </summary>
        public List<int> CurrentTouchStrengths = new List<int>();
        
        /// <summary>
        /// stores the current touchstrengths of the fingers, towards the start of a batch of finger touchstrengths to determine synchronity
        /// </summary>
        public List<int> PrevTouchStrengths = new List<int>();

        /// <summary>
        /// Tick fill colors for the circular display, indexed by wheel finger number like
        /// XYLineColor.
        /// </summary>
        private ObservableCollection<Color> _wheelxylinecolor = new ObservableCollection<Color>() { Colors.DarkOrange, Colors.DarkGreen, Colors.DarkBlue, Colors.DarkRed, Colors.Pink, Colors.Purple, Colors.Maroon, Colors.Aqua, Colors.GreenYellow, Colors.Brown };
        
        /// <summary>
        /// the xy tick colors in the trackpad module
        /// </summary>
        public ObservableCollection<Color> WheelXYLineColor
        {
            get { return _wheelxylinecolor; }
            set
            {
                _wheelxylinecolor = value;
                this.OnPropertyChanged("WheelXYLineColor");
            }
        }
        
        /// <summary>
        /// Raw 16-bit little-endian wheel output per finger. A value of 65535 marks no finger and
        /// makes the tick transparent.
        /// </summary>
        private ObservableCollection<int> _wheeloutput = new ObservableCollection<int>();

        /// <summary>
        /// the raw angle output
        /// </summary>
        public ObservableCollection<int> WheelOutput
        {
            get { return _wheeloutput; }
            set
            {
                _wheeloutput = value;
                this.OnPropertyChanged("WheelOutput");
            }
        }

        /// <summary>
        /// Displayed angle in degrees: raw output / XResolution * 360, rounded to one decimal. The
        /// tick position uses WheelResolution and WheelAngleOffset instead, so the two can
        /// disagree.
        /// </summary>
        private ObservableCollection<double> _angle = new ObservableCollection<double>();
        
        /// <summary>
        /// the outputted angle
        /// </summary>
        public ObservableCollection<double> Angle
        {
            get { return _angle; }
            set
            {
                _angle = value;
                this.OnPropertyChanged("Angle");
            }
        }

        /// <summary>
        /// Wheel touch strength per finger, read little-endian from bytes 4 and 5 of each
        /// eight-byte wheel record.
        /// </summary>
        private ObservableCollection<int> _wheelfingertouchstrength = new ObservableCollection<int>();
        
        public ObservableCollection<int> WheelFingerTouchStrength
        {
            get { return _wheelfingertouchstrength; }
            set
            {
                _wheelfingertouchstrength = value;
                this.OnPropertyChanged("WheelFingerTouchStrength");
            }
        }
        
        /// <summary>
        /// Wheel area per finger, read little-endian from bytes 6 and 7 of each eight-byte wheel
        /// record.
        /// </summary>
        private ObservableCollection<int> _wheelfingerarea = new ObservableCollection<int>();
        
        public ObservableCollection<int> WheelFingerArea
        {
            get { return _wheelfingerarea; }
            set
            {
                _wheelfingerarea = value;
                this.OnPropertyChanged("WheelFingerArea");
            }
        }
        
        /// <summary>
        /// LightGreen while a wheel finger reports an output other than 65535, Transparent
        /// otherwise.
        /// </summary>
        private ObservableCollection<Brush> _wheelfingeractivitycolor = new ObservableCollection<Brush>();

        public ObservableCollection<Brush> WheelFingerActivityColor
        {
            get { return _wheelfingeractivitycolor; }
            set
            {
                _wheelfingeractivitycolor = value;
                this.OnPropertyChanged("WheelFingerActivityColor");
            }
        }
        
        /// <summary>
        /// contains the canvas for the grid and ticks display
        /// </summary>
        public Canvas TPCanvas { get; set; }

        /// <summary>
        /// contains the canvas for the line drawings
        /// </summary>
        public Canvas FingerLinesCanvas { get; set; }
        
        /// <summary>
        /// contains the circle ticks for the circular display
        /// </summary>
        public List<Ellipse> CircleTick = new List<Ellipse>();

        /// <summary>
        /// indicates per circle tick whether it has been added to the finger lines canvas
        /// </summary>
        public List<bool> tickadded = new List<bool>();

        /// <summary>
        /// When true, each active packet after the first of a touch adds a new Line to
        /// FingerLinesCanvas. Lines are never removed here; they pile up until StopTrackpad clears
        /// the canvas.
        /// </summary>
        private bool _linecheckenabled;
        
        public bool LineCheckEnabled
        {
            get { return _linecheckenabled; }
            set
            {
                _linecheckenabled = value;
                this.OnPropertyChanged("LineCheckEnabled");
            }
        }

        /// <summary>
        /// When true, each active finger's ellipse in CircleMarkers is resized, recolored and moved
        /// to the current position. Inactive fingers collapse their ellipse whether or not this is
        /// set.
        /// </summary>
        private bool _markercheckenabled;
        
        public bool MarkerCheckEnabled
        {
            get { return _markercheckenabled; }
            set
            {
                _markercheckenabled = value;
                this.OnPropertyChanged("MarkerCheckEnabled");
            }
        }

        private Visibility _linelabelvisibility;
        
        /// <summary>
        /// the visibility of the xy labels
        /// </summary>
        public Visibility LineLabelVisibility
        {
            get { return _linelabelvisibility; }
            set
            {
                _linelabelvisibility = value;
                this.OnPropertyChanged("LineLabelVisibility");
            }
        }

        private Visibility _markerlabelvisibility;
        
        /// <summary>
        /// the visibility of the xy labels
        /// </summary>
        public Visibility MarkerLabelVisibility
        {
            get { return _markerlabelvisibility; }
            set
            {
                _markerlabelvisibility = value;
                this.OnPropertyChanged("MarkerLabelVisibility");
            }
        }

        private Visibility _countsvisibility;
        
        /// <summary>
        /// the counts visibility
        /// </summary>
        public Visibility CountsVisibility
        {
            get { return _countsvisibility; }
            set
            {
                _countsvisibility = value;
                this.OnPropertyChanged("CountsVisibility");
            }
        }

        private Visibility _countsandrefvisibility;
        
        /// <summary>
        /// the counts and ref visibility
        /// </summary>
        public Visibility CountsAndRefVisibility
        {
            get { return _countsandrefvisibility; }
            set
            {
                _countsandrefvisibility = value;
                this.OnPropertyChanged("CountsAndRefVisibility");
            }
        }
        
        private Visibility _deltavisibility;
        
        /// <summary>
        /// the delta visibility
        /// </summary>
        public Visibility DeltaVisibility
        {
            get { return _deltavisibility; }
            set
            {
                _deltavisibility = value;
                this.OnPropertyChanged("DeltaVisibility");
            }
        }
        
        private Visibility _aticompensationvisibility;
        
        /// <summary>
        /// the ati compensation visibility
        /// </summary>
        public Visibility ATICompensationVisibility
        {
            get { return _aticompensationvisibility; }
            set
            {
                _aticompensationvisibility = value;
                this.OnPropertyChanged("ATICompensationVisibility");
            }
        }

        private Visibility _touchvisibility;
        
        /// <summary>
        /// the touch visibility
        /// </summary>
        public Visibility TouchVisibility
        {
            get { return _touchvisibility; }
            set
            {
                _touchvisibility = value;
                this.OnPropertyChanged("TouchVisibility");
            }
        }

        private Visibility _snapvisibility;
        
        /// <summary>
        /// the snap visibility
        /// </summary>
        public Visibility SnapVisibility
        {
            get { return _snapvisibility; }
            set
            {
                _snapvisibility = value;
                this.OnPropertyChanged("SnapVisibility");
            }
        }

        private Visibility _fingerdatavisibility;
        
        /// <summary>
        /// the finger data visibility
        /// </summary>
        public Visibility FingerDataVisibility
        {
            get { return _fingerdatavisibility; }
            set
            {
                _fingerdatavisibility = value;
                this.OnPropertyChanged("FingerDataVisibility");
            }
        }
        
        private Visibility _relativexyvisibility;
        
        /// <summary>
        /// the relative xy visibility
        /// </summary>
        public Visibility RelativeXYVisibility
        {
            get { return _relativexyvisibility; }
            set
            {
                _relativexyvisibility = value;
                this.OnPropertyChanged("RelativeXYVisibility");
            }
        }
        
        /// <summary>
        /// In 2D mode each streamed row holds MaxRxs two-byte cells even when only AmountOfColumns
        /// are shown. Value sections are sized MaxRxs * MaxTxs * 2 bytes.
        /// </summary>
        public int MaxRxs { get; set; }

        /// <summary>
        /// Bytes per row in the touch and snap bitmaps in 2D or IsTouch2D mode. It is also the
        /// group size whose byte order is reversed when big-endian touch bits are read.
        /// </summary>
        public int TouchBytesPerRow_2D { get; set; }
        public int MaxTxs { get; set; }
        /// <summary>
        /// Switches value sections and the cell walk to the full MaxRxs by MaxTxs stream grid, with
        /// padding skipped at the end of each displayed row.
        /// </summary>
        public bool Is2D { get; set; }

        /// <summary>
        /// Makes the touch and snap bitmaps use the row-padded layout even when the value sections
        /// are 1D.
        /// </summary>
        public bool IsTouch2D { get; set; }

        private Visibility _engineeringsettingsvisibility = Visibility.Collapsed;
        
        /// <summary>
        /// the engineering settings visibility
        /// </summary>
        public Visibility EngineeringSettingsVisibility
        {
            get { return _engineeringsettingsvisibility; }
            set
            {
                _engineeringsettingsvisibility = value;
                this.OnPropertyChanged("EngineeringSettingsVisibility");
            }
        }
        
        /// <summary>
        /// the amount of cells in the trackpad display
        /// </summary>
        public int AmountOfCells { get; set; }

        /// <summary>
        /// the amount of columns in the trackpad display
        /// </summary>
        public int AmountOfColumns { get; set; }
        
        /// <summary>
        /// the max amount of fingers defined in the XML
        /// </summary>
        public int MaxAmountOfFingers { get; set; }

        public int PrevMaxAmountOfFingers { get; set; } = -1;

        public bool MaxFingersChanged  { get; set; }

        //finger data availables
        /// <summary>
        /// indicates the finger data of the X value has been defined
        /// </summary>
        public bool XAvailable { get; set; }
        
        /// <summary>
        /// indicates the finger data of the Y value has been defined
        /// </summary>
        public bool YAvailable { get; set; }
        
        /// <summary>
        /// indicates the finger data of the TouchStrength value has been defined
        /// </summary>
        public bool TSAvailable { get; set; }
        
        /// <summary>
        /// indicates the finger data of the Area value has been defined
        /// </summary>
        public bool AreaAvailable { get; set; }
        
        /// <summary>
        /// indicates the finger data of the FingerConfidence value has been defined
        /// </summary>
        public bool FingerConfidenceAvailable { get; set; }

        /// <summary>
        /// Used only with custom finger data. When on, a finger whose confidence property does not
        /// equal its Confidence_DrawIf value is shown as inactive.
        /// </summary>
        private bool _fingerconfidencefeatureon;
        
        /// <summary>
        /// indicates the finger confidence feature has been switched on
        /// </summary>
        public bool FingerConfidenceFeatureOn
        {
            get { return _fingerconfidencefeatureon; }
            set
            {
                _fingerconfidencefeatureon = value;
                this.OnPropertyChanged("FingerConfidenceFeatureOn");
            }
        }

        /// <summary>
        /// indicates whether a circular display is active or not
        /// </summary>
        public bool CircularDisplayActive { get; set; }
        
        /// <summary>
        /// indicates whether the relative x y data has been defined
        /// </summary>
        public bool RelativeXYAvailable { get; set; }
        
        /// <summary>
        /// indicates whether the new PXM Xcore finger data structure has been defined
        /// </summary>
        public bool IsPXMFingerData { get; set; }
        
        /// <summary>
        /// indicates whether the finger x and y coordinatehas been defined
        /// </summary>
        public bool FingersXYAvailable { get; set; }
        
        /// <summary>
        /// indicates whether the finger id has been defined
        /// </summary>
        public bool FingersIDAvailable { get; set; }
        
        /// <summary>
        /// indicates whether there is rx-tx mapping
        /// </summary>
        public bool RxTxMappingAvailable { get; set; }

        /// <summary>
        /// indicates whether the streamed data is big endian
        /// </summary>
        public bool IsBigEndian = false;

        //Globallly available Canvas properties
        /// <summary>
        /// indicates the amount of rows
        /// </summary>
        public int AmountOfRows { get; set; }
        
        /// <summary>
        /// stores the starting index of the wheel output (pole)
        /// </summary>
        public int WheelOutputStartIndex { get; set; }
       
        /// <summary>
        /// stores the rx-tx mapping from the controller to conveniently the UI
        /// </summary>
        public Dictionary<string, TrackpadCellModel> trackpadDict = new Dictionary<string, TrackpadCellModel>();
      
        /// <summary>
        /// function to start the trackpad streaming control
        /// </summary>
        public void StartTrackpad()
        {
            XmlNode TrackpadNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");

            // Detaching before attaching keeps exactly one Dt_Tick subscription, however often
            // StartTrackpad is called. Without it, each call would add another handler and packets
            // would be drained several times per tick.
            dt.Tick -= Dt_Tick;
            dt.Tick += Dt_Tick;
            // The five-argument TimeSpan takes days, hours, minutes, seconds and milliseconds, so
            // TrackpadRefreshRate is the period in milliseconds; 20 gives 50 ticks a second.
            dt.Interval = new TimeSpan(0,0,0,0,ICModel.CurrentIC.TrackpadRefreshRate);
            dt.Start();
         
        }

        /// <summary>
        ///  Event handler to handle the tracking of whether a batch/packet is fully processed before writing the next packet to the screen
        /// </summary>
        private void Dt_Tick(object sender, EventArgs e)
        {
            // Only the packets queued when the tick starts are handled; later arrivals wait for
            // the next tick. The count is also used to recognise the last packet of the batch. The
            // DispatcherTimer raises Tick on the Dispatcher thread, which is why canvas elements
            // can be changed directly here.
            int AmountOfPackets = TPCollection.Count;
            if (VariableStreamingDone) 
            {
                for (int CntIterations= 0; CntIterations < AmountOfPackets;CntIterations++)
                {
                    
                    List<byte> TPPacket = new List<byte>();
                    // ConcurrentQueue lets other threads enqueue packets while this thread
                    // dequeues them.
                    TPCollection.TryDequeue(out TPPacket);

                    // Zero-length packets are skipped without touching any display state.
                    if (TPPacket.Count != 0)
                    {
                        // BitCount and SnapBitCount index the bit within the current touch or snap
                        // byte, and BitSegment and SnapSegment index the byte from the section
                        // start. The Row* counters track bits used in the current row.
                        // RowCountsIteration is the running length of the packed layout, and
                        // RowCounts is the byte offset of the current cell inside each per-cell
                        // section.
                        int BitCount = 0;
                        int SnapBitCount = 0;
                        int RowBitCount = 0;
                        int RowSnapBitCount = 0;
                        int BitSegment = 0;
                        int SnapSegment = 0;
                        int RowCountsIteration = 0;
                        int TouchIteration = 0;
                        int SnapIteration = 0;
                        int RowJumpsIteration = 0;
                        int RowRefIteration = 0;
                        int RowDeltaIteration = 0;
                        int RelativeNode = 0;
                        int FingerIDStartIndex = 0;
                        int RowATIIteration = 0;
                        int RowCustom = 0;
                        int RowCounts = 0;

                        //get the start positions
                        if (StreamCountsEnabled||StreamCountsAndRefEnabled)
                        {
                            // In packed layout the sections follow in this order: counts,
                            // references, deltas, ATI compensation, custom option, touch bits,
                            // snap bits, relative XY, finger IDs, finger data, wheel data. Each
                            // section starts where the running total stands, then adds its size.
                            // Example: 1D, 10 rows by 8 columns, counts and references only:
                            // counts at 0, references at 160, 320 bytes in total.
                            if (!IsIndexUsed)
                            {
                                // Counts come first, so in packed layout this start is always 0.
                                RowJumpsIteration = RowCountsIteration;
                                if (!Is2D)
                                {
                                    // Two bytes per displayed cell: 10 rows times 8 columns gives
                                    // 160 bytes.
                                    RowCountsIteration += trackpadModel.AmountOfRows * trackpadModel.AmountOfColumns * 2;
                                }
                                else
                                {
                                    // 2D sections always span the full MaxRxs by MaxTxs grid, e.g.
                                    // 12 * 10 * 2 = 240 bytes, even when fewer cells are
                                    // displayed.
                                    RowCountsIteration += trackpadModel.MaxRxs * trackpadModel.MaxTxs * 2;
                                }
                              
                            }
                            else //own streaming data
                            {
                                // The configured start is used as is and the running total is not
                                // advanced, so in this mode only sections without an index-mode
                                // branch add to it.
                                RowJumpsIteration = CountValuesStartIndex;
                                
                            }

                        }
                        if (StreamCountsAndRefEnabled)
                        {
                            if (!IsIndexUsed)
                            {
                                // Reference values follow the counts block in packed layout.
                                RowRefIteration = RowCountsIteration;
                                if (!Is2D)
                                {
                                    RowCountsIteration += trackpadModel.AmountOfRows * trackpadModel.AmountOfColumns * 2;
                                }
                                else
                                {
                                    RowCountsIteration += trackpadModel.MaxRxs * trackpadModel.MaxTxs * 2;
                                }
                            }
                            else  //own streaming data
                            {
                                // Configured start of the reference block; it is independent of
                                // where counts start.
                                RowRefIteration = ReferenceValuesStartIndex;
                            }
                      
                        }
                        if (StreamDeltasEnabled)
                        {
                            if (!IsIndexUsed)
                            {
                                // The delta block follows whichever of counts and references were
                                // reserved.
                                RowDeltaIteration = RowCountsIteration;
                                if (!Is2D)
                                {
                                    RowCountsIteration += trackpadModel.AmountOfRows * trackpadModel.AmountOfColumns * 2;
                                }
                                else
                                {
                                    RowCountsIteration += trackpadModel.MaxRxs * trackpadModel.MaxTxs * 2;
                                }
                            }
                            else  //own streaming data
                            {
                                // Configured start of the delta block.
                                RowDeltaIteration = DeltaValuesStartIndex;
                            }
                                
                        }
                        if (StreamATICompensationEnabled)
                        {
                            if (!IsIndexUsed)
                            {
                                // The ATI compensation block follows deltas in packed layout.
                                RowATIIteration = RowCountsIteration;
                                if (!Is2D)
                                {
                                    RowCountsIteration += trackpadModel.AmountOfRows * trackpadModel.AmountOfColumns * 2;

                                }
                                else
                                {
                                    RowCountsIteration += trackpadModel.MaxRxs * trackpadModel.MaxTxs * 2;

                                }
                            }
                            else  //own streaming data
                            {
                                // Configured start of the ATI compensation block.
                                RowATIIteration = ATICompensationValuesStartIndex;
                            }
                            
                        }

                        if (CustomStreamingOptionsEnabled.Contains(true))
                        {
                            if (!IsIndexUsed)
                            {
                                RowCustom = RowCountsIteration;
                                //find which custom streaming option is selected
                                
                                if (!Is2D)
                                {
                                    // Size uses the first enabled option's bytes per cell; a
                                    // 1-byte option on 10 by 8 cells gives an 80-byte block.
                                    RowCountsIteration += trackpadModel.AmountOfRows * trackpadModel.AmountOfColumns * CustomStreamingOptionAmountsOfBytes[CustomStreamingOptionsEnabled.IndexOf(true)];
                                }
                                else
                                {
                                    RowCountsIteration += trackpadModel.MaxRxs * trackpadModel.MaxTxs * CustomStreamingOptionAmountsOfBytes[CustomStreamingOptionsEnabled.IndexOf(true)];
                                }
                            }
                            else  //own streaming data
                            {
                                // The start is taken from the list entry at the same position as
                                // the first enabled option.
                                RowCustom = CustomStreamingOptionStartIndices[CustomStreamingOptionsEnabled.IndexOf(true)];

                            }
                            
                        }
                        if (StreamTouchBitsEnabled)
                        {
                            if (!IsIndexUsed)
                            {

                                // The touch bitmap follows all per-cell value blocks.
                                TouchIteration = RowCountsIteration;
                                if ((!Is2D)&&(!IsTouch2D))
                                {
                                    if (!IsPXMFingerData)
                                    {
                                        // Size is ceiling(rows * columns * 2 / 8) bytes: 10 by 8
                                        // gives 160 / 8 = 20, and 5 by 5 gives ceiling(50 / 8) =
                                        // 7.
                                        RowCountsIteration += (int)Math.Ceiling(System.Convert.ToDecimal(trackpadModel.AmountOfRows * trackpadModel.AmountOfColumns * 2) / 8);
                                    }
                                    else
                                    {
                                        // PXM touch bitmaps use exactly two bytes per row, which
                                        // matches the two-byte alternation in the bit walk below.
                                        RowCountsIteration += trackpadModel.AmountOfRows*2;
                                    }
                                    
                                }
                                else
                                {
                                    // Row-padded bitmap of TouchBytesPerRow_2D bytes per row, e.g.
                                    // 10 rows of 2 bytes = 20 bytes.
                                    RowCountsIteration += trackpadModel.AmountOfRows * trackpadModel.TouchBytesPerRow_2D;
                                }
                            }
                            else  //own streaming data
                            {
                                // Configured start of the touch bitmap.
                                TouchIteration = TouchStatusStartIndex;
                            }
                            
                        }
                        if (StreamSnapBitsEnabled)
                        {
                            if (!IsIndexUsed)
                            {
                                SnapIteration = RowCountsIteration;

                                if ((!Is2D)&&(!IsTouch2D))
                                {
                                    // The snap bitmap uses the 1D size formula in PXM mode too;
                                    // there is no two-bytes-per-row case for it.
                                    RowCountsIteration += (int)Math.Ceiling(System.Convert.ToDecimal(trackpadModel.AmountOfRows * trackpadModel.AmountOfColumns * 2) / 8);
                                }
                                else
                                {
                                    RowCountsIteration += trackpadModel.AmountOfRows * trackpadModel.TouchBytesPerRow_2D;
                                }
                            }
                            else  //own streaming data
                            {
                                // Configured start of the snap bitmap.
                                SnapIteration = SnapStatusStartIndex;
                            }
                            
                        }

                        if (RelativeXYAvailable)
                        {
                            if (!IsIndexUsed)
                            {
                                // Relative X and Y are two bytes each and are read later as signed
                                // 16-bit values.
                                RelativeNode = RowCountsIteration;
                                RowCountsIteration += 4; //jump 4 bytes due to the relative x y
                            }
                            else  //own streaming data
                            {
                                // Configured start of the relative XY pair.
                                RelativeNode = RelativeXYStartIndex;
                            }
                               
                        }

                        if (FingersIDAvailable)
                        {
                            // There is no index-mode branch here, so the start is always the
                            // running total. In index mode that total is 0 at this point, because
                            // no earlier section adds to it.
                            FingerIDStartIndex = RowCountsIteration;
                          
                            RowCountsIteration += MaxAmountOfFingers; //finger ids
                        }
                       
                        if (FingersXYAvailable)
                        {
                            if (!IsIndexUsed)
                            {
                                // Start of the finger data block in packed layout.
                                fingerstreamingindex = RowCountsIteration;
                                // Three finger layouts are sized here: plain, with
                                // MaxAmountOfFingers times FingerDataAvailable.Count two-byte
                                // fields; custom, with MaxAmountOfFingers times
                                // AmountOfBytesPerFinger bytes; and PXM, with a fixed size.
                                if (!IsPXMFingerData)
                                {
                                    if (!IsCustomFingerDataDefined)
                                    {
                                        RowCountsIteration += MaxAmountOfFingers * FingerDataAvailable.Count * 2; //sum up amounts of fingerdata (for the 4 finger tracker it's 8 * 4 )
                                    }
                                    else
                                    {
                                        // Each finger's custom record takes AmountOfBytesPerFinger
                                        // bytes; the records are laid out one after another.
                                        RowCountsIteration += MaxAmountOfFingers * AmountOfBytesPerFinger;
                                    }
                                }
                                else
                                {
                                    // PXM packs two fingers of five bytes each, which matches the
                                    // decoder below reading offsets 0 to 9.
                                    RowCountsIteration += 10;
                                }
                            }
                            else  //own streaming data
                            {
                                // Configured start of the finger data block.
                                fingerstreamingindex = FingerStartIndex;
                            }
                        }

                        if (CircularDisplayActive)
                        {
                            // Wheel data has no index-mode branch and starts at the running total.
                            // Its reserved size follows the same rule as the plain or custom
                            // finger layout.
                            circularfingerstreamingindex = RowCountsIteration;
                            if (!IsCustomFingerDataDefined)
                            {
                                RowCountsIteration += MaxAmountOfFingers * FingerDataAvailable.Count * 2; //same as above, but for circular display values (1 finger for example)
                            }
                            else
                            {
                                // With custom finger data, each wheel record is reserved at
                                // AmountOfBytesPerFinger bytes.
                                RowCountsIteration += MaxAmountOfFingers * AmountOfBytesPerFinger;
                            }
                        }

                        // Passed to CalculateValue, which acts only on "little" or "big".
                        string Endian = "big";
                        if (IsBigEndian)
                        {
                            Endian = "big";

                        }
                        else
                        {
                            Endian = "little";
                        }

                        // Only packed layout is checked. With configured indices any packet length
                        // is accepted, and indexing past the end throws
                        // ArgumentOutOfRangeException.
                        bool IsLastIndicesCorrected_Check = true;
                        if (!IsIndexUsed)
                        {
                            if (RowCountsIteration != TPPacket.Count) //check if the amount of total indices (from XML) is the actual stream packet
                            {
                                // A mismatch skips the whole packet, so no cell, finger or wheel
                                // value is updated from it. Example: 320 expected bytes but 318
                                // received drops the packet.
                                IsLastIndicesCorrected_Check = false;
                            }
                        }

                        if (IsLastIndicesCorrected_Check)
                        {

                            int AmountOfIndicesRows = 0;
                            int AmountOfIndicesColumns = 0;
                            // the UI does not update after every package, then the code will be behind
                            //only the last packet of the batch is written to the cells
                            if (CntIterations == AmountOfPackets - 1)
                            {
                                // Cells, relative XY and finger IDs are written from the last
                                // packet of the batch only. Earlier packets in the batch still
                                // pass the layout and length steps and only feed finger traces and
                                // wheel ticks.
                                if (Is2D)
                                {
                                    // In 2D the loop bounds are the full stream grid, MaxRxs
                                    // columns by MaxTxs rows. The break statements below stop it
                                    // after the displayed AmountOfColumns and AmountOfRows.
                                    AmountOfIndicesColumns = MaxRxs;
                                    AmountOfIndicesRows = MaxTxs;
                                }
                                else
                                {
                                    // In 1D, loop bounds and stream layout both use the displayed
                                    // grid, so no padding has to be skipped.
                                    AmountOfIndicesColumns = trackpadModel.AmountOfColumns;
                                    AmountOfIndicesRows = trackpadModel.AmountOfRows;
                                }

                                // RowBitSegmentDifference flips between 1 and -1 to tell the PXM
                                // bit walk which byte of a row pair it is in. i is the 1D per-cell
                                // stride: 2 unless a custom option sets it.
                                int RowBitSegmentDifference = 1;
                                int i = 2;
                                int RowBitSegment = 0;
                                // The bit cursors are not reset per row, so the touch and snap
                                // walks run on continuously from cell to cell.
                                for (int RowTemp = 0; RowTemp < AmountOfIndicesRows; RowTemp++)
                                {
                                    for (int Column = 0; Column < AmountOfIndicesColumns; Column++)
                                    {

                                        //to deal with 2D values, which take 2 bytes irrespective of value
                                        i = 2;

                                        // Counts are read as unsigned. A section start of 0 and
                                        // RowCounts of 6 give the index string "6-7".
                                        if (trackpadModel.StreamCountsAndRefEnabled || trackpadModel.StreamCountsEnabled)
                                        {
                                            if (VariableStreamingDone)
                                            {
                                                if (!SwitchXY)
                                                {
                                                    // The cell key is "row-column" here and "column-row"
                                                    // in the SwitchXY branch; the byte offset is the
                                                    // same in both.
                                                    trackpadDict[RowTemp.ToString() + "-" + Column.ToString()].Counts = CalculateValue(TPPacket, (RowCounts + RowJumpsIteration).ToString() + "-" + (RowCounts + 1 + RowJumpsIteration).ToString(), "False", Endian);
                                                }
                                                else
                                                {
                                                    trackpadDict[Column.ToString() + "-" + RowTemp.ToString()].Counts = CalculateValue(TPPacket, (RowCounts + RowJumpsIteration).ToString() + "-" + (RowCounts + 1 + RowJumpsIteration).ToString(), "False", Endian);
                                                }


                                            }

                                        }


                                        // LTA holds the reference value, read from the same cell
                                        // offset inside the reference block.
                                        if ((trackpadModel.StreamCountsAndRefEnabled) && (VariableStreamingDone))
                                        {
                                            if (!SwitchXY)
                                            {
                                                trackpadDict[RowTemp.ToString() + "-" + Column.ToString()].LTA = CalculateValue(TPPacket, (RowCounts + RowRefIteration).ToString() + "-" + (RowCounts + RowRefIteration + 1).ToString(), "False", Endian);
                                            }
                                            else
                                            {
                                                trackpadDict[Column.ToString() + "-" + RowTemp.ToString()].LTA = CalculateValue(TPPacket, (RowCounts + RowRefIteration).ToString() + "-" + (RowCounts + RowRefIteration + 1).ToString(), "False", Endian);
                                            }
                                        }
                                        // Deltas are read signed: bytes FE FF little-endian give
                                        // 65534, which becomes -2 as a 16-bit value.
                                        if ((trackpadModel.StreamDeltasEnabled) && (VariableStreamingDone))
                                        {
                                            if (!SwitchXY)
                                            {
                                                trackpadDict[RowTemp.ToString() + "-" + Column.ToString()].Delta = CalculateValue(TPPacket, (RowCounts + RowDeltaIteration).ToString() + "-" + (RowCounts + 1 + RowDeltaIteration).ToString(), "True", Endian);
                                            }
                                            else
                                            {
                                                trackpadDict[Column.ToString() + "-" + RowTemp.ToString()].Delta = CalculateValue(TPPacket, (RowCounts + RowDeltaIteration).ToString() + "-" + (RowCounts + 1 + RowDeltaIteration).ToString(), "True", Endian);
                                            }
                                        }
                                        // ATI compensation is read unsigned from the same cell
                                        // offset in its own block.
                                        if ((trackpadModel.StreamATICompensationEnabled) && (VariableStreamingDone))
                                        {
                                            if (!SwitchXY)
                                            {
                                                trackpadDict[RowTemp.ToString() + "-" + Column.ToString()].ATICompensation = CalculateValue(TPPacket, (RowCounts + RowATIIteration).ToString() + "-" + (RowCounts + 1 + RowATIIteration).ToString(), "False", Endian);
                                            }
                                            else
                                            {
                                                trackpadDict[Column.ToString() + "-" + RowTemp.ToString()].ATICompensation = CalculateValue(TPPacket, (RowCounts + RowATIIteration).ToString() + "-" + (RowCounts + 1 + RowATIIteration).ToString(), "False", Endian);
                                            }
                                        }

                                        if ((trackpadModel.StreamTouchBitsEnabled) && (VariableStreamingDone))
                                        {
                                            if (!IsBigEndian)
                                            {
                                                // In the little-endian bitmap, the cell's flag is
                                                // bit number BitCount, as CommonFunctions.IsBitSet
                                                // numbers bits, in byte TouchIteration + BitSegment.
                                                if (CommonFunctions.IsBitSet(TPPacket[TouchIteration + BitSegment], BitCount))
                                                {
                                                    if (!SwitchXY)
                                                    {
                                                        // Touch is decoded before snap for the same cell, so
                                                        // a set snap bit paints over the touch color in the
                                                        // same pass.
                                                        trackpadDict[RowTemp.ToString() + "-" + Column.ToString()].CellColor = (SolidColorBrush)new BrushConverter().ConvertFrom("#92a8d2");
                                                        trackpadDict[RowTemp.ToString() + "-" + Column.ToString()].TouchActive = true;
                                                    }
                                                    else
                                                    {
                                                        trackpadDict[Column.ToString() + "-" + RowTemp.ToString()].CellColor = (SolidColorBrush)new BrushConverter().ConvertFrom("#92a8d2");
                                                        trackpadDict[Column.ToString() + "-" + RowTemp.ToString()].TouchActive = true;
                                                    }

                                                }
                                                else
                                                {
                                                    if (!SwitchXY)
                                                    {
                                                        // Clearing keeps the cell colored while SnapActive
                                                        // is still true. At this point that flag still holds
                                                        // the previous packet's snap state, because snap is
                                                        // decoded after touch.
                                                        if (!trackpadDict[RowTemp.ToString() + "-" + Column.ToString()].SnapActive)
                                                        {
                                                            trackpadDict[RowTemp.ToString() + "-" + Column.ToString()].CellColor = Brushes.Transparent;
                                                        }
                                                        trackpadDict[RowTemp.ToString() + "-" + Column.ToString()].TouchActive = false;
                                                    }
                                                    else
                                                    {
                                                        if (!trackpadDict[Column.ToString() + "-" + RowTemp.ToString()].SnapActive)
                                                        {
                                                            trackpadDict[Column.ToString() + "-" + RowTemp.ToString()].CellColor = Brushes.Transparent;
                                                        }
                                                        trackpadDict[Column.ToString() + "-" + RowTemp.ToString()].TouchActive = false;
                                                    }
                                                }
                                            }
                                            else //big endian with potentially less than 4 byte index differences
                                            {
                                                // Big-endian bitmaps reverse the byte order inside
                                                // each TouchBytesPerRow_2D group. With 2 bytes per
                                                // row, BitSegment 0 reads byte +1, BitSegment 1
                                                // reads byte +0, and BitSegment 2 reads byte +3.
                                                int BitReversedSegment = TouchBytesPerRow_2D - 1 - (BitSegment % TouchBytesPerRow_2D);
                                                int ArrayIndex = TouchIteration + BitSegment - (BitSegment % TouchBytesPerRow_2D) + BitReversedSegment;

                                                // The modulo keeps the bit number within 0 to 7.
                                                if (CommonFunctions.IsBitSet(TPPacket[ArrayIndex], BitCount % 8))
                                                {
                                                    if (!SwitchXY)
                                                    {
                                                        trackpadDict[RowTemp.ToString() + "-" + Column.ToString()].CellColor = (SolidColorBrush)new BrushConverter().ConvertFrom("#92a8d2");
                                                        trackpadDict[RowTemp.ToString() + "-" + Column.ToString()].TouchActive = true;
                                                    }
                                                    else
                                                    {
                                                        trackpadDict[Column.ToString() + "-" + RowTemp.ToString()].CellColor = (SolidColorBrush)new BrushConverter().ConvertFrom("#92a8d2");
                                                        trackpadDict[Column.ToString() + "-" + RowTemp.ToString()].TouchActive = true;
                                                    }

                                                }
                                                else
                                                {
                                                    if (!SwitchXY)
                                                    {
                                                        if (!trackpadDict[RowTemp.ToString() + "-" + Column.ToString()].SnapActive)
                                                        {
                                                            trackpadDict[RowTemp.ToString() + "-" + Column.ToString()].CellColor = Brushes.Transparent;
                                                        }
                                                        trackpadDict[RowTemp.ToString() + "-" + Column.ToString()].TouchActive = false;
                                                    }
                                                    else
                                                    {
                                                        if (!trackpadDict[Column.ToString() + "-" + RowTemp.ToString()].SnapActive)
                                                        {
                                                            trackpadDict[Column.ToString() + "-" + RowTemp.ToString()].CellColor = Brushes.Transparent;
                                                        }
                                                        trackpadDict[Column.ToString() + "-" + RowTemp.ToString()].TouchActive = false;
                                                    }
                                                }
                                            }
                                            // Advances the touch bit cursor; the rules below
                                            // decide when the next byte starts.
                                            BitCount++;
                                            RowBitCount++;
                                            if ((IsTouch2D) || (Is2D))
                                            {
                                                // The next byte starts after eight bits.
                                                if (BitCount == 8)
                                                {
                                                    BitSegment++;
                                                    BitCount = 0;
                                                    RowBitSegment++;
                                                    if (RowBitSegment == TouchBytesPerRow_2D)
                                                    {
                                                        RowBitSegment = 0;
                                                    }
                                                }
                                                // At the end of a row the cursor skips padding
                                                // bytes. With 2 bytes per row and 10 columns, ten
                                                // bits leave BitSegment at 1, then ceiling((16 - 10)
                                                // / 8) = 1 is added, so the next row starts at byte
                                                // 2. With 16 columns nothing is added.
                                                if (RowBitCount == AmountOfColumns)
                                                {
                                                    BitSegment = BitSegment + (int)Math.Ceiling(System.Convert.ToDecimal((double)(TouchBytesPerRow_2D * 8 - AmountOfColumns)) / 8);
                                                    RowBitCount = 0;
                                                    BitCount = 0;
                                                }

                                            }
                                            else
                                            {
                                                // 1D non-PXM bitmaps run on continuously with no row
                                                // padding.
                                                if (!IsPXMFingerData)
                                                {
                                                    if (BitCount == 8)
                                                    {
                                                        BitSegment++;
                                                        BitCount = 0;
                                                        RowBitSegmentDifference *= -1;
                                                    }
                                                }
                                                else
                                                {
                                                    // PXM rows use two bytes: the first carries eight
                                                    // cells and the second AmountOfColumns - 8. With 12
                                                    // columns, bits 0-7 come from byte 0, then bits 0-3
                                                    // from byte 1, and the next row begins at byte 2.
                                                    if ((BitCount == 8) && (RowBitSegmentDifference == 1))
                                                    {
                                                        BitSegment++;
                                                        BitCount = 0;
                                                        RowBitSegmentDifference *= -1;
                                                    }
                                                    else if ((BitCount == trackpadModel.AmountOfColumns - 8) && (RowBitSegmentDifference == -1))
                                                    {
                                                        BitSegment++;
                                                        BitCount = 0;
                                                        RowBitSegmentDifference *= -1;
                                                    }
                                                }

                                            }

                                        }
                                        if ((trackpadModel.StreamSnapBitsEnabled) && (VariableStreamingDone))
                                        {
                                            // Snap bits are always read in stream byte order; only
                                            // touch bits get the big-endian reversal.
                                            if (CommonFunctions.IsBitSet(TPPacket[SnapIteration + SnapSegment], SnapBitCount))
                                            {
                                                if (!SwitchXY)
                                                {
                                                    // Snap color and SnapActive are set together; the
                                                    // touch rule above reads SnapActive on the next
                                                    // packet.
                                                    trackpadDict[RowTemp.ToString() + "-" + Column.ToString()].CellColor = (SolidColorBrush)new BrushConverter().ConvertFrom("#EA4958");
                                                    trackpadDict[RowTemp.ToString() + "-" + Column.ToString()].SnapActive = true;
                                                }
                                                else
                                                {
                                                    trackpadDict[Column.ToString() + "-" + RowTemp.ToString()].CellColor = (SolidColorBrush)new BrushConverter().ConvertFrom("#EA4958");
                                                    trackpadDict[Column.ToString() + "-" + RowTemp.ToString()].SnapActive = true;
                                                }
                                            }
                                            else
                                            {
                                                if (!SwitchXY)
                                                {
                                                    // Mirrors the touch rule: the color stays while the
                                                    // cell's touch flag from the step above is set.
                                                    if (!trackpadDict[RowTemp.ToString() + "-" + Column.ToString()].TouchActive)
                                                    {
                                                        trackpadDict[RowTemp.ToString() + "-" + Column.ToString()].CellColor = Brushes.Transparent;
                                                    }
                                                    trackpadDict[RowTemp.ToString() + "-" + Column.ToString()].SnapActive = false;
                                                }
                                                else
                                                {
                                                    if (!trackpadDict[Column.ToString() + "-" + RowTemp.ToString()].TouchActive)
                                                    {
                                                        trackpadDict[Column.ToString() + "-" + RowTemp.ToString()].CellColor = Brushes.Transparent;
                                                    }
                                                    trackpadDict[Column.ToString() + "-" + RowTemp.ToString()].SnapActive = false;
                                                }
                                            }

                                            // Snap uses its own cursors, so the touch and snap
                                            // bitmaps are walked independently.
                                            SnapBitCount++;
                                            RowSnapBitCount++;
                                            if ((IsTouch2D) || (Is2D))
                                            {
                                                if (SnapBitCount == 8)
                                                {
                                                    SnapSegment++;
                                                    SnapBitCount = 0;
                                                }
                                                // The same row-padding rule as for touch bits,
                                                // applied to the snap cursor.
                                                if (RowSnapBitCount == AmountOfColumns)
                                                {
                                                    SnapSegment = SnapSegment + (int)Math.Ceiling(System.Convert.ToDecimal((double)(TouchBytesPerRow_2D * 8 - AmountOfColumns)) / 8);
                                                    RowSnapBitCount = 0;
                                                    SnapBitCount = 0;
                                                }
                                            }
                                            else
                                            {
                                                // 1D snap bitmaps, including in PXM mode, move to
                                                // the next byte every eight bits.
                                                if (SnapBitCount == 8)
                                                {
                                                    SnapSegment++;
                                                    SnapBitCount = 0;
                                                }
                                            }
                                        }
                                        if ((trackpadModel.CustomStreamingOptionsEnabled.Contains(true)) && (VariableStreamingDone))
                                        {
                                            // Only the first enabled option is decoded; its
                                            // position selects byte size, bit specs and the cell's
                                            // value list.
                                            int index = CustomStreamingOptionsEnabled.IndexOf(true);
                                            if (!SwitchXY)
                                            {
                                                // One entry per sub-value. The option's bit-index
                                                // string holds one ';'-separated spec per sub-value,
                                                // so "0-3;4-7" yields two values from the same cell
                                                // bytes.
                                                for (int Index = 0; Index < trackpadDict[RowTemp.ToString() + "-" + Column.ToString()].CustomStreamingValues[index].Count; Index++)
                                                {
                                                    if (CustomStreamingOptionAmountsOfBytes[index] == 2)
                                                    {
                                                        // Two-byte cells read both bytes, then extract bits
                                                        // through the five-argument CalculateValue. Results
                                                        // are stored as strings.
                                                        trackpadDict[RowTemp.ToString() + "-" + Column.ToString()].CustomStreamingValues[index][Index] = CalculateValue(TPPacket, (RowCounts + RowCustom).ToString() + "-" + (RowCounts + 1 + RowCustom).ToString(), "False", Endian, CustomStreamingOptionBitIndices[index].Split(';')[Index]).ToString();
                                                    }
                                                    else if (CustomStreamingOptionAmountsOfBytes[index] == 1)
                                                    {
                                                        // One-byte options pass a single index, so start and
                                                        // end are the same byte. Byte sizes other than 1 or
                                                        // 2 leave the stored values unchanged.
                                                        trackpadDict[RowTemp.ToString() + "-" + Column.ToString()].CustomStreamingValues[index][Index] = CalculateValue(TPPacket, (RowCounts + RowCustom).ToString(), "False", Endian, CustomStreamingOptionBitIndices[index].Split(';')[Index]).ToString();
                                                    }


                                                }
                                            }
                                            else
                                            {
                                                for (int Index = 0; Index < trackpadDict[Column.ToString() + "-" + RowTemp.ToString()].CustomStreamingValues[index].Count; Index++)
                                                {
                                                    if (CustomStreamingOptionAmountsOfBytes[index] == 2)
                                                    {
                                                        trackpadDict[Column.ToString() + "-" + RowTemp.ToString()].CustomStreamingValues[index][Index] = CalculateValue(TPPacket, (RowCounts + RowCustom).ToString() + "-" + (RowCounts + 1 + RowCustom).ToString(), "False", Endian, CustomStreamingOptionBitIndices[index].Split(';')[Index]).ToString();
                                                    }
                                                    else if (CustomStreamingOptionAmountsOfBytes[index] == 1)
                                                    {
                                                        trackpadDict[Column.ToString() + "-" + RowTemp.ToString()].CustomStreamingValues[index][Index] = CalculateValue(TPPacket, (RowCounts + RowCustom).ToString(), "False", Endian, CustomStreamingOptionBitIndices[index].Split(';')[Index]).ToString();
                                                    }
                                                }
                                            }

                                            // In 1D, the per-cell stride becomes the option's byte
                                            // size and is shared by every section in this loop.
                                            i = CustomStreamingOptionAmountsOfBytes[index];

                                        }
                                        // RowCounts is one offset reused by all value sections, so
                                        // every section must use the same per-cell stride.
                                        if (Is2D)
                                        {
                                            if (Column == AmountOfColumns - 1)
                                            {
                                                // At the last displayed column this skips the
                                                // current cell and the undisplayed ones. MaxRxs 10
                                                // and AmountOfColumns 8 add 2 * 2 + 2 = 6 bytes,
                                                // landing on the next streamed row.
                                                RowCounts = RowCounts + 2 * (MaxRxs - AmountOfColumns) + 2;
                                                break;
                                            }
                                            else
                                            {
                                                RowCounts += 2;
                                            }
                                        }
                                        else
                                        {
                                            // The 1D stride is 2, or the custom option's byte
                                            // count when one is enabled.
                                            RowCounts += i;
                                        }

                                    }
                                    // Stops after the last displayed row, so undisplayed 2D rows
                                    // are never visited.
                                    if ((Is2D) && (RowTemp == AmountOfRows - 1))
                                    {
                                        break;
                                    }
                                }


                                if (RelativeXYAvailable)
                                {

                                    if (VariableStreamingDone)
                                    {
                                        if (!IsBigEndian)
                                        {
                                            // BitConverter.ToInt16 reads in the host's byte order,
                                            // which is little-endian on the usual x86 and x64
                                            // Windows machines. Bytes are therefore passed in
                                            // stream order here and swapped for big-endian
                                            // streams.
                                            RelativeX = BitConverter.ToInt16(new byte[] { (byte)TPPacket[RelativeNode], (byte)TPPacket[RelativeNode + 1] }, 0);
                                            RelativeY = BitConverter.ToInt16(new byte[] { (byte)TPPacket[RelativeNode + 2], (byte)TPPacket[RelativeNode + 3] }, 0);

                                        }
                                        else
                                        {
                                            // Swapping each pair turns big-endian stream bytes
                                            // into the host order BitConverter expects.
                                            RelativeX = BitConverter.ToInt16(new byte[] { (byte)TPPacket[RelativeNode + 1], (byte)TPPacket[RelativeNode + 0] }, 0);
                                            RelativeY = BitConverter.ToInt16(new byte[] { (byte)TPPacket[RelativeNode + 3], (byte)TPPacket[RelativeNode + 2] }, 0);

                                        }
                                    }

                                }

                                if (FingersIDAvailable)
                                {
                                    if (VariableStreamingDone)
                                    {
                                        int FingerID_BytesIterator = 0;
                                        // Reads MaxAmountOfFingers consecutive bytes starting at
                                        // the finger ID section.
                                        for (int FingerIDIndex = FingerIDStartIndex;FingerIDIndex < FingerIDStartIndex + MaxAmountOfFingers; FingerIDIndex++)
                                        {
                                            // Copies one raw byte per finger; FingerID needs
                                            // MaxAmountOfFingers entries.
                                            FingerID[FingerID_BytesIterator] = (int)TPPacket[FingerIDIndex];
                                            FingerID_BytesIterator++;
                                        }
                                    }


                                }
                            }

                            // Finger data is decoded for every packet in the batch, not only the
                            // last. Traces get a segment per packet even though cell values
                            // refresh once per tick.
                            if ((FingersXYAvailable) && (VariableStreamingDone))
                            {
                                if (!IsPXMFingerData)
                                {
                                    if (!IsCustomFingerDataDefined)
                                    {
                                        int finger = 0;
                                        // Each finger spans FingerDataAvailable.Count two-byte
                                        // fields. With four items the stride is 8, so fingers
                                        // start at offsets 0, 8, 16 and so on.
                                        for (int i1 = fingerstreamingindex; i1 < fingerstreamingindex + MaxAmountOfFingers * FingerDataAvailable.Count * 2; i1 = i1 + FingerDataAvailable.Count * 2)
                                        {
                                            //little endian
                                            if (!IsBigEndian)
                                            {
                                                if (XAvailable)
                                                {
                                                    // Field offsets are fixed: X at 0-1, Y at 2-3, touch
                                                    // strength at 4-5, area at 6-7. Each field is read
                                                    // only when its Available flag is set.
                                                    FingerX[finger] = TPPacket[i1 + 0] + (TPPacket[i1 + 1] << 8);
                                                }

                                                if (YAvailable)
                                                {
                                                    FingerY[finger] = TPPacket[i1 + 2] + (TPPacket[i1 + 3] << 8);
                                                }

                                                if (TSAvailable)
                                                {
                                                    FingerTouchStrength[finger] = TPPacket[i1 + 4] + (TPPacket[i1 + 5] << 8);
                                                }

                                                if (AreaAvailable)
                                                {
                                                    FingerArea[finger] = TPPacket[i1 + 6] + (TPPacket[i1 + 7] << 8);
                                                }
                                            }
                                            else //big endian
                                            {

                                                if (XAvailable)
                                                {
                                                    FingerX[finger] = (TPPacket[i1 + 0] << 8) + TPPacket[i1 + 1];
                                                }

                                                if (YAvailable)
                                                {
                                                    FingerY[finger] = (TPPacket[i1 + 2] << 8) + TPPacket[i1 + 3];
                                                }

                                                if (TSAvailable)
                                                {
                                                    FingerTouchStrength[finger] = (TPPacket[i1 + 4] << 8) + TPPacket[i1 + 5];
                                                }

                                                if (AreaAvailable)
                                                {
                                                    FingerArea[finger] = (TPPacket[i1 + 6] << 8) + TPPacket[i1 + 7];
                                                }

                                            }

                                            //little endian
                                            if (!IsBigEndian)
                                            {
                                                // A raw X of 65535 means no finger; any other value
                                                // marks the finger active.
                                                if (TPPacket[i1 + 0] + (TPPacket[i1 + 1] << 8) != 65535)
                                                {
                                                    FingerActivityColor[finger] = Brushes.LightGreen;
                                                    if (LineCheckEnabled)
                                                    {
                                                        Line line = new Line();
                                                        line.Stroke = new SolidColorBrush(trackpadModel.XYLineColor[finger]);
                                                        line.StrokeThickness = (double)trackpadModel.XYLineThickness;
                                                        line.StrokeStartLineCap = PenLineCap.Round;
                                                        line.StrokeEndLineCap = PenLineCap.Round;

                                                        // The first active packet of a touch only stores the
                                                        // start point; no segment is drawn yet.
                                                        if (FingerCounter[finger] == 0)
                                                        {
                                                            PrevFingerX[finger] = TPPacket[i1 + 0] + (TPPacket[i1 + 1] << 8);
                                                            // Y is rebuilt from the packet bytes here rather
                                                            // than taken from FingerY, so it is recorded even
                                                            // when YAvailable is false.
                                                            PrevFingerY[finger] = TPPacket[i1 + 2] + (TPPacket[i1 + 1 + 2] << 8);
                                                            FingerCounter[finger]++;
                                                        }
                                                        else
                                                        {
                                                            // A zero resolution would scale every coordinate to
                                                            // infinity, so it is set to 1 before scaling.
                                                            if (XResolution == 0)
                                                            {
                                                                XResolution = 1;
                                                            }
                                                            if (YResolution == 0)
                                                            {
                                                                YResolution = 1;
                                                            }
                                                            // Scaling example: PrevFingerX 400, XResolution 1000
                                                            // and XResolutionScaled 500 give X1 = 200 pixels. X2
                                                            // is the current raw X scaled the same way.
                                                            line.X1 = (double)((PrevFingerX[finger]) / XResolution * XResolutionScaled);
                                                            line.Y1 = (double)((PrevFingerY[finger]) / YResolution * YResolutionScaled);
                                                            line.X2 = (double)((TPPacket[i1 + 0] + (TPPacket[i1 + 1] << 8)) / (double)XResolution * (double)XResolutionScaled);
                                                            line.Y2 = (double)((TPPacket[i1 + 2] + (TPPacket[i1 + 1 + 2] << 8)) / (double)YResolution * (double)YResolutionScaled);
                                                            PrevFingerX[finger] = TPPacket[i1 + 0] + (TPPacket[i1 + 1] << 8);
                                                            PrevFingerY[finger] = TPPacket[i1 + 2] + (TPPacket[i1 + 1 + 2] << 8);
                                                            // Segments accumulate on FingerLinesCanvas for as
                                                            // long as the canvas lives.
                                                            FingerLinesCanvas.Children.Add(line);
                                                        }
                                                    }
                                                    if (MarkerCheckEnabled)
                                                    {
                                                        // The marker takes the finger's trace color, so
                                                        // traces and markers for the same finger match.
                                                        CircleMarkers[finger].Stroke = new SolidColorBrush(trackpadModel.XYLineColor[finger]);
                                                        CircleMarkers[finger].StrokeThickness = (double)trackpadModel.XYMarkerSize;
                                                        CircleMarkers[finger].Width = (double)(trackpadModel.XYMarkerSize * 5);
                                                        CircleMarkers[finger].Height = (double)(trackpadModel.XYMarkerSize * 5);
                                                        CircleMarkers[finger].Fill = Brushes.Transparent;
                                                        CircleMarkers[finger].Visibility = Visibility.Visible;
                                                        double TempFingerX = (double)((TPPacket[i1 + 0] + (TPPacket[i1 + 1] << 8)) / (double)XResolution * (double)XResolutionScaled);
                                                        double TempFingerY = (double)((TPPacket[i1 + 2] + (TPPacket[i1 + 1 + 2] << 8)) / (double)YResolution * (double)YResolutionScaled);
                                                        // Centers the ellipse on the position: with size 3
                                                        // the diameter is 15 and the offset is 15 / 2 = 7 by
                                                        // integer division.
                                                        Canvas.SetTop(CircleMarkers[finger], TempFingerY - trackpadModel.XYMarkerSize * 5 / 2);
                                                        Canvas.SetLeft(CircleMarkers[finger], TempFingerX - trackpadModel.XYMarkerSize * 5 / 2);
                                                    }

                                                }
                                                else
                                                {
                                                    //finger not active
                                                    FingerActivityColor[finger] = Brushes.Transparent;
                                                    // Going inactive resets FingerCounter, so the next
                                                    // touch starts a new trace, and hides the marker.
                                                    FingerCounter[finger] = 0;
                                                    CircleMarkers[finger].Visibility = Visibility.Collapsed;

                                                }
                                            }
                                            else //big endian
                                            {
                                                // Big-endian counterpart with the same activity test
                                                // and drawing; the first byte of each pair is the
                                                // high byte.
                                                if ((TPPacket[i1 + 0] << 8) + TPPacket[i1 + 1] != 65535)
                                                {
                                                    FingerActivityColor[finger] = Brushes.LightGreen;
                                                    if (LineCheckEnabled)
                                                    {
                                                        Line line = new Line();
                                                        line.Stroke = new SolidColorBrush(trackpadModel.XYLineColor[finger]);
                                                        line.StrokeThickness = (double)trackpadModel.XYLineThickness;
                                                        line.StrokeStartLineCap = PenLineCap.Round;
                                                        line.StrokeEndLineCap = PenLineCap.Round;

                                                        if (FingerCounter[finger] == 0)
                                                        {
                                                            PrevFingerX[finger] = (TPPacket[i1 + 0] << 8) + TPPacket[i1 + 1];
                                                            PrevFingerY[finger] = (TPPacket[i1 + 2] << 8) + TPPacket[i1 + 1 + 2];
                                                            FingerCounter[finger]++;
                                                        }
                                                        else
                                                        {
                                                            if (XResolution == 0)
                                                            {
                                                                XResolution = 1;
                                                            }
                                                            if (YResolution == 0)
                                                            {
                                                                YResolution = 1;
                                                            }
                                                            line.X1 = (double)((PrevFingerX[finger]) / XResolution * XResolutionScaled);
                                                            line.Y1 = (double)((PrevFingerY[finger]) / YResolution * YResolutionScaled);
                                                            line.X2 = (double)(((TPPacket[i1 + 0] << 8) + TPPacket[i1 + 1]) / (double)XResolution * (double)XResolutionScaled);
                                                            line.Y2 = (double)(((TPPacket[i1 + 2] << 8) + TPPacket[i1 + 1 + 2]) / (double)YResolution * (double)YResolutionScaled);
                                                            PrevFingerX[finger] = (TPPacket[i1 + 0] << 8) + TPPacket[i1 + 1];
                                                            PrevFingerY[finger] = (TPPacket[i1 + 2] << 8) + TPPacket[i1 + 1 + 2];
                                                            FingerLinesCanvas.Children.Add(line);
                                                        }
                                                    }
                                                    if (MarkerCheckEnabled)
                                                    {
                                                        CircleMarkers[finger].Stroke = new SolidColorBrush(trackpadModel.XYLineColor[finger]);
                                                        CircleMarkers[finger].StrokeThickness = (double)trackpadModel.XYMarkerSize;
                                                        CircleMarkers[finger].Width = (double)(trackpadModel.XYMarkerSize * 5);
                                                        CircleMarkers[finger].Height = (double)(trackpadModel.XYMarkerSize * 5);
                                                        CircleMarkers[finger].Fill = Brushes.Transparent;
                                                        CircleMarkers[finger].Visibility = Visibility.Visible;
                                                        double TempFingerX = (double)(((TPPacket[i1 + 0] << 8) + TPPacket[i1 + 1]) / (double)XResolution * (double)XResolutionScaled);
                                                        double TempFingerY = (double)(((TPPacket[i1 + 2] << 8) + TPPacket[i1 + 1 + 2]) / (double)YResolution * (double)YResolutionScaled);
                                                        Canvas.SetTop(CircleMarkers[finger], TempFingerY - trackpadModel.XYMarkerSize * 5 / 2);
                                                        Canvas.SetLeft(CircleMarkers[finger], TempFingerX - trackpadModel.XYMarkerSize * 5 / 2);
                                                    }
                                                }
                                                else
                                                {
                                                    //finger not active
                                                    FingerActivityColor[finger] = Brushes.Transparent;
                                                    FingerCounter[finger] = 0;
                                                    CircleMarkers[finger].Visibility = Visibility.Collapsed;

                                                }

                                            }

                                            finger++;

                                        }
                                    }
                                    else //if the custom fingerdata structure is defined
                                    {
                                        int finger = 0;
                                        // In the custom structure each finger occupies
                                        // AmountOfBytesPerFinger bytes, and
                                        // AllCustomFingerData[finger] lists the properties decoded
                                        // from them.
                                        for (int i1 = fingerstreamingindex; i1 < fingerstreamingindex + MaxAmountOfFingers * AmountOfBytesPerFinger; i1 = i1 + AmountOfBytesPerFinger)
                                        {
                                            int FingerXValue = 0;
                                            int FingerYValue = 0;
                                            bool FingerConfidenceCheck = true;
                                            foreach (CustomFingerDataProperty fingerdataproperty in AllCustomFingerData[finger])
                                            {
                                                // Each property gets only this finger's slice, so
                                                // its offsets are relative to the finger's first
                                                // byte.
                                                fingerdataproperty.CalculateFinalDisplayedValue(TPPacket.GetRange(i1, AmountOfBytesPerFinger));
                                                if (fingerdataproperty.IsFingerX)
                                                {
                                                    // FinalDisplayedValue is text, and int.Parse throws
                                                    // if it is not a whole number.
                                                    FingerXValue = int.Parse(fingerdataproperty.FinalDisplayedValue);
                                                }
                                                if (fingerdataproperty.IsFingerY)
                                                {
                                                    FingerYValue = int.Parse(fingerdataproperty.FinalDisplayedValue);
                                                }
                                                // When there are several confidence properties, the
                                                // last one decides.
                                                if (fingerdataproperty.IsFingerConfidence)
                                                {
                                                    if (fingerdataproperty.FinalDisplayedValue == fingerdataproperty.Confidence_DrawIf)
                                                    {
                                                        FingerConfidenceCheck = true;
                                                    }
                                                    else
                                                    {
                                                        FingerConfidenceCheck = false;
                                                    }
                                                }
                                            }
                                            bool IsFingerConfidenceCheck = true;
                                            // Confidence takes effect only when the feature is
                                            // switched on; otherwise every finger passes.
                                            if (FingerConfidenceFeatureOn)
                                            {
                                                IsFingerConfidenceCheck = FingerConfidenceCheck;
                                            }
                                            if (IsFingerConfidenceCheck)
                                            {
                                                // If no property is marked as X, FingerXValue stays
                                                // 0 and the finger counts as active.
                                                if (FingerXValue != 65535)
                                                {
                                                    FingerActivityColor[finger] = Brushes.LightGreen;
                                                    if (LineCheckEnabled)
                                                    {
                                                        Line line = new Line();
                                                        line.Stroke = new SolidColorBrush(trackpadModel.XYLineColor[finger]);
                                                        line.StrokeThickness = (double)trackpadModel.XYLineThickness;
                                                        line.StrokeStartLineCap = PenLineCap.Round;
                                                        line.StrokeEndLineCap = PenLineCap.Round;

                                                        //nothing should happen at the every first packet
                                                        if (FingerCounter[finger] == 0)
                                                        {
                                                            PrevFingerX[finger] = FingerXValue;
                                                            PrevFingerY[finger] = FingerYValue;
                                                            FingerCounter[finger]++;
                                                        }
                                                        else
                                                        {
                                                            if (XResolution == 0)
                                                            {
                                                                XResolution = 1;
                                                            }
                                                            if (YResolution == 0)
                                                            {
                                                                YResolution = 1;
                                                            }

                                                            // The same scaling as the plain layout, applied to
                                                            // the values the properties produced.
                                                            line.X1 = (double)((PrevFingerX[finger]) / XResolution * XResolutionScaled);
                                                            line.Y1 = (double)((PrevFingerY[finger]) / YResolution * YResolutionScaled);
                                                            line.X2 = FingerXValue / (double)XResolution * (double)XResolutionScaled;
                                                            line.Y2 = FingerYValue / (double)YResolution * (double)YResolutionScaled;
                                                            PrevFingerX[finger] = FingerXValue;
                                                            PrevFingerY[finger] = FingerYValue;
                                                            FingerLinesCanvas.Children.Add(line);
                                                        }
                                                    }
                                                    if (MarkerCheckEnabled)
                                                    {
                                                        CircleMarkers[finger].Stroke = new SolidColorBrush(trackpadModel.XYLineColor[finger]);
                                                        CircleMarkers[finger].StrokeThickness = (double)trackpadModel.XYMarkerSize;
                                                        CircleMarkers[finger].Width = (double)(trackpadModel.XYMarkerSize * 5);
                                                        CircleMarkers[finger].Height = (double)(trackpadModel.XYMarkerSize * 5);
                                                        CircleMarkers[finger].Fill = Brushes.Transparent;
                                                        CircleMarkers[finger].Visibility = Visibility.Visible;
                                                        double TempFingerX = (double)(FingerXValue / (double)XResolution * (double)XResolutionScaled);
                                                        double TempFingerY = (double)(FingerYValue / (double)YResolution * (double)YResolutionScaled);
                                                        Canvas.SetTop(CircleMarkers[finger], TempFingerY - trackpadModel.XYMarkerSize * 5 / 2);
                                                        Canvas.SetLeft(CircleMarkers[finger], TempFingerX - trackpadModel.XYMarkerSize * 5 / 2);
                                                    }
                                                }
                                                else //if the finger x value is none
                                                {
                                                    // An X of 65535 from the properties means no finger:
                                                    // the trace restarts and the marker is hidden.
                                                    FingerActivityColor[finger] = Brushes.Transparent;
                                                    FingerCounter[finger] = 0;
                                                    CircleMarkers[finger].Visibility = Visibility.Collapsed;
                                                }

                                            }
                                            else //if finger confidence feature on and the details don't match
                                            {
                                                // A failed confidence check hides the finger exactly
                                                // like a missing one.
                                                FingerActivityColor[finger] = Brushes.Transparent;
                                                FingerCounter[finger] = 0;
                                                CircleMarkers[finger].Visibility = Visibility.Collapsed;

                                            }
                                            finger++;

                                        }

                                    }


                                }
                                else //if it is PXM finger data
                                {
                                    //pxm finger streams as X lower 4 bits <<4 + X upper 4 bits >> 4
                                    if (XAvailable)
                                    {
                                        // Example: bytes 0x12, 0x34, 0xAB give X = 0x120 + 0xB =
                                        // 299 and Y = 0x340 + 0xA = 842, each a 12-bit value.
                                        FingerX[0] = (TPPacket[fingerstreamingindex] << 4) + (TPPacket[fingerstreamingindex + 2] & 0x0F);
                                    }

                                    if (YAvailable)
                                    {
                                        FingerY[0] = (TPPacket[fingerstreamingindex + 1] << 4) + ((TPPacket[fingerstreamingindex + 2] & 0xF0) >> 4);
                                    }

                                    if (TSAvailable)
                                    {
                                        // Touch strength is two bytes with the first as high byte:
                                        // offsets 3 and 4 for finger 0, and 8 and 9 for finger 1.
                                        FingerTouchStrength[0] = TPPacket[fingerstreamingindex + 4] + (TPPacket[fingerstreamingindex + 3] << 8);
                                    }


                                    if (XAvailable)
                                    {
                                        // The second finger repeats the five-byte pattern from
                                        // offset 5.
                                        FingerX[1] = (TPPacket[fingerstreamingindex + 5] << 4) + (TPPacket[fingerstreamingindex + 7] & 0x0F);
                                    }

                                    if (YAvailable)
                                    {
                                        FingerY[1] = (TPPacket[fingerstreamingindex + 6] << 4) + ((TPPacket[fingerstreamingindex + 7] & 0xF0) >> 4);
                                    }

                                    if (TSAvailable)
                                    {
                                        FingerTouchStrength[1] = TPPacket[fingerstreamingindex + 9] + (TPPacket[fingerstreamingindex + 8] << 8);
                                    }

                                    // PXM data always holds two fingers, so exactly two are
                                    // processed here.
                                    for (int finger = 0; finger < 2; finger++)
                                    {
                                        // A finger is inactive when X is 0 or 4095, the all-ones
                                        // value of the 12-bit composition.
                                        if ((FingerX[finger] != 4095) && (FingerX[finger] != 0))
                                        {
                                            FingerActivityColor[finger] = Brushes.LightGreen;
                                            if (LineCheckEnabled)
                                            {
                                                Line line = new Line();
                                                line.Stroke = new SolidColorBrush(trackpadModel.XYLineColor[finger]);
                                                line.StrokeThickness = (double)trackpadModel.XYLineThickness;
                                                line.StrokeStartLineCap = PenLineCap.Round;
                                                line.StrokeEndLineCap = PenLineCap.Round;

                                                if (FingerCounter[finger] == 0)
                                                {
                                                    PrevFingerX[finger] = FingerX[finger];
                                                    PrevFingerY[finger] = FingerY[finger];
                                                    FingerCounter[finger]++;
                                                }
                                                else
                                                {
                                                    if (XResolution == 0)
                                                    {
                                                        XResolution = 1;
                                                    }
                                                    if (YResolution == 0)
                                                    {
                                                        YResolution = 1;
                                                    }
                                                    line.X1 = (double)((PrevFingerX[finger]) / XResolution * XResolutionScaled);
                                                    line.Y1 = (double)((PrevFingerY[finger]) / YResolution * YResolutionScaled);
                                                    line.X2 = (double)FingerX[finger] / (double)XResolution * XResolutionScaled;
                                                    line.Y2 = (double)FingerY[finger] / (double)YResolution * YResolutionScaled;
                                                    PrevFingerX[finger] = FingerX[finger];
                                                    PrevFingerY[finger] = FingerY[finger];
                                                    FingerLinesCanvas.Children.Add(line);
                                                }
                                                // In PXM mode markers sit inside the line branch and
                                                // take their position from line.X2 and line.Y2.
                                                // Those keep their default 0 on the packet that only
                                                // records a start point.
                                                if (MarkerCheckEnabled)
                                                {
                                                    CircleMarkers[finger].Stroke = new SolidColorBrush(trackpadModel.XYLineColor[finger]);
                                                    CircleMarkers[finger].StrokeThickness = (double)trackpadModel.XYMarkerSize;
                                                    CircleMarkers[finger].Width = (double)(trackpadModel.XYMarkerSize * 5);
                                                    CircleMarkers[finger].Height = (double)(trackpadModel.XYMarkerSize * 5);
                                                    CircleMarkers[finger].Fill = Brushes.Transparent;
                                                    CircleMarkers[finger].Visibility = Visibility.Visible;
                                                    Canvas.SetTop(CircleMarkers[finger], line.Y2 - trackpadModel.XYMarkerSize * 5 / 2);
                                                    Canvas.SetLeft(CircleMarkers[finger], line.X2 - trackpadModel.XYMarkerSize * 5 / 2);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            //finger not active
                                            FingerActivityColor[finger] = Brushes.Transparent;
                                            FingerCounter[finger] = 0;
                                            CircleMarkers[finger].Visibility = Visibility.Collapsed;
                                        }
                                    }

                                }


                            }
                          

                            if (CircularDisplayActive)
                            {
                                int WheelCount = 0;
                                // Wheel data uses an eight-byte stride per finger with
                                // little-endian fields: raw output at 0-1, touch strength at 4-5,
                                // area at 6-7. Bytes 2 and 3 are not read.
                                for (int out_val = circularfingerstreamingindex; out_val < circularfingerstreamingindex + MaxAmountOfFingers * 8; out_val = out_val + 8)
                                {
                                    WheelOutput[WheelCount] = TPPacket[out_val + 0] + (TPPacket[out_val + 1] << 8);

                                    // Example: raw 900 with XResolution 3600 gives 900 / 3600 *
                                    // 360 = 90.0 degrees.
                                    Angle[WheelCount] = Math.Round(((double)TPPacket[out_val + 0] + (TPPacket[out_val + 1] << 8)) / (double)XResolution * 360, 1);

                                    WheelFingerTouchStrength[WheelCount] = TPPacket[out_val + 4 + 0] + (TPPacket[out_val + 4 + 1] << 8);

                                    WheelFingerArea[WheelCount] = TPPacket[out_val + 6 + 0] + (TPPacket[out_val + 6 + 1] << 8);

                                    if (WheelOutput[WheelCount] != 65535)
                                    {
                                        WheelFingerActivityColor[WheelCount] = Brushes.LightGreen;

                                        // A 20-pixel tick with a -10 margin, so its Canvas.Left
                                        // and Canvas.Top mark its center.
                                        CircleTick[WheelCount].Height = 20;
                                        CircleTick[WheelCount].Width = 20;

                                        CircleTick[WheelCount].Fill = new SolidColorBrush(WheelXYLineColor[WheelCount]);
                                        CircleTick[WheelCount].Margin = new Thickness(-10, -10, 0, 0);
                                        // tickadded makes sure each tick ellipse is added to
                                        // FingerLinesCanvas only once, because adding an element
                                        // that already has a parent throws.
                                        if (!tickadded[WheelCount])
                                        {
                                            FingerLinesCanvas.Children.Add(CircleTick[WheelCount]);
                                            tickadded[WheelCount] = true;
                                        }
                                        // Example: WheelResolution 1024, raw 256 and offset 0 give
                                        // 90 degrees.
                                        double angle = (((double)TPPacket[out_val + 0] + (TPPacket[out_val + 1] << 8)) / (double)WheelResolution) * 360 + (double)WheelAngleOffset;

                                        // Polar placement around the canvas center. At 90 degrees
                                        // cos is 0 and sin is 1, so with both scaled sizes at 400
                                        // the tick lands at Left 200, Top 400. That is the bottom
                                        // of the circle, since canvas Y grows downward.
                                        double x = (double)XResolutionScaled / 2 * Math.Cos(angle * Math.PI / 180);
                                        double y = (double)YResolutionScaled / 2 * Math.Sin(angle * Math.PI / 180);

                                        CircleTick[WheelCount].SetValue(Canvas.LeftProperty, x + (double)XResolutionScaled / 2);
                                        CircleTick[WheelCount].SetValue(Canvas.TopProperty, y + (double)YResolutionScaled / 2);
                                    }
                                    else
                                    {
                                        // The tick stays on the canvas but is invisible until the
                                        // finger returns.
                                        CircleTick[WheelCount].Fill = Brushes.Transparent;
                                        WheelFingerActivityColor[WheelCount] = Brushes.Transparent;
                                    }


                                    WheelCount++;
                                }

                            }
                        }
                    }
                }
            }
        }


       
        /// <summary>
        /// Combines the bytes named by an index string such as "6-7" or "6" into one integer in the
        /// given byte order. One- or two-byte values can optionally be sign-extended.
        /// </summary>
        public int CalculateValue(List<byte> values, string streamingindex, string signedvalue, string endian)
        {


            int result = 0;
            try
            {


                //extract starting and endingindex
                int StartingIndex;
                int EndingIndex;
                // "a-b" gives a byte range; a bare number reads one byte, for which byte order
                // makes no difference.
                if (streamingindex.Contains('-'))
                {
                    StartingIndex = int.Parse(streamingindex.Split('-')[0]);
                    EndingIndex = int.Parse(streamingindex.Split('-')[1]);
                }
                else
                {
                    StartingIndex = int.Parse(streamingindex);
                    EndingIndex = int.Parse(streamingindex);
                }
                //if streamingindex only refers to one byte (endian does not matter) the Index does not affect (stays % byte as declared)

                //cycling through the index (for instance if index = 18-19, that is two bytes. little endian would make it 1x2^8+0x2^0= 256, swapped its 0x2^8 + 1x2^0 = 1)
                int PowerIndex = 0;
                // Shift count for the first byte in big-endian order; it counts down so the last
                // byte gets shift 0.
                int PowerHighIndex = EndingIndex - StartingIndex; //to ensure we don't have to go beyond, (issue in big endian)

                //little endian, the byte cycles higher with higher index
                if (endian.ToLower() == "little")
                {
                    // Little-endian: bytes 0x34, 0x12 at "18-19" give 0x34 + (0x12 << 8) = 0x1234
                    // = 4660.
                    for (int CntChangingModulo = StartingIndex; CntChangingModulo <= EndingIndex; CntChangingModulo++)
                    {
                        result += values[CntChangingModulo] << 8 * PowerIndex; //power equals the index for little endian
                        PowerIndex++;
                    }
                }
                else if (endian.ToLower() == "big") //cycling the cycling for the last to be the power 0 for the last value
                {
                    // Big-endian: the same bytes give (0x34 << 8) + 0x12 = 0x3412 = 13330. Any
                    // endian string other than little or big leaves 0.
                    for (int CntChangingModulo = StartingIndex; CntChangingModulo <= EndingIndex; CntChangingModulo++)
                    {
                        result += values[CntChangingModulo] << 8 * PowerHighIndex; //power equals the index
                        PowerHighIndex--;

                    }


                }

                int NumberOfBytes = EndingIndex - StartingIndex + 1;
                if (signedvalue.ToLower() == "true")
                {
                    //convert first byte to signed if signed value has been determined to be true
                    if (NumberOfBytes == 1)
                    {
                        // One byte 0xFF becomes -1, and two bytes 0xFFFE become -2. Other widths
                        // stay unsigned.
                        result = (sbyte)(result);
                    }
                    if (NumberOfBytes == 2)
                    {
                        result = (short)(result);
                    }
                }
            }
            catch
            {

            }

            // Any exception, such as an unparsable index string or an index past the packet end,
            // is swallowed. The result is whatever was accumulated so far, or 0 if parsing failed.
            return result;


        }
        /// <summary>
        /// add optional bitindices parameter
        /// </summary>
        /// <param name="values"></param>
        /// <param name="streamingindex"></param>
        /// <param name="signedvalue"></param>
        /// <param name="endian"></param>
        /// <param name="bitindices"></param>
        /// <returns></returns>
        public int CalculateValue(List<byte> values, string streamingindex, string signedvalue, string endian, string bitindices)
        {


            // Unlike the four-argument overload, there is no try/catch, so parse or range errors
            // reach the caller. The bytes are combined and sign-handled as in that overload before
            // the bit spec is applied.
            int result = 0;
            //extract starting and endingindex
            int StartingIndex = 0;
            int EndingIndex = 0;
            if (streamingindex.Contains('-'))
            {
                StartingIndex = int.Parse(streamingindex.Split('-')[0]);
                EndingIndex = int.Parse(streamingindex.Split('-')[1]);
            }
            else
            {
                StartingIndex = int.Parse(streamingindex);
                EndingIndex = int.Parse(streamingindex);
            }
            //if streamingindex only refers to one byte (endian does not matter) the Index does not affect (stays % byte as declared)

            //cycling through the index (for instance if index = 18-19, that is two bytes. little endian would make it 1x2^8+0x2^0= 256, swapped its 0x2^8 + 1x2^0 = 1)
            int PowerIndex = 0;
            int PowerHighIndex = EndingIndex - StartingIndex; //to ensure we don't have to go beyond, (issue in big endian)

            //little endian, the byte cycles higher with higher index
            if (endian.ToLower() == "little")
            {
                for (int CntChangingModulo = StartingIndex; CntChangingModulo <= EndingIndex; CntChangingModulo++)
                {
                    result += values[CntChangingModulo] << 8 * PowerIndex; //power equals the index for little endian
                    PowerIndex++;
                }
            }
            else if (endian.ToLower() == "big") //cycling the cycling for the last to be the power 0 for the last value
            {
                for (int CntChangingModulo = StartingIndex; CntChangingModulo <= EndingIndex; CntChangingModulo++)
                {
                    result += values[CntChangingModulo] << 8 * PowerHighIndex; //power equals the index
                    PowerHighIndex--;

                }

            }

            int NumberOfBytes = EndingIndex - StartingIndex + 1;
            // Sign extension runs before bit extraction, so a range over high bits of a negative
            // two-byte value reads the extended bits.
            if (signedvalue.ToLower() == "true")
            {
                //convert first byte to signed if signed value has been determined to be true
                if (NumberOfBytes == 1)
                {
                    result = (sbyte)(result);
                }
                if (NumberOfBytes == 2)
                {
                    result = (short)(result);
                }
            }

            //special treatment in case 2 bits
            if (bitindices.Contains(','))
            {
                // A spec like "4-7,0-3" concatenates two bit ranges, and the combined value from
                // above is replaced. Positions 0-31 address the start byte and 32-63 the end byte.
                result = CreateCompositeInt(new int[] { values[StartingIndex], values[EndingIndex] }, new int[] { int.Parse(bitindices.Split(',')[0].Split('-')?[0]), int.Parse(bitindices.Split(',')[1].Split('-')?[0]) }, new int[] { int.Parse(bitindices.Split(',')[0].Split('-')?[1]), int.Parse(bitindices.Split(',')[1].Split('-')?[1]) });
            }
            else
            {
                // A single "start-end" range extracts those bits of the combined value, shifted
                // down to bit 0. A single index without '-' extracts just that bit.
                result = GetInteger(result, int.Parse(bitindices.Split('-')?[0] ?? bitindices), int.Parse(bitindices.Split('-').ElementAtOrDefault(1) ?? bitindices));
            }




            return result;


        }

        /// <summary>
        /// Returns bits startindex to endindex of value, shifted down to bit 0. Example: 0xA5
        /// (10100101) with 4-7 takes bits 0,1,0,1 and gives 0b1010 = 10.
        /// </summary>
        private int GetInteger(int value, int startindex, int endindex)
        {
            int[] dest = new int[1];
            BitArray ba1 = new BitArray(new int[1] { value });
            // The buffer is 16 bits wide, so a range longer than 16 bits throws, and the result is
            // never negative and stays below 65536.
            BitArray BaTemp = new BitArray(16);
            int BitCount = 0;
            for (int bit = startindex; bit <= endindex; ++bit)
            {
                BaTemp[BitCount] = ba1[bit];
                BitCount++;

            }
            BaTemp.CopyTo(dest, 0);
            return dest[0];
        }

        /// <summary>
        /// Concatenates several bit ranges from two values into the low bits of one int, in the
        /// order the ranges are given.
        /// </summary>
        public int CreateCompositeInt(int[] values, int[] startindices, int[] endindices)
        {
            int composite = 0;
            BitArray CompositeBitArray = new BitArray(new int[1] { composite });
            int[] destination = new int[1];
            int LastBitCount = 0;
            // A 64-bit view: values[0] fills bits 0-31 and values[1] bits 32-63. Example: 0xA5
            // with ranges 4-7 then 0-3 yields 0x5A = 90, the two nibbles swapped.
            BitArray ArrayOfBits = new BitArray(new int[2] { values[0], values[1] });
            for (int indice = 0; indice < startindices.Count(); indice++)
            {
                // Bits are copied in order into consecutive result positions; more than 32 bits in
                // total throws, since the result array holds 32.
                for (int bit = startindices[indice]; bit <= endindices[indice]; bit++)
                {
                    CompositeBitArray[LastBitCount] = ArrayOfBits[bit];
                    LastBitCount++;
                }
            }
            CompositeBitArray.CopyTo(destination, 0);
            return destination[0];
        }

        /// <summary>
        /// Static, acting on the shared trackpadModel instance rather than on any particular
        /// object.
        /// </summary>
        public static void StopTrackpad()
        {
            trackpadModel.TrackpadSettingsEnabled = false;
            // Stopping the timer does not empty TPCollection; packets already queued are processed
            // after the next StartTrackpad.
            trackpadModel.dt.Stop();

            //removing **SOME** trackpad ui after leaving
            trackpadModel.TPCanvas?.Children.Clear();

            //if you changed the canvas module value grid, and then go to trackpad, it will reset
            trackpadModel.FingerDataStackPanel?.Children.Clear();

            // True when the Trackpad node has an RxTxMapping attribute and false otherwise; the
            // node itself must exist.
            trackpadModel.RxTxMappingAvailable = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad").Attributes["RxTxMapping"]?.Value == null ? false : true;
            trackpadModel.FingerLinesCanvas?.Children.Clear();
            // A fresh canvas replaces the cleared one. FingerLinesCanvas raises no
            // PropertyChanged, so views holding the old instance must read the property again.
            trackpadModel.FingerLinesCanvas = new Canvas() { Background = Brushes.Transparent };
            trackpadModel.MaxFingersChanged = true;
        }

        public System.Windows.Media.Color ConvertHexToColor(string hex)
        {
            // Accepts any text WPF's ColorConverter understands, such as "#RRGGBB" or a named
            // color, and throws for text it cannot parse.
            return (Color)ColorConverter.ConvertFromString(hex);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call does nothing when no one has subscribed.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// True when every bit index in a ';'-separated spec is at most 7, that is, fits inside one
        /// byte.
        /// </summary>
        public bool IsBitIndexOnlyOneByte(string v)
        {
            bool result = true;
            foreach (string bitindice in v.Split(';'))
            {
                // For "a-b" only the end b is checked: "0-7;8" returns false because of the 8.
                if (bitindice.Contains('-'))
                {
                    int bitindex;
                    // Entries that do not parse are ignored. "0-3,4-7" splits into "0", "3,4" and
                    // "7", and "3,4" fails TryParse, so such composite entries never produce
                    // false. An empty spec returns true.
                    if (int.TryParse(bitindice.Split('-')[1], out bitindex))
                    {
                        if (bitindex > 7)
                        {
                            result = false;
                        }
                    }
                }
                else
                {
                    int bitindex;
                    if (int.TryParse(bitindice, out bitindex))
                    {
                        if (bitindex > 7)
                        {
                            result = false;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Reports problems with the Trackpad node through XMLValidator; if the node is missing, no
        /// messages are added.
        /// </summary>
        public void ValidateXMLVariables()
        {
            XmlNode trackpad = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");

            if (trackpad != null)
            {
                #region xresolution
                if ((trackpad.Attributes["XResolution"] != null))
                {
                    try
                    {
                        // Parsing only validates; the parsed value is discarded.
                        int.Parse(trackpad.Attributes["XResolution"].Value);
                        
                    }
                    catch
                    {
                        // Non-numeric values, including ones too large for int, are treated as
                        // paths under /IC/Modules/Tree/ and are errors only when no node exists
                        // there.
                        if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + trackpad.Attributes["XResolution"].Value) == null)
                        {
                            XMLValidator.AddMessage("ERROR", "Trackpad", "'XResolution' attribute value of '" + trackpad.Attributes["XResolution"].Value + "' could not be parsed as an int or found as path in tree.");
                        }
                    }



                }
                else
                {
                    // XResolution is mandatory, so its absence is an ERROR.
                    XMLValidator.AddMessage("ERROR", "Trackpad", "'XResolution' attribute undefined.");
                }
                #endregion
               
                #region yresolution
                if ((trackpad.Attributes["YResolution"] != null))
                {
                    try
                    {
                        int.Parse(trackpad.Attributes["YResolution"].Value);
                    }
                    catch
                    {
                        // The same fallback as XResolution: an unparsable value must name an
                        // existing tree node.
                        if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + trackpad.Attributes["YResolution"].Value) == null)
                        {
                            XMLValidator.AddMessage("ERROR", "Trackpad", "'YResolution' attribute value of '" + trackpad.Attributes["YResolution"].Value + "' could not be parsed as an int or found as path in tree.");
                        }
                    }

                }
                else
                {
                    XMLValidator.AddMessage("ERROR", "Trackpad", "'YResolution' attribute undefined.");
                }
                #endregion

                #region SwitchXYBit
                if ((trackpad.Attributes["SwitchXYBit"] != null))
                {
                    // SwitchXYBit is never parsed as a number; it must name a tree node.
                    if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + trackpad.Attributes["SwitchXYBit"].Value) == null)
                    {
                        XMLValidator.AddMessage("ERROR", "Trackpad", "'SwitchXYBit' attribute value of '" + trackpad.Attributes["SwitchXYBit"].Value + "' could not be found as path in tree.");
                    }

                }
                else
                {
                    // Missing SwitchXYBit is reported at INFO level only.
                    XMLValidator.AddMessage("INFO", "Trackpad", "'SwitchXYBit' attribute undefined, optional.");
                }
                #endregion

                #region Amountrows
                if ((trackpad.Attributes["AmountOfRxs"] != null) )
                {
                    try
                    {
                        // Numeric values above 60 are errors; 60 and below, including negative
                        // values, produce no message.
                        if(int.Parse(trackpad.Attributes["AmountOfRxs"].Value)>60)
                        {
                            XMLValidator.AddMessage("ERROR", "Trackpad", "'AmountOfRxs' attribute value of '" + trackpad.Attributes["AmountOfRxs"].Value + "' is higher than the limit of 60.");
                        }
                        
                    }
                    catch
                    {
                        if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + trackpad.Attributes["AmountOfRxs"].Value) == null)
                        {
                            XMLValidator.AddMessage("ERROR", "Trackpad", "'AmountOfRxs' attribute value of '" + trackpad.Attributes["AmountOfRxs"].Value + "' could not be parsed as an int or found as path in tree.");
                        }
                    }
                }
                else
                {
                    XMLValidator.AddMessage("ERROR", "Trackpad", "'AmountOfRxs' attribute undefined.");
                }
                #endregion

                #region Amountcolumns
                if ((trackpad.Attributes["AmountOfTxs"] != null) )
                {
                    try
                    {
                        // The same limit of 60 as AmountOfRxs, applied to the Tx count.
                        if (int.Parse(trackpad.Attributes["AmountOfTxs"].Value) > 60)
                        {
                            XMLValidator.AddMessage("ERROR", "Trackpad", "'AmountOfTxs' attribute value of '" + trackpad.Attributes["AmountOfTxs"].Value + "' is higher than the limit of 60.");
                        }
                    }
                    catch
                    {
                        if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + trackpad.Attributes["AmountOfTxs"].Value) == null)
                        {
                            XMLValidator.AddMessage("ERROR", "Trackpad", "'AmountOfTxs' attribute value of '" + trackpad.Attributes["AmountOfTxs"].Value + "' could not be parsed as an int or found as path in tree.");
                        }
                    }
                  
                }
                else
                {
                    XMLValidator.AddMessage("ERROR", "Trackpad", "'AmountOfTxs' attribute undefined.");
                }
                #endregion

                #region RxTxMapping
                //mandatory if touch
                
                if (trackpad.Attributes["RxTxMapping"]?.Value != null)
                {
                    // RxTxMapping is optional, but when given it must point to an existing tree
                    // node that has child nodes.
                    XmlNode RxTxMapping = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + trackpad.Attributes["RxTxMapping"].Value);

                    if (RxTxMapping == null)
                    {
                        XMLValidator.AddMessage("ERROR", "Trackpad", "'RxTxMapping' attribute value of '" + trackpad.Attributes["RxTxMapping"].Value + "' could not be found in tree.");
                    }
                    else if (RxTxMapping.ChildNodes.Count == 0)
                    {
                        XMLValidator.AddMessage("ERROR", "Trackpad", "'RxTxMapping' node in tree has no childnodes.");
                    }
                }
                #endregion

                #region MaxFingers
                if ((trackpad.Attributes["MaxFingers"] != null))
                {
                    try
                    {
                        // Numeric values above 10 are errors, which matches the ten default trace
                        // colors in XYLineColor.
                        if (int.Parse(trackpad.Attributes["MaxFingers"].Value) > 10)
                        {
                            XMLValidator.AddMessage("ERROR", "Trackpad", "'MaxFingers' attribute value of '" + trackpad.Attributes["MaxFingers"].Value + "' is higher than the limit of 10.");
                        }
                    }
                    catch
                    {
                        if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + trackpad.Attributes["MaxFingers"].Value) == null)
                        {
                            XMLValidator.AddMessage("ERROR", "Trackpad", "'MaxFingers' attribute value of '" + trackpad.Attributes["MaxFingers"].Value + "' could not be parsed as an int or found as path in tree.");
                        }
                    }




                }
                else
                {
                    XMLValidator.AddMessage("ERROR", "Trackpad", "'MaxFingers' attribute undefined.");
                }
                #endregion
            }
        }
        /// <summary>
        /// The shared instance used by StopTrackpad, and by Dt_Tick through trackpadModel; it is
        /// created when the type is initialized.
        /// </summary>
        public static TrackpadModel trackpadModel = new TrackpadModel();
    }
}
