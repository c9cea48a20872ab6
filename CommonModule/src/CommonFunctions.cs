/*
 * Static helpers for reading and writing bit fields inside bytes and ints, for decoding byte
 * streams into signed or unsigned values, and for building WPF bindings and colours from "R,G,B"
 * text. Many methods take positions as strings: "n" for one index, "start-end" for an inclusive
 * range, and some also accept "a,b,c" for a list, read with int.Parse. Extracted bits are packed
 * into the result from bit 0 upward in the order given, and the SetMultipleBits overloads write
 * them back the same way, so reading a field and writing it again uses the same layout. The
 * methods keep no shared state, so they can be called in any order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using OxyPlot;

namespace CommonModule
{
    public static class CommonFunctions
    {
        public static byte ClearBit(byte value, int index)
        {
            // Inverts a one-bit mask so that only the bit at index is cleared, e.g. value 0x0F
            // with index 2 gives 0x0B.
            return (byte)(value & ~(1 << index));
        }

        public static byte SetBit(byte value, int index)
        {
            return (byte)(value | (1 << index));
        }

        public static bool IsBitSet(byte value, int index)
        {
            if ((value & (1 << index)) != 0)
                return true;
            else
                return false;
        }
        // Convert bool array from startIndex to endIndex into an int
        public static int BitsToInt(int startIndex, int endIndex, BitArray bitArray)
        {
            // Bit startIndex of the array becomes bit 0 of the result, and the next index becomes
            // bit 1, so the range is read least significant first.
            int value = 0;
            int shifts = 0;
            for (int i = startIndex; i <= endIndex; i++)
            {
                if (bitArray[i])
                    value |= 1 << shifts;
                shifts += 1;
            }
            return value;
        }

        // Convert byte from startIndex to endIndex into an int
        public static int BitsToInt(int startIndex, int endIndex, byte b)
        {
            int bitLength = endIndex - startIndex + 1;
            // A mask of bitLength ones keeps only the field after the shift. Example: b 0xB4 with
            // start 2 and end 4 gives bitLength 3 and mask 7; 0xB4 >> 2 is 0x2D, and 0x2D & 7 is
            // 5.
            int mask = (1 << bitLength) - 1;
            return (b >> startIndex) & mask;
        }
        // Convert bool array from List<int> to an int
        public static int BitsToInt(List<int> indices, BitArray bitArray)
        {
            int value = 0;
            int shifts = 0;
            // The list may be in any order; its position, not the bit index, decides where each
            // bit lands in the result.
            foreach (int i in indices)
            {
                if (bitArray[i])
                    value |= 1 << shifts;
                shifts += 1;
            }
            return value;
        }
        // Convert byte from List<int> to an int
        public static int BitsToInt(List<int> indices, byte b)
        {
            int result = 0;
            for (int i = 0; i < indices.Count; i++)
            {
                // The bit at indices[i] is copied to bit i of the result, e.g. indices {7, 0} on b
                // 0x80 gives 1.
                if ((b & (1 << indices[i])) != 0)
                {
                    result |= (1 << i);
                }
            }
            return result;
        }
        public static int BitsToInt(BitArray bits, string bitIndex)
        {
            // Parse start and end from "start-end"
            string[] parts = bitIndex.Split('-');
            int start = int.Parse(parts[0]);
            int end = int.Parse(parts[1]);
            int value = 0;
            // Walks from end down to start, shifting left each time, so the bit at start ends up
            // as bit 0. This gives the same layout as the range overloads that read upward.
            for (int i = end; i >= start; i--)
                value = (value << 1) | (bits[i] ? 1 : 0); // bit at position i
            return value;
        }
        public static int BitsToInt(byte b, string bitIndex)
        {
            int dashIndex = bitIndex.IndexOf('-');
            // A comma list is checked before a dash, so a comma list takes that branch even if it
            // also contains '-'.
            if (bitIndex.IndexOf(',') >= 0)
            {
                int value = 0;
                int shifts = 0;
                int previousCommaIndex = 0;
                int commaIndex = 0;
                while (true)
                {
                    commaIndex = bitIndex.IndexOf(',',previousCommaIndex);
                    // The last element has no comma after it, so when IndexOf returns -1 the rest
                    // of the string is taken. int.Parse accepts surrounding spaces, so "0, 3" also
                    // parses.
                    int index = int.Parse(commaIndex < 0 ? bitIndex.Substring(previousCommaIndex) : bitIndex.Substring(previousCommaIndex, commaIndex - previousCommaIndex));
                    if ((b & (1 << index)) != 0)
                        value |= (1 << shifts);
                    shifts += 1;
                    if (commaIndex < 0) 
                        break;
                    previousCommaIndex = commaIndex + 1;
                }
                return value;
            }
            else if (dashIndex >= 0)
            {
                int start = int.Parse(bitIndex.Substring(0, dashIndex));
                // An inclusive range "2-4" has length 4 - 2 + 1 = 3.
                int bitLength = int.Parse(bitIndex.Substring(dashIndex + 1)) - start + 1;
                int mask = (1 << bitLength) - 1;
                return (b >> start) & mask;
            }
            else // single bit
            {
                int index = int.Parse(bitIndex);
                return (b >> index) & 1;
            }
        }
        public static int GetAmountOfBits(string bitIndex)
        {
            if (string.IsNullOrEmpty(bitIndex))
                return 0;
            int commaIndex = bitIndex.IndexOf(',');
            if (commaIndex >= 0)
            {
                int count = 1;
                // Counts one more than the number of commas. For "0,2,4" the loop finds commas at
                // positions 1 and 3 and returns 3.
                for (int i = commaIndex; i >= 0; i = bitIndex.IndexOf(',', i + 1))
                    count += 1;
                return count;
            }
            int dashIndex = bitIndex.IndexOf('-');
            if (dashIndex >= 0)
            {
                int start = int.Parse(bitIndex.Substring(0,dashIndex));
                // The count for "start-end" is end - start + 1, matching the field width that
                // BitsToInt extracts.
                return int.Parse(bitIndex.Substring(dashIndex + 1)) - start + 1;
            }
            return 1;
        }
        public static int SetMultipleBits(int hex, int startIndex, int endIndex, int value)
        {
            // Bit valueIndex of value is written to bit i of hex, from bit 0 upward. A zero bit
            // clears the target, so the whole range is overwritten. Example: hex 0xFF, start 4,
            // end 5, value 2 clears bit 4 and sets bit 5, giving 0xEF.
            int valueIndex = 0;
            for (int i = startIndex; i <= endIndex; i++)
            {
                if (((value & (1 << valueIndex)) != 0))
                    hex |= (0b1 << i);
                else
                    hex &= ~(0b1 << i);
                valueIndex += 1;
            }
            return hex;
        }
        public static int SetMultipleBits(int hex, int hexStartIndex, int hexEndIndex, int value, int valueStartIndex)
        {
            for (int i = hexStartIndex; i <= hexEndIndex; i++)
            {
                // Same as the overload above, except that value is read from bit valueStartIndex
                // instead of bit 0.
                if (((value & (1 << valueStartIndex)) != 0))
                    hex |= (0b1 << i);
                else
                    hex &= ~(0b1 << i);
                valueStartIndex += 1;
            }
            return hex;
        }
        public static int SetMultipleBits(int hex, List<int> indices, int value)
        {
            for(int i = 0; i < indices.Count; i++)
            {
                int index = indices[i];
                // Bit i of value goes to the position given by indices[i], the reverse of
                // BitsToInt(List<int>, byte).
                if (((value & (1 << i)) != 0))
                    hex |= (0b1 << index);
                else
                    hex &= ~(0b1 << index);
            }
            return hex;
        }
        public static int CreateCompositeInt(int[] values, int[] startIndices, int[] endIndices)
        {
            int result = 0;
            // startIndices and endIndices are indexed in step with values, so they need at least
            // values.Length entries. A later field overwrites bits it shares with an earlier one.
            // Example: values {3, 1}, starts {0, 4}, ends {1, 4} gives 0b10011, which is 19.
            for (int i = 0; i < values.Length; i++)
            {
                int value = values[i];
                int dstStart = startIndices[i];
                int dstEnd = endIndices[i];
                
                int dstIndex = 0;
                for (int bit = dstStart; bit <= dstEnd; bit++)
                {
                    if (((value & (1 << dstIndex)) != 0))
                        result |= (0b1 << bit);
                    else
                        result &= ~(0b1 << bit);
                    
                    dstIndex += 1;
                }
            }
            return result;
        }
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                // Depth-first and lazy: each matching child is yielded before its own descendants,
                // and its subtree is still searched after it matches. A null depObj yields
                // nothing.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
        public static void BindData(object Source, FrameworkElement control, string propToBind, DependencyProperty propToBindTo)
        {
            // The constructor's path and the Path set here use the same name, so the binding reads
            // property propToBind of Source into propToBindTo on the control.
            Binding binder = new Binding(propToBind)
            {
                Source = Source,
                Path = new PropertyPath(propToBind),
            };
            control.SetBinding(propToBindTo, binder);
        }
        public static void BindData(object Source, Border control, string propToBind, DependencyProperty propToBindTo)
        {
            Binding binder = new Binding(propToBind)
            {
                Source = Source,
                Path = new PropertyPath(propToBind),
            };
            control.SetBinding(propToBindTo, binder);
        }
        /// <summary>
        /// With converter left null, the value is passed through without conversion.
        /// </summary>
        public static void BindData(object Source, FrameworkElement control, string propToBind, DependencyProperty propToBindTo, IValueConverter converter = null)
        {
            Binding binder = new Binding(propToBind)
            {
                Source = Source,
                Path = new PropertyPath(propToBind),
                Converter = converter,
            };
            control.SetBinding(propToBindTo, binder);
        }
        public static void BindData_WidthConverter1(object Source, Grid control, string propToBind, DependencyProperty propToBindTo)
        {
            // A new WidthConverter1 instance is created on every call, so bindings do not share
            // one.
            Binding binder = new Binding(propToBind)
            {
                Source = Source,
                Path = new PropertyPath(propToBind),
                Converter = new WidthConverter1(),
            };
            control.SetBinding(propToBindTo, binder);
        }

        public static OxyColor GetOXYColorFromRGB(string RGB)
        {
            // Expects "R,G,B" with each part from 0 to 255, e.g. "255,128,0". Fewer than three
            // parts throws on indexing, a part above 255 makes byte.Parse throw, and parts after
            // the third are ignored.
            string[] rgbValues = RGB.Split(',');
            return OxyColor.FromRgb(byte.Parse(rgbValues[0]), byte.Parse(rgbValues[1]), byte.Parse(rgbValues[2]));
        }

        public static SolidColorBrush GetSolidColorBrushFromRGB(string RGB)
        {
            string[] rgbValues = RGB.Split(',');
            return new SolidColorBrush(Color.FromRgb(byte.Parse(rgbValues[0]), byte.Parse(rgbValues[1]), byte.Parse(rgbValues[2])));
        }

        public static int CalculateValueFromBytes(List<byte> values, string streamingindex, string signedvalue, string endian)
        {
            // Determine start and end indices (supports "start-end" or just "single index")
            int dashIndex = streamingindex.IndexOf('-');
            int startIndex;
            int endIndex;

            if (dashIndex >= 0)
            {
                startIndex = int.Parse(streamingindex.Substring(0, dashIndex));
                endIndex = int.Parse(streamingindex.Substring(dashIndex + 1));
            }
            else
            {
                startIndex = endIndex = int.Parse(streamingindex);
            }
            int valueFromBytes = 0;
            // Combine bytes in little-endian order (LSB first)
            if (string.Equals(endian, "little", StringComparison.OrdinalIgnoreCase))
            {
                // Byte startIndex becomes the least significant byte. Big-endian below makes byte
                // endIndex the least significant. Example: bytes 0x01, 0x02 at "0-1" give 0x0201
                // little-endian and 0x0102 big-endian.
                for (int index = startIndex; index <= endIndex; index += 1)
                    valueFromBytes |= (values[index] << (8 * (index - startIndex)));
            }
            else // big-endian
            {
                for (int index = startIndex; index <= endIndex; index += 1)
                    valueFromBytes |= values[index] << (8 * (endIndex - index));
            }
            // Sign-extend if needed
            if (string.Equals(signedvalue, "true", StringComparison.OrdinalIgnoreCase))
            {
                // Shifting the slice's top bit into the int's sign bit and then shifting back
                // arithmetically copies it upward. Example: 0xFFFE over two bytes uses a shift of
                // 16 and becomes -2. A four-byte slice has shift 0 and is returned unchanged.
                int bits = (endIndex - startIndex + 1) * 8; // total bits in this slice
                int shift = 32 - bits;
                valueFromBytes = (valueFromBytes << shift) >> shift;
            }
            return valueFromBytes;
        }
        public static int CalculateValueFromByte(List<byte> values, string streamingindex, string signedvalue, string bitindex)
        {
            // Determine start and end indices (supports "start-end" or just "single index")
            int dashIndex = bitindex.IndexOf('-');
            int startIndex;
            int endIndex;

            if (dashIndex >= 0)
            {
                startIndex = int.Parse(bitindex.Substring(0, dashIndex));
                endIndex = int.Parse(bitindex.Substring(dashIndex + 1));
            }
            else
            {
                startIndex = endIndex = int.Parse(bitindex);
            }
            int streamingDashIndex = streamingindex.IndexOf('-');
            int valueFromBytes = 0;
            // A stream range is always combined little-endian here; there is no endian parameter.
            if (streamingDashIndex >= 0)
            {
                int streamingStart = int.Parse(streamingindex.Substring(0, streamingDashIndex));
                int streamingEnd = int.Parse(streamingindex.Substring(streamingDashIndex + 1));
                // Combine bytes in little-endian order (LSB first)
                for (int index = streamingStart; index <= streamingEnd; index += 1)
                    valueFromBytes |= (values[index] << (8 * (index - streamingStart)));
            }
            else
                valueFromBytes = values[int.Parse(streamingindex)];
            
            int bitCount = (endIndex - startIndex + 1);
            // The mask is built in long, so bitCount 32 gives a mask of all ones without
            // overflowing the int shift.
            int mask = (int)((1L << bitCount) - 1L);
            int value = (valueFromBytes >> startIndex) & mask;
            // Sign-extend if needed
            if (string.Equals(signedvalue, "true", StringComparison.OrdinalIgnoreCase))
            {
                // Example: streamingindex "4" holding 0xA5 with bitindex "4-7" extracts 0xA, which
                // is 10 unsigned. Signed uses a shift of 28, giving -6.
                int shift = 32 - bitCount;            // move MSB to int's sign
                value = (value << shift) >> shift;  // arithmetic shift to sign-extend
            }
            return value;
        }
        public static string GetTwosComplement(int value, int amountofbits)
        {
            // Sign-extend based on amountofbits
            int shift = 32 - amountofbits;
            // Only the low amountofbits bits are kept and read as two's complement, e.g. value 255
            // with 8 bits returns "-1".
            int signed = (value << shift) >> shift; // arithmetic shift preserves sign
            return signed.ToString();
        }
        public static string GetChecksum(int value)
        {
            // The result is the byte that makes the low byte of value plus the checksum equal 0
            // modulo 256. Example: 0x1234 gives 0xCC, since 0x34 + 0xCC = 0x100. The result is
            // formatted as two uppercase hex digits.
            int checksum = (-value) & 0xFF;
            return checksum.ToString("X2");
        }
        public static string CreateMD5(string input)
        {
            // Use input string to calculate MD5 hash
            using (MD5 md5 = MD5.Create())
            {
                // The input is encoded as ASCII before hashing, and the 16-byte hash is returned
                // as 32 uppercase hex characters.
                byte[] inputBytes = Encoding.ASCII.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                // Convert the byte array to hexadecimal string
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }
        public static int FindMaxFromAmountOfBits(int AmountOfBits)
        {
            if (AmountOfBits <= 0) return 0;
            // From 31 bits upward the result is capped at int.MaxValue. Below that the value is
            // 2^n - 1, e.g. 8 gives 255, and zero or a negative count gives 0.
            if (AmountOfBits >= 31) return int.MaxValue; // Prevent Int32 overflow
            return (1 << AmountOfBits) - 1;
        }
    }
}
