/*
 * Reads the grid layout and its streaming options from the current IC document, then paints byte
 * samples into a row-by-column set of cell models on a timer. SetupGridModel must run first: it
 * sets GridNode, the grid size and SelectionOptions, which the view then uses to build its cells
 * and option controls. Samples arrive through GridValues. On each tick Dt_Tick takes only the
 * newest sample and walks it row by row, with per-option cursors kept on the StreamingOptionModel
 * objects. Integer selections write decoded numbers into each cell's DisplayValues. Color
 * selections set each cell's CellColor from single bits.
 */
using CommonModule;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;



namespace GridModule
{
    /// <summary>
    /// One cell's state: the list of numbers it shows and its background brush. Each setter raises
    /// PropertyChanged so that a bound view refreshes.
    /// </summary>
    public class GridCellModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged; // Implement PropertyChanged
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private ObservableCollection<string> _displayvalues = new ObservableCollection<string>();
        /// <summary>
        /// Assigning a new collection raises a change, so a bound list switches to it. Dt_Tick
        /// edits the existing collection in place instead.
        /// </summary>
        public ObservableCollection<string> DisplayValues
        {
            get { return _displayvalues; }
            set { _displayvalues = value; OnPropertyChanged("DisplayValues"); }
        }
        private Brush _cellcolor;
        public Brush CellColor
        {
            get { return _cellcolor; }
            set { _cellcolor = value; OnPropertyChanged("CellColor"); }
        }

        private bool _iscellenabled = true;
        public bool IsCellEnabled
        {
            get { return _iscellenabled; }
            set 
            { 
                _iscellenabled = value; 
                OnPropertyChanged("IsCellEnabled");

                // Brush has no equality operator, so this is a reference check against the shared
                // LightGray brush. A color painted after disabling is therefore left unchanged
                // when the cell is enabled again.
                if (_iscellenabled)
                {
                    if (CellColor == Brushes.LightGray) // Check if cell is disabled
                    {
                        CellColor = Brushes.Transparent; // Restore color when enabled 
                    }
                }
                else
                {
                    // LightGray marks a disabled cell. Dt_Tick does not paint or fill disabled
                    // cells, and StreamingOption_Click leaves LightGray cells as they are.
                    CellColor = Brushes.LightGray; // Set color when disabled 
                    DisplayValues.Clear();         // Clear displayvalues when disabled    
                }

                
            }
        }
    }

    /// <summary>
    /// Display as a dynamic size dependent on the parent view
    /// </summary>
    public partial class GridCellView : UserControl
    {
        public GridCellView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Model that defines structure of grid
    /// </summary>
    public class GridModel : INotifyPropertyChanged
    {
       
        /// <summary>
        /// The Grid element of the current IC document. SetupGridModel sets it, and the view reads
        /// its attributes and children, so SetupGridModel must run before the view is built.
        /// </summary>
        public XmlNode GridNode;
       
        /// <summary>
        /// Each entry is one raw sample of the stream. Producers can enqueue on any thread while
        /// Dt_Tick dequeues on the dispatcher thread.
        /// </summary>
        public ConcurrentQueue<List<byte>> GridValues = new ConcurrentQueue<List<byte>>();
        /// <summary>
        /// The single shared instance that the view, its handlers and StopGrid all use.
        /// </summary>
        public static GridModel gridModel  = new GridModel();

        private bool _isstreamingoptionsenabled;
        private StreamingOptionSelectionModel prevSelectedModel;


        /// <summary>
        /// Defaults only. SetupGridModel replaces them with the AmountOfColumns and AmountOfRows
        /// attributes.
        /// </summary>
        public int AmountOfColumns { get; set; } = 13;
        public int AmountOfRows { get; set; } = 12;

        /// <summary>
        /// Keys are "row-col", zero-based; for example, "2-4" is row 2, column 4. DrawGrid fills
        /// this dictionary, and Dt_Tick looks cells up by the same key format.
        /// </summary>
        public Dictionary<string, GridCellModel> gridDict = new Dictionary<string, GridCellModel>();
        public Dictionary<string, GridCellView> gridCellDict = new Dictionary<string, GridCellView>();

        public event PropertyChangedEventHandler PropertyChanged; // Implement PropertyChanged
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// False while StreamingOption_Click restarts the stream, and true once the timer runs
        /// again. Each change raises PropertyChanged.
        /// </summary>
        public bool IsStreamingOptionsEnabled
        {
            get { return _isstreamingoptionsenabled; }
            set 
            { 
                _isstreamingoptionsenabled = value; 
                OnPropertyChanged("IsStreamingOptionsEnabled");
            }
        }
        /// <summary>
        /// Set from the view's visibility. When it is false, Dt_Tick discards queued samples
        /// instead of drawing them.
        /// </summary>
        public bool IsGridActive { get; set; }

       
        public bool IsModelChanged = false;


        /// <summary>
        /// Builds one StreamingOptionSelectionModel for each child of the IntegerDisplay and
        /// ColorDisplay elements. Each one gets one StreamingOptionModel per ';'-separated
        /// StartAddress entry. Calls append to SelectionOptions and do not clear it.
        /// </summary>
        public void SetupGridModel()
        {
            GridNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Grid");

            // The ?. operator passes null to int.Parse when the attribute is missing, so a missing
            // or non-numeric size throws here.
            AmountOfColumns = int.Parse(GridNode.Attributes["AmountOfColumns"]?.Value);
            AmountOfRows = int.Parse(GridNode.Attributes["AmountOfRows"]?.Value);

            // Integer entries are appended before color entries, in document order. DrawPanel
            // binds to SelectionOptions by position and depends on that order.
            if (GridNode.SelectSingleNode("IntegerDisplay") != null)
            foreach (XmlNode node in GridNode.SelectSingleNode("IntegerDisplay"))
            {
                int index = 0;
                StreamingOptionSelectionModel selectionModel = new StreamingOptionSelectionModel();
                SelectionOptions.Add(selectionModel);
                selectionModel.DisplayType = "integer";

                // The other ';'-lists are read at the same position. For example, StartAddress
                // "0x10;0x20" with BitIndex "0-7;0-11" gives two options, the first with bits 0-7
                // and the second with bits 0-11.
                foreach (var addr in node.Attributes["StartAddress"].Value.Split(';').ToList())
                {
                    StreamingOptionModel optionModel = new StreamingOptionModel();
                    selectionModel.Options.Add(optionModel);

                    optionModel.Name = node.Attributes["Name"].Value;
                    optionModel.StartAddress = node.Attributes["StartAddress"].Value.Split(';')[index];
                    optionModel.BitIndex = node.Attributes["BitIndex"].Value.Split(';')[index];
                    // SignedValue may be absent, which gives "false". If it is present, it needs
                    // an entry for every address, as do BitIndex and OffsetBetweenRows.
                    optionModel.IsSignedValue = node.Attributes["SignedValue"]?.Value.Split(';')[index] ?? "false";

                    // The value width comes from the top bit of a "low-high" range. "0-11" needs 2
                    // bytes because 11 > 7, while "0-7" or a single bit such as "3" fits in 1
                    // byte.
                    if (optionModel.BitIndex.Contains("-"))
                    {
                        if (int.Parse(optionModel.BitIndex.Split('-')[1]) > 7)
                        {
                            optionModel.AmountOfBytesPerValue = 2;
                        }
                        else
                        {
                            optionModel.AmountOfBytesPerValue = 1;
                        }
                    }
                    else
                    {
                        optionModel.AmountOfBytesPerValue = 1;
                    }

                    optionModel.OffsetBetweenRows = int.Parse(node.Attributes["OffsetBetweenRows"].Value.Split(';')[index]);

                    index++;
                }
            }

            if (GridNode.SelectSingleNode("ColorDisplay") != null)
            {
                foreach (XmlNode node in GridNode.SelectSingleNode("ColorDisplay"))
                {
                    int index = 0;
                    StreamingOptionSelectionModel selectionModel = new StreamingOptionSelectionModel();
                    SelectionOptions.Add(selectionModel);
                    selectionModel.DisplayType = "color";

                    foreach (var addr in node.Attributes["StartAddress"].Value.Split(';').ToList())
                    {
                        StreamingOptionModel optionModel = new StreamingOptionModel();
                        selectionModel.Options.Add(optionModel);

                        optionModel.Name = node.Attributes["Name"].Value;
                        optionModel.StartAddress = node.Attributes["StartAddress"].Value.Split(';')[index];
                        optionModel.BitIndex = node.Attributes["BitIndex"].Value.Split(';')[index];
                        // A node has one ColorRGB, shared by all of its addresses.
                        optionModel.ColorRGB = CommonFunctions.GetSolidColorBrushFromRGB(node.Attributes["ColorRGB"].Value);

                        if (optionModel.BitIndex.Contains("-"))
                        {
                            if (int.Parse(optionModel.BitIndex.Split('-')[1]) > 7)
                            {
                                optionModel.AmountOfBytesPerValue = 2;
                            }
                            else
                            {
                                optionModel.AmountOfBytesPerValue = 1;
                            }
                        }
                        else
                        {
                            optionModel.AmountOfBytesPerValue = 1;
                        }
                        // Here OffsetBetweenRows is optional, and a missing attribute means 0. A
                        // shorter list repeats its last entry: "2;5" for three addresses gives 2,
                        // 5, 5.
                        string[] rowOffsets = (node.Attributes["OffsetBetweenRows"]?.Value ?? "0").Split(';');
                        optionModel.OffsetBetweenRows = int.Parse(rowOffsets[Math.Min(index, rowOffsets.Length - 1)]);
                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the options of selected entries, sorts them by hex StartAddress, and sets each
        /// StartOffsetInStream to its distance from the lowest address. Addresses 0x10, 0x14 and
        /// 0x20 give 0, 4 and 16. It returns without changes when nothing is selected.
        /// </summary>
        public void CalculateStreamOffsets(List<StreamingOptionSelectionModel> selectionModels)
        {
            List<StreamingOptionModel> finalOptions = selectionModels.Where(s => s.IsSelected).SelectMany(m => m.Options).ToList();
            if (finalOptions.Count == 0)
            {
                return;
            }
            // Sort options based on their byte index
            finalOptions.Sort((a, b) => {
                // Strips "0x" and parses the rest as base 16. A non-hex address throws.
                int addressA = Convert.ToInt32(a.StartAddress.Replace("0x", ""), 16);
                int addressB = Convert.ToInt32(b.StartAddress.Replace("0x", ""), 16);
                return addressA.CompareTo(addressB);
            });

            // Calculate cumulative offsets
            int offset = 0; // To keep track of cumulative offset
            int idx0 = Convert.ToInt32(finalOptions[0].StartAddress.Replace("0x", ""), 16);
            int gridOffset = 0;
            foreach (var option in finalOptions)
            {
                int idx = Convert.ToInt32(option.StartAddress.Replace("0x", ""), 16);
                int offsetDif = idx - idx0;
                // offset holds the previous option's result and offsetDif the gap from the
                // previous address, so the sum always equals idx minus the lowest address. For
                // 0x20 after 0x14: 4 + 12 = 16.
                option.StartOffsetInStream = offset + offsetDif; // Current cumulative offset
                option.CurrentOffsetInStream = offset + offsetDif; // Current cumulative offset
                offset = option.StartOffsetInStream; // Update for next iteration
                idx0 = idx;
                //Calculate grid offset assuming first option dictates the offsets
                gridOffset = gridOffset + option.AmountOfBytesPerValue * AmountOfColumns * AmountOfRows;
            }
        }

        /// <summary>
        /// DispatcherTimer fires on the dispatcher thread, so the bound cell models are updated
        /// there.
        /// </summary>
        public void StartGrid()
        {
            // One handler however often Start is pressed.
            dt.Tick -= Dt_Tick;
            dt.Tick += Dt_Tick;
            // 30 ms gives about 33 ticks per second, and each tick draws at most one sample.
            dt.Interval = new System.TimeSpan(0, 0, 0, 0, 30);
            dt.Start();

            IsStreamingOptionsEnabled = true;
        }

        public void StopGrid()
        {
            // The timer stops before the cells are cleared, so no later tick repaints them. Every
            // cell is reset, disabled LightGray ones included.
            dt.Stop();
            foreach (KeyValuePair<string, GridCellModel> pair in gridModel.gridDict)
            {
                pair.Value.CellColor = Brushes.Transparent;
                pair.Value.DisplayValues.Clear();
            }

            IsStreamingOptionsEnabled = false;
        }

        public List<StreamingOptionSelectionModel> SelectionOptions { get; set; } = new List<StreamingOptionSelectionModel>();
        /// <summary>
        /// Ticks go to Dt_Tick once StartGrid runs. StreamingOption_Click stops this timer and
        /// starts it again around a stream restart.
        /// </summary>
        public DispatcherTimer dt = new DispatcherTimer();
       
        bool firstselect = true;
        /// <summary>
        /// While true, the next drawn sample clears and rebuilds each cell's value list.
        /// StreamingOption_Click sets it back to true after a selection change.
        /// </summary>
        public bool IsFirstSample = true;
        private Dictionary<string, int> optionStreamingCounters = new Dictionary<string, int>();

        /// <summary>
        /// Drains the queue and draws only the newest non-empty sample, or empties the queue when
        /// the grid is not active.
        /// </summary>
        private void Dt_Tick(object sender, EventArgs e)
        {
           
            if (IsGridActive)
            {
                // The count is taken once, so samples that arrive during the loop wait for the
                // next tick.
                var amountofsamples =  GridValues.Count;
                             
                if (amountofsamples == 0)
                {
                  
                    return;
                }

            
                for (int i = 0; i < amountofsamples; i++)
                {
                  
                    // Samples before the last one are dequeued and dropped without being drawn.
                    if (GridValues.TryDequeue(out List<byte> sample))
                    {
                     

                        // If the last sample taken is empty, nothing is drawn on this tick.
                        if (sample.Count == 0) { continue; };

                        // Only Update Graphs at the final sample
                        if (i == amountofsamples - 1)
                        {
                            // Reset the stream offsets for each starting sample

                            foreach (var selection in SelectionOptions.Where(s => s.IsSelected))
                            {
                                foreach (var option in selection.Options)
                                {
                                    // Every drawn sample starts decoding from the same positions:
                                    // StartOffsetInGrid and bit 0.
                                    option.CurrentOffsetInStream = option.StartOffsetInGrid;
                                    option.CurrentBitIndex = 0;
                                }
                            }
                            // Cells are visited row-major, so each option's cursor moves through
                            // the sample in cell order.
                            for (int rowindex = 0; rowindex < gridModel.AmountOfRows; rowindex++) // For each row
                            {
                                for (int columnindex = 0; columnindex < gridModel.AmountOfColumns; columnindex++) // For each column in that row
                                {
                                    string cellkey = $"{rowindex}-{columnindex}";
                                    bool isbitset = false;

                                    foreach (var selection in SelectionOptions.Where(s => s.IsSelected))
                                    {
                                        if (selection.DisplayType == "integer")
                                        {
                                            if (IsFirstSample)
                                            {
                                                // Lists are cleared only on the first sample. Later
                                                // samples overwrite slots in place.
                                                gridDict[cellkey].DisplayValues.Clear(); // Clear display values at first  sample
                                            }

                                            int k = 0;

                                            foreach (var option in selection.Options)
                                            {
                                                var offset = option.CurrentOffsetInStream;

                                                string valueText;
                                                int value;

                                                // A 2-byte value passes a byte range such as "16-17"
                                                // for offset 16. A 1-byte value passes just "16".
                                                if (option.AmountOfBytesPerValue != 2)
                                                {
                                                    value = CommonFunctions.CalculateValueFromByte(sample, $"{offset}", option.IsSignedValue, option.BitIndex);
                                                    valueText = value.ToString();

                                                }
                                                else
                                                {
                                                    value = CommonFunctions.CalculateValueFromByte(sample, $"{offset}-{offset + 1}", option.IsSignedValue, option.BitIndex);

                                                    valueText = value.ToString();
                                                }

                                                // A disabled cell shows nothing, but the cursor
                                                // still advances below, so later cells stay aligned
                                                // with the stream.
                                                if (gridDict[cellkey].IsCellEnabled)
                                                {
                                                    if (IsFirstSample)
                                                    {
                                                        gridDict[cellkey].DisplayValues.Add(valueText);
                                                    }
                                                    else
                                                    {
                                                        // Slot k holds the k-th option's value. Overwriting
                                                        // keeps the existing items, and Add covers a list
                                                        // that is shorter, for example one cleared when the
                                                        // cell was disabled.
                                                        if (k < gridDict[cellkey].DisplayValues.Count)
                                                        {
                                                            gridDict[cellkey].DisplayValues[k] = valueText;
                                                        }
                                                        else
                                                        {
                                                            gridDict[cellkey].DisplayValues.Add(valueText); // Add new value if this is first sample of new SelectionOption
                                                        }
                                                    }
                                                }

                                                // Advances whether or not the cell is enabled.
                                                option.CurrentOffsetInStream = option.CurrentOffsetInStream + option.AmountOfBytesPerValue;

                                                k = k + 1;
                                            }
                                        }

                                        // Check Colour to be changed
                                        else if (selection.DisplayType == "color")
                                        {

                                            foreach (var option in selection.Options)
                                            {
                                                var offset = option.CurrentOffsetInStream;

                                                if (gridDict[cellkey].IsCellEnabled)
                                                {
                                                    // Picks the bit position within the current byte.
                                                    // sample[offset] throws if the offset runs past the end
                                                    // of the sample.
                                                    if (CommonFunctions.IsBitSet(sample[offset], option.CurrentBitIndex % 8))
                                                    {
                                                        gridDict[cellkey].CellColor = option.ColorRGB;
                                                        isbitset = true;
                                                    }
                                                }

                                                // Each cell uses one bit, and only the upper bound
                                                // of BitIndex is read. With "0-3", cells take bits
                                                // 0-3 of a byte; after bit 3 the index becomes 4, 4
                                                // - 1 == 3, so the cursor moves to the next byte at
                                                // bit 0. A BitIndex without '-' throws at the range
                                                // check.
                                                option.CurrentBitIndex = option.CurrentBitIndex + 1;

                                                if (option.CurrentBitIndex % 8 == 0) // Bit index reached amount of bits in byte
                                                {
                                                    option.CurrentOffsetInStream = option.CurrentOffsetInStream + 1;
                                                }
                                                else if (option.CurrentBitIndex - 1 == int.Parse((option.BitIndex.Split('-')[1])))
                                                {
                                                    option.CurrentOffsetInStream = option.CurrentOffsetInStream + 1;
                                                    option.CurrentBitIndex = 0;
                                                }
                                            }
                                        }
                                    }

                                    // No selected color bit was set, so an enabled cell returns to
                                    // Transparent. When several options set bits, the last one in
                                    // the loop gives the color.
                                    if (!isbitset) // If no bit is set, revert to default color
                                    {
                                        if (gridDict[cellkey].IsCellEnabled)
                                        {
                                            // Writing only on a change avoids raising
                                            // PropertyChanged for every cell on every tick.
                                            if(gridDict[cellkey].CellColor != Brushes.Transparent)
                                            {
                                                gridDict[cellkey].CellColor = Brushes.Transparent;
                                            }
                                           
                                        }
                                    }
                                }

                                foreach (var selection in SelectionOptions.Where(s => s.IsSelected))
                                {
                                    foreach (var option in selection.Options)
                                    {
                                        // Skips bytes between rows. Example: 13 one-byte integer
                                        // cells plus an offset of 3 put each row 16 bytes after
                                        // the previous one.
                                        option.CurrentOffsetInStream = option.CurrentOffsetInStream + option.OffsetBetweenRows; // Move to the next row in the stram
                                    }
                                }

                            }
                            // Only reached after a sample has actually been drawn.
                            IsFirstSample = false;
                        }
                    }
                }   
            }
            else
            {
                // While hidden, samples are discarded, so none pile up and no old sample is drawn
                // when the grid shows again.
                if(GridValues.Count > 0)
                {
                    List<byte> sample;
                    // The loop body is empty; TryDequeue removes items until it returns false.
                    do { } while (GridValues.TryDequeue(out sample));
                }
                
            }
      
            return;

        }
    }

}
