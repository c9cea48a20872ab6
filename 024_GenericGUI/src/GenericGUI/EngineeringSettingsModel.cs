/*
 * Reads the EngineeringSettings section, and the optional Logging section, of the current IC's XML
 * document, then copies each value into this bindable model and into the shared models of the CT
 * manager, tree settings, buttons and logging modules. PopulateEngineeringSettings does all of
 * this in one pass. Each setter raises PropertyChanged, so WPF bindings see the values as they are
 * loaded. The static engineeringSettingsModel instance is the shared copy.
 * ICModel.CurrentIC.ICDocument must be loaded before the method runs.
 */
using System;
using System.ComponentModel;
using System.Xml;
using CommonModule;
using CTManagerModule;
using ScopeModule;
using TreeSettingsModule;
using BarModule;
using ButtonsModule;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using Path = System.IO.Path;
using Prism.Events;

namespace GenericGUI
{
    class EngineeringSettingsModel : INotifyPropertyChanged
    {
        private string _address;
        private string _value;
        private string _indirectaddress;
        private string _indirectvalue;
        private string _offset;

        /// <summary>
        /// These defaults hold until PopulateEngineeringSettings runs. That method overwrites the
        /// two delays but never sets PollingWindow, so PollingWindow stays 10 unless a binding
        /// changes it.
        /// </summary>
        private int _pollingwindow = 10;
        private int _atidelay = 500;
        private int _powerondelay = 500;

        private string _logginginterval;
        private bool _doreadsettingsatstartup;
        private bool _dostopstreamingduringcomms;
        private bool _waitforackreset;
        private bool _dowritehfile;
        private string _currenthfileprefix;
        private int _eventdisplaytime;
        private int _eventrefreshrate;

        /// <summary>
        /// Stays collapsed unless the IndirectReadWrite node has RAMWindowEnabled set to true.
        /// </summary>
        private Visibility _ramwindowvisibility = Visibility.Collapsed;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Uses a null-conditional invoke, so raising the event with no subscribers does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The ListenForAckReset, ReadSettingsAtStartUp, StopStreamingDuringComms, WriteHFile and
        /// IndirectReadWrite nodes are dereferenced without null checks. If one is absent, the
        /// method throws a NullReferenceException partway through, and the settings already copied
        /// stay applied.
        /// </summary>
        public void PopulateEngineeringSettings()
        {
            XmlNode engineeringsettingsnode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings");

            //////////////////////////////////////////////////////////////////////////////////////////////
            //checking engineeering settings for popup setup

            XmlNode listenforackresetnode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/ListenForAckReset");

            // The comparison lowercases the value, so "True" and "TRUE" both enable the setting,
            // while any other text, such as "yes", disables it. The Default attribute itself must
            // be present.
            if (listenforackresetnode.Attributes["Default"].Value.ToLower() == "true")
            {
                CTManagerModel.ctManModel.WaitForAckReset = true;
                ICModel.CurrentIC.WaitForAckReset = true;
                WaitForAckReset = true;
            }
            else
            {
                CTManagerModel.ctManModel.WaitForAckReset = false;
                ICModel.CurrentIC.WaitForAckReset = false;
                WaitForAckReset = false;
            }

            // DoNotShowPopUp is optional. If it is absent, or is neither true nor false, the CT
            // manager's flag keeps whatever value it had before.
            if (listenforackresetnode.Attributes["DoNotShowPopUp"]?.Value.ToLower() == "false")
            {
                CTManagerModel.ctManModel.DoNotShowAckResetPopUpAtStartUp = false;
            }
            else if (listenforackresetnode.Attributes["DoNotShowPopUp"]?.Value.ToLower() == "true")
            {
                CTManagerModel.ctManModel.DoNotShowAckResetPopUpAtStartUp = true;
            }

            //////////////////////////////////////////////////////////////////////////////////////////////
            //checking engineeering settings for all other settings

            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/ReadSettingsAtStartUp").Attributes["Default"].Value.ToLower() == "true")
            {
                CTManagerModel.ctManModel.DoReadSettingsAtStartUp = true;
                DoReadSettingsAtStartUp = true;
            }
            else
            {
                CTManagerModel.ctManModel.DoReadSettingsAtStartUp = false;
                DoReadSettingsAtStartUp = false;
            }

            // The result goes both to this model and to the tree settings model, so the checkbox
            // and the behaviour start out matching.
            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/StopStreamingDuringComms").Attributes["Default"].Value.ToLower() == "true")
            {
                DoStopStreamingDuringComms = true;
                TreeSettingsModel.treeModel.DoStopStreamingDuringComms = true;
            }
            else
            {
                DoStopStreamingDuringComms = false;
                TreeSettingsModel.treeModel.DoStopStreamingDuringComms = false;
            }

            XmlNode writehfilenode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/EngineeringSettings/WriteHFile");

            if (writehfilenode.Attributes["Default"].Value.ToLower() == "true")
            {
                DoWriteHFile = true;
                TreeSettingsModel.treeModel.DoWriteHFile = true;
            }
            else
            {
                DoWriteHFile = false;
                TreeSettingsModel.treeModel.DoWriteHFile = false;
            }

            // If there is no HFilePrefix attribute, neither prefix is touched. An empty value
            // shows "-None-" here but hands the tree model an empty string, so the placeholder
            // never reaches the file name.
            if (writehfilenode.Attributes["HFilePrefix"] != null)
            {
                if (writehfilenode.Attributes["HFilePrefix"]?.Value.ToLower() != "")
                {
                    CurrentHFilePrefix = writehfilenode.Attributes["HFilePrefix"].Value;
                    TreeSettingsModel.treeModel.HFilePrefix = CurrentHFilePrefix;
                }
                else
                {
                    CurrentHFilePrefix = "-None-";
                    TreeSettingsModel.treeModel.HFilePrefix = "";
                }
            }

            // A GUIRefreshRate_ms attribute on the EngineeringSettings node overrides all three
            // rates at once; otherwise each rate comes from its own attribute on a
            // GUIRefreshRate_ms child, and when that child or its attribute is absent the rate
            // falls back to 30.
            ICModel.CurrentIC.BarRefreshRate = int.Parse(engineeringsettingsnode.Attributes["GUIRefreshRate_ms"]?.Value ?? engineeringsettingsnode.SelectSingleNode("GUIRefreshRate_ms")?.Attributes["BarRefreshRate_ms"]?.Value ?? "30");
            // For example, GUIRefreshRate_ms="50" on the node gives 50 for all three rates, even
            // when the child says BarRefreshRate_ms="20". A value that is not an integer makes
            // int.Parse throw.
            ICModel.CurrentIC.ScopeRefreshRate = int.Parse(engineeringsettingsnode.Attributes["GUIRefreshRate_ms"]?.Value ?? engineeringsettingsnode.SelectSingleNode("GUIRefreshRate_ms")?.Attributes["ScopeRefreshRate_ms"]?.Value ?? "30");
            ICModel.CurrentIC.EventsRefreshRate = int.Parse(engineeringsettingsnode.Attributes["GUIRefreshRate_ms"]?.Value ?? engineeringsettingsnode.SelectSingleNode("GUIRefreshRate_ms")?.Attributes["EventsRefreshRate_ms"]?.Value ?? "30");
            // The events rate is mirrored here for binding. The bar and scope rates live only on
            // the IC model.
            EventRefreshRate = ICModel.CurrentIC.EventsRefreshRate;
            // Unlike the three rates above, the display time is never taken from the shared
            // GUIRefreshRate_ms attribute. A missing attribute on the child falls back to 300.
            ICModel.CurrentIC.EventsDisplayTime = int.Parse(engineeringsettingsnode.SelectSingleNode("GUIRefreshRate_ms")?.Attributes["EventsDisplayTime_ms"]?.Value ?? "300");
            // The IC model stays the source of the value, and this property is a bound copy taken
            // at load time.
            EventDisplayTime = ICModel.CurrentIC.EventsDisplayTime;

            // Both delays fall back to 500, the same as the field defaults, so a missing attribute
            // leaves the bound value unchanged. The values are then pushed to the buttons and CT
            // manager models.
            ATIDelay = int.Parse(engineeringsettingsnode.Attributes["DelayBetweenATIandReadAll_ms"]?.Value ?? "500");
            PowerOnDelay = int.Parse(engineeringsettingsnode.Attributes["DelayBetweenPowerOnandRead_ms"]?.Value ?? "500");

            ButtonsModel.buttonsModel.ATIDelay = ATIDelay;
            CTManagerModel.ctManModel.DelayBetweenPowerOnandRead_ms = PowerOnDelay;

            // LOGGING NODE - optional
            XmlNode logginginttervalnode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Logging");
            // Both the Logging node and its attribute may be missing, and either case yields "0".
            // The string is kept for binding, and the parsed integer goes to the logging model, so
            // text that is not numeric throws here.
            LoggingInterval = logginginttervalnode?.Attributes["LoggingInterval_ms"]?.Value?? "0";
            LoggingModel.logModel.LoggingInterval = int.Parse(LoggingInterval);

            // The path is relative to EngineeringSettings, so the node has to sit directly under
            // it. Only the RAMWindowEnabled attribute is optional.
            XmlNode indirectreadwritenode = engineeringsettingsnode.SelectSingleNode("IndirectReadWrite");

            // A missing attribute, or any value other than a case-insensitive "true", collapses
            // the RAM window.
            if (indirectreadwritenode.Attributes["RAMWindowEnabled"]?.Value.ToLower() == "true")
            {
                RAMWindowVisibility = Visibility.Visible;
            }
            else
            {
                RAMWindowVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The single shared instance that other code reads and binds to.
        /// PopulateEngineeringSettings fills it and does not create a new one.
        /// </summary>
        public static EngineeringSettingsModel engineeringSettingsModel = new EngineeringSettingsModel();

        /// <summary>
        /// Address, Value, IndirectAddress, IndirectValue and Offset are not filled from the XML
        /// and only carry values entered through bindings. Each setter passes its own name as a
        /// string literal, so renaming a property needs the string changed too.
        /// </summary>
        public string Address
        {
            get => _address;
            set { _address = value; OnPropertyChanged("Address"); }
        }

        public string Value
        {
            get => _value;
            set { _value = value; OnPropertyChanged("Value"); }
        }

        public string IndirectAddress
        {
            get => _indirectaddress;
            set { _indirectaddress = value; OnPropertyChanged("IndirectAddress"); }
        }

        public string IndirectValue
        {
            get => _indirectvalue;
            set { _indirectvalue = value; OnPropertyChanged("IndirectValue"); }
        }

        public string Offset
        {
            get => _offset;
            set { _offset = value; OnPropertyChanged("Offset"); }
        }

        /// <summary>
        /// Set by PopulateEngineeringSettings together with the CT manager's flag. Later writes
        /// here do not reach the CT manager.
        /// </summary>
        public bool DoReadSettingsAtStartUp
        {
            get => _doreadsettingsatstartup;
            set { _doreadsettingsatstartup = value; OnPropertyChanged("DoReadSettingsAtStartUp"); }
        }

        public bool DoStopStreamingDuringComms
        {
            get => _dostopstreamingduringcomms;
            set { _dostopstreamingduringcomms = value; OnPropertyChanged("DoStopStreamingDuringComms"); }
        }

        /// <summary>
        /// The loader writes the same value to the CT manager and the IC model as well. A later
        /// change through this setter updates only this copy.
        /// </summary>
        public bool WaitForAckReset
        {
            get => _waitforackreset;
            set { _waitforackreset = value; OnPropertyChanged("WaitForAckReset"); }
        }

        public bool DoWriteHFile
        {
            get => _dowritehfile;
            set { _dowritehfile = value; OnPropertyChanged("DoWriteHFile"); }
        }

        /// <summary>
        /// May hold the display-only placeholder "-None-" while the tree model's prefix is empty.
        /// </summary>
        public string CurrentHFilePrefix
        {
            get => _currenthfileprefix;
            set { _currenthfileprefix = value; OnPropertyChanged("CurrentHFilePrefix"); }
        }

        public int PollingWindow 
        {
            get => _pollingwindow;
            set { _pollingwindow = value; OnPropertyChanged("PollingWindow"); }
        }

        /// <summary>
        /// Milliseconds, copied from the IC model's EventsDisplayTime, with a default of 300 when
        /// the attribute is absent.
        /// </summary>
        public int EventDisplayTime
        {
            get => _eventdisplaytime;
            set { _eventdisplaytime = value; OnPropertyChanged("EventDisplayTime"); }
        }

        /// <summary>
        /// Milliseconds, copied from the IC model's EventsRefreshRate, which is 30 unless
        /// configured.
        /// </summary>
        public int EventRefreshRate
        {
            get => _eventrefreshrate;
            set { _eventrefreshrate = value; OnPropertyChanged("EventRefreshRate"); }
        }

        public int ATIDelay
        {
            get => _atidelay;
            set { _atidelay = value; OnPropertyChanged("ATIDelay"); }
        }

        public int PowerOnDelay
        {
            get => _powerondelay;
            set { _powerondelay = value; OnPropertyChanged("PowerOnDelay"); }
        }

        /// <summary>
        /// Kept as a string because the loader assigns the raw attribute text, or "0", before
        /// parsing it for the logging model.
        /// </summary>
        public string LoggingInterval
        {
            get => _logginginterval;
            set { _logginginterval = value; OnPropertyChanged("LoggingInterval");}
        }

        /// <summary>
        /// Bound to show or hide the RAM window. It is recomputed on every load from the
        /// IndirectReadWrite attribute.
        /// </summary>
        public Visibility RAMWindowVisibility
        {
            get => _ramwindowvisibility;
            set { _ramwindowvisibility = value; OnPropertyChanged("RAMWindowVisibility");}
        }
    }
}
