using CommonModule;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace TreeSettingsModule
{
    /// <summary>
    /// The text of a settings .h file: one "#define NAME 0xNN" per register byte of the tree, in
    /// the form TreeSettingsModel.DecodeHFile reads back. Blocks marked ExcludeFromHFile="true"
    /// are left out. A block without byte nodes gives NAME_0..NAME_(AmountOfBytes-1); a byte node
    /// gives its name, or NAME_0 and NAME_1 when its setting also fills the next byte. The
    /// address goes in a "//" comment: DecodeHFile cuts a define at its first '/' only then.
    /// </summary>
    public static class HFile
    {
        public static List<string> Lines(XmlNode treeNode, string deviceName, string prefix)
        {
            string guard = deviceName.Replace('-', '_') + "_INIT_H";
            List<string> lines = new List<string>
            {
                "/* " + deviceName + " settings */",
                "#ifndef " + guard,
                "#define " + guard,
            };

            foreach (XmlNode block in treeNode.ChildNodes)
            {
                if (block.NodeType != XmlNodeType.Element || (block.Attributes["ExcludeFromHFile"]?.Value ?? "false") == "true")
                {
                    continue;
                }
                lines.Add("");
                lines.Add("/* " + (block.Attributes["Name"]?.Value ?? block.Name) + " */");

                if (block.ChildNodes.Count == 0)
                {
                    int amount = int.Parse(block.Attributes["AmountOfBytes"]?.Value ?? "0");
                    for (int i = 0; i < amount; i++)
                    {
                        string address = block.Attributes["StartAddress"].Value + "_" + i;
                        Define(lines, prefix + block.Name.ToUpper() + "_" + i, address);
                    }
                    continue;
                }

                HashSet<string> byteAddresses = new HashSet<string>(block.ChildNodes.Cast<XmlNode>()
                    .Select(n => n.Attributes?["Address"]?.Value).Where(a => a != null));
                foreach (XmlNode byteNode in block.ChildNodes)
                {
                    string address = byteNode.Attributes?["Address"]?.Value;
                    if (address == null || ByteDictionary.GetByte(address) == null)
                    {
                        continue;
                    }
                    string next = NextByte(address);
                    // A multi-byte setting keeps its second byte at the next address, which no
                    // byte node of the block names.
                    if (next != null && !byteAddresses.Contains(next) && ByteDictionary.GetByte(next) != null
                        && ByteDictionary.GetByte(address).Properties.Any(p => p.OtherAddress == next))
                    {
                        Define(lines, prefix + byteNode.Name.ToUpper() + "_0", address);
                        Define(lines, prefix + byteNode.Name.ToUpper() + "_1", next);
                    }
                    else
                    {
                        Define(lines, prefix + byteNode.Name.ToUpper(), address);
                    }
                }
            }

            lines.Add("");
            lines.Add("#endif /* " + guard + " */");
            return lines;
        }

        private static void Define(List<string> lines, string name, string address)
        {
            ByteModel register = ByteDictionary.GetByte(address);
            if (register == null)
            {
                return;
            }
            register.CalculateHexValueFromProperties();
            lines.Add("#define " + name + " 0x" + register.HexValue.ToString("X2") + " // " + address);
        }

        /// <summary>"0x10_2" gives "0x10_3"; an address without a byte index has no next byte here.</summary>
        private static string NextByte(string address)
        {
            string[] parts = address.Split('_');
            return parts.Length == 2 && int.TryParse(parts[1], out int index) ? parts[0] + "_" + (index + 1) : null;
        }
    }
}
