using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using HidSharp;

[assembly: InternalsVisibleTo("GenericGUI.Tests")]

namespace BackEnd
{
    /// <summary>
    /// The tools of this session: HID bridges (CT210/DS100, vendor 0x2150) found through HidSharp, serial
    /// bridges (DS200, Pico W) found through Serial, the one that is connected, and every stream and port
    /// opened, so that RemoveCurrentSessionDevs can release them.
    /// </summary>
    public class BackEnd
    {
        public const int HID_VENDOR_ID = 0x2150;

        public static BackEnd Instance { get; } = new BackEnd();

        public List<HidDevice> ListOfDevices { get; } = new List<HidDevice>();
        public HidDevice ConnectedDevice { get; set; }
        public ComPort ConnectedSerialDevice { get; set; }
        public bool CTConnected { get; set; }
        public bool IsCTNodeIncluded { get; set; }
        public Thread USBListenThread { get; set; }
        public List<ComPort> ListOfSerialDevices { get; } = new List<ComPort>();
        public List<SerialPort> ListOfSerialPorts { get; } = new List<SerialPort>();

        /// <summary>Streams opened in this session (HID streams, and the streams of serial ports).</summary>
        internal readonly List<Stream> SessionStreams = new List<Stream>();

        /// <summary>Adds the HID bridges to ListOfDevices and the serial bridges to SerialComms.comList.</summary>
        public void GetListofDevices()
        {
            try
            {
                ListOfDevices.AddRange(DeviceList.Local.GetHidDevices(HID_VENDOR_ID).Where(d => !ListOfDevices.Contains(d)));
            }
            catch (Exception)
            {
                // No HID support on this machine: no HID bridges.
            }
            ListOfSerialDevices.Clear();
            SerialComms.comList = Serial.GetAllSerialPorts();
        }

        public void RemoveCurrentSessionDevs()
        {
            lock (SessionStreams)
            {
                foreach (Stream s in SessionStreams)
                {
                    released.Add(s);
                    try { s.Close(); } catch (Exception) { }
                }
                SessionStreams.Clear();
            }
            foreach (SerialPort p in ListOfSerialPorts.ToList())
            {
                try { p.Close(); } catch (Exception) { }
            }
            ListOfSerialPorts.Clear();
            CTConnected = false;
        }

        internal void AddSessionStream(Stream s)
        {
            lock (SessionStreams) SessionStreams.Add(s);
        }

        private readonly HashSet<Stream> released = new HashSet<Stream>();

        /// <summary>
        /// A transport's reader found its stream ended: unless RemoveCurrentSessionDevs released it, the bridge was
        /// unplugged, and the GUI stops, as Serial does when its port is lost.
        /// </summary>
        internal void ReaderEnded(Stream s)
        {
            lock (SessionStreams)
            {
                if (released.Remove(s)) return;
            }
            CommonModule.StopGUIClass.StopGUI();
        }
    }

    /// <summary>The tool in use, by slot; every caller uses slot 1.</summary>
    public class DeviceDictionary
    {
        private static readonly Dictionary<int, DeviceWrapper> devices = new Dictionary<int, DeviceWrapper>();

        public static DeviceWrapper GetDevDict(int key = 1)
        {
            lock (devices) return devices.TryGetValue(key, out DeviceWrapper d) ? d : null;
        }

        public static void SetDevDict(int key, DeviceWrapper dev)
        {
            lock (devices) devices[key] = dev;
        }
    }

    /// <summary>What every tool can do whatever its transport.</summary>
    public abstract class DeviceBase
    {
        public abstract bool StopStreaming();
    }
}
