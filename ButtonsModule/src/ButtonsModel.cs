using BackEnd;
using CommonModule;
using Prism.Events;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Xml;

namespace ButtonsModule
{
    /// <summary>
    /// One button of /IC/Modules/Buttons, in the schema that CreateButtonsView edits: the element
    /// name is its ID, Name the text shown, Address "0xRR_i" (register RR and byte i of what a
    /// read of RR returns; "0xRR" alone is byte 0), BitIndex the bit in that byte, and Action
    /// "SetBit" or "ClearBit".
    /// </summary>
    public class ButtonNodeModel : SingleButtonModel
    {
        private bool _isactive;

        public ButtonNodeModel(XmlNode node)
        {
            Node = node;
            ButtonDisplayName = node.Attributes["Name"].Value;
            Address = node.Attributes["Address"].Value;
            string[] parts = Address.Split('_');
            Register = parts[0].Split('x')[1];
            ByteIndex = parts.Length > 1 ? int.Parse(parts[1]) : 0;
            BitIndex = int.Parse(node.Attributes["BitIndex"].Value);
            // As Reconfigure Device does, anything but ClearBit sets the bit.
            SetsBit = node.Attributes["Action"]?.Value != "ClearBit";
        }

        public XmlNode Node { get; }

        public string ID => Node.Name;

        /// <summary>The address as the Buttons node gives it, e.g. "0xE0_1"; the settings tree keys "0xE0" as "0xE0_0".</summary>
        public string Address { get; }

        /// <summary>The register in hex without "0x", as the back end takes it.</summary>
        public string Register { get; }

        public int ByteIndex { get; }

        public int BitIndex { get; }

        public bool SetsBit { get; }

        /// <summary>
        /// Whether the bit holds what this button writes, as last read or pressed; the view marks
        /// such a button.
        /// </summary>
        public bool IsActive
        {
            get { return _isactive; }
            set
            {
                _isactive = value;
                OnPropertyChanged("IsActive");
            }
        }
    }

    /// <summary>
    /// The button bar's model. A press reads register RR up to byte i, changes the bit and writes
    /// the bytes back, as the settings tree's Reconfigure Device does. The Buttons node names three
    /// of its buttons for the rest of the program in ReconfigureDeviceButtonID, AckResetButtonID
    /// and ATIAllButtonID; other modules press them through ButtonsClass. ATIDelay
    /// (DelayBetweenATIandReadAll_ms) is the wait between the ATI button and reading all settings
    /// back.
    /// </summary>
    public class ButtonsModel : INotifyPropertyChanged
    {
        public static ButtonsModel buttonsModel = new ButtonsModel();

        private bool _buttonsenabled;
        private bool _waitforackreset;
        private int _atidelay = 500;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ButtonsModel()
        {
            EventAg.ButtonsEventAggregator.GetEvent<PubSubEvent>().Subscribe(GenerateButtons);
            EventAg.CheckButtonsEventAggregator.GetEvent<PubSubEvent>().Subscribe(CheckToggleButtonStatus);
            EventAg.ClickAckResetEventAggregator.GetEvent<PubSubEvent>().Subscribe(delegate { _ = ClickButton("AckResetButtonID"); });
            EventAg.ClickReconfigureDeviceEventAggregator.GetEvent<PubSubEvent>().Subscribe(delegate { _ = ClickButton("ReconfigureDeviceButtonID"); });
            EventAg.ClickATIAllEventAggregator.GetEvent<PubSubEvent>().Subscribe(delegate { _ = ClickButton("ATIAllButtonID"); });
        }

        public ObservableCollection<ButtonNodeModel> Buttons { get; } = new ObservableCollection<ButtonNodeModel>();

        /// <summary>Set by CTManager when streaming starts and the chip XML has a Buttons module.</summary>
        public bool ButtonsEnabled
        {
            get { return _buttonsenabled; }
            set
            {
                _buttonsenabled = value;
                OnPropertyChanged("ButtonsEnabled");
            }
        }

        /// <summary>
        /// The engineering window's copy of "Wait for ACK reset"; the Ack Reset press reads ICModel.CurrentIC.WaitForAckReset,
        /// which the chip XML sets as well.
        /// </summary>
        public bool WaitForAckReset
        {
            get { return _waitforackreset; }
            set
            {
                _waitforackreset = value;
                OnPropertyChanged("WaitForAckReset");
            }
        }

        public int ATIDelay
        {
            get { return _atidelay; }
            set
            {
                _atidelay = value;
                OnPropertyChanged("ATIDelay");
            }
        }

        private static XmlNode ButtonsNode => ICModel.CurrentIC.ICDocument?.SelectSingleNode("/IC/Modules/Buttons");

        /// <summary>Builds one button per child of /IC/Modules/Buttons, in document order.</summary>
        public void GenerateButtons()
        {
            Buttons.Clear();
            XmlNode buttonsNode = ButtonsNode;
            if (buttonsNode == null)
            {
                return;
            }
            foreach (XmlElement button in buttonsNode.ChildNodes.OfType<XmlElement>())
            {
                Buttons.Add(new ButtonNodeModel(button));
            }
            CheckToggleButtonStatus();
        }

        /// <summary>
        /// After the settings are read, marks each button whose bit the settings tree holds in the
        /// state the button writes. A button on a register that the tree does not hold keeps its mark.
        /// </summary>
        public void CheckToggleButtonStatus()
        {
            foreach (ButtonNodeModel button in Buttons.ToList())
            {
                ByteModel byteModel = ByteModel.FindByte?.Invoke(button.Address.Contains("_") ? button.Address : button.Address + "_0");
                if (byteModel != null)
                {
                    button.IsActive = CommonFunctions.IsBitSet(byteModel.HexValue, button.BitIndex) == button.SetsBit;
                }
            }
        }

        /// <summary>
        /// Presses the button whose ID the Buttons node gives in <paramref name="idAttribute"/>;
        /// false when the node names none.
        /// </summary>
        public Task<bool> ClickButton(string idAttribute)
        {
            XmlNode buttonsNode = ButtonsNode;
            string id = buttonsNode?.Attributes[idAttribute]?.Value;
            XmlElement node = id == null ? null : buttonsNode.ChildNodes.OfType<XmlElement>().FirstOrDefault(b => b.Name.ToLower() == id.ToLower());
            if (node == null)
            {
                return Task.FromResult(false);
            }
            return ClickButton(Buttons.FirstOrDefault(b => b.Node == node) ?? new ButtonNodeModel(node));
        }

        /// <summary>
        /// A press from the bar or from another module. After the ATI button the settings are read
        /// back once ATIDelay has passed; after the Ack Reset button, a chip whose reset was being
        /// waited for starts streaming.
        /// </summary>
        public async Task<bool> ClickButton(ButtonNodeModel button)
        {
            if (!PressButton(button))
            {
                PublishFailure(button);
                return false;
            }
            if (IsNamedBy(button, "ATIAllButtonID"))
            {
                await Task.Delay(ATIDelay);
                ReadButtonPress.ExecuteRead();
            }
            else if (IsNamedBy(button, "AckResetButtonID") && ICModel.CurrentIC.WaitForAckReset && ICModel.CurrentIC.AckResetSet && !ICModel.CurrentIC.IsStreaming)
            {
                StartStreamingClass.StartStreaming();
                ClearResetClass.ClearReset();
            }
            return true;
        }

        /// <summary>
        /// Writes the button's bit: false, writing nothing, when no device is connected or the
        /// read fails (an error status 0x0E, or fewer data bytes than asked for); false, and not
        /// marked, when the write fails.
        /// </summary>
        public bool PressButton(ButtonNodeModel button)
        {
            DeviceWrapper device = DeviceDictionary.GetDevDict(1);
            if (device == null)
            {
                return false;
            }
            // The read reply carries the register's bytes from index 4.
            byte[] read = device.I2CRead(button.Register, button.ByteIndex + 1);
            if (read[1] == (byte)CT210_constants.REPLY_STATUS.I2C_ERROR || read.Length < 5 + button.ByteIndex)
            {
                return false;
            }
            byte[] data = read.Skip(4).Take(button.ByteIndex + 1).ToArray();
            data[button.ByteIndex] = button.SetsBit
                ? CommonFunctions.SetBit(data[button.ByteIndex], button.BitIndex)
                : CommonFunctions.ClearBit(data[button.ByteIndex], button.BitIndex);
            if (device.CommsWrite(button.Register, data)[1] == (byte)CT210_constants.REPLY_STATUS.I2C_ERROR)
            {
                return false;
            }
            button.IsActive = true;
            return true;
        }

        private static bool IsNamedBy(ButtonNodeModel button, string idAttribute)
        {
            string id = button.Node.ParentNode?.Attributes?[idAttribute]?.Value;
            return id != null && button.ID.ToLower() == id.ToLower();
        }

        private static void PublishFailure(ButtonNodeModel button)
        {
            MessageClass.PublishMessage("Could not press button '" + button.ButtonDisplayName + "'", Brushes.Red);
        }
    }
}
