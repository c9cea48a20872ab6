/*
 * Splits a live stream of device packets into per-module byte samples. On its first run for a
 * model instance, HandleQueue maps each module named under /IC/Streaming that also exists under
 * /IC/Modules to its own offset and length lists. It then consumes the queue, rebuilding each
 * frame from numbered packets. Each complete frame gets a timestamp keyed by stamp_counter and is
 * cut into pieces for the scope, bar, XY, text, events, slider, temperature, hall flags, keyboard,
 * trackpad and grid models, plus the calibration and logging collections when those are switched
 * on. The Index, Lengths and Bytes fields below are the state shared between the mapping and the
 * per-frame extraction.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BackEnd;
using System.ComponentModel;
using BarModule;
using ScopeModule;
using XYModule;
using TextModule;
using FontAwesome.WPF;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using TreeSettingsModule;
using CommonModule;
using Prism.Events;
using EventsModule;
using HidSharp;
using Microsoft.Win32;
using CalibrationIQS624_5Module;
using SliderModule;
using TemperatureModule;
using HallFlagsModule;
using TrackpadModule;
using KeyboardModule;
using GridModule;
using RalveVik;

namespace CTManagerModule
{
	public partial class CTManagerModel : INotifyPropertyChanged
	{
		/// <summary>
		/// A status line for display: setting MessageText raises PropertyChanged so bound views
		/// refresh, while MessageColor is a plain auto-property that raises no notification when
		/// changed.
		/// </summary>
		public class Message : INotifyPropertyChanged
		{
			private string _messagetext;
			public event PropertyChangedEventHandler PropertyChanged;
			protected virtual void OnPropertyChanged(string propertyName)
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
			public string MessageText
			{
				get { return _messagetext; }
				set
				{
					_messagetext = value;
					OnPropertyChanged("MessageText");
				}
			}
			public Brush MessageColor { get; set; }
		}
		public bool isTreeIncluded = true;
		private List<int> DeviceID = new List<int>();
		private bool isFirstAddVariableStreaming = true;
		/// <summary>
		/// The element names in the initializer do not carry over to the declared (int, int, int)
		/// type, so code reading this list sees Item1, Item2 and Item3.
		/// </summary>
		public List<(int, int, int)> StreamedRanges = new List<(int startAddress, int streamLength, int deviceID)>();
		
		/// <summary>
		/// Consumes read_queue until it is marked complete and drained, so it blocks the calling
		/// thread for the whole stream. Packets are added to a frame buffer in position order, and
		/// each time AmountOfPackets of them have arrived the frame is sliced by the offset lists
		/// and handed to the module models.
		/// </summary>
		public void HandleQueue(BlockingCollection<byte[]> read_queue)
		{
			CTDevice newDevice = BackEnd.DeviceDictionary.GetDevDict(1);

			// Both nodes must exist in the current IC document, since the first-start loop reads
			// streaming.ChildNodes and looks names up under modules_root directly.
			XmlNode streaming = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming");
			var modules_root = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules");

			//this for loop locates offset addresses and lengths for Bar, Scope, XY, etc, reads and sets the values, can be viewed in frontend
			int Barcounter = 0;
			int Scopecounter = 0;
			int XYcounter = 0;
			int Textcounter = 0;
			int Eventcounter = 0;

			// These run on every call, before the first-start check, so on the first run they come
			// before the mapping loop.
			SetupScopeData();
			SetupBarData();
			SetupXYData();
			SetupTextData();
			SetupEventsData();
			// Runs only on the first call for this instance, because isFirstStart is cleared at
			// the end and later calls reuse the lists built here. The checks are separate ifs
			// using Contains for the family names, so one Streaming child can match more than one
			// family; a node named BarEvents matches Bar and is kept out of Events only by the
			// explicit exclusion. The SelectSingleNode lookup is relative to /IC/Modules, so a
			// module is mapped only when a child of the same name is present there too.
			if (isFirstStart == true)
			{
				foreach (XmlNode node in streaming.ChildNodes)
				{
					if (node.Name.Contains("Scope") && modules_root.SelectSingleNode(node.Name) != null) //done for scope
					{
						// The n-th matching Scope node fills slot n of ScopeIndex and
						// ScopeLengths. Extraction later pairs slot n with the n-th model in
						// scopeModels, so both orders must agree; the same holds for Bar, XY, Text
						// and Events.
						CreateModuleData(node, ScopeIndex[Scopecounter], ScopeLengths[Scopecounter]);
						Scopecounter++;
					}
					if (node.Name.Contains("Bar") && modules_root.SelectSingleNode(node.Name) != null)  //done for Bar
					{
						CreateModuleData(node, BarIndex[Barcounter], BarLengths[Barcounter]);
						Barcounter++;
					}
					if (node.Name.Contains("XY") && modules_root.SelectSingleNode(node.Name) != null) //done for XY
					{
						CreateModuleData(node, XYIndex[XYcounter], XYLengths[XYcounter]);
						XYcounter++;
					}
					if (node.Name.Contains("Text") && modules_root.SelectSingleNode(node.Name) != null) //done for Text
					{
						CreateModuleData(node, TextIndex[Textcounter], TextLengths[Textcounter]);
						Textcounter++;
					}
					if (node.Name.Contains("Events") && !node.Name.Contains("BarEvents") && modules_root.SelectSingleNode(node.Name) != null) //done for Events
					{
						CreateModuleData(node, EventIndex[Eventcounter], EventLengths[Eventcounter]);
						Eventcounter++;
					}
					if (node.Name == "CalibrationIQS624_5" && modules_root.SelectSingleNode(node.Name) != null)
					{
						CreateModuleData(node, CalibrationIndex, CalibrationLengths);
					}
					if (node.Name == "Interval" && modules_root.SelectSingleNode(node.Name) != null)
					{
						CreateModuleData(node, IntervalIndex, IntervalLengths);
					}
					if (node.Name == "Logging" && modules_root.SelectSingleNode(node.Name) != null)
					{
						CreateModuleData(node, LoggingIndex, LoggingLengths);
					}
					if ((node.Name == "Slider" && modules_root.SelectSingleNode(node.Name) != null))
					{
						CreateModuleData(node, SliderIndex, SliderLengths);
					}
					if ((node.Name == "Temperature" && modules_root.SelectSingleNode(node.Name) != null))
					{
						CreateModuleData(node, TemperatureIndex, TemperatureLengths);
					}
					if ((node.Name == "HallFlags" && modules_root.SelectSingleNode(node.Name) != null))
					{
						CreateModuleData(node, HallFlagsIndex, HallFlagsLengths);
					}
					if (node.Name == "Trackpad" && modules_root.SelectSingleNode(node.Name) != null)
					{
						CreateModuleData(node, TrackpadIndex, TrackpadLengths);
					}
					if (node.Name == "Keyboard" && modules_root.SelectSingleNode(node.Name) != null)
					{
						CreateModuleData(node, KeyboardIndex, KeyboardLengths);
					}
					if (node.Name == "Grid" && modules_root.SelectSingleNode(node.Name) != null)
					{
						CreateModuleData(node, GridIndex, GridLengths);
					}
				}
				isFirstStart = false;
			}
			List<byte> StreamedBytes_DS200 = new List<byte>();
			// The stamp counter runs on across tools, as the scope's sample count does.
			packetcounter_ds200 = 0;
			// GetConsumingEnumerable blocks while the queue is empty and ends only after the
			// producer calls CompleteAdding and the remaining items are taken. Byte 3 of each item
			// is its position within the current frame, and byte 1 is compared with 0x0F.
			foreach (var item in read_queue.GetConsumingEnumerable())
			{
				// A packet whose position is not the next expected one discards the partial frame,
				// and that packet is dropped too, so assembly resumes only at the next packet
				// stamped 0. For example, after packets 0 and 1, a packet stamped 3 resets the
				// buffer and is skipped.
				if (packetcounter_ds200 != item[3])
				{
					packetcounter_ds200 = 0;
					StreamedBytes_DS200.Clear();
					continue;
				}
				// Only packets with 0x0F in byte 1 contribute; their four header bytes are skipped
				// and the rest appended. A packet at the right position but with another byte 1 is
				// neither added nor counted, so the frame stays at its current position.
				if (item[1] == 0x0F && item[3] == packetcounter_ds200)	//if new DS200 streaming packet has entered, start assembling DS200 streaming packet
				{
					StreamedBytes_DS200.AddRange(item.Skip(4));		
					packetcounter_ds200++;
				}
				// Example: with AmountOfPackets 3 and 60 payload bytes per packet, packets stamped
				// 0, 1 and 2 give a 180-byte frame, and every offset in the index lists is a
				// position within it.
				if (packetcounter_ds200 == AmountOfPackets)	//if entirety of DS200 streaming packet has been assembled, read DS200 stream data
				{
					// These flags limit each family to one extraction per frame, even when several
					// Streaming children contain the family name.
					bool IsScopeDone = false;
					bool IsBarDone = false;
					bool IsXYDone = false;
					bool IsTextDone = false;
					bool IsEventsDone = false;
					// A copy of the assembled bytes that all slices for this frame are read from,
					// independent of the frame buffer that is cleared at the end.
					List<byte> read_collection = StreamedBytes_DS200.ToList();
					DateTime new_timestamp = DateTime.Now.AddMilliseconds(3); //3ms added to sync with DS200
					// stamp_counter counts frames and keys the time map.
					lock (TimestampConverter.seriesTimeMaps)
					{
						TimestampConverter.seriesTimeMaps[stamp_counter] = new_timestamp;
					}

					foreach (XmlNode node in streaming.ChildNodes)
					{
						if (node.Name.Contains("Scope") && !IsScopeDone)
						{
							int OuterIndex = 0;
							// OuterIndex pairs each model with its own offset and length lists.
							// Example: offsets [10, 20] with lengths [2, 1] produce
							// read_collection[10], [11] and [20], in that order.
							foreach (ScopeModel model in ScopeModule1.scopeModels)
							{
								for (int i = 0; i < ScopeIndex[OuterIndex].Count; i++)
								{
									for (int j = 0; j < ScopeLengths[OuterIndex][i]; j++)
									{
										ScopeBytes[OuterIndex].Add(read_collection[ScopeIndex[OuterIndex][i] + j]);
									}
								}
								// ToList enqueues a copy, so clearing the shared ScopeBytes buffer
								// right after leaves the queued sample intact.
								model.ScopeCollection.Enqueue(ScopeBytes[OuterIndex].ToList());
								ScopeBytes[OuterIndex].Clear();
								OuterIndex++;
							}
							IsScopeDone = true;
						}
						if (node.Name.Contains("Bar") && !IsBarDone)
						{
							int OuterIndex = 0;
							foreach (BarModel model in BarModule1.barModels)
							{
								// Inactive bars get no sample, but OuterIndex still advances so
								// later models stay aligned with their own lists.
								if (model.IsBarActive)
								{
									for (int i = 0; i < BarIndex[OuterIndex].Count; i++)
									{
										for (int j = 0; j < BarLengths[OuterIndex][i]; j++)
										{
											BarBytes[OuterIndex].Add(read_collection[BarIndex[OuterIndex][i] + j]);
										}
									}
									model.BarCollection.Enqueue(BarBytes[OuterIndex].ToList());
									BarBytes[OuterIndex].Clear();
								}
								OuterIndex++;
							}
							IsBarDone = true;
						}
						if (node.Name.Contains("XY") && !IsXYDone)
						{
							int OuterIndex = 0;
							foreach (XYModel model in XYModule.XYModule.XYModels)
							{
								for (int i = 0; i < XYIndex[OuterIndex].Count; i++)
								{
									for (int j = 0; j < XYLengths[OuterIndex][i]; j++)
									{
										XYBytes[OuterIndex].Add(read_collection[XYIndex[OuterIndex][i] + j]);
									}
								}
								model.XYValues.Enqueue(XYBytes[OuterIndex].ToList());

								XYBytes[OuterIndex].Clear();
								OuterIndex++;
							}
							IsXYDone = true;
						}
						if (node.Name.Contains("Text") && IsTextDone == false)
						{
							int OuterIndex = 0;
							foreach (TextModel model in TextModule.TextModule1.TextModels)
							{
								// Inactive text models are skipped in the same way, with the index
								// still advancing.
								if (model.IsTextActive)
								{
									for (int i = 0; i < TextIndex[OuterIndex].Count; i++)
									{
										for (int j = 0; j < TextLengths[OuterIndex][i]; j++)
										{
											TextBytes[OuterIndex].Add(read_collection[TextIndex[OuterIndex][i] + j]);
										}
									}
									model.TextCollection.Enqueue(TextBytes[OuterIndex].ToList());
									TextBytes[OuterIndex].Clear();
								}
								OuterIndex++;
							}
							IsTextDone = true;
						}
						if (node.Name.Contains("Events") && !node.Name.Contains("BarEvents") && IsEventsDone == false)
						{
							int OuterIndex = 0;
							foreach (EventsModel model in EventsModule.EventsModule1.EventsModels)
							{
								for (int i = 0; i < EventIndex[OuterIndex].Count; i++)
								{
									for (int j = 0; j < EventLengths[OuterIndex][i]; j++)
									{
										EventBytes[OuterIndex].Add(read_collection[EventIndex[OuterIndex][i] + j]);
									}
								}
								model.EventsCollection.Enqueue(EventBytes[OuterIndex].ToList());
								EventBytes[OuterIndex].Clear();
								OuterIndex++;
							}
							IsEventsDone = true;
						}
						// Calibration samples are taken only while DoCalibration is set. The
						// buffer is cleared before it is filled, unlike LoggingBytes, which is
						// cleared after use.
						if (node.Name == "CalibrationIQS624_5" && CalibrationIQS624_5Module.CalibrationModel.calibModel.DoCalibration)
						{
							CalibrationBytes.Clear();
							for (int i = 0; i < CalibrationIndex.Count; i++)
							{
								for (int j = 0; j < CalibrationLengths[i]; j++)
								{
									CalibrationBytes.Add(read_collection[CalibrationIndex[i] + j]);
								}
							}
							CalibrationIQS624_5Module.CalibrationModel.calibModel.CalibrationCollection.Add(CalibrationBytes.ToList());
						}
						// Interval data goes to the calibration model's IntervalCollection on
						// every frame, whether or not calibration is running.
						if (node.Name == "Interval")
						{
							IntervalBytes.Clear();
							for (int i = 0; i < IntervalIndex.Count; i++)
							{
								for (int j = 0; j < IntervalLengths[i]; j++)
								{
									IntervalBytes.Add(read_collection[IntervalIndex[i] + j]);
								}
							}
							CalibrationIQS624_5Module.CalibrationModel.calibModel.IntervalCollection.Add(IntervalBytes.ToList());
						}
						// Slider, Temperature, HallFlags and Keyboard are extracted on every frame
						// once their Streaming child exists; no active flag is checked here.
						if (node.Name == "Slider")
						{
							SliderBytes.Clear();
							for (int i = 0; i < SliderIndex.Count; i++)
							{
								for (int j = 0; j < SliderLengths[i]; j++)
								{
									SliderBytes.Add(read_collection[SliderIndex[i] + j]);
								}
							}
							SliderModule.SliderModel.sliderModel.SliderValues.Enqueue(SliderBytes.ToList());
						}
						if (node.Name == "Temperature")
						{
							TemperatureBytes.Clear();
							for (int i = 0; i < TemperatureIndex.Count; i++)
							{
								for (int j = 0; j < TemperatureLengths[i]; j++)
								{
									TemperatureBytes.Add(read_collection[TemperatureIndex[i] + j]);
								}
							}
							TemperatureModule.TemperatureModel.temperatureModel.TemperatureCollection.Enqueue(TemperatureBytes.ToList());
						}
						if (node.Name == "HallFlags")
						{
							HallFlagsBytes.Clear();
							for (int i = 0; i < HallFlagsIndex.Count; i++)
							{
								for (int j = 0; j < HallFlagsLengths[i]; j++)
								{
									HallFlagsBytes.Add(read_collection[HallFlagsIndex[i] + j]);
								}
							}
							HallFlagsModule.HallFlagsModel.hallFlagsModel.HallFlagsQueue.Enqueue(HallFlagsBytes.ToList());
						}
						if (node.Name == "Keyboard")
						{
							KeyboardBytes.Clear();
							for (int i = 0; i < KeyboardIndex.Count; i++)
							{
								for (int j = 0; j < KeyboardLengths[i]; j++)
								{
									KeyboardBytes.Add(read_collection[KeyboardIndex[i] + j]);
								}
							}
							KeyboardModule.KeyboardModel.keyboardModel.KeyboardCollection.Enqueue(KeyboardBytes.ToList());
						}
						// Logging runs only while DoLogging is set. The first logged frame records
						// the current stamp_counter as initial_stamp_counter, and IsLoggingStart
						// then stops later frames from overwriting it.
						if (node.Name == "Logging" && LoggingModel.logModel.DoLogging)
						{
							if (IsLoggingStart == false)
							{
								LoggingModel.logModel.initial_stamp_counter = stamp_counter;
								IsLoggingStart = true;
							}

							for (int i = 0; i < LoggingIndex.Count; i++)
							{
								for (int j = 0; j < LoggingLengths[i]; j++)
								{
									LoggingBytes.Add(read_collection[LoggingIndex[i] + j]);
								}
							}
							// With an interval of 0, every frame is appended to LoggingCollection;
							// otherwise only the latest sample is kept, each frame replacing the
							// previous one.
							if (LoggingModel.logModel.LoggingInterval == 0)
							{
								LoggingModel.logModel.LoggingCollection.Add(LoggingBytes.ToList());
							}
							else
							{
								LoggingModel.logModel.LatestLoggingSample = LoggingBytes.ToList();
							}

							// Cleared after use here, so LoggingBytes starts empty for the next
							// logged frame.
							LoggingBytes.Clear();
						}
					}
					// Trackpad and Grid take their blocks once a frame when /IC/Modules declares them,
					// whatever the Streaming children are.
					if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad") != null)
					{
						TrackpadBytes.Clear();
						for (int i = 0; i < TrackpadIndex.Count; i++)
						{
							for (int j = 0; j < TrackpadLengths[i]; j++)
							{
								TrackpadBytes.Add(read_collection[TrackpadIndex[i] + j]);
							}
						}
						TrackpadModule.TrackpadModel.trackpadModel.TPCollection.Enqueue(TrackpadBytes.ToList());
						LogTrackpadFrame();
					}
					// Grid also requires IsGridActive, so frames that arrive while the grid is
					// inactive produce no grid samples.
					if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Grid") != null && GridModule.GridModel.gridModel.IsGridActive)
					{
						GridBytes.Clear();
						for (int i = 0; i < GridIndex.Count; i++)
						{
							for (int j = 0; j < GridLengths[i]; j++)
							{
								GridBytes.Add(read_collection[GridIndex[i] + j]);
							}
						}
						GridModule.GridModel.gridModel.GridValues.Enqueue(GridBytes.ToList());
					}
					// Resetting here readies the buffer for the next frame's packet 0.
					// stamp_counter advances once per complete frame, so each key in
					// seriesTimeMaps identifies one frame.
					StreamedBytes_DS200.Clear();
					packetcounter_ds200 = 0;
					stamp_counter++;
				}
			}

		}
		public bool isStreaming = true;
		private byte _mode = 0x0A;
		private byte _useready = 0x03;
		private byte _forcecommswindowaddress = 0xFF;
		private bool _donotshowackresetpopupatstartup = true;
		private bool _waitforackreset = true;
		private bool _doreadsettingsatstartup = true;
		public bool DoListenForDevice = true;
		public List<HidDevice> PrevDevices = new List<HidDevice>();
		public List<ComPort> PrevSerialDevices = new List<ComPort>();
		private List<string> currentlyConnectedDevs = new List<string>();
		private bool _devicelistactive = true;
		private bool _autostream = true;
		private bool _autostreamcheckbox = true;
		private ObservableCollection<string> _devicelist = new ObservableCollection<string>();
		public List<ushort> Addresses_16bit = new List<ushort>();
		public List<byte> Addresses_8bit = new List<byte>();
		public List<int> Lengths = new List<int>();
		/// <summary>
		/// Cleared by HandleQueue after its first-start mapping; while it is true, the next
		/// HandleQueue call performs the mapping.
		/// </summary>
		private bool isFirstStart = true;
		private Visibility _loadericonvisibility = Visibility.Collapsed;
		private Visibility _loggingbuttonvisibility = Visibility.Collapsed;
		private Visibility _versioninfobuttonvisibility = Visibility.Collapsed;
		private Visibility _ds200buildinfobuttonvisibility = Visibility.Collapsed;
		private Visibility _updatestreamingdatabuttonvisibility = Visibility.Collapsed;
		private bool _versioninfobuttonenabled = true;
		public List<byte> PossibleI2CAddresses { get; set; } = new List<byte>();
		private string _startbuttontext = "START";
		private string _startbuttonimagepath = "/Images/play_icon2.png";
		private int _pollingwindow = 10;
		/// <summary>
		/// Each module family has three parallel fields. Index holds start offsets into the
		/// assembled frame, Lengths holds the byte count taken from each offset, and Bytes is a
		/// scratch buffer reused every frame. Bar, Scope, XY, Text and Events keep one inner list
		/// per model.
		/// </summary>
		private List<List<int>> BarIndex = new List<List<int>>();
		private List<List<int>> BarLengths = new List<List<int>>();
		private List<List<byte>> BarBytes = new List<List<byte>>();
		private List<List<int>> ScopeIndex = new List<List<int>>();
		private List<List<int>> ScopeLengths = new List<List<int>>();
		private List<List<byte>> ScopeBytes = new List<List<byte>>();
		private List<List<int>> XYIndex = new List<List<int>>();
		private List<List<int>> XYLengths = new List<List<int>>();
		private List<List<byte>> XYBytes = new List<List<byte>>();
		private List<List<int>> TextIndex = new List<List<int>>();
		private List<List<int>> TextLengths = new List<List<int>>();
		private List<List<byte>> TextBytes = new List<List<byte>>();
		private List<List<int>> EventIndex = new List<List<int>>();
		private List<List<int>> EventLengths = new List<List<int>>();
		private List<List<byte>> EventBytes = new List<List<byte>>();
		/// <summary>
		/// The single-instance families use flat lists, with one offset and length pair per block
		/// read from the frame.
		/// </summary>
		private List<int> CalibrationIndex = new List<int>();
		private List<int> CalibrationLengths = new List<int>();
		private List<byte> CalibrationBytes = new List<byte>();
		private List<int> IntervalIndex = new List<int>();
		private List<int> IntervalLengths = new List<int>();
		private List<byte> IntervalBytes = new List<byte>();
		private List<int> LoggingIndex = new List<int>();
		private List<int> LoggingLengths = new List<int>();
		private List<byte> LoggingBytes = new List<byte>();
		private List<int> SliderIndex = new List<int>();
		private List<int> SliderLengths = new List<int>();
		private List<byte> SliderBytes = new List<byte>();
		private List<int> TemperatureIndex = new List<int>();
		private List<int> TemperatureLengths = new List<int>();
		private List<byte> TemperatureBytes = new List<byte>();
		private List<int> HallFlagsIndex = new List<int>();
		private List<int> HallFlagsLengths = new List<int>();
		private List<byte> HallFlagsBytes = new List<byte>();
		public List<int> TrackpadIndex = new List<int>();
		public List<int> TrackpadLengths = new List<int>();
		public List<byte> TrackpadBytes = new List<byte>();
		private List<int> KeyboardIndex = new List<int>();
		private List<int> KeyboardLengths = new List<int>();
		private List<byte> KeyboardBytes = new List<byte>();
		public List<int> GridIndex = new List<int>();
		public List<int> GridLengths = new List<int>();
		public List<byte> GridBytes = new List<byte>();
		public Visibility _ctupgradebuttonvisibility = Visibility.Collapsed;
		private Brush _toolupdateavailablecolor = Brushes.Black;
		public string _ctupgradebuttontext = "TOOL UPDATER";
		private string _fwupdaterbutton_line1 = "UPGRADE";
		private string _fwupdaterbutton_line2 = "AVAILABLE";
		private string _eepromi2caddress = "0x50";
		private byte _eepromi2caddress_byte = 0x50;
		private ObservableCollection<Message> _messages = new ObservableCollection<Message>();
		private ObservableCollection<string> _iqsdevicelist = new ObservableCollection<string>();
		private Visibility _importEEPROMButtonVisibility = Visibility.Collapsed;
		private List<byte> CurrentDeviceVersion = new List<byte>();
		private List<int> CurrentDeviceVersion_700 = new List<int>();
		private bool firstpoll = true;
		public bool FirstForceCommsCheck = true;
		private string _ds200_standalonetostreamingaddress = "0x70";
		private string _ds200_standalonetostreamingdata = "0x60";
		private int _ds200_standalonetostreaminginittime = 100;
		private double _ds200_voltage = 3.3;
		private bool _ds200_voltage_3_3V_Selected = true;
		private int _ds200_readyio = 10;
		private DS200_constants.FORCE_COMMS _ds200_forcecomms = DS200_constants.FORCE_COMMS.POLLING;
		private DS200_constants.INTERRUPT_STATE_SELECT _ds200_interrupt_state = DS200_constants.INTERRUPT_STATE_SELECT.LOW;
		private DS200_constants.BUS_SPEED _bus_speed = DS200_constants.BUS_SPEED._1000KHz;
		private DS200_constants.DEVICE_POLLING_STATE _ds200_polling_state = DS200_constants.DEVICE_POLLING_STATE.ACTIVE;
		private List<byte> _ds200_i2caddresses = new List<byte>();
		private int _ds200periphtype = 1;
		private int _ds200periphselect = 1;
		private int _ds200interruptselect = 10;
		private bool _ds200gpio8freqOff = true;
		private bool _checkds200voltageswitch = true;

		/// <summary>
		/// A single shared instance, created when the type is first used and reachable without the
		/// container.
		/// </summary>
		public static CTManagerModel ctManModel = new CTManagerModel();

		public BackgroundWorker ds200Worker = new BackgroundWorker();
		/// <summary>
		/// Distinct from the local of the same name in HandleQueue, which is the list that frame
		/// assembly actually uses.
		/// </summary>
		private List<byte> StreamedBytes_DS200 = new List<byte>();
	}
}
