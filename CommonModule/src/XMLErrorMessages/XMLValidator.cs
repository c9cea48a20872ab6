/*
 * Validates the XML definition of the currently loaded IC (ICModel.CurrentIC.ICDocument): tree
 * bytes and their bit-level controls, pop-up settings, IC node attributes, streaming indices, math
 * nodes and bar events. Every finding goes through AddMessage, which appends an
 * XMLValidatorMessage to the shared ICModel.CurrentIC.Errors collection and re-sorts it by
 * severity and then module. Most bool-returning checks return false when they found a problem, so
 * callers can combine results while still collecting every message. Some methods also repair the
 * document in place, removing deprecated attributes or stray text, and immediately save it to
 * ICModel.CurrentIC.FileName. Path checks resolve XPath expressions under /IC/Modules/Tree, so the
 * current IC must be loaded before any validation runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using CommonModule.CustomControls;

namespace CommonModule.XMLErrorMessages
{
    /// <summary>
    /// Stateless apart from the shared log window; every check is static and reads or writes the
    /// current IC through ICModel.CurrentIC, so validating a different IC means switching
    /// ICModel.CurrentIC first.
    /// </summary>
    public class XMLValidator
    {
        /// <summary>
        /// One window instance is created during the type's static initialization and reused
        /// afterwards, opening centred on whichever window owns it; because it is a WPF Window, the
        /// class should first be touched from the UI thread.
        /// </summary>
        public static Window LogWindow = new ValidationLogWindow { WindowStartupLocation = WindowStartupLocation.CenterOwner };
        
        /// <summary>
        /// Pop-up settings currently need only their setting paths checked, so the result is
        /// exactly that of ValidateSettingsPaths.
        /// </summary>
        public static bool ValidatePopUpSettings(XmlNode popUpSettingsNode)
        {
            return ValidateSettingsPaths(popUpSettingsNode);
        }

        // Checks every setting path defined in each setting node, that it exists in the Tree. 
        public static bool ValidateSettingsPaths(XmlNode popUpSettingsNode)
        {
            // Starts clean and is set to true by any unresolved path; the method returns its
            // negation.
            bool isValidationErrorFound = false;

            // A missing settings node counts as a failure but logs nothing, so callers see false
            // with no explanatory message.
            if (popUpSettingsNode == null)
            {
                return false;
            }
            // Each distinct path is looked up and reported once: Add returns false for a repeat,
            // which short-circuits the check, so two Settings with Path "A/B" produce a single
            // lookup and at most one error.
            HashSet<string> uniqueSettingPath = new HashSet<string>();

            // The ".//" axis picks up Setting elements at any depth below the settings node, but
            // only those that actually carry a Path attribute.
            XmlNodeList? settingPaths = popUpSettingsNode.SelectNodes(".//Setting[@Path]");
            if (settingPaths == null)
                isValidationErrorFound = false;

            foreach (XmlNode settingPath in settingPaths)
            {
                // Empty or whitespace-only paths are skipped entirely rather than reported,
                // because IsNullOrWhiteSpace fails the condition before the HashSet is touched.
                string? path = settingPath.Attributes?["Path"]?.Value;

                if (!string.IsNullOrWhiteSpace(path) && uniqueSettingPath.Add(path))
                {
                    if (!IsSettingsPathValid(path))
                    {
                        // The reported node is the Setting's great-grandparent, so each Setting is
                        // expected to sit at least three element levels below a named container;
                        // with fewer levels ParentNode becomes null and reading Name throws.
                        AddMessage("ERROR", "PopUpSettings", "", settingPath.ParentNode.ParentNode.ParentNode.Name, $"Path of '{path}' can not be found in tree.");
                        isValidationErrorFound = true;
                    }
                }
            }
            // No Setting with a Path, or all paths resolving, both yield true.
            return !isValidationErrorFound;
        }

        /// <summary>
        /// Sin and Cos value paths are mandatory and must resolve in the tree, while Tolerance and
        /// ScalingFactor are optional and only warned about. With doShowMsg false the same checks
        /// run silently, so the result can be queried without filling the log; warnings never
        /// affect the returned value.
        /// </summary>
        public static bool IsPhaseAngleDialogValid(XmlNode phaseAngleDialogNode, bool doShowMsg)
        {
            // Only the two path attributes can set this; the optional attributes below never do.
            bool isValidationErrorFound = false;

            // Node labels in the messages combine the great-grandparent's element name with its
            // Header attribute, e.g. "Page:Settings"; a missing Header leaves just "Page:".
            if (phaseAngleDialogNode.Attributes["SinValuePath"] == null)
            {
                if (doShowMsg)
                    AddMessage("ERROR", "PopUpSettings", "", $"{phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Name}:{phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value}", $"'Phase Angle Custom Dialog': 'SinValuePath' attribute is undefined.");
                isValidationErrorFound = true;
            }
            else if (!IsSettingsPathValid(phaseAngleDialogNode.Attributes["SinValuePath"].Value))
            {
                if (doShowMsg)
                    AddMessage("ERROR", "PopUpSettings", "", $"{phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Name}:{phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value}", $"'Phase Angle Custom Dialog': 'SinValuePath' attribute value of '{phaseAngleDialogNode.Attributes["SinValuePath"].Value}' can not be found in tree.");
                isValidationErrorFound = true;
            }

            // Checked independently of SinValuePath, so a dialog missing both paths produces two
            // messages.
            if (phaseAngleDialogNode.Attributes["CosValuePath"] == null)
            {
                if (doShowMsg)
                    AddMessage("ERROR", "PopUpSettings", "", $"{phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Name}:{phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value}", $"'Phase Angle Custom Dialog': 'CosValuePath' attribute is undefined.");
                isValidationErrorFound = true;
            }
            else if (!IsSettingsPathValid(phaseAngleDialogNode.Attributes["CosValuePath"].Value))
            {
                if (doShowMsg)
                    AddMessage("ERROR", "PopUpSettings", "", $"{phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Name}:{phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value}", $"'Phase Angle Custom Dialog': 'CosValuePath' attribute value of '{phaseAngleDialogNode.Attributes["CosValuePath"].Value}' can not be found in tree.");
                isValidationErrorFound = true;
            }

            // A missing Tolerance is a WARNING only, which sorts below errors in the log and does
            // not make the dialog invalid.
            if (phaseAngleDialogNode.Attributes["Tolerance"] == null)
            {
                if (doShowMsg)
                    AddMessage("WARNING", "PopUpSettings", "", $"{phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Name}:{phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value}", $"'Phase Angle Custom Dialog': 'Tolerance' attribute is undefined, '1' will be used.");
            }

            // A missing ScalingFactor is likewise a WARNING only and leaves the result unchanged.
            if (phaseAngleDialogNode.Attributes["ScalingFactor"] == null)
            {
                if (doShowMsg)
                    AddMessage("WARNING", "PopUpSettings", "", $"{phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Name}:{phaseAngleDialogNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value}", $"'Phase Angle Custom Dialog': 'ScalingFactor' attribute is undefined, '0x10000' will be used.");
            }
            return !isValidationErrorFound;
        }

        /// <summary>
        /// The setting must declare MaxChannels, MaxTxs and MaxRxs (only their presence is
        /// checked), and each child subsetting must declare Name, StartAddress and a DataType of
        /// int or bool with the attributes that type needs. All problems are accumulated instead of
        /// stopping at the first one.
        /// </summary>
        public static bool IsTrackpadInputGridValid(XmlNode settingNode, bool doShowMsg)
        {
            bool isValidationErrorFound = false;
            if (settingNode.Attributes["MaxChannels"] == null)
            {
                if (doShowMsg)
                    AddMessage("ERROR", "PopUpSettings", "", $"{settingNode.ParentNode.ParentNode.ParentNode.Name}:{settingNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value}", $"'Trackpad Input Grid': 'MaxChannels' attribute is undefined.");
                isValidationErrorFound = true;
            }

            if (settingNode.Attributes["MaxTxs"] == null)
            {
                if (doShowMsg)
                    AddMessage("ERROR", "PopUpSettings", "", $"{settingNode.ParentNode.ParentNode.ParentNode.Name}:{settingNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value}", $"'Trackpad Input Grid': 'MaxTxs' attribute is undefined.");
                isValidationErrorFound = true;
            }

            if (settingNode.Attributes["MaxRxs"] == null)
            {
                if (doShowMsg)
                    AddMessage("ERROR", "PopUpSettings", "", $"{settingNode.ParentNode.ParentNode.ParentNode.Name}:{settingNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value}", $"'Trackpad Input Grid': 'MaxRxs' attribute is undefined.");
                isValidationErrorFound = true;
            }

            // Every child node of the setting is treated as a subsetting and checked; labels join
            // the container name and the subsetting's element name with "/.../".
            foreach (XmlNode subsettingNode in settingNode.ChildNodes)
            {
                if (subsettingNode.Attributes["Name"] == null)
                {
                    if (doShowMsg)
                        AddMessage("ERROR", "PopUpSettings", "", $"{settingNode.ParentNode.ParentNode.ParentNode.Name}:{settingNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value}" + "/.../" + $"{subsettingNode.Name}", $"'Trackpad Input Grid': '{subsettingNode.Name}' - 'Name' attribute is undefined.");
                    isValidationErrorFound = true;
                }
                if (subsettingNode.Attributes["StartAddress"] == null)
                {
                    if (doShowMsg)
                        AddMessage("ERROR", "PopUpSettings", "", $"{settingNode.ParentNode.ParentNode.ParentNode.Name}:{settingNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value}" + "/.../" + $"{subsettingNode.Name}", $"'Trackpad Input Grid': '{subsettingNode.Name}' - 'StartAddress' attribute is undefined.");
                    isValidationErrorFound = true;
                }
                if (subsettingNode.Attributes["DataType"] == null)
                {
                    if (doShowMsg)
                        AddMessage("ERROR", "PopUpSettings", "", $"{settingNode.ParentNode.ParentNode.ParentNode.Name}:{settingNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value}" + "/.../" + $"{subsettingNode.Name}", $"'Trackpad Input Grid': '{subsettingNode.Name}' - 'DataType' attribute is undefined.");
                    isValidationErrorFound = true;
                }
                else if (subsettingNode.Attributes["DataType"].Value.ToLower() != "int" && subsettingNode.Attributes["DataType"].Value.ToLower() != "bool")
                {
                    if (doShowMsg)
                        AddMessage("ERROR", "PopUpSettings", "", $"{settingNode.ParentNode.ParentNode.ParentNode.Name}:{settingNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value}" + "/.../" + $"{subsettingNode.Name}", $"'Trackpad Input Grid': '{subsettingNode.Name}' - 'DataType' attribute value of '{subsettingNode.Attributes["DataType"].Value}' is invalid, has to be 'int' or 'bool'.");
                    isValidationErrorFound = true;
                }
                else
                {
                    // A bool subsetting needs AmountOfBytesPerTx; an int subsetting instead needs
                    // BitIndex and may omit AmountOfBytesPerChannel with only a warning.
                    if (subsettingNode.Attributes["DataType"].Value.ToLower() == "bool" && subsettingNode.Attributes["AmountOfBytesPerTx"] == null)
                    {
                        if (doShowMsg)
                            AddMessage("ERROR", "PopUpSettings", "", $"{settingNode.ParentNode.ParentNode.ParentNode.Name}:{settingNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value}" + "/.../" + $"{subsettingNode.Name}", $"'Trackpad Input Grid': '{subsettingNode.Name}' - 'AmountOfBytesPerTx' attribute is undefined, 'DataType' attribute value of '{subsettingNode.Attributes["DataType"].Value}' requires it to be defined.");
                        isValidationErrorFound = true;
                    }
                    else if (subsettingNode.Attributes["DataType"].Value.ToLower() == "int")
                    {
                        // Missing AmountOfBytesPerChannel is a WARNING, not an error, so the
                        // result stays valid.
                        if (subsettingNode.Attributes["AmountOfBytesPerChannel"] == null)
                        {
                            if (doShowMsg)
                                AddMessage("WARNING", "PopUpSettings", "", $"{settingNode.ParentNode.ParentNode.ParentNode.Name}:{settingNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value}" + "/.../" + $"{subsettingNode.Name}", $"'Trackpad Input Grid': '{subsettingNode.Name}' - 'AmountOfBytesPerChannel' attribute is undefined, it will be calculated from the BitIndex as a fallback.");
                        }

                        // BitIndex is required for int subsettings and is checked separately from
                        // the comma test below, which it guards with its own null check.
                        if (subsettingNode.Attributes["BitIndex"] == null)
                        {
                            if (doShowMsg)
                                AddMessage("ERROR", "PopUpSettings", "", $"{settingNode.ParentNode.ParentNode.ParentNode.Name}:{settingNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value}" + "/.../" + $"{subsettingNode.Name}", $"'Trackpad Input Grid': '{subsettingNode.Name}' - 'BitIndex' attribute is undefined, 'DataType' attribute value of '{subsettingNode.Attributes["DataType"].Value}' requires it to be defined.");
                            isValidationErrorFound = true;
                        }

                        // Only a single range or value is allowed, so "0-3,8-11" is rejected
                        // because of the comma while "0-15" passes; the numeric bounds are not
                        // checked here.
                        if (subsettingNode.Attributes["BitIndex"] != null && subsettingNode.Attributes["BitIndex"].Value.Contains(","))
                        {
                            if (doShowMsg)
                                AddMessage("ERROR", "PopUpSettings", "", $"{settingNode.ParentNode.ParentNode.ParentNode.Name}:{settingNode.ParentNode.ParentNode.ParentNode.Attributes["Header"]?.Value}" + "/.../" + $"{subsettingNode.Name}", $"'Trackpad Input Grid': '{subsettingNode.Name}' - 'BitIndex' attribute contains a comma : $'{subsettingNode.Attributes["BitIndex"].Value}'. Update 'BitIndex' to use one continous range between 0-15.");
                            isValidationErrorFound = true;
                        }

                    }
                }

            }
            // True only when none of the ERROR branches above fired.
            return !isValidationErrorFound;
        }

        // Ensure no repeated names, neccesary to match and extract bytes from H-file imported summary
        public static void ValidateUniqueByteNames(XmlNode Tree)
        {
            // Names collects element names across all pages, so two bytes with the same tag on
            // different pages still collide. The first occurrence is never reported; each later
            // repeat is reported, and repeats are added again, so a third copy produces a second
            // error.
            List<string> Names = new List<string>();
            // Expects the tree's direct children to be pages and their direct children to be
            // bytes; only those two levels are examined.
            foreach (XmlNode page in Tree.ChildNodes)
            {
                foreach (XmlNode bt in page.ChildNodes)
                {
                    if (Names.Contains(bt.Name))
                    {
                        // The byte's Address is included when present to help locate the
                        // duplicate; there is no return value, so callers learn about duplicates
                        // only through the log.
                        AddMessage("ERROR", "Tree", bt.Attributes["Address"]?.Value, $"{page.Name}/{bt.Name}", "Byte does not have an unique name, neccesary for H-file import.");
                    }
                    Names.Add(bt.Name);
                }
            }
        }

        /// <summary>
        /// A byte must have an Address containing an underscore (e.g. "46_0" passes, "46" fails)
        /// and a Name attribute; both checks run so both problems can be reported together.
        /// </summary>
        public static bool ValidateByte(XmlNode Byte)
        {
            bool isValidationErrorFound = false;
            HashSet<int> indexCoveredByChildren = new HashSet<int>();
            
            // Attribute checks
            if (Byte.Attributes["Address"] == null)
            {
                // The location label is page/byte, taken from the parent and the byte's own
                // element name.
                AddMessage("ERROR", "Tree", "", $"{Byte.ParentNode.Name}/{Byte.Name}", $"'Address' attribute undefined.");
                isValidationErrorFound = true;
            }
            else if (!Byte.Attributes["Address"].Value.Contains("_"))
            {
                // Only the presence of an underscore is tested, not what surrounds it.
                AddMessage("ERROR", "Tree", Byte.Attributes["Address"]?.Value, $"{Byte.ParentNode.Name}/{Byte.Name}", $"'Address' of '{Byte.Attributes["Address"]?.Value}' does not does not contain an underscore with an offset that is neccesary for a byte definition.");
                isValidationErrorFound = true;
            }

            if (Byte.Attributes["Name"] == null)
            {
                // This message is labelled with the page only and names the byte in the text
                // instead.
                AddMessage("ERROR", "Tree", Byte.Attributes["Address"]?.Value, $"{Byte.ParentNode.Name}", $" '{Byte.Name}' does not have a 'Name' attribute defined.");
                isValidationErrorFound = true;
            }

            return !isValidationErrorFound;
        }

        /// <summary>
        /// The result follows hasValidationMessage rather than isValidationErrorFound: the Name
        /// test can make the bit invalid without counting as an error, while isValidationErrorFound
        /// is kept to decide whether the bounds check on BitsIndex can safely run.
        /// </summary>
        public static bool ValidateBit(XmlNode Bit)
        {
            bool isValidationErrorFound = false;
            bool hasValidationMessage = false;
            // Labels use page/byte/bit element names, so the bit must sit two levels below a page.
            string baseMessageInfo = $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}";

            // ValidateIfAttributeExists logs an error each time it finds the attribute missing;
            // because of the && short-circuit the parent byte is only examined when the bit itself
            // has no Name, and the child count only decides whether the failure flag is set.
            if (!ValidateIfAttributeExists(Bit, "Name") &&
                !ValidateIfAttributeExists(Bit.ParentNode, "Name") &&
                // Never show the message for PinControl bits as they define more granular bit ranges
                Bit.ParentNode.ChildNodes.Count > 1)
            {
                hasValidationMessage = true;
            }

            // A missing BitsIndex is logged by the helper and also blocks the range check below,
            // which would otherwise read a null attribute.
            if (!ValidateIfAttributeExists(Bit, "BitsIndex"))
            {
                isValidationErrorFound = true;
                hasValidationMessage = true;
            }
            else
            {
                string value = Bit.Attributes["BitsIndex"].Value;

                // Without a dash the value must be a single integer, e.g. "3" passes and "x"
                // fails.
                if (!value.Contains("-"))
                {
                    if (!int.TryParse(value, out _))
                    {
                        AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value, baseMessageInfo,
                           $"'BitsIndex' value ({Bit.Attributes["BitsIndex"].Value}) cannot be parsed as an int");

                        isValidationErrorFound = true;
                        hasValidationMessage = true;
                    }
                }
                else
                {
                    // With a dash there must be exactly two integer parts: "2-5" passes, "1-2-3"
                    // has three parts and fails, and "-1" splits into an empty string and "1" and
                    // fails.
                    string[] parts = value.Split('-');
                    if (parts.Length != 2 || !int.TryParse(parts[0], out _) || !int.TryParse(parts[1], out _))
                    {
                        AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value, baseMessageInfo,
                           $"'BitsIndex' value ({Bit.Attributes["BitsIndex"].Value}) connot be parsed as an int range");

                        isValidationErrorFound = true;
                        hasValidationMessage = true;
                    }
                }
            }

            // Runs only after the format passed, then enforces bounds 0 to 7 and start not after
            // end, so "8" and "5-2" fail here even though they parsed.
            if (!isValidationErrorFound && !IsRangeValid(Bit.Attributes["BitsIndex"].Value, 0, 7))
            {
                AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value, baseMessageInfo,
                   $"'BitsIndex' value ({Bit.Attributes["BitsIndex"].Value}) is not a valid range between 0 and 7");

                isValidationErrorFound = true;
                hasValidationMessage = true;
            }

            // True when nothing was flagged, including the missing-Name case above.
            return !hasValidationMessage;
        }

        /// <summary>
        /// A Check control maps to one bit, so its BitsIndex must be a single integer; "3" passes,
        /// while "3-4" or a missing attribute (TryParse of null) fail. Only parsability is tested
        /// here.
        /// </summary>
        public static bool ValidateCheck(XmlNode Bit)
        {
            string baseMessageInfo = $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}";

            if (!int.TryParse(Bit.Attributes["BitsIndex"]?.Value, out _))
            {
                AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value, baseMessageInfo,
                   $"'Check' must have a 'BitsIndex' that refers to a single parsable int between 0 and 7, currently set as '{Bit.Attributes["BitsIndex"]?.Value}'");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the deprecated AmountOfOptions attribute and writes the whole document to disk
        /// straight away, logging an ACTION, then requires at least one option attribute named
        /// "Value" plus an integer suffix.
        /// </summary>
        public static bool ValidateRadio(XmlNode Bit)
        {
            string baseMessageInfo = $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}";

            // AmountOfOptions is deprecated, remove it from the file
            if (Bit.Attributes["AmountOfOptions"] != null)
            {
                // The attribute is removed by reference before saving so the saved file no longer
                // contains it and later runs do not repeat the action.
                XmlAttribute attributeToRemove = Bit.Attributes["AmountOfOptions"];
                Bit.Attributes.Remove(attributeToRemove);
                // Saving happens inside validation, so calling this on a node of an IC other than
                // ICModel.CurrentIC still saves the current IC's document and file.
                ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.FileName);
                AddMessage("ACTION", "Tree", Bit.ParentNode.Attributes["Address"]?.Value, baseMessageInfo,
                   $"'AmountOfOptions' attribute is deprecated on Radio nodes and has been removed.");
            }

            // Check for one or more attributes starting with 'Value' and ending with an int
            foreach (XmlAttribute attribute in Bit.Attributes)
            {
                // The prefix match ignores case and the suffix must parse as an int: "Value0" and
                // "value12" pass, "Values" and a bare "Value" do not, and "Value-1" passes because
                // "-1" parses.
                if (attribute.Name.StartsWith("Value", StringComparison.OrdinalIgnoreCase) &&
                    int.TryParse(attribute.Name.Substring("Value".Length), out _))
                {
                    // The first matching attribute is enough; later attributes are not inspected.
                    return true; // Found a valid attribute
                }
            }

            // Reached only when no attribute matched the Value-plus-integer pattern.
            AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"].Value, baseMessageInfo,
               $"'Radio' must have atleast one attribute starting with 'Value' and followed by an int value");
            return false;
        }
        
        /// <summary>
        /// Same sequence as ValidateRadio: remove and save the deprecated AmountOfOptions, then
        /// require at least one "Value&lt;int&gt;" attribute.
        /// </summary>
        public static bool ValidateComboBox(XmlNode Bit)
        {
            string baseMessageInfo = $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}";

            // AmountOfOptions is deprecated, remove it from the file
            if (Bit.Attributes["AmountOfOptions"] != null)
            {
                XmlAttribute attributeToRemove = Bit.Attributes["AmountOfOptions"];
                Bit.Attributes.Remove(attributeToRemove);
                // The document is saved per removal, so validating several ComboBoxes that carry
                // the attribute writes the file once for each.
                ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.FileName);
                AddMessage("ACTION", "Tree", Bit.ParentNode.Attributes["Address"]?.Value, baseMessageInfo,
                   $"'AmountOfOptions' attribute is deprecated on ComboBox nodes and has been removed.");
            }

            // Check for one or more attributes starting with 'Value' and ending with an int
            foreach (XmlAttribute attribute in Bit.Attributes)
            {
                // Same pattern rule as for Radio: case-insensitive "Value" prefix followed by text
                // that int.TryParse accepts.
                if (attribute.Name.StartsWith("Value", StringComparison.OrdinalIgnoreCase) &&
                    int.TryParse(attribute.Name.Substring("Value".Length), out _))
                {
                    return true; // Found a valid attribute
                }
            }

            AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value, baseMessageInfo,
               $"'ComboBox' must have atleast one attribute starting with 'Value' and followed by an int value");
            return false;
        }

        /// <summary>
        /// Unlike ValidateConversionOnSlider on its own, this control treats a missing
        /// TypeOfConversion as an error; when present, the conversion-specific requirements are
        /// delegated to that helper.
        /// </summary>
        public static bool ValidateSliderWithConversion(XmlNode Bit)
        {
            bool isValidationErrorFound = false;
            string baseMessageInfo = $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}";

            if (Bit.Attributes["TypeOfConversion"] == null)
            {
                AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value, baseMessageInfo,
                    $"'SliderWithConversion' does not have a 'TypeOfConversion' defined.");
                isValidationErrorFound = true;
            }
            else if (!ValidateConversionOnSlider(Bit))
            {
                isValidationErrorFound = true;
            }
            return !isValidationErrorFound;
        }


        /// <summary>
        /// HexIntInput currently has only one rule, the optional DefaultDisplay value, so the
        /// result equals ValidateHexIntInputDefaultDisplay.
        /// </summary>
        public static bool ValidateHexIntInput(XmlNode Bit)
        {
            if (!ValidateHexIntInputDefaultDisplay(Bit))
                return false;

            return true;
        }

        // used on its own, on MultiByte_0 Slider or ComboBox as well as MultiByte_1
        public static bool ValidateMultiByteProperty(XmlNode Bit)
        {
            // Both the optional conversion and the endianness are checked regardless of each
            // other, so one node can produce messages from both.
            bool isValidationErrorFound = false;
            string baseMessageInfo = $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}";

            // A missing TypeOfConversion is accepted here; only a declared conversion must be
            // complete.
            if (!ValidateConversionOnSlider(Bit))
            {
                isValidationErrorFound = true;
            }

            // Endian may be absent (warning only) but a present value must be little or big.
            if (!ValidateEndianness(Bit))
            {
                isValidationErrorFound = true;
            }

            return !isValidationErrorFound;
        }

        // used on its own, on MultiByte_0 Slider or ComboBox as well as MultiByte_1
        // Reading the fields from other fields is necessary when partial fields that combine into one logical number are Input. 
        // From another byte has to be read as well to read the full number. If either field is changed we need to recalculate it for checksum and to write to the devices
        public static bool ValidateMultiByteProperty_0(XmlNode Bit)
        {
            // Combines an optional conversion check with the cross-byte rules: AddressOfOtherByte
            // must exist, the referenced byte must link back, and only then is TotalValueIndex
            // checked.
            bool isValidationErrorFound = false;
            string baseMessageInfo = $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}";

            if (!ValidateConversionOnSlider(Bit))
            {
                isValidationErrorFound = true;
            }

            if (!ValidateIfAttributeExists(Bit, "AddressOfOtherByte"))
            {
                isValidationErrorFound = true;
            }
            
            // TotalValueIndex is validated only after the reciprocal link passes, because its
            // deeper check looks up the partner node and compares both nodes' ranges.
            if (!ValidateMultiByteProperty_0_Referencing(Bit))
            {
                isValidationErrorFound = true;
            }
            else if (!ValidateMultiByteProperty_0_TotalValueIndex(Bit))
            {
                isValidationErrorFound = true;
            }

            return !isValidationErrorFound;
        }

        // used on its own and on MultiByteProperty_0 combobox
        public static bool ValidateMultiByteProperty_0_Combobox_Discrete(XmlNode Bit)
        {
            // Multi Byte Combobox_Discrete is a combination of a Combobox that has a chilc of a MultiByteProperty_0. 
            bool isValidationErrorFound = false;
            // Needs the same cross-byte reference and TotalValueIndex rules as
            // MultiByteProperty_0, plus comma-separated Values and Options lists of equal length.
            string baseMessageInfo = $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}";

            if (!ValidateIfAttributeExists(Bit, "AddressOfOtherByte"))
            {
                isValidationErrorFound = true;
            }

            if (!ValidateMultiByteProperty_0_Referencing(Bit))
            {
                isValidationErrorFound = true;
            }
            else if (!ValidateMultiByteProperty_0_TotalValueIndex(Bit))
            {
                isValidationErrorFound = true;
            }

            // ExitEarly records that Values or Options is missing so the length comparison below
            // does not read a null attribute.
            bool ExitEarly = false;
            if (!ValidateIfAttributeExists(Bit, "Values"))
            {
                isValidationErrorFound = true;
                ExitEarly = true;
            }
            if (!ValidateIfAttributeExists(Bit, "Options"))
            {
                isValidationErrorFound = true;
                ExitEarly = true;
            }

            // VALUES AND OPTIONS MUST BE THE SAME LENGTH
            if (!ExitEarly)
            {
                // Counts come from plain comma splits, so "0,1,2" against "Low,Mid,High" gives 3
                // and 3 and passes, while "0,1" against "A,B,C" is reported as 2 versus 3; an
                // empty value still counts as one entry.
                int valuesCount = Bit.Attributes["Values"].Value.Split(',').Length;
                int optionsCount = Bit.Attributes["Options"].Value.Split(',').Length;

                if (valuesCount != optionsCount)
                {
                    AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value, baseMessageInfo,
                       $"Mismatch, 'Options' ({Bit.Attributes["Options"].Value}) has {optionsCount} entries and 'Values' ({Bit.Attributes["Values"].Value}) has {valuesCount} entries.");
                    isValidationErrorFound = true;
                }
            }

            return !isValidationErrorFound;
        }

        // used on its own and on MultiByteProperty_0 captouch
        public static bool ValidateMultiByteProperty_0_HexIntInput(XmlNode Bit)
        {
            // Applies the cross-byte reference and TotalValueIndex rules, then the DefaultDisplay
            // rule shared with plain HexIntInput.
            bool isValidationErrorFound = false;
            string baseMessageInfo = $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}";

            if (!ValidateIfAttributeExists(Bit, "AddressOfOtherByte"))
            {
                isValidationErrorFound = true;
            }

            if (!ValidateMultiByteProperty_0_Referencing(Bit))
            {
                isValidationErrorFound = true;
            }
            else if (!ValidateMultiByteProperty_0_TotalValueIndex(Bit))
            {
                isValidationErrorFound = true;
            }

            // An invalid DefaultDisplay returns false at once, but messages from the checks above
            // are already logged.
            if (!ValidateHexIntInputDefaultDisplay(Bit))
                return false;

            return !isValidationErrorFound;
        }

        // MultiByteProperty_1 Provides greater flexibility, it has a sign range bit. This changes its reading behaviour to say i9, 25 rather than i16 with bit 25 being total value index
        // and then checking the sign range for the full 8 bits
        public static bool ValidateMultiByteProperty_1(XmlNode Bit)
        {
            // Unlike MultiByteProperty_0, only the presence of AddressOfOtherByte and the format
            // and bounds of TotalValueIndex are checked; no reciprocal link or partner-range
            // comparison is made.
            bool isValidationErrorFound = false;
            string baseMessageInfo = $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}";

            if (!ValidateIfAttributeExists(Bit, "AddressOfOtherByte"))
            {
                isValidationErrorFound = true;
            }

            if (Bit.Attributes["TotalValueIndex"] != null)
            {
                // Split never returns null, so the inner block always runs; int.Parse throws
                // FormatException for a bad part and the catch below turns that into a message.
                string[] parts = Bit.Attributes["TotalValueIndex"].Value.Split('-');
                if (parts != null)
                {
                    try
                    {
                        // With exactly two parts both are parsed; otherwise only the first part
                        // is, so "1-2-3" parses and then fails the range test because IsRangeValid
                        // rejects three parts.
                        if (parts.Length == 2)
                        {
                            int.Parse(parts[0]); // Parses start
                            int.Parse(parts[1]); // Parses end
                        }
                        else
                        {
                            int.Parse(parts[0]); // Parses a single value
                        }

                        // IsRangeValid is called with inclusive bounds 0 and 16 and requires start
                        // not after end, so "8-15" passes, "16" passes, and "10-17" or "15-8"
                        // fail.
                        if (!IsRangeValid(Bit.Attributes["TotalValueIndex"].Value, 0, 16))
                        {
                            AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value, baseMessageInfo,
                               $"'TotalValueIndex' value ({Bit.Attributes["TotalValueIndex"].Value}) is not a valid range between 0 and 15.");

                            isValidationErrorFound = true;
                        }
                    }
                    catch
                    {
                        // Reached for non-numeric parts, e.g. "a-3" or "x".
                        AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value, baseMessageInfo,
                           $"'TotalValueIndex' value ({Bit.Attributes["TotalValueIndex"].Value}) is not a parsable range or int.");

                        isValidationErrorFound = true;
                    }
                }
            }
            else
            {
                AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value, baseMessageInfo,
                   $"'MultiByteProperty_1' does not have a 'TotalValueIndex' attribute defined");

                isValidationErrorFound = true;
            }

            return !isValidationErrorFound;
        }


        /// <summary>
        /// This methods checks care of any 'TotalValueIndex'(s) attribute validation
        /// </summary>
        /// <param name="Bit"></param>
        /// <returns></returns>
        static private bool ValidateTotalValueIndex(XmlNode Bit)
        {
            // Compares a node's TotalValueIndex with its own BitsIndex and, when a reciprocal
            // partner exists in the referenced byte, with the partner's indices: the counts must
            // match on each side and the two TotalValueIndex ranges must be adjacent without
            // overlapping. Parse problems inside the try are swallowed and only mark the result
            // invalid.
            bool isValidationErrorFound = false;

            // Both addresses are read directly, so this expects AddressOfOtherByte on the node and
            // Address on its parent byte.
            string targetAddress = Bit.Attributes["AddressOfOtherByte"].Value;
            string ownAddress = Bit.ParentNode.Attributes["Address"].Value;
            string childName = Bit.Name;

            XmlNode? lookForChildInTarget = null;
            bool foundReciprocal = false;

            // Searches sibling bytes on the same page for the first one whose Address equals the
            // target, then within it for a child with the same element name pointing back at this
            // byte.
            foreach (XmlNode otherByte in Bit.ParentNode.ParentNode.ChildNodes)
            {
                if (otherByte.Attributes?["Address"]?.Value == targetAddress)
                {
                    foreach (XmlNode otherChild in otherByte.ChildNodes)
                    {
                        string? otherBitReference = otherChild.Attributes?["AddressOfOtherByte"]?.Value;
                        string otherChildName = otherChild.Name;

                        if (otherBitReference == ownAddress && otherChildName == childName)
                        {
                            // We found a reciprocal connection ! meaning 2 nodes are partial Values of eachothers true Value
                            foundReciprocal = true;
                            lookForChildInTarget = otherChild;
                            break;
                        }
                    }
                    // Stops after the first byte with the target address, whether or not a
                    // reciprocal child was found in it.
                    break;
                }
            }

            try
            {
                // Reading a missing TotalValueIndex or BitsIndex throws inside the try, which the
                // catch converts into a silent invalid result.
                string referringNodeTotalValueIndex = Bit.Attributes["TotalValueIndex"].Value;
                (int referringNodeStartTotalValueIndex, int referringNodeEndTotalValueIndex) = NormalizeIndexRange(referringNodeTotalValueIndex);

                string? referringNodeBitsIndex = Bit.Attributes["BitsIndex"].Value;

                if (referringNodeBitsIndex != null)
                {
                    // Counts are the number of individual indices, so TotalValueIndex "8-15" and
                    // BitsIndex "0-7" both count 8 and match, while "8-11" (4) against "0-7" (8)
                    // is reported as a mismatch.
                    int expectedAmountOfTotalValueIndices = CountExpandedIndices(referringNodeTotalValueIndex);
                    int expectedAmountOfBitsIndices = CountExpandedIndices(referringNodeBitsIndex);

                    if (expectedAmountOfTotalValueIndices != expectedAmountOfBitsIndices)
                    {
                        AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value,
                            $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}",
                            $"Mismatch between 'TotalValueIndex' ({referringNodeTotalValueIndex}) and 'BitsIndex' ({referringNodeBitsIndex}).");
                        isValidationErrorFound = true;
                    }
                }


                // Only validate total value index against reciprocal if a direct reciprocal match has been found
                if (foundReciprocal)
                {
                    // A partner without TotalValueIndex yields null here, and NormalizeIndexRange
                    // then throws, which ends in the catch.
                    string otherNodeTotalValueIndex = lookForChildInTarget.Attributes["TotalValueIndex"]?.Value;
                    int otherNodeStartTotalValueIndex = 0;
                    int otherNodeEndTotalValueIndex = 0;

                    (otherNodeStartTotalValueIndex, otherNodeEndTotalValueIndex) = NormalizeIndexRange(otherNodeTotalValueIndex);

                    string? otherNodeBitsIndex = lookForChildInTarget.Attributes["BitsIndex"].Value;

                    // The partner's BitsIndex must itself be a valid 0 to 7 range before its
                    // counts are compared.
                    if (IsRangeValid(otherNodeBitsIndex, 0, 7))
                    {
                        if (otherNodeBitsIndex != null)
                        {
                            int expectedAmountOfTotalValueIndices = CountExpandedIndices(otherNodeTotalValueIndex);
                            int expectedAmountOfBitsIndices = CountExpandedIndices(otherNodeBitsIndex);

                            if (expectedAmountOfTotalValueIndices != expectedAmountOfBitsIndices)
                            {
                                AddMessage("ERROR", "Tree", lookForChildInTarget.ParentNode.Attributes["Address"]?.Value,
                                    $"{lookForChildInTarget.ParentNode.ParentNode.Name}/{lookForChildInTarget.ParentNode.Name}/{lookForChildInTarget.Name}",
                                    $"Mismatch between 'TotalValueIndex' ({otherNodeTotalValueIndex}) and 'BitsIndex' ({otherNodeBitsIndex}).");
                                isValidationErrorFound = true;
                            }
                        }
                    }
                    else
                    {
                        // There is already a validation error on the other end for not having a valid bit index
                        isValidationErrorFound = true;
                    }



                    // Two inclusive ranges overlap when each starts no later than the other ends;
                    // own "0-8" against partner "8-15" gives 0 <= 15 and 8 <= 8, so it is
                    // reported.
                    if ((referringNodeStartTotalValueIndex <= otherNodeEndTotalValueIndex && otherNodeStartTotalValueIndex <= referringNodeEndTotalValueIndex))
                    {
                        AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value,
                            $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}",
                            $"'TotalValueIndex' attributes that reference each other but overlap : '{Bit.Attributes["TotalValueIndex"].Value}, {lookForChildInTarget.Attributes["TotalValueIndex"].Value}'");
                        isValidationErrorFound = true;
                    }
                    else if (!(referringNodeEndTotalValueIndex + 1 == otherNodeStartTotalValueIndex ||
                         otherNodeEndTotalValueIndex + 1 == referringNodeStartTotalValueIndex))
                    {
                        AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value,
                            $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}",
                            $"{lookForChildInTarget.ParentNode.ParentNode.Name} / {lookForChildInTarget.ParentNode.Name}/{lookForChildInTarget.Name} have 'TotalValueIndex' values that do not form a continuous range: '{referringNodeTotalValueIndex}, {otherNodeTotalValueIndex}'");
                        isValidationErrorFound = true;
                    }
                }
            }
            catch
            {
                // Any exception, such as a failed int.Parse or a missing attribute, marks the node
                // invalid without adding a message.
                isValidationErrorFound = true;
            }

            return !isValidationErrorFound;

            // Turns "a-b" or "a" into an ordered (start, end) pair
            (int, int) NormalizeIndexRange(string idx)
            {
                // Reversed bounds are ordered, so "5-2" becomes (2, 5) and "3" becomes (3, 3);
                // only the first two dash-separated parts are used.
                if (idx.Contains("-"))
                {
                    string[] bounds = idx.Split('-');
                    int start = int.Parse(bounds[0]);
                    int end = int.Parse(bounds[1]);
                    return (Math.Min(start, end), Math.Max(start, end));
                }
                int single = int.Parse(idx);
                return (single, single);
            }
        }
        /// <summary>
        /// Missing Endian produces a warning and still returns true; a present value is compared
        /// case-insensitively and must be little or big, e.g. "Big" passes and "middle" fails.
        /// </summary>
        static private bool ValidateEndianness(XmlNode Bit)
        {
            bool isValidationErrorFound = false;

            if (Bit.Attributes["Endian"] == null)
            {
                AddMessage("WARNING", "Tree", Bit.ParentNode.Attributes["Address"]?.Value,
                    $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}",
                    $"'Endian' attribute undefined for MultiByteProperty, will default to 'little'.");
                // Assigned for clarity only; the flag already starts false.
                isValidationErrorFound = false; // No error, a default value is assumed
            }
            else
            {
                switch (Bit.Attributes["Endian"].Value.ToLower())
                {
                    case "little":
                        isValidationErrorFound = false; // Valid value
                        break;
                    case "big":
                        isValidationErrorFound = false; // Valid value
                        break;
                    // Any other spelling, including an empty value, is an error.
                    default:
                        AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value,
                            $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}",
                            $"'Endian' attribute has a value of '{Bit.Attributes["Endian"].Value}' for MultiByteProperty, which is an invalid option. 'Little' or 'Big' is expected");
                        isValidationErrorFound = true; // Invalid value
                        break;
                }
            }

            return !isValidationErrorFound;
        }

        /// <summary>
        /// A missing TypeOfConversion passes; a present one is lower-cased and must be
        /// twoscomplement, multiply, percentage or math, each with its required companion
        /// attributes or child nodes.
        /// </summary>
        static private bool ValidateConversionOnSlider(XmlNode Bit)
        {
            bool isValidationErrorFound = false;
            string baseMessageInfo = $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}";

            if (Bit.Attributes["TypeOfConversion"] != null)
            {
                string? conversion = Bit.Attributes["TypeOfConversion"].Value.ToLower();

                // Matching is case-insensitive, so "TwosComplement" and "twoscomplement" both
                // select the first case.
                switch (conversion.ToLower())
                {
                    case "twoscomplement":
                        // No validation needed for TwosComplement, fine without any mandatory sibling attributes
                        break;
                    case "multiply":
                        // Either a literal MultiplyWith or a MultiplyWithNode reference satisfies
                        // the requirement; only both missing is an error.
                        if (Bit.Attributes["MultiplyWith"] == null && Bit.Attributes["MultiplyWithNode"] == null)
                        {
                            AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value,
                                $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}",
                                $"'Multiply' conversion does not have a 'MultiplyWith' or 'MultiplyWithNode' attribute defined.");
                            isValidationErrorFound = true;
                        }
                        break;
                    case "percentage":
                        if (Bit.Attributes["DivideWith"] == null)
                        {
                            AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value,
                                $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}",
                                $"'Percentage' conversion does not have a 'DivideWith' attribute defined.");
                            isValidationErrorFound = true;
                        }
                        break;
                    case "math":
                        // SelectSingleNode with a bare name finds only a direct child element
                        // called Conversion, not deeper descendants.
                        XmlNode? conversionChild = Bit.SelectSingleNode("Conversion");
                        if (conversionChild == null)
                        {
                            AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value,
                                $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}",
                                $"'Math' conversion does not have a 'Conversion' node defined");
                            isValidationErrorFound = true;
                        }
                        else
                        {
                            // The Conversion child must carry Expression; its content is not
                            // parsed here.
                            if (conversionChild.Attributes["Expression"] == null)
                            {
                                AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value,
                                    $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}",
                                    $"'Math' conversion does not have an 'Expression' attribute defined under the 'Conversion' node");
                                isValidationErrorFound = true;
                            }
                        }
                        break;
                    default:
                        // The message shows the lower-cased value, so "Scale" appears as "scale".
                        AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value, baseMessageInfo,
                            $" '{conversion}' is not a valid 'TypeOfConversion'");
                        isValidationErrorFound = true;
                        break;
                }
            }
            return !isValidationErrorFound;
        }
        /// <summary>
        /// Counts how many individual indices a comma-separated list of values and ranges covers:
        /// "0-3,5" gives 4 + 1 = 5 and a reversed range counts the same as the forward one, so
        /// "7-4" gives 4. Parts that do not parse add nothing, and a blank input gives 0.
        /// </summary>
        static int CountExpandedIndices(string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return 0;

            int count = 0;
            string[] parts = input.Split(',');

            foreach (string part in parts)
            {
                if (part.Contains("-"))
                {
                    var range = part.Split('-');
                    // Only the first two pieces of a dashed part are used, so "1-2-3" counts as
                    // the range 1 to 2.
                    if (int.TryParse(range[0], out int start) && int.TryParse(range[1], out int end))
                    {
                        count += Math.Abs(end - start) + 1; // Include the range itself
                    }
                }
                else
                {
                    if (int.TryParse(part, out _))
                        count++; // Standalone value
                }
            }

            return count;
        }

        /// <summary>
        /// Accepts a single integer or one "start-end" range, and requires min &lt;= start, end
        /// &lt;= max and start &lt;= end; comma lists such as "1,2" fail because they do not parse,
        /// and "-1" fails because splitting on the dash leaves an empty first part.
        /// </summary>
        public static bool IsRangeValid(string input, int min, int max)
        {
            if (string.IsNullOrWhiteSpace(input))
                return false;

            // Parse range format (e.g., "25-26") or single value (e.g., "26")
            if (input.Contains("-"))
            {
                var parts = input.Split('-');
                if (parts.Length != 2)
                    return false;

                // int.TryParse with default settings allows surrounding whitespace, so " 3 - 5 "
                // passes the same as "3-5".
                if (int.TryParse(parts[0], out int start) && int.TryParse(parts[1], out int end))
                {
                    // Check if the range is within the allowed bounds
                    return start >= min && end <= max&& start <= end;
                }
                return false;
            }
            else
            {
                // Parse single value (e.g., "26")
                if (int.TryParse(input, out int value))
                {
                    // A single value just has to lie within the inclusive bounds, e.g. with 0 and
                    // 7 "7" passes and "8" fails.
                    return value >= min && value <= max;
                }
                return false;
            }
        }


        // Applicable on x0 P0_0, N1, O1, P1, where x is a multibyteProperty_0 and P,N,O are ComboBoxDiscrete. The fields that we will not find the values from when we extract them from the H_File
        public static bool ValidateMultiByteProperty_0_Referencing(XmlNode Bit)
        {
            // With the attribute or the parent Address missing nothing is checked and true is
            // returned, because presence is reported by other checks. For example byte 46_0 whose
            // child Y points to 47_0 passes only if byte 47_0 on the same page has a child Y
            // pointing back to 46_0.
            bool isValidationErrorFound = false;
            // Check if we refer to an existing byte to refer to, and that existing byte refers back to us, and both have the same name and markings
            if (Bit.Attributes["AddressOfOtherByte"] != null && Bit.ParentNode.Attributes["Address"] != null)
            {
                string? targetAddress = Bit.Attributes["AddressOfOtherByte"].Value;  // Points to "46_0"
                string? ownAddress = Bit.ParentNode.Attributes["Address"].Value; // "46_0"

                // We are pointing to ourselves and so we don't need to check for the other field having a reciprocal reference back to us
                if (targetAddress == ownAddress)
                {
                    AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value,
                        $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}",
                        $"'AddressOfOtherByte' = '{targetAddress}' is the same as the 'Address' of the current byte. Another byte should be referenced.");
                    isValidationErrorFound = true;
                }
                else
                {
                    string childName = Bit.Name; // "Y"

                    bool validPointTargetExists = false;
                    bool foundReciprocal = false;

                    // Only bytes on the same page as this byte are searched for the target
                    // address.
                    foreach (XmlNode otherByte in Bit.ParentNode.ParentNode.ChildNodes) // Iterate through all <Byte> nodes
                    {
                        if (otherByte.Attributes?["Address"]?.Value == targetAddress)
                        {
                            validPointTargetExists = true;
                            foreach (XmlNode otherChild in otherByte.ChildNodes) // Iterate children of referred byte
                            {
                                string? otherBitReference = otherChild.Attributes?["AddressOfOtherByte"]?.Value;
                                string otherChildName = otherChild.Name;

                                // Both the back-reference and the element name must match; a child
                                // Z in 47_0 pointing at 46_0 does not pair with Y.
                                if (otherBitReference == ownAddress && otherChildName == childName)
                                {
                                    // We found a reciprocal connection ! meaning 2 nodes are partial Values of eachothers true Value
                                    foundReciprocal = true;
                                    break;
                                }
                            }
                            // The first byte with a matching address ends the search, so a later
                            // duplicate address is never examined.
                            break; // No need to search further after finding the referenced byte
                        }
                    }


                    // If no byte has the target address, foundReciprocal is still false, so the
                    // reciprocal error below is logged as well and one bad reference yields two
                    // messages.
                    if (!validPointTargetExists)
                    {
                        AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value,
                            $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}",
                            $"References 'AddressOfOtherByte' = '{targetAddress}', but no sibling node has a matching 'Address' attribute");
                        isValidationErrorFound = true;

                    }
                    if(!foundReciprocal)
                    {
                        AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value,
                            $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}",
                           $"References '{targetAddress}', but no child node of the referenced node (with the same name '{childName}') links back to this node's Address '{ownAddress}'");
                        isValidationErrorFound = true;
                    }
                }
                
            }

            return !isValidationErrorFound;
        }

        /// <summary>
        /// Requires TotalValueIndex, checks that it parses and stays within 0 to 16 inclusive, and
        /// then runs the deeper count and partner comparison in ValidateTotalValueIndex. Format
        /// errors and bounds errors are reported separately.
        /// </summary>
        public static bool ValidateMultiByteProperty_0_TotalValueIndex(XmlNode Bit)
        {
            string baseMessageInfo = $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}";

            bool isValidationErrorFound = false;

            // Check if 'TotalValueIndex' is defined and if all its values are parsable ints. Yes its a handful of error checks so we try and catch to make the code easier on the eyes
            if (Bit.Attributes["TotalValueIndex"] != null)
            {
                // Splitting on the dash yields one part for a single value and two for a range;
                // more parts parse only the first and are rejected by IsRangeValid.
                string[] parts = Bit.Attributes["TotalValueIndex"].Value.Split('-');
                if (parts != null)
                {
                    try
                    {
                        if (parts.Length == 2)
                        {
                            int.Parse(parts[0]); // Parses start
                            int.Parse(parts[1]); // Parses end
                        }
                        else
                        {
                            int.Parse(parts[0]); // Parses a single value
                        }

                        if (!IsRangeValid(Bit.Attributes["TotalValueIndex"].Value, 0, 16))
                        {
                            AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value, baseMessageInfo,
                               $"'TotalValueIndex' value ({Bit.Attributes["TotalValueIndex"].Value}) is not a valid range between 0 and 15");

                            isValidationErrorFound = true;
                        }

                        // In the event that the attribute exists and the value somehow is parsable, a parsable range, we go in depth to check its contents
                        if (!ValidateTotalValueIndex(Bit))
                        {
                            isValidationErrorFound = true;
                        }
                    }
                    catch
                    {
                        AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value, baseMessageInfo,
                           $"'TotalValueIndex' value ({Bit.Attributes["TotalValueIndex"].Value}) is not a parsable range or int");

                        isValidationErrorFound = true;
                    }
                }
            }
            else
            {
                AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value, baseMessageInfo,
                   $"'TotalValueIndex' attribute not defined");

                isValidationErrorFound = true;
            }
            return !isValidationErrorFound;
        }

        /// <summary>
        /// This method checks if a specified attribute exists within the provided XML node and is non-null.
        /// If the attribute is missing or null, it adds an error message to the current IC's error collection 
        /// and returns false; otherwise, it returns true.
        /// </summary>
        /// <param name="Bit">The XML node to validate against.</param>
        /// <param name="attribute">The name of the attribute to check within the node.</param>
        /// <returns>Returns true if the attribute exists and is non-null; otherwise, it logs an error and returns false.</returns>
        public static bool ValidateIfAttributeExists(XmlNode Bit, string attribute)
        {
            // The label uses grandparent/parent/node names, so the node must sit two element
            // levels deep; calling it on a byte instead of a bit shifts the label one level up.
            string baseMessageInfo = $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}";

            // Only a missing attribute fails; an attribute present with an empty value counts as
            // defined.
            if (Bit.Attributes[attribute]?.Value == null)
            {
                AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value, baseMessageInfo,
               $"'{attribute}' attribute not defined.");
                return false;
            }
            return true;
        }
        
        // Most controls require a different set of attribute validations based on context, this function validates HexIntInput for both MultibyteProperty_0 and HexIntInput controls
        public static bool ValidateHexIntInputDefaultDisplay(XmlNode Bit)
        {
            // An absent DefaultDisplay passes; a present one must be "hex" or "int" in any letter
            // case, so "HEX" passes and "dec" fails.
            string baseMessageInfo = $"{Bit.ParentNode.ParentNode.Name}/{Bit.ParentNode.Name}/{Bit.Name}";
            XmlAttribute? DefaultDisplayAttribute = Bit.Attributes["DefaultDisplay"];
            if (DefaultDisplayAttribute != null)
            {
                // use hex ints
                if (DefaultDisplayAttribute.Value.ToLower() != "hex" && DefaultDisplayAttribute.Value.ToLower() != "int")
                {
                    AddMessage("ERROR", "Tree", Bit.ParentNode.Attributes["Address"]?.Value, baseMessageInfo,
                       $"'HexIntInput' does not have a valid 'DefaultDisplay' attribute defined. Expected 'int' or 'hex' and got '{DefaultDisplayAttribute.Value.ToLower()}'");
                    return false;
                }
            }
            return true;
        }

        // Convert values formatted as '0,1,2' and '0-2' and '1,2,4-6' into a sequence of ints for easier processing
        private static IEnumerable<int> ParseBits(string value)
        {
            // This is a lazy iterator: nothing runs until it is enumerated, and a FormatException
            // is thrown only when the bad part is reached, after earlier values were already
            // yielded. "1,2,4-6" yields 1, 2, 4, 5, 6 and "6-4" yields 4, 5, 6.
            if (string.IsNullOrWhiteSpace(value))
                yield break;
            string[] parts = value.Split(',');

            foreach (var part in parts)
            {
                if (part.Contains("-"))
                {
                    var range = part.Split('-');
                    // A dashed part must have exactly two integer ends, so "1-2-3" or "a-3" throws
                    // instead of being skipped as CountExpandedIndices would.
                    if (range.Length != 2 || !int.TryParse(range[0], out int start) || !int.TryParse(range[1], out int end))
                        throw new FormatException($"Invalid range format: '{part}'");

                    for (int i = Math.Min(start, end); i <= Math.Max(start, end); i++)
                    {
                        yield return i;
                    }
                }
                else
                {
                    if (!int.TryParse(part, out int bit))
                        throw new FormatException($"Invalid bit index: '{part}'");

                    yield return bit;
                }
            }
        }

        /// <summary>
        /// Ranks message types for sorting, lowest first; the comparison is case-sensitive, so
        /// "error" falls into the default rank 4 and sorts after INFO.
        /// </summary>
        private static int GetTypeOrder(string type)
        {
            switch (type)
            {
                case "ACTION":
                    return 0; // Most important
                case "ERROR":
                    return 1; // Second most important
                case "WARNING":
                    return 2; // Third
                case "INFO":
                    return 3; // Fourth 
                default:
                    return 4; // Any others
            }
        }

        /// <summary>
        /// Overload for messages without an address or node. Each call appends and then re-sorts
        /// the entire list, rebuilding it with Clear and Add, so anything bound to the collection
        /// sees it emptied and refilled every time.
        /// </summary>
        public static void AddMessage(string type, string module, string message)
        {
            // Works on the live Errors collection of the current IC, so messages always land on
            // whichever IC is current when the call happens.
            var messages = ICModel.CurrentIC.Errors; // Already sorted outside and passed by reference

            // Add new message
            messages.Add(new XMLValidatorMessage(type, module, message));

            // Sort the list by Type and Module
            var sortedMessages = messages
                .OrderBy(e => GetTypeOrder(e.Type))
                .ThenBy(e => e.Module) // Then by Module within the type group
                .ToList();

            // Clear and repopulate the ObservableCollection with the sorted list
            messages.Clear();
            foreach (XMLValidatorMessage message1 in sortedMessages)
            {
                messages.Add(message1);
            }
        }

        /// <summary>
        /// Same as the three-argument overload but records the byte address and node path for the
        /// log; both overloads share one collection, so their messages interleave in a single
        /// sorted list.
        /// </summary>
        public static void AddMessage(string type, string module, string address, string node, string message)
        {
            var messages = ICModel.CurrentIC.Errors; // Already sorted outside and passed by reference

            // Add new message
            messages.Add(new XMLValidatorMessage(type, module, address, node, message));

            // Sort the list by Type and Module
            var sortedMessages = messages
                .OrderBy(e => GetTypeOrder(e.Type))
                .ThenBy(e => e.Module) // Then by Module within the type group
                .ToList();

            // Clear and repopulate the ObservableCollection with the sorted list
            messages.Clear();
            foreach (XMLValidatorMessage message1 in sortedMessages)
            {
                messages.Add(message1);
            }
        }

        /// <summary>
        /// Removes non-blank text nodes that are direct children of the given node, logging one
        /// ACTION each, and saves the document once if anything was removed; whitespace-only text
        /// is left alone and deeper levels are not visited.
        /// </summary>
        public static void RemoveUnexpectedTextNodes(XmlNode node)
        {
            // Removal is deferred to a second loop because removing children while enumerating
            // ChildNodes would disturb the enumeration.
            List<XmlNode> toRemove = new List<XmlNode>();

            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Text && !string.IsNullOrWhiteSpace(child.Value))
                {
                    AddMessage("ACTION", "", $"Unwanted text '{child.Value.Trim()}' found in '{node.Name}' node. Removed for formatting purposes in Gitlab + Visual Code.");
                    toRemove.Add(child);
                }
            }

            foreach (XmlNode child in toRemove)
            {
                node.RemoveChild(child);
            }

            // Saving happens at most once per call, and only when the document actually changed.
            if (toRemove.Count > 0)
                ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.FileName);
        }

        /// <summary>
        /// Strips every attribute except Width and Tag from the node's direct children and every
        /// attribute except Height, Content and Tag from their children, logging each removal and
        /// saving once at the end if anything was removed. Name matching is ordinal, so "width"
        /// would be removed.
        /// </summary>
        public static void CleanUpDockingManager(XmlNode node)
        {
            bool isAttributeDeclared = false;

            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Attributes != null)
                {
                    // Iterating backwards keeps indices valid while attributes are removed from
                    // the same collection.
                    for (int i = child.Attributes.Count - 1; i >= 0; i--)
                    {
                        // Group panes only need width and tag attribute
                        XmlAttribute attribute = child.Attributes[i];
                        if (!(attribute.Name.Equals("Width", StringComparison.Ordinal) || attribute.Name.Equals("Tag", StringComparison.Ordinal)))
                        {
                            child.Attributes.Remove(attribute);
                            isAttributeDeclared = true;
                            AddMessage("ACTION", "Docking Manager", $"'{attribute.Name}' attribute is deprecated on GroupPanes and has been removed.");
                        }

                    }

                    foreach (XmlNode childChild in child.ChildNodes)
                    {
                        if (childChild.Attributes != null)
                        {
                            // Anchorable panes only need height, content and tag attribute
                            for (int i = childChild.Attributes.Count - 1; i >= 0; i--)
                            {
                                XmlAttribute attribute = childChild.Attributes[i];
                                if (!(attribute.Name.Equals("Height", StringComparison.Ordinal) || attribute.Name.Equals("Content", StringComparison.Ordinal) || attribute.Name.Equals("Tag", StringComparison.Ordinal)))
                                {
                                    childChild.Attributes.Remove(attribute);
                                    isAttributeDeclared = true;
                                    AddMessage("ACTION", "Docking Manager", $"'{attribute.Name}' attribute is deprecated on AnchorablePanes and has been removed.");
                                }
                            }
                        }
                    }
                }
            }

            if (isAttributeDeclared)
                ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.FileName);
        }

        /// <summary>
        /// Checks the IC root node's configuration attributes, reporting missing optional links as
        /// INFO, missing flags with defaults as WARNING, and malformed VerifyDevice or
        /// DeviceVersion values as ERROR. There is no return value, so callers rely on the log
        /// alone.
        /// </summary>
        public static void ValidateICNode(XmlNode node)
        {
            // Validate link-related things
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
                // Raise warning
                AddMessage("WARNING", "", "'VerifyDevice' is undefined on the IC node, will be handled as 'false'.");
            }
            else
            {

                // Lower-casing makes "True", "WARNING" and similar spellings compare equal to the
                // expected values below.
                string verifyDevice = node.Attributes["VerifyDevice"].Value.ToLower();

                // Without a colon VerifyDevice is one value; with colons it is a list of values,
                // each checked on its own in the else branch.
                if (!verifyDevice.Contains(':'))
                {
                    // Bool device verification
                    if (verifyDevice == "true" || verifyDevice == "warning")
                    {
                        // Validate device version exists on bool true/false verifications
                        if (node.Attributes["DeviceVersion"] == null)
                        {
                            // Raise error
                            AddMessage("ERROR", "", "'DeviceVersion' is undefined, has to be defined if 'VerifyDevice' is set to 'true' or 'warning'.");
                        }
                        else
                        {
                            // Validate the device version attribute is in correct format
                            string[] versions = node.Attributes["DeviceVersion"].Value.Split(',');
                            // DeviceVersion is a comma-separated list of colon-separated integers,
                            // e.g. "1:2:3,4:5" passes, while "1::2" fails on the empty middle
                            // segment and an empty entry between commas gets its own error.
                            foreach (string version in versions)
                            {
                                if (string.IsNullOrWhiteSpace(version))
                                {
                                    AddMessage("ERROR", "", $"'DeviceVersion' contains an empty version entry.");
                                    continue;
                                }

                                string[] segments = version.Split(':');
                                // An entry with more than 20 segments is reported once and its
                                // segments are not checked further.
                                if (segments.Length > 20)
                                {
                                    AddMessage("ERROR", "", $"'DeviceVersion' '{version}' has more than 20 segments (':').");
                                    continue;
                                }

                                foreach (string segment in segments)
                                {
                                    if (!int.TryParse(segment, out _))
                                    {
                                        AddMessage("ERROR", "", $"'DeviceVersion' '{version}' contains a non-integer value '{segment}'.");
                                    }
                                }
                            }
                        }
                    }

                    // Validate device version has a conventional value
                    if (verifyDevice != "true" && verifyDevice != "false" && verifyDevice != "warning")
                    {
                        // Raise error
                        AddMessage("ERROR", "", $"'VerifyDevice' attribute value of '{verifyDevice}' is invalid.");
                    }
                }
                else
                {
                    // Each colon part must be true, false or warning, e.g. "true:false" passes and
                    // "true:yes" reports "yes"; DeviceVersion is not checked in this mode.
                    string[] verificationValues = verifyDevice.Split(':');
                    // Validate device version has a conventional value
                    foreach (string value in verificationValues)
                    {
                        if (value != "true" && value != "false" && value != "warning")
                        {
                            // Raise error
                            AddMessage("ERROR", "", $"'VerifyDevice' attribute value of '{verifyDevice}' has an invalid part: '{value}'.");
                        }
                    }
                }
            }

            if (node.Attributes["Versioning700Enabled"] == null)
            {
                // Raise warning
                AddMessage("WARNING", "", $"'Versioning700Enabled' attribute is undefined on the IC node, will be handled as 'false' unless XML filename starts with 'IQS7'.");
            }

            if (node.Attributes["AddIQSDevicesEnabled"] == null)
            {
                // Raise warning
                AddMessage("INFO", "", $"'AddIQSDevicesEnabled' attribute is undefined on the IC node, will be handled as 'false'. If 'true', will display a drop-down to add IQS devices by their I2C Address and switch between them.");
            }
        }

        /// <summary>
        /// Determines whether a given Streaming index range (e.g., "0", "0-3") is valid within the
        /// total number of streamed bytes defined by the sum of comma-separated byte amounts.
        /// </summary>
        /// <param name="byteAmountStr">
        /// A comma-separated string of byte counts representing the total streaming buffer,
        /// e.g., "2,1" for 2 bytes + 1 byte = 3 bytes total.
        /// </param>
        /// <param name="rangeStr">
        /// The requested index range to validate, either a single index ("0")
        /// or a dash-separated range ("0-3").
        /// </param>
        /// <param name="nodeName">
        /// The name of the XML node or control using this index, used for error reporting.
        /// </param>
        /// <param name="module">
        /// The module name for contextual error logging.
        /// </param>
        /// <param name="attribute">
        /// The attribute name being validated (e.g., "Streaming" or "CombinedValueIndex"),
        /// used for error reporting.
        /// </param>
        /// <returns>
        /// True if the range is within bounds and requested indicies can be accessed, false if the encountered any formatting issues or out-of-bounds access.
        /// </returns>
        public static bool IsStreamingIndexValid(string byteAmountStr, string rangeStr, string nodeName, string module, string attribute)
        {
            // Several problems can be reported for one call, for example a bad byte amount and
            // then an out-of-bounds range, because every check runs and only sets the flag.
            bool isValidationErrorFound = false;
            var parts = byteAmountStr.Split(',');
            int totalAvailableIndices = 0;

            foreach (var segment in parts)
            {
                // Each amount must be a positive integer; a bad one is reported with the whole
                // list and left out of the total. With "2,1" the total is 3, so indices 0 to 2 are
                // valid.
                if (!int.TryParse(segment, out int amount) || amount <= 0)
                {
                    AddMessage("ERROR", module, $"Invalid byte amount '{byteAmountStr}' in '{nodeName}' node. Value must be a positive integer.");
                    isValidationErrorFound = true;
                    continue;
                }

                totalAvailableIndices += amount;
            }
            int startRangeToCheck = 0;
            int endRangeToCheck = 0;
            if (rangeStr.Contains("-"))
            {
                // A range must have exactly two integer ends with start not after end; "1-3"
                // splits into start 1 and end 3.
                var indexParts = rangeStr.Split('-');
                if (indexParts.Length != 2)
                {
                    AddMessage("ERROR", module, "", $"{nodeName}", $"Invalid '{attribute}' range format '{rangeStr}. Expected format 'start-end'.");
                    isValidationErrorFound = true;
                }

                // A failed TryParse sets its output to 0, so the bounds check below still runs
                // with that value.
                if (!int.TryParse(indexParts[0], out startRangeToCheck) || !int.TryParse(indexParts[1], out endRangeToCheck))
                {
                    AddMessage("ERROR", module, "", $"{nodeName}", $"Invalid '{attribute}' range values '{rangeStr}'. Both start and end must be integers.");
                    isValidationErrorFound = true;
                }

                if (startRangeToCheck > endRangeToCheck)
                {
                    AddMessage("ERROR", module, "", $"{nodeName}", $"Invalid '{attribute}' range '{rangeStr}'. Start value cannot be greater than end value.");
                    isValidationErrorFound = true;
                }
            }
            else
            {
                if (!int.TryParse(rangeStr, out startRangeToCheck))
                {
                    AddMessage("ERROR", module, "", $"{nodeName}", $"Invalid '{attribute}' value '{rangeStr}'. Expected a single integer.");
                    isValidationErrorFound = true;
                }
                // A single index is checked as the one-element range from itself to itself.
                endRangeToCheck = startRangeToCheck;
            }

            // With total 3, "0-2" passes and "1-3" fails since 3 >= 3; if every byte amount was
            // invalid the total is 0 and any index fails, reporting the valid range as 0 to -1.
            if (startRangeToCheck < 0 || endRangeToCheck >= totalAvailableIndices)
            {
                AddMessage("ERROR", module, "", $"{nodeName}", $"'{attribute}' range '{rangeStr}' is out of bounds. Valid index range is 0 to {totalAvailableIndices - 1}.");
                isValidationErrorFound = true;
            }

            return !isValidationErrorFound;
        }
        /// <summary>
        /// The setting path is appended to "/IC/Modules/Tree/" and evaluated as XPath, so
        /// "NoiseImmunityGeneralControl/G" resolves to
        /// /IC/Modules/Tree/NoiseImmunityGeneralControl/G; a path with invalid XPath syntax makes
        /// SelectSingleNode throw an XPathException instead of returning false.
        /// </summary>
        public static bool IsSettingsPathValid(string settingpath)
        {
            XmlNode rootNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree");

            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + settingpath) == null)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Checks at most one attribute: EnableBit takes precedence and DisableBit is looked at
        /// only when EnableBit is absent; with neither present the bar is valid.
        /// </summary>
        public static bool IsBarEnableDisableBitsValid(string modulename, XmlNode barNode)
        {
            string settingpath = "";
            string attribute = "";
            bool existingAttribute = false;
            if (barNode.Attributes["EnableBit"] != null)
            {
                settingpath = barNode.Attributes["EnableBit"].Value;
                attribute = "EnableBit";
                existingAttribute = true;
            } 
            else if (barNode.Attributes["DisableBit"] != null)
            {
                settingpath = barNode.Attributes["DisableBit"].Value;
                attribute = "DisableBit";
                existingAttribute= true;
            }
            // path "NoiseImmunityGeneralControl/G"
            if (existingAttribute)
                if (!IsSettingsPathValid(settingpath))
                {
                    AddMessage("ERROR", modulename, "", $"{barNode.ParentNode.Name}/{barNode.Name}", $"'{attribute}' points to a setting path '{settingpath}' that does not exist.");
                    return false;
                }
                

            return true;
        }
        /// <summary>
        /// Requires Expression and checks each comma-separated Arguments entry, which must have the
        /// form name=value. A value containing "i:" is checked as a streaming index range of this
        /// module, a numeric value is accepted as a literal, and anything else must be a path that
        /// resolves under /IC/Modules/Tree.
        /// </summary>
        public static bool IsMathNodeValid(string modulename, XmlNode mathnode)
        {
            bool isValidationErrorFound = false;
            if (mathnode.Attributes["Expression"] == null)
            {
                AddMessage("ERROR", modulename, "", $"{mathnode.ParentNode.Name}", $"'Math' node is defined, but 'Expression' is not.");
                isValidationErrorFound = true;
            }

            // put all arguments into an expandable list
            List<string>? arguments = mathnode.Attributes["Arguments"]?.Value.Split(',').ToList();
            if (arguments != null)
            {
                foreach (string arg in arguments)
                {
                    if (!arg.Contains('='))
                    {
                        AddMessage("ERROR", modulename, "", $"{mathnode.ParentNode.Name}", $"'Math' argument ({arg}) does not contain a '='.");
                        isValidationErrorFound = true;
                        continue;
                    }

                    // For "x=i:0-1" the text after the first '=' is split on ':' and "0-1" is
                    // checked against the AmountOfBytes of /IC/Streaming/<module>, which must
                    // exist for this lookup.
                    if (arg.Contains("i:"))
                    {
                        // Check streaming bounds for index based references
                        if (!IsStreamingIndexValid(ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming/" + modulename)
                                .Attributes["AmountOfBytes"].Value,
                            arg.Split('=')[1].Split(':')[1],
                            $"{mathnode.ParentNode.Name}/{mathnode.Name}", modulename, $"Argument"))
                        {
                            isValidationErrorFound = true;
                        }

                    }
                    else
                    {
                        // check the double in case the bit is using an actual number
                        double var;
                        // double.TryParse uses the current culture, so whether "2.5" counts as a
                        // literal depends on the decimal separator; only the text between the
                        // first and second '=' is used.
                        if (!double.TryParse(arg.Split('=')[1], out var))
                        {
                            // if there was no double check the tree
                            string targetSettingsPath = arg.Split('=')[1];
                            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + targetSettingsPath) == null)
                            {
                                AddMessage("ERROR", modulename, "", $"{mathnode.ParentNode.Name}/{mathnode.Name}", $"'Math' argument refers to a setting '{targetSettingsPath}' that can not be found.");
                                isValidationErrorFound = true;
                            }
                        }
                    }
                }
            }
            return !isValidationErrorFound;
        }

        /// <summary>
        /// Validates the BarEvents node for duplicate entries and ensures all required attributes are present.
        /// </summary>
        /// <param name="BarEventsNode">The XML node containing all BarEvents to validate</param>
        /// <returns>Returns true if validation passes completely, false if any issues are found</returns>
        public static bool IsBarEventsValid(XmlNode BarEventsNode)
        {
            // Walks two levels below the BarEvents node; each entry needs Name, EventIndex,
            // BarIndex and ColorRGB, valid event and bar indices, and as many EventIndex entries
            // as BarIndex entries. All findings are accumulated and logged with the BarEvents
            // node's name as the module.
            bool isValidationErrorFound = false;

            foreach (XmlNode events in BarEventsNode.ChildNodes)
            {
                foreach (XmlNode eventBars in events.ChildNodes) // loop through BarEvent1
                {
                    // Check name attribute is present and not empty
                    if (eventBars.Attributes["Name"] == null)
                    {
                        AddMessage("ERROR", BarEventsNode.Name, "", $"{events.Name}/{eventBars.Name}",
                           $"'Name' attribute is undefined.");
                        isValidationErrorFound = true;
                    }

                    // Both counts start at 0, so when EventIndex and BarIndex are both missing the
                    // counts match and no mismatch is reported on top of the two missing-attribute
                    // errors.
                    int eventIndexCount = 0;
                    int barIndexCount = 0;

                    // Validate that the indices actually point to defined events or bar configurations
                    if (eventBars.Attributes["EventIndex"] == null)
                    {
                        AddMessage("ERROR", BarEventsNode.Name, "", $"{events.Name}/{eventBars.Name}", $"'EventIndex' attribute is undefined.");
                        isValidationErrorFound = true;
                    }
                    else
                    {
                        if (!IsEventIndicesValid(eventBars, BarEventsNode.Name))
                        {
                            isValidationErrorFound = true;
                        }
                        // Counting uses a plain comma split, e.g. "2-3,6-7" counts 2 entries.
                        eventIndexCount = eventBars.Attributes["EventIndex"].Value.Split(',').Count();
                    }
                    if (eventBars.Attributes["BarIndex"] == null)
                    {
                        AddMessage("ERROR", BarEventsNode.Name, "", $"{events.Name}/{eventBars.Name}", $"'BarIndex' attribute is undefined.");
                        isValidationErrorFound = true;
                    }
                    else
                    {
                        if (!IsBarIndicesValid(eventBars, BarEventsNode.Name))
                        {
                            isValidationErrorFound = true;
                        }
                        barIndexCount = eventBars.Attributes["BarIndex"].Value.Split(',').Count();
                    }


                    // Validate that the number of events and bars match for proper mapping
                    // Each event needs a corresponding bar configuration
                    if (eventIndexCount != barIndexCount)
                    {
                        AddMessage("ERROR", BarEventsNode.Name, "", $"{events.Name}/{eventBars.Name}", $"'BarIndex' and 'EventIndex' must contain the same amount of entries.");
                        isValidationErrorFound = true;
                    }

                    // Check color attribute is defined for proper visualization
                    if (eventBars.Attributes["ColorRGB"] == null)
                    {
                        // A missing ColorRGB is logged as an ERROR and makes the result false.
                        AddMessage("ERROR", BarEventsNode.Name, "", $"{events.Name}/{eventBars.Name}", $"'ColorRGB' attribute is undefined. Blue will be used.");
                        isValidationErrorFound = true;
                    }
                }
            }
            return !isValidationErrorFound;
        }
        // Validate the event index are within the bounds of the streaming bits/option bytes
        private static bool IsEventIndicesValid(XmlNode BarEventNode, string modulename)
        {
            // Each entry must be "byte-bit" with a dash; an entry without one, or with a
            // non-numeric part, is reported as an error. The byte must be below the summed AmountOfBytes and the
            // bit below 8. With AmountOfBytes "2,2", "3-7" passes, while "4-0" and "1-8" fail.
            bool isValidationErrorFound = false;
            // e.g. 2-3 in Event1, 6-7 in Event2
            string indexes = BarEventNode.Attributes["EventIndex"].Value;

            // Entries are separated by commas, each parsed below as a byte-bit pair.
            List<string> result = indexes.Split(',').ToList();

            // assume the bar events point to the generic event module, if it has a reference to a certain module for a events id we check it in there instead.
            XmlNode amountOfByteNodeInStreaming = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming/" + modulename.Remove(0, 3));
            XmlNode amountOfByteNodeInModules = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/" + modulename.Remove(0, 3));
            // override the assumption with something more specific
            if (BarEventNode.ParentNode.ParentNode.Attributes["EventsModuleID"] != null)
            {
                // An EventsModuleID on the grandparent replaces that lookup with the nodes named
                // "Events_" plus the ID; int.Parse throws if the ID is not an integer.
                amountOfByteNodeInStreaming = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming/" + $"Events_{int.Parse(BarEventNode.ParentNode.ParentNode.Attributes["EventsModuleID"].Value)}");
                amountOfByteNodeInModules = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/" + $"Events_{int.Parse(BarEventNode.ParentNode.ParentNode.Attributes["EventsModuleID"].Value)}");
            }
            // The fallback to the plain "Events" nodes depends only on the Modules lookup failing,
            // yet the byte count below comes from the Streaming node.
            if (amountOfByteNodeInModules == null)
            {
                amountOfByteNodeInStreaming = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming/" + "Events");
                amountOfByteNodeInModules = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/" + "Events");
            }
            // get the count of all byes in the events module
            int maxIndexFromEvents = amountOfByteNodeInStreaming.Attributes["AmountOfBytes"].Value.Split(',').Select(part => int.Parse(part.Trim())).Sum();

            foreach (string index in result)
            {
                string[] indexParts = index.Split('-');
                // Only the first two dash-separated parts are used, so "3-7-1" is treated as
                // "3-7".
                if (indexParts.Length < 2 || !int.TryParse(indexParts[0], out int firstIndex) || !int.TryParse(indexParts[1], out int secondIndex))
                {
                    AddMessage("ERROR", modulename, "", $"{BarEventNode.ParentNode.Name}/{BarEventNode.Name}", $"'EventIndex' entry '{index}' in '{indexes}' is not a valid 'byte-bit' pair of integers.");
                    isValidationErrorFound = true;
                    continue;
                }

                bool isValidIndex = true;
                if (firstIndex >= maxIndexFromEvents)
                {
                    isValidIndex = false;
                }
                if (secondIndex >= 8)
                {
                    isValidIndex = false;
                }
                if (!isValidIndex)
                {
                    AddMessage("ERROR", modulename, "", $"{BarEventNode.ParentNode.Name}/{BarEventNode.Name}", $"'EventIndex' contains a reference to an event that was not found. '{index}' in '{indexes}' has no matching Event byte in the Events module.");
                    isValidationErrorFound = true;
                }
            }

            return !isValidationErrorFound;
        }

        // Validate the bar index are within the bounds of the amount of bars
        private static bool IsBarIndicesValid(XmlNode BarEventNode, string modulename)
        {
            bool isValidationErrorFound = false;
            // e.g. 1/4-1/7 in Event1, 2/4-2/7 in Event2... This corresponds to the defined events in the Events page streaming bits
            string indexes = BarEventNode.Attributes["BarIndex"].Value;
            List<string> result = indexes.Split(',').ToList();

            // Six characters starting at index 3 are removed from modulename to name the Modules
            // node holding the bars, so modulename must be at least nine characters long; if the
            // node is not found, /IC/Modules/Bar is used.
            XmlNode amountOfByteNodeInStreaming = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/" + modulename.Remove(3, 6));
            if (amountOfByteNodeInStreaming == null)
                amountOfByteNodeInStreaming = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/" + "Bar");

            foreach (string index in result)
            {
                string[] indexParts = index.Split('-');
                // Each entry is "bar-child": the first number indexes the module node's children
                // and the second indexes that child's children.
                if (indexParts.Length < 2 || !int.TryParse(indexParts[0], out int firstIndex) || !int.TryParse(indexParts[1], out int secondIndex))
                {
                    AddMessage("ERROR", modulename, "", $"{BarEventNode.ParentNode.Name}/{BarEventNode.Name}", $"'BarIndex' entry '{index}' in '{indexes}' is not a valid 'bar-child' pair of integers.");
                    isValidationErrorFound = true;
                    continue;
                }

                // Invalid root node parameter index
                if (firstIndex > amountOfByteNodeInStreaming.ChildNodes.Count - 1)
                {
                    AddMessage("ERROR", modulename, "", $"{BarEventNode.ParentNode.Name}/{BarEventNode.Name}", $"'BarIndex' contains a reference to a bar that was not found. '{index}' in '{indexes}' has no matching Bar defined.");
                    isValidationErrorFound = true;
                }
                else if (secondIndex > amountOfByteNodeInStreaming.ChildNodes[firstIndex].ChildNodes.Count - 1)
                {
                    // invalid child node parameter index
                    AddMessage("ERROR", modulename, "", $"{BarEventNode.ParentNode.Name}/{BarEventNode.Name}", $"'BarIndex' contains a reference to a bar that was not found. '{index}' in '{indexes}' has no matching Bar defined.");
                    isValidationErrorFound = true; ;
                }
            }

            return !isValidationErrorFound;
        }

    }
}
