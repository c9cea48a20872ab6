using CommonModule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace TreeSettingsModule
{
    /// <summary>
    /// The register map of the settings tree: every register byte of /IC/Modules/Tree by its
    /// address key ("0xNN_i": block start address and byte index), the snapshot taken after the
    /// last read (to see what changed since), and the caches that find a setting's PropertyModel
    /// by its XML node or by its "Group/Byte/Bit" path.
    /// </summary>
    public static class ByteDictionary
    {
        /// <summary>
        /// The map of the current tree. Clearing it for a new tree also clears the property
        /// caches, which would otherwise hand out settings of the previous tree.
        /// </summary>
        public static ByteMap byteDict = new ByteMap();

        /// <summary>Copy of byteDict as last read from the chip.</summary>
        public static Dictionary<string, ByteModel> prevbyteDict = new Dictionary<string, ByteModel>();

        public static Dictionary<XmlNode, PropertyModel> _propertyCache = new Dictionary<XmlNode, PropertyModel>();

        public static Dictionary<string, PropertyModel> _propertyCache_string = new Dictionary<string, PropertyModel>();

        static ByteDictionary()
        {
            // A setting that spans two bytes reaches its other byte through the map.
            ByteModel.FindByte = GetByte;
        }

        /// <summary>The byte at <paramref name="address"/>, or null when the tree has none there.</summary>
        public static ByteModel GetByte(string address)
        {
            if (address != null && byteDict.TryGetValue(address, out ByteModel byteModel))
            {
                return byteModel;
            }
            return null;
        }

        /// <summary>Registers the byte at <paramref name="address"/>, replacing any byte there.</summary>
        public static void SetByte(string address, ByteModel byteModel)
        {
            byteDict[address] = byteModel;
        }

        /// <summary>A new dictionary with the same keys and a clone of each value.</summary>
        public static Dictionary<TKey, TValue> CloneDictionaryCloningValues<TKey, TValue>(Dictionary<TKey, TValue> original) where TValue : ICloneable
        {
            Dictionary<TKey, TValue> copy = new Dictionary<TKey, TValue>(original.Count, original.Comparer);
            foreach (KeyValuePair<TKey, TValue> entry in original)
            {
                copy.Add(entry.Key, (TValue)entry.Value.Clone());
            }
            return copy;
        }

        /// <summary>
        /// The setting at <paramref name="path"/> ("Group/Byte/Bit" under /IC/Modules/Tree), or
        /// null when the tree has no such node or its byte is not in the map.
        /// </summary>
        public static PropertyModel FindSetting(XmlNode treeNode, string path)
        {
            if (path != null && _propertyCache_string.TryGetValue(path, out PropertyModel cached))
            {
                return cached;
            }
            XmlNode node = treeNode?.SelectSingleNode(path);
            if (node == null)
            {
                return null;
            }
            if (_propertyCache.TryGetValue(node, out cached))
            {
                return cached;
            }
            return GetByte(node.ParentNode?.Attributes?["Address"]?.Value)?.Properties.FirstOrDefault(p => p.Name == node.Name);
        }

        /// <summary>
        /// A setting's value as the formulas and the other modules use it: a check box 1 or 0, a
        /// radio group the selected option (its value for discrete options), otherwise the number.
        /// </summary>
        public static int SettingValue(PropertyModel property)
        {
            switch (property.TypeOfControl)
            {
                case "TreeCheck":
                    return property.TreeCheck ? 1 : 0;
                case "TreeRadio":
                    return property.TreeRadioOptions.IndexOf(true);
                case "TreeRadioDiscrete":
                    int selected = property.TreeRadioOptions.IndexOf(true);
                    return selected >= 0 && property.RadioDiscreteValues != null && selected < property.RadioDiscreteValues.Count ? property.RadioDiscreteValues[selected] : selected;
                default:
                    return property.TreeSlider;
            }
        }

        public class ByteMap : Dictionary<string, ByteModel>
        {
            public new void Clear()
            {
                base.Clear();
                _propertyCache.Clear();
                _propertyCache_string.Clear();
            }
        }
    }
}
