/*
 * Drives a device wrapper over I2C to put a chip into test mode, unlock writes to its EEPROM and
 * program it page by page from the address/value pairs held in EEPROMDictionary. The public
 * wrapper methods near the end share one sequence: publish an EEPROMWriting event with Busy true,
 * call EnterTM, fill the dictionary, call EnableEEPROMWrite, run E2Write, EnterStandAloneMode or
 * ExitStandAloneMode, then publish Busy false. A later step runs only if the earlier one returned
 * true. State is shared through the static E2Model instance, the device returned by
 * DeviceDictionary.GetDevDict and the static EEPROMDictionary; the flag properties raise
 * PropertyChanged for binding.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using Common;
using EEPROMModule.Views;
using DeviceConstants = TempBackEnd.CT210_constants;
using TempBackEnd;
using TreeSettingsModule.Views;

namespace EEPROMModule
{
    public class EEPROMModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared instance that the wrapper methods call into, and on which WritePageE2 records
        /// write failures.
        /// </summary>
        public static EEPROMModel E2Model = new EEPROMModel();

        public EEPROMModel()
        {
        }

        private bool _writing;
        private bool _isbusy;
        private Visibility _loadericonvisible = Visibility.Hidden;
        private bool _e2writedefaultenabled;
        private bool _e2writecurrentenabled;
        private bool _enterstandaloneenabled;
        private bool _exitstandaloneenabled;
        /// <summary>
        /// Staging buffers for E2Write, one per EEPROM page; each stores alternating address and
        /// value bytes, so a 16-byte page carries 8 pairs and the 8-byte last page carries 4.
        /// </summary>
        private byte[] E2Page0 = new byte[16];
        private byte[] E2Page1 = new byte[16];
        private byte[] E2Page2 = new byte[16];
        private byte[] E2Page3 = new byte[16];
        private byte[] E2Page4 = new byte[16];
        private byte[] E2Page5 = new byte[8];

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means a subscriber removed between the null check
            // and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }//OnPropertyChanged

        public bool Writing
        {
            get { return _writing; }
            set
            {
                _writing = value;
                OnPropertyChanged("Writing");
            }
        }

        public bool IsBusy
        {
            get { return _isbusy; }
            set
            {
                _isbusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        public Visibility LoaderIconVisible
        {
            get { return _loadericonvisible; }
            set
            {
                _loadericonvisible = value;
                OnPropertyChanged("LoaderIconVisible");
            }
        }

        public bool E2WriteDefaultEnabled
        {
            get { return _e2writedefaultenabled; }
            set
            {
                _e2writedefaultenabled = value;
                OnPropertyChanged("E2WriteDefaultEnabled");
            }
        }

        public bool E2WriteCurrentEnabled
        {
            get { return _e2writecurrentenabled; }
            set
            {
                _e2writecurrentenabled = value;
                OnPropertyChanged("E2WriteCurrentEnabled");
            }
        }

        public bool EnterStandaloneEnabled
        {
            get { return _enterstandaloneenabled; }
            set
            {
                _enterstandaloneenabled = value;
                OnPropertyChanged("EnterStandaloneEnabled");
            }
        }

        public bool ExitStandaloneEnabled
        {
            get { return _exitstandaloneenabled; }
            set
            {
                _exitstandaloneenabled = value;
                OnPropertyChanged("ExitStandaloneEnabled");
            }
        }

        /// <summary>
        /// Powers the device down, reconfigures the link and I2C for test mode, then repeatedly
        /// power-cycles and sends an 8-byte test-mode entry until register 0x0F reads back 0xA5.
        /// Returns true on that match. Returns false once the user dismisses the failure message.
        /// </summary>
        public async Task<bool> EnterTM()
        {
            int Counter = 0;
            var device = DeviceDictionary.GetDevDict();
            // Streaming is stopped and power removed first so the IC type, comms mode and voltages
            // are changed on an idle device.
            device.StopStreaming();
            device.PowerOff();
            device.SetICType(DeviceConstants.IC_TYPE.ICTYPE_LSA);
            device.SetupComms(DeviceConstants.COMMS_TYPE.COMMS_LSRDY, device.CommsSpeed);
            device.SetDUTVoltage(device.Voltage);
            device.SetLSVoltage();

            device.ConfigI2C(
                DeviceConstants.I2C_TYPE.I2C_IO1_Bidi,
                device.PullUp,
                DeviceConstants.I2C_ADDRESS.I2C_LSA_TM,
                DeviceConstants.I2C_RDYPIN.I2C_MEM,
                DeviceConstants.I2C_STOP.I2C_CB2_STOP_POS,
                DeviceConstants.I2C_POLL.NONE,
                DeviceConstants.I2C_FASTLEVELSHIFTERS.FASTLEVELSHFT_OFF, DeviceConstants.I2C_PORTNUM.I2C_PORTNUM_0,
                DeviceConstants.I2C_ADDRSIZE.ADDRSIZE_7);

            // The four numeric arguments are passed as they stand and are not named here.
            device.EventMode(2, 240, 2000, 60);


            byte TMCheck = 0;
            // Each pass waits 500 ms with power off before re-sending the entry sequence, then
            // reads one byte from register 0x0F; the checked value is at index 4 of the returned
            // buffer, which every register read in this class also uses.
            while (TMCheck != 0xA5)
            {
                device.PowerOff();
                await Task.Delay(500);
                device.EnterTM(new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 });
                TMCheck = device.I2CRead_8bitAddr(0x0F, 1)[4];
                Counter++;
                // Counter counts passes; once it exceeds 3 a message box is shown and the method
                // returns false when it returns OK, otherwise another pass follows after 50 ms.
                if (Counter > 3 && MessageBox.Show("Could not enter Test Mode, please try again", "Confirmation",
                        MessageBoxButton.OK, MessageBoxImage.Hand) == MessageBoxResult.OK)
                {
                    return false;
                }
                await Task.Delay(50);
            }

            return true;
        }

        /// <summary>
        /// Returns register 0x13 with bit 1 set, e.g. a read of 0x40 gives 0x42; ExitStandAloneMode
        /// stores the same value at dictionary key 0x02.
        /// </summary>
        public byte ReadFloatingGateStreaming()
        {
            DeviceWrapper device = DeviceDictionary.GetDevDict();
            return (byte) (device.I2CRead_8bitAddr(0x13, 1)[4] | 0x02);
        }

        /// <summary>
        /// Returns register 0x13 with bit 1 cleared (mask 0xFD), e.g. 0x42 gives 0x40;
        /// EnterStandAlone stores the same value at dictionary key 0x02.
        /// </summary>
        public byte ReadFloatingGateStandalone()
        {
            DeviceWrapper device = DeviceDictionary.GetDevDict();
            return (byte)(device.I2CRead_8bitAddr(0x13, 1)[4] & 0xFD);
        }
        
        /// <summary>
        /// Must run after EnterTM has the chip in test mode. Reconfigures I2C with the negative
        /// stop setting and an active-high stop bit, then polls register 0xE4 until it reads 0xA6.
        /// </summary>
        public bool EnableEEPROMWrite()
        {
            int Counter = 0;
            DeviceWrapper device = DeviceDictionary.GetDevDict();
            byte Check = 0;
            device.ConfigI2C(DeviceConstants.I2C_TYPE.I2C_IO1_Bidi,
                    device.PullUp,
                    DeviceConstants.I2C_ADDRESS.I2C_LSA_TM,
                    DeviceConstants.I2C_RDYPIN.I2C_MEM,
                    DeviceConstants.I2C_STOP.I2C_CB2_STOP_NEG,
                    DeviceConstants.I2C_POLL.NONE,
                    DeviceConstants.I2C_FASTLEVELSHIFTERS.FASTLEVELSHFT_OFF, 
                    DeviceConstants.I2C_PORTNUM.I2C_PORTNUM_0,
                    DeviceConstants.I2C_ADDRSIZE.ADDRSIZE_7);
            device.StopBitControl(DeviceConstants.STOPBIT_CONTROL.STOP_ACTIVE_HIGH);

            // The loop has no delay between reads; after more than 10 failed reads the user is
            // shown a message and the method returns false on OK.
            while (Check != 0xA6)
            {
                Check = device.I2CRead_8bitAddr(0xE4, 1)[4];
                Counter++;
                if (Counter > 10 && MessageBox.Show("Could not enable EEPROM Write", "Confirmation",
                        MessageBoxButton.OK, MessageBoxImage.Hand) == MessageBoxResult.OK)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies dictionary entries into the six page buffers, writes them to the EEPROM at page
        /// starts 0x00 through 0x50, powers off and returns false if any page write reported an
        /// error.
        /// </summary>
        public async Task<bool> E2Write()
        {
            DeviceWrapper device = DeviceDictionary.GetDevDict();
            // AdrOffset takes the even values 0 to 14, so each page gets 8 pairs; the dictionary
            // key for a page is its base plus AdrOffset, e.g. AdrOffset 4 on page 1 reads key 0x14
            // into E2Page1[4] (address) and E2Page1[5] (value).
            for (int AdrOffset = 0; AdrOffset <= 14; AdrOffset += 2)
            {
                E2Page0[AdrOffset] = EEPROMDictionary.GetByteAtAddress((byte) AdrOffset).Address;
                E2Page0[AdrOffset + 1] = EEPROMDictionary.GetByteAtAddress((byte) AdrOffset).Value;
                E2Page1[AdrOffset] = EEPROMDictionary.GetByteAtAddress((byte) (AdrOffset + 0x10)).Address;
                E2Page1[AdrOffset + 1] = EEPROMDictionary.GetByteAtAddress((byte) (AdrOffset + 0x10)).Value;
                E2Page2[AdrOffset] = EEPROMDictionary.GetByteAtAddress((byte) (AdrOffset + 0x20)).Address;
                E2Page2[AdrOffset + 1] = EEPROMDictionary.GetByteAtAddress((byte) (AdrOffset + 0x20)).Value;
                E2Page3[AdrOffset] = EEPROMDictionary.GetByteAtAddress((byte) (AdrOffset + 0x30)).Address;
                E2Page3[AdrOffset + 1] = EEPROMDictionary.GetByteAtAddress((byte) (AdrOffset + 0x30)).Value;
                E2Page4[AdrOffset] = EEPROMDictionary.GetByteAtAddress((byte) (AdrOffset + 0x40)).Address;
                E2Page4[AdrOffset + 1] = EEPROMDictionary.GetByteAtAddress((byte) (AdrOffset + 0x40)).Value;
                // The last page holds only 8 bytes, so it is filled for AdrOffset 0, 2, 4 and 6
                // only, keys 0x50 to 0x56.
                if (AdrOffset <= 6)
                {
                    E2Page5[AdrOffset] = EEPROMDictionary.GetByteAtAddress((byte) (AdrOffset + 0x50)).Address;
                    E2Page5[AdrOffset + 1] = EEPROMDictionary.GetByteAtAddress((byte) (AdrOffset + 0x50)).Value;
                }
            }

            // Retargets I2C to the EEPROM address before any page write; the pages are written in
            // ascending order, each followed by a 15 ms wait inside WritePageE2.
            device.ConfigI2C(device.RDYUsage,
               device.PullUp,
               DeviceConstants.I2C_ADDRESS.I2C_E2,
               DeviceConstants.I2C_RDYPIN.I2C_MEM,
               DeviceConstants.I2C_STOP.I2C_CB2_STOP_NEG,
               DeviceConstants.I2C_POLL.NONE,
               DeviceConstants.I2C_FASTLEVELSHIFTERS.FASTLEVELSHFT_OFF,
               DeviceConstants.I2C_PORTNUM.I2C_PORTNUM_0,
               DeviceConstants.I2C_ADDRSIZE.ADDRSIZE_7);
            // Cleared before the writes so a failure left over from an earlier run is not
            // reported; WritePageE2 only ever sets it to true.
            E2WriteError = false;
            await WritePageE2(0x00, E2Page0);
            await WritePageE2(0x10, E2Page1);
            await WritePageE2(0x20, E2Page2);
            await WritePageE2(0x30, E2Page3);
            await WritePageE2(0x40, E2Page4);
            await WritePageE2(0x50, E2Page5);
            // Power is removed and 500 ms allowed before the result is reported, whether or not a
            // write failed.
            device.PowerOff();
            await Task.Delay(500);
            if (EEPROMModel.E2Model.E2WriteError)
            {
                // Reset after reading so the next call starts clean.
                E2WriteError = false;
                return false;
            }
            else
            {
                return true;
            }
        }

        public bool E2WriteError { get; set; }
        /// <summary>
        /// Sends one page as a single comms write: byte 0 is startAdr, followed by pageData. The
        /// buffer is 17 bytes, or 9 for the 0x50 page, so pageData must be 16 or 8 bytes to match.
        /// A result byte 1 of 0x0E marks failure on E2Model.
        /// </summary>
        public async Task WritePageE2(byte startAdr, byte[] pageData)
        {
            DeviceWrapper device = DeviceDictionary.GetDevDict();
            byte[] PageWrite = new byte[17];
            if (startAdr == 0x50)
            {
                PageWrite = new byte[9];
            }
            PageWrite[0] = startAdr;
            pageData.CopyTo(PageWrite, 1);
            byte[] i2cResult = device.CommsWrite(PageWrite);
            if (i2cResult[1] == 0x0E)
            {
                EEPROMModel.E2Model.E2WriteError = true;
            }
            // The 15 ms pause separates consecutive page writes.
            await Task.Delay(15);
        }
        
        /// <summary>
        /// Writes the first two dictionary pairs (keys 0x00 and 0x02) to EEPROM address 0x00,
        /// powers off, and on success brings the device back up at 3.3 V with busy polling on the
        /// second I/O line.
        /// </summary>
        public async Task<bool> EnterStandAloneMode()
        {
            DeviceWrapper device = DeviceDictionary.GetDevDict();
            byte[] ICStartup = new byte[4];
            for (int AdrOffset = 0; AdrOffset <= 2; AdrOffset += 2)
            {
                ICStartup[AdrOffset] = EEPROMDictionary.GetByteAtAddress((byte)AdrOffset).Address;
                ICStartup[AdrOffset + 1] = EEPROMDictionary.GetByteAtAddress((byte)AdrOffset).Value;
            }
            device.SetICType(DeviceConstants.IC_TYPE.ICTYPE_LSA);
            device.ConfigI2C(DeviceConstants.I2C_TYPE.I2C_IO1_Bidi,
                    device.PullUp,
                    DeviceConstants.I2C_ADDRESS.I2C_E2,
                    DeviceConstants.I2C_RDYPIN.I2C_MEM,
                    DeviceConstants.I2C_STOP.I2C_CB2_STOP_NEG,
                    DeviceConstants.I2C_POLL.NONE,
                    DeviceConstants.I2C_FASTLEVELSHIFTERS.FASTLEVELSHFT_OFF,
                    DeviceConstants.I2C_PORTNUM.I2C_PORTNUM_0,
                    DeviceConstants.I2C_ADDRSIZE.ADDRSIZE_7);
            device.StopBitControl(DeviceConstants.STOPBIT_CONTROL.STOP_ACTIVE_HIGH);

            // Five bytes: the start address 0x00 followed by the four startup bytes, e.g. pairs
            // (0x00, 0x2B) and (0x13, flag) as set by EnterStandAlone.
            byte[] PageWrite = new byte[5];
            PageWrite[0] = 0x00;
            ICStartup.CopyTo(PageWrite, 1);
            byte[] ErrorCheck = device.CommsWrite(PageWrite);
            // Power is cut before the error check, so a failed write returns false with the device
            // off.
            device.PowerOff();
            if (ErrorCheck[1] == 0x0E)
            {
                return false;
            }

            device.SetupComms(DeviceConstants.COMMS_TYPE.COMMS_LSRDY, DeviceConstants.COMMS_SPEED.COMMS_SPEED_250kB);
            device.ConfigI2C(DeviceConstants.I2C_TYPE.I2C_IO2_Bidi,
                    DeviceConstants.I2C_PULLUP.I2C_Pullup_On,
                    DeviceConstants.I2C_ADDRESS.I2C_LSA_TM,
                    DeviceConstants.I2C_RDYPIN.I2C_MEM,
                    DeviceConstants.I2C_STOP.I2C_CB2_STOP_NEG,
                    DeviceConstants.I2C_POLL.BUSY,
                    DeviceConstants.I2C_FASTLEVELSHIFTERS.FASTLEVELSHFT_OFF,
                    DeviceConstants.I2C_PORTNUM.I2C_PORTNUM_0,
                    DeviceConstants.I2C_ADDRSIZE.ADDRSIZE_7);
            await Task.Delay(500);
            device.SetDUTVoltage(3.3);
            device.PowerOn();
            await Task.Delay(15);
            // The register 0x34 read result is discarded; only the transaction is performed.
            device.I2CRead_8bitAddr(0x34, 1);
            return true;
        }

        /// <summary>
        /// Stores register 0x13 with bit 1 set at dictionary key 0x02, then writes the first two
        /// pairs to EEPROM address 0x00 and powers off after 500 ms. Returns false if the write
        /// reported 0x0E.
        /// </summary>
        public async Task<bool> ExitStandAloneMode()
        {
            DeviceWrapper device = DeviceDictionary.GetDevDict();
            // This read must happen before the I2C is retargeted to the EEPROM below, while the
            // chip is still addressed in test mode; it overwrites whatever the default dictionary
            // placed at key 0x02.
            EEPROMDictionary.SetByteAtAddress((byte)0x02,
                new EEPROMEntry { Address = 0x13, Value = (byte)(device.I2CRead_8bitAddr(0x13, 1)[4] | 0x02) });
            byte[] ICStartup = new byte[4];
            for (int AdrOffset = 0; AdrOffset <= 2; AdrOffset += 2)
            {
                ICStartup[AdrOffset] = EEPROMDictionary.GetByteAtAddress((byte)AdrOffset).Address;
                ICStartup[AdrOffset + 1] = EEPROMDictionary.GetByteAtAddress((byte)AdrOffset).Value;
            }
            device.ConfigI2C(
                    device.RDYUsage,
                    device.PullUp,
                    DeviceConstants.I2C_ADDRESS.I2C_E2,
                    DeviceConstants.I2C_RDYPIN.I2C_MEM,
                    DeviceConstants.I2C_STOP.I2C_CB2_STOP_NEG,
                    DeviceConstants.I2C_POLL.NONE,
                    DeviceConstants.I2C_FASTLEVELSHIFTERS.FASTLEVELSHFT_OFF,
                    DeviceConstants.I2C_PORTNUM.I2C_PORTNUM_0,
                    DeviceConstants.I2C_ADDRSIZE.ADDRSIZE_7);
            byte[] PageWrite = new byte[5];
            PageWrite[0] = 0x00;
            ICStartup.CopyTo(PageWrite, 1);
            byte[] ErrorCheck = device.CommsWrite(PageWrite);
            await Task.Delay(500);
            device.PowerOff();
            if (ErrorCheck[1] == 0x0E)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Programs the default inductive image; StandAlone is passed through to the dictionary
        /// setup. Busy is published true before and false after, regardless of outcome.
        /// </summary>
        public async Task<bool> WriteDefaultInductive(bool StandAlone)
        {
            bool Success = false;
            var writing = EventAg.TheEventAggregator.GetEvent<PubSubEvent<EEPROMWriting>>();
            EEPROMWriting EepromWriting = new EEPROMWriting() {Busy = true};
            writing.Publish(EepromWriting);
            if (await EEPROMModel.E2Model.EnterTM())
            {
                EEPROMDictionary.SetupDefaultE2InductiveDictionary(StandAlone);
                if (EEPROMModel.E2Model.EnableEEPROMWrite())
                {
                    Success = await EEPROMModel.E2Model.E2Write(); 
                }
            }
            EepromWriting.Busy = false;
            writing.Publish(EepromWriting);
            if (Success) return true; else return false;
        }

        /// <summary>
        /// Same sequence as WriteDefaultInductive but fills the dictionary with the default PIR
        /// image.
        /// </summary>
        public async Task<bool> WriteDefaultPIR(bool StandAlone)
        {
            bool Success = false;
            var writing = EventAg.TheEventAggregator.GetEvent<PubSubEvent<EEPROMWriting>>();
            EEPROMWriting EepromWriting = new EEPROMWriting() { Busy = true };
            writing.Publish(EepromWriting);
            if (await EEPROMModel.E2Model.EnterTM())
            {
                EEPROMDictionary.SetupDefaultE2PIRDictionary(StandAlone);
                if (EEPROMModel.E2Model.EnableEEPROMWrite())
                {
                    Success = await EEPROMModel.E2Model.E2Write();
                }
            }
            EepromWriting.Busy = false;
            writing.Publish(EepromWriting);
            if (Success) return true; else return false;
        }

        /// <summary>
        /// Sets dictionary keys 0x00 and 0x02 by hand so that EnterStandAloneMode writes only these
        /// two pairs, with register 0x13 read after EnterTM and bit 1 cleared.
        /// </summary>
        public async Task<bool> EnterStandAlone()
        {
            bool Success = false;
            var writing = EventAg.TheEventAggregator.GetEvent<PubSubEvent<EEPROMWriting>>();
            EEPROMWriting EepromWriting = new EEPROMWriting() {Busy = true};
            writing.Publish(EepromWriting);
            if (await EEPROMModel.E2Model.EnterTM())
            {
                // The mask 0xFD clears bit 1, matching ReadFloatingGateStandalone.
                byte ReadyFlag = (byte)(DeviceDictionary.GetDevDict().I2CRead_8bitAddr(0x13, 1)[4] & 0xFD);
                EEPROMDictionary.SetByteAtAddress((byte)0x00, new EEPROMEntry { Address = 0x00, Value = 0x2B});
                EEPROMDictionary.SetByteAtAddress((byte)0x02, new EEPROMEntry { Address = 0x13, Value = ReadyFlag });
                if (EEPROMModel.E2Model.EnableEEPROMWrite())
                {
                    Success = await EEPROMModel.E2Model.EnterStandAloneMode();
                }
            }
            EepromWriting.Busy = false;
            writing.Publish(EepromWriting);
            if (Success) return true; else return false;
        }

        /// <summary>
        /// Loads the non-standalone PIR defaults, then ExitStandAloneMode replaces key 0x02 with
        /// the live register 0x13 value with bit 1 set before writing.
        /// </summary>
        public async Task<bool> ExitStandAlone()
        {
            var writing = EventAg.TheEventAggregator.GetEvent<PubSubEvent<EEPROMWriting>>();
            bool Success = false;
            EEPROMWriting EepromWriting = new EEPROMWriting() { Busy = true };
            writing.Publish(EepromWriting);
            if (await EEPROMModel.E2Model.EnterTM())
            {
                EEPROMDictionary.SetupDefaultE2PIRDictionary(false);
                if (EEPROMModel.E2Model.EnableEEPROMWrite())
                {
                    Success = await EEPROMModel.E2Model.ExitStandAloneMode();
                }
            }
            EepromWriting.Busy = false;
            writing.Publish(EepromWriting);
            if (Success) return true; else return false;
        }

        /// <summary>
        /// Reads the settings tree from the chip before publishing Busy, so that
        /// SetupCurrentE2Dictionary can build the image from the current state, then programs it
        /// with E2Write.
        /// </summary>
        public async Task<bool> WriteCurrentRAM()
        {
            bool Success = false;
            await TreeSettingsView.settings.ReadTreeFromChip();
            var writing = EventAg.TheEventAggregator.GetEvent<PubSubEvent<EEPROMWriting>>();
            EEPROMWriting EepromWriting = new EEPROMWriting() {Busy = true};
            writing.Publish(EepromWriting);
                // Busy is published only after the tree read completes, so a slow read is not
                // signalled as a write in progress.
                if (await EEPROMModel.E2Model.EnterTM())
                {
                    EEPROMDictionary.SetupCurrentE2Dictionary();
                    if (EEPROMModel.E2Model.EnableEEPROMWrite())
                    {
                        Success = await EEPROMModel.E2Model.E2Write();
                    }
                }
            EepromWriting.Busy = false;
            writing.Publish(EepromWriting);
            if (Success) return true; else return false;
        }
    }
}
