using Microsoft.Win32;
using OxyPlot;
using Prism.Events;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Ink;
using System.Windows.Interop;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Security.Cryptography;

namespace CommonModule
{
    public static class CommonFunctions
    {

        // Clears a specific bit in a byte.
        public static byte ClearBit(byte value, int index)
        {
            return (byte)(value & ~(1 << index));
        }

        // Sets a specific bit in a byte.
        public static byte SetBit(byte value, int index)
        {
            return (byte)(value | (1 << index));
        }

        // Checks if a specific bit is set in a byte.
        public static bool IsBitSet(byte value, int index)
        {
            return (value & (1 << index)) != 0;
        }

        // Converts a range of bits from a BitArray into an integer.
        public static int BitsToInt(int startIndex, int endIndex, BitArray bitArray)
        {
            int result = 0;
            int shift = 0;

            // The bit at startIndex becomes bit 0 of the result. The range can be at most 32 bits
            // wide, because C# uses only the low five bits of an int shift count.
            for (int i = startIndex; i <= endIndex; i++)
            {
                if (bitArray[i])
                {
                    result |= (1 << shift);
                }
                shift++;
            }

            return result;
        }

        // Converts specific bits from the BitArray based on the provided indices list into an integer.
        public static int BitsToInt(List<int> indices, BitArray bitArray)
        {
            int result = 0;
            int shift = 0;

            // The first index in the list becomes bit 0, so the list order decides the bit order.
            // An index that appears twice is read twice.
            foreach (int index in indices)
            {
                if (bitArray[index])
                {
                    result |= (1 << shift);
                }

                shift++;
            }

            return result;
        }

        // Converts a set of bits into an integer using a hyphen-separated range string, e.g., "0-3".
        public static int BitsToInt(BitArray bits, string bitIndex)
        {
            // The text must contain a hyphen, as in "0-3"; a single number leaves no second part
            // and throws. The lower index becomes bit 0 of the result, so "2-4" over the byte
            // 0b00011100 gives 7, the same as the start and end overload.
            string[] a = bitIndex.Split('-');
            int a0 = int.Parse(a[0]);
            int a1 = int.Parse(a[1]);
            int b = 0;
            // Walking down from the high index and shifting left puts the lowest bit of the range
            // last, so it lands at bit 0.
            for (int i = a1; i >= a0; i--)
            {
                b = (b << 1) | (bits[i] ? 1 : 0);
            }

            return b;
        }

        // Sets a range of bits in an integer based on another integer value.
        public static int SetMultipleBits(int hex, int startIndex, int endIndex, int value)
        {
            // Bit j of value goes to bit startIndex + j of hex. Bits of value above the range
            // width are ignored, and bits of hex outside the range are kept. Example: hex 0xFF,
            // range 4 to 7, value 0x5 gives 0x5F.
            for (int i = startIndex, j = 0; i <= endIndex; i++, j++)
            {
                if ((value & (1 << j)) != 0)
                {
                    hex |= (1 << i);
                }
                else
                {
                    hex &= ~(1 << i);
                }
            }

            return hex;
        }

        // Sets a specific range of bits in a target integer based on a range in a source integer.
        public static int SetMultipleBits(int hex, int hexStartIndex, int hexEndIndex, int value, int valueStartIndex)
        {
            // The source bits are read upward from valueStartIndex, one for each target bit.
            int valueBitPos = valueStartIndex;

            for (int i = hexStartIndex; i <= hexEndIndex; i++)
            {
                if ((value & (1 << valueBitPos)) != 0)
                {
                    hex |= (1 << i);
                }
                else
                {
                    hex &= ~(1 << i);
                }
                valueBitPos++;
            }
            return hex;
        }

        // Sets specific bits in an integer based on a list of indices.
        public static int SetMultipleBits(int hex, List<int> indices, int value)
        {
            // Bit i of value goes to bit indices[i]. If an index repeats, the later entry decides
            // that bit.
            for (int i = 0; i < indices.Count; i++)
            {
                int bitIndex = indices[i];

                if ((value & (1 << i)) != 0)
                {
                    hex |= (1 << bitIndex);
                }
                else
                {
                    hex &= ~(1 << bitIndex);
                }
            }

            return hex;
        }

        // Combines multiple integers with bit manipulations into a single integer.
        public static int CreateCompositeInt(int[] values, int[] startIndices, int[] endIndices)
        {
            // The three arrays are parallel and are walked for the length of values. Bits that no
            // field covers stay 0, and where fields overlap the later field wins. Example: values
            // {3, 1}, starts {0, 4}, ends {1, 4} give 0b10011 = 19.
            int result = 0;
            int length = values.Length;

            for (int i = 0; i < length; i++)
            {
                int value = values[i];
                int startIndex = startIndices[i];
                int endIndex = endIndices[i];

                for (int j = startIndex, k = 0; j <= endIndex; j++, k++)
                {
                    if ((value & (1 << k)) != 0)
                    {
                        result |= (1 << j);
                    }
                    else
                    {
                        result &= ~(1 << j);
                    }
                }
            }

            return result;
        }

        // Finds visual children of a dependency object that are of a specific type T.
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            // A null root yields nothing. The walk is depth first and lazy, so it runs only while
            // the result is enumerated. It goes on into the children of a match, so nested matches
            // are returned too.
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childrenOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childrenOfChild;
                    }
                }
            }
        }

        // Binds a property of a control to a dependency property.
        public static void BindData(object Source, FrameworkElement control, string propToBind, DependencyProperty propToBindTo)
        {
            Binding binding = new Binding(propToBind)
            {
                Source = Source,
                Path = new PropertyPath(propToBind),
            };

            control.SetBinding(propToBindTo, binding);
        }
        /// <summary>
        /// A Border argument binds to this overload, not the FrameworkElement one, because Border
        /// is the more specific type.
        /// </summary>
        public static void BindData(object Source, Border control, string propToBind, DependencyProperty propToBindTo)
        {
            Binding binding = new Binding(propToBind)
            {
                Source = Source,
                Path = new PropertyPath(propToBind),
            };

            control.SetBinding(propToBindTo, binding);
        }

        /// <summary>
        /// A call with four arguments picks the overload without the converter, because C# prefers
        /// a method that needs no optional parameter left out.
        /// </summary>
        public static void BindData(object Source, FrameworkElement control, string propToBind, DependencyProperty propToBindTo, IValueConverter converter = null)
        {
            Binding binding = new Binding(propToBind)
            {
                Source = Source,
                Path = new PropertyPath(propToBind),
                Converter = converter
            };

            control.SetBinding(propToBindTo, binding);
        }

        // Binds a property of a grid to another property through a width converter.
        public static void BindData_WidthConverter1(object Source, Grid control, string propToBind, DependencyProperty propToBindTo)
        {
            // Every call creates a new WidthConverter1 for its own binding.
            Binding binding = new Binding(propToBind)
            {
                Source = Source,
                Path = new PropertyPath(propToBind),
                Converter = new WidthConverter1(),
            };

            control.SetBinding(propToBindTo, binding);
        }

        // Parses an RGB string and converts it to an OxyColor.
        public static OxyColor GetOXYColorFromRGB(string RGB)
        {
            // The text must be "r,g,b" with at least three parts; extra parts are ignored.
            // int.Parse accepts surrounding spaces, so "255, 0, 0" parses. The cast to byte keeps
            // the low 8 bits, so 256 becomes 0.
            byte r = (byte)int.Parse(RGB.Split(',')[0]);
            byte g = (byte)int.Parse(RGB.Split(',')[1]);
            byte b = (byte)int.Parse(RGB.Split(',')[2]);

            return OxyColor.FromRgb(r, g, b);
        }

        // Parses an RGB string and converts it to a SolidColorBrush.
        public static SolidColorBrush GetSolidColorBrushFromRGB(string RGB)
        {
            // Same "r,g,b" format and byte truncation as GetOXYColorFromRGB.
            byte r = (byte)int.Parse(RGB.Split(',')[0]);
            byte g = (byte)int.Parse(RGB.Split(',')[1]);
            byte b = (byte)int.Parse(RGB.Split(',')[2]);

            return new SolidColorBrush(Color.FromRgb(r, g, b));
        }

        // Calculates a value from a list of bytes based on the provided byte range and endianness.
        public static int CalculateValueFromBytes(List<byte> values, string streamingindex, string signedvalue, string endian)
        {
            int result = 0;
            int startIdx;
            int endIdx;

            // Without a hyphen the index names one byte, so start and end are the same.
            if (streamingindex.Contains('-'))
            {
                startIdx = int.Parse(streamingindex.Split('-')[0]);
                endIdx = int.Parse(streamingindex.Split('-')[1]);
            }
            else
            {
                startIdx = int.Parse(streamingindex);
                endIdx = int.Parse(streamingindex);
            }
            int shift = 0;
            int shift1 = endIdx - startIdx;

            // The endian text is compared without regard to case. Any word other than "little" or
            // "big" leaves result at 0 before the sign step. Example: bytes 0x34, 0x12 with "0-1"
            // give 0x1234 = 4660 little endian and 0x3412 = 13330 big endian.
            if (endian.ToLower() == "little")
            {
                for (int i = startIdx; i <= endIdx; i++)
                {
                    result += values[i] << (8 * shift);
                    shift++;
                }
            }

            else if (endian.ToLower() == "big")
            {
                for (int i = startIdx; i <= endIdx; i++)
                {
                    result += values[i] << (8 * shift1);
                    shift1--;
                }
            }

            // Only widths of 1, 2 and 4 bytes have a sign step; other widths come back as unsigned
            // sums.
            int byteNumber = endIdx - startIdx + 1;
            // The casts keep only the low 8 or 16 bits and sign extend them, so 0xFF gives -1 and
            // 0xFF, 0xFF over two bytes gives -1. With four bytes the shifts already fill all 32
            // bits, so the sum is the two's complement value as it stands.
            if (signedvalue.ToLower() == "true")
            {
                if (byteNumber == 1)
                {

                    result = (sbyte)result;
                }
                if (byteNumber == 2)
                {
                    result = (Int16)result;
                }
                if (byteNumber == 4)
                {
                    result = Convert.ToInt32(result);
                }
            }

            return result;
        }




        /// <summary>
        /// Takes a list of bytes, a byte index or byte range, and a bit index or bit range.
        /// The selected bytes are combined little endian into one integer, and the selected bits
        /// of that integer are returned as a value, optionally interpreted as a two's complement number.
        /// </summary>
        public static int CalculateValueFromByte(List<byte> values, string streamingindex, string signedvalue, string bitindex)
        {
            int value = 0;

            int bitstart;
            int bitend;
            if (bitindex.Contains('-'))
            {
                bitstart = int.Parse(bitindex.Split('-')[0]);
                bitend = int.Parse(bitindex.Split('-')[1]);
            }
            else
            {
                bitstart = int.Parse(bitindex);
                bitend = int.Parse(bitindex);
            }

            if (streamingindex.Contains("-") == false)
            {
                // With a single byte the BitArray holds only 8 bits, so the bit range must stay
                // within 0 to 7.
                value = values[Int32.Parse(streamingindex)];

                value = BitsToInt(bitstart, bitend, new BitArray(new byte[] { (byte)value }));
            }
            else
            {
                int startIdx = Int32.Parse(streamingindex.Split('-')[0]);
                int endIdx = Int32.Parse(streamingindex.Split('-')[1]);


                int shift = 0;
                int shift1 = endIdx - startIdx;

                // The endianness is fixed here, so a byte range is always combined little endian
                // and the "big" branch below never runs.
                string endian = "little";

                if (endian.ToLower() == "little")
                {
                    for (int i = startIdx; i <= endIdx; i++)
                    {
                        value += values[i] << (8 * shift);
                        shift++;
                    }
                }

                else if (endian.ToLower() == "big")
                {
                    for (int i = startIdx; i <= endIdx; i++)
                    {
                        value += values[i] << (8 * shift1);
                        shift1--;
                    }
                }

                // BitConverter gives the low byte first on little endian machines such as Windows
                // on x86, so BitArray index i is bit i of value. Example: bytes 0x34, 0x12 with
                // "0-1" form 0x1234; bit range "4-11" then gives 0x23 = 35.
                value = BitsToInt(bitstart, bitend, new BitArray(BitConverter.GetBytes(value)));



            }
            if (signedvalue.ToLower() == "true")
            {
                // The width of the bit field, not of the bytes, decides where the sign bit is.
                // Example: bits "0-3" holding 0b1111 give -1.
                value = Int32.Parse(GetTwosComplement(value, bitend - bitstart + 1));
            }

            return value;
        }

        /// <summary>
        /// Interprets the lowest bits of a value as a two's complement number.
        /// 
        /// See https://en.wikipedia.org/wiki/Two%27s_complement
        /// The most significant bit (MSB) of the field is the sign bit, where 1 is used for negative.
        /// If it is set, the bits are inverted, one is added and the result is negated.
        /// </summary>
        public static string GetTwosComplement(int value, int amountofbits)
        {
            // The value's bytes go into a BitArray with bit 0 first, and only the lowest
            // amountofbits are kept. amountofbits must be between 1 and 32, or the sign bit lookup
            // below is out of range.
            int[] bitarray = new BitArray(BitConverter.GetBytes(value)).Cast<bool>().Select(bit => bit ? 1 : 0).ToArray().Take(amountofbits).ToArray();

            // The top bit of the field is the sign. When it is clear, the value is returned as it
            // was passed in.
            if (bitarray[amountofbits - 1] == 1)
            {
                StringBuilder valueofbinary = new StringBuilder();

                // The string is built from the top bit down, so base 2 parsing reads it in the
                // right order. Worked 8 bit example: 254 is 11111110, inverted it is 00000001 = 1,
                // adding one gives 2, and the result is -2.
                for (int i = amountofbits - 1; i >= 0; i--)
                {
                    if (bitarray[i] == 0)
                    {
                        bitarray[i] = 1;
                    }
                    else if (bitarray[i] == 1)
                    {
                        bitarray[i] = 0;
                    }

                    valueofbinary.Append(bitarray[i].ToString());
                }

                int v1 = Convert.ToInt32(valueofbinary.ToString(), 2);
                int v2 = Convert.ToInt32("1", 2);
                // Going to base 2 text and back leaves v1 + v2 unchanged.
                int v3 = Convert.ToInt32(Convert.ToString(v1 + v2, 2), 2);
                int v4 = v3 * -1;
                return v4.ToString();
            }

            return value.ToString();
        }

        /// <summary>
        /// Hashes a string and returns its MD5 checksum as an uppercase hexadecimal string.
        /// The input is expected to be an ASCII string.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string CreateMD5(string input)
        {
            // Use input string to calculate MD5 hash
            using (MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                // Characters outside ASCII become '?', so strings that differ only in those
                // characters produce the same hash. The result is always 32 uppercase hex
                // characters.
                byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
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
    }


    /// <summary>
    /// Each notification has its own static aggregator, so subscribers to one never get another's
    /// events. The aggregators are created when the type is first used and live for the whole
    /// process. A publisher and its subscribers must use the same field and the same event type.
    /// </summary>
    public class EventAg
    {
        public static IEventAggregator TreeEventAggregator = new EventAggregator();
        public static IEventAggregator PopUpEventAggregator = new EventAggregator();
        public static IEventAggregator LookUpPopUpEventAggregator = new EventAggregator();

        public static IEventAggregator DrawKeyboardEventAggregator = new EventAggregator();
        public static IEventAggregator EventsEventAggregator = new EventAggregator();
        public static IEventAggregator ButtonsEventAggregator = new EventAggregator();
        public static IEventAggregator CheckButtonsEventAggregator = new EventAggregator();
        public static IEventAggregator ScopeEventAggregator = new EventAggregator();
        public static IEventAggregator MessagesAggregator = new EventAggregator();
        public static IEventAggregator EEPROMAggregator = new EventAggregator();
        public static IEventAggregator StopGUIAggregator = new EventAggregator();
        public static IEventAggregator ClearResetAggregator = new EventAggregator();
        public static IEventAggregator SetResetAggregator = new EventAggregator();
        public static IEventAggregator SetLPAggregator = new EventAggregator();
        public static IEventAggregator ClearLPAggregator = new EventAggregator();
        public static IEventAggregator StartStreamingAggregator = new EventAggregator();
        public static IEventAggregator ReStartStreamingAggregator = new EventAggregator();
        public static IEventAggregator ReadButtonPressAggregator = new EventAggregator();
        public static IEventAggregator WriteButtonPressAggregator = new EventAggregator();
        public static IEventAggregator ClickAckResetEventAggregator = new EventAggregator();
        public static IEventAggregator ClickReconfigureDeviceEventAggregator = new EventAggregator();
        public static IEventAggregator ClickATIAllEventAggregator = new EventAggregator();
        public static IEventAggregator CreateGUIEventAggregator = new EventAggregator();
        public static IEventAggregator CreateGUISelectionEventAggregator = new EventAggregator();
        public static IEventAggregator AddVariableStreamingAggregator = new EventAggregator();
        public static IEventAggregator CheckCommsForceBitAggregator = new EventAggregator();
        public static IEventAggregator EnterEventModeAggregator = new EventAggregator();
        public static IEventAggregator ExitEventModeAggregator = new EventAggregator();
        public static IEventAggregator DrawRxTxMappingEventAggregator = new EventAggregator();
        public static IEventAggregator DrawTPInputGridEventAggregator = new EventAggregator();
        public static IEventAggregator DrawTPEventAggregator = new EventAggregator();
        public static IEventAggregator EventLogEntriesAggregator = new EventAggregator();
        public static IEventAggregator LookUpReadBackEventAggregator = new EventAggregator();
        public static IEventAggregator UpdateTrackpadLoggingEventAggregator = new EventAggregator();
        public static IEventAggregator StartEventLoggingEventAggregator = new EventAggregator();
        public static IEventAggregator ToggleEngineeringSettingsEventAggregator = new EventAggregator();
        public static IEventAggregator ReadStreamingDataEventAggregator = new EventAggregator();
        public static IEventAggregator ImportFromEEPROMEventAggregator = new EventAggregator();
        public static IEventAggregator ReadFromEEPROMEventAggregator = new EventAggregator();
        public static IEventAggregator RefreshLiveValuesForEEPROMEventAggregator = new EventAggregator();

    }
    public class UpdateTrackpadLoggingClass
    {
        /// <summary>
        /// Tells the GUI to update the trackpad logging
        /// </summary>
        public static void UpdateTrackpadLogging()
        {
            // Prism delivers the event on the publishing thread unless a subscriber asked for
            // another thread option. Publishing with no subscribers does nothing.
            EventAg.UpdateTrackpadLoggingEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class StartEventLoggingClass
    {
        /// <summary>
        /// Tells the GUI to start event logging
        /// </summary>
        public static void StartEventLogging()
        {
            EventAg.StartEventLoggingEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class AddVariableStreamingClass
    {
        /// <summary>
        /// Tells the GUI to add rows to the main streaming data grid
        /// </summary>
        public static void AddVariableStreaming()
        {
            EventAg.AddVariableStreamingAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }

    public class CheckCommsForceBitClass
    {
        /// <summary>
        /// Tells the GUI to check the comms force bit
        /// </summary>
        public static void CheckCommsForceBit()
        {
            EventAg.CheckCommsForceBitAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }

    public class EnterExitEventModeClass
    {
        /// <summary>
        /// Tells Device to go into event mode
        /// </summary>
        public static void EnterEventMode()
        {
            EventAg.EnterEventModeAggregator.GetEvent<PubSubEvent>().Publish();
        }

        /// <summary>
        /// Tells Device to exit event mode
        /// </summary>
        public static void ExitEventMode()
        {
            EventAg.ExitEventModeAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }

    public class CreateGUIClass
    {
        /// <summary>
        /// Tells the GUI to create a gui
        /// </summary>
        public static void CreateGUI()
        {
            EventAg.CreateGUIEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }

    public class CreateGUISelectionClass
    {
        /// <summary>
        /// Tells the GUI to create a gui with a selection
        /// </summary>
        public static void CreateGUISelection()
        {
            EventAg.CreateGUISelectionEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }

    public class DrawKeyboardClass
    {

        public static void DrawKeyboard()
        {
            EventAg.DrawKeyboardEventAggregator.GetEvent<PubSubEvent>().Publish();
        }

    }

    public class CreateTreeEventClass
    {

        public static void GenerateTree()
        {
            EventAg.TreeEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }

    public class CreatePopUpEventClass
    {

        public static void GeneratePopUp()
        {
            EventAg.PopUpEventAggregator.GetEvent<PubSubEvent>().Publish();
        }

        public static void UpdateLookUps()
        {
            EventAg.LookUpPopUpEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
        public static void UpdateLookUpsAfterRead()
        {
            EventAg.LookUpReadBackEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }

    public class CreateEventsClass
    {

        public static void GenerateEvents()
        {
            EventAg.EventsEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }

    public class ButtonsClass
    {

        public static void GenerateButtons()
        {
            EventAg.ButtonsEventAggregator.GetEvent<PubSubEvent>().Publish();
        }

        public static void CheckToggleButtonStatus()
        {
            EventAg.CheckButtonsEventAggregator.GetEvent<PubSubEvent>().Publish();
        }

        public static void ClickAckResetButton()
        {
            EventAg.ClickAckResetEventAggregator.GetEvent<PubSubEvent>().Publish();
        }

        public static void ClickReconfigureDeviceButton()
        {
            EventAg.ClickReconfigureDeviceEventAggregator.GetEvent<PubSubEvent>().Publish();
        }

        public static void ClickATIAllButton()
        {
            EventAg.ClickATIAllEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class StartUpdatingScopeClass
    {
        /// <summary>
        /// Tells the plotviewer to start drawing the scope
        /// </summary>
        public static void StartUpdatingScope()
        {
            EventAg.ScopeEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }

    public class StopGUIClass
    {
        /// <summary>
        /// Tells the GUI to stop sending communication
        /// </summary>
        public static void StopGUI()
        {
            EventAg.StopGUIAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }

    public class ClearResetClass
    {
        /// <summary>
        /// Tells the GUI to clear the reset button
        /// </summary>
        public static void ClearReset()
        {
            EventAg.ClearResetAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class SetResetClass
    {
        /// <summary>
        /// Tells the GUI to set the reset button
        /// </summary>
        public static void SetReset()
        {
            EventAg.SetResetAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class ClearLPClass
    {
        /// <summary>
        /// Tells the GUI to clear the LP button
        /// </summary>
        public static void ClearLP()
        {
            EventAg.ClearLPAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class SetLPClass
    {
        /// <summary>
        /// Tells the GUI to set the LP button
        /// </summary>
        public static void SetLP()
        {
            EventAg.SetLPAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class StartStreamingClass
    {
        /// <summary>
        /// Tells the GUI to start streaming
        /// </summary>
        public static void StartStreaming()
        {
            EventAg.StartStreamingAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class DrawTPClass
    {
        /// <summary>
        /// Tells Trackpad.cs to draw tp
        /// </summary>
        public static void DrawTrackpad()
        {
            EventAg.DrawTPEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class DrawRXTXClass
    {
        /// <summary>
        /// Tells GUI.cs to draw RxTx
        /// </summary>
        public static void DrawRxTx()
        {
            EventAg.DrawRxTxMappingEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }

    public class DrawTPInputGridClass
    {
        /// <summary>
        /// Tells TPInputGrid to refresh
        /// </summary>
        public static void DrawTPInputGrid()
        {
            EventAg.DrawTPInputGridEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }

    public class ReStartStreamingClass
    {
        /// <summary>
        /// Tells the GUI to restart streaming
        /// </summary>
        public static void ReStartStreaming()
        {
            EventAg.ReStartStreamingAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }

    public class ReadButtonPress
    {
        /// <summary>
        /// Tells the GUI that the Read button was pressed
        /// </summary>
        public static void ExecuteRead()
        {
            EventAg.ReadButtonPressAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class WriteButtonPress
    {
        /// <summary>
        /// Tells the GUI that the Write button was pressed
        /// </summary>
        public static void ExecuteWrite()
        {
            EventAg.WriteButtonPressAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }

    public class ToggleEngineeringSettingsClass
    {
        /// <summary>
        /// Tells the GUI to toggle the engineering settings
        /// </summary>
        public static void ToggleEngineeringSettings()
        {
            EventAg.ToggleEngineeringSettingsEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }

    public class ReadStreamingDataClass
    {
        /// <summary>
        /// Tells the GUI to read the streaming data
        /// </summary>
        public static void ReadStreamingData()
        {
            EventAg.ReadStreamingDataEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class ImportFromEEPROMClass
    {
        public static void ImportFromEEPROM()
        {
            EventAg.ImportFromEEPROMEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class ReadFromEEPROMClass
    {
        public static void ReadFromEEPROM()
        {
            EventAg.ReadFromEEPROMEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class RefreshFromLiveDataClass
    {
        public static void RefreshLiveValuesForEEPROM()
        {
            EventAg.RefreshLiveValuesForEEPROMEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class Message
    {
        public string MessageText { get; set; }
        public Brush MessageColor { get; set; }

    }
    public class MessageClass
    {
        public static void PublishMessage(string MessageText, Brush MessageColor)
        {
            // The payload type must match what the subscribers asked for; a subscriber to the
            // plain PubSubEvent on this aggregator does not receive these messages.
            PubSubEvent<Message> pubsubevent = EventAg.MessagesAggregator.GetEvent<PubSubEvent<Message>>();
            // Each call publishes a new Message, so a subscriber that holds on to one does not see
            // later messages.
            Message message = new Message()
            {
                MessageText = MessageText,
                MessageColor = MessageColor
            };

            pubsubevent.Publish(message);
        }
    }
    public class EEPROMStatus
    {
        public string StatusText { get; set; }
        public Brush StatusColor { get; set; }

    }
    public class EEPROMStatusClass
    {
        public static void PublishStatus(string MessageText, Brush MessageColor)
        {
            // Status goes through its own aggregator, separate from the general messages, so the
            // two displays update independently.
            PubSubEvent<EEPROMStatus> pubsubevent = EventAg.EEPROMAggregator.GetEvent<PubSubEvent<EEPROMStatus>>();
            EEPROMStatus status = new EEPROMStatus()
            {
                StatusText = MessageText,
                StatusColor = MessageColor
            };

            pubsubevent.Publish(status);
        }

    }
    public class EventLogEntry
    {
        public string EventLogEntryText { get; set; }
        public Brush EventLogEntryColor { get; set; }

    }
    public class EventLogEntryClass
    {
        public static void PublishEventLogEntry(string EventLogEntryText, Brush EventLogEntryColor)
        {
            // Log entries have their own aggregator and payload type, apart from messages and
            // status.
            PubSubEvent<EventLogEntry> pubsubevent = EventAg.EventLogEntriesAggregator.GetEvent<PubSubEvent<EventLogEntry>>();
            EventLogEntry event1 = new EventLogEntry()
            {
                EventLogEntryText = EventLogEntryText,
                EventLogEntryColor = EventLogEntryColor
            };

            pubsubevent.Publish(event1);
        }
    }

    public class DeviceManager
    {
        public string DoNotShowPopUp { get; set; }

    }
}
