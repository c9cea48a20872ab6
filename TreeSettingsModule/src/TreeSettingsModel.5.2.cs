/*
 * Turns XML setting nodes that describe a value spanning two bytes into PropertyModel entries and
 * WPF tree controls. HandleMultiByteProperty and HandleMultiBytePropertyHexIntInput put the first
 * half of the value on the caller's byte. Each then builds a second ByteModel, stores it in
 * ByteDictionary at the next address and, when the byte has a HexIndex, in
 * treeModel.HexFileDictionary at the next index. HandleMultiByteProperty_0 fills only the byte it
 * is given, reading the partner address and bit ranges from attributes. All three place the
 * control under the byte's title or a nested title, set visibility from the Tag and bind the
 * property's TreeSlider value to the control.
 */
using org.mariuszgromada.math.mxparser;
using System;
using System.Xml;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using ScopeModule;
using CommonModule;

namespace TreeSettingsModule
{
    public partial class TreeSettingsModel : INotifyPropertyChanged
    {
        #region MultiByteProperty

        /// <summary>
        /// Expects Byte's Address in the form prefix_number, and puts the partner byte at
        /// prefix_(number+1), so an address "Ctrl_4" gives a partner at "Ctrl_5". A Bit without a
        /// Name attribute, or an Address without an integer after the underscore, throws. The
        /// caller's newByte is renamed and gets the first byte's property, and the caller's
        /// newByteTitle gets the UI.
        /// </summary>
        public void HandleMultiByteProperty(XmlNode Bit, XmlNode Byte, ByteModel newByte, UserControls.TreeByteTitle newByteTitle, bool AutoExpand, System.Windows.Controls.TreeView Tree)
        {
            // Marks this as the first of the two bytes; the second byte's name is built from the
            // renamed value, so "Speed" becomes "Speed_0" here and the partner is "Speed_0_1".
            newByte.Name = newByte.Name + "_0";
            // Nested title for a property that does not fill the whole byte; it is created up
            // front so both control branches below can use it.
            UserControls.TreeByteTitle mstiByteTitle = new UserControls.TreeByteTitle
            {
                Title = Bit.Attributes["Name"].Value,
                ToolTip = Bit.Attributes["Tooltip"]?.Value,
            };
            // Picks which half of the 16-bit total this byte holds. Only Endian="big", in any
            // case, moves this byte to total bits 8-15; a missing or other value keeps it at 0-7,
            // and the second byte always takes the other half.
            bool msbFirst = true;
            if (Bit.Attributes["Endian"]?.Value.ToLower() == "big")
            {
                msbFirst = false;
            }
            if (AutoExpand)
            {
                // AutoExpand opens only the nested title; the caller's byte title is left as it
                // is.
                mstiByteTitle.ByteItem.IsExpanded = true;
            }

            // OtherAddress names the partner byte, computed the same way as the address the second
            // byte is stored under at the end of this method.
            PropertyModel newProperty1 = new PropertyModel
            {
                Name = Bit.Name,
                TypeOfControl = "MultiByteProperty_0",
                PropertyName = Bit.Attributes["Name"].Value,
                OtherAddress = Byte.Attributes["Address"].Value.Split('_')[0] + "_" + (int.Parse(Byte.Attributes["Address"].Value.Split('_')[1]) + 1).ToString()
            };
            // The bit's own Tag is used unless the parent node is tagged engineering, which
            // overrides it; both default to basic and are compared in lower case.
            string tag = Bit.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            string tmp_tag = Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            if (tmp_tag == "engineering")
            {
                tag = tmp_tag;
            }

            // This byte gives all eight of its bits to the combined value.
            newProperty1.StartIndex = 0;
            newProperty1.EndIndex = 7;
            if (msbFirst)
            {
                newProperty1.MultiByteStartIndex = 0;
                newProperty1.MultiByteEndIndex = 7;

            }
            else
            {
                newProperty1.MultiByteStartIndex = 8;
                newProperty1.MultiByteEndIndex = 15;
            }
            SetDependantProperty(Bit, newProperty1);
            newByte.Properties.Add(newProperty1);

            // A TypeOfConversion attribute selects a slider that converts the raw value for
            // display; without it a plain slider is built.
            if (Bit.Attributes["TypeOfConversion"] != null)
            {
                // Max falls back to SliderMax and then 65535, the largest two-byte value; Min
                // falls back to SliderMin and then 0. A non-numeric value throws from int.Parse.
                UserControls.TreeSliderWithConversion tmp = new UserControls.TreeSliderWithConversion
                {
                    SliderMax = int.Parse(Bit.Attributes["Max"]?.Value ?? Bit.Attributes["SliderMax"]?.Value ?? "65535"),
                    ToolTip = Bit.Attributes["Tooltip"]?.Value,
                    Margin = new System.Windows.Thickness(0, 1, 0, 1),
                    property = newProperty1,
                    SliderMin = int.Parse(Bit.Attributes["Min"]?.Value ?? Bit.Attributes["SliderMin"]?.Value ?? "0"),
                    DescriptionSlider = Bit.Attributes["Description"]?.Value ?? "",
                    Unit = Bit.Attributes["Unit"]?.Value ?? "",
                    SettingNodePath = Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name
                };
                // Counts the bits this byte adds, so the range 0-7 gives 8.
                tmp.AmountOfBits = newProperty1.EndIndex - newProperty1.StartIndex + 1;
                newProperty1.UIControlUsed_Tree = tmp;
                // The slider's width follows the tree's ActualWidth through WidthConverter2, and
                // the second binding links the property's TreeSlider value to the slider's Value.
                CommonFunctions.BindData(Tree, tmp, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
                CommonFunctions.BindData(newProperty1, tmp.TreeSlider, "TreeSlider", System.Windows.Controls.Primitives.RangeBase.ValueProperty);

                // A property covering bits 0-7 puts the slider straight under the byte's title and
                // renames that title; any narrower range nests it under the extra title. With the
                // indices set to 0-7 above, this method takes the first branch.
                if (newProperty1.EndIndex == 7 && newProperty1.StartIndex == 0)
                {
                    newByteTitle.ByteItem.Items.Add(tmp);
                    newByteTitle.Title = Bit.Attributes["Name"].Value;
                    SetVisibility(tag.ToLower(), newByteTitle, newProperty1);
                }
                else
                {
                    mstiByteTitle.ByteItem.Items.Add(tmp);
                    newByteTitle.ByteItem.Items.Add(mstiByteTitle);
                    SetVisibility(tag.ToLower(), mstiByteTitle, newProperty1);
                }

                // Conversion names are compared in lower case; an unknown name keeps the
                // conversion slider but sets no conversion values.
                string finalConversion = Bit.Attributes["TypeOfConversion"].Value.ToLower();
                switch (finalConversion)
                {
                    case "multiply":
                        // MultiplyWith defaults to 1 and is parsed with the invariant culture, so
                        // the decimal separator is a dot whatever the machine's locale;
                        // MultiplyWithNode is stored as well when present.
                        tmp.MultiplicationValue = double.Parse(Bit.Attributes["MultiplyWith"]?.Value ?? "1", CultureInfo.InvariantCulture);

                        if (Bit.Attributes["MultiplyWithNode"] != null)
                        {
                            tmp.MultiplicationValueNode = Bit.Attributes["MultiplyWithNode"].Value;
                        }
                        break;
                    case "percentage":
                        // DivideWith is required for a percentage conversion; a missing attribute
                        // throws.
                        tmp.PercentageDivideValue = double.Parse(Bit.Attributes["DivideWith"].Value, CultureInfo.InvariantCulture);

                        break;
                    case "twoscomplement":
                        tmp.DoTwosComplement = true;
                        break;
                    // Reads a child Conversion element whose Expression is evaluated with
                    // mXparser; the raw value is passed in as the argument named value, starting
                    // at 0. A missing Conversion element or Expression attribute throws.
                    case "math":
                        XmlNode conversionNode = Bit.SelectSingleNode("Conversion");
                        tmp.expression = new Expression(conversionNode.Attributes["Expression"].Value);
                        tmp.expression.addArguments(new Argument("value", 0));

                        // Arguments version_0 to version_19 are added to the expression only for
                        // names found in its text, and the slider is recorded in
                        // properties_containing_version_arguments.
                        if (conversionNode.Attributes["Expression"].Value.Contains("version"))
                        {
                            for (int i = 0; i < 20; i++)
                            {
                                string version_x = string.Format("version_{0}", i);
                                if (conversionNode.Attributes["Expression"].Value.Contains(version_x))
                                {
                                    tmp.expression.addArguments(new Argument(version_x, 0));
                                }
                                properties_containing_version_arguments.Add(tmp);
                            }
                        }

                        // Arguments is a comma-separated list of name=node pairs such as
                        // "a=NodeA". Each name is added to the expression at 0 and its node path
                        // kept in argumentnodes, and it is mapped to that node's PropertyModel
                        // when GetPropertyModelByNode finds one. A pair without '=' or a repeated
                        // name throws.
                        if (conversionNode.Attributes["Arguments"] != null)
                        {
                            foreach (string expressionArgument in conversionNode.Attributes["Arguments"].Value.Split(','))
                            {
                                string[] argumentSplit = expressionArgument.Split('=');
                                tmp.expression.addArguments(new Argument(argumentSplit[0], 0));
                                PropertyModel argumentProperty = GetPropertyModelByNode(argumentSplit[1]);
                                if (argumentProperty != null)
                                {
                                    tmp.arguments.Add(argumentSplit[0], argumentProperty);
                                }
                                // The node path is recorded even when no PropertyModel was found
                                // for it.
                                tmp.argumentnodes.Add(argumentSplit[0], argumentSplit[1]);
                            }
                        }
                        // SignedArguments is a comma-separated list of argument names, kept as
                        // given in signedarguments.
                        if (conversionNode.Attributes["SignedArguments"] != null)
                        {
                            foreach (string signedArgument in conversionNode.Attributes["SignedArguments"].Value.Split(','))
                            {
                                tmp.signedarguments.Add(signedArgument);
                            }
                        }

                        // DecimalPlaces is required for a math conversion; a missing or
                        // non-integer value throws.
                        tmp.DecimalPlaces = int.Parse(conversionNode.Attributes["DecimalPlaces"].Value);


                        // Every math slider is also recorded in
                        // treeModel.properties_containing_tree_arguments.
                        treeModel.properties_containing_tree_arguments.Add(tmp);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Plain slider with the same Max and Min fallbacks, but with no tooltip,
                // description, unit or conversion set on the control.
                UserControls.TreeSliderWithoutConversion tmp = new UserControls.TreeSliderWithoutConversion
                {
                    SliderMax = int.Parse(Bit.Attributes["Max"]?.Value ?? Bit.Attributes["SliderMax"]?.Value ?? "65535"),

                    property = newProperty1,
                    SliderMin = int.Parse(Bit.Attributes["Min"]?.Value ?? Bit.Attributes["SliderMin"]?.Value ?? "0"),
                };

                newProperty1.UIControlUsed_Tree = tmp;
                CommonFunctions.BindData(Tree, tmp, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
                CommonFunctions.BindData(newProperty1, tmp.TreeSlider, "TreeSlider", System.Windows.Controls.Primitives.RangeBase.ValueProperty);

                // Same placement rule as the conversion branch; here the tooltip goes on whichever
                // title receives the slider.
                if (newProperty1.EndIndex == 7 && newProperty1.StartIndex == 0)
                {
                    newByteTitle.ByteItem.Items.Add(tmp);
                    newByteTitle.Title = Bit.Attributes["Name"]?.Value;
                    newByteTitle.ToolTip = Bit.Attributes["Tooltip"]?.Value;
                    SetVisibility(tag.ToLower(), newByteTitle, newProperty1);
                }
                else
                {
                    mstiByteTitle.ByteItem.Items.Add(tmp);
                    newByteTitle.ByteItem.Items.Add(mstiByteTitle);
                    mstiByteTitle.ToolTip = Bit.Attributes["Tooltip"]?.Value;
                    SetVisibility(tag.ToLower(), mstiByteTitle, newProperty1);
                }
            }

            // The second byte of the value, named from the already suffixed first name, so
            // "Speed_0" gives "Speed_0_1".
            ByteModel B1 = new ByteModel { Name = newByte.Name + "_1" };
            PropertyModel newProperty2 = new PropertyModel
            {
                Name = Bit.Name,
                TypeOfControl = "MultiByteProperty_1",
                PropertyName = Bit.Attributes["Name"].Value,
            };
            // The second byte also gives all eight bits, and its MultiByte range below is the half
            // the first byte did not take.
            newProperty2.StartIndex = 0;
            newProperty2.EndIndex = 7;
            string myAddress = Byte.Attributes["Address"].Value;
            //Deal with sliders in Bit
            ByteModel Previous = ByteDictionary.GetByte(myAddress);
            // If a byte is already registered at this byte's own address, its first property named
            // after this Bit that uses a conversion slider gets 8 more bits, so 8 becomes 16 and
            // the slider covers both bytes. Plain sliders and an unregistered address are left
            // alone.
            List<PropertyModel> sliders = Previous?.Properties.ToList();
            if (sliders != null)
            {
                foreach (PropertyModel p in sliders)
                {
                    if (p.Name == Bit.Name)
                    {
                        UserControls.TreeSliderWithConversion x = p.UIControlUsed_Tree as UserControls.TreeSliderWithConversion;
                        if (x != null)
                        {
                            x.AmountOfBits += newProperty2.EndIndex - newProperty2.StartIndex + 1;
                            break;
                        }
                    }
                }
            }
            // Links the second byte back to the first, the reverse of newProperty1's OtherAddress.
            newProperty2.OtherAddress = myAddress;

            // The half newProperty1 did not take: with Endian missing this byte holds total bits
            // 8-15, and with Endian="big" bits 0-7.
            if (msbFirst)
            {
                newProperty2.MultiByteStartIndex = 8;
                newProperty2.MultiByteEndIndex = 15;
            }
            else
            {
                newProperty2.MultiByteStartIndex = 0;
                newProperty2.MultiByteEndIndex = 7;
            }

            B1.Properties.Add(newProperty2);
            SetDependantProperty(Bit, newProperty2);
            // Stored under the prefix_(number+1) address that newProperty1.OtherAddress names, so
            // "Ctrl_4" stores it under "Ctrl_5".
            ByteDictionary.SetByte(
                Byte.Attributes["Address"].Value.Split('_')[0] + "_" + (int.Parse(Byte.Attributes["Address"].Value.Split('_')[1]) + 1).ToString(),
                B1
            );
            // With a non-empty HexIndex the second byte takes the next hex slot, so HexIndex 12
            // registers it at 13; a missing or blank HexIndex skips this.
            if (Byte.Attributes["HexIndex"] != null && Byte.Attributes["HexIndex"].Value != "")
            {
                // A non-integer HexIndex and a slot already taken in HexFileDictionary both land
                // in the catch and are rethrown with the byte's address and HexIndex in the
                // message.
                try
                {
                    treeModel.HexFileDictionary.Add(int.Parse(Byte.Attributes["HexIndex"].Value) + 1, B1);
                }
                catch
                {
                    throw new System.Exception("Byte in tree with address " + Byte.Attributes["Address"].Value + ": HexIndex could not be parsed. HexIndex : '" + Byte.Attributes["HexIndex"].Value + "' can not be parsed or has already been used for other byte");
                }
            }
        }
        #endregion

        #region MultiByteProperty_HexIntInput
        /// <summary>
        /// Same two-byte layout as HandleMultiByteProperty, but the first byte gets an integer/hex
        /// input box. Its bit range, total range and partner address come from the BitsIndex,
        /// TotalValueIndex and AddressOfOtherByte attributes, all of which are required.
        /// </summary>
        public void HandleMultiBytePropertyHexIntInput(XmlNode Bit, XmlNode Byte, ByteModel newByte, UserControls.TreeByteTitle newByteTitle, bool AutoExpand, System.Windows.Controls.TreeView Tree)
        {

            UserControls.TreeHexIntInput newByteStart = new UserControls.TreeHexIntInput
            {
                ToolTip = Bit.Attributes["Tooltip"]?.Value
            };

            // Name labels the box; Max and Min use the same fallbacks as the sliders, ending at
            // 65535 and 0.
            newByteStart.Description.Text = Bit.Attributes["Name"].Value;
            newByteStart.Maximum = int.Parse(Bit.Attributes["Max"]?.Value ?? Bit.Attributes["SliderMax"]?.Value ?? "65535");
            newByteStart.Minimum = int.Parse(Bit.Attributes["Min"]?.Value ?? Bit.Attributes["SliderMin"]?.Value ?? "0");
            // DefaultDisplay="hex" moves the box's current value into Minimum..Maximum, hides the
            // integer box and shows the hex panel with a hex: label; otherwise the integer box
            // stays as created.
            if (Bit.Attributes["DefaultDisplay"]?.Value.ToLower() == "hex")
            {
                if (newByteStart.TreeUpDownInt.Value > newByteStart.Maximum)
                {
                    newByteStart.TreeUpDownInt.Value = newByteStart.Maximum;
                }
                else if (newByteStart.TreeUpDownInt.Value < newByteStart.Minimum)
                {
                    newByteStart.TreeUpDownInt.Value = newByteStart.Minimum;
                }
                newByteStart.TreeUpDownInt.Visibility = System.Windows.Visibility.Hidden;
                newByteStart.TreeHexInputPanel.Visibility = System.Windows.Visibility.Visible;
                newByteStart.UnitType.Text = "hex:";
            }
            PropertyModel newProperty1 = new PropertyModel
            {
                Name = Bit.Name,
                TypeOfControl = "MultiByteProperty_0_HexIntInput",
                PropertyName = Bit.Attributes["Name"].Value,
                UIControlUsed_Tree = newByteStart
            };


            // BitsIndex has the form start-end, such as "0-7" for a full byte or "4-7" for its
            // upper four bits; a missing part or non-integer throws.
            string[] BitsIndex = Bit.Attributes["BitsIndex"].Value.Split('-');
            newProperty1.StartIndex = int.Parse(BitsIndex[0]);
            newProperty1.EndIndex = int.Parse(BitsIndex[1]);
            SetDependantProperty(Bit, newProperty1);

            newProperty1.OtherAddress = Bit.Attributes["AddressOfOtherByte"].Value;

            // TotalValueIndex gives this byte's place in the combined value in the same start-end
            // form, such as "8-15".
            string[] TotalValueIndex = Bit.Attributes["TotalValueIndex"].Value.Split('-');
            newProperty1.MultiByteStartIndex = int.Parse(TotalValueIndex[0]);
            newProperty1.MultiByteEndIndex = int.Parse(TotalValueIndex[1]);

            newByte.Properties.Add(newProperty1);

            UserControls.TreeByteTitle mstiByteTitle = new UserControls.TreeByteTitle
            {
                Title = Bit.Attributes["Name"].Value,
                ToolTip = Bit.Attributes["Tooltip"]?.Value
            };
            if (AutoExpand)
            {
                mstiByteTitle.ByteItem.IsExpanded = true;
            }
            string tag = Bit.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            string tmp_tag = Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            if (tmp_tag == "engineering")
            {
                tag = tmp_tag;
            }


            // A full-byte box is sized with WidthConverter and a partial one with WidthConverter2,
            // matching the two placements below.
            if (newProperty1.StartIndex == 0 && newProperty1.EndIndex == 7)
            {
                CommonFunctions.BindData(Tree, newByteStart, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter());
            }
            else
            {
                CommonFunctions.BindData(Tree, newByteStart, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
            }
            // The property's TreeSlider value follows the integer box and its TreeHexValue follows
            // the hex text, so both views share one PropertyModel.
            CommonFunctions.BindData(newProperty1, newByteStart.TreeUpDownInt, "TreeSlider", Xceed.Wpf.Toolkit.IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(newProperty1, newByteStart.TreeHexInput, "TreeHexValue", System.Windows.Controls.TextBlock.TextProperty);

            // A 0-7 range goes straight under the byte's title; any other range nests under the
            // extra title built above.
            if (newProperty1.StartIndex == 0 && newProperty1.EndIndex == 7)
            {
                newByteTitle.ByteItem.Items.Add(newByteStart);
                newByteTitle.ToolTip = Bit.Attributes["Tooltip"]?.Value;
                SetVisibility(tag.ToLower(), newByteTitle, newProperty1);
            }
            else
            {
                newByteTitle.ByteItem.Items.Add(mstiByteTitle);
                mstiByteTitle.ByteItem.Items.Add(newByteStart);
                mstiByteTitle.ToolTip = Bit.Attributes["Tooltip"]?.Value;
                SetVisibility(tag.ToLower(), mstiByteTitle, newProperty1);
            }

            // Renamed after the UI is built; B1's name still comes from the suffixed name, so
            // "Speed" ends as "Speed_0" and "Speed_0_1".
            newByte.Name = newByte.Name + "_0";

            ByteModel B1 = new ByteModel { Name = newByte.Name + "_1" };
            PropertyModel newProperty2 = new PropertyModel
            {
                Name = Bit.Name,
                TypeOfControl = "MultiByteProperty_1",
                PropertyName = Bit.Attributes["Name"].Value,
            };
            newProperty2.StartIndex = 0;
            newProperty2.EndIndex = 7;
            string myAddress = Byte.Attributes["Address"].Value;
            //Deal with sliders in Bit
            ByteModel Previous = ByteDictionary.GetByte(myAddress);
            // As in HandleMultiByteProperty, a conversion slider already registered at this
            // address under this Bit's name gets 8 more bits; plain sliders and an unregistered
            // address are skipped.
            List<PropertyModel> sliders = Previous?.Properties.ToList();
            if (sliders != null)
            {
                foreach (PropertyModel p in sliders)
                {
                    if (p.Name == Bit.Name)
                    {
                        UserControls.TreeSliderWithConversion x = p.UIControlUsed_Tree as UserControls.TreeSliderWithConversion;
                        if (x != null)
                        {
                            x.AmountOfBits += newProperty2.EndIndex - newProperty2.StartIndex + 1;
                            break;
                        }
                    }
                }
            }
            newProperty2.OtherAddress = myAddress;
            // Endian is read here only for the second byte; the first byte's total range came from
            // TotalValueIndex.
            bool msbFirst = true;
            if (Bit.Attributes["Endian"]?.Value.ToLower() == "big")
            {
                msbFirst = false;
            }
            if (msbFirst)
            {
                newProperty2.MultiByteStartIndex = 8;
                newProperty2.MultiByteEndIndex = 15;
            }
            else
            {
                newProperty2.MultiByteStartIndex = 0;
                newProperty2.MultiByteEndIndex = 7;
            }

            B1.Properties.Add(newProperty2);
            SetDependantProperty(Bit, newProperty2);
            // Stored at prefix_(number+1) of this byte's Address, whatever AddressOfOtherByte said
            // for the first property.
            ByteDictionary.SetByte(
                Byte.Attributes["Address"].Value.Split('_')[0] + "_" + (int.Parse(Byte.Attributes["Address"].Value.Split('_')[1]) + 1).ToString(),
                B1
            );

            // A non-empty HexIndex puts the second byte in the next hex slot; a bad or already
            // used index is rethrown with the address in the message.
            if (Byte.Attributes["HexIndex"] != null && Byte.Attributes["HexIndex"].Value != "")
            {
                try
                {
                    treeModel.HexFileDictionary.Add(int.Parse(Byte.Attributes["HexIndex"].Value) + 1, B1);
                }
                catch
                {
                    throw new System.Exception("Byte in tree with address " + Byte.Attributes["Address"].Value + ": HexIndex could not be parsed. HexIndex : '" + Byte.Attributes["HexIndex"].Value + "' can not be parsed or has already been used for other byte");
                }
            }
        }
        #endregion

        #region MultiByteProperty_0
        /// <summary>
        /// Handles only the byte it is given: no second ByteModel is built and nothing is added to
        /// ByteDictionary or HexFileDictionary. The partner is named by the required
        /// AddressOfOtherByte attribute.
        /// </summary>
        public void HandleMultiByteProperty_0(XmlNode Bit, XmlNode Byte, ByteModel newByte, UserControls.TreeByteTitle newByteTitle, bool AutoExpand, System.Windows.Controls.TreeView Tree)
        {
            UserControls.TreeByteTitle mstiByteTitle = new UserControls.TreeByteTitle
            {
                Title = Bit.Attributes["Name"].Value,
                ToolTip = Bit.Attributes["Tooltip"]?.Value
            };
            if (AutoExpand)
            {
                mstiByteTitle.ByteItem.IsExpanded = true;
            }
            PropertyModel newProperty1 = new PropertyModel
            {
                Name = Bit.Name,
                TypeOfControl = "MultiByteProperty_0",
                PropertyName = Bit.Attributes["Name"].Value,
                OtherAddress = Bit.Attributes["AddressOfOtherByte"].Value
            };
            string tag = Bit.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            string tmp_tag = Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            if (tmp_tag == "engineering")
            {
                tag = tmp_tag;
            }

            // BitsIndex is required, but the indices are set only when both parts parse as
            // integers; otherwise StartIndex and EndIndex keep the values the new PropertyModel
            // had. A value with no '-' whose only part parses throws on the missing second part.
            string[] BitsIndex = Bit.Attributes["BitsIndex"].Value.Split('-');
            if (BitsIndex != null && int.TryParse(BitsIndex[0], out int start) && int.TryParse(BitsIndex[1], out int end))
            {
                newProperty1.StartIndex = start;
                newProperty1.EndIndex = end;
            }

            // TotalValueIndex is optional and used only when it splits into exactly two parts; a
            // non-integer part still throws.
            string[] TotalValueIndex = Bit.Attributes["TotalValueIndex"]?.Value.Split('-');
            if (TotalValueIndex != null && TotalValueIndex.Length == 2)
            {
                newProperty1.MultiByteStartIndex = int.Parse(TotalValueIndex[0]);
                newProperty1.MultiByteEndIndex = int.Parse(TotalValueIndex[1]);
            }
            SetDependantProperty(Bit, newProperty1);

            newByte.Properties.Add(newProperty1);

            // Slider setup, conversions and placement match HandleMultiByteProperty, but the bit
            // range comes from BitsIndex.
            if (Bit.Attributes["TypeOfConversion"] != null)
            {
                UserControls.TreeSliderWithConversion tmp = new UserControls.TreeSliderWithConversion
                {
                    SliderMax = int.Parse(Bit.Attributes["Max"]?.Value ?? Bit.Attributes["SliderMax"]?.Value ?? "65535"),
                    ToolTip = Bit.Attributes["Tooltip"]?.Value,
                    Margin = new System.Windows.Thickness(0, 1, 0, 1),
                    property = newProperty1,
                    SliderMin = int.Parse(Bit.Attributes["Min"]?.Value ?? Bit.Attributes["SliderMin"]?.Value ?? "0"),
                    DescriptionSlider = Bit.Attributes["Description"]?.Value ?? "",
                    Unit = Bit.Attributes["Unit"]?.Value ?? "",
                    SettingNodePath = Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name
                };
                // A partial range counts only its own bits, so BitsIndex "2-5" gives 4.
                tmp.AmountOfBits = newProperty1.EndIndex - newProperty1.StartIndex + 1;
                newProperty1.UIControlUsed_Tree = tmp;
                CommonFunctions.BindData(Tree, tmp, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
                CommonFunctions.BindData(newProperty1, tmp.TreeSlider, "TreeSlider", System.Windows.Controls.Primitives.RangeBase.ValueProperty);


                // Only a 0-7 range sits directly under the byte's title; "2-5", for example, is
                // nested under mstiByteTitle.
                if (newProperty1.EndIndex == 7 && newProperty1.StartIndex == 0)
                {
                    newByteTitle.ByteItem.Items.Add(tmp);
                    newByteTitle.Title = Bit.Attributes["Name"].Value;
                    SetVisibility(tag.ToLower(), newByteTitle, newProperty1);
                }
                else
                {
                    mstiByteTitle.ByteItem.Items.Add(tmp);
                    newByteTitle.ByteItem.Items.Add(mstiByteTitle);
                    SetVisibility(tag.ToLower(), mstiByteTitle, newProperty1);
                }

                string finalConversion = Bit.Attributes["TypeOfConversion"].Value.ToLower();
                switch (finalConversion)
                {
                    case "multiply":
                        tmp.MultiplicationValue = double.Parse(Bit.Attributes["MultiplyWith"]?.Value ?? "1", CultureInfo.InvariantCulture);

                        if (Bit.Attributes["MultiplyWithNode"] != null)
                        {
                            tmp.MultiplicationValueNode = Bit.Attributes["MultiplyWithNode"].Value;
                        }
                        break;
                    case "percentage":
                        tmp.PercentageDivideValue = double.Parse(Bit.Attributes["DivideWith"].Value, CultureInfo.InvariantCulture);
                        break;
                    case "twoscomplement":
                        tmp.DoTwosComplement = true;
                        break;
                    // Same math setup as HandleMultiByteProperty: a Conversion child, the value
                    // argument, any version_N arguments, name=node Arguments, SignedArguments and
                    // a required DecimalPlaces.
                    case "math":
                        XmlNode conversionNode = Bit.SelectSingleNode("Conversion");
                        tmp.expression = new Expression(conversionNode.Attributes["Expression"].Value);
                        tmp.expression.addArguments(new Argument("value", 0));

                        if (conversionNode.Attributes["Expression"].Value.Contains("version"))
                        {
                            for (int i = 0; i < 20; i++)
                            {
                                string version_x = string.Format("version_{0}", i);
                                if (conversionNode.Attributes["Expression"].Value.Contains(version_x))
                                {
                                    tmp.expression.addArguments(new Argument(version_x, 0));
                                }
                                properties_containing_version_arguments.Add(tmp);
                            }
                        }
                        if (conversionNode.Attributes["Arguments"] != null)
                        {
                            foreach (string expressionArgument in conversionNode.Attributes["Arguments"].Value.Split(','))
                            {
                                string[] argumentSplit = expressionArgument.Split('=');
                                tmp.expression.addArguments(new Argument(argumentSplit[0], 0));
                                PropertyModel argumentProperty = GetPropertyModelByNode(argumentSplit[1]);
                                if (argumentProperty != null)
                                {
                                    tmp.arguments.Add(argumentSplit[0], argumentProperty);
                                }
                                tmp.argumentnodes.Add(argumentSplit[0], argumentSplit[1]);
                            }
                        }
                        if (conversionNode.Attributes["SignedArguments"] != null)
                        {
                            foreach (string signedArgument in conversionNode.Attributes["SignedArguments"].Value.Split(','))
                            {
                                tmp.signedarguments.Add(signedArgument);
                            }
                        }

                        tmp.DecimalPlaces = int.Parse(conversionNode.Attributes["DecimalPlaces"].Value);

                        treeModel.properties_containing_tree_arguments.Add(tmp);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Without TypeOfConversion a plain slider is used, with the same Max and Min
                // fallbacks.
                UserControls.TreeSliderWithoutConversion tmp = new UserControls.TreeSliderWithoutConversion
                {
                    SliderMax = int.Parse(Bit.Attributes["Max"]?.Value ?? Bit.Attributes["SliderMax"]?.Value ?? "65535"),

                    property = newProperty1,
                    SliderMin = int.Parse(Bit.Attributes["Min"]?.Value ?? Bit.Attributes["SliderMin"]?.Value ?? "0"),
                };

                newProperty1.UIControlUsed_Tree = tmp;
                CommonFunctions.BindData(Tree, tmp, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
                CommonFunctions.BindData(newProperty1, tmp.TreeSlider, "TreeSlider", System.Windows.Controls.Primitives.RangeBase.ValueProperty);

                // Same placement rule, with the tooltip set on whichever title receives the
                // slider.
                if (newProperty1.EndIndex == 7 && newProperty1.StartIndex == 0)
                {
                    newByteTitle.ByteItem.Items.Add(tmp);
                    newByteTitle.Title = Bit.Attributes["Name"]?.Value;
                    newByteTitle.ToolTip = Bit.Attributes["Tooltip"]?.Value;
                    SetVisibility(tag.ToLower(), newByteTitle, newProperty1);
                }
                else
                {
                    mstiByteTitle.ByteItem.Items.Add(tmp);
                    newByteTitle.ByteItem.Items.Add(mstiByteTitle);
                    mstiByteTitle.ToolTip = Bit.Attributes["Tooltip"]?.Value;
                    SetVisibility(tag.ToLower(), mstiByteTitle, newProperty1);
                }
            }
        }
        #endregion
    }
}
