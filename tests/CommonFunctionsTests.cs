using System;
using System.Collections;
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
        public void SettingABitFieldAndReadingItBackGivesTheSameValue()
        {
            int register = CommonFunctions.SetMultipleBits(0xFF, 2, 4, 0b010);
            Assert.Equal(0xEB, register);
            Assert.Equal(0b010, CommonFunctions.BitsToInt(2, 4, (byte)register));
        }

        [Fact]
        public void SingleBitsAreSetClearedAndTestedInsideTheByteOnly()
        {
            Assert.Equal(0b1000_0001, CommonFunctions.SetBit(0b0000_0001, 7));
            Assert.Equal(0b0000_0001, CommonFunctions.ClearBit(0b1000_0001, 7));
            Assert.True(CommonFunctions.IsBitSet(0b0000_0100, 2));
            Assert.False(CommonFunctions.IsBitSet(0b0000_0100, 3));
            // An index past bit 7 falls outside the byte.
            Assert.Equal(0x5A, CommonFunctions.SetBit(0x5A, 8));
            Assert.Equal(0x5A, CommonFunctions.ClearBit(0x5A, 8));
        }

        [Fact]
        public void BitsToIntPutsTheFirstIndexInBitZero()
        {
            var bits = new BitArray(new[] { false, false, true, false, true, false, false, false });
            Assert.Equal(0b101, CommonFunctions.BitsToInt(2, 4, bits));
            Assert.Equal(0b101, CommonFunctions.BitsToInt(bits, "2-4"));
            // A list sets the order of the result's bits, the first index landing in bit 0.
            Assert.Equal(0b011, CommonFunctions.BitsToInt(new List<int> { 4, 2, 0 }, bits));
            Assert.Equal(0b011, CommonFunctions.BitsToInt(new List<int> { 4, 2, 0 }, (byte)0b0001_0100));
        }

        [Fact]
        public void BitsToIntReadsListsRangesAndSingleIndicesFromText()
        {
            Assert.Equal(0b111, CommonFunctions.BitsToInt((byte)0b0010_1001, "0,3,5"));
            Assert.Equal(0b101, CommonFunctions.BitsToInt((byte)0xB4, "2-4"));
            Assert.Equal(1, CommonFunctions.BitsToInt((byte)0b1000_0000, "7"));
            Assert.Equal(0, CommonFunctions.BitsToInt((byte)0b0111_1111, "7"));
            Assert.Throws<FormatException>(() => CommonFunctions.BitsToInt((byte)0, "0,2-3"));
        }

        [Fact]
        public void GetAmountOfBitsMatchesTheWidthThatBitsToIntReads()
        {
            Assert.Equal(3, CommonFunctions.GetAmountOfBits("0,3,5"));
            Assert.Equal(2, CommonFunctions.GetAmountOfBits("1,6"));
            Assert.Equal(3, CommonFunctions.GetAmountOfBits("2-4"));
            Assert.Equal(1, CommonFunctions.GetAmountOfBits("6"));
            Assert.Equal(0, CommonFunctions.GetAmountOfBits(""));
            Assert.Equal(0, CommonFunctions.GetAmountOfBits(null));
        }

        [Fact]
        public void SetMultipleBitsClearsAndSetsOnlyTheFieldsBits()
        {
            // The value is read from bit 2 upward: 0b1100 gives 0b11 for bits 0..1.
            Assert.Equal(0b1111_0011, CommonFunctions.SetMultipleBits(0b1111_0000, 0, 1, 0b1100, 2));
            // indices[i] receives bit i of the value.
            Assert.Equal(0b1000_0010, CommonFunctions.SetMultipleBits(0b0000_0011, new List<int> { 7, 1, 0 }, 0b011));
        }

        [Fact]
        public void CreateCompositeIntPacksFieldsAndALaterFieldWins()
        {
            Assert.Equal(0b101_11, CommonFunctions.CreateCompositeInt(new[] { 0b11, 0b101 }, new[] { 0, 2 }, new[] { 1, 4 }));
            // The second field covers bit 1 again and clears it.
            Assert.Equal(0b01, CommonFunctions.CreateCompositeInt(new[] { 0b11, 0 }, new[] { 0, 1 }, new[] { 1, 1 }));
            Assert.Throws<IndexOutOfRangeException>(() => CommonFunctions.CreateCompositeInt(new[] { 1, 2 }, new[] { 0 }, new[] { 0 }));
        }

        [Fact]
        public void TwosComplementReadsTheTopBitOfTheWidthAsSign()
        {
            Assert.Equal("-2", CommonFunctions.GetTwosComplement(0xFE, 8));
            Assert.Equal("127", CommonFunctions.GetTwosComplement(0x7F, 8));
            Assert.Equal(int.MinValue.ToString(), CommonFunctions.GetTwosComplement(int.MinValue, 32));
        }

        [Fact]
        public void FindMaxFromAmountOfBitsGivesTheLargestUnsignedValue()
        {
            Assert.Equal(255, CommonFunctions.FindMaxFromAmountOfBits(8));
            Assert.Equal(1, CommonFunctions.FindMaxFromAmountOfBits(1));
            Assert.Equal(0, CommonFunctions.FindMaxFromAmountOfBits(0));
            Assert.Equal(0, CommonFunctions.FindMaxFromAmountOfBits(-3));
            Assert.Equal(int.MaxValue, CommonFunctions.FindMaxFromAmountOfBits(31));
            Assert.Equal(int.MaxValue, CommonFunctions.FindMaxFromAmountOfBits(40));
        }

        [Fact]
        public void StreamedBytesCombineByEndianAndSignExtend()
        {
            var values = new List<byte> { 0xAA, 0x34, 0x12, 0x80, 0xFF, 0xFF };
            Assert.Equal(0x1234, CommonFunctions.CalculateValueFromBytes(values, "1-2", "false", "little"));
            Assert.Equal(0x3412, CommonFunctions.CalculateValueFromBytes(values, "1-2", "false", "big"));
            Assert.Equal(-128, CommonFunctions.CalculateValueFromBytes(values, "3", "true", "little"));
            Assert.Equal(128, CommonFunctions.CalculateValueFromBytes(values, "3", "false", "little"));
            Assert.Equal(-1, CommonFunctions.CalculateValueFromBytes(values, "4-5", "TRUE", "Big"));
        }

        [Fact]
        public void StreamedBitFieldsArePickedAcrossBytesAndSignExtended()
        {
            var values = new List<byte> { 0x00, 0x34, 0x12 };
            // 0x1234 little-endian, bits 4..11 give 0x23.
            Assert.Equal(0x23, CommonFunctions.CalculateValueFromByte(values, "1-2", "false", "4-11"));
            Assert.Equal(1, CommonFunctions.CalculateValueFromByte(values, "2", "false", "4"));
            // Bits 2..5 of 0x34 are 0b1101, negative as a signed 4-bit field.
            Assert.Equal(-3, CommonFunctions.CalculateValueFromByte(values, "1", "true", "2-5"));
        }

        [Fact]
        public void ChecksumBringsTheLowByteOfTheSumToZero()
        {
            Assert.Equal("CC", CommonFunctions.GetChecksum(0x1234));
            Assert.Equal(0, (0x1234 + Convert.ToInt32(CommonFunctions.GetChecksum(0x1234), 16)) & 0xFF);
        }
    }
}
