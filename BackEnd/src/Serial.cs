/*
 * Finds a USB serial device by vendor and product ID in the Windows registry, opens its port, and
 * cuts the incoming byte stream into frames. The Serial constructor calls
 * OpenCOMPortAndStartListening, which picks the port name through GetAllSerialPorts and
 * FindComPortNameByID and hooks Port_DataReceived. Each received chunk is handed to a chain of
 * tasks that run HandleBufferData in order. That method joins leftover bytes, cuts frames using
 * the length byte at offset 8, and sends type-5 frames either to streaming_queue or to
 * DataReceivedDict. Send writes outgoing bytes and advances the PacketID and Identifier counters,
 * while WriteDataToLog buffers CSV lines that a 100 ms timer appends to a file.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Management;
using System.Windows;
using System.Text;
using System.Threading.Tasks;
using System.IO.Ports;
using CommonModule;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.IO;

namespace BackEnd
{
    /// <summary>
    /// Keeps its own reference to the base stream taken at open time, so Dispose can close that
    /// stream directly before the SerialPort itself is disposed.
    /// </summary>
    public class SafeSerialPort : SerialPort
    {
        private Stream theBaseStream;
        public SafeSerialPort(string portName) : base(portName)
        {

        }
        /// <summary>
        /// 'new' hides SerialPort.Open, so the stream is captured only when Open is called through
        /// a SafeSerialPort reference, as Serial does through its Port property.
        /// </summary>
        public new void Open()
        {
            try
            {
                // Open failures are passed on to the caller.
                base.Open();
                theBaseStream = base.BaseStream;
                // Finalization of the base stream is switched off after a successful open, and
                // Dispose switches it back on after closing the stream.
                System.GC.SuppressFinalize(base.BaseStream);
            }
            catch
            {
                throw;
            }
        }
        public new void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Disposes the container, then closes the captured stream, then runs the base dispose, in
        /// that order. Errors from closing the stream are swallowed so base.Dispose still runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.Container != null))
            {
                this.Container.Dispose();
            }

            try
            {
                if (this.theBaseStream.CanRead)
                {
                    this.theBaseStream?.Close();
                    // Undoes the SuppressFinalize from Open once the stream has been closed.
                    System.GC.ReRegisterForFinalize(this.theBaseStream);
                }
            }
            catch
            {

            }

            base.Dispose(disposing);
        }
    }
    public class Serial
    {
        private static Serial instance = null;
        private ComPort dev;              
        public bool IsDeviceBusy = false;
        public const string VID = "0483";
        public const string PID = "5740";
        private string LogFileName;
        /// <summary>
        /// True only while HandleBufferData is running a chunk.
        /// </summary>
        private bool IsBufferDataBusy = false;
        public bool StreamingStarted = false;
        public const string vidPattern = "VID_([0-9A-F]{4})";
        public const string pidPattern = "PID_([0-9A-F]{4})";
        public byte PacketID { get; set; }
        public byte Identifier { get; set; }
        public int StreamingOnID { get; set; }
        public int StreamingOffID { get; set; }
        public bool IsPortOpen { get; set; }
        /// <summary>
        /// Byte-11 values whose type-5 frames are routed to streaming_queue while StreamingStarted
        /// is true.
        /// </summary>
        public List<byte> StreamingIdentifiers = new List<byte>();
        public SafeSerialPort Port { get; set; }
        /// <summary>
        /// Each item holds frame byte 4, frame byte 11, then the parsed message's data buffer.
        /// </summary>
        public BlockingCollection<Byte[]> streaming_queue = new BlockingCollection<byte[]>();
        public BlockingCollection<Byte[]> StreamingData { get; set; }
        public ConcurrentQueue<byte[]> message_reply_queue = new ConcurrentQueue<byte[]>();
        private DispatcherTimer dt = new DispatcherTimer();
        private bool firstDataToLog = true;
        private List<string> LogList = new List<string>();

        public Serial(ComPort device)
        {
            dev = device;
            OpenCOMPortAndStartListening(dev.vid, dev.pid, dev.name);
        }
        
        /// <summary>
        /// Holds only the latest non-streaming type-5 message for each byte-11 value.
        /// </summary>
        public Dictionary<int, DS200_message> DataReceivedDict = new Dictionary<int, DS200_message>();
        /// <summary>
        /// Bytes of an incomplete frame kept between reads.
        /// </summary>
        private List<byte> buffer_list = new List<byte>();
        private readonly object receiveLock = new object();
        /// <summary>
        /// Starts as a completed task, so the first ContinueWith can run at once.
        /// </summary>
        private Task parseTask = Task.FromResult(0);
        /// <summary>
        /// A port is chosen only if its vid, pid and name all equal the arguments.
        /// GetAllSerialPorts lists only ports carrying the class's VID and PID constants, so a
        /// device with other IDs is never found here.
        /// </summary>
        public void OpenCOMPortAndStartListening(string VID, string PID,string productname)
        {
            List<ComPort> portList = GetAllSerialPorts();
            string port = FindComPortNameByID(VID, PID, productname, portList);
            // A port that is already open is closed first, and any error from closing it is
            // ignored.
            if (IsPortOpen)
            {
                try
                {
                    Port.Close();
                }
                catch (Exception)
                {
                }               
            }
            if (port != null)
            {
                Port = new SafeSerialPort(port);
                BackEnd.Instance.ListOfSerialPorts.Add(Port);
                StreamingData = new BlockingCollection<Byte[]>();
                Port.DataReceived += Port_DataReceived;
                try
                {
                    // If Open throws, for example because another program holds the port,
                    // IsDeviceBusy is set. IsPortOpen is set either way, so it shows that an open
                    // was attempted, and IsDeviceBusy tells the two outcomes apart.
                    Port.Open();
                }
                catch (Exception)
                {
                    IsDeviceBusy = true;
                }
                IsPortOpen = true;
            }
            
            else
            {
                // Reached when FindComPortNameByID returns null.
                MessageBox.Show("COM port not found", "Error", MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Both counters advance even if Port is null or the write fails. Identifier wraps
        /// explicitly from 0xFF to 0x00, and the byte PacketID wraps from 255 to 0 by unchecked
        /// overflow.
        /// </summary>
        public void Send(byte[] senddata)
        {
            PacketID++;
            if (Identifier == 0xFF)
            {
                Identifier = 0x00;
            }             
            else
            {
                Identifier++;
            }
            try
            {
                Port?.Write(senddata, 0, senddata.Length);
            }
            catch(Exception)
            {
                // After a write failure the port is disposed and dropped, and the GUI stop routine
                // runs.
                Port?.Dispose();
                Port?.Close();
                Port = null;
                BackEnd.Instance.ListOfSerialPorts.Remove(Port);
                StopGUIClass.StopGUI();
            }            
        }
        /// <summary>
        /// The first call creates an empty CSV file under the user's Documents folder, named from
        /// the current date and time, and starts the flush timer. Each call then buffers one line:
        /// dir, the time with milliseconds, and each byte in decimal followed by a comma. For
        /// example, dir "TX" with bytes {1, 255} gives "TX,&lt;time&gt;,1,255,".
        /// </summary>
        public void WriteDataToLog(byte[] data, string dir)
        {
            if (firstDataToLog)
            {
                firstDataToLog = false;
                DateTime dateTime = DateTime.Now;                
                LogFileName = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Azoteq\Resources\" + "DS200_Log_" + dateTime.ToString("yyyy_MM_dd") + "_" + dateTime.ToString("HH_mm_ss") + ".csv";
                FileStream fileStream = File.Create(LogFileName);
                fileStream.Close();
                dt = new DispatcherTimer();
                dt.Tick += new EventHandler(dt_Tick);
                dt.Interval = new TimeSpan(0, 0, 0, 0, 100);
                dt.Start();
            }
            StringBuilder sb = new StringBuilder();
            DateTime dateTimeLog = DateTime.Now;
            sb.Append(dateTimeLog.ToString("HH:mm:ss.fff") + ",");
            // Iterating with int turns each byte into its decimal value rather than a character.
            foreach (int d in data)
            {
                sb.Append(d.ToString());
                sb.Append(',');
            }
            LogList.Add(dir + ',' + sb.ToString() + Environment.NewLine);           
        }
        /// <summary>
        /// Every 100 ms, appends all buffered lines in one write and clears the list. Each line
        /// already ends in a newline, so WriteLine adds one blank line after each flush.
        /// </summary>
        private void dt_Tick(object sender, EventArgs e)
        {
            if (LogList.Count > 0)
            {
                StringBuilder stringBuilder = new StringBuilder();           
                foreach(string s in LogList)
                {
                    stringBuilder.Append(s);
                }
                using (StreamWriter streamWriter = new StreamWriter(LogFileName, true))
                {
                    streamWriter.WriteLine(stringBuilder.ToString());
                }
                LogList.Clear();
            }
        }

        /// <summary>
        /// Reads everything currently available on the serial event thread. The lock stops
        /// overlapping events from interleaving their reads or their links in the parse chain.
        /// </summary>
        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (Port.IsOpen == true)
            {           
                lock (receiveLock)
                {
                    int bytes = Port.BytesToRead;
                    byte[] newbuffer = new byte[bytes];
                    Port.Read(newbuffer, 0, bytes);

                    // The bytes are copied out on the serial event thread, and parsing then runs on a
                    // pool task. Parsing tasks are chained so they run one at a time, in arrival order.
                    parseTask = parseTask.ContinueWith(t => HandleBufferData(newbuffer));
                }
            }
        }
        /// <summary>
        /// Builds templist from the held-back bytes followed by the new chunk, then cuts whole
        /// frames from its front. Only type-5 frames are kept; they are routed to streaming_queue
        /// or stored in DataReceivedDict.
        /// </summary>
        private Task HandleBufferData(byte[] buffer)
        {
            List<byte> templist = new List<byte>();
            IsBufferDataBusy = true;
            if (buffer.Length > 0)
            {
                // A chunk is held back when it has fewer than 9 bytes or is shorter than the frame
                // its byte 8 announces. Frame length is byte 8 plus 11, so a length byte of 4
                // means a 15-byte frame.
                // Held-back bytes go in front of the new chunk so a frame split across two
                // reads is joined before it is cut.
                templist.AddRange(buffer_list);
                templist.AddRange(buffer);
                if ((templist.Count < 9) || (templist.Count < (templist[8]) + 8 + 3))
                {
                    // Only the new chunk is added here, because the earlier bytes are already in
                    // buffer_list.
                    buffer_list.AddRange(buffer);
                }
                else
                {
                    int packet_length = templist[8] + 8 + 3;
                    int packet_id = 0;
                    // Keeps cutting while a whole frame remains. i and packet_id only count the
                    // frames. For example, 30 bytes whose byte 8 is 4 yield a 15-byte frame, and
                    // the next frame's own byte 8 then decides whether the remaining 15 bytes form
                    // another frame.
                    for (int i = packet_id * packet_length; templist.Count >= 9 && templist.Count >= templist[8] + 8 + 3; i++)
                    {
                        List<byte> packet = new List<byte>();
                        packet_length = templist[8] + 8 + 3;                       
                        packet = templist.Take(packet_length).ToList();
                        templist.RemoveRange(0, packet_length);
                        bool found_packet = false;
                        // Frames whose byte 7 is not 5 are cut out and dropped.
                        if (packet[7] == 5)
                        {
                            // A frame goes to streaming_queue only while streaming is on and its
                            // byte 11 is listed; otherwise it falls through to the dictionary.
                            if ((StreamingStarted == true) && (StreamingIdentifiers.Contains(packet[11])))
                            {
                                List<byte> templist2 = new List<byte> { packet[4], packet[11] };
                                DS200_message receivedmsg = new DS200_parse(packet.ToArray()).MSG;
                                templist2.AddRange(receivedmsg._data_buffer);
                                streaming_queue.Add(templist2.ToArray());
                                found_packet = true;
                            }
                            if (found_packet == false)
                            {
                                // A later frame with the same byte 11 replaces the earlier entry,
                                // so readers always see the most recent reply for each identifier.
                                if (!DataReceivedDict.ContainsKey(packet[11]))
                                {
                                    DataReceivedDict.Add(packet[11], new DS200_parse(packet.ToArray()).MSG);
                                }
                                else
                                {
                                    DataReceivedDict.Remove(packet[11]);
                                    DataReceivedDict.Add(packet[11], new DS200_parse(packet.ToArray()).MSG);
                                }
                            }
                        }
                        packet_id++;

                        
                    }
                    // The held-back bytes were joined into templist, so they are not parsed twice.
                    // A trailing partial frame is held back for the next read.
                    buffer_list.Clear();
                    buffer_list.AddRange(templist);
                    templist.Clear();
                }
            }
            IsBufferDataBusy = false;
            return null;
        }
        /// <summary>
        /// Queries WMI's Win32_SerialPort and first stores the whole PNP device ID in vid. The hex
        /// digits after "VID_" then replace vid, and the digits after "PID_" go to pid. If "VID_"
        /// is not found, vid keeps the full device ID, and if "PID_" is not found, pid stays unset.
        /// </summary>
        public static List<ComPort> GetAllSerialPorts_()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM WIN32_SerialPort"))
            {
                return (from p in (from ManagementBaseObject q in searcher.Get() select q).ToList()
                        select new ComPort
                        {
                            name = p.GetPropertyValue("DeviceID").ToString(),
                            vid = p.GetPropertyValue("PNPDeviceID").ToString(),
                            description = p.GetPropertyValue("Caption").ToString()
                        }).ToList().Select(p =>
                        {
                            Match vidMatch = Regex.Match(p.vid, vidPattern, RegexOptions.IgnoreCase);
                            Match pidMatch = Regex.Match(p.vid, pidPattern, RegexOptions.IgnoreCase);
                            if (vidMatch.Success) { p.vid = vidMatch.Groups[1].Value; }
                            if (pidMatch.Success) { p.pid = pidMatch.Groups[1].Value; }
                            return p;
                        }).ToList();
            }
        }
        /// <summary>
        /// Walks HKLM\SYSTEM\CurrentControlSet\Enum two levels deep for keys starting with VID_ and
        /// PID_ from the class constants; the '.' in the pattern matches the separator between
        /// them. A PortName from each instance's "Device Parameters" key is kept only if
        /// SerialPort.GetPortNames lists it and it is not in Exclusions.ExcludedComPorts.
        /// </summary>
        public static List<ComPort> GetAllSerialPorts()
        {
            List<ComPort> ports = new List<ComPort>();
            try
            {
                string pattern = string.Format("^VID_{0}.PID_{1}", VID, PID);
                Regex _rx = new Regex(pattern, RegexOptions.IgnoreCase);
                RegistryKey captMan = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum");
                foreach (string s1 in captMan.GetSubKeyNames())
                {
                    RegistryKey captMan_level2 = captMan.OpenSubKey(s1);
                    foreach (string s2 in captMan_level2.GetSubKeyNames())
                    {
                        if (_rx.Match(s2).Success)
                        {
                            string[] AvailablePorts = SerialPort.GetPortNames();
                            RegistryKey captMan_level3 = captMan_level2.OpenSubKey(s2);
                            // The list is reset at each matching key, so only ports from the last
                            // matching key are returned.
                            ports.Clear();
                            foreach (string s3 in captMan_level3.GetSubKeyNames())
                            {
                                var deviceKey = captMan_level3.OpenSubKey(s3).OpenSubKey("Device Parameters");
                                var portName = (string)deviceKey.GetValue("PortName");
                                if (!string.IsNullOrEmpty(portName) && AvailablePorts.Contains(portName))
                                {
                                    ComPort p = new ComPort
                                    {
                                        name = (string)deviceKey.GetValue("PortName"),
                                        vid = VID,
                                        pid = PID
                                    };

                                    if (!Exclusions.ExcludedComPorts.Contains(portName))
                                    {
                                        ports.Add(p);
                                        // Each found port is also appended to the backend's shared
                                        // device list on every call.
                                        BackEnd.Instance.ListOfSerialDevices.Add(p);
                                    }                                    
                                }
                            }
                        }
                    }
                }
                ports.Sort();
            }
            catch
            {

            }
            // Any exception during the scan, such as a missing subkey, is swallowed, and the ports
            // collected so far are returned.
            return ports;
        }
        /// <summary>
        /// Returns the given name when a listed port matches all three fields, and null otherwise.
        /// </summary>
        public string FindComPortNameByID(string VID, string PID, string comportname, List<ComPort> ComPorts)
        {
            foreach (ComPort port in ComPorts)
            {
                if (port.vid == VID && port.pid == PID && port.name == comportname)
                {
                    return port.name;
                }
            }
            return null;
        }
    }
}
