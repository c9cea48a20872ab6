/*
 * Validates an IC description document held by ICModel.CurrentIC and reports each problem as an
 * ACTION, ERROR, WARNING or INFO message in that document's Errors collection through AddMessage.
 * Some checks also rewrite the document and save it to its file: they drop deprecated attributes,
 * stray text and unexpected docking-pane attributes. Path checks resolve against the live
 * document, with setting paths relative to /IC/Modules/Tree and byte counts read from
 * /IC/Streaming. Most validators gather every problem before returning, using a local flag where
 * true means invalid, and return its negation, so true means valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;

namespace CommonModule.XMLErrorMessages;

public class XMLValidator
{
    /// <summary>
    /// A single shared window is created when the class's static fields initialize and is centred
    /// on its owner. Every caller uses the same instance.
    /// </summary>
    public static Window LogWindow = new ValidationLogWindow { WindowStartupLocation = WindowStartupLocation.CenterOwner };
    
    /// <summary>
    /// Delegates entirely to ValidateSettingsPaths. It returns true only when every referenced path
    /// resolves.
    /// </summary>
    public static bool ValidatePopUpSettings(XmlNode popUpSettingsNode) 
    {
        return ValidateSettingsPaths(popUpSettingsNode);
    }

    /// <summary>
    /// Finds every descendant Setting element that has a Path attribute and checks that each path
    /// resolves under /IC/Modules/Tree. A null node returns false at once. Otherwise the method
    /// returns false only if at least one path could not be found.
    /// </summary>
    public static bool ValidateSettingsPaths(XmlNode popUpSettingsNode)
    {
        var result = false;
        if (popUpSettingsNode == null)
            return false;
        // Remembers paths already checked, so a path used by several settings is resolved and
        // reported only once.
        HashSet<string> validatedPaths = new HashSet<string>();
        var settingNodes = popUpSettingsNode.SelectNodes(".//Setting[@Path]");
        if (settingNodes == null)
            result = false;
        foreach (XmlNode childNode in settingNodes)
        {
            var pathValue = childNode.Attributes?["Path"]?.Value;
            if (!string.IsNullOrWhiteSpace(pathValue))
            {
                if (!validatedPaths.Add(pathValue))
                    continue; // Skip if the path has already been validated
                if (!IsSettingsPathValid(pathValue))
                {
                    // The location in the message is the element name of the Setting's
                    // great-grandparent, so the error is reported against the enclosing container
                    // rather than the Setting itself.
                    AddMessage("ERROR", "PopUpSettings", "", childNode.ParentNode.ParentNode.ParentNode.Name, "Path of '" + pathValue.ToString() + "' can not be found in tree.");
                    result = true;
                }
            }
        }
        return !result;
    }

    /// <summary>
    /// Checks a phase-angle dialog node. SinValuePath and CosValuePath must both be present and
    /// resolve under the tree, and a problem with either makes the result invalid. Missing
    /// Tolerance or ScalingFactor only produces warnings and does not affect the return value. With
    /// doShowMsg false the same checks run silently, so callers can test validity without adding
    /// messages.
    /// </summary>
    public static bool IsPhaseAngleDialogValid(XmlNode phaseAngleDialogNode, bool doShowMsg)
    {
        var result = false;
        if (phaseAngleDialogNode.Attributes["SinValuePath"] == null)
        {
            // The location string is the great-grandparent's element name, a colon, and its Header
            // attribute. The Header part is empty when that attribute is absent.
            if(doShowMsg)
                AddMessage("ERROR", "PopUpSettings", "", phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Name + ":" + phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value, "'Phase Angle Custom Dialog': 'SinValuePath' attribute is undefined.");
            result = true;
        }
        else
        {
            // Only reached when the attribute exists, so reading its Value here cannot meet a
            // missing attribute.
            if (!IsSettingsPathValid(phaseAngleDialogNode.Attributes["SinValuePath"].Value))
            {
                if (doShowMsg)
                    AddMessage("ERROR", "PopUpSettings", "", phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Name + ":" + phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value, "'Phase Angle Custom Dialog': 'SinValuePath' attribute value of '" + phaseAngleDialogNode.Attributes["SinValuePath"].Value + "' can not be found in tree.");
                result = true;
            }
        }

        if (phaseAngleDialogNode.Attributes["CosValuePath"] == null)
        {
            if (doShowMsg)
                AddMessage("ERROR", "PopUpSettings", "", phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Name + ":" + phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value, "'Phase Angle Custom Dialog': 'CosValuePath' attribute is undefined.");
            result = true;
        }
        else
        {
            if (!IsSettingsPathValid(phaseAngleDialogNode.Attributes["CosValuePath"].Value))
            {
                if (doShowMsg)
                    AddMessage("ERROR", "PopUpSettings", "", phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Name + ":" + phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value, "'Phase Angle Custom Dialog': 'CosValuePath' attribute value of '" + phaseAngleDialogNode.Attributes["CosValuePath"].Value + "' can not be found in tree.");
                result = true;
            }
        }

        // Tolerance and ScalingFactor are optional, so these branches only warn and never set
        // result.
        if (phaseAngleDialogNode.Attributes["Tolerance"] == null)
        {
            if (doShowMsg)
                AddMessage("WARNING", "PopUpSettings", "", phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Name + ":" + phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value, "'Phase Angle Custom Dialog': 'Tolerance' attribute is undefined, '1' will be used.");
        }

        if (phaseAngleDialogNode.Attributes["ScalingFactor"] == null)
        {
            if (doShowMsg)
                AddMessage("WARNING", "PopUpSettings", "", phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Name + ":" + phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value, "'Phase Angle Custom Dialog': 'ScalingFactor' attribute is undefined, '0x10000' will be used.");
        }
        return !result;
    }

    /// <summary>
    /// Checks a trackpad input grid setting. The three Max attributes on the setting itself are
    /// required. Each child node then needs Name, StartAddress and a DataType of int or bool,
    /// compared without regard to case. Every problem is recorded rather than stopping at the
    /// first, so one call can report several errors per child.
    /// </summary>
    public static bool IsTrackpadInputGridValid(XmlNode settingNode, bool doShowMsg)
    {
        var result = false;
        if(settingNode.Attributes["MaxChannels"] == null)
        {
            if (doShowMsg)
                AddMessage("ERROR", "PopUpSettings", "", settingNode.ParentNode.ParentNode.ParentNode.Name + ":" + settingNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value, "'Trackpad Input Grid': 'MaxChannels' attribute is undefined.");
            result = true;
        }
        if (settingNode.Attributes["MaxTxs"] == null)
        {
            if (doShowMsg)
                AddMessage("ERROR", "PopUpSettings", "", settingNode.ParentNode.ParentNode.ParentNode.Name + ":" + settingNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value, "'Trackpad Input Grid': 'MaxTxs' attribute is undefined.");
            result = true;
        }
        if (settingNode.Attributes["MaxRxs"] == null)
        {
            if (doShowMsg)
                AddMessage("ERROR", "PopUpSettings", "", settingNode.ParentNode.ParentNode.ParentNode.Name + ":" + settingNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value, "'Trackpad Input Grid': 'MaxRxs' attribute is undefined.");
            result = true;
        }
        // Each child is checked independently. Its location string appends "/.../" and the child's
        // element name to the usual great-grandparent path.
        foreach(XmlNode childNode in settingNode.ChildNodes)
        {
            if(childNode.Attributes["Name"] == null)
            {
                if(doShowMsg)
                    AddMessage("ERROR", "PopUpSettings", "", settingNode.ParentNode.ParentNode.ParentNode.Name + ":" + settingNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value + "/.../" + childNode.Name, "'Trackpad Input Grid': '" + childNode.Name + "' - 'Name' attribute is undefined.");
                result = true;
            }
            if(childNode.Attributes["StartAddress"] == null)
            {
                if (doShowMsg)
                    AddMessage("ERROR", "PopUpSettings", "", settingNode.ParentNode.ParentNode.ParentNode.Name + ":" + settingNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value + "/.../" + childNode.Name, "'Trackpad Input Grid': '" + childNode.Name + "' - 'StartAddress' attribute is undefined.");
                result = true;
            }
            if (childNode.Attributes["DataType"] == null)
            {
                if (doShowMsg)
                    AddMessage("ERROR", "PopUpSettings", "", settingNode.ParentNode.ParentNode.ParentNode.Name + ":" + settingNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value + "/.../" + childNode.Name, "'Trackpad Input Grid': '" + childNode.Name + "' - 'DataType' attribute is undefined.");
                result = true;
            }
            else
            {
                // Both comparisons lower-case the value, so "INT" and "Bool" are accepted while
                // anything else, such as "uint", is an error.
                if(childNode.Attributes["DataType"].Value.ToLower() != "int" && childNode.Attributes["DataType"].Value.ToLower() != "bool")
                {
                    if(doShowMsg)
                        AddMessage("ERROR", "PopUpSettings", "", settingNode.ParentNode.ParentNode.ParentNode.Name + ":" + settingNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value + "/.../" + childNode.Name, "'Trackpad Input Grid': '" + childNode.Name + "' - 'DataType' attribute value of '" + childNode.Attributes["DataType"].Value + "' is invalid, has to be 'int' or 'bool'.");
                    result = true;
                }
                else
                {
                    // The extra required attributes depend on the type. A bool child needs
                    // AmountOfBytesPerTx, while an int child needs both AmountOfBytesPerChannel
                    // and BitIndex.
                    if (childNode.Attributes["DataType"].Value.ToLower() == "bool")
                    {
                        if (childNode.Attributes["AmountOfBytesPerTx"] == null)
                        {
                            if (doShowMsg)
                                AddMessage("ERROR", "PopUpSettings", "", settingNode.ParentNode.ParentNode.ParentNode.Name + ":" + settingNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value + "/.../" + childNode.Name, "'Trackpad Input Grid': '" + childNode.Name + "' - 'AmountOfBytesPerTx' attribute is undefined, 'DataType' attribute value of '" + childNode.Attributes["DataType"].Value + "' requires it to be defined.");
                            result = true;
                        }
                    }
                    else if (childNode.Attributes["DataType"].Value.ToLower() == "int")
                    {
                        if (childNode.Attributes["AmountOfBytesPerChannel"] == null)
                        {
                            if (doShowMsg)
                                AddMessage("ERROR", "PopUpSettings", "", settingNode.ParentNode.ParentNode.ParentNode.Name + ":" + settingNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value + "/.../" + childNode.Name, "'Trackpad Input Grid': '" + childNode.Name + "' - 'AmountOfBytesPerChannel' attribute is undefined, 'DataType' attribute value of '" + childNode.Attributes["DataType"].Value + "' requires it to be defined.");
                            result = true;
                        }
                        if (childNode.Attributes["BitIndex"] == null)
                        {
                            if (doShowMsg)
                                AddMessage("ERROR", "PopUpSettings", "", settingNode.ParentNode.ParentNode.ParentNode.Name + ":" + settingNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value + "/.../" + childNode.Name, "'Trackpad Input Grid': '" + childNode.Name + "' - 'BitIndex' attribute is undefined, 'DataType' attribute value of '" + childNode.Attributes["DataType"].Value + "' requires it to be defined.");
                            result = true;
                        }
                    }
                }
            }
        }
        return !result;
    }

    
    /// <summary>
    /// Reports bytes whose element names repeat anywhere across all clusters of the tree. The
    /// element name is compared, not the Name attribute. The first occurrence is accepted and each
    /// later one is reported, so a name used three times yields two errors. Nothing is returned;
    /// results exist only as messages.
    /// </summary>
    public static void ValidateUniqueByteNames(XmlNode Tree)
    {
        List<string> addedByteNames = new List<string>();
        foreach (XmlNode cluster in Tree.ChildNodes)
        {
            foreach (XmlNode Byte in cluster.ChildNodes)
            {
                // List.Contains is a linear scan, so the check grows with the square of the number
                // of bytes. Adding after the check means the first occurrence itself is never
                // reported.
                if (addedByteNames.Contains(Byte.Name))
                {
                    AddMessage("ERROR", "Tree", Byte.Attributes["Address"]?.Value, cluster.Name + "/" + Byte.Name, "Byte does not have an unique name, neccesary for H-file import.");
                }

                addedByteNames.Add(Byte.Name);
            }
        }
    }

    /// <summary>
    /// Checks a byte node. Its Address attribute must exist and contain an underscore, and its Name
    /// attribute must exist. All three problems are checked independently, so a byte can produce up
    /// to two messages.
    /// </summary>
    public static bool ValidateByte(XmlNode Byte)
    {
        var result = false;
        HashSet<int> currentBitIndices = new HashSet<int>();
        if (Byte.Attributes["Address"] == null)
        {
            // These address errors use the three-argument AddMessage, so the node path is folded
            // into the message text instead of the address and node fields.
            AddMessage("ERROR", "Tree", Byte.ParentNode.Name + "/" + Byte.Name + "' does not have a 'Address' attribute defined");
            result = true;
        }
        else {
            if (!Byte.Attributes["Address"].Value.Contains("_"))
            {
                AddMessage("ERROR", "Tree", Byte.ParentNode.Name + "/" + Byte.Name + "' does not does not contain an underscore");
                result = true;
            }
        }
        if (Byte.Attributes["Name"] == null)
        {
            AddMessage("ERROR", "Tree", Byte.Attributes["Address"]?.Value, Byte.ParentNode.Name, " '" + Byte.Name + "' does not have a 'Name' attribute defined");
            result = true;
        }
        
        return !result;
    }

    /// <summary>
    /// Checks a bit node's Name and BitsIndex. The return value is driven by isErrorLogged rather
    /// than result. A missing Name therefore makes the bit invalid without blocking the range
    /// check, while any BitsIndex problem both invalidates the bit and skips that check.
    /// </summary>
    public static bool ValidateBit(XmlNode Bit)
    {
        var result = false;
        var isErrorLogged = false;
        // bitPath names the cluster, byte and bit elements. It is used as the node field of every
        // message from this bit.
        var bitPath = Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name;

        if (!ValidateIfAttributeExists(Bit, "Name"))
        {
            isErrorLogged = true;
        }

        if (!ValidateIfAttributeExists(Bit, "BitsIndex"))
        {
            result = true;
            isErrorLogged = true;
        }
        else
        {
            var bitsIndex = Bit.Attributes["BitsIndex"].Value;
            // A BitsIndex without a dash must be a single integer. One with a dash must split into
            // exactly two integers, so "1-2-3" is rejected here.
            if (!bitsIndex.Contains("-"))
            {
                if (!int.TryParse(bitsIndex, out _))
                {
                    AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, bitPath, "'BitsIndex' value (" + Bit.Attributes["BitsIndex"].Value + ") cannot be parsed as an int");
                    result = true;
                    isErrorLogged = true;
                }
            }
            else
            {
                var indexes = bitsIndex.Split('-');
                if (indexes.Length != 2 || !int.TryParse(indexes[0], out _) || !int.TryParse(indexes[1], out _))
                {
                    AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, bitPath, "'BitsIndex' value (" + Bit.Attributes["BitsIndex"].Value + ") connot be parsed as an int range");
                    result = true;
                    isErrorLogged = true;
                }
            }
        }

        // Reached only when BitsIndex exists and parsed, so reading it again is safe. IsRangeValid
        // also requires start <= end within 0..7: "3-5" passes, "5-3" parses but fails here, and
        // "8" fails as out of range.
        if (!result && !IsRangeValid(Bit.Attributes["BitsIndex"].Value, 0, 7))
        {
            AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, bitPath, "'BitsIndex' value (" + Bit.Attributes["BitsIndex"].Value + ") is not a valid range between 0 and 7");
            result = true;
            isErrorLogged = true;
        }
        return !isErrorLogged;
    }

    /// <summary>
    /// A Check bit must have a BitsIndex that parses as one integer. A missing attribute gives
    /// TryParse a null and fails the same way, so one message covers both cases.
    /// </summary>
    public static bool ValidateCheck(XmlNode Bit)
    {
        var bitPath = Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name;

        if (!int.TryParse(Bit.Attributes["BitsIndex"]?.Value, out _))
        {
            AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, bitPath, "'Check' must have a 'BitsIndex' that refers to a single parsable int between 0 and 7, currently set as '" + Bit.Attributes["BitsIndex"]?.Value + "'");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks a Radio bit. A deprecated AmountOfOptions attribute is removed and the whole document
    /// saved to disk immediately. The bit then passes as soon as one attribute name starts with
    /// "Value", in any case, followed by an integer. For example, "Value0" or "value12" pass, while
    /// "Values" or a bare "Value" do not, because the remaining text does not parse.
    /// </summary>
    public static bool ValidateRadio(XmlNode Bit)
    {
        var bitPath = Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name;
        if (Bit.Attributes["AmountOfOptions"] != null)
        {
            var attribute = Bit.Attributes["AmountOfOptions"];
            // The removal happens before the attribute loop below, so the collection is not
            // modified while it is being enumerated.
            Bit.Attributes.Remove(attribute);
            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.FileName);
            AddMessage("ACTION", "Tree", Bit.ParentNode.Attributes["Address"].Value, bitPath, "'AmountOfOptions' attribute is deprecated on Radio nodes and has been removed.");
        }
        foreach (XmlAttribute attribute in Bit.Attributes)
        {
            if (attribute.Name.StartsWith("Value", StringComparison.OrdinalIgnoreCase))
            {
                // Substring drops the five-character prefix, and only the remainder is parsed. The
                // first match returns true immediately.
                if(int.TryParse(attribute.Name.Substring("Value".Length), out int dummy))
                {
                    return true;
                }
            }
        }
        AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, bitPath, "'Radio' must have atleast one attribute starting with 'Value' and followed by an int value");
        return false;
    }

    /// <summary>
    /// Works the same way as ValidateRadio, but for ComboBox bits: the deprecated attribute is
    /// removed with a save, then at least one Value&lt;int&gt; attribute is required.
    /// </summary>
    public static bool ValidateComboBox(XmlNode Bit)
    {
        var bitPath = Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name;
        if (Bit.Attributes["AmountOfOptions"] != null)
        {
            var attribute = Bit.Attributes["AmountOfOptions"];
            Bit.Attributes.Remove(attribute);
            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.FileName);
            AddMessage("ACTION", "Tree", Bit.ParentNode.Attributes["Address"].Value, bitPath, "'AmountOfOptions' attribute is deprecated on ComboBox nodes and has been removed.");
        }
        foreach (XmlAttribute attribute in Bit.Attributes)
        {
            if (attribute.Name.StartsWith("Value", StringComparison.OrdinalIgnoreCase))
            {
                if (int.TryParse(attribute.Name.Substring("Value".Length), out int dummy))
                {
                    return true;
                }
            }
        }
        AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, bitPath, "'ComboBox' must have atleast one attribute starting with 'Value' and followed by an int value");
        return false;
    }

    /// <summary>
    /// For a SliderWithConversion, TypeOfConversion is mandatory. ValidateConversionOnSlider on its
    /// own would accept a missing attribute, so the missing case is rejected here first.
    /// </summary>
    public static bool ValidateSliderWithConversion(XmlNode Bit)
    {
        var result = false;
        var bitPath = Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name;
        if (Bit.Attributes["TypeOfConversion"] == null)
        {
            AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, bitPath, "'SliderWithConversion' does not have a 'TypeOfConversion' defined.");
            result = true;
        }
        else
        {
            if (!ValidateConversionOnSlider(Bit))
            {
                result = true;
            }
        }
        return !result;
    }

    /// <summary>
    /// Delegates to the DefaultDisplay check. An absent DefaultDisplay counts as valid.
    /// </summary>
    public static bool ValidateHexIntInput(XmlNode Bit)
    {
        if (!(ValidateHexIntInputDefaultDisplay(Bit)))
        {
            return false;
        }
        return true;
    }

    //--------- MultiByteProperty ---------//
    public static bool ValidateMultiByteProperty(XmlNode Bit)
    {
        // Runs the conversion check and the endianness check without short-circuiting, so both
        // sets of messages appear even when the first fails. The conversion is optional here,
        // because ValidateConversionOnSlider passes when TypeOfConversion is absent.
        var result = false;
        var bitPath = Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name;

        if (!(ValidateConversionOnSlider(Bit)))
        {
            result = true;
        }

        if(!(ValidateEndianness(Bit)))
        {
            result = true;
        }

        return !result;
    }


    //--------- MultiByteProperty_0 ---------//
    public static bool ValidateMultiByteProperty_0(XmlNode Bit)
    {
        // A MultiByteProperty_0 bit is one half of a value split across two bytes. It needs a
        // valid optional conversion, an AddressOfOtherByte attribute, a partner bit that links
        // back, and a TotalValueIndex that fits together with the partner's.
        var result = false;
        var bitPath = Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name;


        if (!(ValidateConversionOnSlider(Bit)))
        {
            result = true;
        }
        if (!(ValidateIfAttributeExists(Bit, "AddressOfOtherByte")))
        {
            result = true;
        }
        if (!(ValidateMultiByteProperty_0_Referencing(Bit)))
        {
            result = true;
        }
        else
        {
            if (!(ValidateMultiByteProperty_0_TotalValueIndex(Bit))) // Must be in here, otherwise we try to process if there is no refering attribute
            {
                result = true;
            }
        }

        return !result;
    }
    /// <summary>
    /// Discrete ComboBox variant of a split value. It has the same reference and TotalValueIndex
    /// checks, and also requires Values and Options lists with the same number of comma-separated
    /// entries.
    /// </summary>
    public static bool ValidateMultiByteProperty_0_Combobox_Discrete(XmlNode Bit)
    {
        var result = false;
        var bitPath = Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name;

        if (!(ValidateIfAttributeExists(Bit, "AddressOfOtherByte")))
        {
            result = true;
        }
        if (!(ValidateMultiByteProperty_0_Referencing(Bit)))
        {
            result = true;
        }
        else
        {
            if (!(ValidateMultiByteProperty_0_TotalValueIndex(Bit))) // Must be in here, otherwise we try to process if there is no refering attribute
            {
                result = true;
            }
        }

        // amountOfParameters is set when either list attribute is missing, which prevents the
        // split below from reading a null attribute.
        var amountOfParameters = false;
        if (!(ValidateIfAttributeExists(Bit, "Values")))
        {
            result = true;
            amountOfParameters = true;
        }
        if (!(ValidateIfAttributeExists(Bit, "Options")))
        {
            result = true;
            amountOfParameters = true;
        }
        if (!(amountOfParameters)) 
        {
            // Entries are counted only, not parsed. For example, Values "0,1,2" and Options
            // "Low,Mid,High" both give 3 entries and pass, while "0,1" against three options is
            // reported as a mismatch.
            var valuesList = Bit.Attributes["Values"].Value.Split(',');
            var optionsList = Bit.Attributes["Options"].Value.Split(',');

            if(valuesList.Length != optionsList.Length)
            {
                AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, bitPath, $"Mismatch, 'Options' ({Bit.Attributes["Options"].Value}) has {optionsList.Length} entries and 'Values' ({Bit.Attributes["Values"].Value}) has {valuesList.Length} entries.");
                result = true;
            }
        }

        return !result;
    }

    /// <summary>
    /// Hex/int input variant of a split value. It has the same reference and TotalValueIndex
    /// checks, plus the optional DefaultDisplay check.
    /// </summary>
    public static bool ValidateMultiByteProperty_0_HexIntInput(XmlNode Bit)
    {
        var result = false;
        var bitPath = Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name;

        if (!(ValidateIfAttributeExists(Bit, "AddressOfOtherByte")))
        {
            result = true;
        }
        if (!(ValidateMultiByteProperty_0_Referencing(Bit)))
        {
            result = true;
        }
        else
        {
            if (!(ValidateMultiByteProperty_0_TotalValueIndex(Bit))) // Must be in here, otherwise we try to process if there is no refering attribute
            {
                result = true;
            }
        }

        if (!ValidateHexIntInputDefaultDisplay(Bit))
        {
            result = true;
        }
        return !result;
    }

    // --------- MultiByteProperty_1 --------- //
    public static bool ValidateMultiByteProperty_1(XmlNode Bit)
    {
        // A MultiByteProperty_1 bit needs AddressOfOtherByte and a TotalValueIndex. Unlike the _0
        // variants it does not check that the partner links back or that the two ranges join.
        var result = false;
        var bitPath = Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name;
        if (!(ValidateIfAttributeExists(Bit, "AddressOfOtherByte")))
        {
            result = true;
        }
        if (Bit.Attributes["TotalValueIndex"] != null)
        {
            // Split never returns null, so this test always passes. The int.Parse calls exist only
            // to throw on bad text, so that the catch can report it as unparsable; the parsed
            // values themselves are not used.
            var indexes = Bit.Attributes["TotalValueIndex"].Value.Split('-');
            if (indexes != null)
            {
                try
                {
                    if (indexes.Length == 2) // Contains range
                    {
                        var low = int.Parse(indexes[0]);
                        var high = int.Parse(indexes[1]);
                    }
                    else // Contains single int
                    {
                        var single = int.Parse(indexes[0]);
                    }

                    // A value that parses can still fail here. For example, "9-3" is reversed and
                    // is rejected because IsRangeValid requires start <= end, and a value above 16
                    // is rejected as out of bounds.
                    if (!IsRangeValid(Bit.Attributes["TotalValueIndex"].Value, 0, 16))
                    {
                        AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, bitPath, "'TotalValueIndex' value (" + Bit.Attributes["TotalValueIndex"].Value + ") is not a valid range between 0 and 15.");
                        result = true;
                    }
                }
                catch
                {
                    AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, bitPath, "'TotalValueIndex' value (" + Bit.Attributes["TotalValueIndex"].Value + ") is not a parsable range or int.");
                    result = true;
                }
            }
        }
        else
        {
            AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, bitPath, "'MultiByteProperty_1' does not have a 'TotalValueIndex' attribute defined");
            result = true;
        }
        return !result;
    }

    /// <summary>
    /// Compares this bit with its partner: the sibling byte whose Address equals
    /// AddressOfOtherByte, and within it the bit with the same element name whose
    /// AddressOfOtherByte points back. Each TotalValueIndex must cover as many positions as its
    /// BitsIndex, and the two TotalValueIndex ranges must not overlap and must be adjacent. Any
    /// exception, such as a missing attribute or bad number, makes the result invalid without a
    /// message of its own.
    /// </summary>
    private static bool ValidateTotalValueIndex(XmlNode Bit)
    {
        var result = false;
        var referenceAddress = Bit.Attributes["AddressOfOtherByte"].Value;
        var currentAddress = Bit.ParentNode.Attributes["Address"].Value;
        var currentName = Bit.Name;

        XmlNode referencedNode = null;
        var matchFound = false;

        // Only the first sibling with the matching Address is searched. Breaking out of the outer
        // loop stops further siblings with the same Address from being considered.
        foreach (XmlNode node in Bit.ParentNode.ParentNode.ChildNodes)
        {
            if (node.Attributes?["Address"]?.Value == referenceAddress)
            {
                foreach (XmlNode Bit_ in node.ChildNodes)
                {
                    var refAddr = Bit_.Attributes?["AddressOfOtherByte"]?.Value;
                    var refName = Bit_.Name;

                    if (refAddr == currentAddress && refName == currentName)
                    {
                        matchFound = true;
                        referencedNode = Bit_;
                        break;
                    }
                }
                break;
            }
        }

        (int min, int max) GetRange(string idx)
        {
            // Turns "a-b" into an ordered (low, high) pair and a single number into (n, n), so
            // "7-0" becomes (0, 7). int.Parse throws on bad text, and that exception is caught by
            // the enclosing try.
            if (idx.Contains("-"))
            {
                var parts = idx.Split('-');
                int rance_low = int.Parse(parts[0]), range_high = int.Parse(parts[1]);
                return (Math.Min(rance_low, range_high), Math.Max(rance_low, range_high));
            }
            else
            {
                var val = int.Parse(idx);
                return (val, val);
            }
        }

        try
        {
            var current = Bit.Attributes["TotalValueIndex"].Value;
            var (curLow, curHigh) = GetRange(current);
            var currentBitIndices = Bit.Attributes["BitsIndex"].Value;
            if(currentBitIndices != null)
            {
                // The widths must agree. For example, TotalValueIndex "8-15" expands to 8
                // positions and BitsIndex "0-7" to 8, which passes, while "8-15" against "0-3" is
                // a mismatch.
                if(CountExpandedIndices(current) != CountExpandedIndices(currentBitIndices))
                {
                    AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name, "Mismatch between 'TotalValueIndex' (" + current + ") and 'BitsIndex' (" + currentBitIndices + ").");
                    result = true;
                }
            }
                
            
            if (matchFound)
            {
                var other = referencedNode.Attributes["TotalValueIndex"]?.Value;
                int otherLow = 0, otherHigh = 0;
                (otherLow, otherHigh) = GetRange(other);
                var otherBitIndices = referencedNode.Attributes["BitsIndex"].Value;
                // The partner's BitsIndex must be an ascending range within 0..7 before its width
                // is compared. Otherwise the pair is marked invalid without a separate message,
                // because the partner's own bit check reports that.
                if(IsRangeValid(otherBitIndices, 0, 7))
                {
                    if (otherBitIndices != null)
                    {
                        if (CountExpandedIndices(other) != CountExpandedIndices(otherBitIndices))
                        {
                            AddMessage("ERROR", "Tree", referencedNode.ParentNode.Attributes["Address"].Value, referencedNode.ParentNode.ParentNode.Name + "/" + referencedNode.ParentNode.Name + "/" + referencedNode.Name, "Mismatch between 'TotalValueIndex' (" + other + ") and 'BitsIndex' (" + otherBitIndices + ").");
                            result = true;
                        }
                    }
                }
                else
                {
                    result = true;
                }

                // This is the standard interval-overlap test. For example, current 0-7 against
                // other 4-11 overlaps because 0 <= 11 and 4 <= 7.
                if ((curLow <= otherHigh) && (otherLow <= curHigh))
                {
                    AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name, "'TotalValueIndex' attributes that reference each other but overlap : '" + Bit.Attributes["TotalValueIndex"].Value + ", " + referencedNode.Attributes["TotalValueIndex"].Value + "'");
                    result = true;
                }
                else if (curHigh != (otherLow - 1) && otherHigh != (curLow - 1))
                {
                    // Without overlap, the ranges must touch at one end. For example, current 0-7
                    // and other 8-15 pass since 7 == 8 - 1, but current 0-6 and other 8-15 leave
                    // position 7 uncovered and are reported.
                    AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name, referencedNode.ParentNode.ParentNode.Name + " / " + referencedNode.ParentNode.Name + "/" + referencedNode.Name + " have 'TotalValueIndex' values that do not form a continuous range: '" + current + ", " + other + "'");
                    result = true;
                }
            }
        }
        catch
        {
            result = true;
        }

        return !result;
    }

    /// <summary>
    /// A missing Endian attribute only warns and still counts as valid. When present, the value
    /// must be little or big in any case, and anything else is an error.
    /// </summary>
    private static bool ValidateEndianness(XmlNode Bit)
    {
        var result = false;
        if (Bit.Attributes["Endian"] == null)
        {
            AddMessage("WARNING", "Tree", Bit.ParentNode.Attributes["Address"].Value, Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name, "'Endian' attribute undefined for MultiByteProperty, will default to 'little'.");
            result = false;
        }
        else
        {
            switch (Bit.Attributes["Endian"].Value.ToLower())
            {
                case "little":
                    result = false;
                    break;
                case "big":
                    result = false;
                    break;
                default:
                    AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name, "'Endian' attribute has a value of '" + Bit.Attributes["Endian"].Value + "' for MultiByteProperty, which is an invalid option. 'Little' or 'Big' is expected");
                    result = true;
                    break;
            }
        }
        return !result;
    }

    /// <summary>
    /// An absent TypeOfConversion is accepted, so callers that require it check for it themselves.
    /// Each known type adds its own requirement. Multiply needs MultiplyWith or MultiplyWithNode,
    /// Percentage needs DivideWith, and Math needs a Conversion child with an Expression attribute.
    /// Names are compared after lower-casing.
    /// </summary>
    private static bool ValidateConversionOnSlider(XmlNode Bit)
    {
        var result = false;
        var bitPath = Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name;
        if (Bit.Attributes["TypeOfConversion"] != null)
        {
            var typeOfConversion = Bit.Attributes["TypeOfConversion"].Value.ToLower();
            switch (typeOfConversion.ToLower())
            {
                case "twoscomplement":
                    break;
                case "multiply":
                    if(Bit.Attributes["MultiplyWith"] == null && Bit.Attributes["MultiplyWithNode"] == null)
                    {
                        AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name, "'Multiply' conversion does not have a 'MultiplyWith' or 'MultiplyWithNode' attribute defined.");
                        result = true;
                    }
                    break;
                case "percentage":
                    if(Bit.Attributes["DivideWith"] == null)
                    {
                        AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name, "'Percentage' conversion does not have a 'DivideWith' attribute defined.");
                        result = true;
                    }
                    break;
                case "math":
                    // SelectSingleNode with a bare name looks only at direct children of the bit,
                    // so a Conversion element nested deeper is not found.
                    var mathNode = Bit.SelectSingleNode("Conversion");
                    if (mathNode == null)
                    {
                        AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name, "'Math' conversion does not have a 'Conversion' node defined");
                        result = true;
                        break;
                    }
                    if (mathNode.Attributes["Expression"] == null)
                    {
                        AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name, "'Math' conversion does not have an 'Expression' attribute defined under the 'Conversion' node");
                        result = true;
                        break;
                    }
                    break;
                default:
                    AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, bitPath, " '" + typeOfConversion + "' is not a valid 'TypeOfConversion'");
                    result = true;
                    break;
            }
        }

        return !result;
    }

    /// <summary>
    /// Counts the positions described by a comma list of single indices and ranges, such as
    /// "0-3,5", which gives 4 + 1 = 5. Ranges count the same in either direction through Math.Abs,
    /// so "7-0" gives 8. Parts that do not parse add nothing, and empty input gives 0.
    /// </summary>
    private static int CountExpandedIndices(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
            return 0;

        int count = 0;

        foreach (var part in input.Split(','))
        {
            if (part.Contains("-"))
            {
                // Only the first two pieces are used, so "1-2-3" counts as the range 1-2.
                var range = part.Split('-');
                if (int.TryParse(range[0], out int start) && int.TryParse(range[1], out int end))
                {
                    count += Math.Abs(end - start) + 1;
                }
            }
            else
            {
                if (int.TryParse(part, out _))
                {
                    count++;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Accepts one integer or one ascending "start-end" range, both within min..max inclusive.
    /// Commas are not supported: "1,2" fails the parse. A leading minus sign is taken as the range
    /// separator, so "-1" splits into an empty start and fails.
    /// </summary>
    public static bool IsRangeValid(string input, int min, int max)
    {
        if (string.IsNullOrWhiteSpace(input))
            return false;

        if (input.Contains("-"))
        {
            var parts = input.Split('-');
            if (parts.Length != 2) return false;

            return int.TryParse(parts[0], out int start) &&
                int.TryParse(parts[1], out int end) &&
                start >= min && end <= max && start <= end;
        }

        return int.TryParse(input, out int val) && val >= min && val <= max;
    }

    /// <summary>
    /// Checks that a split-value bit and its partner reference each other. It is skipped, and
    /// passes, when AddressOfOtherByte or the parent's Address is missing. A byte that points to
    /// its own address is rejected. Otherwise a sibling byte with that address must exist, and it
    /// must hold a bit with the same element name whose AddressOfOtherByte points back here.
    /// </summary>
    public static bool ValidateMultiByteProperty_0_Referencing(XmlNode Bit)
    {
        var result = false;
        var bitPath = Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name;

        if (Bit.Attributes["AddressOfOtherByte"] != null && Bit.ParentNode.Attributes["Address"] != null)
        {
            var currentAddress = Bit.ParentNode.Attributes["Address"].Value;
            var referenceAddress = Bit.Attributes["AddressOfOtherByte"].Value;

            if (referenceAddress == currentAddress)
            {
                AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, bitPath, "'AddressOfOtherByte' = '"+ referenceAddress + "' is the same as the 'Address' of the current byte. Another byte should be referenced.");
                result = true;
            }
            else
            {
                var currentName = Bit.Name;
                var addressFound = false;
                var bitFound = false;

                // Siblings are the children of the grandparent, meaning bytes in the same cluster.
                // Only the first byte with a matching Address is examined.
                foreach (XmlNode node in Bit.ParentNode.ParentNode.ChildNodes)
                {
                    if (node.Attributes?["Address"]?.Value == referenceAddress)
                    {
                        addressFound = true;
                        foreach (XmlNode bit in node.ChildNodes)
                        {
                            var refAddr = bit.Attributes?["AddressOfOtherByte"]?.Value;
                            var refName = bit.Name;

                            if (refAddr == currentAddress && refName == currentName)
                            {
                                bitFound = true;
                                break;
                            }
                        }
                        break;
                    }
                }
                if (!addressFound)
                {
                    AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, bitPath, "References 'AddressOfOtherByte' = '" + referenceAddress + "', but no sibling node has a matching 'Address' attribute");
                    result = true;
                }
                // When the address is not found, bitFound also stays false, so a missing partner
                // byte produces both messages.
                if (!bitFound)
                {
                    AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, bitPath, "References '" + referenceAddress + "', but no child node of the referenced node (with the same name '" + currentName + "') links back to this node's Address '" + currentAddress + "'");
                    result = true;
                }
            }
        }

        return !result;
    }

    /// <summary>
    /// Requires TotalValueIndex, checks that it parses and lies within 0..16, then runs the
    /// cross-check against the partner in ValidateTotalValueIndex. Callers run this only after the
    /// reference check has passed, so a partner is expected to exist.
    /// </summary>
    public static bool ValidateMultiByteProperty_0_TotalValueIndex(XmlNode Bit)
    {
        var bitPath = Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name;
        var result = false; // {false = valid} {true = invalid}
        if (Bit.Attributes["TotalValueIndex"] != null)
        {
            // As in ValidateMultiByteProperty_1, the int.Parse calls serve only to throw on
            // unparsable text so that the catch below reports it.
            var indexes = Bit.Attributes["TotalValueIndex"].Value.Split('-');
            if (indexes != null)
            {
                try
                {
                    if(indexes.Length == 2) // Contains range
                    {
                        var low = int.Parse(indexes[0]);
                        var high = int.Parse(indexes[1]);
                    }
                    else // Contains single int
                    {
                        var single = int.Parse(indexes[0]);
                    }
                    
                    if(!IsRangeValid(Bit.Attributes["TotalValueIndex"].Value, 0, 16))
                    {
                        AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, bitPath, "'TotalValueIndex' value (" + Bit.Attributes["TotalValueIndex"].Value + ") is not a valid range between 0 and 15");
                        result = true;
                    }
                    // This runs even when the range check above failed, so mismatch and continuity
                    // messages can appear together with a range error.
                    if(!(ValidateTotalValueIndex(Bit)))
                    {
                        result = true;
                    }
                }
                catch
                {
                    AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, bitPath, "'TotalValueIndex' value (" + Bit.Attributes["TotalValueIndex"].Value + ") is not a parsable range or int");
                    result = true;
                }
            }
        }
        else
        {
            AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, bitPath, "'TotalValueIndex' attribute not defined");
            result = true;
        }
        return !result;
    }

    /// <summary>
    /// Reports a missing attribute with the parent byte's Address and the cluster/byte/bit path. An
    /// attribute whose Value is null counts as missing.
    /// </summary>
    public static bool ValidateIfAttributeExists(XmlNode Bit, string attribute)
    {
        var bitPath = Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name;
        if (Bit.Attributes[attribute]?.Value == null)
        {
            AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, bitPath, "'" + attribute + "' attribute not defined.");
            return false;
        }
        return true;
    }

    /// <summary>
    /// DefaultDisplay is optional, and when present it must be hex or int in any case. The message
    /// shows the lower-cased value, not the original text.
    /// </summary>
    public static bool ValidateHexIntInputDefaultDisplay(XmlNode Bit)
    {
        string bitPath = Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name;
        var attribute = Bit.Attributes["DefaultDisplay"];

        if (attribute != null)
        {
            if (attribute.Value.ToLower() != "hex" && attribute.Value.ToLower() != "int")
            {
                AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, bitPath, "'HexIntInput' does not have a valid 'DefaultDisplay' attribute defined. Expected 'int' or 'hex' and got '"+attribute.Value.ToLower()+"'");
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Expands a comma list of indices and ranges into individual integers, always ascending within
    /// a range, so "3-1" yields 1, 2, 3. As an iterator, it throws FormatException only when
    /// enumeration reaches a bad part, not when the method is called.
    /// </summary>
    private static IEnumerable<int> ParseBits(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) yield break;

        var parts = value.Split(',');

        foreach (var part in parts)
        {
            if (part.Contains("-"))
            {
                var range = part.Split('-');
                if (range.Length != 2 ||
                    !int.TryParse(range[0], out int start) ||
                    !int.TryParse(range[1], out int end))
                    throw new FormatException($"Invalid range format: '{part}'");

                for (int i = Math.Min(start, end); i <= Math.Max(start, end); i++)
                    yield return i;
            }
            else if (int.TryParse(part, out int bit))
            {
                yield return bit;
            }
            else
            {
                throw new FormatException($"Invalid bit index: '{part}'");
            }
        }
    }

    /// <summary>
    /// Appends a message, then re-sorts the whole collection by type order and then by module.
    /// Clearing and re-adding keeps the same collection object, so anything already holding Errors
    /// sees the sorted content. LINQ's OrderBy is stable, so messages with equal type and module
    /// keep their insertion order.
    /// </summary>
    public static void AddMessage(string type, string module, string message) 
    {
        var messages = ICModel.CurrentIC.Errors;
        messages.Add(new XMLValidatorMessage(type, module, message));
        var sortedMessages = messages
            .OrderBy(e => GetTypeOrder(e.Type))
            .ThenBy(e => e.Module)
            .ToList();

        messages.Clear();
        foreach (var item in sortedMessages)
        {
            messages.Add(item);
        }
    }
    /// <summary>
    /// Same append-and-re-sort as the three-argument overload, for messages that carry an address
    /// and a node path.
    /// </summary>
    public static void AddMessage(string type, string module, string address, string node, string message)
    {
        var messages = ICModel.CurrentIC.Errors;
        messages.Add(new XMLValidatorMessage(type, module, address, node, message));
        var sortedMessages = messages
            .OrderBy(e => GetTypeOrder(e.Type))
            .ThenBy(e => e.Module)
            .ToList();

        messages.Clear();
        foreach (var item in sortedMessages)
        {
            messages.Add(item);
        }

    }

    /// <summary>
    /// Sort key for message types: ACTION first, then ERROR, WARNING and INFO. Matching is
    /// case-sensitive, so "Error" falls into the last group.
    /// </summary>
    private static int GetTypeOrder(string type)
    {
        switch (type)
        {
            case "ACTION":
                return 0;
            case "ERROR":
                return 1;
            case "WARNING":
                return 2;
            case "INFO":
                return 3;
            default:
                return 4; // For unknown types, put at the end
        }
    }

    /// <summary>
    /// Removes direct text children that contain more than whitespace, records an ACTION message
    /// for each, and saves the document once if anything was removed. Whitespace-only text is left
    /// in place.
    /// </summary>
    public static void RemoveUnexpectedTextNodes(XmlNode node)
    {
        // Nodes are collected first and removed afterwards, because removing children while
        // enumerating ChildNodes would disturb the iteration.
        var nodesToRemove = new List<XmlNode>();
        foreach (XmlNode child in node.ChildNodes)
        {
            if (child.NodeType == XmlNodeType.Text && !string.IsNullOrWhiteSpace(child.Value))
            {
                AddMessage("ACTION", "", "" + "Unwanted text '"+ child.Value.Trim() + "' found in '"+node.Name+"' node. Removed for formatting purposes in Gitlab + Visual Code.");
                nodesToRemove.Add(child);
            }
        }

        foreach (var nodeToRemove in nodesToRemove)
        {
            node.RemoveChild(nodeToRemove);
        }

        if (nodesToRemove.Count > 0)
            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.FileName);
    }

    //"The following format enables Visual Studio Code users with an XML tools extension to run 'Document Style > Prettify' and have the docking manager saved correctly for gitlab"
    public static void CleanUpDockingManager(XmlNode node)
    {
        // Prunes a docking layout to a fixed set of attributes. Group panes keep only Width and
        // Tag, and their anchorable panes keep only Height, Content and Tag, compared
        // case-sensitively. Every other attribute is removed with an ACTION message, and the
        // document is saved once at the end if anything changed.
        var hasAddedActionMsg = false;
        var toListGroupPanes = node.ChildNodes;
        foreach (XmlNode groupPane in toListGroupPanes)
        {
            // Non-element children such as text or comments have null Attributes and are skipped.
            if (groupPane.Attributes == null) continue;
            // Walking backwards means a removal only shifts attributes that have already been
            // visited, so none are skipped.
            for (int i = groupPane.Attributes.Count - 1; i >= 0; i--)
            {
                XmlAttribute attribute = groupPane.Attributes[i];
                if (!(attribute.Name.Equals("Width", StringComparison.Ordinal) || attribute.Name.Equals("Tag", StringComparison.Ordinal)))
                {
                    groupPane.Attributes.Remove(attribute);
                    hasAddedActionMsg = true;
                    AddMessage("ACTION", "Docking Manager", "'"+ attribute.Name + "' attribute is deprecated on GroupPanes and has been removed.");
                }
            }
            var toListAnchorablePaneNodes = groupPane.ChildNodes;
            foreach (XmlNode anchorablePaneNode in toListAnchorablePaneNodes)
            {
                if (anchorablePaneNode.Attributes == null) continue;
                for (int i = anchorablePaneNode.Attributes.Count - 1; i >= 0; i--)
                {
                    XmlAttribute attribute = anchorablePaneNode.Attributes[i];
                    if (!(attribute.Name.Equals("Height", StringComparison.Ordinal) || attribute.Name.Equals("Content", StringComparison.Ordinal) || attribute.Name.Equals("Tag", StringComparison.Ordinal)))
                    {
                        anchorablePaneNode.Attributes.Remove(attribute);
                        hasAddedActionMsg = true;
                        AddMessage("ACTION", "Docking Manager", "'"+ attribute.Name + "' attribute is deprecated on AnchorablePanes and has been removed.");
                    }
                }
            }
        }
        if(hasAddedActionMsg)
            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.FileName);
    }

    /// <summary>
    /// Checks the root IC node and only adds messages. It returns nothing, so callers cannot tell
    /// from the call whether errors were found. Missing optional attributes produce INFO or WARNING
    /// messages, while a bad VerifyDevice or DeviceVersion produces ERROR messages.
    /// </summary>
    public static void ValidateICNode(XmlNode node)
    {
        if (node.Attributes["DatasheetURL"] == null)
        {
            AddMessage("INFO", "", "'DatasheetURL' is undefined on the IC node. If defined, a link to the URL will be visible in the menu.");
        }
        if (node.Attributes["ProductPageURL"] == null)
        {
            AddMessage("INFO", "", "'ProductPageURL' is undefined on the IC node. If defined, a link to the URL will be visible in the menu.");
        }
        if (node.Attributes["VerifyDevice"] == null)
        {
            AddMessage("WARNING", "", "'VerifyDevice' is undefined on the IC node, will be handled as 'false'.");
        }
        else
        {
            // The value is lower-cased, so "True" and "WARNING" are accepted. A value containing
            // ':' is treated as a list of per-part flags and handled in the else branch.
            var verifyDevice = node.Attributes["VerifyDevice"].Value.ToLower();
            if(!verifyDevice.Contains(':'))
            {
                if (verifyDevice == "true" || verifyDevice == "warning")
                {
                    if (node.Attributes["DeviceVersion"] == null)
                    {
                        AddMessage("ERROR", "", "'DeviceVersion' is undefined, has to be defined if 'VerifyDevice' is set to 'true' or 'warning'.");
                    }
                    else
                    {
                        // DeviceVersion is a comma list of versions, and each version is up to 20
                        // colon-separated integers. For example, "1:2:3,1:2:4" passes, "1::3"
                        // reports an empty non-integer segment, and a trailing comma reports an
                        // empty entry.
                        foreach (var version in node.Attributes["DeviceVersion"].Value.Split(','))
                        {
                            if (string.IsNullOrWhiteSpace(version))
                            {
                                AddMessage("ERROR", "", "'DeviceVersion' contains an empty version entry.");
                                continue;
                            }

                            var segments = version.Split(':');

                            if (segments.Length > 20)
                            {
                                AddMessage("ERROR", "", $"'DeviceVersion' '{version}' has more than 20 segments (':').");
                                continue;
                            }

                            foreach (var segment in segments)
                            {
                                if (!int.TryParse(segment, out _))
                                {
                                    AddMessage("ERROR", "", $"'DeviceVersion' '{version}' contains a non-integer value '{segment}'.");
                                }
                            }
                        }
                    }
                }
                // This runs for every non-colon value, so a value that is none of the three gives
                // this error in addition to any skipped DeviceVersion check.
                if (verifyDevice != "true" && verifyDevice != "false" && verifyDevice != "warning")
                {
                    AddMessage("ERROR", "", "'VerifyDevice' attribute value of '" + verifyDevice + "' is invalid.");
                }
            }
            else
            {
                // For a colon list such as "true:warning", each part must be one of the three
                // flags. DeviceVersion is not checked in this branch.
                foreach (var segment in verifyDevice.Split(':'))
                {
                    if (segment != "true" && segment != "false" && segment != "warning")
                    {
                        AddMessage("ERROR", "", "'VerifyDevice' attribute value of '" + verifyDevice + "' has an invalid part: '" + segment + "'.");
                    }
                }
            }
        }
        if (node.Attributes["Versioning700Enabled"] == null)
        {
            AddMessage("WARNING", "", "'Versioning700Enabled' attribute is undefined on the IC node, will be handled as 'false' unless XML filename starts with 'IQS7'.");
        }
        if (node.Attributes["AddIQSDevicesEnabled"] == null)
        {
            AddMessage("INFO", "", "'AddIQSDevicesEnabled' attribute is undefined on the IC node, will be handled as 'false'. If 'true', will display a drop-down to add IQS devices by their I2C Address and switch between them.");
        }
    }

    /// <summary>
    /// Checks that a streaming index, either one integer or "start-end", falls within the total
    /// number of bytes. The total is the sum of a comma list of positive byte counts. Each problem
    /// adds its own message, and the method returns false if any was found.
    /// </summary>
    public static bool IsStreamingIndexValid(string byteAmountStr, string rangeStr, string nodeName, string module, string attribute)
    {
        var result = false;
        int totalBytes = 0;

        // Validate all byte amount entries
        foreach (var entry in byteAmountStr.Split(','))
        {
            // The whole byteAmountStr, not the single bad entry, is quoted in the message. Invalid
            // entries add nothing to the total, so if every entry is invalid the total is 0 and
            // any index is then out of bounds.
            if (!int.TryParse(entry, out int value) || value <= 0)
            {
                AddMessage("ERROR", module, $"Invalid byte amount '{byteAmountStr}' in '{nodeName}' node. Value must be a positive integer.");
                result = true;
            }
            else
            {
                totalBytes += value;
            }
        }

        int start = 0, end = 0;

        // Range like "2-5"
        if (rangeStr.Contains("-"))
        {
            // When the dash form has more than two pieces, such as "1-2-3", the first two are
            // still parsed after the format error, so later checks can add further messages. A
            // failed TryParse leaves its variable at 0.
            var parts = rangeStr.Split('-');
            if (parts.Length != 2)
            {
                AddMessage("ERROR", module, "", nodeName, $"Invalid '{attribute}' range format '{rangeStr}. Expected format 'start-end'.");
                result = true;
            }

            if (!int.TryParse(parts[0], out start) || !int.TryParse(parts[1], out end))
            {
                AddMessage("ERROR", module, "", nodeName, $"Invalid '{attribute}' range values '{rangeStr}'. Both start and end must be integers.");
                result = true;
            }

            if (start > end)
            {
                AddMessage("ERROR", module, "", nodeName, $"Invalid '{attribute}' range '{rangeStr}'. Start value cannot be greater than end value.");
                result = true;
            }
        }
        else
        {
            if (!int.TryParse(rangeStr, out start))
            {
                AddMessage("ERROR", module, "", nodeName, $"Invalid '{attribute}' value '{rangeStr}'. Expected a single integer.");
                result = true;
            }
            end = start;
        }

        // Bounds check
        if (start < 0 || end >= totalBytes)
        {
            // Bounds are inclusive from 0 to total - 1. For example, with AmountOfBytes "2,4" the
            // total is 6, so "2-5" passes, while "5-6" fails because 6 >= 6.
            AddMessage("ERROR", module, "", nodeName, $"'{attribute}' range '{rangeStr}' is out of bounds. Valid index range is 0 to {totalBytes - 1}.");
            result = true;
        }

        return !result;
    }

    /// <summary>
    /// Resolves the path as an XPath below /IC/Modules/Tree, so it may use any XPath step syntax.
    /// The result is true exactly when at least one node matches.
    /// </summary>
    public static bool IsSettingsPathValid(string settingpath) 
    {
        var TreeNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree");
        var settingpathNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + settingpath);
        if (settingpathNode == null)
            return false;
        return true;
    }

    /// <summary>
    /// A bar may name an EnableBit or a DisableBit setting path. When both are present only
    /// EnableBit is checked. A bar with neither passes, and only an unresolvable path fails.
    /// </summary>
    public static bool IsBarEnableDisableBitsValid(string modulename, XmlNode barNode)
    {
        string foundSettingPath = "";
        string foundAttributeLabel = "";
        bool foundEitherEnableOrDisableBit = false;
        if (barNode.Attributes["EnableBit"] != null)
        {
            foundSettingPath = barNode.Attributes["EnableBit"].Value;
            foundAttributeLabel = "EnableBit";
            foundEitherEnableOrDisableBit = true;
        }
        else if (barNode.Attributes["DisableBit"] != null)
        {
            foundSettingPath = barNode.Attributes["DisableBit"].Value;
            foundAttributeLabel = "DisableBit";
            foundEitherEnableOrDisableBit = true;
        }

        if(foundEitherEnableOrDisableBit)
        {
            bool isPathValid = IsSettingsPathValid(foundSettingPath);
            if (!isPathValid)
            {
                AddMessage("ERROR", modulename, "", barNode.ParentNode.Name + "/" + barNode.Name, "'"+ foundAttributeLabel + "' points to a setting path '" + foundSettingPath + "' that does not exist.");
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Checks a Math node. Expression is required, and each comma-separated Arguments entry must be
    /// name=value. A value containing "i:" is a streaming index checked against the module's
    /// /IC/Streaming AmountOfBytes. A number is accepted as a literal, and anything else must
    /// resolve as a setting path under the tree.
    /// </summary>
    public static bool IsMathNodeValid(string modulename, XmlNode mathnode)
    {
        bool result = false;
        if(mathnode.Attributes["Expression"] == null)
        {
            AddMessage("ERROR", modulename, "", mathnode.ParentNode.Name, "'Math' node is defined, but 'Expression' is not.");
            result = true;
        }
        List<string> arguments = mathnode.Attributes["Arguments"]?.Value.Split(',').ToList();
        if (arguments != null)
        {
            foreach (string argument in arguments)
            {
                if (!argument.Contains('='))
                {
                    AddMessage("ERROR", modulename, "", mathnode.ParentNode.Name, "'Math' argument ("+argument+") does not contain a '='.");
                    result = true;
                    continue;
                }
                if (argument.Contains("i:"))
                {
                    // The index is taken from after '=' and then after the first ':'. For example,
                    // "a=i:2-3" checks the range "2-3" against the byte counts of
                    // /IC/Streaming/<modulename>.
                    if(!IsStreamingIndexValid(ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming/"+modulename).Attributes["AmountOfBytes"].Value, argument.Split('=')[1].Split(':')[1], mathnode.ParentNode.Name+"/"+mathnode.Name, modulename, "Argument"))
                    {
                        result = true;
                    }
                }
                else
                {
                    // Any value double.TryParse accepts, such as "0.5", counts as a constant. Only
                    // values that do not parse are looked up as tree paths.
                    if (!double.TryParse(argument.Split('=')[1], out double dummy))
                    {
                        string settingPath = argument.Split('=')[1];
                        if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + settingPath) == null)
                        {
                            AddMessage("ERROR", modulename, "", mathnode.ParentNode.Name + "/" + mathnode.Name, "'Math' argument refers to a setting '" + settingPath + "' that can not be found.");
                            result = true;
                        }
                    }
                }
            }
        }
        return !result;
    }

    /// <summary>
    /// Walks clusters and then bar events. Each event needs Name, EventIndex, BarIndex and
    /// ColorRGB, and EventIndex and BarIndex must have the same number of comma-separated entries.
    /// The module name used in messages and lookups is the element name of the node passed in.
    /// </summary>
    public static bool IsBarEventsValid(XmlNode BarEventsNode)
    {
        bool result = false;
        foreach(XmlNode clusterNode in  BarEventsNode.ChildNodes)
        {
            foreach(XmlNode barEventNode in clusterNode.ChildNodes)
            {
                if (barEventNode.Attributes["Name"] == null)
                {
                    AddMessage("ERROR", BarEventsNode.Name, "", clusterNode.Name + "/" + barEventNode.Name, "'Name' attribute is undefined.");
                    result = true;
                }

                // The counts stay 0 for a missing attribute. When both are missing they match, so
                // only the two missing-attribute errors are reported.
                int amountOfEventIndices = 0;
                int amountOfBarIndices = 0;

                // Validate EventIndex
                if (barEventNode.Attributes["EventIndex"] == null)
                {
                    AddMessage("ERROR", BarEventsNode.Name, "", clusterNode.Name + "/" + barEventNode.Name, "'EventIndex' attribute is undefined.");
                    result = true;
                }
                else
                {
                    if (!IsEventIndicesValid(barEventNode, BarEventsNode.Name))
                    {
                        result = true;
                    }
                    // Entries are counted even when some were invalid, so the count comparison
                    // below still reflects the list as written.
                    amountOfEventIndices = barEventNode.Attributes["EventIndex"].Value.Split(',').Length;
                }

                // Validate BarIndex
                if (barEventNode.Attributes["BarIndex"] == null)
                {
                    AddMessage("ERROR", BarEventsNode.Name, "", clusterNode.Name + "/" + barEventNode.Name, "'BarIndex' attribute is undefined.");
                    result = true;
                }
                else
                {
                    if (!IsBarIndicesValid(barEventNode, BarEventsNode.Name))
                    {
                        result = true;
                    }
                    amountOfBarIndices = barEventNode.Attributes["BarIndex"].Value.Split(',').Length;
                }

                if (amountOfEventIndices != amountOfBarIndices)
                {
                    AddMessage("ERROR", BarEventsNode.Name, "", clusterNode.Name + "/" + barEventNode.Name, "'BarIndex' and 'EventIndex' must contain the same amount of entries.");
                    result = true;
                }

                if (barEventNode.Attributes["ColorRGB"] == null)
                {
                    AddMessage("ERROR", BarEventsNode.Name, "", clusterNode.Name + "/" + barEventNode.Name, "'ColorRGB' attribute is undefined. Blue will be used.");
                    result = true;
                }
            }
        }
        return !result;
    }

    /// <summary>
    /// Validates EventIndex entries of the form "byte-bit" against an events module. The total
    /// event byte count is the sum of that module's streaming AmountOfBytes. Each byte index must
    /// be below that total and each bit index below 8.
    /// </summary>
    private static bool IsEventIndicesValid(XmlNode BarEventNode, string modulename) 
    {
        var result = false;
        var idxs = BarEventNode.Attributes["EventIndex"].Value;
        List<string> eventid_list = idxs.Split(',').ToList();
        // The default module name is modulename with its first three characters dropped. An
        // EventsModuleID on the cluster's parent replaces it with Events_<n>, and int.Parse
        // normalises the id so "02" becomes Events_2.
        XmlNode eventsModuleIndexNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming/"+modulename.Remove(0,3));
        XmlNode eventModuleNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/" + modulename.Remove(0,3));
        if (BarEventNode.ParentNode.ParentNode.Attributes["EventsModuleID"] != null)
        {
            eventsModuleIndexNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming/Events_" + int.Parse(BarEventNode.ParentNode.ParentNode.Attributes["EventsModuleID"].Value).ToString());
            eventModuleNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Events_" + int.Parse(BarEventNode.ParentNode.ParentNode.Attributes["EventsModuleID"].Value).ToString());
        }
        // If the chosen module node does not exist, both lookups fall back to the plain Events
        // nodes.
        if (eventModuleNode == null)
        {
            eventsModuleIndexNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming/Events");
            eventModuleNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Events");
        }
        // For example, AmountOfBytes "2,2" sums to 4 event bytes. int.Parse here throws on a
        // non-numeric part, because this sum is not inside a try.
        int amountOfEventBytes = eventsModuleIndexNode.Attributes["AmountOfBytes"].Value.Split(',')
                    .Select(part => int.Parse(part.Trim()))
                    .Sum();
        foreach (var eventid in eventid_list)
        {
            var eventidParts = eventid.Split('-');
            // Entries need at least two integer parts, and any further dash-separated parts are
            // ignored. With 4 event bytes, "3-7" passes, while "4-0" and "0-8" are reported.
            if (eventidParts.Length < 2 || !int.TryParse(eventidParts[0], out int eventByteIndex) || !int.TryParse(eventidParts[1], out int eventBitIndex))
            {
                AddMessage("ERROR", modulename, "", BarEventNode.ParentNode.Name + "/" + BarEventNode.Name, "'EventIndex' entry '" + eventid + "' in '" + idxs + "' is not a valid 'byte-bit' pair of integers.");
                result = true;
                continue;
            }

            bool found = true;
            if (eventByteIndex >= amountOfEventBytes)
                found = false;
            if (eventBitIndex >= 8)
                found = false;
            if (!found)
            {
                AddMessage("ERROR", modulename, "", BarEventNode.ParentNode.Name + "/" + BarEventNode.Name, "'EventIndex' contains a reference to an event that was not found. '" + eventid +"' in '"+ idxs + "' has no matching Event byte in the Events module.");
                result = true;
            }
        }
        return !result;
    }

    /// <summary>
    /// Validates BarIndex entries of the form "bar-segment" against a bar module. The bar index
    /// must be below the module's child count, and the segment index below that bar's child count.
    /// </summary>
    private static bool IsBarIndicesValid(XmlNode BarEventNode, string modulename)
    {
        var result = false;
        var idxs = BarEventNode.Attributes["BarIndex"].Value;
        List<string> barid_list = idxs.Split(',').ToList();

        // Remove(3, 6) cuts six characters starting at index 3 from the module name to form the
        // bar module's name. If no such module exists, /IC/Modules/Bar is used instead.
        XmlNode barNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/" + modulename.Remove(3, 6));
        if (barNode == null)
            barNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Bar");

        foreach (var barid in barid_list)
        {
            var baridParts = barid.Split('-');
            if (baridParts.Length < 2 || !int.TryParse(baridParts[0], out int barIndex) || !int.TryParse(baridParts[1], out int barSegIndex))
            {
                AddMessage("ERROR", modulename, "", BarEventNode.ParentNode.Name + "/" + BarEventNode.Name, "'BarIndex' entry '" + barid + "' in '" + idxs + "' is not a valid 'bar-segment' pair of integers.");
                result = true;
                continue;
            }

            // Children are counted positionally, so any comment or text children of the bar module
            // also occupy index slots. For example, with three bar elements only indices 0 to 2
            // are accepted.
            if (barIndex > (barNode.ChildNodes.Count - 1))
            {
                AddMessage("ERROR", modulename, "", BarEventNode.ParentNode.Name + "/" + BarEventNode.Name, "'BarIndex' contains a reference to a bar that was not found. '" + barid + "' in '" + idxs + "' has no matching Bar defined.");
                result = true;
            }
            else if (barSegIndex > (barNode.ChildNodes[barIndex].ChildNodes.Count - 1))
            {
                AddMessage("ERROR", modulename, "", BarEventNode.ParentNode.Name + "/" + BarEventNode.Name, "'BarIndex' contains a reference to a bar that was not found. '" + barid + "' in '" + idxs + "' has no matching Bar defined.");
                result = true;
            }
        }
        return !result;
    }
}
