/*
 * Builds the settings-tree controls for individual bits of an IC's XML description, and exports
 * the current setting values to a semicolon-separated text file. Each Handle method reads a bit
 * node's attributes (Name, Tooltip, Tag, BitsIndex, limits and conversion data) and creates a
 * PropertyModel plus a WPF control. It binds the two through CommonFunctions.BindData, applies
 * SetVisibility with the resolved tag, and appends the property to the ByteModel's Properties. The
 * export walks ByteDictionary.byteDict and asks CalculatePropValue to turn each property's bound
 * state into text, keyed on the TypeOfControl string the handlers assign. Both FindProperty
 * overloads locate a property through its parent byte's Address attribute.
 */
namespace TreeSettingsModule
{
    using CommonModule;
    using EventsModule;
    using Microsoft.Win32;
    using org.mariuszgromada.math.mxparser;
    using Prism.Events;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml;
    using TreeSettingsModule.UserControls;
    using XYModule;

    public partial class TreeSettingsModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Asks the user for a target path and returns without touching any file if the dialog is
        /// cancelled. The file gets a separator line, a column header, and then one row per
        /// exported property. For example, a byte keyed "0x10" named "Config" with a checked
        /// property "Enable" gives the row "0x10;Config;Enable;True".
        /// </summary>
        public void WriteSettingParameterValuesToFile()
        {
            SaveFileDialog file_dialog = new SaveFileDialog();
            file_dialog.FileName = ICModel.CurrentIC.DeviceName + "_settings";
            file_dialog.DefaultExt = ".h";
            file_dialog.Filter = "CSV files (.csv)|*.csv";

            string mydocs_path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            file_dialog.InitialDirectory = mydocs_path + "\\Obvevo\\Resources";
            string path_to_file;

            // ShowDialog returns a nullable bool, so only an explicit true continues and both
            // false and null cancel.
            if (file_dialog.ShowDialog() == true) path_to_file = file_dialog.FileName;
            else return;

            // Truncates any existing file first, so the following appends never land after old
            // content.
            File.WriteAllText(path_to_file, string.Empty);
            // The first line names ';' as the column separator for spreadsheet programs that
            // honour it; the rows below use the same separator.
            File.AppendAllText(path_to_file, "sep=;");
            File.AppendAllText(path_to_file, Environment.NewLine);
            File.AppendAllText(path_to_file, "Address;Byte Name;Setting Name;Setting Value");
            File.AppendAllText(path_to_file, Environment.NewLine);
            XmlNode TreeTab = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree");

            List<string> lines_of_text = new List<string>();

            // Rows follow the enumeration order of byteDict and, within a byte, the order in which
            // the handlers added the properties.
            foreach (KeyValuePair<string, ByteModel> pair in ByteDictionary.byteDict)
            {

                foreach (PropertyModel propModel in pair.Value.Properties)
                {
                    // MultiByteProperty_1 parts are left out; CalculatePropValue has no case for
                    // them and would return "ERROR".
                    if (propModel.TypeOfControl != "MultiByteProperty_1")
                    {
                        StringBuilder sb = new StringBuilder();
                        // Tabs and line breaks are removed from the display name so that each
                        // property stays on a single output row.
                        var propertyname = Regex.Replace(propModel.PropertyName, @"\t|\n|\r", "");
                        var myString = pair.Key + ";" + pair.Value.Name + ";" + propertyname + ";" + CalculatePropValue(propModel);
                        lines_of_text.Add(myString);
                    }
                }
            }

            // Opened in append mode so the collected rows follow the two header lines already
            // written.
            using (StreamWriter outputFile = new StreamWriter(path_to_file, true))
            {
                foreach (string line in lines_of_text)
                    outputFile.WriteLine(line);
            }
        }

        /// <summary>
        /// Maps a property's bound UI state to the text written in the Setting Value column,
        /// choosing the branch by TypeOfControl. Any type without a case returns "ERROR".
        /// </summary>
        public string CalculatePropValue(PropertyModel propModel) // currently only works with basic properties
        {
            switch (propModel.TypeOfControl)
            {
                case "TreeCheck":
                    // Check boxes export their TreeCheck flag as "True" or "False".
                    if (propModel.TreeCheck) return "True";
                    else return "False";

                case "TreeRadio":
                    // For a combo-box-backed radio, the text after the first ':' in the selected
                    // value's string is exported, so "Mode: Fast" gives " Fast" with its leading
                    // space. A null selection gives "ERROR". Otherwise the first true entry in
                    // TreeRadioOptions picks the matching name. For example, options [false, true,
                    // false, false] return RadioButtonNames[1].
                    if (propModel.UIControlUsed_Tree?.GetType() == typeof(TreeComboBox)) return (propModel.UIControlUsed_Tree as TreeComboBox).ComboBoxControl.SelectedValue?.ToString().Split(':')[1] ?? "ERROR";
                    else
                        return propModel.RadioButtonNames[propModel.TreeRadioOptions.IndexOf(true)];

                case "TreeSlider":
                    // Sliders export FinalValue unchanged; that value is produced by the slider
                    // control, not here.
                    return propModel.FinalValue;

                case "MultiByteProperty_0":
                    return propModel.FinalValue;

                case "TreeRadioDiscrete":
                    // Same selection logic as TreeRadio, but UIControlUsed_Tree is dereferenced
                    // without a null check.
                    if (propModel.UIControlUsed_Tree.GetType() == typeof(TreeComboBox)) return (propModel.UIControlUsed_Tree as TreeComboBox).ComboBoxControl.SelectedValue?.ToString().Split(':')[1] ?? "ERROR";
                    else return propModel.RadioButtonNames[propModel.TreeRadioOptions.IndexOf(true)];

                case "RadioDiscreteValuesDependant":
                    if (propModel.UIControlUsed_Tree.GetType() == typeof(TreeComboBox)) return (propModel.UIControlUsed_Tree as TreeComboBox).ComboBoxControl.SelectedValue?.ToString().Split(':')[1] ?? "ERROR";
                    else return propModel.RadioButtonNames[propModel.TreeRadioOptions.IndexOf(true)];

                case "TreeHexIntInput":
                    // Hex/int inputs export the numeric TreeSlider value rather than the hex text
                    // bound to TreeHexValue.
                    return propModel.TreeSlider.ToString();

                case "MultiByteProperty_0_HexIntInput":
                    return propModel.TreeSlider.ToString();

                default: return "ERROR";
            }
        }

        /// <summary>
        /// Packs exactly eight bits into one byte and throws ArgumentException for any other count.
        /// BitArray.CopyTo puts index 0 in the least significant bit, so bits set at indices 0 and
        /// 2 give 5.
        /// </summary>
        private byte ConvertToByte(BitArray bits)
        {
            if (bits.Count != 8)
            {
                throw new ArgumentException("bits");
            }
            byte[] bytes = new byte[1];
            bits.CopyTo(bytes, 0);
            return bytes[0];
        }

        /// <summary>
        /// Uses the parent element's Address attribute to fetch the ByteModel, then matches each
        /// property's Name against the XML element name. Returns null when no property matches.
        /// </summary>
        private PropertyModel FindProperty(XmlNode PropertyNode)
        {
            foreach (PropertyModel myProperty in ByteDictionary.GetByte(PropertyNode.ParentNode.Attributes["Address"].Value).Properties.ToList())
            {
                if (myProperty.Name == PropertyNode.Name)
                    return myProperty;
            }
            return null;
        }

        /// <summary>
        /// Resolves the path relative to /IC/Modules/Tree in the current IC document, for example
        /// "Byte3/Bit1", and returns null when that node does not exist. After that it matches
        /// properties the same way as the XmlNode overload.
        /// </summary>
        private PropertyModel FindProperty(string PropertyNodePath)
        {
            XmlNode MyNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + PropertyNodePath);
            if (MyNode == null) return null;
            foreach (PropertyModel myProperty in ByteDictionary.GetByte(MyNode.ParentNode.Attributes["Address"].Value).Properties.ToList())
            {
                if (myProperty.Name == MyNode.Name)
                    return myProperty;
            }
            return null;
        }

        /// <summary>
        /// Creates a single-bit check box whose TreeCheck value is what the export reports as True
        /// or False.
        /// </summary>
        public void HandleCheckControl(XmlNode Bit, ByteModel newByte, TreeByteTitle newByteTitle, TreeView Tree)
        {
            string name = Bit.Attributes["Name"]?.Value;
            string tooltip = Bit.Attributes["Tooltip"]?.Value;

            TreeCheckBox newControl = new TreeCheckBox
            {
                Title = name,
                ToolTip = tooltip
            };

            PropertyModel newProperty = new PropertyModel { Name = Bit.Name, TypeOfControl = "TreeCheck", PropertyName = name, UIControlUsed_Tree = newControl };
            newControl.PropModel = newProperty;
            // Tag resolution rule, repeated in every handler: the bit's own Tag is lowercased and
            // defaults to "basic", and a parent Tag of "engineering" overrides it. A bit tagged
            // "Basic" under a parent tagged "Engineering" therefore becomes "engineering".
            string tag = (Bit.Attributes["Tag"]?.Value?.ToLower() ?? "basic");
            string ParentTag = (Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic");
            if (ParentTag == "engineering")
                tag = ParentTag;

            SetVisibility(tag, newControl, newProperty);

            CommonFunctions.BindData(Tree, newControl, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
            // TryParse leaves index at 0 when BitsIndex is not a plain integer, so a range such as
            // "0-1" silently maps to bit 0.
            int.TryParse(Bit.Attributes["BitsIndex"].Value, out int index);
            newProperty.Index = index;
            SetDependantProperty(Bit, newProperty);
            CommonFunctions.BindData(newProperty, newControl.Checkbox, "TreeCheck", System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty);
            CommonFunctions.BindData(newProperty, newControl.Checkbox, "IsEnabled", UIElement.IsEnabledProperty);

            // The property goes into the byte model, and the check box goes directly under the
            // byte's tree item with no expander of its own.
            newByte.Properties.Add(newProperty);
            newByteTitle.ByteItem.Items.Add(newControl);
        }

        /// <summary>
        /// Creates one radio button per possible value of the bit field and puts them in a nested
        /// expander under the byte title.
        /// </summary>
        public void HandleRadioControl(XmlNode Bit, XmlNode Byte, ByteModel newByte, TreeByteTitle newByteTitle, bool AutoExpand, TreeView Tree)
        {
            string name = Bit.Attributes["Name"].Value;
            string tooltip = Bit.Attributes["Tooltip"]?.Value;
            TreeByteTitle newControl = new TreeByteTitle
            {
                Title = name,
                ToolTip = tooltip
            };
            if (AutoExpand) newControl.ByteItem.IsExpanded = true;

            // The expander is attached before it is filled, so it shows in the tree even if none
            // of its buttons are added.
            newByteTitle.ByteItem.Items.Add(newControl);

            PropertyModel newProperty = new PropertyModel { Name = Bit.Name, TypeOfControl = "TreeRadio", PropertyName = name };
            string tag = (Bit.Attributes["Tag"]?.Value?.ToLower() ?? "basic");
            string ParentTag = (Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic");
            if (ParentTag == "engineering")
                tag = ParentTag;

            SetVisibility(tag, newControl, newProperty);

            int amountNeeded;
            TreeRadioButton[] rdBtnArray;

            // Three BitsIndex formats are accepted. A comma list such as "1,3,5" sets Indices and
            // needs 2^3 = 8 buttons. A range such as "2-4" sets Start/EndIndex and also needs 8. A
            // single index such as "6" needs 2.
            string bitsIndex = Bit.Attributes["BitsIndex"].Value;
            if (bitsIndex.Contains(','))
            {
                newProperty.Indices = bitsIndex.Split(',').Select(int.Parse).ToList();
                amountNeeded = (int)Math.Pow(2, newProperty.Indices.Count);
            }
            else if (bitsIndex.Contains('-'))
            {
                string[] both = bitsIndex.Split('-');
                newProperty.StartIndex = int.Parse(both[0]);
                newProperty.EndIndex = int.Parse(both[1]);
                amountNeeded = (int)Math.Pow(2, newProperty.EndIndex - newProperty.StartIndex + 1);
            }
            else
            {
                int Index = int.Parse(bitsIndex);
                newProperty.StartIndex = Index;
                newProperty.EndIndex = Index;
                amountNeeded = 2;
            }

            newProperty.AmountOfRadioButtons = amountNeeded;

            rdBtnArray = new TreeRadioButton[amountNeeded];
            for (int i = 0; i < amountNeeded; i++)
            {
                // Button i takes its caption from the attribute "Value" + i; a missing attribute
                // yields the caption "empty".
                string title = Bit.Attributes["Value" + i.ToString()]?.Value ?? "empty";
                // The group name combines the bit name with the byte address, so buttons of
                // different bits and bytes never share a mutually exclusive group.
                rdBtnArray[i] = new TreeRadioButton
                {
                    Title = title,
                    GroupNameRadio = Bit.Name + Byte.Attributes["Address"].Value
                };

                CommonFunctions.BindData(Tree, rdBtnArray[i], "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter_Radio());

                // Buttons without a non-empty Value attribute are still created and later bound,
                // but they are not placed in the tree, which hides codes that have no label.
                if (!string.IsNullOrEmpty(Bit.Attributes["Value" + i.ToString()]?.Value))
                    newControl.ByteItem.Items.Add(rdBtnArray[i]);
            }
            SetDependantProperty(Bit, newProperty);

            // The stored control is the expander's item, not a TreeComboBox, so CalculatePropValue
            // takes the RadioButtonNames path for these properties.
            newProperty.UIControlUsed_Tree = newControl.ByteItem;

            // TreeRadioOptions and RadioButtonNames are appended in lock step. The same index
            // therefore refers to the same button, which is what lets IndexOf(true) in
            // CalculatePropValue recover the selected name.
            for (int radioButtonIndex = 0; radioButtonIndex < amountNeeded; radioButtonIndex++)
            {
                newProperty.TreeRadioOptions.Add(false);
                CommonFunctions.BindData(newProperty, rdBtnArray[radioButtonIndex].RadioButton, string.Format("TreeRadioOptions[{0}]", radioButtonIndex), System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty);
                newProperty.RadioButtonNames.Add(rdBtnArray[radioButtonIndex].Title);
            }

            newByte.Properties.Add(newProperty);
        }

        /// <summary>
        /// Creates a slider whose raw bit value is shown through a conversion chosen by
        /// TypeOfConversion.
        /// </summary>
        public void HandleSliderWithConversion(XmlNode Bit, XmlNode Byte, ByteModel newByte, TreeByteTitle newByteTitle, bool AutoExpand, TreeView Tree)
        {
            string name = Bit.Attributes["Name"].Value;
            string tooltip = Bit.Attributes["Tooltip"]?.Value;
            TreeByteTitle ByteTitleControl = new TreeByteTitle
            {
                Title = name,
                ToolTip = tooltip
            };
            if (AutoExpand) ByteTitleControl.ByteItem.IsExpanded = true;
            // SliderMax comes from SliderMax, or else from Max, so one of the two must be present.
            // SettingNodePath records grandparent/parent/bit, the same form of path that
            // FindProperty(string) resolves.
            TreeSliderWithConversion newControl = new TreeSliderWithConversion
            {
                DescriptionSlider = Bit.Attributes["Description"]?.Value,
                Unit = Bit.Attributes["Unit"]?.Value,
                SliderMax = int.Parse(Bit.Attributes["SliderMax"]?.Value ?? Bit.Attributes["Max"].Value),
                ToolTip = tooltip,
                SettingNodePath = Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name,
                Margin = new Thickness(0, 1, 0, 1)
            };
            PropertyModel newProperty = new PropertyModel { Name = Bit.Name, TypeOfControl = "TreeSlider", PropertyName = name, UIControlUsed_Tree = newControl };
            newControl.property = newProperty;

            // BitsIndex must be "start-end" here; "2-5" gives StartIndex 2, EndIndex 5 and
            // AmountOfBits 4.
            string[] indices = Bit.Attributes["BitsIndex"].Value.Split('-');
            newProperty.StartIndex = int.Parse(indices[0]);
            newProperty.EndIndex = int.Parse(indices[1]);
            newControl.AmountOfBits = newProperty.EndIndex - newProperty.StartIndex + 1;

            // SliderMin is assigned only when SliderMin or Min is present; otherwise the control
            // keeps its own default.
            if ((Bit.Attributes["SliderMin"]?.Value ?? Bit.Attributes["Min"]?.Value) != null) newControl.SliderMin = int.Parse(Bit.Attributes["SliderMin"]?.Value ?? Bit.Attributes["Min"]?.Value); 
            SetDependantProperty(Bit, newProperty);

            string tag = (Bit.Attributes["Tag"]?.Value?.ToLower() ?? "basic");
            string ParentTag = (Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic");
            if (ParentTag == "engineering")
                tag = ParentTag;

            // TypeOfConversion is mandatory, and the exception names the node path. The value is
            // matched case-insensitively, and any unmatched value leaves all conversion fields
            // unset.
            if (Bit.Attributes["TypeOfConversion"] == null) throw new Exception("'" + Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name + "' is missing 'TypeOfConversion'");
            string setting = Bit.Attributes["TypeOfConversion"].Value.ToLower();

            switch (setting)
            {
                case "multiply":
                    // Parsed with the invariant culture, so "0.5" reads the same under every
                    // locale. A missing MultiplyWith means a factor of 1.
                    newControl.MultiplicationValue = double.Parse(Bit.Attributes["MultiplyWith"]?.Value ?? "1", CultureInfo.InvariantCulture);
                    if (Bit.Attributes["MultiplyWithNode"] != null) newControl.MultiplicationValueNode = Bit.Attributes["MultiplyWithNode"].Value;
                    break;

                case "percentage":
                    // The percentage conversion requires a DivideWith attribute.
                    newControl.PercentageDivideValue = double.Parse(Bit.Attributes["DivideWith"].Value, CultureInfo.InvariantCulture);
                    break;

                case "twoscomplement":
                    newControl.DoTwosComplement = true;
                    break;

                case "math":
                    XmlNode ConversionNode = Bit.SelectSingleNode("Conversion");
                    // The math conversion reads a Conversion child element and builds an mXparser
                    // Expression. The raw slider value is fed through the argument named "value",
                    // which starts at 0.
                    newControl.expression = new Expression(ConversionNode.Attributes["Expression"].Value);
                    Argument arg_x = new Argument("value", 0);
                    newControl.expression.addArguments(new Argument[] { arg_x });
                    if (ConversionNode.Attributes["Expression"].Value.Contains("version")) // add additional arguments to built-in expression for each version a property is valid for
                    {
                        // Scans for the names version_0 through version_19 and declares an
                        // argument, starting at 0, for each name that appears in the expression
                        // text.
                        for (int i = 0; i < 20; i++)
                        {
                            string version_name = string.Format("version_{0}", i);
                            if (ConversionNode.Attributes["Expression"].Value.Contains(version_name))
                            {
                                Argument arg_version = new Argument(version_name, 0);
                                newControl.expression.addArguments(new Argument[] { arg_version });
                            }
                            properties_containing_version_arguments.Add(newControl);
                        }
                    }
                    if (ConversionNode.Attributes["Arguments"] != null)
                    {
                        // Arguments has the form "name=NodePath,name2=NodePath2". Each name
                        // becomes an expression argument starting at 0. The referenced property is
                        // recorded only when GetPropertyModelByNode finds it, while the node path
                        // is always kept in argumentnodes.
                        string[] ConversionArguments = ConversionNode.Attributes["Arguments"].Value.Split(',');
                        foreach (string ConversionArgument in ConversionArguments)
                        {
                            string[] splitConversionArgument = ConversionArgument.Split('=');
                            Argument argument_y = new Argument(splitConversionArgument[0], 0);
                            newControl.expression.addArguments(new Argument[] { argument_y });

                            PropertyModel ConversionProperty = GetPropertyModelByNode(splitConversionArgument[1]);
                            if (ConversionProperty != null) newControl.arguments.Add(splitConversionArgument[0], ConversionProperty);
                            newControl.argumentnodes.Add(splitConversionArgument[0], splitConversionArgument[1]);
                        }
                    }
                    if (ConversionNode.Attributes["SignedArguments"] != null)
                    {
                        // SignedArguments is a comma-separated list of argument names, stored as
                        // given.
                        string[] SignedConversionArguments = ConversionNode.Attributes["SignedArguments"].Value.Split(',');
                        foreach (string SignedConversionArgument in SignedConversionArguments)
                        {
                            newControl.signedarguments.Add(SignedConversionArgument);
                        }
                    }
                    // DecimalPlaces is required for math conversions; a missing attribute throws
                    // here.
                    newControl.DecimalPlaces = int.Parse(ConversionNode.Attributes["DecimalPlaces"].Value);

                    // Registers the control on treeModel so that it can be reached when other tree
                    // properties feeding its arguments change.
                    treeModel.properties_containing_tree_arguments.Add(newControl);
                    break;
            }

            // The Add offset defaults to 0 and, per the trailing comment, only affects the
            // displayed value.
            newControl.AddValue = double.Parse(Bit.Attributes["Add"]?.Value ?? "0", CultureInfo.InvariantCulture); // this is only for display purposes
            CommonFunctions.BindData(Tree, newControl, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
            CommonFunctions.BindData(newProperty, newControl.TreeSlider, "TreeSlider", System.Windows.Controls.Primitives.RangeBase.ValueProperty);

            // A field spanning the whole byte (0-7) sits directly under the byte title, which also
            // takes the tooltip and the visibility. A partial field is wrapped in its own
            // expander, and only that expander is hidden or shown.
            if (newProperty.StartIndex == 0 && newProperty.EndIndex == 7)
            {
                newByteTitle.ByteItem.Items.Add(newControl);
                newByteTitle.ToolTip = tooltip;
                SetVisibility(tag, newByteTitle, newProperty);
            }
            else
            {
                // add newControl to an expander
                ByteTitleControl.ByteItem.Items.Add(newControl);
                newByteTitle.ByteItem.Items.Add(ByteTitleControl);
                SetVisibility(tag, ByteTitleControl, newProperty);
            }
            newByte.Properties.Add(newProperty);
        }

        /// <summary>
        /// Creates a plain slider over the raw bit value. Its property is added to the byte before
        /// BitsIndex is parsed, so a parse failure leaves that property in the byte's list.
        /// </summary>
        public void HandleSlider(XmlNode Bit, XmlNode Byte, ByteModel newByte, TreeByteTitle newByteTitle, bool AutoExpand, TreeView Tree)
        {

            TreeSliderWithoutConversion newControl = new TreeSliderWithoutConversion()
            {
                ToolTip = Bit.Attributes["Tooltip"]?.Value,
                Margin = new Thickness(0, 1, 0, 1)
            }
            
            ;
            PropertyModel newProperty = new PropertyModel { Name = Bit.Name, TypeOfControl = "TreeSlider", PropertyName = Bit.Attributes["Name"].Value, UIControlUsed_Tree = newControl };
            newControl.property = newProperty;
            newByte.Properties.Add(newProperty);
            string[] indices = Bit.Attributes["BitsIndex"].Value.Split('-');
            newProperty.StartIndex = int.Parse(indices[0]);
            newProperty.EndIndex = int.Parse(indices[1]);
            // The default maximum is the largest value the field can hold: "0-3" gives 2^4 - 1 =
            // 15.
            int allBitsOn = (int)Math.Pow(2, (newProperty.EndIndex - newProperty.StartIndex + 1)) - 1;
            newControl.SliderMax = int.Parse(Bit.Attributes["SliderMax"]?.Value ?? Bit.Attributes["Max"]?.Value ?? allBitsOn.ToString());
            newControl.SliderMin = int.Parse(Bit.Attributes["SliderMin"]?.Value ?? Bit.Attributes["Min"]?.Value ?? "0");
            SetDependantProperty(Bit, newProperty);

            TreeByteTitle ByteTitleControl = new TreeByteTitle
            {
                Title = Bit.Attributes["Name"].Value,
                ToolTip = Bit.Attributes["Tooltip"]?.Value

            };
            if (AutoExpand) ByteTitleControl.ByteItem.IsExpanded = true;
            string tag = (Bit.Attributes["Tag"]?.Value?.ToLower() ?? "basic");
            string ParentTag = (Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic");
            if (ParentTag == "engineering")
                tag = ParentTag;

            // Placement depends on SliderMax, not on the bit range. Below 255 the slider gets its
            // own expander; otherwise it goes directly under the byte title, which then receives
            // the visibility. A full "0-7" field with no explicit maximum has SliderMax 255 and is
            // placed directly.
            SetVisibility(tag, newControl.SliderMax < 255 ? ByteTitleControl : newByteTitle, newProperty);

            if (newControl.SliderMax < 255)
                CommonFunctions.BindData(Tree, newControl, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
            else
                CommonFunctions.BindData(Tree, newControl, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter());
            CommonFunctions.BindData(newProperty, newControl.TreeSlider, "TreeSlider", System.Windows.Controls.Primitives.RangeBase.ValueProperty);
            if (newControl.SliderMax < 255)
            {
                newByteTitle.ByteItem.Items.Add(ByteTitleControl);
                ByteTitleControl.ByteItem.Items.Add(newControl);
            }
            else
            {
                newByteTitle.ByteItem.Items.Add(newControl);
            }
        }

        /// <summary>
        /// Creates a numeric input that can also show hex; DefaultDisplay "hex" starts it in the
        /// hex panel instead of the integer up-down.
        /// </summary>
        public void HandleHexIntInput(XmlNode Bit, XmlNode Byte, ByteModel newByte, TreeByteTitle newByteTitle, bool AutoExpand, TreeView Tree)
        {

            TreeHexIntInput newControl = new TreeHexIntInput() { ToolTip = Bit.Attributes["Tooltip"]?.Value };
            newControl.Description.Text = Bit.Attributes["Name"].Value;
            // Here Min takes precedence over SliderMin, the reverse of the order the sliders use.
            newControl.Minimum = int.Parse(Bit.Attributes["Min"]?.Value ?? Bit.Attributes["SliderMin"]?.Value ?? "0");

            if (Bit.Attributes["DefaultDisplay"]?.Value?.ToLower() == "hex")
            {
                newControl.TreeUpDownInt.Visibility = Visibility.Collapsed;
                newControl.TreeHexInputPanel.Visibility = Visibility.Visible;
                newControl.UnitType.Text = "hex:";
            }

            PropertyModel newProperty = new PropertyModel { Name = Bit.Name, TypeOfControl = "TreeHexIntInput", PropertyName = Bit.Attributes["Name"].Value, UIControlUsed_Tree = newControl };

            // Any failure to read or split BitsIndex, including a missing attribute or a single
            // index with no '-', is rethrown with the node path and the expected format.
            try
            {
                string[] indices = Bit.Attributes["BitsIndex"].Value.Split('-');
                newProperty.StartIndex = int.Parse(indices[0]);
                newProperty.EndIndex = int.Parse(indices[1]);
            }
            catch
            {
                throw new Exception("'" + Bit.ParentNode?.ParentNode?.Name + "/" + Bit.ParentNode?.Name + "/" + Bit.Name + "' has a 'BitsIndex' of '" + Bit.Attributes["BitsIndex"]?.Value
                + "' that was unable to be parsed as an integer range between 0 and 7. A slider must refer to more than one bit and be in the format of '0-7' for example.");
            }

            // Only the upper bound is checked; a start index is not compared with 0 or with
            // EndIndex here.
            if (newProperty.EndIndex > 7)
            {
                throw new Exception("'" + Bit.ParentNode?.ParentNode?.Name + "/" + Bit.ParentNode?.Name + "/" + Bit.Name + "' has an Index larger than 7");
            }

            int allBitsOn = (int)Math.Pow(2, (newProperty.EndIndex - newProperty.StartIndex + 1)) - 1;
            // Max, then SliderMax, then the all-bits-set value: "4-7" defaults to 15.
            newControl.Maximum = int.Parse(Bit.Attributes["Max"]?.Value ?? Bit.Attributes["SliderMax"]?.Value ?? allBitsOn.ToString());

            SetDependantProperty(Bit, newProperty);

            newByte.Properties.Add(newProperty);

            TreeByteTitle ByteTitleControl = new TreeByteTitle
            {
                Title = Bit.Attributes["Name"].Value,
                ToolTip = Bit.Attributes["Tooltip"]?.Value

            };
            if (AutoExpand) ByteTitleControl.ByteItem.IsExpanded = true;
            string tag = (Bit.Attributes["Tag"]?.Value?.ToLower() ?? "basic");
            string ParentTag = (Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic");
            if (ParentTag == "engineering")
                tag = ParentTag;

            // The width converter is chosen from the up-down's Maximum, while the placement below
            // is chosen from the bit range.
            if (newControl.TreeUpDownInt.Maximum < 255)
                CommonFunctions.BindData(Tree, newControl, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
            else
                CommonFunctions.BindData(Tree, newControl, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter());
            // The same property drives both views: TreeSlider feeds the integer up-down and
            // TreeHexValue feeds the hex text.
            CommonFunctions.BindData(newProperty, newControl.TreeUpDownInt, "TreeSlider", Xceed.Wpf.Toolkit.IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(newProperty, newControl.TreeHexInput, "TreeHexValue", TextBlock.TextProperty);
            // As with converted sliders, a full-byte field goes directly under the byte title, and
            // any narrower field is put in its own expander, which receives the visibility.
            if (newProperty.StartIndex == 0 && newProperty.EndIndex == 7)
            {
                newByteTitle.ByteItem.Items.Add(newControl);

                SetVisibility(tag, newByteTitle, newProperty);
            }
            else
            {
                // add newControl to an expander
                newByteTitle.ByteItem.Items.Add(ByteTitleControl);
                ByteTitleControl.ByteItem.Items.Add(newControl);

                SetVisibility(tag, ByteTitleControl, newProperty);

            }
        }
    }
}
