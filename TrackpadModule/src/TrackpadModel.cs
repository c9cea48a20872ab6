/*
 * Backs the trackpad view: bindable settings and per-finger collections, a timer-driven frame
 * decoder, and the 3D histogram with its heat-map colouring. StartTrackpad hooks Dt_Tick to a
 * dispatcher timer. Each tick drains TPCollection and works out where each enabled data block
 * starts in a frame. It updates cells from the latest frame, and touch bits, snap bits and finger
 * trails from every frame. It then draws lines and markers or, in 3D mode, calls
 * Update3DHistogram, which recolours the bars and drives the gesture demo. Several methods mix
 * this with the static trackpadModel, so their state agrees only when they run on that instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml;
using System.Xml.XPath;
using CommonModule;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using IntegerUpDown = Xceed.Wpf.Toolkit.IntegerUpDown;

namespace TrackpadModule
{
    #region Trackpad Model

    public partial class TrackpadModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared instance. The static StopTrackpad uses it, and instance methods such as Dt_Tick
        /// and Update3DHistogram read it in place of this.
        /// </summary>
        public static TrackpadModel trackpadModel = new TrackpadModel();

        // 3D Trackpad Visualisation
        private bool _istrackpad3d = false;
        public bool IsTrackpad3D
        {
            get
            {
                return _istrackpad3d;

            }
            set
            {
                _istrackpad3d = value;
                OnPropertyChanged("IsTrackpad3D");
            }
        }

        /// <summary>
        /// Its backing field _is3dtooltipactive is declared further down and starts true.
        /// </summary>
        public bool Is3DTooltipActive
        {
            get
            {
                return _is3dtooltipactive;
            }
            set
            {
                _is3dtooltipactive = value;
                OnPropertyChanged("Is3DTooltipActive");
            }
        }

        /// <summary>
        /// Together with Is3DHeatMapCalibrated, this turns on heat-map bar colours. With None
        /// chosen and the 3D view visible, it also makes CountsStreamed true, so frames must then
        /// carry a counts block.
        /// </summary>
        private bool _is3dheatmapactive = false;
        public bool Is3DHeatMapActive
        {
            get
            {
                return _is3dheatmapactive;
            }
            set
            {
                _is3dheatmapactive = value;
                OnPropertyChanged("Is3DHeatMapActive");
            }
        }

        /// <summary>
        /// Gates heat-map colouring in Update3DHistogram. SetStreamingColourRange sets it.
        /// ResetStreamingColourRange clears it, which also happens whenever the streaming-option
        /// signature changes.
        /// </summary>
        private bool _is3dheatmapcalibrated = false;
        public bool Is3DHeatMapCalibrated
        {
            get
            {
                return _is3dheatmapcalibrated;
            }
            set
            {
                _is3dheatmapcalibrated = value;
                OnPropertyChanged("Is3DHeatMapCalibrated");
            }
        }

        /// <summary>
        /// When true, Update3DHistogram holds every bar at floor height and runs Update3DGesture
        /// after the bars. StopTrackpad turns it off.
        /// </summary>
        private bool _isgesturedemoactive = false;
        public bool IsGestureDemoActive
        {
            get
            {
                return _isgesturedemoactive;
            }
            set
            {
                _isgesturedemoactive = value;
                OnPropertyChanged("IsGestureDemoActive");
            }
        }

        private bool _donotshowcalibnotifagain = false;
        public bool DoNotShowCalibNotifAgain
        {
            get
            {
                return _donotshowcalibnotifagain;
            }
            set
            {
                _donotshowcalibnotifagain = value;
                OnPropertyChanged("DoNotShowCalibNotifAgain");
            }
        }

        /// <summary>
        /// Update3DHistogram indexes this list as row * _histogramColumns + col, so it must hold a
        /// bar for every grid position, in that order.
        /// </summary>
        public readonly List<BoxVisual3D> _histogramBars = new List<BoxVisual3D>();

        // bar => (row, column, index now stored so it is directly accessible instead of needing calculations performed)
        public readonly Dictionary<BoxVisual3D, (int index, int row, int col)> _histogramBarInfo = new Dictionary<BoxVisual3D, (int index, int row, int col)>();
        /// <summary>
        /// Sizes the 3D grid. Gesture spheres centre on ((rows-1)*cellSize/2,
        /// (columns-1)*cellSize/2), so 10 rows and 20 columns at cell size 1 give (4.5, 9.5).
        /// </summary>
        public int _histogramRows = 0;

        public int _histogramColumns = 0;

        /// <summary>
        /// Spacing between bar centres, and also the cellSize the gesture animations use to find
        /// the grid centre.
        /// </summary>
        public double HistogramCellSize = 1.0;

        public double HistogramGap = 0.05;

        /// <summary>
        /// Turns a cell's streamed value into bar height. At 0.01, a value of 1500 gives a 15-unit
        /// bar; values below 1 are raised to the 0.01 floor height.
        /// </summary>
        public double HistogramHeightScale = 0.01;

        public List<SphereVisual3D> _fingerMarkers = new List<SphereVisual3D>();

        private bool _is3dtooltipactive = true;

        /// <summary>
        /// Marks whether UpdateStreamingColourRange has taken its first percentile range. The
        /// signature below records which streaming options that range was built for.
        /// </summary>
        private bool _streamingColourRangeInitialized;
        private string _streamingColourOptionsSignature;

        // Tied to finger activation point
        private double _minStreamingValueColour = 0.0;

        /// <summary>
        /// The setter raises no change notification, so code that assigns it raises the
        /// notifications for these and the derived legend values itself.
        /// </summary>
        public double MinStreamingValueColour
        {
            get { return _minStreamingValueColour; }
            set { _minStreamingValueColour = value; }
        }

        // Tied to active point
        private double _maxStreamingValueColour = 0.0;

        public double MaxStreamingValueColour
        {
            get { return _maxStreamingValueColour; }
            set { _maxStreamingValueColour = value; }
        }

        /// <summary>
        /// The legend stops at 0.833, 0.5 and 0.167 of the range, matching the red, yellow and cyan
        /// waypoints in GetStreamingValueColor. A range of 100..700 gives 599.8, 400 and 200.2. The
        /// empty setters let two-way bindings write without effect.
        /// </summary>
        public double StreamingValueColour80
        {
            get { return MinStreamingValueColour + (MaxStreamingValueColour - MinStreamingValueColour) * (0.833); }
            set { }
        }

        public double StreamingValueColour50
        {
            get { return MinStreamingValueColour + (MaxStreamingValueColour - MinStreamingValueColour) * (0.5); }
            set { }
        }

        public double StreamingValueColour20
        {
            get { return MinStreamingValueColour + (MaxStreamingValueColour - MinStreamingValueColour) * (0.167); }
            set { }
        }

        private string _heatmaplegendtitle = "";
        public string HeatMapLegendTitle
        {
            get { return _heatmaplegendtitle; }
            set { _heatmaplegendtitle = value; OnPropertyChanged("HeatMapLegendTitle"); }
        }

        /// <summary>
        /// Part of the CountsStreamed test, so hiding the 3D view while None is chosen changes the
        /// frame layout Dt_Tick expects.
        /// </summary>
        private Visibility _threedvisibility = Visibility.Collapsed;
        public Visibility ThreeDVisibility
        {
            get
            {
                return _threedvisibility;
            }
            set
            {
                _threedvisibility = value;
                OnPropertyChanged("ThreeDVisibility");
            }
        }

        /// <summary>
        /// StartTrackpad shows this in 3D mode, and ClearAndReset3DAnimation collapses it.
        /// </summary>
        private Visibility _threedviewportvisibility = Visibility.Collapsed;
        public Visibility ThreeDViewPortVisibility
        {
            get
            {
                return _threedviewportvisibility;
            }
            set
            {
                _threedviewportvisibility = value;
                OnPropertyChanged("ThreeDViewPortVisibility");
            }
        }

        private Visibility _gesturedemovisibility = Visibility.Collapsed;
        public Visibility GestureDemoVisibility
        {
            get
            {
                return _gesturedemovisibility;
            }
            set
            {
                _gesturedemovisibility = value;
                OnPropertyChanged("GestureDemoVisibility");
            }
        }

        private Visibility _heatmapcheckvisibility;
        public Visibility HeatmapCheckVisibility
        {
            get
            {
                return _heatmapcheckvisibility;
            }
            set
            {
                _heatmapcheckvisibility = value;
                OnPropertyChanged("HeatmapCheckVisibility");
            }
        }

        private Visibility _heatmapscalevisibility = Visibility.Collapsed;
        public Visibility HeatMapScaleVisibility
        {
            get
            {
                return _heatmapscalevisibility;
            }
            set
            {
                _heatmapscalevisibility = value;
                OnPropertyChanged("HeatMapScaleVisibility");
            }
        }

        /// <summary>
        /// Cache the height and colour each bar last received, indexed like _histogramBars.
        /// Update3DHistogram touches a bar's Height, Center or Fill only when the new value
        /// differs.
        /// </summary>
        public double[] _previousBarHeights;
        public Color[] _previousBarColors; // previous bar colours
        /// <summary>
        /// While true, Update3DGesture consumes gesture flags without animating. It turns false
        /// after the first gesture pass, and StopTrackpad sets it back.
        /// </summary>
        public bool FirstUpdate3DGesture = true;

        /// <summary>
        /// Degrees added to each wheel position's angle before the tick is placed on the circle.
        /// </summary>
        public int WheelAngleOffset;

        // general properties
        private bool _rxtxmappingavailable;
        public bool RxTxMappingAvailable
        {
            get { return _rxtxmappingavailable; }
            set { _rxtxmappingavailable = value; OnPropertyChanged("RxTxMappingAvailable"); }
        }
        public XmlNode TrackpadNode { get; set; }
        public XmlNode TrackpadInputGridNode { get; set; }
        public ObservableCollection<int> PrevRxTxMapping = new ObservableCollection<int>(); // uses the OC index, so changes in the txs/rxs are refreshed with variable streaming
        private ObservableCollection<int> _rxtxmapping = new ObservableCollection<int>();
        public ObservableCollection<int> RxTxMapping
        {
            get { return _rxtxmapping; }
            set { _rxtxmapping = value; OnPropertyChanged("RxTxMapping"); }
        }
        public List<IntegerUpDown> RxTxMappingUpDowns { get; set; }
        public string RxTxMappingAddress { get; set; }
        /// <summary>
        /// Dt_Tick returns at once while this is false, leaving queued frames for a later tick.
        /// </summary>
        public bool VariableStreamingDone = true;
        /// <summary>
        /// The position count for a full wheel turn, used to place the tick: a position equal to
        /// WheelResolution maps to 360 degrees.
        /// </summary>
        public int WheelResolution { get; set; }

        /// <summary>
        /// Device range used to scale finger X into canvas units and to turn wheel positions into
        /// the displayed angle. Dt_Tick replaces 0 with 1 before dividing.
        /// </summary>
        private int _xresolution;
        public int XResolution
        {
            get { return _xresolution; }
            set { _xresolution = value; OnPropertyChanged("XResolution"); }
        }
        private int _yresolution;
        public int YResolution
        {
            get { return _yresolution; }
            set { _yresolution = value; OnPropertyChanged("YResolution"); }
        }
        /// <summary>
        /// Canvas size that device coordinates are scaled to. Half of it also sets the wheel
        /// circle's radius on each axis.
        /// </summary>
        private double _xresolutionscaled;
        public double XResolutionScaled
        {
            get { return _xresolutionscaled; }
            set { _xresolutionscaled = value; OnPropertyChanged("XResolutionScaled"); }
        }
        private double _yresolutionscaled;
        public double YResolutionScaled
        {
            get { return _yresolutionscaled; }
            set { _yresolutionscaled = value; OnPropertyChanged("YResolutionScaled"); }
        }
        private double _trackpadheight;
        public double TrackpadHeight
        {
            get { return _trackpadheight; }
            set { _trackpadheight = value; OnPropertyChanged("TrackpadHeight"); }
        }
        private double _trackpadwidth;
        public double TrackpadWidth
        {
            get { return _trackpadwidth; }
            set { _trackpadwidth = value; OnPropertyChanged("TrackpadWidth"); }
        }
        /// <summary>
        /// Sets the trackpadDict key order: true looks cells up as "column-row", false as
        /// "row-column". Dt_Tick and Update3DHistogram both follow it.
        /// </summary>
        public bool SwitchXY = true;

        int _relativex;
        public int RelativeX
        {
            get { return _relativex; }
            set { _relativex = value; OnPropertyChanged("RelativeX"); }
        }
        int _relativey;
        public int RelativeY
        {
            get { return _relativey; }
            set { _relativey = value; OnPropertyChanged("RelativeY"); }
        }

        public List<string> HiddenOptions = new List<string>();

        ObservableCollection<string> _customstreamingoptionstartaddresses;
        public ObservableCollection<string> CustomStreamingOptionsStartAddresses
        {
            get { return _customstreamingoptionstartaddresses; }
            set { _customstreamingoptionstartaddresses = value; OnPropertyChanged("CustomStreamingOptionsStartAddresses"); }
        }

        /// <summary>
        /// With None on, GetHistogramValue returns 0, so bars sit at floor height, and the heat map
        /// colours by counts instead.
        /// </summary>
        private bool _streamnoneenabled;
        public bool StreamNoneEnabled
        {
            get { return _streamnoneenabled; }
            set { _streamnoneenabled = value; OnPropertyChanged("StreamNoneEnabled"); }
        }

        /// <summary>
        /// The combination of stream flags fixes which blocks Dt_Tick expects and in what order. A
        /// frame built for a different combination fails the length check and is skipped.
        /// </summary>
        private bool _streamcountsenabled;
        public bool StreamCountsEnabled
        {
            get { return _streamcountsenabled; }
            set { _streamcountsenabled = value; OnPropertyChanged("StreamCountsEnabled"); }
        }

        /// <summary>
        /// Whether a frame holds the counts block: for Counts, Counts and References, and for the
        /// visible 3D heat map with None chosen, which colours its bars by counts. The streamed
        /// reads and the decoding both follow this.
        /// </summary>
        public bool CountsStreamed => StreamCountsEnabled || StreamCountsAndRefEnabled || (Is3DHeatMapActive && StreamNoneEnabled && ThreeDVisibility == Visibility.Visible);

        private bool _streamcountandrefsenabled;
        public bool StreamCountsAndRefEnabled
        {
            get { return _streamcountandrefsenabled; }
            set { _streamcountandrefsenabled = value; OnPropertyChanged("StreamCountsAndRefEnabled"); }
        }

        private bool _streamdeltasenabled;
        public bool StreamDeltasEnabled
        {
            get { return _streamdeltasenabled; }
            set { _streamdeltasenabled = value; OnPropertyChanged("StreamDeltasEnabled"); }
        }

        private bool _streamaticompensationenabled;
        public bool StreamATICompensationEnabled
        {
            get { return _streamaticompensationenabled; }
            set { _streamaticompensationenabled = value; OnPropertyChanged("StreamATICompensationEnabled"); }
        }

        private bool _streamtouchbitsenabled;
        public bool StreamTouchBitsEnabled
        {
            get { return _streamtouchbitsenabled; }
            set { _streamtouchbitsenabled = value; OnPropertyChanged("StreamTouchBitsEnabled"); }
        }

        private bool _streamsnapbitsenabled;
        public bool StreamSnapBitsEnabled
        {
            get { return _streamsnapbitsenabled; }
            set { _streamsnapbitsenabled = value; OnPropertyChanged("StreamSnapBitsEnabled"); }
        }

        /// <summary>
        /// Only the first true entry affects decoding and histogram values. Its position also
        /// selects the matching entries in the CustomStreamingOption lists.
        /// </summary>
        private ObservableCollection<bool> _customstreamingoptionsenabled = new ObservableCollection<bool>();
        public ObservableCollection<bool> CustomStreamingOptionsEnabled
        {
            get { return _customstreamingoptionsenabled; }
            set { _customstreamingoptionsenabled = value; OnPropertyChanged("CustomStreamingOptionsEnabled"); }
        }

        private bool _trackpadsettingsenabled = false;
        public bool TrackpadSettingsEnabled
        {
            get { return _trackpadsettingsenabled; }
            set { _trackpadsettingsenabled = value; OnPropertyChanged("TrackpadSettingsEnabled"); }
        }

        private int _xylinethickness = 3;
        public int XYLineThickness
        {
            get { return _xylinethickness; }
            set { _xylinethickness = value; OnPropertyChanged("XYLineThickness"); }
        }

        private int _xymarkersize;
        public int XYMarkerSize
        {
            get { return _xymarkersize; }
            set { _xymarkersize = value; OnPropertyChanged("XYMarkerSize"); }
        }

        private bool _linecheckenabled = false;
        public bool LineCheckEnabled
        {
            get { return _linecheckenabled; }
            set { _linecheckenabled = value; OnPropertyChanged("LineCheckEnabled"); }
        }

        private bool _markercheckenabled = false;
        public bool MarkerCheckEnabled
        {
            get { return _markercheckenabled; }
            set { _markercheckenabled = value; OnPropertyChanged("MarkerCheckEnabled"); }
        }

        /// <summary>
        /// Indexed by finger slot for trail lines and markers, so it needs an entry for every slot
        /// up to MaxAmountOfFingers; ten are provided.
        /// </summary>
        ObservableCollection<Color> _xylinecolor = new ObservableCollection<Color>() { Colors.DarkOrange, Colors.DarkGreen, Colors.DarkBlue, Colors.DarkRed, Colors.Pink, Colors.Purple, Colors.Maroon, Colors.Aqua, Colors.GreenYellow, Colors.Brown };
        public ObservableCollection<Color> XYLineColor
        {
            get { return _xylinecolor; }
            set { _xylinecolor = value; OnPropertyChanged("XYLineColor"); }
        }

        private Visibility _linelabelvisibility = Visibility.Visible;
        public Visibility LineLabelVisibility
        {
            get { return _linelabelvisibility; }
            set { _linelabelvisibility = value; OnPropertyChanged("LineLabelVisibility"); }
        }
        private Visibility _markerlabelvisibility = Visibility.Visible;
        public Visibility MarkerLabelVisibility
        {
            get { return _markerlabelvisibility; }
            set { _markerlabelvisibility = value; OnPropertyChanged("MarkerLabelVisibility"); }
        }
        /// <summary>
        /// One ellipse per finger slot. The marker pass uses only the first min(MaxAmountOfFingers,
        /// count) entries.
        /// </summary>
        ObservableCollection<Ellipse> _circlemarkers = new ObservableCollection<Ellipse>();
        public ObservableCollection<Ellipse> CircleMarkers
        {
            get { return _circlemarkers; }
            set { _circlemarkers = value; OnPropertyChanged("CircleMarkers"); }
        }

        /// <summary>
        /// Dt_Tick writes the finger collections by slot index and never grows them, so each must
        /// already hold MaxAmountOfFingers entries.
        /// </summary>
        ObservableCollection<int> _fingerx = new ObservableCollection<int>();
        public ObservableCollection<int> FingerX
        {
            get { return _fingerx; }
            set { _fingerx = value; OnPropertyChanged("FingerX"); }
        }

        ObservableCollection<int> _fingery = new ObservableCollection<int>();
        public ObservableCollection<int> FingerY
        {
            get { return _fingery; }
            set { _fingery = value; OnPropertyChanged("FingerY"); }
        }

        ObservableCollection<int> _fingertouchstrength = new ObservableCollection<int>();
        public ObservableCollection<int> FingerTouchStrength
        {
            get { return _fingertouchstrength; }
            set { _fingertouchstrength = value; OnPropertyChanged("FingerTouchStrength"); }
        }
        ObservableCollection<int> _fingerarea = new ObservableCollection<int>();
        public ObservableCollection<int> FingerArea
        {
            get { return _fingerarea; }
            set { _fingerarea = value; OnPropertyChanged("FingerArea"); }
        }

        /// <summary>
        /// LightGreen here also serves as the "finger present" test in SetStreamingColourRange.
        /// </summary>
        ObservableCollection<Brush> _fingeractivitycolor = new ObservableCollection<Brush>();
        public ObservableCollection<Brush> FingerActivityColor
        {
            get { return _fingeractivitycolor; }
            set { _fingeractivitycolor = value; OnPropertyChanged("FingerActivityColor"); }
        }

        ObservableCollection<int> _fingerid = new ObservableCollection<int>();
        public ObservableCollection<int> FingerID
        {
            get { return _fingerid; }
            set { _fingerid = value; OnPropertyChanged("FingerID"); }
        }

        public Visibility CountsVisibility
        {
            get { return _countsvisibility; }
            set { _countsvisibility = value; OnPropertyChanged("CountsVisibility"); }
        }
        private Visibility _countsvisibility;

        public Visibility CountsAndRefVisibility
        {
            get { return _countsandrefvisibility; }
            set { _countsandrefvisibility = value; OnPropertyChanged("CountsAndRefVisibility"); }
        }
        private Visibility _countsandrefvisibility;

        public Visibility DeltaVisibility
        {
            get { return _deltavisibility; }
            set { _deltavisibility = value; OnPropertyChanged("DeltaVisibility"); }
        }
        private Visibility _deltavisibility;

        public Visibility ATICompensationVisibility
        {
            get { return _aticompensationvisibility; }
            set { _aticompensationvisibility = value; OnPropertyChanged("ATICompensationVisibility"); }
        }
        private Visibility _aticompensationvisibility;

        public Visibility TouchVisibility
        {
            get { return _touchvisibility; }
            set { _touchvisibility = value; OnPropertyChanged("TouchVisibility"); }
        }
        private Visibility _touchvisibility;

        public Visibility SnapVisibility
        {
            get { return _snapvisibility; }
            set { _snapvisibility = value; OnPropertyChanged("SnapVisibility"); }
        }
        private Visibility _snapvisibility;

        public Visibility FingerDataVisibility
        {
            get { return _fingerdatavisibility; }
            set { _fingerdatavisibility = value; OnPropertyChanged("FingerDataVisibility"); }
        }
        private Visibility _fingerdatavisibility;

        public Visibility RelativeXYVisibility
        {
            get { return _relativexyvisibility; }
            set { _relativexyvisibility = value; OnPropertyChanged("RelativeXYVisibility"); }
        }
        private Visibility _relativexyvisibility;

        ObservableCollection<Visibility> _customstreamingoptionsvisibility = new ObservableCollection<Visibility>();
        public ObservableCollection<Visibility> CustomStreamingOptionsVisibility
        {
            get { return _customstreamingoptionsvisibility; }
            set { _customstreamingoptionsvisibility = value; OnPropertyChanged("CustomStreamingOptionsVisibility"); }
        }

        /// <summary>
        /// In 2D mode, Dt_Tick takes rows from MaxTxs and columns from MaxRxs instead of from
        /// AmountOfRows and AmountOfColumns.
        /// </summary>
        public int MaxRxs { get; set; }
        /// <summary>
        /// Bytes per row in 2D touch and snap blocks, counting padding bits past the last column.
        /// The big-endian touch reversal also groups bytes by this count.
        /// </summary>
        public int TouchBytesPerRow_2D { get; set; }
        public int MaxTxs { get; set; }

        /// <summary>
        /// Is2D switches the grid to MaxTxs by MaxRxs with a 2-byte cell stride. IsTouch2D only
        /// gives the touch and snap bits the row-padded layout, on an otherwise 1D grid.
        /// </summary>
        public bool Is2D { get; set; }
        public bool IsTouch2D { get; set; }

        /// <summary>
        /// Keyed "a-b" according to SwitchXY. Dt_Tick indexes it directly for every grid position,
        /// so a missing key throws there, while Update3DHistogram skips missing keys.
        /// </summary>
        public Dictionary<string, TrackpadCellModel> trackpadDict = new Dictionary<string, TrackpadCellModel>();

        /// <summary>
        /// Switches the finger and wheel blocks to AmountOfBytesPerFinger per finger, decoded
        /// through AllCustomFingerData.
        /// </summary>
        public bool IsCustomFingerDataDefined { get; set; }
        public List<List<XmlNode>> TrackpadInputGridNodes { get; set; } = new List<List<XmlNode>>();
        /// <summary>
        /// Finger stride when custom finger data is defined. Otherwise each finger takes
        /// FingerDataAvailable.Count * 2 bytes.
        /// </summary>
        public int AmountOfBytesPerFinger { get; set; }

        private Visibility _engineeringsettingsvisibility = Visibility.Collapsed;

        public Visibility EngineeringSettingsVisibility
        {
            get { return _engineeringsettingsvisibility; }
            set { _engineeringsettingsvisibility = value; OnPropertyChanged("EngineeringSettingsVisibility"); }
        }

        public int AmountOfCells { get; set; }

        public int AmountOfColumns { get; set; }

        /// <summary>
        /// Sizes the per-tick finger arrays and the finger and wheel blocks in each frame. For
        /// example, 2 fingers with four fields take 16 bytes.
        /// </summary>
        public int MaxAmountOfFingers { get; set; }
        public int PrevMaxAmountOfFingers { get; set; } = -1; // starting value must be negative
        public bool MaxFingersChanged { get; set; }

        /// <summary>
        /// Each flag decides whether its field is copied into the bound finger collection. X and Y
        /// are still decoded into locals for trails and markers either way.
        /// </summary>
        public bool XAvailable { get; set; }
        public bool YAvailable { get; set; }
        public bool TSAvailable { get; set; }
        public bool AreaAvailable { get; set; }

        public bool FingerConfidenceAvailable { get; set; }

        public List<CustomFingerDataProperty> CustomFingerDataProperties { get; set; } = new List<CustomFingerDataProperty>();
        /// <summary>
        /// One property list per finger slot. Each frame decodes the properties in place and reads
        /// the result back from FinalDisplayedValue.
        /// </summary>
        public List<List<CustomFingerDataProperty>> AllCustomFingerData { get; set; } = new List<List<CustomFingerDataProperty>>();
        public List<string> FingerDataAvailable = new List<string>(); // For both 1D and 2D. Check what's available and will be streamed in.
        public bool AnyFingerDataAvailable = true;
        private bool _fingerconfidencefeatureon = false;

        /// <summary>
        /// When on, custom finger data draws a finger only if its confidence property equals
        /// Confidence_DrawIf.
        /// </summary>
        public bool FingerConfidenceFeatureOn
        {
            get { return _fingerconfidencefeatureon; }
            set { _fingerconfidencefeatureon = value; OnPropertyChanged("FingerConfidenceFeatureOn"); }
        }

        public int AmountOfRows { get; set; }

        public int WheelOutputStartIndex { get; set; }

        public int fingerstreamingindex = 0;
        public int circularfingerstreamingindex = 0;

        /// <summary>
        /// Raw wheel position per finger slot; 65535 marks an empty slot.
        /// </summary>
        ObservableCollection<int> _wheeloutput = new ObservableCollection<int>();
        public ObservableCollection<int> WheelOutput
        {
            get { return _wheeloutput; }
            set { _wheeloutput = value; OnPropertyChanged("WheelOutput"); }
        }

        /// <summary>
        /// Adds the wheel block after the finger data and turns on wheel decoding and tick drawing.
        /// </summary>
        public bool CircularDisplayActive { get; set; }

        /// <summary>
        /// Adds a 4-byte block of signed relative X and Y, decoded from the latest frame only.
        /// </summary>
        public bool RelativeXYAvailable { get; set; }
        /// <summary>
        /// Selects the PXM layouts: two touch bytes per row, and a fixed 10-byte finger block with
        /// 12-bit coordinates for two fingers.
        /// </summary>
        public bool IsPXMFingerData { get; set; }
        /// <summary>
        /// Adds the finger block to each frame and turns on marker drawing.
        /// </summary>
        public bool FingersXYAvailable { get; set; }
        /// <summary>
        /// Adds one byte per finger slot, placed before the finger data.
        /// </summary>
        public bool FingersIDAvailable { get; set; }

        /// <summary>
        /// Wheel angle in degrees per finger slot, rounded to one decimal.
        /// </summary>
        ObservableCollection<double> _angle = new ObservableCollection<double>();
        public ObservableCollection<double> Angle
        {
            get { return _angle; }
            set { _angle = value; OnPropertyChanged("Angle"); }
        }
        ObservableCollection<int> _wheelfingertouchstrength = new ObservableCollection<int>();
        public ObservableCollection<int> WheelFingerTouchStrength
        {
            get { return _wheelfingertouchstrength; }
            set { _wheelfingertouchstrength = value; OnPropertyChanged("WheelFingerTouchStrength"); }
        }
        ObservableCollection<int> _wheelfingerarea = new ObservableCollection<int>();
        public ObservableCollection<int> WheelFingerArea
        {
            get { return _wheelfingerarea; }
            set { _wheelfingerarea = value; OnPropertyChanged("WheelFingerArea"); }
        }

        ObservableCollection<Brush> _wheelfingeractivitycolor = new ObservableCollection<Brush>();
        public ObservableCollection<Brush> WheelFingerActivityColor
        {
            get { return _wheelfingeractivitycolor; }
            set { _wheelfingeractivitycolor = value; OnPropertyChanged("WheelFingerActivityColor"); }
        }

        ObservableCollection<Color> _wheelxylinecolor = new ObservableCollection<Color>() { Colors.DarkOrange, Colors.DarkGreen, Colors.DarkBlue, Colors.DarkRed, Colors.Pink, Colors.Purple, Colors.Maroon, Colors.Aqua, Colors.GreenYellow, Colors.Brown };
        public ObservableCollection<Color> WheelXYLineColor
        {
            get { return _wheelxylinecolor; }
            set { _wheelxylinecolor = value; OnPropertyChanged("WheelXYLineColor"); }
        }

        /// <summary>
        /// Each tick adds a new Line per trail segment here, along with the wheel ticks.
        /// StopTrackpad clears it and swaps in a fresh canvas.
        /// </summary>
        public Canvas TPCanvas { get; set; }
        public Canvas FingerLinesCanvas { get; set; } = new Canvas { Background = Brushes.Transparent };

        public List<Brush> FingerBrushes = new List<Brush>() { Brushes.Green, Brushes.Orange };

        /// <summary>
        /// Last drawn point per finger slot, in device units. FingerCounter is 0 until a finger's
        /// first sighting after a lift, so that sighting only records a start point.
        /// </summary>
        public List<double> PrevFingerX { get; set; } = new List<double>();
        public List<double> PrevFingerY { get; set; } = new List<double>();
        public List<int> FingerCounter { get; set; } = new List<int>();

        public StackPanel FingerDataStackPanel { get; set; } = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };

        public List<int> CurrentTouchStrengths = new List<int>();
        public List<int> PrevTouchStrengths = new List<int>();

        /// <summary>
        /// Fixed byte offsets used instead of the packed layout when IsIndexUsed is true.
        /// </summary>
        public int CountValuesStartIndex { get; set; }
        public int ReferenceValuesStartIndex { get; set; }
        public int DeltaValuesStartIndex { get; set; }
        public int ATICompensationValuesStartIndex { get; set; }
        public int TouchStatusStartIndex { get; set; }
        public int SnapStatusStartIndex { get; set; }
        public int RelativeXYStartIndex { get; set; }
        public int FingerStartIndex { get; set; }

        public List<int> FingerStartIndices { get; set; } = new List<int>();

        /// <summary>
        /// Parallel lists indexed like CustomStreamingOptionsEnabled. Bit indices hold
        /// ';'-separated combinations, one per value slot.
        /// </summary>
        public List<string> CustomStreamingOptionNames = new List<string>();
        public List<string> CustomStreamingOptionBitIndices = new List<string>();
        public List<int> CustomStreamingOptionStartIndices { get; set; } // Does not include starting packet identification

        /// <summary>
        /// Byte width per cell for each custom option. Widths 1 and 2 are decoded; any other width
        /// leaves the values unchanged but still sets the stride.
        /// </summary>
        public List<int> CustomStreamingOptionAmountsOfBytes = new List<int>();

        /// <summary>
        /// Drives Dt_Tick every ICModel.CurrentIC.TrackpadRefreshRate milliseconds once
        /// StartTrackpad runs.
        /// </summary>
        public DispatcherTimer dt = new DispatcherTimer();
        /// <summary>
        /// Raw frames waiting for Dt_Tick. Each tick drains only the count present when it starts;
        /// frames added meanwhile wait for the next tick.
        /// </summary>
        public ConcurrentQueue<List<byte>> TPCollection = new ConcurrentQueue<List<byte>>();
        public DispatcherTimer dt_finger1 = new DispatcherTimer();

        /// <summary>
        /// Touch and snap fills for the 2D cells. GetHistogramColor builds brushes from the same
        /// hex strings for the 3D bars.
        /// </summary>
        private SolidColorBrush touchColorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#92a8d2");
        private SolidColorBrush snapColorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#EA4958");

        /// <summary>
        /// Raises the three DeltaScale notifications as well, because they are computed from both
        /// bounds.
        /// </summary>
        private int _minachieveddelta;
        public int MinAchievedDelta
        {
            get
            {
                return _minachieveddelta;
            }
            set
            {
                _minachieveddelta = value;
                OnPropertyChanged("MinAchievedDelta");
                OnPropertyChanged("DeltaScale80");
                OnPropertyChanged("DeltaScale50");
                OnPropertyChanged("DeltaScale20");
            }
        }
        /// <summary>
        /// Dt_Tick only ever pushes this up and MinAchievedDelta down, so the delta scale keeps the
        /// widest extremes seen.
        /// </summary>
        private int _maxexpecteddelta = 0;
        public int MaxExpectedDelta
        {
            get
            {
                return _maxexpecteddelta;
            }
            set
            {
                _maxexpecteddelta = value;
                OnPropertyChanged("MaxExpectedDelta");
                OnPropertyChanged("DeltaScale80");
                OnPropertyChanged("DeltaScale50");
                OnPropertyChanged("DeltaScale20");
            }
        }

        private int DeltaRange => MaxExpectedDelta - MinAchievedDelta;

        /// <summary>
        /// Legend ticks at 80, 50 and 20 percent of the span, rounded half away from zero. Min -50
        /// and max 250 give 190, 100 and 10.
        /// </summary>
        public int DeltaScale80 => (int)Math.Round(MinAchievedDelta + (DeltaRange * 0.8), MidpointRounding.AwayFromZero);
        public int DeltaScale50 => (int)Math.Round(MinAchievedDelta + (DeltaRange * 0.5), MidpointRounding.AwayFromZero);
        public int DeltaScale20 => (int)Math.Round(MinAchievedDelta + (DeltaRange * 0.2), MidpointRounding.AwayFromZero);

        /// <summary>
        /// When true, each block starts at its configured StartIndex property and the frame-length
        /// check is skipped. When false, blocks are packed back to back in a fixed order.
        /// </summary>
        public bool IsIndexUsed;
        /// <summary>
        /// Byte order for 16-bit cell, finger and relative values, and for the order of touch bytes
        /// within a 2D row.
        /// </summary>
        public bool IsBigEndian;

        /// <summary>
        /// One tick ellipse per wheel finger. tickadded records which ticks are already on
        /// FingerLinesCanvas, so each is added only once.
        /// </summary>
        public List<Ellipse> CircleTick = new List<Ellipse>();
        public List<bool> tickadded = new List<bool>();

        public Visibility ShowGestureDemoCheckVisibility
        {
            get { return _showgesturedemocheckvisibility; }
            set { _showgesturedemocheckvisibility = value; OnPropertyChanged("ShowGestureDemoCheckVisibility"); }
        }
        private Visibility _showgesturedemocheckvisibility = Visibility.Collapsed;

        public bool RecalibrateHeatMapIsEnabled
        {
            get { return _recalibrateheatmapisenabled; }
            set { _recalibrateheatmapisenabled = value; OnPropertyChanged("RecalibrateHeatMapIsEnabled"); }
        }
        private bool _recalibrateheatmapisenabled = false;

        /// <summary>
        /// "NONE" is the idle text. The gesture code writes it back when an animation or pending
        /// swipe ends.
        /// </summary>
        public string ActiveGestureText
        {
            get { return _activegesturetext; }
            set { _activegesturetext = value; OnPropertyChanged("ActiveGestureText"); }
        }
        private string _activegesturetext = "NONE";

        /// <summary>
        /// Shows the gesture demo option only when the IC defines gesture events, shows the 3D
        /// viewport when needed, starts the decode timer and draws the trackpad.
        /// </summary>
        public void StartTrackpad()
        {
            // The count only decides whether the option is shown. Update3DGesture reads the flags
            // themselves on each 3D pass.
            if (ICModel.CurrentIC.GestureDemoEvents.Count > 0)
            {
                ShowGestureDemoCheckVisibility = Visibility.Visible;
            }
            else
            {
                ShowGestureDemoCheckVisibility = Visibility.Collapsed;
            }

            if (IsTrackpad3D)
            {
                ThreeDViewPortVisibility = Visibility.Visible;

                // The heat-map legend appears at start only if the heat map was already on.
                if (Is3DHeatMapActive)
                {
                    HeatMapScaleVisibility = Visibility.Visible;
                }
            }

            // One handler however often Start is pressed.
            dt.Tick -= Dt_Tick;
            dt.Tick += Dt_Tick;
            // The fifth TimeSpan argument is milliseconds, so a refresh rate of 20 ticks about
            // every 20 ms, as the dispatcher allows.
            dt.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.TrackpadRefreshRate);
            dt.Start();
            // Stop emptied the canvases; a settings read at Start may not come to draw them again.
            DrawTPClass.DrawTrackpad();
        }

        /// <summary>
        /// Decodes every frame queued since the last tick. Block offsets come from the enabled
        /// options, and a frame whose computed length differs from its byte count is skipped unless
        /// IsIndexUsed. Cell values, relative XY and markers come from the last frame only. Touch
        /// and snap bits are OR-ed over all frames, and trails get a segment per frame, so short
        /// events between ticks still show. Drawing and the 3D update happen once, after the loop.
        /// </summary>
        private void Dt_Tick(object sender, EventArgs e)
        {
            int count = TPCollection.Count;

            if (!VariableStreamingDone || count == 0) // prevent tick happening within variable streaming event, and during 3d heatmap calibration to prevent under-representation of proper values
                return;

            string byteOrder = IsBigEndian == true ? "big" : "little";

            // 2D mode reads MaxTxs rows by MaxRxs columns; otherwise the configured trackpad rows
            // and columns are used.
            int trackpadAmountOfRows = Is2D ? MaxTxs : trackpadModel.AmountOfRows;
            int trackpadAmountOfCols = Is2D ? MaxRxs : trackpadModel.AmountOfColumns;
            // Touch and snap flags are indexed row * columns + column over this many cells.
            int indexingDataLength = trackpadAmountOfRows * trackpadAmountOfCols;

            bool[] touchIdentified = new bool[indexingDataLength]; // predefined collection size to avoid collection expansion
            bool[] snapIdentified = new bool[indexingDataLength];

            List<byte> latestFrame = null; // track the absolute latest frame

            int relativeXYCalcIndex = 0;

            List<(int fingerIndex, double fromX, double fromY, double curX, double curY)> linesToDraw = new List<(int fingerIndex, double fromX, double fromY, double curX, double curY)>();
            // Per-slot finger state from the latest frame only, used by the marker pass after the
            // loop.
            bool[] isFingerValid = new bool[MaxAmountOfFingers];
            double[] fingerScreenPosX = new double[MaxAmountOfFingers];
            double[] fingerScreenPosY = new double[MaxAmountOfFingers];

            // PXM data carries two fingers, so its activity loop stops at two, or fewer when
            // MaxAmountOfFingers is smaller.
            int zoomStartFrameLimit = Math.Min(2, MaxAmountOfFingers);
            // Dequeues exactly the count seen at entry; d == count - 1 marks the frame treated as
            // latest.
            for (int d = 0; d <= count - 1; d++)
            {
                // throw away old data
                if (TPCollection.TryDequeue(out List<byte> frame) && frame.Count != 0)
                {
                    bool isLatestFrame = d == count - 1;
                    if (isLatestFrame)
                    {
                        latestFrame = frame;
                    }
                    // index sums block sizes in bytes. The start-index locals stay 0 for blocks
                    // that are not streamed.
                    int index = 0;
                    int countValuesStartIndex = 0;
                    int refValuesStartIndex = 0;
                    int deltaValuesStartIndex = 0;
                    int aticomValuesStartIndex = 0;
                    int customOptionValuesStartIndex = 0;
                    int touchValuesStartIndex = 0;
                    int snapValuesStartIndex = 0;
                    int relativeXYValuesStartIndex = 0;
                    int fingerValuesStartIndex = 0;
                    int fingerIDValuesStartIndex = 0;
                    int wheelValuesStartIndex = 0;

                    // Bytes in one 16-bit per-cell block, which is cells * 2. For example, 4 rows
                    // by 8 columns give 64.
                    int numberOfCellsInPacket = !Is2D ? trackpadModel.AmountOfRows * trackpadModel.AmountOfColumns * 2 : trackpadModel.MaxRxs * trackpadModel.MaxTxs * 2;

                    // get the index of the start address for each value
                    if (CountsStreamed)
                    {
                        // Without IsIndexUsed, blocks follow in this order: counts, references,
                        // deltas, ATI compensation, one custom option, touch, snap, relative XY,
                        // finger IDs, finger data, wheel. For example, 4x8 cells with counts,
                        // deltas and non-PXM touch put counts at 0, deltas at 64 and touch at 128,
                        // for a 136-byte frame.
                        countValuesStartIndex = !IsIndexUsed ? index : CountValuesStartIndex;

                        if (!IsIndexUsed)
                            index += numberOfCellsInPacket;
                    }
                    if (StreamCountsAndRefEnabled)
                    {
                        refValuesStartIndex = !IsIndexUsed ? index : ReferenceValuesStartIndex;

                        if (!IsIndexUsed)
                            index += numberOfCellsInPacket;
                    }
                    if (StreamDeltasEnabled)
                    {
                        deltaValuesStartIndex = !IsIndexUsed ? index : DeltaValuesStartIndex;

                        if (!IsIndexUsed)
                            index += numberOfCellsInPacket;
                    }
                    if (StreamATICompensationEnabled)
                    {
                        aticomValuesStartIndex = !IsIndexUsed ? index : ATICompensationValuesStartIndex;

                        if (!IsIndexUsed)
                            index += numberOfCellsInPacket;
                    }
                    if (CustomStreamingOptionsEnabled.Contains(true))
                    {
                        // Only the first enabled custom option is placed and decoded.
                        int selectedOptionIndex = CustomStreamingOptionsEnabled.IndexOf(true);

                        customOptionValuesStartIndex = !IsIndexUsed ? index : CustomStreamingOptionStartIndices[selectedOptionIndex];

                        if (!IsIndexUsed)
                        {
                            int amountOfBytes = CustomStreamingOptionAmountsOfBytes[selectedOptionIndex];

                            // A custom block uses the option's byte width per cell instead of 2;
                            // for example, 32 cells at 1 byte take 32 bytes.
                            index += (!Is2D ? trackpadModel.AmountOfRows * trackpadModel.AmountOfColumns : trackpadModel.MaxRxs * trackpadModel.MaxTxs) * amountOfBytes;
                        }
                    }
                    if (StreamTouchBitsEnabled)
                    {
                        touchValuesStartIndex = !IsIndexUsed ? index : TouchStatusStartIndex;

                        if (!IsIndexUsed)
                        {
                            // Non-2D touch bits take ceil(cells * 2 / 8) bytes (32 cells need 8),
                            // or two bytes per row for PXM. In 2D, each row takes
                            // TouchBytesPerRow_2D bytes.
                            if (!Is2D && !IsTouch2D)
                            {
                                index += !IsPXMFingerData ? (int)Math.Ceiling((decimal)((trackpadModel.AmountOfRows * trackpadModel.AmountOfColumns) * 2) / 8) : trackpadModel.AmountOfRows * 2; // In PXM, rows are touch or snap values, in CXD they are the row of columns joined into unique bits
                            }
                            else
                            {
                                index += trackpadModel.AmountOfRows * trackpadModel.TouchBytesPerRow_2D;
                            }
                        }
                    }
                    if (StreamSnapBitsEnabled)
                    {
                        snapValuesStartIndex = !IsIndexUsed ? index : SnapStatusStartIndex;

                        if (!IsIndexUsed)
                        {
                            // Snap blocks are sized like touch blocks, except there is no PXM
                            // per-row form.
                            if (!Is2D && !IsTouch2D)
                            {
                                index += (int)Math.Ceiling((decimal)((trackpadModel.AmountOfRows * trackpadModel.AmountOfColumns) * 2) / 8);
                            }
                            else
                            {
                                index += trackpadModel.AmountOfRows * trackpadModel.TouchBytesPerRow_2D;
                            }
                        }
                    }
                    // Relative X Y
                    if (RelativeXYAvailable)
                    {
                        relativeXYValuesStartIndex = !IsIndexUsed ? index : RelativeXYStartIndex;

                        // Relative X and Y are two 16-bit values, 4 bytes in total.
                        if (!IsIndexUsed)
                            index += 4;
                    }

                    if (FingersIDAvailable)
                    {

                        // Finger IDs ignore IsIndexUsed and always start at the running index, one
                        // byte per slot.
                        fingerIDValuesStartIndex = index;

                        index += MaxAmountOfFingers;
                    }

                    if (FingersXYAvailable)
                    {
                        fingerValuesStartIndex = !IsIndexUsed ? index : FingerStartIndex;

                        if (!IsIndexUsed)
                        {
                            if (!IsPXMFingerData)
                            {
                                // Standard finger data takes 2 bytes per available field per
                                // finger, and custom data takes AmountOfBytesPerFinger per finger.
                                // PXM uses a fixed 10 bytes.
                                index += !IsCustomFingerDataDefined ? MaxAmountOfFingers * FingerDataAvailable.Count * 2 : MaxAmountOfFingers * AmountOfBytesPerFinger;
                            }
                            else
                            {
                                index += 10;
                            }
                        }
                    }

                    if (CircularDisplayActive)
                    {
                        // Sized like the finger block, although the decoder below steps through it
                        // 8 bytes per finger.
                        wheelValuesStartIndex = index;

                        if (!IsCustomFingerDataDefined)
                        {
                            index += MaxAmountOfFingers * FingerDataAvailable.Count * 2; // calculated in a slightly different way to the fingersxy available option
                        }
                        else
                        {
                            index += MaxAmountOfFingers * AmountOfBytesPerFinger;
                        }
                    }

                    // With packed blocks, a frame whose size differs from the summed index is
                    // ignored entirely, including its touch bits and finger data.
                    if (IsIndexUsed || index == frame.Count)
                    {
                        if (isLatestFrame)
                        {
                            // Only the latest frame's relative XY offset is kept; those bytes are
                            // decoded from latestFrame after the loop.
                            relativeXYCalcIndex = relativeXYValuesStartIndex;
                        }

                        // Bit cursors for the bit blocks. For touch, cellsInCurrRow is the byte
                        // offset and byteBitCounter the bit within it; snap keeps its own pair in
                        // cellsInCurrCol and snapBitCounter. startIndex is the current cell's byte
                        // offset inside the per-cell blocks.
                        int snapBitCounter = 0;
                        int touchBitCounter = 0;
                        int byteBitCounter = 0;
                        int byteCellCounter = 0;
                        int cellsInCurrRow = 0;
                        int cellsInCurrCol = 0;
                        int startIndex = 0;
                        int xorShift = 1;
                        int snapBitsInRow = 0;

                        // read the values
                        for (int i = 0; i < trackpadAmountOfRows; i++)
                        {
                            for (int j = 0; j < trackpadAmountOfCols; j++)
                            {
                                int numberOfBytesPerCell = 2; // default
                                                              // string identifying which cell index this is in terms of rows and columns from the top-left corner
                                string curCellIndex = SwitchXY ? $"{j}-{i}" : $"{i}-{j}";

                                // The dictionary indexer throws KeyNotFoundException if a key is
                                // missing, so trackpadDict must hold every grid position.
                                TrackpadCellModel curCell = trackpadDict[curCellIndex];
                                int curIndexingDataIndex = i * trackpadAmountOfCols + j;

                                //*****1***** CELL COUNTS, REFS, DELTAS, ATICOMPS
                                if (isLatestFrame)  // only calculate these cell values for the latest frame in the packets
                                {
                                    // Each value is two bytes at startIndex plus its block start,
                                    // and only deltas are signed. These are decoded for the latest
                                    // frame only, because values from earlier frames would be
                                    // overwritten anyway.
                                    if (CountsStreamed)
                                        curCell.Counts = CommonFunctions.CalculateValueFromBytes(frame, $"{startIndex + countValuesStartIndex}-{startIndex + 1 + countValuesStartIndex}", "false", byteOrder);
                                    if (trackpadModel.StreamCountsAndRefEnabled)
                                        curCell.LTA = CommonFunctions.CalculateValueFromBytes(frame, $"{startIndex + refValuesStartIndex}-{startIndex + refValuesStartIndex + 1}", "false", byteOrder);
                                    if (trackpadModel.StreamDeltasEnabled)
                                    {
                                        curCell.Delta = CommonFunctions.CalculateValueFromBytes(frame, $"{startIndex + deltaValuesStartIndex}-{startIndex + 1 + deltaValuesStartIndex}", "true", byteOrder);
                                        // The delta legend range only ever widens here, never
                                        // shrinks.
                                        if (curCell.Delta > MaxExpectedDelta)
                                            MaxExpectedDelta = curCell.Delta;
                                        if (curCell.Delta < MinAchievedDelta)
                                            MinAchievedDelta = curCell.Delta;
                                    }
                                    if (trackpadModel.StreamATICompensationEnabled)
                                        curCell.ATICompensation = CommonFunctions.CalculateValueFromBytes(frame, $"{startIndex + aticomValuesStartIndex}-{startIndex + 1 + aticomValuesStartIndex}", "false", byteOrder);

                                    //*****2***** CELL CUSTOM STREAMING OPTIONS
                                    if (trackpadModel.CustomStreamingOptionsEnabled.Contains(true))
                                    {
                                        // funcitonality to display the new custom streaming options
                                        int customStreamingIndexForCurrentOption = CustomStreamingOptionsEnabled.IndexOf(true);
                                        int currCustomOption_AmountOfByte = CustomStreamingOptionAmountsOfBytes[customStreamingIndexForCurrentOption];
                                        // Combinations are ';'-separated, one per value slot in
                                        // CustomStreamingValues, so there must be at least as many
                                        // combinations as the cell has slots.
                                        string[] currentCustomOption_BitIndexCombos = CustomStreamingOptionBitIndices[customStreamingIndexForCurrentOption].Split(';');
                                        //CustomStreamingValues[custom streaming index of current option][the index of the specific defined bits from within the bit index combination (0, 1, 2)]
                                        for (int l = 0; l < curCell.CustomStreamingValues[customStreamingIndexForCurrentOption].Count; l++)
                                        {
                                            // the [l] unwrapping happens within the calculateValueFromBytes function
                                            if (currCustomOption_AmountOfByte == 2)
                                                curCell.CustomStreamingValues[customStreamingIndexForCurrentOption][l] = CommonFunctions.CalculateValueFromByte(frame, $"{startIndex + customOptionValuesStartIndex}-{startIndex + 1 + customOptionValuesStartIndex}", "false", currentCustomOption_BitIndexCombos[l]).ToString();
                                            else if (currCustomOption_AmountOfByte == 1)
                                                curCell.CustomStreamingValues[customStreamingIndexForCurrentOption][l] = CommonFunctions.CalculateValueFromByte(frame, $"{startIndex + customOptionValuesStartIndex}", "false", currentCustomOption_BitIndexCombos[l]).ToString();
                                        }
                                        // In 1D the custom byte width becomes this cell's stride,
                                        // so startIndex advances by it instead of by 2.
                                        numberOfBytesPerCell = currCustomOption_AmountOfByte;
                                    }
                                }
                                //*****3***** TOUCH STATUS
                                if (trackpadModel.StreamTouchBitsEnabled)
                                {
                                    // check if the identified touch is touch or snap
                                    bool isTouch = false;
                                    // Little-endian reads bit byteBitCounter of the current byte
                                    // directly.
                                    if (!IsBigEndian)
                                    {
                                        isTouch = CommonFunctions.IsBitSet(frame[touchValuesStartIndex + cellsInCurrRow], byteBitCounter);
                                    }
                                    else
                                    {
                                        // Big-endian reverses byte order within each row group of
                                        // TouchBytesPerRow_2D bytes. With 2 bytes per row,
                                        // cellsInCurrRow 0 reads the row's second byte and 1 reads
                                        // its first.
                                        var byteColumnSelector = (TouchBytesPerRow_2D - 1) - (cellsInCurrRow % TouchBytesPerRow_2D);
                                        var byteRowSelector = (touchValuesStartIndex + cellsInCurrRow) - (cellsInCurrRow % TouchBytesPerRow_2D);
                                        isTouch = CommonFunctions.IsBitSet(frame[byteRowSelector + byteColumnSelector], byteBitCounter % 8);
                                    }

                                    if (isTouch) // The identification of which is touch and which is snap wont matter if we want to show them both as the same colour anyway
                                    {
                                        touchIdentified[curIndexingDataIndex] = true;
                                    }

                                    byteBitCounter++;
                                    touchBitCounter++;

                                    if (Is2D || IsTouch2D) // then data should be arranged in rows and columns
                                    {
                                        // In 2D, every 8 bits advance one byte, and at the end of
                                        // a row the padding bytes are skipped. With 12 columns and
                                        // 2 bytes per row, bits 0-7 of byte 0 and bits 0-3 of byte
                                        // 1 are read, then the next row starts at byte 2.
                                        if (byteBitCounter == 8)
                                        {
                                            cellsInCurrRow++;
                                            byteBitCounter = 0;

                                            // if this is big endian, it's probably going to be 2 bytes per row, so if we have reached the last byte, start over for the next row
                                            if (++byteCellCounter == TouchBytesPerRow_2D)
                                                byteCellCounter = 0;
                                        }
                                        // check if this is the end of a row. numColumns is a multiple of 8, shows how many times the above should execute
                                        if (touchBitCounter == trackpadAmountOfCols)
                                        {
                                            // Use next row
                                            cellsInCurrRow += (int)Math.Ceiling((decimal)(TouchBytesPerRow_2D * 8 - trackpadAmountOfCols) / 8); // equivalend of the defined padding in bits to byte
                                            touchBitCounter = 0;
                                            byteBitCounter = 0;
                                        }
                                    }
                                    else if (!IsPXMFingerData && byteBitCounter == 8) // If it's CXD, serialize the data to fit previous methodology where all bits are in a continuous row - move to next row of bytes when we reach the end of the current row
                                    {
                                        // CXD 1D bits run continuously, eight cells per byte.
                                        cellsInCurrRow++;
                                        byteBitCounter = 0;
                                        // for shifting the index up and down for pxm where the bits rotate up and down the same byte that they are read in, doing a row at a time
                                        xorShift *= -1;
                                    }
                                    // CXD bits are read in two rows of columns at a time, so if we reach the first row break, we should move downwards a byte to the next cell
                                    // At the bit break in a cell, don't move around, keep columns together for the next iteration.
                                    else if (IsPXMFingerData)
                                    {
                                        // PXM takes a full 8 bits from one byte, then
                                        // AmountOfColumns - 8 from the next. With 12 columns, 8
                                        // bits come from one byte and 4 from the next, so each row
                                        // spans two bytes.
                                        if ((byteBitCounter == 8 && xorShift == 1) || (byteBitCounter == trackpadModel.AmountOfColumns - 8 && xorShift == -1))
                                        {
                                            cellsInCurrRow++;
                                            byteBitCounter = 0;

                                            // for shifting the index up and down for pxm where the bits rotate up and down the same byte that they are read in, doing a row at a time
                                            xorShift *= -1;
                                        }
                                    }
                                }
                                //*****4***** SNAP STATUS
                                if (trackpadModel.StreamSnapBitsEnabled)
                                {
                                    // Reads bit snapBitCounter of the current snap byte; no
                                    // big-endian byte reversal is applied to snap bits.
                                    if (CommonFunctions.IsBitSet(frame[snapValuesStartIndex + cellsInCurrCol], snapBitCounter))
                                    {
                                        snapIdentified[curIndexingDataIndex] = true;
                                    }

                                    snapBitCounter++;
                                    snapBitsInRow++;

                                    if (Is2D || IsTouch2D) // then data should be arranged in rows and columns
                                    {
                                        // Uses the same 2D byte and padding stepping as the touch
                                        // bits, with the snap cursors.
                                        if (snapBitCounter == 8)
                                        {
                                            cellsInCurrCol++;
                                            snapBitCounter = 0;
                                        }
                                        // check if this is the end of a row. numColumns is a multiple of 8, shows how many times the above should execute
                                        if (snapBitsInRow == trackpadAmountOfCols)
                                        {
                                            // Use next row
                                            cellsInCurrCol += (int)Math.Ceiling((decimal)(TouchBytesPerRow_2D * 8 - trackpadAmountOfCols) / 8); // equivalend of the defined padding in bits to byte
                                            snapBitsInRow = 0;
                                            snapBitCounter = 0;
                                        }
                                    }
                                    else if (snapBitCounter == 8)
                                    {
                                        cellsInCurrCol++;
                                        snapBitCounter = 0;
                                    }
                                }
                                if (Is2D) // in 2d reaching a row/column break (end of row), must start again from the next 'row'
                                {
                                    // trackpadAmountOfCols equals MaxRxs whenever Is2D, so the
                                    // padding term is zero and a row end advances 2 bytes like any
                                    // other cell.
                                    if (j == trackpadAmountOfCols - 1)
                                    {
                                        startIndex += ((2 * (MaxRxs - trackpadAmountOfCols)) + 2);
                                    }
                                    else
                                    {
                                        startIndex += 2;
                                    }
                                }
                                else
                                {
                                    // 1D cells advance by their byte width, which is 2 unless a
                                    // custom option set another.
                                    startIndex += numberOfBytesPerCell;
                                }
                            }
                        }

                        if (FingersIDAvailable)
                        {
                            int fingerArrayCounter = 0;

                            // One byte per slot, copied into FingerID by position.
                            for (int i = fingerIDValuesStartIndex; i < fingerIDValuesStartIndex + MaxAmountOfFingers; i++)
                            {
                                FingerID[fingerArrayCounter] = frame[i];
                                fingerArrayCounter++;
                            }
                        }

                        // Finger data is decoded for every frame so that trails get a segment per
                        // frame. The bound collections end up holding the latest frame's values.
                        if (FingersXYAvailable)
                        {
                            if (!IsPXMFingerData)
                            {
                                // Standard 1D CXD Touch trackpad finger data I.E. 29 x 73 5" trackpad
                                if (!IsCustomFingerDataDefined)
                                {
                                    int currentFinger = 0;
                                    // Each finger's fields sit at fixed offsets within its stride:
                                    // X at 0, Y at 2, strength at 4 and area at 6.
                                    for (int i = fingerValuesStartIndex; i < fingerValuesStartIndex + MaxAmountOfFingers * FingerDataAvailable.Count * 2; i += FingerDataAvailable.Count * 2)
                                    {
                                        int currentx = 0;
                                        int currenty = 0;

                                        // Little-endian puts the low byte first, so bytes 0x34
                                        // 0x12 give X 0x1234 = 4660.
                                        if (!IsBigEndian)
                                        {
                                            if (XAvailable)
                                                FingerX[currentFinger] = frame[i] | frame[i + 1] << 8;

                                            if (YAvailable)
                                                FingerY[currentFinger] = frame[i + 2] | frame[i + 3] << 8;

                                            if (TSAvailable)
                                                FingerTouchStrength[currentFinger] = frame[i + 4] | frame[i + 5] << 8;

                                            if (AreaAvailable)
                                                FingerArea[currentFinger] = frame[i + 6] | frame[i + 7] << 8;

                                            currentx = frame[i] | frame[i + 1] << 8;
                                            currenty = frame[i + 2] | frame[i + 3] << 8;
                                        }
                                        else
                                        {
                                            if (XAvailable)
                                                FingerX[currentFinger] = frame[i] << 8 | frame[i + 1];

                                            if (YAvailable)
                                                FingerY[currentFinger] = frame[i + 2] << 8 | frame[i + 3];

                                            if (TSAvailable)
                                                FingerTouchStrength[currentFinger] = frame[i + 4] << 8 | frame[i + 5];

                                            if (AreaAvailable)
                                                FingerArea[currentFinger] = frame[i + 6] << 8 | frame[i + 7];

                                            currentx = frame[i] << 8 | frame[i + 1];
                                            currenty = frame[i + 2] << 8 | frame[i + 3];
                                        }
                                        // An X of 65535 marks an empty slot. Its status goes
                                        // transparent and its trail counter resets, so the next
                                        // touch starts a fresh line instead of joining the old
                                        // one.
                                        if (currentx != 65535)
                                        {
                                            FingerActivityColor[currentFinger] = Brushes.LightGreen;

                                            if (LineCheckEnabled && !IsTrackpad3D)
                                            {
                                                // The first sighting after a lift only stores the
                                                // start point. Later sightings add a segment from
                                                // the stored point, scaled from device to canvas
                                                // units; XResolution 1024, XResolutionScaled 512 and
                                                // X 256 map to 128.
                                                if (FingerCounter[currentFinger] == 0)
                                                {
                                                    PrevFingerX[currentFinger] = currentx;
                                                    PrevFingerY[currentFinger] = currenty;
                                                    FingerCounter[currentFinger]++;
                                                }
                                                else
                                                {
                                                    // A zero resolution becomes 1 because these
                                                    // divisions are floating point and would otherwise
                                                    // give infinite or NaN canvas positions.
                                                    if (XResolution == 0)
                                                        XResolution = 1;

                                                    if (YResolution == 0)
                                                        YResolution = 1;

                                                    double prevx = PrevFingerX[currentFinger] / XResolution * XResolutionScaled;
                                                    double prevy = PrevFingerY[currentFinger] / YResolution * YResolutionScaled;
                                                    double currx = currentx / (double)XResolution * XResolutionScaled;
                                                    double curry = currenty / (double)YResolution * YResolutionScaled;

                                                    linesToDraw.Add((currentFinger, prevx, prevy, currx, curry));

                                                    PrevFingerX[currentFinger] = currentx;
                                                    PrevFingerY[currentFinger] = currenty;
                                                }
                                            }

                                            // Marker positions come from the latest frame only and
                                            // stay in device units until the marker pass scales
                                            // them.
                                            if (isLatestFrame)
                                            {
                                                isFingerValid[currentFinger] = true;
                                                fingerScreenPosX[currentFinger] = currentx;
                                                fingerScreenPosY[currentFinger] = currenty;
                                            }

                                        }
                                        else
                                        {
                                            FingerActivityColor[currentFinger] = Brushes.Transparent;

                                            FingerCounter[currentFinger] = 0;

                                            if (isLatestFrame)
                                            {
                                                isFingerValid[currentFinger] = false;
                                            }
                                        }

                                        currentFinger++;
                                    }
                                }
                                else
                                {
                                    int currentFinger = 0;
                                    // Finger Data with a different structure to X, Y, Touch Strength, Area
                                    for (int i = fingerValuesStartIndex; i < fingerValuesStartIndex + MaxAmountOfFingers * AmountOfBytesPerFinger; i += AmountOfBytesPerFinger)
                                    {
                                        int currentx = 0;
                                        int currenty = 0;
                                        bool fingerconfid = true;

                                        foreach (CustomFingerDataProperty cfd in AllCustomFingerData[currentFinger])
                                        {
                                            List<byte> currfingerdatalist = frame.GetRange(i, AmountOfBytesPerFinger);

                                            cfd.CalculateFinalDisplayedValue(currfingerdatalist);

                                            if (cfd.IsFingerX)
                                                currentx = int.Parse(cfd.FinalDisplayedValue);
                                            if (cfd.IsFingerY)
                                                currenty = int.Parse(cfd.FinalDisplayedValue);
                                            // Confidence is true only when the decoded text equals
                                            // Confidence_DrawIf, and it gates drawing only when
                                            // FingerConfidenceFeatureOn is set.
                                            if (cfd.IsFingerConfidence)
                                                fingerconfid = cfd.FinalDisplayedValue == cfd.Confidence_DrawIf;

                                        }

                                        bool drawfinger = true;
                                        if (FingerConfidenceFeatureOn)
                                            drawfinger = fingerconfid;

                                        if (drawfinger && currentx != 65535)
                                        {
                                            FingerActivityColor[currentFinger] = Brushes.LightGreen;

                                            if (LineCheckEnabled && !IsTrackpad3D)
                                            {
                                                if (FingerCounter[currentFinger] == 0)
                                                {
                                                    PrevFingerX[currentFinger] = currentx;
                                                    PrevFingerY[currentFinger] = currenty;
                                                    FingerCounter[currentFinger]++;
                                                }
                                                else
                                                {
                                                    if (XResolution == 0)
                                                        XResolution = 1;

                                                    if (YResolution == 0)
                                                        YResolution = 1;

                                                    double prevx = PrevFingerX[currentFinger] / XResolution * XResolutionScaled;
                                                    double prevy = PrevFingerY[currentFinger] / YResolution * YResolutionScaled;
                                                    double currx = currentx / (double)XResolution * XResolutionScaled;
                                                    double curry = currenty / (double)YResolution * YResolutionScaled;

                                                    linesToDraw.Add((currentFinger, prevx, prevy, currx, curry));

                                                    PrevFingerX[currentFinger] = currentx;
                                                    PrevFingerY[currentFinger] = currenty;
                                                }
                                            }

                                            if (isLatestFrame)
                                            {
                                                isFingerValid[currentFinger] = true;
                                                fingerScreenPosX[currentFinger] = currentx;
                                                fingerScreenPosY[currentFinger] = currenty;
                                            }
                                        }
                                        else
                                        {
                                            FingerActivityColor[currentFinger] = Brushes.Transparent;
                                            FingerCounter[currentFinger] = 0;

                                            if (isLatestFrame)
                                            {
                                                isFingerValid[currentFinger] = false;
                                            }
                                        }

                                        currentFinger++;
                                    }
                                }
                            }
                            else
                            {
                                // Finger Data with a different structure to X, Y, Touch Strength, Area
                                if (XAvailable)
                                    FingerX[0] = (frame[fingerValuesStartIndex] << 4) + (frame[fingerValuesStartIndex + 2] & 0x0F);
                                // PXM packs two fingers of 5 bytes each. X is byte 0 shifted left
                                // 4 plus the low nibble of byte 2; Y is byte 1 shifted left 4 plus
                                // the high nibble of byte 2; strength is byte 3 high and byte 4
                                // low. Bytes 0x12, 0x56, 0x34 give X 0x124 = 292 and Y 0x563 =
                                // 1379.
                                if (YAvailable)
                                    FingerY[0] = (frame[fingerValuesStartIndex + 1] << 4) + ((frame[fingerValuesStartIndex + 2] & 0xF0) >> 4);
                                if (TSAvailable)
                                    FingerTouchStrength[0] = frame[fingerValuesStartIndex + 4] + (frame[fingerValuesStartIndex + 3] << 8);

                                if (XAvailable)
                                    FingerX[1] = (frame[fingerValuesStartIndex + 5] << 4) + (frame[fingerValuesStartIndex + 7] & 0x0F);
                                if (YAvailable)
                                    FingerY[1] = (frame[fingerValuesStartIndex + 6] << 4) + ((frame[fingerValuesStartIndex + 7] & 0xF0) >> 4);
                                if (TSAvailable)
                                    FingerTouchStrength[1] = frame[fingerValuesStartIndex + 9] + (frame[fingerValuesStartIndex + 8] << 8);

                                for (int currentFinger = 0; currentFinger < zoomStartFrameLimit; currentFinger++)
                                {
                                    // These coordinates are 12-bit; an X of 4095 or 0 counts as no
                                    // finger.
                                    if (FingerX[currentFinger] != 4095 && FingerX[currentFinger] != 0)
                                    {
                                        FingerActivityColor[currentFinger] = Brushes.LightGreen;

                                        if (LineCheckEnabled)
                                        {
                                            if (FingerCounter[currentFinger] == 0)
                                            {
                                                PrevFingerX[currentFinger] = FingerX[currentFinger];
                                                PrevFingerY[currentFinger] = FingerY[currentFinger];
                                                FingerCounter[currentFinger]++;
                                            }
                                            else
                                            {
                                                if (XResolution == 0)
                                                    XResolution = 1;

                                                if (YResolution == 0)
                                                    YResolution = 1;

                                                double prevx = PrevFingerX[currentFinger] / XResolution * XResolutionScaled;
                                                double prevy = PrevFingerY[currentFinger] / YResolution * YResolutionScaled;
                                                double currx = FingerX[currentFinger] / (double)XResolution * XResolutionScaled;
                                                double curry = FingerY[currentFinger] / (double)YResolution * YResolutionScaled;

                                                linesToDraw.Add((currentFinger, prevx, prevy, currx, curry));

                                                PrevFingerX[currentFinger] = FingerX[currentFinger];
                                                PrevFingerY[currentFinger] = FingerY[currentFinger];
                                            }
                                        }

                                        if (isLatestFrame)
                                        {
                                            isFingerValid[currentFinger] = true;
                                            fingerScreenPosX[currentFinger] = FingerX[currentFinger];
                                            fingerScreenPosY[currentFinger] = FingerY[currentFinger];
                                        }
                                    }
                                    else
                                    {
                                        FingerActivityColor[currentFinger] = Brushes.Transparent;
                                        FingerCounter[currentFinger] = 0;

                                        if (isLatestFrame)
                                        {
                                            isFingerValid[currentFinger] = false;
                                        }
                                    }
                                }
                            }
                        }
                        if (CircularDisplayActive)
                        {
                            int wheelFinger = 0;
                            // Each wheel entry is 8 bytes: position in bytes 0-1, strength in 4-5
                            // and area in 6-7, always little-endian. Bytes 2-3 are not read.
                            for (int i = wheelValuesStartIndex; i < wheelValuesStartIndex + MaxAmountOfFingers * 8; i += 8)
                            {
                                WheelOutput[wheelFinger] = frame[i] | frame[i + 1] << 8;

                                // The displayed angle is position / XResolution * 360, rounded to
                                // one decimal; 256 of 1024 gives 90.0.
                                Angle[wheelFinger] = Math.Round((frame[i] + (frame[i + 1] << 8)) / (double)XResolution * 360.0, 1);

                                WheelFingerTouchStrength[wheelFinger] = frame[i + 4] | frame[i + 5] << 8;

                                WheelFingerArea[wheelFinger] = frame[i + 6] | frame[i + 7] << 8;

                                // 65535 marks an empty wheel slot, which makes its tick
                                // transparent.
                                if (WheelOutput[wheelFinger] != 65535)
                                {
                                    WheelFingerActivityColor[wheelFinger] = Brushes.LightGreen;

                                    CircleTick[wheelFinger].Height = 20; // still used to differentiate the active from not active, which is duplicated anyway
                                    CircleTick[wheelFinger].Width = 20;
                                    CircleTick[wheelFinger].Fill = new SolidColorBrush(WheelXYLineColor[wheelFinger]);
                                    CircleTick[wheelFinger].Margin = new Thickness(-10, -10, 0, 0);
                                    if (!tickadded[wheelFinger])
                                    {
                                        FingerLinesCanvas.Children.Add(CircleTick[wheelFinger]);
                                        tickadded[wheelFinger] = true;
                                    }

                                    // The tick sits on an ellipse of half the scaled width and
                                    // height around the area's centre, using WheelResolution and
                                    // WheelAngleOffset. Position 256 of 1024 with offset 0 in a
                                    // 400x400 area gives 90 degrees, left 200 and top 400, which
                                    // is the bottom edge because canvas Y grows downward.
                                    double currentAngle = (frame[i] + (frame[i + 1] << 8)) / (double)WheelResolution * 360.0 + WheelAngleOffset; // Offset sets where the wheel's touch starts
                                    double offsetX = (XResolutionScaled / 2.0) * Math.Cos(currentAngle * Math.PI / 180);
                                    double offsetY = (YResolutionScaled / 2.0) * Math.Sin(currentAngle * Math.PI / 180);
                                    CircleTick[wheelFinger].SetValue(Canvas.LeftProperty, offsetX + (XResolutionScaled / 2.0));
                                    CircleTick[wheelFinger].SetValue(Canvas.TopProperty, offsetY + (YResolutionScaled / 2.0));

                                }
                                else
                                {
                                    CircleTick[wheelFinger].Fill = Brushes.Transparent;

                                    WheelFingerActivityColor[wheelFinger] = Brushes.Transparent;
                                }

                                wheelFinger++;
                            }
                        }
                    }
                }
            }

            //DRAW LINES
            if (LineCheckEnabled && linesToDraw.Count > 0 && !IsTrackpad3D)
            {
                // All segments gathered from every frame in this tick are added now. This method
                // never removes lines, so trails build up until the canvas is cleared.
                foreach (var line in linesToDraw)
                {
                    Line canvasLine = new Line
                    {
                        Stroke = new SolidColorBrush(trackpadModel.XYLineColor[line.fingerIndex]),
                        StrokeThickness = trackpadModel.XYLineThickness,
                        StrokeStartLineCap = PenLineCap.Round,
                        StrokeEndLineCap = PenLineCap.Round,
                        X1 = line.fromX,
                        Y1 = line.fromY,
                        X2 = line.curX,
                        Y2 = line.curY
                    };

                    FingerLinesCanvas.Children.Add(canvasLine);
                }
            }


            // DRAW MARKERS
            if (FingersXYAvailable && MarkerCheckEnabled && !IsTrackpad3D)
            {
                // Markers are XYMarkerSize * 5 across and centred by subtracting half in integer
                // arithmetic: size 4 gives a 20-unit circle offset by 10. Slots without a valid
                // finger are collapsed.
                int arrayCountLimit = Math.Min(MaxAmountOfFingers, CircleMarkers.Count);

                for (int j = 0; j < arrayCountLimit; j++)
                {
                    if (isFingerValid[j])
                    {
                        CircleMarkers[j].Stroke = new SolidColorBrush(trackpadModel.XYLineColor[j]);
                        CircleMarkers[j].StrokeThickness = trackpadModel.XYMarkerSize;
                        CircleMarkers[j].Width = trackpadModel.XYMarkerSize * 5;
                        CircleMarkers[j].Height = trackpadModel.XYMarkerSize * 5;
                        CircleMarkers[j].Fill = Brushes.Transparent;
                        CircleMarkers[j].Visibility = Visibility.Visible;

                        if (XResolution == 0)
                            XResolution = 1;

                        if (YResolution == 0)
                            YResolution = 1;

                        double curr_x = fingerScreenPosX[j] / XResolution * XResolutionScaled;
                        double curr_y = fingerScreenPosY[j] / YResolution * YResolutionScaled;
                        Canvas.SetTop(CircleMarkers[j], curr_y - ((trackpadModel.XYMarkerSize * 5) / 2));
                        Canvas.SetLeft(CircleMarkers[j], curr_x - ((trackpadModel.XYMarkerSize * 5) / 2));
                    }
                    else
                    {
                        CircleMarkers[j].Visibility = Visibility.Collapsed;
                    }
                }
            }



            // Touch and snap flags were OR-ed across all frames of this tick. Snap wins over
            // touch, and an option that is off leaves that cell flag unchanged.
            if (StreamTouchBitsEnabled || StreamSnapBitsEnabled)
            {
                // UPDATE CELL COLOURS BASED ON TOUCH AND SNAP
                for (int i = 0; i < trackpadAmountOfRows; i++)
                {
                    for (int j = 0; j < trackpadAmountOfCols; j++)
                    {
                        int indexingDataIndex = i * trackpadAmountOfCols + j;

                        string curCellIndex = SwitchXY ? $"{j}-{i}" : $"{i}-{j}";
                        // Color each cell according to it being a touch or snap
                        TrackpadCellModel curCell = trackpadDict[curCellIndex];

                        if (StreamTouchBitsEnabled)
                            curCell.TouchActive = touchIdentified[indexingDataIndex];
                        if (StreamSnapBitsEnabled)
                            curCell.SnapActive = snapIdentified[indexingDataIndex];
                        if (curCell.SnapActive)
                            curCell.CellColor = snapColorBrush;
                        else if (curCell.TouchActive)
                            curCell.CellColor = touchColorBrush;
                        else
                            curCell.CellColor = Brushes.Transparent;
                    }
                }
            }

            // ***************** STREAMING RELATIVE XY *****************
            if (RelativeXYAvailable && latestFrame != null)
            {
                // The cast to short makes the values signed, so little-endian bytes 0xFE 0xFF give
                // -2.
                if (!IsBigEndian)
                {
                    // Update X Y display values if the streaming is checked
                    RelativeX = (short)(latestFrame[relativeXYCalcIndex] | latestFrame[relativeXYCalcIndex + 1] << 8);
                    RelativeY = (short)(latestFrame[relativeXYCalcIndex + 2] | latestFrame[relativeXYCalcIndex + 3] << 8);
                }
                else
                {
                    RelativeX = (short)(latestFrame[relativeXYCalcIndex] << 8 | latestFrame[relativeXYCalcIndex + 1]);
                    RelativeY = (short)(latestFrame[relativeXYCalcIndex + 2] << 8 | latestFrame[relativeXYCalcIndex + 3]);
                }
            }

            // Runs once per tick, after all frames are decoded.
            if (trackpadModel.IsTrackpad3D)
            {
                Update3DHistogram();
            }
        }

        /// <summary>
        /// Refreshes every bar from trackpadDict: height from the streamed value, colour from the
        /// heat-map range once calibrated, with touch and snap colours taking precedence. A change
        /// in streaming options first resets the colour range, which also clears calibration, so
        /// bars stay grey until SetStreamingColourRange runs again.
        /// </summary>
        private void Update3DHistogram()
        {
            if (_histogramBars.Count == 0)
                return;

            TrackpadModel trackpadParameters = trackpadModel;

            string streamingOptionsSignature = GetStreamingOptionsSignature(trackpadParameters);
            if (_streamingColourOptionsSignature != streamingOptionsSignature)
            {
                _streamingColourOptionsSignature = streamingOptionsSignature;
                ResetStreamingColourRange();
            }

            for (int row = 0; row < _histogramRows; row++)
            {
                for (int col = 0; col < _histogramColumns; col++)
                {
                    string curCellIndex = !trackpadModel.SwitchXY ? $"{row}-{col}" : $"{col}-{row}";

                    if (trackpadModel.trackpadDict.TryGetValue(curCellIndex, out TrackpadCellModel curCell))
                    {
                        double histogramValue = GetHistogramValue(curCell);

                        // Get color
                        SolidColorBrush brush = Brushes.LightGray;
                        if (trackpadModel.Is3DHeatMapActive && trackpadModel.Is3DHeatMapCalibrated)
                        {
                            // With None chosen the histogram value is 0, so colour falls back to
                            // the cell counts.
                            var colorValue = trackpadModel.StreamNoneEnabled ? curCell.Counts : histogramValue;
                            brush = GetStreamingValueColor(colorValue);
                        }

                        var chosenColor = GetHistogramColor(curCell, brush);

                        // Calculate height - ADD MINIMUM GROUND HEIGHT
                        double histogramHeight = 0.01; // Minimum height representing floor
                        // In gesture demo mode every bar is held at the 0.01 floor height.
                        if (!IsGestureDemoActive)
                            histogramHeight = Math.Max(0.01, histogramValue * HistogramHeightScale); // 0.01 here is a minimum 'ground' height, so that our player knows where the trackpad's flat surface is

                        // Get bar 
                        int barIndex = row * _histogramColumns + col;
                        // The bar index must match the order in which _histogramBars was built.
                        BoxVisual3D bar = _histogramBars[barIndex];

                        // Update only the properties that changed
                        if (_previousBarHeights[barIndex] != histogramHeight)
                        {
                            bar.Height = histogramHeight;

                            // X follows the row and Y the column, and the centre is raised by half
                            // the height so the bar's base stays on the floor.
                            bar.Center = new Point3D(
                                row * HistogramCellSize,
                                col * HistogramCellSize,
                                histogramHeight / 2);

                            _previousBarHeights[barIndex] = histogramHeight;
                        }

                        // Compares Color values, not brush instances, because a new brush is built
                        // for every cell each pass.
                        if (_previousBarColors[barIndex] != chosenColor.Color)
                        {
                            bar.Fill = chosenColor;
                            _previousBarColors[barIndex] = chosenColor.Color;
                        }
                    }
                }
            }

            if (IsGestureDemoActive)
                Update3DGesture();
        }

        /// <summary>
        /// Runs once per histogram refresh. It clears each raised flag in
        /// ICModel.CurrentIC.GestureDemoEvents and starts the matching animation, lets a pending
        /// swipe count down or turn into a hold, then advances the active animation by one frame.
        /// Flags are handled in the order listed, and each StartGestureAnimation replaces the one
        /// before, so if several flags are set in one pass the last one listed wins.
        /// </summary>
        private void Update3DGesture()
        {
            TrackpadModel trackpadParameters = trackpadModel;
            double histCellSize = trackpadParameters.HistogramCellSize;

            var events = ICModel.CurrentIC.GestureDemoEvents;

            // Local helper: fires a gesture if its flag is set
            void ProcessGesture(string eventKey, string text, GestureAnimation animation, int frames)
            {
                if (events.TryGetValue(eventKey, out bool active) && active)
                {
                    // Flags are cleared even on the first pass, so events left over from before
                    // the demo started are dropped instead of played.
                    events[eventKey] = false;
                    if (!FirstUpdate3DGesture)
                    {
                        ActiveGestureText = text;
                        StartGestureAnimation(animation, frames);
                    }
                }
            }

            // Local helper: upgrades a pending swipe to its hold variant
            void ProcessSwipeHold(string eventKey, GestureAnimation pendingMatch, GestureAnimation animation, string text)
            {
                if (events.TryGetValue(eventKey, out bool active) && active)
                {
                    events[eventKey] = false;
                    // A hold only takes over from the pending swipe in the same direction;
                    // otherwise the flag is simply dropped.
                    if (!FirstUpdate3DGesture && _pendingSwipe == pendingMatch)
                    {
                        BeginSwipeHold(animation, text);
                    }
                }
            }

            // Uses the animation active before this pass's events; the animate methods set
            // visibility again when they draw.
            _gestureSphere2.Visible = _gestureAnimation == GestureAnimation.TwoFingerSingleTap ||
                                       _gestureAnimation == GestureAnimation.TwoFingerDoubleTap ||
                                       _gestureAnimation == GestureAnimation.TwoFingerTripleTap ||
                                       _gestureAnimation == GestureAnimation.TwoFingerPressAndHold ||
                                       _gestureAnimation == GestureAnimation.VerticalScroll ||
                                       _gestureAnimation == GestureAnimation.HorizontalScroll;

            int swipeFrameCount = SwipeFrames;

            // ---- Tap / press gestures ----
            ProcessGesture("singletap",             "Single Tap",              GestureAnimation.SingleTap,              SwipeFrames);
            ProcessGesture("doubletap",             "Double Tap",              GestureAnimation.DoubleTap,              SwipeFrames * 2);
            ProcessGesture("tripletap",             "Triple Tap",              GestureAnimation.TripleTap,              SwipeFrames * 3);
            // Presses, palm and holds last SwipeHoldFrames (18). Taps get 8 frames per tap, which
            // matches AnimateTap's 8-frame pulse.
            ProcessGesture("pressandhold",          "Press and Hold",          GestureAnimation.PressAndHold,           SwipeHoldFrames);
            ProcessGesture("twofingersingletap",    "Two Finger Single Tap",   GestureAnimation.TwoFingerSingleTap,     SwipeFrames);
            ProcessGesture("twofingerdoubletap",    "Two Finger Double Tap",   GestureAnimation.TwoFingerDoubleTap,     SwipeFrames * 2);
            ProcessGesture("twofingertripletap",    "Two Finger Triple Tap",   GestureAnimation.TwoFingerTripleTap,     SwipeFrames * 3);
            ProcessGesture("twofingerpressandhold", "Two Finger Press and Hold",GestureAnimation.TwoFingerPressAndHold,  SwipeHoldFrames);
            ProcessGesture("palm",                  "Palm",                    GestureAnimation.Palm,                   SwipeHoldFrames);

            // ---- Swipe gestures (hold-wait handled on the next pass) ----
            ProcessGesture("swipexplus",   "Swipe X+",   GestureAnimation.SwipeXPlus,   swipeFrameCount);
            ProcessGesture("swipexminus",  "Swipe X-",   GestureAnimation.SwipeXMinus,  swipeFrameCount);
            ProcessGesture("swipeyplus",   "Swipe Y+",   GestureAnimation.SwipeYPlus,   swipeFrameCount);
            ProcessGesture("swipeyminus",  "Swipe Y-",   GestureAnimation.SwipeYMinus,  swipeFrameCount);

            // Promote pending swipe to hold when the user keeps holding the gesture
            ProcessSwipeHold("swipeholdxplus",   GestureAnimation.SwipeXPlus,   GestureAnimation.SwipeHoldXPlus,   "Swipe and Hold X+");
            ProcessSwipeHold("swipeholdxminus",  GestureAnimation.SwipeXMinus,  GestureAnimation.SwipeHoldXMinus,  "Swipe and Hold X-");
            ProcessSwipeHold("swipeholdyplus",   GestureAnimation.SwipeYPlus,   GestureAnimation.SwipeHoldYPlus,   "Swipe and Hold Y+");
            ProcessSwipeHold("swipeholdyminus",  GestureAnimation.SwipeYMinus,  GestureAnimation.SwipeHoldYMinus,  "Swipe and Hold Y-");

            // ---- Two-finger scroll / zoom ----
            ProcessGesture("verticalscroll",   "Vertical Scroll",   GestureAnimation.VerticalScroll,   SwipeFrames);
            ProcessGesture("horizontalscroll", "Horizontal Scroll", GestureAnimation.HorizontalScroll, SwipeFrames);
            ProcessGesture("zoomin",           "Zoom In",           GestureAnimation.ZoomIn,           SwipeFrames);
            ProcessGesture("zoomout",          "Zoom Out",          GestureAnimation.ZoomOut,          SwipeFrames);

            // ---- After a 1-finger swipe, while waiting for a hold ----
            if (_pendingSwipe != GestureAnimation.None && _gestureAnimation == GestureAnimation.None)
            {
                // Runs only while no animation is active, so a hold started by BeginSwipeHold
                // stops the wait count.
                UpdatePendingSwipe(trackpadParameters, histCellSize);
            }

            // Executing current animation
            RouteActiveAnimation(trackpadParameters, histCellSize);

            // From the next pass on, raised flags start animations.
            FirstUpdate3DGesture = false;
        }

        #region Gesture Calls

        /// <summary>Calls the correct animation method for the current active gesture.</summary>
        private void RouteActiveAnimation(TrackpadModel model, double cellSize)
        {
            switch (_gestureAnimation)
            {
                case GestureAnimation.None:
                    break;
                case GestureAnimation.SingleTap:
                    AnimateTap(model, cellSize, 1, 1);
                    break;
                case GestureAnimation.DoubleTap:
                    AnimateTap(model, cellSize, 2, 1);
                    break;
                case GestureAnimation.TripleTap:
                    AnimateTap(model, cellSize, 3, 1);
                    break;
                case GestureAnimation.PressAndHold:
                    AnimatePressAndHold(model, cellSize, 1);
                    break;
                    
                case GestureAnimation.TwoFingerSingleTap:
                    AnimateTap(model, cellSize, 1, 2);
                    break;
                case GestureAnimation.TwoFingerDoubleTap:
                    AnimateTap(model, cellSize, 2, 2);
                    break;
                case GestureAnimation.TwoFingerTripleTap:
                    AnimateTap(model, cellSize, 3, 2);
                    break;
                case GestureAnimation.TwoFingerPressAndHold:
                    AnimatePressAndHold(model, cellSize, 2);
                    break;
                case GestureAnimation.Palm:
                    AnimatePalm(model, cellSize);
                    break;
                    
                case GestureAnimation.SwipeXPlus:
                    // Swipe X variants move the sphere along the scene's Y axis, and Swipe Y
                    // variants along its X axis.
                    AnimateMovement(model, cellSize, dirX: 0, dirY: 1, 1, false);
                    break;
                case GestureAnimation.SwipeXMinus:
                    AnimateMovement(model, cellSize, dirX: 0, dirY: -1, 1, false);
                    break;
                case GestureAnimation.SwipeYPlus:
                    AnimateMovement(model, cellSize, dirX: 1, dirY: 0, 1, false);
                    break;
                case GestureAnimation.SwipeYMinus:
                    AnimateMovement(model, cellSize, dirX: -1, dirY: 0, 1, false);
                    break;
                    
                case GestureAnimation.SwipeHoldXPlus:
                    AnimateSwipeHold(model, cellSize, GestureAnimation.SwipeHoldXPlus);
                    break;
                case GestureAnimation.SwipeHoldXMinus:
                    AnimateSwipeHold(model, cellSize, GestureAnimation.SwipeHoldXMinus);
                    break;
                case GestureAnimation.SwipeHoldYPlus:
                    AnimateSwipeHold(model, cellSize, GestureAnimation.SwipeHoldYPlus);
                    break;
                case GestureAnimation.SwipeHoldYMinus:
                    AnimateSwipeHold(model, cellSize, GestureAnimation.SwipeHoldYMinus);
                    break;

                case GestureAnimation.HorizontalScroll:
                    // Two-finger scrolls reuse AnimateMovement, with the spheres side by side
                    // across the direction of travel.
                    AnimateMovement(model, cellSize, dirX: 0, 1, fingerCount: 2, isHold: false);
                    break;
                case GestureAnimation.VerticalScroll:
                    AnimateMovement(model, cellSize, dirX: 1, 0, fingerCount: 2, isHold: false);
                    break;
                case GestureAnimation.ZoomIn:
                    AnimateZoom(model, cellSize, zoomIn: true);
                    break;
                case GestureAnimation.ZoomOut:
                    AnimateZoom(model, cellSize, zoomIn: false);
                    break;

                default:
                    break;
            }
        }

        #endregion

        #region Gesture Values

        /// <summary>
        /// Picks the value a bar shows by fixed priority: None gives 0, then counts (also for
        /// Counts and References), deltas, ATI compensation, then the first value of the first
        /// enabled custom option, parsed as an integer with 0 on failure. With deltas and ATI both
        /// on, the delta is returned.
        /// </summary>
        public double GetHistogramValue(TrackpadCellModel cell)
        {
            if (trackpadModel.StreamNoneEnabled)
                return 0;

            if (trackpadModel.StreamCountsEnabled || trackpadModel.StreamCountsAndRefEnabled)
                return cell.Counts;

            if (trackpadModel.StreamDeltasEnabled)
                return cell.Delta;

            if (trackpadModel.StreamATICompensationEnabled)
                return cell.ATICompensation;

            if (trackpadModel.CustomStreamingOptionsEnabled.Contains(true))
            {
                int currCustomOption = CustomStreamingOptionsEnabled.IndexOf(true);
                int.TryParse(cell.CustomStreamingValues[currCustomOption][0], out int val);
                return val;
            }

            return 0;
        }

        /// <summary>
        /// Snap takes precedence over touch, and a cell flag only counts when its streaming option
        /// is on.
        /// </summary>
        private SolidColorBrush GetHistogramColor(TrackpadCellModel cell, SolidColorBrush initialColor)
        {
            if (trackpadModel.StreamSnapBitsEnabled && cell.SnapActive)
            {
                return (SolidColorBrush)new BrushConverter().ConvertFrom("#EA4958");
            }
            else if (trackpadModel.StreamTouchBitsEnabled && cell.TouchActive)
            {
                return (SolidColorBrush)new BrushConverter().ConvertFrom("#92a8d2");
            }

            return initialColor;
        }

        #endregion

        #region Streaming Colour Calibration

        /// <summary>
        /// One frame's minimum and maximum with their time, kept in the two-second history.
        /// </summary>
        private sealed class StreamingColourRangeSample
        {
            public DateTime Timestamp { get; set; }
            public double Min { get; set; }
            public double Max { get; set; }
        }

        private static readonly TimeSpan StreamingColourHistoryDuration = TimeSpan.FromSeconds(2);
        private readonly Queue<StreamingColourRangeSample> _streamingColourRangeHistory = new Queue<StreamingColourRangeSample>();
        /// <summary>
        /// How many more range updates get _testOutlierValue folded into their maximum.
        /// </summary>
        private int _testOutlierFramesRemaining;
        private double _testOutlierValue = 65535;

        /// <summary>
        /// Injects a synthetic high outlier into the current frame's max candidate, for testing auto-calibration.
        /// Remains active for <paramref name="frameCount"/> frames.
        /// </summary>
        public void InjectColourOutlierForTesting(int frameCount = 1, double value = 65535)
        {
            // Counts below 1 are ignored, leaving any outlier already scheduled in place.
            if (frameCount < 1)
                return;

            _testOutlierFramesRemaining = frameCount;
            _testOutlierValue = value;
        }

        /// <summary>
        /// Auto-ranges the heat-map colours from recent frames. Each call adds this frame's min and
        /// max, drops samples older than two seconds, and once ten remain takes the 5th percentile
        /// of the minima and the 95th of the maxima. The range widens at once to a new extreme but
        /// narrows by only 10% of the gap per call, so a max of 1000 with a candidate of 800
        /// becomes 980.
        /// </summary>
        private void UpdateStreamingColourRange()
        {
            TrackpadModel trackpadParameters = trackpadModel;

            string streamingOptionsSignature = GetStreamingOptionsSignature(trackpadParameters);
            if (_streamingColourOptionsSignature != streamingOptionsSignature)
            {
                _streamingColourOptionsSignature = streamingOptionsSignature;
                ResetStreamingColourRange();
            }

            if (trackpadParameters.trackpadDict.Count == 0)
                return;

            double frameMin = double.PositiveInfinity;
            double frameMax = double.NegativeInfinity;

            foreach (TrackpadCellModel cell in trackpadParameters.trackpadDict.Values)
            {
                // None uses counts directly, the same as Update3DHistogram does for colour.
                double streamingValue = trackpadParameters.StreamNoneEnabled ? cell.Counts : GetHistogramValue(cell);

                if (double.IsNaN(streamingValue) || double.IsInfinity(streamingValue))
                    continue;

                frameMin = Math.Min(frameMin, streamingValue);
                frameMax = Math.Max(frameMax, streamingValue);
            }

            // Infinity here means every value was skipped, so no sample is added.
            if (double.IsInfinity(frameMin) || double.IsInfinity(frameMax))
                return;

            // Force the test outlier in
            if (_testOutlierFramesRemaining > 0)
            {
                frameMax = Math.Max(frameMax, _testOutlierValue);
                _testOutlierFramesRemaining--;
            }

            DateTime now = DateTime.UtcNow;
            _streamingColourRangeHistory.Enqueue(new StreamingColourRangeSample
            {
                Timestamp = now,
                Min = frameMin,
                Max = frameMax
            });

            // The oldest samples sit at the front, so trimming stops at the first one still inside
            // the window.
            while (_streamingColourRangeHistory.Count > 0 && now - _streamingColourRangeHistory.Peek().Timestamp > StreamingColourHistoryDuration)
            {
                _streamingColourRangeHistory.Dequeue();
            }

            // At least MinimumStreamingColourHistorySamples (10) samples are needed before a range
            // is taken.
            if (_streamingColourRangeHistory.Count < MinimumStreamingColourHistorySamples)
                return;

            List<double> minCandidates = new List<double>(_streamingColourRangeHistory.Count);
            List<double> maxCandidates = new List<double>(_streamingColourRangeHistory.Count);

            foreach (StreamingColourRangeSample sample in _streamingColourRangeHistory)
            {
                minCandidates.Add(sample.Min);
                maxCandidates.Add(sample.Max);
            }

            minCandidates.Sort();
            maxCandidates.Sort();

            int upperIndex = minCandidates.Count - 1;
            // Percentile indices into the sorted lists. With 10 samples, upperIndex is 9, giving
            // indices 1 and 8; with 21, they are 1 and 19. Either way, the single most extreme
            // sample at each end is dropped.
            int minRangeIndex = (int)Math.Ceiling(upperIndex * 0.05);
            int maxRangeIndex = (int)Math.Floor(upperIndex * 0.95);

            double candidateMin = minCandidates[minRangeIndex];
            double candidateMax = maxCandidates[maxRangeIndex];
            // An inverted candidate pair leaves the current range untouched for this call.
            if (candidateMin > candidateMax)
                return;

            if (!_streamingColourRangeInitialized)
            {
                // Writes the fields directly; the notifications at the end cover these values.
                _minStreamingValueColour = candidateMin;
                _maxStreamingValueColour = candidateMax;
                _streamingColourRangeInitialized = true;
            }
            else
            {
                if (candidateMin < _minStreamingValueColour)
                {
                    _minStreamingValueColour = candidateMin;
                }

                if (candidateMax > _maxStreamingValueColour)
                {
                    _maxStreamingValueColour = candidateMax;
                }

                // Ease range towards the sorted stats
                if (candidateMin > _minStreamingValueColour)
                    _minStreamingValueColour += (candidateMin - _minStreamingValueColour) * 0.1;
                if (candidateMax < _maxStreamingValueColour)
                    _maxStreamingValueColour += (candidateMax - _maxStreamingValueColour) * 0.1;
            }

            // Raised explicitly because the Min and Max setters do not notify.
            OnPropertyChanged("MinStreamingValueColour");
            OnPropertyChanged("MaxStreamingValueColour");
            OnPropertyChanged("StreamingValueColour80");
            OnPropertyChanged("StreamingValueColour50");
            OnPropertyChanged("StreamingValueColour20");
        }

        /// <summary>
        /// Builds a text key of the options that decide which value feeds the colour range, and the
        /// range is reset whenever the key changes. Counts, None and Counts and References share
        /// one flag because all three colour by counts. Counts on, deltas and ATI off, and two
        /// custom options with the first on give "True|False|False|10".
        /// </summary>
        private string GetStreamingOptionsSignature(TrackpadModel model)
        {
            StringBuilder signature = new StringBuilder();

            bool feedsCountsRange = model.StreamCountsEnabled || model.StreamNoneEnabled || model.StreamCountsAndRefEnabled;
            signature.Append(feedsCountsRange).Append('|')
                .Append(model.StreamDeltasEnabled).Append('|')
                .Append(model.StreamATICompensationEnabled).Append('|');

            foreach (bool enabled in model.CustomStreamingOptionsEnabled)
            {
                signature.Append(enabled ? '1' : '0');
            }

            return signature.ToString();
        }

        /// <summary>
        /// Drops calibration and history and zeroes the range. With min equal to max,
        /// GetStreamingValueColor maps every value to the midpoint.
        /// </summary>
        public void ResetStreamingColourRange()
        {
            Is3DHeatMapCalibrated = false;
            _streamingColourRangeInitialized = false;
            _streamingColourRangeHistory.Clear();

            MinStreamingValueColour = 0;
            MaxStreamingValueColour = 0;

            OnPropertyChanged("MinStreamingValueColour");
            OnPropertyChanged("MaxStreamingValueColour");
            OnPropertyChanged("StreamingValueColour80");
            OnPropertyChanged("StreamingValueColour50");
            OnPropertyChanged("StreamingValueColour20");
        }

        const int MinimumStreamingColourHistorySamples = 10;

        /// <summary>
        /// Calibrates the color range for 3D visualization from the values currently streamed
        /// while at least one finger is on the trackpad
        /// </summary>
        public void SetStreamingColourRange()
        {
            TrackpadModel trackpadParameters = trackpadModel;

            // A LightGreen entry from the most recent decode is the only test that a finger is
            // present.
            if (FingerActivityColor.Contains(Brushes.LightGreen) == false)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No touch detected. Place at least one finger on the trackpad before calibrating the heatmap.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The range here is the plain min and max of the non-zero values in the current cells,
            // with no percentile trimming.
            bool first = true;

            foreach (TrackpadCellModel cell in trackpadParameters.trackpadDict.Values)
            {
                double streamingValue = trackpadParameters.StreamNoneEnabled ? cell.Counts : GetHistogramValue(cell);
                // Skip NaN ( Invalid ) and 0 ( indicates sizing of trackpad dont check 0)
                if (!double.IsNaN(streamingValue) && !double.IsInfinity(streamingValue) && streamingValue != 0)
                {
                    if (first)
                    {
                        // The first accepted value seeds both ends, so the comparisons start from
                        // real data instead of 0.
                        MinStreamingValueColour = streamingValue;
                        MaxStreamingValueColour = streamingValue;
                        first = false;
                    }
                    else
                    {
                        MinStreamingValueColour = Math.Min(MinStreamingValueColour, streamingValue);
                        MaxStreamingValueColour = Math.Max(MaxStreamingValueColour, streamingValue);
                    }

                }
            }

            if (first)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("No valid streaming values were found.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            OnPropertyChanged("MinStreamingValueColour");
            OnPropertyChanged("MaxStreamingValueColour");
            OnPropertyChanged("StreamingValueColour80");
            OnPropertyChanged("StreamingValueColour50");
            OnPropertyChanged("StreamingValueColour20");

            // Set last, so colouring starts only once the range is in place.
            Is3DHeatMapCalibrated = true;
        }

        /// <summary>
        /// Maps a value onto a blue, cyan, green, yellow, orange, red ramp by linear interpolation
        /// between waypoints. With range 100..300, value 150 normalises to 0.25, halfway from cyan
        /// to green, giving RGB (0, 255, 127). A zero or negative range maps every value to 0.5,
        /// which is yellow.
        /// </summary>
        private SolidColorBrush GetStreamingValueColor(double streamingValue)
        {
            // Normalize to 0-1
            double range = _maxStreamingValueColour - _minStreamingValueColour;
            double normalized = range > 0 ? (streamingValue - _minStreamingValueColour) / range : 0.5;
            normalized = Math.Max(0, Math.Min(1, normalized));

            (double Position, Color Colour)[] waypoints = new[]
            {
                (0.0,   Color.FromRgb(0,   0,   255)),   // Blue
                (0.167, Color.FromRgb(0,   255, 255)),   // Cyan
                (0.333, Color.FromRgb(0,   255, 0)),     // Green
                (0.5,   Color.FromRgb(255, 255, 0)),     // Yellow
                (0.667, Color.FromRgb(255, 128, 0)),     // Orange
                (0.833, Color.FromRgb(255, 0,   0)),     // Red
                (1.0,   Color.FromRgb(255, 0,   0)),     // Red
            };

            // Find segment
            for (int blend = 0; blend < waypoints.Length - 1; blend++)
            {
                // Inclusive bounds let a value on a waypoint match the lower segment first, so 0.5
                // ends the green-to-yellow segment at full yellow.
                if (normalized >= waypoints[blend].Position && normalized <= waypoints[blend + 1].Position)
                {
                    double segmentRange = waypoints[blend + 1].Position - waypoints[blend].Position;
                    double segmentValue = segmentRange > 0 ? (normalized - waypoints[blend].Position) / segmentRange : 0.0;

                    var c1 = waypoints[blend].Colour;
                    var c2 = waypoints[blend + 1].Colour;

                    // The byte cast truncates, so 127.5 becomes 127.
                    byte r = (byte)(c1.R + (c2.R - c1.R) * segmentValue);
                    byte g = (byte)(c1.G + (c2.G - c1.G) * segmentValue);
                    byte b = (byte)(c1.B + (c2.B - c1.B) * segmentValue);

                    return new SolidColorBrush(Color.FromRgb(r, g, b));
                }
            }
            // Reached only when the normalised value is NaN, which fails every comparison above.
            return new SolidColorBrush(waypoints.Last().Colour);
        }

        #endregion

        /// <summary>
        /// Only hides the 3D viewport and the heat-map legend; bars and gesture state stay as they
        /// are.
        /// </summary>
        public void ClearAndReset3DAnimation()
        {
            trackpadModel.ThreeDViewPortVisibility = Visibility.Collapsed;
            trackpadModel.HeatMapScaleVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Checks the Trackpad element's attributes and logs to XMLErrorMessages.XMLValidator
        /// instead of throwing. Numeric attributes may be integers or paths under /IC/Modules/Tree,
        /// and a value that is neither is an error. AmountOfRxs or AmountOfTxs above 60, or
        /// MaxFingers above 10, is also an error. SwitchXYBit is optional, and RxTxMapping, when
        /// present, must name a tree node with children.
        /// </summary>
        public void ValidateXMLVariables()
        {
            XmlNode trackpadNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");

            if (trackpadNode == null)
                return;

            //XResolution
            if (trackpadNode.Attributes["XResolution"] != null)
            {
                try
                {
                    // The parsed number is discarded; the parse only decides whether to fall back
                    // to a tree path.
                    int.Parse(trackpadNode.Attributes["XResolution"].Value);
                }
                catch
                {
                    if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + trackpadNode.Attributes["XResolution"].Value) == null)
                    {
                        XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", "'XResolution' attribute value of '" + trackpadNode.Attributes["XResolution"].Value + "' could not be parsed as an int or found as path in tree.");
                    }
                }
            }
            else
            {
                XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", "'XResolution' attribute undefined.");
            }

            //YResolution
            if (trackpadNode.Attributes["YResolution"] != null)
            {
                try
                {
                    int.Parse(trackpadNode.Attributes["YResolution"].Value);
                }
                catch
                {
                    if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + trackpadNode.Attributes["YResolution"].Value) == null)
                    {
                        XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", "'YResolution' attribute value of '" + trackpadNode.Attributes["YResolution"].Value + "' could not be parsed as an int or found as path in tree.");
                    }
                }
            }
            else
            {
                XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", "'YResolution' attribute undefined.");
            }

            //SwitchXYBit
            if (trackpadNode.Attributes["SwitchXYBit"] != null)
            {
                if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + trackpadNode.Attributes["SwitchXYBit"].Value) == null)
                {
                    XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", "'SwitchXYBit' attribute value of '" + trackpadNode.Attributes["SwitchXYBit"].Value + "' could not be found as path in tree.");
                }
            }
            else
            {
                XMLErrorMessages.XMLValidator.AddMessage("INFO", "Trackpad", "'SwitchXYBit' attribute undefined, optional.");
            }

            //AmountOfRxs
            if (trackpadNode.Attributes["AmountOfRxs"] != null)
            {
                try
                {
                    // The limit applies only when the value parses as an integer; a path value is
                    // only checked for existence.
                    if (int.Parse(trackpadNode.Attributes["AmountOfRxs"].Value) > 60)
                    {
                        XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", "'AmountOfRxs' attribute value of '" + trackpadNode.Attributes["AmountOfRxs"].Value + "' is higher than the limit of 60.");
                    }
                }
                catch
                {
                    if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + trackpadNode.Attributes["AmountOfRxs"].Value) == null)
                    {
                        XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", "'AmountOfRxs' attribute value of '" + trackpadNode.Attributes["AmountOfRxs"].Value + "' could not be parsed as an int or found as path in tree.");
                    }
                }
            }
            else
            {
                XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", "'AmountOfRxs' attribute undefined.");
            }

            //AmountOfTxs
            if (trackpadNode.Attributes["AmountOfTxs"] != null)
            {
                try
                {
                    if (int.Parse(trackpadNode.Attributes["AmountOfTxs"].Value) > 60)
                    {
                        XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", "'AmountOfTxs' attribute value of '" + trackpadNode.Attributes["AmountOfTxs"].Value + "' is higher than the limit of 60.");
                    }
                }
                catch
                {
                    if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + trackpadNode.Attributes["AmountOfTxs"].Value) == null)
                    {
                        XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", "'AmountOfTxs' attribute value of '" + trackpadNode.Attributes["AmountOfTxs"].Value + "' could not be parsed as an int or found as path in tree.");
                    }
                }
            }
            else
            {
                XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", "'AmountOfTxs' attribute undefined.");
            }

            //RxTxMapping
            if (trackpadNode.Attributes["RxTxMapping"]?.Value != null)
            {
                XmlNode rxTxNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + trackpadNode.Attributes["RxTxMapping"].Value);

                if (rxTxNode == null)
                {
                    XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", "'RxTxMapping' attribute value of '" + trackpadNode.Attributes["RxTxMapping"].Value + "' could not be found in tree.");
                }
                else if (rxTxNode.ChildNodes.Count == 0)
                {
                    XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", "'RxTxMapping' node in tree has no childnodes.");
                }
            }

            //MaxFingers
            if (trackpadNode.Attributes["MaxFingers"] != null)
            {
                try
                {
                    if (int.Parse(trackpadNode.Attributes["MaxFingers"].Value) > 10)
                    {
                        XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", "'MaxFingers' attribute value of '" + trackpadNode.Attributes["MaxFingers"].Value + "' is higher than the limit of 10.");
                    }
                }
                catch
                {
                    if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + trackpadNode.Attributes["MaxFingers"].Value) == null)
                    {
                        XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", "'MaxFingers' attribute value of '" + trackpadNode.Attributes["MaxFingers"].Value + "' could not be parsed as an int or found as path in tree.");
                    }
                }
            }
            else
            {
                XMLErrorMessages.XMLValidator.AddMessage("ERROR", "Trackpad", "'MaxFingers' attribute undefined.");
            }
        }

        public Color ConvertHexToColor(string hex)
        {
            // ColorConverter accepts forms such as "#RRGGBB" or named colours, and throws on text
            // it cannot parse.
            return (Color)ColorConverter.ConvertFromString(hex);
        }

        /// <summary>
        /// True when every ';'-separated bit index, or the end of each "start-end" range, is 7 or
        /// below. "0-3;5" gives true and "4-9" gives false. Entries that do not parse are ignored.
        /// </summary>
        public bool IsBitIndexOnlyOneByte(string v)
        {
            bool oneByte = true;

            foreach (string val in v.Split(';'))
            {
                if (val.Contains('-'))
                {
                    if (int.TryParse(val.Split('-')[1], out int bitIndexEnd))
                    {
                        if (bitIndexEnd > 7)
                            oneByte = false;
                    }
                }
                else
                {
                    if (int.TryParse(val, out int bitIndex))
                    {
                        if (bitIndex > 7)
                            oneByte = false;
                    }
                }
            }
            return oneByte;
        }

        /// <summary>
        /// Stops decoding and clears the drawing surfaces, then resets state for the next
        /// StartTrackpad. RxTxMappingAvailable is re-read from the XML, FingerLinesCanvas is
        /// replaced and MaxFingersChanged is raised. The gesture demo is turned off, and the colour
        /// calibration and 3D view are reset.
        /// </summary>
        public static void StopTrackpad()
        {
            trackpadModel.TrackpadSettingsEnabled = false;

            if (trackpadModel.dt != null)
                trackpadModel.dt.Stop();

            if (trackpadModel.TPCanvas != null)
                trackpadModel.TPCanvas.Children.Clear();

            if (trackpadModel.FingerDataStackPanel != null)
                trackpadModel.FingerDataStackPanel.Children.Clear();

            // Requires the /IC/Modules/Trackpad node; mapping counts as available only when its
            // RxTxMapping attribute is present.
            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad").Attributes["RxTxMapping"]?.Value != null)
                trackpadModel.RxTxMappingAvailable = true;
            else
                trackpadModel.RxTxMappingAvailable = false;

            if (trackpadModel.FingerLinesCanvas != null)
                trackpadModel.FingerLinesCanvas.Children.Clear();

            // A fresh canvas replaces the one just emptied.
            trackpadModel.FingerLinesCanvas = new Canvas { Background = Brushes.Transparent };

            trackpadModel.MaxFingersChanged = true;

            // Makes the first gesture pass after a restart discard stale event flags.
            trackpadModel.FirstUpdate3DGesture = true;

            if (trackpadModel.IsGestureDemoActive)
            {
                // Reset defaults
                trackpadModel.GestureDemoVisibility = Visibility.Collapsed;

                trackpadModel.IsGestureDemoActive = false;
            }

            trackpadModel.TrackpadSettingsEnabled = false;
            trackpadModel.ResetStreamingColourRange();
            trackpadModel.ClearAndReset3DAnimation();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised with literal property names; derived values such as the DeltaScale and
        /// StreamingValueColour legends are raised alongside their inputs.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    #endregion

}
