/*
 * Holds the bindable state behind the CT manager view and turns an IC's CT settings XML into that
 * state. Nearly every property stores a backing field and raises PropertyChanged with its own name
 * so bound views refresh; a few are plain auto-properties that raise nothing. SetupCTManager
 * subscribes the model's handlers to Prism events, then reads CTSettingsNode attribute by
 * attribute with built-in defaults, so CTSettingsNode must be assigned before it runs.
 * InitializeDevice and LoadDevice choose a loading path from the connected tool's type string.
 * HandleRestartStreaming resumes a paused stream and resets the start button and scope controls,
 * and several members act through ctManModel rather than through this.
 */
namespace CTManagerModule
{
    using System;
using BackEnd;
using BarModule;
using CalibrationIQS624_5Module;
using ScopeModule;
using ButtonsModule;
using FontAwesome.WPF;
using GridModule;
using HallFlagsModule;
using KeyboardModule;
using Prism.Events;
using SliderModule;
using System.Xml;
using System.Windows;
using System.ComponentModel;
using Prism.Regions;
using CommonModule;
using System.Windows.Media;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using Xceed.Wpf.Toolkit;
using System.Reflection;
using System.Globalization;
using TreeSettingsModule;
using TemperatureModule;
using Message = CTManagerModule.CTManagerModel.Message;
using System.Threading.Tasks;
using HidSharp;
using System.Linq;
using RalveVik;

    public partial class CTManagerModel : INotifyPropertyChanged
    {
        /// <summary>
        /// XML nodes supplied from outside. Of the three, only CTSettingsNode is read here, by
        /// SetupCTManager, and a null value makes it skip all settings parsing.
        /// </summary>
        public System.Xml.XmlNode ICNode { get; set; }
        public System.Xml.XmlNode CTSettingsNode { get; set; }
        public System.Xml.XmlNode DSSettingsNode { get; set; }

        /// <summary>
        /// Supply voltage in volts. SetupCTManager clamps the configured value to 1.8–3.3 before
        /// storing it, but the setter itself accepts any value.
        /// </summary>
        public double VariableVoltage
        {
            get { return _variablevoltage; }
            set
            {
                _variablevoltage = value;
                OnPropertyChanged("VariableVoltage");
            }
        }

        /// <summary>
        /// The three speed flags act as one choice. SetupCTManager sets exactly one of them true
        /// for a recognised speed, but the setters do not clear the others, so code that sets one
        /// directly must clear the other two itself.
        /// </summary>
        public bool CommsSpeed_Slow
        {
            get { return _commsspeed_slow; }
            set
            {
                _commsspeed_slow = value;
                OnPropertyChanged("CommsSpeed_Slow");
            }
        }
        public bool CommsSpeed_Medium
        {
            get { return _commsspeed_medium; }
            set
            {
                _commsspeed_medium = value;
                OnPropertyChanged("CommsSpeed_Medium");
            }
        }
        public bool CommsSpeed_Fast
        {
            get { return _commsspeed_fast; }
            set
            {
                _commsspeed_fast = value;
                OnPropertyChanged("CommsSpeed_Fast");
            }
        }
        /// <summary>
        /// The pull-up pair is kept opposite only by SetupCTManager; each setter just stores its
        /// value and raises its own notification.
        /// </summary>
        public bool PullUp_Enabled
        {
            get { return _pullup_enabled; }
            set
            {
                _pullup_enabled = value;
                OnPropertyChanged("PullUp_Enabled");
            }
        }
        public bool PullUp_Disabled
        {
            get { return _pullup_disabled; }
            set
            {
                _pullup_disabled = value;
                OnPropertyChanged("PullUp_Disabled");
            }
        }
        /// <summary>
        /// NoRDY, RDYActiveHigh and RDYActiveLow form one three-way choice, and every branch of the
        /// ready switch in SetupCTManager leaves exactly one of them true.
        /// </summary>
        public bool NoRDY
        {
            get { return _nordy; }
            set
            {
                _nordy = value;
                OnPropertyChanged("NoRDY");
            }
        }
        public bool RDYActiveHigh
        {
            get { return _rdyactivehigh; }
            set
            {
                _rdyactivehigh = value;
                OnPropertyChanged("RDYActiveHigh");
            }
        }
        public bool RDYActiveLow
        {
            get { return _rdyactivelow; }
            set
            {
                _rdyactivelow = value;
                OnPropertyChanged("RDYActiveLow");
            }
        }
        public bool I2CPollingEnabled
        {
            get { return _i2cpollingenabled; }
            set
            {
                _i2cpollingenabled = value;
                OnPropertyChanged("I2CPollingEnabled");
            }
        }
        /// <summary>
        /// RDYPin6, RDYPin8 and RDYPin10 also form one choice. SetupCTManager falls back to pin 10
        /// when the attribute is missing or unknown.
        /// </summary>
        public bool RDYPin6
        {
            get { return _rdypin6; }
            set
            {
                _rdypin6 = value;
                OnPropertyChanged("RDYPin6");
            }
        }
        public bool RDYPin8
        {
            get { return _rdypin8; }
            set
            {
                _rdypin8 = value;
                OnPropertyChanged("RDYPin8");
            }
        }
        public bool RDYPin10
        {
            get { return _rdypin10; }
            set
            {
                _rdypin10 = value;
                OnPropertyChanged("RDYPin10");
            }
        }
        /// <summary>
        /// These are auto-properties with no change notification, so a view bound to them does not
        /// refresh when SetupCTManager sets them.
        /// </summary>
        public bool Addressing_16bit { get; set; }
        public bool Addressing_8bit { get; set; }
        public int CommsType
        {
            get { return _commstype; }
            set
            {
                _commstype = value;
                OnPropertyChanged("CommsType");
            }
        }
        public int ICType
        {
            get { return _ictype; }
            set
            {
                _ictype = value;
                OnPropertyChanged("ICType");
            }
        }
        public int PollingSpeed
        {
            get { return _pollingspeed; }
            set
            {
                _pollingspeed = value;
                OnPropertyChanged("PollingSpeed");
            }
        }
        public int PollingDuration
        {
            get { return _pollingsduration; }
            set
            {
                _pollingsduration = value;
                OnPropertyChanged("PollingDuration");
            }
        }
        public byte Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                OnPropertyChanged("Mode");
            }
        }
        public byte UseReady
        {
            get { return _useready; }
            set
            {
                _useready = value;
                OnPropertyChanged("UseReady");
            }
        }
        public byte StreamingEnable
        {
            get { return _streamingenable; }
            set
            {
                _streamingenable = value;
                OnPropertyChanged("StreamingEnable");
            }
        }
        public byte ForceCommsWindowAddress
        {
            get { return _forcecommswindowaddress; }
            set
            {
                _forcecommswindowaddress = value;
                OnPropertyChanged("ForceCommsWindowAddress");
            }
        }
        public bool DoNotShowAckResetPopUpAtStartUp
        {
            get { return _donotshowackresetpopupatstartup; }
            set
            {
                _donotshowackresetpopupatstartup = value;
                OnPropertyChanged("DoNotShowAckResetPopUpAtStartUp");
            }
        }
        public bool WaitForAckReset
        {
            get { return _waitforackreset; }
            set
            {
                _waitforackreset = value;
                OnPropertyChanged("WaitForAckReset");
            }
        }
        public bool DoReadSettingsAtStartUp
        {
            get { return _doreadsettingsatstartup; }
            set
            {
                _doreadsettingsatstartup = value;
                OnPropertyChanged("DoReadSettingsAtStartUp");
            }
        }
        public bool ReadingAtInterval
        {
            get { return _readingatinterval; }
            set
            {
                _readingatinterval = value;
                OnPropertyChanged("ReadingAtInterval");
            }
        }
        public int ReadIntervalDelay
        {
            get { return _readintervaldelay; }
            set
            {
                _readintervaldelay = value;
                OnPropertyChanged("ReadIntervalDelay");
            }
        }

        /// <summary>
        /// Button-state flags for the view. Each setter only stores and notifies, with no checks
        /// between related flags.
        /// </summary>
        public bool HFileButtonEnabled
        {
            get { return _hfilebuttonenabled; }
            set
            {
                _hfilebuttonenabled = value;
                OnPropertyChanged("HFileButtonEnabled");
            }
        }

        public bool StartButton
        {
            get { return _startbutton; }
            set
            {
                _startbutton = value;
                OnPropertyChanged("StartButton");
            }
        }

        public bool StopButton
        {
            get { return _stopbutton; }
            set
            {
                _stopbutton = value;
                OnPropertyChanged("StopButton");
            }
        }

        public bool DeviceListActive
        {
            get { return _devicelistactive; }
            set
            {
                _devicelistactive = value;
                OnPropertyChanged("DeviceListActive");
            }
        }

        public bool AutoStream
        {
            get { return _autostream; }
            set
            {
                _autostream = value;
                OnPropertyChanged("AutoStream");
            }
        }

        public bool AutoStreamCheckbox
        {
            get { return _autostreamcheckbox; }
            set
            {
                _autostreamcheckbox = value;
                OnPropertyChanged("AutoStreamCheckbox");
            }
        }

        public bool CTSetup
        {
            get { return _ctsetup; }
            set
            {
                _ctsetup = value;
                OnPropertyChanged("CTSetup");
            }
        }
        public bool CTStreaming
        {
            get { return _ctstreaming; }
            set
            {
                _ctstreaming = value;
                OnPropertyChanged("CTStreaming");
            }
        }
        public bool ExportHButton
        {
            get { return _exporthbutton; }
            set
            {
                _exporthbutton = value;
                OnPropertyChanged("ExportHButton");
            }
        }
        public bool ImportHButton
        {
            get { return _importhbutton; }
            set
            {
                _importhbutton = value;
                OnPropertyChanged("ImportHButton");
            }
        }

        /// <summary>
        /// Replacing the whole collection raises DeviceList; items added or removed later are
        /// reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<string> DeviceList
        {
            get { return _devicelist; }
            set 
            { 
                _devicelist = value; OnPropertyChanged("DeviceList"); 
            }
        }

        /// <summary>
        /// Stores any string given, with no check that it appears in DeviceList.
        /// </summary>
        public string SelectedDevice
        {
            get { return _selecteddevice; }
            set
            {
                _selecteddevice = value; OnPropertyChanged("SelectedDevice");
            }
        }

        /// <summary>
        /// DoOpenCommsWindow and OpenCommsWindowBit raise no notification. SetupCTManager sets the
        /// first from a true/false attribute and stores any other attribute text in the second,
        /// whose default is "0xD0".
        /// </summary>
        public bool DoOpenCommsWindow { get; set; } = false;

        public string OpenCommsWindowBit { get; set; } = "0xD0";

        /// <summary>
        /// Of these visibilities, the code here sets only LoggingButtonVisibility and
        /// UpdateStreamingDataButtonVisibility; the rest are stored and notified for whatever
        /// assigns them.
        /// </summary>
        public Visibility LoaderIconVisibility
        {
            get { return _loadericonvisibility; }
            set
            {
                _loadericonvisibility = value; OnPropertyChanged("LoaderIconVisibility");
            }
        }
        public Visibility StartIconVisibility
        {
            get { return _starticonvisibility; }
            set
            {
                _starticonvisibility = value; OnPropertyChanged("StartIconVisibility");
            }
        }

        public Visibility LoggingButtonVisibility
        {
            get { return _loggingbuttonvisibility; }
            set
            {
                _loggingbuttonvisibility = value; OnPropertyChanged("LoggingButtonVisibility");
            }
        }

        public Visibility VersionInfoButtonVisibility
        {
            get { return _versioninfobuttonvisibility; }
            set
            {
                _versioninfobuttonvisibility = value; OnPropertyChanged("VersionInfoButtonVisibility");
            }
        }

        public Visibility DS200BuildInfoButtonVisibility
        {
            get { return _ds200buildinfobuttonvisibility; }
            set
            {
                _ds200buildinfobuttonvisibility = value; OnPropertyChanged("DS200BuildInfoButtonVisibility");
            }
        }

        public Visibility UpdateStreamingDataButtonVisibility
        {
            get { return _updatestreamingdatabuttonvisibility; }
            set
            {
                _updatestreamingdatabuttonvisibility = value; OnPropertyChanged("UpdateStreamingDataButtonVisibility");
            }
        }

        public bool VersionInfoButtonEnabled
        {
            get { return _versioninfobuttonenabled; }
            set
            {
                _versioninfobuttonenabled = value; OnPropertyChanged("VersionInfoButtonEnabled");
            }
        }

        /// <summary>
        /// A valid hex text also goes through the I2CAddress setter, which rewrites the backing
        /// text in two-digit upper-case form. Example: typing "0x4a" stores 0x4A, and the text
        /// becomes "4A", with I2CAddressText notified twice. Text that does not parse is kept as
        /// typed, and the address keeps its last parsed value.
        /// </summary>
        public string I2CAddressText
        {
            get { return _i2caddresstext; }
            set
            {
                _i2caddresstext = value;
                try
                {
                    I2CAddress = (byte)Convert.ToInt32(_i2caddresstext, 16);
                }
                catch { }
                OnPropertyChanged("I2CAddressText");
            }
        }
        public byte I2CAddress
        {
            // Every read re-parses I2CAddressText, and text that is not hex leaves the last parsed
            // address in place. Base 16 accepts an optional "0x" prefix, and the byte cast keeps
            // only the low eight bits: "1FF" reads as 0xFF.
            get { try { _i2caddress = (byte)Convert.ToInt32(I2CAddressText, 16); } catch { } return _i2caddress; }
            // Stores the byte and its X2 text, e.g. 0x44 gives "44". It raises only
            // I2CAddressText, never I2CAddress.
            set
            {
                _i2caddress = value;
                _i2caddresstext = _i2caddress.ToString("X2");
                OnPropertyChanged("I2CAddressText");
            }
        }

        /// <summary>
        /// Label and icon of the start button. UpdateButtonForPause and UpdateButtonForRestart
        /// always set both together through ctManModel.
        /// </summary>
        public string StartButtonText
        {
            get { return _startbuttontext; }
            set { _startbuttontext = value; OnPropertyChanged("StartButtonText"); }
        }

        public string StartButtonImagePath
        {
            get { return _startbuttonimagepath; }
            set { _startbuttonimagepath = value; OnPropertyChanged("StartButtonImagePath"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged on the calling thread, and is skipped when no handler is
        /// attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Defaults to 1000 and raises no change notification.
        /// </summary>
        public int DelayBetweenPowerOnandRead_ms { get; set; } = 1000;
        public int PollingWindow
        {
            get { return _pollingwindow; }
            set
            {
                _pollingwindow = value;
                OnPropertyChanged("PollingWindow");
            }
        }

        public Visibility CTUpgradeButtonVisibility
        {
            get { return _ctupgradebuttonvisibility; }
            set
            {
                _ctupgradebuttonvisibility = value; OnPropertyChanged("CTUpgradeButtonVisibility");
            }
        }

        public Brush ToolUpdateAvailableColor
        {
            get { return _toolupdateavailablecolor; }
            set
            {
                _toolupdateavailablecolor = value; OnPropertyChanged("ToolUpdateAvailableColor");
            }
        }

        public string FWUpdaterButton_Line1
        {
            get
            {
                return _fwupdaterbutton_line1;
            }
            set
            {
                _fwupdaterbutton_line1 = value; OnPropertyChanged("FWUpdaterButton_Line1");
            }
        }

        public string FWUpdaterButton_Line2
        {
            get
            {
                return _fwupdaterbutton_line2;
            }
            set
            {
                _fwupdaterbutton_line2 = value; OnPropertyChanged("FWUpdaterButton_Line2");
            }
        }

        /// <summary>
        /// Set by SetupCTManager from AddressEndianness and AutoLoadHFile. None of the three raises
        /// notification, and the AutoLoadHFile pair keeps its earlier values when that attribute is
        /// missing.
        /// </summary>
        public bool IsLittleEndian_Address { get; set; }
        public bool AutoLoadHFile { get; set; }
        public string AutoLoadHFile_FileName { get; set; }

        /// <summary>
        /// Resumes a paused stream: every tool restarts through the model (RestartStreaming), with
        /// the stream layout that may have changed during the pause.
        /// </summary>
        public void HandleRestartStreaming(DeviceWrapper dev)
        {
            // The pause flag is cleared on this instance before streaming restarts through
            // ctManModel, and the green status message is published only after the restart call
            // returns.
            isStreamingPaused = false;
            ctManModel.RestartStreaming();
            CommonModule.MessageClass.PublishMessage("STREAMING RESTARTED", Brushes.Green);

            // While streaming runs, the button offers PAUSE, and scope saving is switched off on
            // every scope model. The update-streaming-data button is collapsed unless the current
            // IC is in event mode, where its visibility is left as it was.
            UpdateButtonForRestart();
            EnableScopeSaving(false);
            if (!ICModel.CurrentIC.IsICInEventMode) UpdateStreamingDataButtonVisibilityMethod(Visibility.Collapsed);
        }

        // Updates the visibility of the streaming button
        public void UpdateStreamingDataButtonVisibilityMethod(Visibility visibility)
        {
            // Writes to ctManModel, so the change reaches views bound to that instance.
            ctManModel.UpdateStreamingDataButtonVisibility = visibility;
        }

        private void UpdateButtonForPause()
        {
            // Shown while paused: the button offers RESTART with a play icon.
            // UpdateButtonForRestart sets the opposite pair.
            ctManModel.StartButtonText = "RESTART";
            ctManModel.StartButtonImagePath = "/Images/play_icon2.png";
        }

        private void UpdateButtonForRestart()
        {
            ctManModel.StartButtonText = "PAUSE";
            ctManModel.StartButtonImagePath = "/Images/pause_icon.png";
        }

        private void EnableScopeSaving(bool enable)
        {
            // Applies the same flag to every model in ScopeModule1.scopeModels; an empty list
            // changes nothing.
            foreach (ScopeModel scopeModel in ScopeModule1.scopeModels)
            {
                scopeModel.SaveScopeEnabled = enable;
            }
        }

        private PropertyModel FindPropertyByNode(XmlNode PropertyNode)
        {
            // The shared cache is checked first, and a hit returns without touching the XML. A
            // property found by the scan below is not added to the cache here.
            if (ByteDictionary._propertyCache.TryGetValue(PropertyNode, out PropertyModel cachedProperty))
            {
                return cachedProperty; // Return cached property if found
            }

            // On a cache miss, the property node's parent must carry an Address attribute naming
            // the byte in ByteDictionary. A list copy of that byte's properties is scanned for the
            // first one whose Name equals the XML element name, and null means no match.
            var byteAddress = PropertyNode.ParentNode.Attributes["Address"].Value;
            foreach (PropertyModel prop in ByteDictionary.GetByte(byteAddress).Properties.ToList())
            {
                if (prop.Name == PropertyNode.Name)
                {
                    return prop; // Return the first match
                }
            }
            return null; // Not found
        }

        //method to be called to perform actions that should occur each time the module is loaded (when a new IC is detected)
        public void SetupCTManager()
        {
            // Handlers are subscribed to the Prism events on every call.
            // DeviceDictionary.GetDevDict(1) then runs whether or not CTSettingsNode is present.
            EventAg.StopGUIAggregator.GetEvent<PubSubEvent>().Subscribe(StopEntireGUI);
            EventAg.StartStreamingAggregator.GetEvent<PubSubEvent>().Subscribe(StartStreamingReadSettings);
            EventAg.ReStartStreamingAggregator.GetEvent<PubSubEvent>().Subscribe(RestartStreaming);
            EventAg.CheckCommsForceBitAggregator.GetEvent<PubSubEvent>().Subscribe(CheckCommsForceBit);
            EventAg.EnterEventModeAggregator.GetEvent<PubSubEvent>().Subscribe(EnterEventMode);
            EventAg.ExitEventModeAggregator.GetEvent<PubSubEvent>().Subscribe(ExitEventMode);
            EventAg.AddVariableStreamingAggregator.GetEvent<PubSubEvent>().Subscribe(AddVariableLengthStreaming);
            DeviceDictionary.GetDevDict(1);
            if (CTSettingsNode != null)
            {
                // Parsed with the invariant culture, so "2.5" means 2.5 under any locale, then
                // clamped: "5" becomes 3.3 and "1.2" becomes 1.8. A missing attribute gives 3.3,
                // and text that is not a number throws.
                VariableVoltage = double.Parse(CTSettingsNode.Attributes["DefaultVoltage"]?.InnerText ?? "3.3",CultureInfo.InvariantCulture);
                if (VariableVoltage < 1.8) VariableVoltage = 1.8;
                if (VariableVoltage > 3.3) VariableVoltage = 3.3;
                // Attribute values are lower-cased before matching, so "FAST" selects fast. A
                // missing attribute selects medium, and an unrecognised value matches no case and
                // leaves all three speed flags as they were.
                var speed_str = CTSettingsNode.Attributes["DefaultCommsSpeed"]?.InnerText.ToLower() ?? "medium";

                switch (speed_str)
                {
                    case "slow":
                        CommsSpeed_Slow = true;
                        CommsSpeed_Medium = false;
                        CommsSpeed_Fast = false;
                        break;
                    case "medium":
                        CommsSpeed_Slow = false;
                        CommsSpeed_Medium = true;
                        CommsSpeed_Fast = false;
                        break;
                    case "fast":
                        CommsSpeed_Slow = false;
                        CommsSpeed_Medium = false;
                        CommsSpeed_Fast = true;
                        break;
                }

                // Same pattern for pull-ups: a missing attribute means enabled, and an unknown
                // value leaves both flags unchanged.
                var pu_str = CTSettingsNode.Attributes["DefaultPullUps"]?.InnerText.ToLower() ?? "enabled";

                switch (pu_str)
                {
                    case "enabled":
                        PullUp_Enabled = true;
                        PullUp_Disabled = false;
                        break;
                    case "disabled":
                        PullUp_Enabled = false;
                        PullUp_Disabled = true;
                        break;
                }

                // Unlike the speed and pull-up switches, this one has a default branch, so an
                // unknown value such as "rising" also ends as active-low.
                var rdy_str = CTSettingsNode.Attributes["ReadyActive"]?.InnerText.ToLower() ?? "low";
                switch (rdy_str)
                {
                    case "high":
                        RDYActiveHigh = true;
                        RDYActiveLow = false;
                        NoRDY = false;
                        break;
                    case "low":
                        RDYActiveHigh = false;
                        RDYActiveLow = true;
                        NoRDY = false;
                        break;
                    case "nordy":
                        RDYActiveHigh = false;
                        RDYActiveLow = false;
                        NoRDY = true;
                        break;
                    default: //if not present default to low (must be the default for a lot of microcontrollers)
                        RDYActiveHigh = false;
                        RDYActiveLow = true;
                        NoRDY = false;
                        break;
                }

                var rdypin_str = CTSettingsNode.Attributes["RDYPin"]?.InnerText.ToLower() ?? "pin10";
                switch (rdypin_str)
                {
                    case "pin10":
                        RDYPin10 = true;
                        RDYPin6 = false;
                        RDYPin8 = false;
                        break;
                    case "pin6":
                        RDYPin10 = false;
                        RDYPin6 = true;
                        RDYPin8 = false;
                        break;
                    case "pin8":
                        RDYPin10 = false;
                        RDYPin6 = false;
                        RDYPin8 = true;
                        break;
                    default:
                        RDYPin10 = true;
                        RDYPin6 = false;
                        RDYPin8 = false;
                        break;
                }

                // Only the text "enabled", in any case, or a missing attribute turns polling on.
                // Any other text, such as "yes", turns it off.
                if ((CTSettingsNode.Attributes["I2CPolling"]?.Value.ToLower() ?? "enabled") == "enabled")
                {
                    I2CPollingEnabled = true;
                }
                else
                {
                    I2CPollingEnabled = false;
                }

                // Only ICType falls back on bad text: "abc" gives 4. CommsType and the polling
                // values below use Int32.Parse without a catch, so bad text in any of them throws
                // out of SetupCTManager and leaves every later setting unread.
                try
                {
                    ICType = Int32.Parse(CTSettingsNode.Attributes["ICType"]?.Value ?? "4");
                }
                catch
                {
                    ICType = 4;
                }
                CommsType = Int32.Parse(CTSettingsNode.Attributes["CommsType"]?.Value ?? "9");

                PollingSpeed = Int32.Parse(CTSettingsNode.Attributes["PollingSpeed"]?.Value ?? "100");
                PollingDuration = Int32.Parse(CTSettingsNode.Attributes["PollingDuration"]?.Value ?? "3000");
                PollingWindow = Int32.Parse(CTSettingsNode.Attributes["PollingWindow"]?.Value ?? "10");

                // Base 16 in Convert.ToInt32 accepts an optional 0x prefix, and the byte cast
                // keeps the low eight bits, so "0x1A0" stores 0xA0. Text that is not hex throws.
                Mode = (byte)Convert.ToInt32(CTSettingsNode.Attributes["Mode"]?.Value ?? "0x0A", 16);
                UseReady = (byte)Convert.ToInt32(CTSettingsNode.Attributes["UseReady"]?.Value ?? "0x03" ,16);
                StreamingEnable = (byte)Convert.ToInt32(CTSettingsNode.Attributes["StreamingEnable"]?.Value ?? "0x00" ,16);
                ForceCommsWindowAddress = (byte)Convert.ToInt32(CTSettingsNode.Attributes["ForceCommsWindowAddress"]?.Value ?? "0xFF", 16);
                // Only "true" opens the comms window. Any other present value, e.g. "0xD2", leaves
                // DoOpenCommsWindow false and is stored unchanged, in its original case, as
                // OpenCommsWindowBit. A missing attribute reads as "false" and keeps the "0xD0"
                // default.
                var opencommswin_str = CTSettingsNode.Attributes["DoOpenCommsWindow"]?.InnerText.ToLower() ?? "false";
                switch (opencommswin_str)
                {
                    case "true":
                        DoOpenCommsWindow = true;
                        break;
                    case "false":
                        DoOpenCommsWindow = false;
                        break;
                    default:                        //wait for window to open 
                        DoOpenCommsWindow = false;
                        if(CTSettingsNode.Attributes["DoOpenCommsWindow"] != null && CTSettingsNode.Attributes["DoOpenCommsWindow"]?.Value.ToLower() != "true")
                        {
                            if (CTSettingsNode.Attributes["DoOpenCommsWindow"]?.Value.ToLower() != "false")
                            {
                                OpenCommsWindowBit = CTSettingsNode.Attributes["DoOpenCommsWindow"].Value;
                            }
                        }
                        break;
                }
                // A missing attribute means 8-bit addressing. A value other than "8bit" or "16bit"
                // leaves both addressing flags as they were and repeats the comms-window handling
                // from the switch above.
                var addressing = CTSettingsNode.Attributes["Addressing"]?.InnerText.ToLower() ?? "8bit";
                switch (addressing)
                {
                    case "8bit":
                        Addressing_16bit = false;
                        Addressing_8bit = true;
                        break;
                    case "16bit":
                        Addressing_16bit = true;
                        Addressing_8bit = false;
                        break;
                    default:
                        DoOpenCommsWindow = false;
                        if (CTSettingsNode.Attributes["DoOpenCommsWindow"] != null && CTSettingsNode.Attributes["DoOpenCommsWindow"]?.Value.ToLower() != "true")
                        {
                            if (CTSettingsNode.Attributes["DoOpenCommsWindow"]?.Value.ToLower() != "false")
                            {
                                OpenCommsWindowBit = CTSettingsNode.Attributes["DoOpenCommsWindow"].Value;
                            }
                        }
                        break;
                }
                // A PowerOnResetWindowAddress attribute with any value sets IsPORActive, and this
                // method never sets it back to false.
                if(CTSettingsNode.Attributes["PowerOnResetWindowAddress"]?.Value != null)
                {
                    IsPORActive = true;
                }
                    
                // Goes through the I2CAddress setter, so I2CAddressText becomes the two-digit
                // form, "44" for the default.
                I2CAddress = (byte)Convert.ToInt32(CTSettingsNode.Attributes["I2CAddress"]?.InnerText ?? "0x44", 16);
                // PossibleAddresses is a comma-separated list in 0xNN form. The hex after the
                // first 'x' of each entry is parsed, so an entry without an 'x' throws. The
                // configured I2CAddress is then appended and duplicates removed: "0x44,0x45" with
                // address 0x44 adds 0x44 and 0x45 once each to whatever the list already held.
                if (CTSettingsNode.Attributes["PossibleAddresses"] != null)
                {
                    List<string> Addresslist = new List<string>();
                    if (CTSettingsNode.Attributes["PossibleAddresses"]?.Value.Contains(',') == true)
                    {
                        Addresslist = CTSettingsNode.Attributes["PossibleAddresses"]?.Value.Split(',').ToList();
                    }
                    else
                    {
                        Addresslist.Add(CTSettingsNode.Attributes["PossibleAddresses"]?.Value);
                    }
                    foreach (string s in Addresslist)
                    {
                        PossibleI2CAddresses.Add((byte)Convert.ToInt32(s.Split('x')[1], 16));
                    }
                    PossibleI2CAddresses.Add(I2CAddress);
                    PossibleI2CAddresses = PossibleI2CAddresses.Distinct().ToList();
                }
 
                // Only "little", in any case, sets the flag; a missing attribute or any other text
                // clears it.
                if (CTSettingsNode.Attributes["AddressEndianness"]?.Value.ToLower() == "little")
                {
                    IsLittleEndian_Address = true;
                }
                else
                {
                    IsLittleEndian_Address = false;
                }
                if (CTSettingsNode.Attributes["AutoLoadHFile"]?.Value != null)
                {
                    AutoLoadHFile = true;
                    AutoLoadHFile_FileName = CTSettingsNode.Attributes["AutoLoadHFile"]?.Value;
                }
            }

            
            // Runs even when CTSettingsNode is null. The logging button is shown only if the
            // current IC document has an /IC/Modules/Logging element, found by an absolute XPath.
            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Logging") == null)
            {
                LoggingButtonVisibility = Visibility.Collapsed;
            }
            else
            {
                LoggingButtonVisibility = Visibility.Visible;
            }
        }

        public async Task<bool> InitializeDevice(DeviceWrapper dev)
        {
            // Short-circuits: when AutoStream is off and a connection already exists, LoadDevice
            // is never called and the result is false.
            return (ctManModel.AutoStream || !ctManModel.isConnectionMade) && await LoadDevice(dev);
        }

        public async Task<bool> LoadDevice(DeviceWrapper dev)
        {
            bool result = false;
            // Tool types are matched by substring. An unrecognised tool returns false.
            if (dev.TypeOfTool.Contains("CT210"))
            {
                // The checks run in this order, so a type string containing both "CT210" and
                // "DS200" loads as a CT210.
                result = await ctManModel.LoadCT();
            }
            else if (dev.TypeOfTool.Contains("DS200"))
            {
                result = await ctManModel.LoadDS200();
            }
            else if (dev.TypeOfTool.Contains("Raspberry"))
            {
                // The Raspberry path reports success as soon as setup returns, with no result to
                // check.
                await SetupRaspberryPi(dev);
                result = true;
            }
            return result;
        }

        public async Task SetupRaspberryPi(DeviceWrapper dev)
        {
            // The device takes the model's addressing choice. The endianness flag is copied only
            // on the 16-bit path; the 8-bit path leaves the device's flag untouched.
            if (ctManModel.Addressing_16bit)
            {
                dev.Addressing_16bit = true;
                dev.AddressSize = CT210_constants.I2C_ADDRSIZE.ADDR_2BYTE;
                dev.IsLittleEndian_Address = ctManModel.IsLittleEndian_Address;
            }
            else
            {
                dev.Addressing_16bit = false;
                dev.AddressSize = CT210_constants.I2C_ADDRSIZE.ADDR_1BYTE;
            }
            // Setup is followed by a fixed 1000 ms wait before the task completes, and callers
            // awaiting LoadDevice wait through it too.
            dev.SetupRaspberryPiPicoW();
            await Task.Delay(1000);
        }

        public string EEPROMI2CAddress
        {
            get => _eepromi2caddress;
            set
            {
                // An equal string returns at once with no notification. A new string is stored and
                // announced even when it is not valid hex.
                if (_eepromi2caddress != value)
                {
                    _eepromi2caddress = value;
                    OnPropertyChanged(nameof(EEPROMI2CAddress));

                    // Only parse if 'value' is a valid hex string and is different from the existing value
                    if (byte.TryParse(value?.StartsWith("0x", StringComparison.OrdinalIgnoreCase) == true ? value.Substring(2) : value,
                                      NumberStyles.HexNumber, null, out byte parsedAddress))
                    {
                        // An optional 0x or 0X prefix is stripped and the rest is parsed as one
                        // hex byte: "0x50" gives 0x50, while "1FF" overflows, fails, and leaves
                        // the byte at its old value. A null string also fails the parse. The byte
                        // notifies only when it changes and is written straight to its field, not
                        // through its own setter.
                        if (_eepromi2caddress_byte != parsedAddress)
                        {
                            _eepromi2caddress_byte = parsedAddress;
                            OnPropertyChanged(nameof(EEPROMI2CAddress_Byte));
                        }
                    }
                }
            }
        }

        public bool DoCheckForEEPROM
        {
            get => _docheckforeeprom;
            set
            {
                _docheckforeeprom = value;
                OnPropertyChanged(nameof(DoCheckForEEPROM));
            }
        }
        /// <summary>
        /// Setting the byte directly does not update EEPROMI2CAddress, so the string and the byte
        /// can differ.
        /// </summary>
        public byte EEPROMI2CAddress_Byte
        {
            get => _eepromi2caddress_byte;
            set
            {
                _eepromi2caddress_byte = value;
                OnPropertyChanged(nameof(EEPROMI2CAddress_Byte));
            }
        }

        /// <summary>
        /// Version parts are stored as strings, each notified on its own; nothing here checks that
        /// they are numeric.
        /// </summary>
        public string VersionAppProduct
        {
            get => _versionappproduct;
            set
            {
                _versionappproduct = value;
                OnPropertyChanged(nameof(VersionAppProduct));
            }
        }

        public string VersionAppMajor
        {
            get => _versionappmajor;
            set
            {
                _versionappmajor = value;
                OnPropertyChanged(nameof(VersionAppMajor));
            }
        }

        public string VersionAppMinor
        {
            get => _versionappminor;
            set
            {
                _versionappminor = value;
                OnPropertyChanged(nameof(VersionAppMinor));
            }
        }

        public string VersionAppPatch
        {
            get => _versionapppatch;
            set
            {
                _versionapppatch = value;
                OnPropertyChanged(nameof(VersionAppPatch));
            }
        }

        public string VersionLibProduct
        {
            get => _versionlibproduct;
            set
            {
                _versionlibproduct = value;
                OnPropertyChanged(nameof(VersionLibProduct));
            }
        }

        public string VersionLibMajor
        {
            get => _versionlibmajor;
            set
            {
                _versionlibmajor = value;
                OnPropertyChanged(nameof(VersionLibMajor));
            }
        }

        public string VersionLibMinor
        {
            get => _versionlibminor;
            set
            {
                _versionlibminor = value;
                OnPropertyChanged(nameof(VersionLibMinor));
            }
        }

        public string VersionLibPatch
        {
            get => _versionlibpatch;
            set
            {
                _versionlibpatch = value;
                OnPropertyChanged(nameof(VersionLibPatch));
            }
        }
        //collection for messages that display informational messages to the GUI
        public ObservableCollection<Message> Messages
        {
            // Message resolves through the alias at the top to CTManagerModel.Message. Replacing
            // the collection raises Messages, and item changes are reported by the collection
            // itself.
            get => _messages;
            set
            {
                _messages = value;
                OnPropertyChanged(nameof(Messages));
            }
        }

        /// <summary>
        /// Follows the same pattern as DeviceList; nothing here keeps SelectedIQSDevice inside this
        /// list.
        /// </summary>
        public ObservableCollection<string> IQSDeviceList
        {
            get => _iqsdevicelist;
            set
            {
                _iqsdevicelist = value;
                OnPropertyChanged(nameof(IQSDeviceList));
            }
        }

        public string SelectedIQSDevice 
        { 
            get => _selectediqsdevice;
            set
            {
                _selectediqsdevice = value;
                OnPropertyChanged(nameof(SelectedIQSDevice));
            }
        }

        /// <summary>
        /// Visibility and enabled state of the import-EEPROM button are separate properties, so the
        /// button can be visible yet disabled.
        /// </summary>
        public Visibility ImportEEPROMButtonVisibility 
        { 
            get => _importEEPROMButtonVisibility;
            set
            {
                _importEEPROMButtonVisibility = value;
                OnPropertyChanged(nameof(ImportEEPROMButtonVisibility));
            }
        }

        public bool ImportEEPROMButtonEnabled 
        { 
            get => _importEEPROMButtonEnabled;
            set
            {
                _importEEPROMButtonEnabled= value;
                OnPropertyChanged(nameof(ImportEEPROMButtonEnabled));
            }
        }
    }
}
