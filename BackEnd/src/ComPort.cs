using System;
using System.Collections.Generic;

namespace BackEnd
{
    /// <summary>
    /// A serial port of a bridge: its name (COMn), USB vendor and product IDs and description. Ports sort by name.
    /// </summary>
    public class ComPort : IComparable<ComPort>
    {
        public string name;
        public string vid;
        public string pid;
        public string description;

        public int CompareTo(ComPort other) => string.CompareOrdinal(name, other?.name);
    }

    /// <summary>
    /// Ports that port discovery leaves out.
    /// </summary>
    public static class Exclusions
    {
        public static ICollection<string> ExcludedComPorts = new List<string>();
    }

    // Classes that files import with "using static" and of which they use no member.
    public static class OpenFile { }

    public static class ICDevice { }

    public static class Constants { }
}
