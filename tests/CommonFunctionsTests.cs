/*
 * Tests pin down the CommonFunctions helpers behind chip register access: setting, clearing and
 * testing single bits, rendering a value as two's-complement text, the largest unsigned value for
 * a bit width, and turning streamed bytes into integers. Bytes are chosen by an index or range
 * into the frame, with signedness and endianness passed as text, and bit fields are cut from them.
 */
using System;
using System.Collections.Generic;
using CommonModule;
using Xunit;

namespace GenericGUI.Tests
{
    /// <summary>
    /// The register and bit rules that reading and writing a chip's settings rest on.
    /// </summary>
    public class CommonFunctionsTests
    {
        [Fact]
        public void SingleBitsAreSetClearedAndTestedInsideTheByteOnly()
        {
            // Index 7 is the byte's top bit, so 0x01 becomes 0x81.
            Assert.Equal(0b1000_0001, CommonFunctions.SetBit(0b0000_0001, 7));
            Assert.Equal(0b0000_0001, CommonFunctions.ClearBit(0b1000_0001, 7));
            Assert.True(CommonFunctions.IsBitSet(0b0000_0100, 2));
            Assert.False(CommonFunctions.IsBitSet(0b0000_0100, 3));
            // An index past bit 7 falls outside the byte.
            Assert.Equal(0x5A, CommonFunctions.SetBit(0x5A, 8));
            Assert.Equal(0x5A, CommonFunctions.ClearBit(0x5A, 8));
        }

        [Fact]
        public void TwosComplementReadsTheTopBitOfTheWidthAsSign()
        {
            Assert.Equal("-2", CommonFunctions.GetTwosComplement(0xFE, 8));
            Assert.Equal("127", CommonFunctions.GetTwosComplement(0x7F, 8));
            // At width 32, int.MinValue is already negative and is returned unchanged.
            Assert.Equal(int.MinValue.ToString(), CommonFunctions.GetTwosComplement(int.MinValue, 32));
        }

        [Fact]
        public void FindMaxFromAmountOfBitsGivesTheLargestUnsignedValue()
        {
            Assert.Equal(255, CommonFunctions.FindMaxFromAmountOfBits(8));
            Assert.Equal(1, CommonFunctions.FindMaxFromAmountOfBits(1));
            // A width of zero or below gives 0.
            Assert.Equal(0, CommonFunctions.FindMaxFromAmountOfBits(0));
            Assert.Equal(0, CommonFunctions.FindMaxFromAmountOfBits(-3));
            Assert.Equal(int.MaxValue, CommonFunctions.FindMaxFromAmountOfBits(31));
            // Widths of 31 and above are capped at int.MaxValue.
            Assert.Equal(int.MaxValue, CommonFunctions.FindMaxFromAmountOfBits(40));
        }

        [Fact]
        public void StreamedBytesCombineByEndianAndSignExtend()
        {
            // Byte 0 (0xAA) is never selected: indices are absolute positions in the frame.
            var values = new List<byte> { 0xAA, 0x34, 0x12, 0x80, 0xFF, 0xFF };
            // Little-endian puts byte 1 (0x34) low and byte 2 (0x12) high; big-endian swaps them
            // to give 0x3412.
            Assert.Equal(0x1234, CommonFunctions.CalculateValueFromBytes(values, "1-2", "false", "little"));
            Assert.Equal(0x3412, CommonFunctions.CalculateValueFromBytes(values, "1-2", "false", "big"));
            // 0x80 has its top bit set, so as a signed byte it is -128, and unsigned it is 128.
            Assert.Equal(-128, CommonFunctions.CalculateValueFromBytes(values, "3", "true", "little"));
            Assert.Equal(128, CommonFunctions.CalculateValueFromBytes(values, "3", "false", "little"));
            // "TRUE" and "Big" match regardless of case, and signed 0xFFFF is -1.
            Assert.Equal(-1, CommonFunctions.CalculateValueFromBytes(values, "4-5", "TRUE", "Big"));
        }

        [Fact]
        public void StreamedBitFieldsArePickedAcrossBytesAndSignExtended()
        {
            var values = new List<byte> { 0x00, 0x34, 0x12 };
            // 0x1234 little-endian, bits 4..11 give 0x23.
            Assert.Equal(0x23, CommonFunctions.CalculateValueFromByte(values, "1-2", "false", "4-11"));
            // 0x12 is 0001 0010, so bit 4 is 1.
            Assert.Equal(1, CommonFunctions.CalculateValueFromByte(values, "2", "false", "4"));
            // Bits 2..5 of 0x34 are 0b1101, negative as a signed 4-bit field.
            Assert.Equal(-3, CommonFunctions.CalculateValueFromByte(values, "1", "true", "2-5"));
        }
    }
}
