/*
 * Converts one register byte to and from the bit-field settings it holds.
 * CalculatePropertiesFromHexValue walks the properties and, depending on each TypeOfControl,
 * extracts that property's field and stores it in the property's bound value. The field is either
 * a contiguous bit range or a scattered bit list. CalculateHexValueFromProperties starts from the
 * current HexValue and overwrites only each property's field bits. Settings that span two bytes
 * reach their other byte through the static FindByte lookup; while it is unset, the parts held in
 * the other byte are skipped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CommonModule
{
    /// <summary>
    /// One register byte of the settings tree. HexValue is the byte as the chip holds it;
    /// Properties are the settings (bit fields) in it. CalculatePropertiesFromHexValue unpacks
    /// the byte into its properties after a read or a .h import, CalculateHexValueFromProperties
    /// packs them back before a write. Bits that no property covers keep their value.
    /// </summary>
    public class ByteModel : INotifyPropertyChanged, ICloneable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Finds a byte by its address key ("0xNN_i"). The settings tree's register map sets it,
        /// so that a setting spanning two bytes can reach its other byte.
        /// </summary>
        public static Func<string, ByteModel> FindByte { get; set; }

        public string Name { get; set; }

        public List<PropertyModel> Properties { get; set; } = new List<PropertyModel>();

        private byte _hexValue;
        public byte HexValue
        {
            get => _hexValue;
            // Notifies only on a real change, so assigning the same byte again does not refresh
            // bindings.
            set { if (_hexValue != value) { _hexValue = value; OnPropertyChanged(); } }
        }

        private bool _changed;
        /// <summary>Whether HexValue differs from the value last read from the chip.</summary>
        public bool Changed
        {
            get => _changed;
            set { if (_changed != value) { _changed = value; OnPropertyChanged(); } }
        }

        /// <summary>Sets every property from HexValue.</summary>
        public void CalculatePropertiesFromHexValue()
        {
            // Iterates a copy of the list, not Properties itself.
            foreach (PropertyModel property in Properties.ToList())
            {
                switch (property.TypeOfControl)
                {
                    case "TreeCheck":
                        // A checkbox reads a single bit: Index 3 with HexValue 0x08 gives
                        // TreeCheck true.
                        property.TreeCheck = GetBits(HexValue, property.Index, property.Index) == 1;
                        break;

                    case "TreeRadio":
                        // The field value is the option index itself: a 2-bit field holding 2
                        // selects the third option, and a value with no matching option leaves
                        // none selected.
                        property.SelectOption(GetField(property));
                        break;

                    case "TreeRadioDiscrete":
                        // With RadioDiscreteValues, the option is the value's position in that
                        // list (-1 if absent). Without the list, a one-hot field maps to its bit,
                        // so field 4 gives option 2.
                        property.SelectOption(property.RadioDiscreteValues?.IndexOf(GetField(property)) ?? OptionOfBit(GetField(property)));
                        break;

                    case "TreeRadioDiscreteDependant":
                        // Dependant values are strings, parsed as decimal or 0x hex; the first
                        // matching entry wins.
                        property.SelectOption(IndexOfDependantValue(property, GetField(property)));
                        break;

                    case "TreeSlider":
                    case "TreeHexIntInput":
                        property.TreeSlider = GetField(property);
                        break;

                    case "MultiByteProperty_0":
                    case "MultiByteProperty_0_HexIntInput":
                    case "MultiByteProperty_0_ComboBox_Discrete":
                        // Merges this byte's field into the whole value at MultiByteStartIndex: an
                        // 8-bit field with MultiByteStartIndex 8 fills bits 8..15 of TreeSlider.
                        property.SetTotalValueBits(property.MultiByteStartIndex, Width(property), GetField(property));
                        break;

                    case "MultiByteProperty_1":
                        // The _1 part writes into the _0 property at OtherAddress; without a
                        // lookup or a match, these bits are dropped.
                        FindMultiByteProperty_0(property)?.SetTotalValueBits(property.MultiByteStartIndex, Width(property), GetField(property));
                        break;

                    case "MultiBitProperty":
                        int value = GetField(property);
                        ByteModel other = property.OtherAddress != null ? FindByte?.Invoke(property.OtherAddress) : null;
                        if (other != null)
                        {
                            // The other byte's bits go above this byte's field: a field of width 4
                            // plus other bits 0b11 gives value |= 0b11 << 4, that is 48 more.
                            value |= GetBits(other.HexValue, property.StartIndex_2, property.EndIndex_2) << Width(property);
                        }
                        property.TreeSlider = value;
                        break;
                }
            }
        }

        /// <summary>Sets HexValue from the properties.</summary>
        public void CalculateHexValueFromProperties()
        {
            // Starting from the current HexValue keeps the bits that no property covers.
            int hex = HexValue;
            foreach (PropertyModel property in Properties.ToList())
            {
                switch (property.TypeOfControl)
                {
                    case "TreeCheck":
                        hex = SetBits(hex, property.Index, property.Index, property.TreeCheck ? 1 : 0);
                        break;

                    case "TreeRadio":
                        // With no option selected, the field keeps its current bits.
                        int option = property.TreeRadioOptions.IndexOf(true);
                        if (option >= 0)
                        {
                            hex = SetField(hex, property, option);
                        }
                        break;

                    case "TreeRadioDiscrete":
                        int discrete = property.TreeRadioOptions.IndexOf(true);
                        if (discrete >= 0 && property.RadioDiscreteValues != null && discrete < property.RadioDiscreteValues.Count)
                        {
                            hex = SetField(hex, property, property.RadioDiscreteValues[discrete]);
                        }
                        else if (discrete >= 0 && property.RadioDiscreteValues == null)
                        {
                            // Without a value list, option i writes the one-hot value 1 << i, the
                            // inverse of OptionOfBit.
                            hex = SetField(hex, property, 1 << discrete);
                        }
                        break;

                    case "TreeRadioDiscreteDependant":
                        int dependant = property.TreeRadioOptions.IndexOf(true);
                        if (dependant >= 0 && property.RadioDiscreteValuesDependant != null && dependant < property.RadioDiscreteValuesDependant.Count
                            && TryParseValue(property.RadioDiscreteValuesDependant[dependant], out int dependantValue))
                        {
                            hex = SetField(hex, property, dependantValue);
                        }
                        break;

                    case "TreeSlider":
                    case "TreeHexIntInput":
                    case "MultiBitProperty":
                        // Only this byte's part is written: SetBits masks TreeSlider to the field
                        // width, so the bits above it are not stored here.
                        hex = SetField(hex, property, property.TreeSlider);
                        break;

                    case "MultiByteProperty_0":
                    case "MultiByteProperty_0_HexIntInput":
                    case "MultiByteProperty_0_ComboBox_Discrete":
                        // Shifts the whole value so its MultiByteStartIndex bit lands at the field
                        // start, and the mask cuts the rest: TotalValue 0x1234 with
                        // MultiByteStartIndex 8 gives 0x12.
                        hex = SetField(hex, property, property.TotalValue >> property.MultiByteStartIndex);
                        break;

                    case "MultiByteProperty_1":
                        PropertyModel primary = FindMultiByteProperty_0(property);
                        if (primary != null)
                        {
                            hex = SetField(hex, property, primary.TotalValue >> property.MultiByteStartIndex);
                        }
                        break;
                }
            }
            // The cast keeps the low 8 bits.
            HexValue = (byte)hex;
        }

        /// <summary>A copy for the snapshot of the register map; it shares the properties.</summary>
        public object Clone()
        {
            // MemberwiseClone also copies the event delegate; clearing it stops the copy from
            // notifying the original's subscribers. A new list means that adding or removing
            // entries in one list leaves the other list as it was.
            ByteModel copy = (ByteModel)MemberwiseClone();
            copy.PropertyChanged = null;
            copy.Properties = new List<PropertyModel>(Properties);
            return copy;
        }

        #region Bits

        private static int Width(PropertyModel property)
        {
            // The range is inclusive: StartIndex 2 and EndIndex 5 give width 4.
            return property.EndIndex - property.StartIndex + 1;
        }

        private static int GetBits(int value, int start, int end)
        {
            // For example, GetBits(0xB4, 2, 5): 0xB4 >> 2 = 0x2D, and 0x2D & 0xF = 0xD.
            return (value >> start) & ((1 << (end - start + 1)) - 1);
        }

        private static int SetBits(int value, int start, int end, int bits)
        {
            // Start 2 and end 5 give mask 0x3C; bits of the new value beyond the width are cut by
            // the mask.
            int mask = ((1 << (end - start + 1)) - 1) << start;
            return (value & ~mask) | ((bits << start) & mask);
        }

        /// <summary>The field's value in HexValue: its bit range, or its bit list.</summary>
        private int GetField(PropertyModel property)
        {
            if (property.Indices != null && property.Indices.Count > 0)
            {
                int value = 0;
                for (int k = 0; k < property.Indices.Count; k++)
                {
                    // Value bit k comes from byte bit Indices[k]: Indices 0,2,5 with HexValue 0x24
                    // gives 0b110, which is 6.
                    value |= GetBits(HexValue, property.Indices[k], property.Indices[k]) << k;
                }
                return value;
            }
            return GetBits(HexValue, property.StartIndex, property.EndIndex);
        }

        private static int SetField(int hex, PropertyModel property, int value)
        {
            if (property.Indices != null && property.Indices.Count > 0)
            {
                for (int k = 0; k < property.Indices.Count; k++)
                {
                    // Writes value bit k into byte bit Indices[k], one bit at a time; value bits
                    // beyond the list's length are ignored.
                    hex = SetBits(hex, property.Indices[k], property.Indices[k], (value >> k) & 1);
                }
                return hex;
            }
            return SetBits(hex, property.StartIndex, property.EndIndex, value);
        }

        /// <summary>The _0 part (same Name, at OtherAddress) that holds a multi-byte value.</summary>
        private static PropertyModel FindMultiByteProperty_0(PropertyModel part)
        {
            ByteModel other = part.OtherAddress != null ? FindByte?.Invoke(part.OtherAddress) : null;
            // Matches by Name and by a TypeOfControl starting with "MultiByteProperty_0", so all
            // three _0 forms qualify. Returns null when the byte or the property is missing.
            return other?.Properties.FirstOrDefault(p => p.Name == part.Name && (p.TypeOfControl?.StartsWith("MultiByteProperty_0") ?? false));
        }

        /// <summary>Without RadioDiscreteValues option i is bit i of the field alone: the set bit, or -1.</summary>
        private static int OptionOfBit(int field)
        {
            // Only the eight bits of a byte are tried; a field of zero or with several bits set
            // gives -1.
            for (int i = 0; i < 8; i++)
            {
                if (field == 1 << i)
                {
                    return i;
                }
            }
            return -1;
        }

        private static int IndexOfDependantValue(PropertyModel property, int value)
        {
            if (property.RadioDiscreteValuesDependant == null)
            {
                return -1;
            }
            for (int i = 0; i < property.RadioDiscreteValuesDependant.Count; i++)
            {
                // Entries that fail to parse are skipped, not treated as an error.
                if (TryParseValue(property.RadioDiscreteValuesDependant[i], out int optionValue) && optionValue == value)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>Reads "12" or "0x0C".</summary>
        private static bool TryParseValue(string text, out int value)
        {
            // Null text is treated as empty and fails to parse.
            text = text?.Trim() ?? "";
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                // "0x0C" parses as hex 12; "0C" without the prefix goes to the decimal branch and
                // fails.
                return int.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
            }
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        #endregion
    }
}
