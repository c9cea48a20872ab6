/*
 * Builds and holds a single shared, ordered table of configuration bytes, each stored as an
 * EEPROMEntry that pairs a target Address with a Value. The table is a static SortedDictionary
 * keyed by an even slot number from 0 to 86, so enumerating it yields entries in slot order, not
 * in Address order. Three setup methods clear the table and refill it: two from fixed default
 * values for a PIR or an inductive configuration, and one from the current values in
 * TreeSettingsView.settings. GetByteAtAddress and SetByteAtAddress are the lookup and upsert paths
 * the setup methods share, and every setup call replaces whatever the previous one left.
 */
using EEPROMModel;
using System.Collections.Generic;

namespace EEPROMModule
{
    /// <summary>
    /// One table row: the Address the byte belongs to and the byte Value. Both are plain settable
    /// properties, so an entry stored in the dictionary can be changed in place by anyone holding
    /// the reference.
    /// </summary>
    public class EEPROMEntry
    {
        public EEPROMEntry()
        {

        }

        /// <summary>
        /// Not the dictionary key. In the PIR defaults, for example, slot 16 holds Address 125 with
        /// Value 0x14. Addresses used here run from 0 to 252, so all fit in a byte.
        /// </summary>
        public byte Address { get; set; }
        /// <summary>
        /// Always a full byte, 0x00 to 0xFF. Both the fixed defaults and the settings fields are
        /// assigned directly, so each source must already be a byte.
        /// </summary>
        public byte Value { get; set; }
    }

    /// <summary>
    /// All members are static, so the table is one process-wide instance. A setup call from any
    /// caller replaces the data every other caller sees.
    /// </summary>
    public class EEPROMDictionary
    {
        /// <summary>
        /// Keys are slot numbers equal to twice an entry's position in the layout: slot 0 is the
        /// first entry, slot 38 the twentieth, and slot 86 the forty-fourth and last.
        /// SortedDictionary keeps the keys ascending, so iteration follows the layout order
        /// regardless of insertion order.
        /// </summary>
        public static SortedDictionary<byte, EEPROMEntry> E2Dictionary = new SortedDictionary<byte, EEPROMEntry>();

        public static int counter = 0;

        /// <summary>
        /// Looks up by slot key, not by EEPROMEntry.Address. After either default setup,
        /// GetByteAtAddress(2) returns the entry whose Address is 19. The same object stored in the
        /// table is returned, so changing its Value changes the table.
        /// </summary>
        public static EEPROMEntry GetByteAtAddress(byte address)
        {
            EEPROMEntry E2;
            // TryGetValue does the lookup once and reports whether the key was found, without
            // throwing when it is absent.
            if (E2Dictionary.TryGetValue(address, out E2))
            {
                return E2;
            }
            // A missing slot yields null rather than an exception, so callers must check. After
            // SetupCurrentE2Dictionary with neither mode flag set, slots 48 to 62 are absent and
            // return null here.
            return null;
        }

        /// <summary>
        /// Inserts or replaces the entry at the given slot key. The entry reference itself is
        /// stored, not a copy. The key is independent of eepromEntry.Address, so a mismatch between
        /// them is not detected.
        /// </summary>
        public static void SetByteAtAddress(byte E2address, EEPROMEntry eepromEntry)
        {
            // Add throws ArgumentException on a key that already exists, so an existing slot is
            // overwritten through the indexer instead. Repeated writes to one slot keep the last
            // entry.
            if (E2Dictionary.ContainsKey(E2address))
            {
                E2Dictionary[E2address] = eepromEntry;
            }
            else
            {
                E2Dictionary.Add(E2address, eepromEntry);
            }
        }

        /// <summary>
        /// Fills all 44 slots, 0 to 86, with the PIR default layout. Only slot 2 depends on input:
        /// StandAlone selects which E2Model read supplies its value.
        /// </summary>
        public static void SetupDefaultE2PIRDictionary(bool StandAlone)
        {
            // Clears first so the result contains only this layout, with no slots left over from
            // an earlier setup or from direct SetByteAtAddress calls.
            E2Dictionary.Clear();
            // Slot 0, Address 0, Value 0x2B is the same in all three setup methods.
            SetByteAtAddress(0, new EEPROMEntry { Address = 0, Value = 0x2B });                    //InterfaceVersion (STARTING POINT )

            // The flag picks ReadFloatingGateStandalone when true and ReadFloatingGateStreaming
            // when false. Either way the returned byte is stored at slot 2 with Address 19.
            if (StandAlone)
                SetByteAtAddress(2, new EEPROMEntry { Address = 19, Value = E2Model.ReadFloatingGateStandalone() });   //GlobalADS;
            else
                SetByteAtAddress(2, new EEPROMEntry { Address = 19, Value = E2Model.ReadFloatingGateStreaming() });    //GlobalADS;

            // In the PIR defaults, all three compensation bytes and, below, all three multiplier
            // bytes are 0. The inductive defaults set CH0 and CH2 to non-zero values and leave CH1
            // at 0.
            SetByteAtAddress(4, new EEPROMEntry { Address = 232, Value = 0 });                     //CompensationByte CH0
            SetByteAtAddress(6, new EEPROMEntry { Address = 233, Value = 0 });                     //CompensationByte CH1
            SetByteAtAddress(8, new EEPROMEntry { Address = 234, Value = 0 });                     //CompensationByte CH2

            SetByteAtAddress(10, new EEPROMEntry { Address = 240, Value = 0 });                    //MultipliersByte CH0
            SetByteAtAddress(12, new EEPROMEntry { Address = 241, Value = 0 });                    //MultipliersByte CH1
            SetByteAtAddress(14, new EEPROMEntry { Address = 242, Value = 0 });                    //MultipliersByte CH2

            // The CH0 and CH1 values, 0x14 and 0x20, match the inductive defaults. CH2 differs:
            // 0x0F here against 0x0A there.
            SetByteAtAddress(16, new EEPROMEntry { Address = 125, Value = 0x14 });                 //ATIThresholdByte CH0
            SetByteAtAddress(18, new EEPROMEntry { Address = 126, Value = 0x20 });                //ATIThresholdByte CH1
            SetByteAtAddress(20, new EEPROMEntry { Address = 127, Value = 0x0F });                 //ATIThresholdByte CH2 

            SetByteAtAddress(22, new EEPROMEntry { Address = 243, Value = 0x01 });                 //ProxFusionSettings0_0
            SetByteAtAddress(24, new EEPROMEntry { Address = 244, Value = 0x92 });                 //ProxFusionSettings0_1
            SetByteAtAddress(26, new EEPROMEntry { Address = 245, Value = 0x00 });                 //ProxFusionSettings0_2
            SetByteAtAddress(28, new EEPROMEntry { Address = 246, Value = 0x63 });                 //ProxFusionSettings1
            SetByteAtAddress(30, new EEPROMEntry { Address = 247, Value = 0x8A });                 //ProxFusionSettings2_Touch
            SetByteAtAddress(32, new EEPROMEntry { Address = 248, Value = 0x59 });                 //ProxFusionSettings2_PIR
            SetByteAtAddress(34, new EEPROMEntry { Address = 249, Value = 0x60 });                 //ProxFusionSettings2_Inductive
            SetByteAtAddress(36, new EEPROMEntry { Address = 250, Value = 0x05 });                 //ProxFusionSettings3

            SetByteAtAddress(38, new EEPROMEntry { Address = 152, Value = 0x0A });                 //ProxThresholdCH0Byte
            SetByteAtAddress(40, new EEPROMEntry { Address = 153, Value = 0x30 });                 //TouchThresholdCH0Byte
            SetByteAtAddress(42, new EEPROMEntry { Address = 154, Value = 0x01 });                 //StableThresholdCH0Byte
            SetByteAtAddress(44, new EEPROMEntry { Address = 251, Value = 0x10 });                 //ProxHaltTimeByte
            SetByteAtAddress(46, new EEPROMEntry { Address = 252, Value = 0x0A });                 //TouchHaltTimeByte
            // Slots 48 to 60 carry the PIR values 0x4B, 0x01, 0x01, 0x10, 0x23, 0x00 and 0x10.
            // SetupCurrentE2Dictionary writes these same constants into those slots when
            // InductiveMode is set.
            SetByteAtAddress(48, new EEPROMEntry { Address = 200, Value = 0x4B });                 //PIRSettings
            SetByteAtAddress(50, new EEPROMEntry { Address = 201, Value = 0x01 });                 //PIREnterEventThresholdByte
            SetByteAtAddress(52, new EEPROMEntry { Address = 202, Value = 0x01 });                 //PIRExitEventThresholdByte
            SetByteAtAddress(54, new EEPROMEntry { Address = 95, Value = 0x10 });                  //PIRThresholdScaleFactorByte
            SetByteAtAddress(56, new EEPROMEntry { Address = 190, Value = 0x23 });                 //ATIHaltTimeOutPIR
            SetByteAtAddress(58, new EEPROMEntry { Address = 191, Value = 0x00 });                 //BlockTimeOutPIR
            SetByteAtAddress(60, new EEPROMEntry { Address = 188, Value = 0x10 });                 //StabiliseTimeOutPIR
            // ActiveChannelSetting is 0x83 here and 0x05 in the inductive defaults. In the current
            // layout it comes from settings.ActiveChannels, but only when one of the two mode
            // flags is set.
            SetByteAtAddress(62, new EEPROMEntry { Address = 28, Value = 0x83 });                  //ActiveChannelSetting
            SetByteAtAddress(64, new EEPROMEntry { Address = 23, Value = 0x44 });                  //SystemSettings0
            SetByteAtAddress(66, new EEPROMEntry { Address = 24, Value = 0x80 });                  //SystemSettings1
            SetByteAtAddress(68, new EEPROMEntry { Address = 22, Value = 0x00 });                  //ActiveSamplePeriodAdjustment
            SetByteAtAddress(70, new EEPROMEntry { Address = 203, Value = 0x04 });                 //SamplePeriod
            SetByteAtAddress(72, new EEPROMEntry { Address = 87, Value = 0x06 });                  //I2CTimeOutByte
            SetByteAtAddress(74, new EEPROMEntry { Address = 187, Value = 0x00 });                 //LightTimeOutByte
            SetByteAtAddress(76, new EEPROMEntry { Address = 189, Value = 0x01 });                 //PIRTriggerTimeOut

            // PWMDutyCycle defaults to 0xFF here and 0x43 in the inductive layout. The four metal
            // thresholds that follow, 0x06, 0x04, 0x04 and 0x06, are the same in both default
            // layouts.
            SetByteAtAddress(78, new EEPROMEntry { Address = 223, Value = 0xFF });                 //PWMDutyCycle
            SetByteAtAddress(80, new EEPROMEntry { Address = 168, Value = 0x06 });                 //MetalEnterNMThresholdByte
            SetByteAtAddress(82, new EEPROMEntry { Address = 169, Value = 0x04 });                 //MetalEnterMThresholdByte
            SetByteAtAddress(84, new EEPROMEntry { Address = 170, Value = 0x04 });                 //MetalExitNMThresholdByte
            SetByteAtAddress(86, new EEPROMEntry { Address = 171, Value = 0x06 });                 //MetalExitMThresholdByte
        }

        /// <summary>
        /// Same 44-slot layout and the same key-to-Address pairing as the PIR defaults, with
        /// inductive values. StandAlone again selects only the slot 2 source.
        /// </summary>
        public static void SetupDefaultE2InductiveDictionary(bool StandAlone)
        {
            // Clearing makes this method's result independent of any layout that was loaded before
            // it.
            E2Dictionary.Clear();
            SetByteAtAddress(0, new EEPROMEntry { Address = 0, Value = 0x2B });                    //InterfaceVersion (STARTING POINT )

            // Same branch as in the PIR defaults. The method name does not change which E2Model
            // read each flag value selects.
            if (StandAlone)
                SetByteAtAddress(2, new EEPROMEntry { Address = 19, Value = E2Model.ReadFloatingGateStandalone() });   //GlobalADS;
            else
                SetByteAtAddress(2, new EEPROMEntry { Address = 19, Value = E2Model.ReadFloatingGateStreaming() });    //GlobalADS;

            // Compensation 0x94 and 0xC8 for CH0 and CH2, paired with multipliers 0x17 and 0x09
            // below. CH1 stays at 0 in both groups.
            SetByteAtAddress(4, new EEPROMEntry { Address = 232, Value = 0x94 });                  //CompensationByte CH0
            SetByteAtAddress(6, new EEPROMEntry { Address = 233, Value = 0x00 });                  //CompensationByte CH1
            SetByteAtAddress(8, new EEPROMEntry { Address = 234, Value = 0xC8 });                  //CompensationByte CH2

            SetByteAtAddress(10, new EEPROMEntry { Address = 240, Value = 0x17 });                 //MultipliersByte CH0
            SetByteAtAddress(12, new EEPROMEntry { Address = 241, Value = 0x00 });                 //MultipliersByte CH1
            SetByteAtAddress(14, new EEPROMEntry { Address = 242, Value = 0x09 });                 //MultipliersByte CH2

            SetByteAtAddress(16, new EEPROMEntry { Address = 125, Value = 0x14 });                 //ATIThresholdByte CH0
            SetByteAtAddress(18, new EEPROMEntry { Address = 126, Value = 0x20 });                 //ATIThresholdByte CH1
            SetByteAtAddress(20, new EEPROMEntry { Address = 127, Value = 0x0A });                 //ATIThresholdByte CH2

            // ProxFusionSettings0_0 through ProxFusionSettings3 differ from the PIR defaults in
            // every slot except 24 and 30, which hold 0x92 and 0x8A in both layouts.
            SetByteAtAddress(22, new EEPROMEntry { Address = 243, Value = 0x02 });                 //ProxFusionSettings0_0
            SetByteAtAddress(24, new EEPROMEntry { Address = 244, Value = 0x92 });                 //ProxFusionSettings0_1
            SetByteAtAddress(26, new EEPROMEntry { Address = 245, Value = 0x29 });                 //ProxFusionSettings0_2
            SetByteAtAddress(28, new EEPROMEntry { Address = 246, Value = 0x5B });                 //ProxFusionSettings1
            SetByteAtAddress(30, new EEPROMEntry { Address = 247, Value = 0x8A });                 //ProxFusionSettings2_Touch
            SetByteAtAddress(32, new EEPROMEntry { Address = 248, Value = 0xD0 });                 //ProxFusionSettings2_PIR
            SetByteAtAddress(34, new EEPROMEntry { Address = 249, Value = 0x90 });                 //ProxFusionSettings2_Inductive
            SetByteAtAddress(36, new EEPROMEntry { Address = 250, Value = 0x25 });                 //ProxFusionSettings3

            SetByteAtAddress(38, new EEPROMEntry { Address = 152, Value = 0x04 });                 //ProxThresholdCH0Byte
            SetByteAtAddress(40, new EEPROMEntry { Address = 153, Value = 0x30 });                 //TouchThresholdCH0Byte
            SetByteAtAddress(42, new EEPROMEntry { Address = 154, Value = 0x00 });                 //StableThresholdCH0Byte
            SetByteAtAddress(44, new EEPROMEntry { Address = 251, Value = 0x10 });                 //ProxHaltTimeByte
            SetByteAtAddress(46, new EEPROMEntry { Address = 252, Value = 0xA6 });                 //TouchHaltTimeByte
            // In this layout the PIR slots 48 to 60 are 0x0A followed by six zeros. This differs
            // from the PIR defaults and from the constants SetupCurrentE2Dictionary uses under
            // InductiveMode.
            SetByteAtAddress(48, new EEPROMEntry { Address = 200, Value = 0x0A });                 //PIRSettings
            SetByteAtAddress(50, new EEPROMEntry { Address = 201, Value = 0x00 });                 //PIREnterEventThresholdByte
            SetByteAtAddress(52, new EEPROMEntry { Address = 202, Value = 0x00 });                 //PIRExitEventThresholdByte
            SetByteAtAddress(54, new EEPROMEntry { Address = 95, Value = 0x00 });                  //PIRThresholdScaleFactorByte
            SetByteAtAddress(56, new EEPROMEntry { Address = 190, Value = 0x00 });                 //ATIHaltTimeOutPIR
            SetByteAtAddress(58, new EEPROMEntry { Address = 191, Value = 0x00 });                 //BlockTimeOutPIR
            SetByteAtAddress(60, new EEPROMEntry { Address = 188, Value = 0x00 });                 //StabiliseTimeOutPIR
            // 0x05 here, compared with 0x83 in the PIR defaults.
            SetByteAtAddress(62, new EEPROMEntry { Address = 28, Value = 0x05 });                  //ActiveChannelSetting
            SetByteAtAddress(64, new EEPROMEntry { Address = 23, Value = 0x44 });                  //SystemSettings0
            SetByteAtAddress(66, new EEPROMEntry { Address = 24, Value = 0x00 });                  //SystemSettings1
            SetByteAtAddress(68, new EEPROMEntry { Address = 22, Value = 0x00 });                  //ActiveSamplePeriodAdjustment
            SetByteAtAddress(70, new EEPROMEntry { Address = 203, Value = 0x04 });                 //SamplePeriod
            SetByteAtAddress(72, new EEPROMEntry { Address = 87, Value = 0x06 });                  //I2CTimeOutByte
            SetByteAtAddress(74, new EEPROMEntry { Address = 187, Value = 0x20 });                 //LightTimeOutByte
            SetByteAtAddress(76, new EEPROMEntry { Address = 189, Value = 0x01 });                 //PIRTriggerTimeOut

            // PWMDutyCycle 0x43 and LightTimeOutByte 0x20, set above, are the only values in slots
            // 72 to 86 that differ from the PIR defaults.
            SetByteAtAddress(78, new EEPROMEntry { Address = 223, Value = 0x43 });                 //PWMDutyCycle
            SetByteAtAddress(80, new EEPROMEntry { Address = 168, Value = 0x06 });                 //MetalEnterNMThresholdByte
            SetByteAtAddress(82, new EEPROMEntry { Address = 169, Value = 0x04 });                 //MetalEnterMThresholdByte
            SetByteAtAddress(84, new EEPROMEntry { Address = 170, Value = 0x04 });                 //MetalExitNMThresholdByte
            SetByteAtAddress(86, new EEPROMEntry { Address = 171, Value = 0x06 });                 //MetalExitMThresholdByte
        }

        /// <summary>
        /// Rebuilds the table from the current TreeSettingsView.settings values, using the same
        /// slot keys and Addresses as the default layouts. Slot 2 always uses the streaming read,
        /// since the method takes no StandAlone flag. Slots 48 to 62 depend on the two mode flags.
        /// </summary>
        public static void SetupCurrentE2Dictionary()
        {
            // Clearing matters most here: slots 48 to 62 are written only under a mode flag, so
            // without the clear a previous layout's values would remain in them when neither flag
            // is set.
            E2Dictionary.Clear();
            SetByteAtAddress(0, new EEPROMEntry { Address = 0, Value = 0x2B });                    //InterfaceVersion (STARTING POINT )

            // Unlike the default setups there is no branch, so the standalone read is never used
            // on this path.
            SetByteAtAddress(2, new EEPROMEntry { Address = 19, Value = E2Model.ReadFloatingGateStreaming() });    //GlobalADS;

            // Every value in this method is read from the static TreeSettingsView.settings object
            // at the moment of the call. Later edits to the settings do not reach the table until
            // this method runs again.
            SetByteAtAddress(4, new EEPROMEntry { Address = 232, Value = TreeSettingsModule.Views.TreeSettingsView.settings.CompensationByte_CH0 });                  //CompensationByte CH0
            SetByteAtAddress(6, new EEPROMEntry { Address = 233, Value = TreeSettingsModule.Views.TreeSettingsView.settings.CompensationByte_CH1 });                  //CompensationByte CH1
            SetByteAtAddress(8, new EEPROMEntry { Address = 234, Value = TreeSettingsModule.Views.TreeSettingsView.settings.CompensationByte_CH2 });                  //CompensationByte CH2

            SetByteAtAddress(10, new EEPROMEntry { Address = 240, Value = TreeSettingsModule.Views.TreeSettingsView.settings.MultipliersByte_CH0 });                 //MultipliersByte CH0
            SetByteAtAddress(12, new EEPROMEntry { Address = 241, Value = TreeSettingsModule.Views.TreeSettingsView.settings.MultipliersByte_CH1 });                 //MultipliersByte CH1
            SetByteAtAddress(14, new EEPROMEntry { Address = 242, Value = TreeSettingsModule.Views.TreeSettingsView.settings.MultipliersByte_CH2 });                 //MultipliersByte CH2

            SetByteAtAddress(16, new EEPROMEntry { Address = 125, Value = TreeSettingsModule.Views.TreeSettingsView.settings.ATIThresholdByte_CH0 });                 //ATIThresholdByte CH0
            SetByteAtAddress(18, new EEPROMEntry { Address = 126, Value = TreeSettingsModule.Views.TreeSettingsView.settings.ATIThresholdByte_CH1 });                 //ATIThresholdByte CH1
            SetByteAtAddress(20, new EEPROMEntry { Address = 127, Value = TreeSettingsModule.Views.TreeSettingsView.settings.ATIThresholdByte_CH2 });                 //ATIThresholdByte CH2 

            SetByteAtAddress(22, new EEPROMEntry { Address = 243, Value = TreeSettingsModule.Views.TreeSettingsView.settings.ProxFusionSettings0_0 });                 //ProxFusionSettings0_0
            SetByteAtAddress(24, new EEPROMEntry { Address = 244, Value = TreeSettingsModule.Views.TreeSettingsView.settings.ProxFusionSettings0_1 });                 //ProxFusionSettings0_1
            SetByteAtAddress(26, new EEPROMEntry { Address = 245, Value = TreeSettingsModule.Views.TreeSettingsView.settings.ProxFusionSettings0_2 });                 //ProxFusionSettings0_2
            SetByteAtAddress(28, new EEPROMEntry { Address = 246, Value = TreeSettingsModule.Views.TreeSettingsView.settings.ProxFusionSettings1 });                 //ProxFusionSettings1
            SetByteAtAddress(30, new EEPROMEntry { Address = 247, Value = TreeSettingsModule.Views.TreeSettingsView.settings.ProxFusionSettings2_TOUCH });                 //ProxFusionSettings2_Touch
            SetByteAtAddress(32, new EEPROMEntry { Address = 248, Value = TreeSettingsModule.Views.TreeSettingsView.settings.ProxFusionSettings2_PIR });                 //ProxFusionSettings2_PIR
            SetByteAtAddress(34, new EEPROMEntry { Address = 249, Value = TreeSettingsModule.Views.TreeSettingsView.settings.ProxFusionSettings2_INDUCTIVE });                 //ProxFusionSettings2_Inductive
            SetByteAtAddress(36, new EEPROMEntry { Address = 250, Value = TreeSettingsModule.Views.TreeSettingsView.settings.ProxFusionSettings3 });                 //ProxFusionSettings3

            SetByteAtAddress(38, new EEPROMEntry { Address = 152, Value = TreeSettingsModule.Views.TreeSettingsView.settings.ProxThresholdCH0Byte });                 //ProxThresholdCH0Byte
            SetByteAtAddress(40, new EEPROMEntry { Address = 153, Value = TreeSettingsModule.Views.TreeSettingsView.settings.TouchThresholdCH0Byte });                 //TouchThresholdCH0Byte
            SetByteAtAddress(42, new EEPROMEntry { Address = 154, Value = TreeSettingsModule.Views.TreeSettingsView.settings.StableThresholdCH0Byte });                 //StableThresholdCH0Byte
            SetByteAtAddress(44, new EEPROMEntry { Address = 251, Value = TreeSettingsModule.Views.TreeSettingsView.settings.ProxHaltTimeByte });                 //ProxHaltTimeByte
            SetByteAtAddress(46, new EEPROMEntry { Address = 252, Value = TreeSettingsModule.Views.TreeSettingsView.settings.TouchHaltTimeByte });                 //TouchHaltTimeByte
            // When PIRTouchMode is true, slots 48 to 62 take their values from settings. When it
            // is false and InductiveMode is also false, those eight slots are left empty, giving
            // 36 entries in all.
            if (TreeSettingsModule.Views.TreeSettingsView.settings.PIRTouchMode)
            {
                SetByteAtAddress(48, new EEPROMEntry { Address = 200, Value = TreeSettingsModule.Views.TreeSettingsView.settings.PIRSettings });                 //PIRSettings
                SetByteAtAddress(50, new EEPROMEntry { Address = 201, Value = TreeSettingsModule.Views.TreeSettingsView.settings.PIREnterEventThresholdByte });                 //PIREnterEventThresholdByte
                SetByteAtAddress(52, new EEPROMEntry { Address = 202, Value = TreeSettingsModule.Views.TreeSettingsView.settings.PIRExitEventThresholdByte });                 //PIRExitEventThresholdByte
                SetByteAtAddress(54, new EEPROMEntry { Address = 95, Value = TreeSettingsModule.Views.TreeSettingsView.settings.PIRThresholdScaleFactorByte });                  //PIRThresholdScaleFactorByte
                SetByteAtAddress(56, new EEPROMEntry { Address = 190, Value = TreeSettingsModule.Views.TreeSettingsView.settings.ATIHaltTimeOutPIRByte });                 //ATIHaltTimeOutPIR
                SetByteAtAddress(58, new EEPROMEntry { Address = 191, Value = TreeSettingsModule.Views.TreeSettingsView.settings.BlockTimeOutPIRByte });                 //BlockTimeOutPIR
                SetByteAtAddress(60, new EEPROMEntry { Address = 188, Value = TreeSettingsModule.Views.TreeSettingsView.settings.StabiliseTimeOutPIRByte });                 //StabiliseTimeOutPIR
                // ActiveChannelSetting is written in both mode branches from the same settings
                // field, so slot 62 is populated whenever either flag is true.
                SetByteAtAddress(62, new EEPROMEntry { Address = 28, Value = TreeSettingsModule.Views.TreeSettingsView.settings.ActiveChannels });                  //ActiveChannelSetting
            }
            // Checked after the PIR branch, not as an else. If both flags are true, this branch's
            // writes replace the settings values just stored in slots 48 to 60 with the fixed PIR
            // default constants.
            if (TreeSettingsModule.Views.TreeSettingsView.settings.InductiveMode)
            {
                // Slots 48 to 60 use fixed values equal to the PIR defaults, not settings fields.
                // Only slot 62 below reads from settings in this branch.
                SetByteAtAddress(48, new EEPROMEntry { Address = 200, Value = 0x4B });                 //PIRSettings
                SetByteAtAddress(50, new EEPROMEntry { Address = 201, Value = 0x01 });                 //PIREnterEventThresholdByte
                SetByteAtAddress(52, new EEPROMEntry { Address = 202, Value = 0x01 });                 //PIRExitEventThresholdByte
                SetByteAtAddress(54, new EEPROMEntry { Address = 95, Value = 0x10 });                  //PIRThresholdScaleFactorByte
                SetByteAtAddress(56, new EEPROMEntry { Address = 190, Value = 0x23 });                 //ATIHaltTimeOutPIR
                SetByteAtAddress(58, new EEPROMEntry { Address = 191, Value = 0x00 });                 //BlockTimeOutPIR
                SetByteAtAddress(60, new EEPROMEntry { Address = 188, Value = 0x10 });                 //StabiliseTimeOutPIR
                SetByteAtAddress(62, new EEPROMEntry { Address = 28, Value = TreeSettingsModule.Views.TreeSettingsView.settings.ActiveChannels });                  //ActiveChannelSetting   
            }

            // Slots 64 to 86 are written unconditionally from settings, whatever the mode flags.
            // SetupCurrentE2Dictionary therefore fills them every time, while slots 48 to 62
            // depend on the mode.
            SetByteAtAddress(64, new EEPROMEntry { Address = 23, Value = TreeSettingsModule.Views.TreeSettingsView.settings.SystemSettings0 });                  //SystemSettings0
            SetByteAtAddress(66, new EEPROMEntry { Address = 24, Value = TreeSettingsModule.Views.TreeSettingsView.settings.SystemSettings1 });                  //SystemSettings1
            SetByteAtAddress(68, new EEPROMEntry { Address = 22, Value = TreeSettingsModule.Views.TreeSettingsView.settings.ActiveSamplePeriodAdjustmentByte });                  //ActiveSamplePeriodAdjustment
            SetByteAtAddress(70, new EEPROMEntry { Address = 203, Value = TreeSettingsModule.Views.TreeSettingsView.settings.SamplePeriodByte });                 //SamplePeriod
            SetByteAtAddress(72, new EEPROMEntry { Address = 87, Value = TreeSettingsModule.Views.TreeSettingsView.settings.I2CTimeOutByte });                  //I2CTimeOutByte
            SetByteAtAddress(74, new EEPROMEntry { Address = 187, Value = TreeSettingsModule.Views.TreeSettingsView.settings.LightTimeOutByte });                 //LightTimeOutByte
            // PIRTriggerTimeOutByte is copied even when PIRTouchMode is false, because it sits
            // outside the mode-dependent slot range.
            SetByteAtAddress(76, new EEPROMEntry { Address = 189, Value = TreeSettingsModule.Views.TreeSettingsView.settings.PIRTriggerTimeOutByte });                 //PIRTriggerTimeOut

            // The final five slots, 78 to 86, close the layout. The last key, 86, matches the last
            // key of both default layouts, so a full table from any of the three setups ends at
            // the same slot.
            SetByteAtAddress(78, new EEPROMEntry { Address = 223, Value = TreeSettingsModule.Views.TreeSettingsView.settings.PWMDutyCycleByte });                 //PWMDutyCycle
            SetByteAtAddress(80, new EEPROMEntry { Address = 168, Value = TreeSettingsModule.Views.TreeSettingsView.settings.MetalEnterNMThresholdByte });                 //MetalEnterNMThresholdByte
            SetByteAtAddress(82, new EEPROMEntry { Address = 169, Value = TreeSettingsModule.Views.TreeSettingsView.settings.MetalEnterMThresholdByte });                 //MetalEnterMThresholdByte
            SetByteAtAddress(84, new EEPROMEntry { Address = 170, Value = TreeSettingsModule.Views.TreeSettingsView.settings.MetalExitNMThresholdByte });                 //MetalExitNMThresholdByte
            SetByteAtAddress(86, new EEPROMEntry { Address = 171, Value = TreeSettingsModule.Views.TreeSettingsView.settings.MetalExitMThresholdByte });                 //MetalExitMThresholdByte
        }
    }
}
