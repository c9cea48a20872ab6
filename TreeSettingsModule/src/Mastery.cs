using CommonModule;
using System;
using System.Collections.Generic;
using System.Xml;

namespace TreeSettingsModule
{
    /// <summary>
    /// The Mastery table of a .hex: in the data block, one 4-byte transaction after another, each
    /// a 16-bit register address and a 16-bit value, little endian, as hex text ("0010","00FF");
    /// an erased slot reads "FFFF","FFFF".
    /// </summary>
    public static class Mastery
    {
        public static List<(string, string)> ReadTable(List<string> hexLines, uint start, int length)
        {
            byte?[] bytes = IntelHex.ReadBytes(hexLines, start, length);
            List<(string, string)> table = new List<(string, string)>();
            for (int i = 0; i + 3 < length; i += 4)
            {
                table.Add((Word(bytes[i], bytes[i + 1]), Word(bytes[i + 2], bytes[i + 3])));
            }
            return table;
        }

        /// <summary>The table's bytes by absolute address, for IntelHex.ReplaceBytes.</summary>
        public static Dictionary<uint, byte> TableBytes(List<(string, string)> table, uint start)
        {
            Dictionary<uint, byte> bytes = new Dictionary<uint, byte>();
            for (int i = 0; i < table.Count; i++)
            {
                ushort address = Convert.ToUInt16(table[i].Item1, 16);
                ushort value = Convert.ToUInt16(table[i].Item2, 16);
                uint at = start + (uint)(4 * i);
                bytes[at] = (byte)address;
                bytes[at + 1] = (byte)(address >> 8);
                bytes[at + 2] = (byte)value;
                bytes[at + 3] = (byte)(value >> 8);
            }
            return bytes;
        }

        /// <summary>
        /// One transaction per register of the tree (blocks marked ExcludeFromHFile left out):
        /// with two bytes per address, register StartAddress+k holds bytes 2k (low) and 2k+1.
        /// </summary>
        public static List<(string, string)> Transactions(XmlNode treeNode, int bytesPerAddress, Func<XmlNode, int> amountOfBytes)
        {
            List<(string, string)> transactions = new List<(string, string)>();
            int step = bytesPerAddress == 1 ? 1 : 2;
            foreach (XmlNode block in treeNode.ChildNodes)
            {
                string start = block.Attributes?["StartAddress"]?.Value;
                if (start == null || (block.Attributes["ExcludeFromHFile"]?.Value ?? "false") == "true")
                {
                    continue;
                }
                string hex = start.Split('x')[1];
                int count = amountOfBytes(block);
                for (int i = 0; i + step - 1 < count; i += step)
                {
                    ByteModel low = ByteDictionary.GetByte("0x" + hex + "_" + i);
                    ByteModel high = step == 2 ? ByteDictionary.GetByte("0x" + hex + "_" + (i + 1)) : null;
                    if (low == null || (step == 2 && high == null))
                    {
                        continue;
                    }
                    low.CalculateHexValueFromProperties();
                    high?.CalculateHexValueFromProperties();
                    int value = low.HexValue | (high?.HexValue ?? 0) << 8;
                    transactions.Add(((Convert.ToInt32(hex, 16) + i / step).ToString("X4"), value.ToString("X4")));
                }
            }
            return transactions;
        }

        private static string Word(byte? low, byte? high)
        {
            return ((high ?? 0xFF) << 8 | (low ?? 0xFF)).ToString("X4");
        }
    }
}
