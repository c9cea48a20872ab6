/*
 * Turns XML bit nodes into tree-view controls and PropertyModel entries for values that span more
 * than one byte and for combo-box choices. Each handler reads the bit node's attributes, builds a
 * PropertyModel with its bit range, control type and any other-byte address, then creates a WPF
 * control. It binds the control's width to the tree and its value to the model, places it under
 * the byte's title item and adds the property to the ByteModel. Most handlers also register the
 * property in the shared ByteDictionary caches, keyed by node and by "grandparent/parent/bit"
 * path. HandleMultiByteProperty_1 builds no control; it widens the converting slider already
 * created for the other byte, so that byte must be handled first.
 */
using CommonModule;
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using TreeSettingsModule.UserControls;
using Xceed.Wpf.Toolkit;

namespace TreeSettingsModule
{
    public partial class TreeSettingsModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Builds a slider for the part of a multi-byte value held in this byte. It uses a
        /// converting slider when TypeOfConversion is present and a plain one otherwise. The
        /// property records both its local bit range and its place in the whole value
        /// (TotalValueIndex). HandleMultiByteProperty_1 later adds the other byte's bits to this
        /// slider's AmountOfBits.
        /// </summary>
        public void HandleMultiByteProperty_0(XmlNode Bit, 
                                              XmlNode Byte, 
                                              ByteModel newByte, 
                                              TreeByteTitle newByteTitle, 
                                              bool AutoExpand, 
                                              TreeView Tree)
        {
            // Sub-item that holds the slider when it covers only part of the byte; for a full 0-7
            // byte it is built but never added to the tree.
            TreeByteTitle newByteTreeItem = new TreeByteTitle()
            {
                Title = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>",
                ToolTip = Bit.Attributes["Tooltip"]?.Value
                
            };
            if (AutoExpand)
                newByteTreeItem.ByteItem.IsExpanded = true;
            // AddressOfOtherByte is read without a null check, so a bit node of this kind must
            // carry it.
            PropertyModel newProp = new PropertyModel()
            {
                Name = Bit.Name,
                PropertyName = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>",
                TypeOfControl = "MultiByteProperty_0",
                OtherAddress = Bit.Attributes["AddressOfOtherByte"].Value
            };
            // Visibility group: the bit's own Tag in lower case, or "basic" when absent, except
            // that an "engineering" Tag on the parent node overrides it.
            string Component = Bit.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            string parentNodeComponentValue = Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            if (parentNodeComponentValue == "engineering")
                Component = parentNodeComponentValue;
            // BitsIndex must be in "start-end" form here; with a single number the second element
            // does not exist and indexing it throws. If either part is not an integer, StartIndex
            // and EndIndex keep their defaults.
            var bitsIndex = Bit.Attributes["BitsIndex"].Value.Split('-');
            if (bitsIndex != null && int.TryParse(bitsIndex[0], out int indexstart)
                    && int.TryParse(bitsIndex[1], out int indexend))
            {

                newProp.StartIndex = indexstart;
                newProp.EndIndex = indexend;

            }
            // TotalValueIndex gives this part's bit positions within the combined value, for
            // example "8-15" for the upper byte of a 16-bit value. It is only applied when it
            // splits into exactly two parts.
            var totalindex = Bit.Attributes["TotalValueIndex"]?.Value.Split('-');
            if (totalindex != null && totalindex.Length == 2)
            {
                newProp.MultiByteStartIndex = System.Int32.Parse(totalindex[0]);
                newProp.MultiByteEndIndex = System.Int32.Parse(totalindex[1]);
            }
            // The property is added to the byte and cached before its control exists; the slider
            // is attached to it further down.
            SetDependantProperty(Bit, newProp);
            newByte.Properties.Add(newProp);


            // Two caches, one keyed by the XmlNode and one by the path "grandparent/parent/bit".
            // For duplicates the first registration wins and later ones are not stored.
            if (!ByteDictionary._propertyCache.ContainsKey(Bit))
            {
                ByteDictionary._propertyCache.Add(Bit, newProp);
            }
            if (!ByteDictionary._propertyCache_string.ContainsKey(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name))
            {

                ByteDictionary._propertyCache_string.Add(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name, newProp);

            }

            if (Bit.Attributes["TypeOfConversion"] != null)
            {
                TreeSliderWithConversion newSlider = new TreeSliderWithConversion
                {
                    SliderMax = int.Parse(Bit.Attributes["Max"]?.Value ?? Bit.Attributes["SliderMax"]?.Value ?? "65535"),
                    ToolTip = Bit.Attributes["Tooltip"]?.Value,
                    Margin = new Thickness(0, 1, 0, 1),
                    property = newProp,
                    SliderMin = int.Parse(Bit.Attributes["Min"]?.Value ?? Bit.Attributes["SliderMin"]?.Value ?? "0"),
                    DescriptionSlider = Bit.Attributes["Description"]?.Value ?? "",
                    Unit = Bit.Attributes["Unit"]?.Value ?? "",
                    SettingNodePath = Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name
                };
                // Bits held in this byte, e.g. BitsIndex "0-7" gives 8 and "2-5" gives 4;
                // HandleMultiByteProperty_1 raises it for bits found in the other byte.
                newSlider.AmountOfBits = newProp.EndIndex - newProp.StartIndex + 1;
                newProp.UIControlUsed_Tree = newSlider;
                // Width follows the tree's ActualWidth through WidthConverter2, and the slider
                // value binds to the model's TreeSlider property.
                CommonFunctions.BindData(Tree, newSlider, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
                CommonFunctions.BindData(newProp, newSlider.TreeSlider, "TreeSlider", Slider.ValueProperty);
                // A part covering the whole byte (0-7) sits directly under the byte title, which
                // is renamed after the bit. Any narrower range, e.g. "2-5", gets its own titled
                // sub-item under the byte.
                if (newProp.EndIndex == 7 && newProp.StartIndex == 0)
                {
                    newByteTitle.ByteItem.Items.Add(newSlider);
                    newByteTitle.Title = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>";
                    SetVisibility(Component.ToLower(), newByteTitle, newProp);
                }
                else
                {
                    newByteTreeItem.ByteItem.Items.Add(newSlider);
                    newByteTitle.ByteItem.Items.Add(newByteTreeItem);
                    SetVisibility(Component.ToLower(), newByteTreeItem, newProp);
                }
                // Conversion kinds are compared in lower case; a value matching none of them still
                // yields a converting slider with no conversion settings applied.
                string val = Bit.Attributes["TypeOfConversion"].Value.ToLower();
                if (val == "multiply")
                {
                    // MultiplyWith defaults to 1 and is parsed with the invariant culture, so
                    // "0.5" reads the same on any system locale. MultiplyWithNode, when given,
                    // stores a node path on the slider.
                    newSlider.MultiplicationValue = double.Parse(Bit.Attributes["MultiplyWith"]?.Value ?? "1", System.Globalization.CultureInfo.InvariantCulture);
                    if (Bit.Attributes["MultiplyWithNode"] != null)
                        newSlider.MultiplicationValueNode = Bit.Attributes["MultiplyWithNode"].Value;
                }
                if (val == "percentage")
                {
                    // For "percentage" the DivideWith attribute must be present, since its Value
                    // is read without a null check.
                    newSlider.PercentageDivideValue = double.Parse(Bit.Attributes["DivideWith"].Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                if (val == "twoscomplement")
                {
                    newSlider.DoTwosComplement = true;
                }
                // "math" reads a Conversion child element whose Expression is parsed by mXparser;
                // "value" is declared as an argument starting at 0. The Conversion child and its
                // Expression and DecimalPlaces attributes are required.
                if (val == "math")
                {
                    XmlNode mathnode = Bit.SelectSingleNode("Conversion");
                    newSlider.expression = new org.mariuszgromada.math.mxparser.Expression(mathnode.Attributes["Expression"].Value);
                    newSlider.expression.addArguments(new org.mariuszgromada.math.mxparser.Argument("value", 0));
                    // Arguments version_0 to version_19 are declared only when their name appears
                    // in the expression text, so mXparser knows each symbol the expression uses.
                    if (mathnode.Attributes["Expression"].Value.Contains("version"))
                    {
                        for (int versionid = 0; versionid < 20; versionid++)
                        {
                            string argument = $"version_{versionid}";
                            if (mathnode.Attributes["Expression"].Value.Contains(argument))
                            {
                                newSlider.expression.addArguments(new org.mariuszgromada.math.mxparser.Argument(argument, 0));
                            }
                            properties_containing_version_arguments.Add(newSlider);
                        }
                    }

                    if (mathnode.Attributes["Arguments"] != null)
                    {
                        // Arguments has the form "name=nodePath,name2=nodePath2". Each name
                        // becomes an mXparser argument starting at 0. A name is linked to its
                        // PropertyModel only if GetPropertyModelByNode finds it now, but its node
                        // path is always stored in argumentnodes.
                        string[] arguments = mathnode.Attributes["Arguments"].Value.Split(',');
                        if (arguments != null && arguments.Length > 0)
                        {
                            foreach (string argument in arguments)
                            {
                                // A pair without '=' has no second element, so nameCombination[1]
                                // throws.
                                string[] nameCombination = argument.Split('=');
                                newSlider.expression.addArguments(new org.mariuszgromada.math.mxparser.Argument(nameCombination[0], 0));
                                var prop = GetPropertyModelByNode(nameCombination[1]);
                                if (prop != null)
                                {
                                    newSlider.arguments.Add(nameCombination[0], prop);
                                }
                                newSlider.argumentnodes.Add(nameCombination[0], nameCombination[1]);
                            }
                        }
                    }
                    // SignedArguments is a plain comma list of argument names, stored as given on
                    // the slider.
                    if (mathnode.Attributes["SignedArguments"] != null)
                    {
                        string[] arguments = mathnode.Attributes["SignedArguments"].Value.Split(',');
                        if (arguments != null && arguments.Length > 0)
                        {
                            foreach (string argument in arguments)
                            {
                                newSlider.signedarguments.Add(argument);
                            }
                        }
                    }

                    newSlider.DecimalPlaces = int.Parse(mathnode.Attributes["DecimalPlaces"].Value);
                    // The slider is listed among the sliders whose expressions take arguments from
                    // other tree properties.
                    treeModel.properties_containing_tree_arguments.Add(newSlider);
                }
            }
            else
            {
                // Without a conversion the slider takes only limits and the property; its tooltip
                // goes on the enclosing title item instead.
                TreeSliderWithoutConversion TreeSlider = new TreeSliderWithoutConversion
                {
                    SliderMax = int.Parse(Bit.Attributes["Max"]?.Value ?? Bit.Attributes["SliderMax"]?.Value ?? "65535"),
                    property = newProp,
                    SliderMin = int.Parse(Bit.Attributes["Min"]?.Value ?? Bit.Attributes["SliderMin"]?.Value ?? "0")
                };
                newProp.UIControlUsed_Tree = TreeSlider;
                CommonFunctions.BindData(Tree, TreeSlider, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
                CommonFunctions.BindData(newProp, TreeSlider.TreeSlider, "TreeSlider", Slider.ValueProperty);
                // Same placement rule as the converting slider: a full 0-7 byte uses the byte
                // title, and narrower ranges get a sub-item.
                if (newProp.EndIndex == 7 && newProp.StartIndex == 0)
                {
                    newByteTitle.ByteItem.Items.Add(TreeSlider);
                    newByteTitle.Title = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>";
                    newByteTitle.ToolTip = Bit.Attributes["Tooltip"]?.Value;
                    SetVisibility(Component.ToLower(), newByteTitle, newProp);
                }
                else
                {
                    newByteTreeItem.ByteItem.Items.Add(TreeSlider);
                    newByteTitle.ByteItem.Items.Add(newByteTreeItem);
                    newByteTreeItem.ToolTip = Bit.Attributes["Tooltip"]?.Value;
                    SetVisibility(Component.ToLower(), newByteTreeItem, newProp);
                }
            }
        }

        /// <summary>
        /// Builds a combo box whose entries map to a fixed list of discrete values rather than to
        /// every bit pattern. Values and Options are comma lists read in parallel, e.g. Values
        /// "0,5,9" with Options "Off,Low,High" gives three entries and RadioDiscreteValues [0,5,9].
        /// </summary>
        public void HandleMultiByteProperty_0_ComboBox_Discrete(XmlNode Bit, 
                                                                XmlNode Byte, 
                                                                ByteModel newByte, 
                                                                TreeByteTitle newByteTitle, 
                                                                bool AutoExpand, 
                                                                TreeView Tree)
        {
            // This title item is created but never added to the tree; the combo box goes straight
            // under the byte title.
            TreeByteTitle newByteTreeItem = new TreeByteTitle()
            {
                Title = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>",
                ToolTip = Bit.Attributes["Tooltip"]?.Value
            };
            if (AutoExpand)
                newByteTreeItem.ByteItem.IsExpanded = true;
            // Every entry in Values must be an integer or int.Parse throws. Options needs at least
            // as many entries as Values, because it is indexed by the Values position.
            List<int> radiovalues = Bit.Attributes["Values"].Value.Split(',').Select(int.Parse).ToList();
            string[] radiooptions = Bit.Attributes["Options"].Value.Split(',');


            TreeComboBox newtreebox = new TreeComboBox()
            {
                Title = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>",
                ToolTip = Bit.Attributes["Tooltip"]?.Value
            };

            PropertyModel newProp = new PropertyModel()
            {
                Name = Bit.Name,
                TypeOfControl = "MultiByteProperty_0_ComboBox_Discrete",
                AmountOfRadioButtons = radiovalues.Count,
                StartIndex = int.TryParse(Bit.Attributes["BitsIndex"].Value.Split('-')[0], out int bitsStart) ? bitsStart : 0,
                EndIndex = int.TryParse(Bit.Attributes["BitsIndex"].Value.Split('-').Last(), out int bitsEnd) ? bitsEnd : 0,
                RadioDiscreteValues = radiovalues,
                PropertyName = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>",
                UIControlUsed_Tree = newtreebox
            };

            string Component = Bit.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            string parentNodeComponentValue = Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            if (parentNodeComponentValue == "engineering")
                Component = parentNodeComponentValue;
            // Visibility is applied before the items are added; it depends only on the component
            // group and the property.
            SetVisibility(Component.ToLower(), newtreebox, newProp);
            for (int i = 0; i < radiovalues.Count; i++)
            {
                ComboBoxItem comboBoxItem = new ComboBoxItem()
                {
                    Content = radiooptions[i]
                };
                newtreebox.ComboBoxControl.Items.Add(comboBoxItem);
                // The option flag is added before binding, so Count - 1 is the index of the new
                // flag. Each item's IsSelected then binds to "TreeRadioOptions[n]" for its own n.
                newProp.TreeRadioOptions.Add(false);
                newProp.RadioButtonNames.Add(radiooptions[i]);
                CommonFunctions.BindData(newProp, comboBoxItem, $"{nameof(newProp.TreeRadioOptions)}[{newProp.TreeRadioOptions.Count - 1}]", ListBoxItem.IsSelectedProperty);

            }


            // Unlike the slider variant, AddressOfOtherByte is optional here and may leave
            // OtherAddress null.
            newProp.OtherAddress = Bit.Attributes["AddressOfOtherByte"]?.Value;
            string[] totalIndex = Bit.Attributes["TotalValueIndex"]?.Value.Split('-');
            if (totalIndex != null && totalIndex.Length == 2)
            {
                newProp.MultiByteStartIndex = int.Parse(totalIndex[0]);
                newProp.MultiByteEndIndex = int.Parse(totalIndex[1]);
            }



            // BitsIndex may be a comma list, a range or one number. For "1,3" Indices becomes
            // [1,3] and StartIndex and EndIndex stay at the 0 set above, because "1,3" is not an
            // integer. "2-5" gives 2 and 5, and "4" gives 4 and 4.
            string index = Bit.Attributes["BitsIndex"].Value;
            if (index.Contains(','))
            {
                string[] nrs = index.Split(',');
                if (nrs != null && nrs.Length > 0)
                {
                    newProp.Indices = nrs.Select(int.Parse).ToList();
                }
            }
            else if (index.Contains('-'))
            {
                string[] nrs = index.Split('-');
                newProp.StartIndex = int.Parse(nrs[0]);
                newProp.EndIndex = int.Parse(nrs[1]);
            }
            else
            {
                var t = int.Parse(index);
                newProp.StartIndex = t;
                newProp.EndIndex = t;
            }

            CommonFunctions.BindData(Tree, newtreebox, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
            newByteTitle.ByteItem.Items.Add(newtreebox);

            // Dependencies are set and the property registered only after the combo box is in the
            // tree, the reverse order of the slider handler; nothing between depends on it.
            SetDependantProperty(Bit, newProp);
            newByte.Properties.Add(newProp);
            if (!ByteDictionary._propertyCache.ContainsKey(Bit))
            {
                ByteDictionary._propertyCache.Add(Bit, newProp);
            }
            if (!ByteDictionary._propertyCache_string.ContainsKey(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name))
            {
                ByteDictionary._propertyCache_string.Add(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name, newProp);
            }
        }

        /// <summary>
        /// Builds a numeric input for this byte's part of a multi-byte value. It can show the value
        /// as a decimal up-down box or as a hex text panel. BitsIndex, AddressOfOtherByte and
        /// TotalValueIndex must all be present and in "start-end" form where split, or parsing
        /// throws.
        /// </summary>
        public void HandleMultiByteProperty_0_HexIntInput(XmlNode Bit, 
                                                          XmlNode Byte, 
                                                          ByteModel newByte, 
                                                          TreeByteTitle newByteTitle, 
                                                          bool AutoExpand, 
                                                          TreeView Tree)
        {
            TreeHexIntInput newslider = new TreeHexIntInput()
            {
                Description = { Text = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>" },
                ToolTip = Bit.Attributes["Tooltip"]?.Value,
                Maximum = int.Parse(Bit.Attributes["Max"]?.Value ?? Bit.Attributes["SliderMax"]?.Value ?? "65535"),
                Minimum = int.Parse(Bit.Attributes["Min"]?.Value ?? Bit.Attributes["SliderMin"]?.Value ?? "0"),
            };

            // When DefaultDisplay is "hex" in any case, the current up-down value is first pulled
            // into [Minimum, Maximum]. Then the decimal box is hidden, the hex panel shown and the
            // unit label set to "hex:".
            if (Bit.Attributes["DefaultDisplay"]?.Value.ToLower() == "hex")
            {
                if (newslider.TreeUpDownInt.Value > newslider.Maximum)
                {
                    newslider.TreeUpDownInt.Value = newslider.Maximum;
                }
                else
                if (newslider.TreeUpDownInt.Value < newslider.Minimum)
                {
                    newslider.TreeUpDownInt.Value = newslider.Minimum;
                }
                newslider.TreeUpDownInt.Visibility = Visibility.Collapsed;
                newslider.TreeHexInputPanel.Visibility = Visibility.Visible;

                newslider.UnitType.Text = "hex:";
            }


            PropertyModel newProp = new PropertyModel()
            {
                PropertyName = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>",
                UIControlUsed_Tree = newslider,
                Name = Bit.Name,
                TypeOfControl = "MultiByteProperty_0_HexIntInput"
            };

            // Both parts must be integers; a single number in BitsIndex throws because indices[1]
            // does not exist.
            string[] indices = Bit.Attributes["BitsIndex"].Value.Split('-');
            newProp.StartIndex = int.Parse(indices[0]);
            newProp.EndIndex = int.Parse(indices[1]);
            SetDependantProperty(Bit, newProp);
            newProp.OtherAddress = Bit.Attributes["AddressOfOtherByte"].Value;
            var totalindex = Bit.Attributes["TotalValueIndex"].Value.Split('-');
            newProp.MultiByteStartIndex = int.Parse(totalindex[0]);
            newProp.MultiByteEndIndex = int.Parse(totalindex[1]);
            newByte.Properties.Add(newProp);


            if (!ByteDictionary._propertyCache.ContainsKey(Bit))
            {
                ByteDictionary._propertyCache.Add(Bit, newProp);
            }
            if (!ByteDictionary._propertyCache_string.ContainsKey(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name))
            {

                ByteDictionary._propertyCache_string.Add(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name, newProp);

            }
            TreeByteTitle newByteTreeItem = new TreeByteTitle()
            {
                Title = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>",
                ToolTip = Bit.Attributes["Tooltip"]?.Value
            };
            if (AutoExpand)
                newByteTreeItem.ByteItem.IsExpanded = true;
            string Component = Bit.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            string parentNodeComponentValue = Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            if (parentNodeComponentValue == "engineering")
                Component = parentNodeComponentValue;
            // A full-byte part sits directly under the byte title and takes WidthConverter; a
            // narrower part is nested one level deeper and takes WidthConverter2.
            if(newProp.StartIndex == 0 && newProp.EndIndex == 7)
            {
                CommonFunctions.BindData(Tree, newslider, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter());
            } else
            {
                CommonFunctions.BindData(Tree, newslider, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
            }
            
            // The decimal box binds to the model's "TreeSlider" property (the nameof yields that
            // name), and the hex text binds to "TreeHexValue".
            CommonFunctions.BindData(newProp, newslider.TreeUpDownInt, nameof(TreeSliderWithConversion.TreeSlider), IntegerUpDown.ValueProperty);
            CommonFunctions.BindData(newProp, newslider.TreeHexInput, "TreeHexValue", TextBlock.TextProperty);

            // Placement follows the same full-byte rule as the width binding above. The byte title
            // is not renamed here, only given the bit's tooltip.
            if(newProp.StartIndex == 0 && newProp.EndIndex == 7)
            {
                newByteTitle.ByteItem.Items.Add(newslider);
                newByteTitle.ToolTip = Bit.Attributes["Tooltip"]?.Value;
                SetVisibility(Component.ToLower(), newByteTitle, newProp);
            } else
            {
                newByteTitle.ByteItem.Items.Add(newByteTreeItem);
                newByteTreeItem.ByteItem.Items.Add(newslider);
                newByteTreeItem.ToolTip = Bit.Attributes["Tooltip"]?.Value;
                SetVisibility(Component.ToLower(), newByteTreeItem, newProp);
            }
        }

        /// <summary>
        /// Records the part of a multi-byte value held in this byte without creating any control.
        /// BitsIndex and TotalValueIndex may each be a single number or a "start-end" range.
        /// </summary>
        public void HandleMultiByteProperty_1(XmlNode Bit, XmlNode Byte, ByteModel newByte)
        {
            PropertyModel newProp = new PropertyModel()
            {
                Name = Bit.Name,
                PropertyName = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>",
                TypeOfControl = "MultiByteProperty_1",
            };
            string index = Bit.Attributes["BitsIndex"].Value;
            if (index.Contains('-'))
            {
                string[] nrs = index.Split('-');
                newProp.StartIndex = int.Parse(nrs[0]);
                newProp.EndIndex = int.Parse(nrs[1]);
            }
            else
            {
                // A single index makes a one-bit range, e.g. "3" gives StartIndex and EndIndex
                // both 3.
                newProp.StartIndex = newProp.EndIndex = int.Parse(index);
            }
            // Looks in the byte at AddressOfOtherByte for a property with the same element name
            // whose control is a converting slider. If that byte or property is not registered
            // yet, nothing is widened.
            PropertyModel proptochange = ByteDictionary.GetByte(Bit.Attributes["AddressOfOtherByte"].Value)?.Properties.ToList().Where((x) => x.Name == Bit.Name && x.UIControlUsed_Tree is TreeSliderWithConversion).FirstOrDefault();
            if (proptochange != null)
            {
                if (proptochange.UIControlUsed_Tree is TreeSliderWithConversion newSlider)
                {
                    // Adds this byte's bit count to the slider, e.g. an 8-bit slider with a "0-3"
                    // part here becomes 12 bits.
                    newSlider.AmountOfBits += newProp.EndIndex - newProp.StartIndex + 1;
                }

            }
            newProp.OtherAddress = Bit.Attributes["AddressOfOtherByte"].Value;
            string otherindex = Bit.Attributes["TotalValueIndex"].Value;
            if (otherindex.Contains('-'))
            {
                string[] nrs = otherindex.Split('-');
                newProp.MultiByteStartIndex = int.Parse(nrs[0]);
                newProp.MultiByteEndIndex = int.Parse(nrs[1]);
            }
            else
            {
                newProp.MultiByteStartIndex = newProp.MultiByteEndIndex = int.Parse(otherindex);
            }

            // This property is added to the byte but not to the ByteDictionary caches, unlike the
            // other handlers.
            newByte.Properties.Add(newProp);
            SetDependantProperty(Bit, newProp);

        }

        /// <summary>
        /// Builds a combo box with one possible entry per bit pattern of the property's bits;
        /// labels come from Value0, Value1 and so on. Entries whose label is missing, empty or
        /// "empty" are not shown, but they still hold a slot in the option flags.
        /// </summary>
        public void HandleComboBoxProperty(XmlNode Bit, XmlNode Byte, ByteModel newByte, TreeByteTitle newByteTitle, TreeView Tree)
        {
            TreeComboBox newbox = new TreeComboBox()
            {
                Title = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>",
                ToolTip = Bit.Attributes["Tooltip"]?.Value
            };
            PropertyModel newProp = new PropertyModel()
            {
                Name = Bit.Name,
                PropertyName = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>",
                TypeOfControl = "TreeRadio",
                UIControlUsed_Tree = newbox,
            };

            // The combo box keeps a back reference to its property as well as the property
            // referencing the control.
            newbox.PropModel = newProp;
            string Component = Bit.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            string parentNodeComponentValue = Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            if (parentNodeComponentValue == "engineering")
                Component = parentNodeComponentValue;
            SetVisibility(Component, newbox, newProp);
            int amountOfRadioButtons = 0;
            string bitsindex = Bit.Attributes["BitsIndex"].Value;
            // Option count is 2 to the power of the bit count. For example "1,4,6" gives 8, "2-4"
            // gives 8 and a single bit "5" gives 2.
            if (bitsindex.Contains(','))
            {
                newProp.Indices = bitsindex.Split(',').Select(int.Parse).ToList();
                amountOfRadioButtons = (int)Math.Pow(2, newProp.Indices.Count);
            }
            else
            if (bitsindex.Contains('-'))
            {
                string[] nrs = bitsindex.Split('-');
                newProp.StartIndex = int.Parse(nrs[0]);
                newProp.EndIndex = int.Parse(nrs[1]);
                amountOfRadioButtons = (int)Math.Pow(2, (newProp.EndIndex - newProp.StartIndex + 1));
            }
            else
            {
                newProp.StartIndex = newProp.EndIndex = int.Parse(bitsindex);
                amountOfRadioButtons = 2;
            }
            // Only the range and single-number forms set EndIndex here, so this limit effectively
            // applies to them; any index above 7 lies outside one byte and throws.
            if (newProp.EndIndex > 7)
            {
                throw new Exception("'" + Bit.ParentNode.Name + "/" + newProp.Name + "' has an EndIndex larger than 7");
            }
            newProp.AmountOfRadioButtons = amountOfRadioButtons;

            ComboBoxItem[] items = new ComboBoxItem[amountOfRadioButtons];

            // SortByValue defaults to "true": entries are added in numeric order Value0, Value1...
            // and labels that are missing, empty or "empty" are skipped.
            if ((Bit.Attributes["SortByValue"]?.Value.ToLower() ?? "true") == "true")
            {
                for (int i = 0; i < amountOfRadioButtons; i++)
                {
                    string content = Bit.Attributes["Value" + i.ToString()]?.Value ?? "empty";
                    if (!string.IsNullOrEmpty(content) && content != "empty")
                    {
                        items[i] = new ComboBoxItem()
                        {
                            Content = content
                        };
                        newbox.ComboBoxControl.Items.Add(items[i]);
                    }
                }
            }
            else
            {

                // Otherwise an item is made for every slot first, then items are added in the
                // order their Value attributes appear on the XML element.
                for (int i = 0; i < amountOfRadioButtons; i++)
                {
                    items[i] = new ComboBoxItem()
                    {
                        Content = Bit.Attributes["Value" + i.ToString()]?.Value ?? "empty"
                    };
                }
                for (int i = 0; i < Bit.Attributes.Count; i++)
                {
                    XmlAttribute attribute = Bit.Attributes[i];
                    // Every attribute whose name starts with "Value" must end in an integer below
                    // the option count, e.g. "Value3" with 4 options; other suffixes make
                    // int.Parse or the array index throw.
                    if (attribute.Name.StartsWith("Value"))
                    {
                        int index = int.Parse(attribute.Name.Substring(5));
                        string content = Bit.Attributes["Value" + index.ToString()]?.Value;
                        if (!string.IsNullOrEmpty(content) && content != "empty")
                        {
                            newbox.ComboBoxControl.Items.Add(items[index]);
                        }
                    }

                }
            }
            CommonFunctions.BindData(Tree, newbox, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
            // TreeRadioOptions gets a flag for every slot, including hidden ones, so flag i always
            // stands for bit pattern i. RadioButtonNames only gets shown labels: with two bits and
            // only Value0="Off" and Value2="On", there are 4 flags but the names are ["Off","On"].
            for (int i = 0; i < amountOfRadioButtons; i++)
            {
                newProp.TreeRadioOptions.Add(false);
                if (Bit.Attributes["Value" + i.ToString()] != null && Bit.Attributes["Value" + i.ToString()].Value != ""
                                                                   && Bit.Attributes["Value" + i.ToString()].Value != "empty")
                {
                    CommonFunctions.BindData(newProp, items[i], $"{nameof(newProp.TreeRadioOptions)}[{newProp.TreeRadioOptions.Count - 1}]", ListBoxItem.IsSelectedProperty);
                    newProp.RadioButtonNames.Add(items[i].Content.ToString());
                }


            }
            SetDependantProperty(Bit, newProp);
            newByte.Properties.Add(newProp);

            if (!ByteDictionary._propertyCache.ContainsKey(Bit))
            {
                ByteDictionary._propertyCache.Add(Bit, newProp);
            }
            if (!ByteDictionary._propertyCache_string.ContainsKey(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name))
            {
                ByteDictionary._propertyCache_string.Add(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name, newProp);
            }
            // The combo box is attached to the byte title only after the property is fully set up
            // and cached.
            newByteTitle.ByteItem.Items.Add(newbox);
        }
    }

}
