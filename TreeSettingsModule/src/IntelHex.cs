using System;
using System.Collections.Generic;
using System.Globalization;

namespace TreeSettingsModule
{
    /// <summary>
    /// The records of an Intel HEX file as the hex export uses them: bytes are found by their
    /// absolute address (extended segment and extended linear address records give the upper
    /// part), changed in place, and each changed data record gets its checksum again. Record:
    /// ":LLAAAATT" + data + checksum, the checksum being the two's complement of the sum of the
    /// other bytes.
    /// </summary>
    public static class IntelHex
    {
        /// <summary>
        /// Puts each byte of <paramref name="bytes"/> (by absolute address) into the data record
        /// that holds its address. Returns the addresses that no data record holds; those are not
        /// written.
        /// </summary>
        public static List<uint> ReplaceBytes(List<string> lines, IDictionary<uint, byte> bytes)
        {
            HashSet<uint> placed = new HashSet<uint>();
            foreach ((int line, byte[] record, uint address) in DataRecords(lines))
            {
                bool changed = false;
                for (int i = 0; i < record[0]; i++)
                {
                    if (bytes.TryGetValue(address + (uint)i, out byte value))
                    {
                        record[4 + i] = value;
                        placed.Add(address + (uint)i);
                        changed = true;
                    }
                }
                if (changed)
                {
                    lines[line] = Format(record);
                }
            }

            List<uint> missing = new List<uint>();
            foreach (uint address in bytes.Keys)
            {
                if (!placed.Contains(address))
                {
                    missing.Add(address);
                }
            }
            missing.Sort();
            return missing;
        }

        /// <summary>
        /// The <paramref name="count"/> bytes from <paramref name="start"/>; a byte that no data
        /// record holds is null.
        /// </summary>
        public static byte?[] ReadBytes(List<string> lines, uint start, int count)
        {
            byte?[] result = new byte?[count];
            foreach ((int line, byte[] record, uint address) in DataRecords(lines))
            {
                for (int i = 0; i < record[0]; i++)
                {
                    long index = (long)(address + (uint)i) - start;
                    if (index >= 0 && index < count)
                    {
                        result[index] = record[4 + i];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Each data record with its line and the absolute address of its first byte; extended
        /// segment (02) and extended linear (04) address records set the upper part.
        /// </summary>
        private static IEnumerable<(int line, byte[] record, uint address)> DataRecords(List<string> lines)
        {
            uint upper = 0;
            for (int line = 0; line < lines.Count; line++)
            {
                byte[] record = Parse(lines[line]);
                if (record == null)
                {
                    continue;
                }
                switch (record[3])
                {
                    case 0x00:
                        yield return (line, record, upper + (uint)(record[1] << 8 | record[2]));
                        break;
                    case 0x02:
                        upper = (uint)(record[4] << 8 | record[5]) << 4;
                        break;
                    case 0x04:
                        upper = (uint)(record[4] << 8 | record[5]) << 16;
                        break;
                }
            }
        }

        /// <summary>The bytes of a record line (length, address, type, data, checksum), or null for a line that is no record.</summary>
        private static byte[] Parse(string line)
        {
            line = line?.Trim() ?? "";
            if (!line.StartsWith(":") || line.Length < 11)
            {
                return null;
            }
            byte[] record = new byte[(line.Length - 1) / 2];
            for (int i = 0; i < record.Length; i++)
            {
                record[i] = byte.Parse(line.Substring(1 + 2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            if (record.Length != record[0] + 5)
            {
                throw new FormatException("Intel HEX record length does not match its byte count: " + line);
            }
            return record;
        }

        private static string Format(byte[] record)
        {
            int sum = 0;
            for (int i = 0; i < record.Length - 1; i++)
            {
                sum += record[i];
            }
            record[record.Length - 1] = (byte)(-sum);
            return ":" + BitConverter.ToString(record).Replace("-", "");
        }
    }
}
