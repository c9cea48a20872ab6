/*
 * Exercises how a register byte's HexValue is unpacked into its bit-field settings and packed
 * back. CalculatePropertiesFromHexValue sets each PropertyModel by its TypeOfControl and its bit
 * range or bit list, and CalculateHexValueFromProperties rebuilds the byte, keeping bits that no
 * setting covers. Settings split over two bytes reach their partner byte through the static
 * ByteModel.FindByte hook, which these tests point at a local dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using CommonModule;
using Xunit;

namespace GenericGUI.Tests
{
    /// <summary>
    /// A register byte of the settings tree and its bit fields (CommonModule.ByteModel and
    /// PropertyModel): unpacking a byte read from the chip into the settings and packing them
    /// back before a write.
    /// </summary>
    public class TreeSettingsModuleByteModelTests
    {
        /// <summary>
        /// One option per bit pattern, all unselected: bits 1-2 give 1 &lt;&lt; 2 = 4 options, and
        /// the selected option's index is the field's value.
        /// </summary>
        private static PropertyModel Radio(int start, int end)
        {
            var radio = new PropertyModel { Name = "MODE", TypeOfControl = "TreeRadio", StartIndex = start, EndIndex = end };
            for (int i = 0; i < 1 << (end - start + 1); i++) radio.TreeRadioOptions.Add(false);
            return radio;
        }

        [Fact]
        public void ReadByteSetsItsSettingsAndEditedSettingsGiveTheByteToWrite()
        {
            var check = new PropertyModel { Name = "EN", TypeOfControl = "TreeCheck", Index = 0 };
            var radio = Radio(1, 2);
            var slider = new PropertyModel { Name = "LEVEL", TypeOfControl = "TreeSlider", StartIndex = 4, EndIndex = 7 };
            var register = new ByteModel { Name = "SETTINGS0", Properties = { check, radio, slider }, HexValue = 0xBD }; // 1011 1101

            // In 0xBD, bit 0 is 1, so the check is set. Bits 1-2 are 10b = 2, which selects option
            // 2. Bits 4-7 are 1011b = 0xB, which TreeHexValue shows as two upper-case digits.
            register.CalculatePropertiesFromHexValue();

            Assert.True(check.TreeCheck);
            Assert.Equal(new[] { false, false, true, false }, radio.TreeRadioOptions);
            Assert.Equal(0xB, slider.TreeSlider);
            Assert.Equal("0B", slider.TreeHexValue);

            check.TreeCheck = false;
            radio.TreeRadioOptions[2] = false;
            radio.TreeRadioOptions[1] = true;
            slider.TreeSlider = 3;
            // Check off leaves bit 0 clear. Option 1 puts 01b in bits 1-2 (0x02), slider 3 puts
            // 0011b in bits 4-7 (0x30), and bit 3 of the read 0xBD adds 0x08, giving 0x3A.
            register.CalculateHexValueFromProperties();

            // Bit 3 belongs to no setting and keeps its value.
            Assert.Equal(0x3A, register.HexValue); // 0011 1010
        }

        [Fact]
        public void SettingSpanningTwoBytesIsReadAndWrittenThroughBoth()
        {
            // The two halves share a Name and name each other's byte through OtherAddress. The _0
            // half maps value bits 0-7 to bits 0-7 of its byte, and the _1 half maps value bits
            // 8-11 to bits 0-3 of the other byte.
            var low = new PropertyModel { Name = "TIMEOUT", TypeOfControl = "MultiByteProperty_0", StartIndex = 0, EndIndex = 7, MultiByteStartIndex = 0, MultiByteEndIndex = 7, OtherAddress = "0x10_1" };
            var high = new PropertyModel { Name = "TIMEOUT", TypeOfControl = "MultiByteProperty_1", StartIndex = 0, EndIndex = 3, MultiByteStartIndex = 8, MultiByteEndIndex = 11, OtherAddress = "0x10_0" };
            var flag = new PropertyModel { Name = "FLAG", TypeOfControl = "TreeCheck", Index = 7 };
            var map = new Dictionary<string, ByteModel>
            {
                ["0x10_0"] = new ByteModel { Properties = { low }, HexValue = 0x34 },
                ["0x10_1"] = new ByteModel { Properties = { high, flag }, HexValue = 0x82 },
            };
            // FindByte is static, so this lookup stays in place for later tests until one of them
            // replaces it.
            ByteModel.FindByte = address => map[address];

            foreach (ByteModel register in map.Values) register.CalculatePropertiesFromHexValue();
            // Low byte 0x34 and the low nibble 2 of 0x82 combine into 0x234 on the _0 half. Bit 7
            // of 0x82 belongs to the check in the same byte.
            Assert.Equal(0x234, low.TreeSlider);
            Assert.True(flag.TreeCheck);

            low.TreeSlider = 0xABC;
            // 0xABC splits into 0xBC for the first byte and 0xA for bits 0-3 of the second byte,
            // whose bit 7 stays set by the check, giving 0x8A.
            foreach (ByteModel register in map.Values) register.CalculateHexValueFromProperties();
            Assert.Equal(0xBC, map["0x10_0"].HexValue);
            Assert.Equal(0x8A, map["0x10_1"].HexValue);
        }

        [Fact]
        public void BitListAndDiscreteValuesMapOptionsToTheirOwnBits()
        {
            // The listed bits form the value in order: bit 0 is value bit 0 and bit 5 is value bit
            // 1, hence four options.
            var listed = new PropertyModel { Name = "SEL", TypeOfControl = "TreeRadio", Indices = new List<int> { 0, 5 } };
            for (int i = 0; i < 4; i++) listed.TreeRadioOptions.Add(false);
            var discrete = new PropertyModel { Name = "RATE", TypeOfControl = "TreeRadioDiscrete", StartIndex = 1, EndIndex = 3, RadioDiscreteValues = new List<int> { 1, 4, 6 } };
            for (int i = 0; i < 3; i++) discrete.TreeRadioOptions.Add(false);
            var register = new ByteModel { Properties = { listed, discrete }, HexValue = 0x28 }; // bit 5 set, bits 1-3 = 4

            // 0x28 has bit 5 set and bit 0 clear, so the list's value is 2. Bits 1-3 hold 4, the
            // second entry of RadioDiscreteValues, so the discrete field gets option 1.
            register.CalculatePropertiesFromHexValue();
            Assert.Equal(2, listed.TreeRadioOptions.IndexOf(true));
            Assert.Equal(1, discrete.TreeRadioOptions.IndexOf(true));

            listed.SelectOptionForTest(1);
            discrete.SelectOptionForTest(2);
            // The list's option 1 sets bit 0 only. The discrete field's option 2 is the value 6,
            // shifted into bits 1-3 as 6 << 1 = 0x0C.
            register.CalculateHexValueFromProperties();
            Assert.Equal(0x0D, register.HexValue); // bit 0 set, bits 1-3 = 6
        }

        [Fact]
        public void DiscreteFieldValueWithoutOptionSelectsNoneAndKeepsItsBits()
        {
            var discrete = new PropertyModel { Name = "RATE", TypeOfControl = "TreeRadioDiscrete", StartIndex = 0, EndIndex = 2, RadioDiscreteValues = new List<int> { 1, 4 } };
            discrete.TreeRadioOptions.Add(true);
            discrete.TreeRadioOptions.Add(false);
            var register = new ByteModel { Properties = { discrete }, HexValue = 0x05 };

            // Bits 0-2 of 0x05 hold 5, which matches neither 1 nor 4, so the option selected
            // beforehand is cleared.
            register.CalculatePropertiesFromHexValue();
            Assert.DoesNotContain(true, discrete.TreeRadioOptions);

            // With nothing selected, packing leaves the field's bits as read, so 0x05 survives the
            // round trip.
            register.CalculateHexValueFromProperties();
            Assert.Equal(0x05, register.HexValue);
        }

        [Fact]
        public void DiscreteOptionsWithoutValuesAreOneBitEach()
        {
            // The tree builder's radio of discrete values: one option per bit of BitsIndex ("2-4", or a bit list).
            var range = new PropertyModel { Name = "CH", TypeOfControl = "TreeRadioDiscrete", StartIndex = 2, EndIndex = 4 };
            var listed = new PropertyModel { Name = "RX", TypeOfControl = "TreeRadioDiscrete", Indices = new List<int> { 0, 6 } };
            for (int i = 0; i < 3; i++) range.TreeRadioOptions.Add(false);
            for (int i = 0; i < 2; i++) listed.TreeRadioOptions.Add(false);
            // Without RadioDiscreteValues, option i of the range is bit 2 + i, and option i of the
            // list is its i-th listed bit. In 0x50, bit 4 gives range option 2 and bit 6 gives
            // list option 1.
            var register = new ByteModel { Properties = { range, listed }, HexValue = 0x50 }; // bits 4 and 6

            register.CalculatePropertiesFromHexValue();
            Assert.Equal(2, range.TreeRadioOptions.IndexOf(true));
            Assert.Equal(1, listed.TreeRadioOptions.IndexOf(true));

            range.SelectOptionForTest(0);
            listed.SelectOptionForTest(0);
            register.CalculateHexValueFromProperties();
            Assert.Equal(0x05, register.HexValue); // bits 2 and 0 alone

            register.HexValue = 0x18; // two bits of the range: no single option
            register.CalculatePropertiesFromHexValue();
            Assert.DoesNotContain(true, range.TreeRadioOptions);
        }

        [Fact]
        public void ComboOfDiscreteValuesAcrossTwoBytesWritesTheSelectedValue()
        {
            // A ten-bit field: the _0 half holds the options and their values in bits 0-7 here,
            // and the rest lives in bits 0-1 of the byte at OtherAddress.
            var combo = new PropertyModel { Name = "PERIOD", TypeOfControl = "MultiByteProperty_0_ComboBox_Discrete", StartIndex = 0, EndIndex = 7, MultiByteStartIndex = 0, MultiByteEndIndex = 7, RadioDiscreteValues = new List<int> { 0x010, 0x120, 0x3FF }, OtherAddress = "0x20_1" };
            for (int i = 0; i < 3; i++) combo.TreeRadioOptions.Add(false);
            var high = new PropertyModel { Name = "PERIOD", TypeOfControl = "MultiByteProperty_1", StartIndex = 0, EndIndex = 1, MultiByteStartIndex = 8, MultiByteEndIndex = 9, OtherAddress = "0x20_0" };
            var map = new Dictionary<string, ByteModel>
            {
                ["0x20_0"] = new ByteModel { Properties = { combo }, HexValue = 0x20 },
                ["0x20_1"] = new ByteModel { Properties = { high }, HexValue = 0x01 },
            };
            ByteModel.FindByte = address => map[address];

            // 0x20 plus bits 0-1 of 0x01 give 0x120, the second listed value, so option 1 is
            // selected.
            foreach (ByteModel register in map.Values) register.CalculatePropertiesFromHexValue();
            Assert.Equal(1, combo.TreeRadioOptions.IndexOf(true));

            combo.SelectOptionForTest(2);
            // The second byte is packed first: it must take the newly selected value, not the last read one.
            foreach (ByteModel register in map.Values.Reverse()) register.CalculateHexValueFromProperties();
            // 0x3FF splits into 0xFF here and 3 in bits 0-1 of the second byte, which is 0x03.
            Assert.Equal(0xFF, map["0x20_0"].HexValue);
            Assert.Equal(0x03, map["0x20_1"].HexValue);
        }
    }

    internal static class PropertyModelTestExtensions
    {
        /// <summary>Selects one option as a bound radio group or combo box does.</summary>
        public static void SelectOptionForTest(this PropertyModel property, int index)
        {
            // Only the indexed option becomes true and every other becomes false; an index outside
            // the list leaves none selected.
            for (int i = 0; i < property.TreeRadioOptions.Count; i++) property.TreeRadioOptions[i] = i == index;
        }
    }
}
