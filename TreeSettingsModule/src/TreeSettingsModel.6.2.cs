/*
 * Turns bit elements of the tree XML into PropertyModel entries and their WPF tree controls, one
 * handler per control type. Each handler reads the bit's attributes (Name, Tooltip, BitsIndex,
 * Tag, the Value/Options lists), fills a PropertyModel with its bit positions, binds the control
 * to it, adds the control under the byte's tree item and adds the model to the ByteModel.
 * SetVisibility and SetDependantProperty are shared by the handlers; a bit's Tag decides whether
 * its control always shows or follows the tree model's advanced or engineering flags. The last
 * three methods look up a bit by its XML path or check a node's Version attribute against the
 * connected device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;
using CommonModule;
using TreeSettingsModule.UserControls;
using Xceed.Wpf.Toolkit.Primitives;

namespace TreeSettingsModule
{
    public partial class TreeSettingsModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Builds a combo box whose entries map to explicit numeric values, not to raw bit
        /// patterns. "Values" gives the numbers and "Options" the labels, matched by position, so
        /// Options needs at least as many entries as Values or names[i] throws. BitsIndex may be a
        /// range "a-b", a comma list or one index. For the list "1,4,6", Indices becomes [1,4,6],
        /// while StartIndex and EndIndex keep 1 and 6 from the initializer, because the later
        /// branch does not reset them.
        /// </summary>
        public void HandleMultiByteProperty_0_ComboBox_Discrete(XmlNode Bit, XmlNode Byte, ByteModel newByte, TreeByteTitle newByteTitle, bool AutoExpand, TreeView Tree)
        {
            TreeByteTitle byteForBitProperty_0 = new TreeByteTitle() { Title = Bit.Attributes["Name"].Value, ToolTip = Bit.Attributes["Tooltip"]?.Value };
            if (AutoExpand)
                byteForBitProperty_0.ByteItem.IsExpanded = true;

            // A Values entry that is not an integer makes int.Parse throw, so the bit stops
            // loading here.
            List<int> numbers = Bit.Attributes["Values"].Value.Split(',').Select(x => int.Parse(x)).ToList();
            string[] names = Bit.Attributes["Options"].Value.Split(',');
            TreeComboBox CBProperty = new TreeComboBox() { Title = Bit.Attributes["Name"].Value, ToolTip = Bit.Attributes["Tooltip"]?.Value };

            PropertyModel multiByteProp_0 = new PropertyModel()
            {
                Name = Bit.Name,
                TypeOfControl = "MultiByteProperty_0_ComboBox_Discrete",
                AmountOfRadioButtons = numbers.Count,
                StartIndex = int.Parse(Bit.Attributes["BitsIndex"].Value.Split('-', ',')[0]),
                EndIndex = int.Parse(Bit.Attributes["BitsIndex"].Value.Split('-', ',').Last()),
                RadioDiscreteValues = numbers,
                PropertyName = Bit.Attributes["Name"].Value,
                UIControlUsed_Tree = CBProperty,
            };

            // A missing Tag counts as "basic". An "engineering" tag on the parent byte overrides
            // any tag on the bit, so a whole byte can be hidden behind the engineering flag at
            // once.
            string tag = Bit.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            string bytetag = Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            if (bytetag == "engineering")
                tag = bytetag;

            SetVisibility(tag.ToLower(), CBProperty, multiByteProp_0);


            // Each entry gets its own TreeRadioOptions slot, bound to the item's IsSelected, so
            // selecting entry i sets slot i. The path index is the count minus one, taken just
            // after the Add, so it always equals i.
            for (int i = 0; i < numbers.Count; i++)
            {
                ComboBoxItem item = new ComboBoxItem() { Content = names[i] };
                CBProperty.ComboBoxControl.Items.Add(item);
                multiByteProp_0.TreeRadioOptions.Add(false);
                multiByteProp_0.RadioButtonNames.Add(names[i]);
                CommonFunctions.BindData(multiByteProp_0, item, $"TreeRadioOptions[{multiByteProp_0.TreeRadioOptions.Count - 1}]", ListBoxItem.IsSelectedProperty);
            }

            multiByteProp_0.OtherAddress = Bit.Attributes["AddressOfOtherByte"]?.Value;

            // TotalValueIndex is optional here and is used only in the exact "start-end" form; any
            // other shape leaves the multi-byte range unset.
            var totalValueIndices = Bit.Attributes["TotalValueIndex"]?.Value.Split('-');
            if (totalValueIndices != null && totalValueIndices.Length == 2)
            {
                multiByteProp_0.MultiByteStartIndex = int.Parse(totalValueIndices[0]);
                multiByteProp_0.MultiByteEndIndex = int.Parse(totalValueIndices[1]);
            }

            // Re-reads BitsIndex and sets either Indices (comma list) or the Start/End range. The
            // '-' and single-index cases overwrite the values set in the initializer with the same
            // numbers.
            string bitsIndex = Bit.Attributes["BitsIndex"].Value;
            if (bitsIndex.Contains(','))
            {
                multiByteProp_0.Indices = bitsIndex.Split(',').Select(int.Parse).ToList();
            }
            else if (bitsIndex.Contains('-'))
            {
                var indices = bitsIndex.Split('-');
                multiByteProp_0.StartIndex = int.Parse(indices[0]);
                multiByteProp_0.EndIndex = int.Parse(indices[1]);
            }
            else
            {
                int index = int.Parse(bitsIndex);
                multiByteProp_0.StartIndex = index;
                multiByteProp_0.EndIndex = index;
            }

            // The combo box width follows the tree's ActualWidth through WidthConverter2.
            CommonFunctions.BindData(Tree, CBProperty, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2()); 
            newByteTitle.ByteItem.Items.Add(CBProperty);
            SetDependantProperty(Bit, multiByteProp_0);
            newByte.Properties.Add(multiByteProp_0);
        }

        /// <summary>
        /// Builds a numeric input for the part of a value that spans several bytes, optionally
        /// shown as hex. Max and Min fall back to SliderMax/SliderMin and then to 65535 and 0.
        /// Unlike the combo-box handler, BitsIndex must be "start-end" and AddressOfOtherByte and
        /// TotalValueIndex must be present, or the Split index or the .Value access throws.
        /// </summary>
        public void HandleMultiByteProperty_0_HexIntInput(XmlNode Bit, XmlNode Byte, ByteModel newByte, TreeByteTitle newByteTitle, bool AutoExpand, TreeView Tree)
        {
            TreeHexIntInput tree_MultiByte_HexInput = new TreeHexIntInput() { ToolTip = Bit.Attributes["Tooltip"]?.Value };
            tree_MultiByte_HexInput.Description.Text = Bit.Attributes["Name"].Value;
            tree_MultiByte_HexInput.Maximum = int.Parse(Bit.Attributes["Max"]?.Value ?? Bit.Attributes["SliderMax"]?.Value ?? "65535");
            tree_MultiByte_HexInput.Minimum = int.Parse(Bit.Attributes["Min"]?.Value ?? Bit.Attributes["SliderMin"]?.Value ?? "0");

            // With DefaultDisplay="hex" (any case), the current up/down value is first clamped
            // into [Minimum, Maximum], and then only the hex panel is shown. Other values leave
            // the decimal up/down visible.
            if (Bit.Attributes["DefaultDisplay"]?.Value.ToLower() == "hex")
            {
                if (tree_MultiByte_HexInput.TreeUpDownInt.Value > tree_MultiByte_HexInput.Maximum)
                    tree_MultiByte_HexInput.TreeUpDownInt.Value = tree_MultiByte_HexInput.Maximum;

                else if (tree_MultiByte_HexInput.TreeUpDownInt.Value < tree_MultiByte_HexInput.Minimum)
                    tree_MultiByte_HexInput.TreeUpDownInt.Value = tree_MultiByte_HexInput.Minimum;

                tree_MultiByte_HexInput.TreeUpDownInt.Visibility = Visibility.Collapsed;
                tree_MultiByte_HexInput.TreeHexInputPanel.Visibility = Visibility.Visible;
                tree_MultiByte_HexInput.UnitType.Text = "hex:";
            }
            PropertyModel multiByte_HexProperty_0 = new PropertyModel()
            {
                Name = Bit.Name,
                TypeOfControl = "MultiByteProperty_0_HexIntInput",
                PropertyName = Bit.Attributes["Name"].Value,
                UIControlUsed_Tree = tree_MultiByte_HexInput,
            };

            // "0-7" gives StartIndex 0 and EndIndex 7. A single index without '-' would make
            // bitsIndex[1] throw.
            string[] bitsIndex = Bit.Attributes["BitsIndex"].Value.Split('-');
            multiByte_HexProperty_0.StartIndex = int.Parse(bitsIndex[0]);
            multiByte_HexProperty_0.EndIndex = int.Parse(bitsIndex[1]);
            SetDependantProperty(Bit, multiByte_HexProperty_0);
            multiByte_HexProperty_0.OtherAddress = Bit.Attributes["AddressOfOtherByte"].Value;
            var multiByteIndices = Bit.Attributes["TotalValueIndex"].Value.Split('-');
            multiByte_HexProperty_0.MultiByteStartIndex = int.Parse(multiByteIndices[0]);
            multiByte_HexProperty_0.MultiByteEndIndex = int.Parse(multiByteIndices[1]);
            // The model is registered on the byte before the control is placed, so it is in
            // newByte.Properties even if a later step throws.
            newByte.Properties.Add(multiByte_HexProperty_0);

            TreeByteTitle byteForBitProperty_0 = new TreeByteTitle() { Title = Bit.Attributes["Name"].Value, ToolTip = Bit.Attributes["Tooltip"]?.Value };
            if (AutoExpand)
                byteForBitProperty_0.ByteItem.IsExpanded = true;

            string tag = Bit.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            string bytetag = Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            if (bytetag == "engineering")
                tag = bytetag;



            // A bit range of 0-7 covers the whole byte. The input then sits directly under the
            // byte's title and uses WidthConverter; a partial range is nested in its own titled
            // node and uses WidthConverter2.
            if (multiByte_HexProperty_0.StartIndex == 0 && multiByte_HexProperty_0.EndIndex == 7)
            {
                CommonFunctions.BindData(Tree, tree_MultiByte_HexInput, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter());
            }
            else
            {
                CommonFunctions.BindData(Tree, tree_MultiByte_HexInput, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
            }
            // Two bindings share the one model: TreeSlider drives the decimal up/down and
            // TreeHexValue drives the hex text, so both views show the same property.
            CommonFunctions.BindData(multiByte_HexProperty_0, tree_MultiByte_HexInput.TreeUpDownInt, "TreeSlider", UpDownBase<int?>.ValueProperty);
            CommonFunctions.BindData(multiByte_HexProperty_0, tree_MultiByte_HexInput.TreeHexInput, "TreeHexValue", TextBlock.TextProperty);

            if (multiByte_HexProperty_0.StartIndex == 0 && multiByte_HexProperty_0.EndIndex == 7)
            {

                // For a whole-byte input, the byte's own title takes the bit's tooltip and
                // visibility tag, so hiding it hides the whole byte entry.
                newByteTitle.ByteItem.Items.Add(tree_MultiByte_HexInput);

                newByteTitle.ToolTip = Bit.Attributes["Tooltip"]?.Value;
                SetVisibility(tag.ToLower(), newByteTitle, multiByte_HexProperty_0);
            }
            else
            {
                // For a partial range, the nested title node holds the input, and the visibility
                // tag is applied to that node instead of the byte.
                newByteTitle.ByteItem.Items.Add(byteForBitProperty_0);
                byteForBitProperty_0.ByteItem.Items.Add(tree_MultiByte_HexInput);

                byteForBitProperty_0.ToolTip = Bit.Attributes["Tooltip"]?.Value;
                SetVisibility(tag.ToLower(), byteForBitProperty_0, multiByte_HexProperty_0);

            }
        }

        /// <summary>
        /// Registers the second part of a value split across bytes. It creates no control of its
        /// own and only widens the slider of the matching first part. BitsIndex and TotalValueIndex
        /// may each be "a-b" or a single index; AddressOfOtherByte and TotalValueIndex are
        /// required.
        /// </summary>
        public void HandleMultiByteProperty_1(XmlNode Bit, XmlNode Byte, ByteModel newByte)
        {
            PropertyModel multiBytePropertyControl_1 = new PropertyModel()
            {
                Name = Bit.Name,
                TypeOfControl = "MultiByteProperty_1",
                PropertyName = Bit.Attributes["Name"].Value,
            };

            string thisIndex = Bit.Attributes["BitsIndex"].Value;
            if (thisIndex.Contains('-'))
            {
                var indices = thisIndex.Split('-');
                multiBytePropertyControl_1.StartIndex = int.Parse(indices[0]);
                multiBytePropertyControl_1.EndIndex = int.Parse(indices[1]);
            }
            else
            {
                multiBytePropertyControl_1.StartIndex = multiBytePropertyControl_1.EndIndex = int.Parse(thisIndex);
            }

            // The other byte has to be in ByteDictionary already for the widening to happen. If it
            // is not yet loaded, otherByte is null and the slider's bit count stays as it was.
            var otherByte = ByteDictionary.GetByte(Bit.Attributes["AddressOfOtherByte"].Value);
            var siblingProperties = otherByte?.Properties.ToList();
            if (siblingProperties != null)
            {
                // Matches on the XML element name: the first property of the other byte with the
                // same Name, whose control is a TreeSliderWithConversion, gets this part's bit
                // count added. For example BitsIndex "0-3" adds 4 bits, so an 8-bit slider becomes
                // 12 bits.
                foreach (var prop in siblingProperties)
                {
                    if (prop.Name == Bit.Name)
                    {
                        if (prop.UIControlUsed_Tree is TreeSliderWithConversion hexUI)
                        {
                            hexUI.AmountOfBits += multiBytePropertyControl_1.EndIndex - multiBytePropertyControl_1.StartIndex + 1;
                            break;
                        }
                    }
                }
            }

            multiBytePropertyControl_1.OtherAddress = Bit.Attributes["AddressOfOtherByte"].Value;

            var totalIndex = Bit.Attributes["TotalValueIndex"].Value;
            if (totalIndex.Contains('-'))
            {
                var totalIndices = totalIndex.Split('-');
                multiBytePropertyControl_1.MultiByteStartIndex = int.Parse(totalIndices[0]);
                multiBytePropertyControl_1.MultiByteEndIndex = int.Parse(totalIndices[1]);
            }
            else
            {
                multiBytePropertyControl_1.MultiByteStartIndex = multiBytePropertyControl_1.MultiByteEndIndex = int.Parse(totalIndex);
            }

            newByte.Properties.Add(multiBytePropertyControl_1);
            SetDependantProperty(Bit, multiBytePropertyControl_1);
        }

        /// <summary>
        /// Builds a combo box listing every raw value of the bit field, with labels from Value0,
        /// Value1, and so on. The number of possible values is 2 to the power of the bit count.
        /// </summary>
        public void HandleComboBoxProperty(XmlNode Bit, XmlNode Byte, ByteModel newByte, TreeByteTitle newByteTitle, TreeView Tree)
        {
            TreeComboBox CBProperty = new TreeComboBox() { Title = Bit.Attributes["Name"].Value, ToolTip = Bit.Attributes["Tooltip"]?.Value };
            PropertyModel property = new PropertyModel()
            {
                Name = Bit.Name,
                TypeOfControl = "TreeRadio",
                PropertyName = Bit.Attributes["Name"].Value,
                UIControlUsed_Tree = CBProperty
            };
            CBProperty.PropModel = property;

            // Same tag rule as the other handlers: a missing tag is "basic", and an engineering
            // byte forces "engineering".
            string tag = Bit.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            string bytetag = Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            if (bytetag == "engineering")
                tag = bytetag;

            SetVisibility(tag, CBProperty, property);
            int amount = 0;

            string bitsIndex = Bit.Attributes["BitsIndex"].Value;
            if (bitsIndex.Contains(','))
            {
                property.Indices = bitsIndex.Split(',').Select(int.Parse).ToList();
                // A comma list such as "1,5" gives two bits, so 4 possible values.
                amount = (int)Math.Pow(2, property.Indices.Count);
            }
            else if (bitsIndex.Contains('-'))
            {
                var indices = bitsIndex.Split('-');
                property.StartIndex = int.Parse(indices[0]);
                property.EndIndex = int.Parse(indices[1]);
                // A range "2-4" spans three bits, so amount is 8.
                amount = (int)Math.Pow(2, property.EndIndex - property.StartIndex + 1);
            }
            else
            {
                property.StartIndex = property.EndIndex = int.Parse(bitsIndex);
                // A single bit has two values, 0 and 1.
                amount = 2;
            }

            // Fields must stay within one byte; an EndIndex above 7 stops the load with the
            // byte/bit path in the message.
            if (property.EndIndex > 7)
            {
                throw new Exception("'" + Bit.ParentNode.Name + "/" + property.Name + "' has an EndIndex larger than 7");
            }

            property.AmountOfRadioButtons = amount;

            ComboBoxItem[] valuesOption = new ComboBoxItem[amount];

            //Sorts by values or order in xml
            if ((Bit.Attributes["SortByValue"]?.Value.ToLower() ?? "true") == "true")
            {
                for (int i = 0; i < amount; i++)
                {
                    string value = Bit.Attributes["Value" + i]?.Value ?? "empty";
                    if (!string.IsNullOrEmpty(value) && value != "empty")
                    {
                        valuesOption[i] = new ComboBoxItem() { Content = value };
                        CBProperty.ComboBoxControl.Items.Add(valuesOption[i]);
                    }
                }
            }
            else
            {
                // All amount slots are created first (a missing label becomes "empty"), so any
                // slot can be picked by number in the next loop.
                for (int i = 0; i < amount; i++)
                {
                    valuesOption[i] = new ComboBoxItem()
                    {
                        Content = Bit.Attributes["Value" + i]?.Value ?? "empty"
                    };
                }

                // Adds entries in the order the ValueN attributes appear in the XML. The text
                // after "Value" must parse as an integer below amount, or Parse or the array index
                // throws.
                for (int i = 0; i < Bit.Attributes.Count; i++)
                {
                    XmlAttribute attribute = Bit.Attributes[i];
                    if (attribute.Name.StartsWith("Value"))
                    {
                        int attributeNumber = int.Parse(attribute.Name.Substring("Value".Length));
                        if (!string.IsNullOrEmpty(Bit.Attributes["Value" + attributeNumber]?.Value) &&
                            Bit.Attributes["Value" + attributeNumber]?.Value != "empty")
                        {
                            CBProperty.ComboBoxControl.Items.Add(valuesOption[attributeNumber]);
                        }
                    }
                }

            }
            CommonFunctions.BindData(Tree, CBProperty, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
            // variable is used for RadioButton Names
            for (int i = 0; i < amount; i++)
            {
                property.TreeRadioOptions.Add(false);
                if (Bit.Attributes["Value" + i] != null && Bit.Attributes["Value" + i].Value != "" &&
                    Bit.Attributes["Value" + i].Value != "empty")
                {
                    // The path index equals i because one slot is added per iteration just before
                    // this binding.
                    CommonFunctions.BindData(property, valuesOption[i],
                        $"TreeRadioOptions[{property.TreeRadioOptions.Count - 1}]", ListBoxItem.IsSelectedProperty);
                    property.RadioButtonNames.Add(valuesOption[i].Content.ToString());
                }
            }

            SetDependantProperty(Bit, property);
            newByte.Properties.Add(property);
            newByteTitle.ByteItem.Items.Add(CBProperty);
        }

        /// <summary>
        /// Builds a titled node holding one radio button per bit position, not per bit pattern. For
        /// example "0-2" gives three radios, and a comma list gives one per listed index. The
        /// radios share one group, so only one is checked at a time.
        /// </summary>
        public void HandleRadioDiscreteValues(XmlNode Bit, XmlNode Byte, ByteModel newByte, TreeByteTitle newByteTitle, bool AutoExpand, TreeView Tree)
        {
            var bitName = Bit.Attributes["Name"].Value;
            var tooltip = Bit.Attributes["Tooltip"]?.Value;
            TreeByteTitle byteForBitProperty_0 = new TreeByteTitle() { Title = bitName, ToolTip = tooltip };

            if (AutoExpand)
            {
                byteForBitProperty_0.ByteItem.IsExpanded = true;
            }

            // The node is added to the byte before validation, so it is already in the tree if the
            // EndIndex check below throws.
            newByteTitle.ByteItem.Items.Add(byteForBitProperty_0);



            PropertyModel property = new PropertyModel()
            {
                Name = Bit.Name,
                TypeOfControl = "TreeRadioDiscrete",
                PropertyName = bitName

            };

            string tag = Bit.Attributes["Tag"]?.Value?.ToLower() ?? "basic";
            string bytetag = Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            if (bytetag == "engineering")
                tag = bytetag;



            SetVisibility(tag, byteForBitProperty_0, property);


            string bitsIndex = Bit.Attributes["BitsIndex"].Value;
            int amountOfOptions;
            if (bitsIndex.Contains(','))
            {
                property.Indices = bitsIndex.Split(',').Select(int.Parse).ToList();
                amountOfOptions = property.Indices.Count;
            }
            else if (bitsIndex.Contains('-'))
            {
                var indices = bitsIndex.Split('-');
                property.StartIndex = int.Parse(indices[0]);
                property.EndIndex = int.Parse(indices[1]);
                amountOfOptions = property.EndIndex - property.StartIndex + 1;
            }
            else
            {
                int index = int.Parse(bitsIndex);

                property.StartIndex = index;
                property.EndIndex = index;
                amountOfOptions = 1;
            }

            // The error path here includes the grandparent element as well as the byte and bit
            // names.
            if (property.EndIndex > 7)
            {
                throw new Exception("'" + Bit.ParentNode.ParentNode.Name + "/"+Bit.ParentNode.Name + "/" + property.Name + "' has an EndIndex larger than 7");
            }
            TreeRadioButton[] RadioRackets = new TreeRadioButton[amountOfOptions];
            for (int i = 0; i < amountOfOptions; i++)
            {
                // Radios whose ValueN label is missing, empty or "empty" are still created and
                // bound, but they are not added to the tree.
                String value = Bit.Attributes["Value" + i]?.Value ?? "empty";
                RadioRackets[i] = new TreeRadioButton()
                {
                    Title = value,
                    GroupNameRadio = Bit.Name + Byte.Attributes["Address"].Value

                };
                CommonFunctions.BindData(Tree, RadioRackets[i], "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
                if (!string.IsNullOrEmpty(value) && value != "empty")
                {
                    byteForBitProperty_0.ByteItem.Items.Add(RadioRackets[i]);
                }
            }

            SetDependantProperty(Bit, property);

            // The model's control is the node's item container, not a single radio.
            property.UIControlUsed_Tree = byteForBitProperty_0.ByteItem;
            // Slot i is bound to radio i's IsChecked, so TreeRadioOptions has exactly
            // amountOfOptions entries, matching the radios in order.
            for (int i = 0; i < amountOfOptions; i++)
            {
                property.TreeRadioOptions.Add(false);
                CommonFunctions.BindData(property, RadioRackets[i].RadioButton,
                    $"TreeRadioOptions[{i}]", ToggleButton.IsCheckedProperty);
                property.RadioButtonNames.Add(RadioRackets[i].Title);
            }
            newByte.Properties.Add(property);
        }

        /// <summary>
        /// Builds a radio group whose choices map to explicit values, all of them shown.
        /// AmountOfOptions, Options and Values are checked up front and missing ones throw with the
        /// module/byte/bit path. BitsIndex must be "start-end".
        /// </summary>
        public void HandleRadioDiscreteValuesDependant(XmlNode Bit, XmlNode Byte, ByteModel newByte, TreeByteTitle newByteTitle, bool AutoExpand, TreeView Tree)
        {
            TreeByteTitle byteForBitProperty = new TreeByteTitle() { Title = Bit.Attributes["Name"].Value, ToolTip = Bit.Attributes["Tooltip"]?.Value };

            newByteTitle.ByteItem.Items.Add(byteForBitProperty);
            if (AutoExpand)
            {
                byteForBitProperty.ByteItem.IsExpanded = true;
            }

            if (Bit.Attributes["AmountOfOptions"] == null)
            {
                throw new Exception("Tree: '" + Byte.ParentNode.Name + "/" + Byte.Name + "/" + Bit.Name + "' does not have a 'AmountOfOptions' attribute defined");
            }

            if (Bit.Attributes["Options"] == null)
            {
                throw new Exception("Tree: '" + Byte.ParentNode.Name + "/" + Byte.Name + "/" + Bit.Name + "' does not have an 'Options' attribute defined");
            }

            if (Bit.Attributes["Values"] == null)
            {
                throw new Exception("Tree: '" + Byte.ParentNode.Name + "/" + Byte.Name + "/" + Bit.Name + "' does not have a 'Values' attribute defined");
            }

            int amountOfOptions = int.Parse(Bit.Attributes["AmountOfOptions"].Value);
            // Values are kept as strings, unlike the combo-box handler, which parses them to
            // integers.
            List<string> numbers = Bit.Attributes["Values"].Value.Split(',').ToList();

            PropertyModel property = new PropertyModel()
            {
                Name = Bit.Name,
                TypeOfControl = "TreeRadioDiscreteDependant",
                AmountOfRadioButtons = amountOfOptions,
                StartIndex = int.Parse(Bit.Attributes["BitsIndex"].Value.Split('-')[0]),
                EndIndex = int.Parse(Bit.Attributes["BitsIndex"].Value.Split('-')[1]),
                RadioDiscreteValuesDependant = numbers,
                PropertyName = Bit.Attributes["Name"].Value,
            };

            string tag = Bit.Attributes["Tag"]?.Value?.ToLower() ?? "basic";
            string bytetag = Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            if (bytetag == "engineering")
                tag = bytetag;





            SetVisibility(tag, byteForBitProperty, property);

            TreeRadioButton[] RadioRackets = new TreeRadioButton[amountOfOptions];
            // Options must have at least AmountOfOptions labels, or names[i] throws inside the
            // loop.
            string[] names = Bit.Attributes["Options"].Value.Split(',');
            string group = Bit.Name + Byte.Attributes["Address"].Value;
            for (int i = 0; i < amountOfOptions; i++)
            {
                RadioRackets[i] = new TreeRadioButton()
                {
                    Title = names[i],
                    GroupNameRadio = group
                };
                CommonFunctions.BindData(Tree, RadioRackets[i], "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
                byteForBitProperty.ByteItem.Items.Add(RadioRackets[i]);
            }

            // Slots, names and bindings are added in the same order as the radios, so index i
            // lines up across all three.
            for (int i = 0; i < amountOfOptions; i++)
            {
                property.TreeRadioOptions.Add(false);
                property.RadioButtonNames.Add(RadioRackets[i].Title);
                CommonFunctions.BindData(property, RadioRackets[i].RadioButton,
                    $"TreeRadioOptions[{property.TreeRadioOptions.Count - 1}]", ToggleButton.IsCheckedProperty);
            }
            newByte.Properties.Add(property);
        }

        /// <summary>
        /// Tag "basic" shows the control at once. "advanced" binds its Visibility to the tree
        /// model's IsAdvanced. "engineering" marks the property and binds the Visible property to
        /// IsEngineering. Any other tag changes nothing. The checks use exact GetType matches, so
        /// only TreeCheckBox, TreeByteTitle and TreeComboBox get their Visible flag set or bound,
        /// and subclasses do not match.
        /// </summary>
        private void SetVisibility(string tag, FrameworkElement control, PropertyModel property)
        {
            switch (tag)
            {
                case "basic":
                    control.Visibility = Visibility.Visible;
                    if (control.GetType() == typeof(TreeCheckBox))
                        (control as TreeCheckBox).Visible = true;
                    if (control.GetType() == typeof(TreeByteTitle))
                        (control as TreeByteTitle).Visible = true;
                    if (control.GetType() == typeof(TreeComboBox))
                        (control as TreeComboBox).Visible = true;
                    break;
                case "advanced":
                    CommonFunctions.BindData(treeModel, control, "IsAdvanced", UIElement.VisibilityProperty);
                    break;
                case "engineering":
                    // The engineering flag is set on the property for every control type, even
                    // when the control is none of the three handled types and gets no binding.
                    property.IsEngineering = true;
                    if (control.GetType() == typeof(TreeCheckBox))
                        CommonFunctions.BindData(treeModel, control, "IsEngineering", TreeCheckBox.VisibleProperty);
                    if (control.GetType() == typeof(TreeByteTitle))
                        CommonFunctions.BindData(treeModel, control, "IsEngineering", TreeByteTitle.VisibleProperty);
                    if (control.GetType() == typeof(TreeComboBox))
                        CommonFunctions.BindData(treeModel, control, "IsEngineering", TreeComboBox.VisibleProperty);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Links a property to another one only when DependantPropertyValueToActivate is present;
        /// DependantProperty must then exist too, or .Value throws. ClearIfHidden is compared
        /// without regard to case.
        /// </summary>
        private void SetDependantProperty(XmlNode Bit, PropertyModel property)
        {
            if (Bit.Attributes["DependantPropertyValueToActivate"]?.Value != null)
            {
                property.DependantPropertyPath = Bit.Attributes["DependantProperty"].Value;
                property.DependantPropertyValue = Bit.Attributes["DependantPropertyValueToActivate"].Value;
                if (Bit.Attributes["ClearIfHidden"]?.Value?.ToLower() == "true")
                    property.ClearPropertyOnHide = true;
            }
        }

        /// <summary>
        /// Determines if the Tree Setting is to be shown in the Tree.
        /// </summary>
        public bool IsVersionMatch(XmlNode TreeSettingNode)
        {
            // Stays false when no device version is known, so the setting is not shown until a
            // device with version data is connected.
            bool matchFound = false;

            //has to have device connected with revision stuff
            if (ICModel.CurrentIC.CurrentDeviceVersion?.Count > 0)
            {
                List<string> versionCheckVariation = new List<string>();

                // Version may list alternatives separated by commas; the node matches if any of
                // them matches.
                if (TreeSettingNode.Attributes["Version"].Value.Contains(','))
                {
                    versionCheckVariation = TreeSettingNode.Attributes["Version"].Value.Split(',').ToList();
                }
                else
                {
                    versionCheckVariation.Add(TreeSettingNode.Attributes["Version"].Value);
                }

                foreach (var version in versionCheckVariation)
                {
                    List<int> treeVersionNumbers = new List<int>();
                    // Each alternative is colon-separated integers compared part by part with the
                    // device version, and only as many parts as the node lists. For example "2:1"
                    // matches a device at 2.1.5 but not 2.3.
                    treeVersionNumbers = version.Split(':').Select(x => int.Parse(x)).ToList();

                    bool match = true;
                    for (int i = 0; i < treeVersionNumbers.Count; i++)
                    {
                        if (treeVersionNumbers[i] != ICModel.CurrentIC.CurrentDeviceVersion[i])
                        {
                            match = false;
                            break;
                        }
                    }

                    if (match)
                    {
                        matchFound = true;
                        break;
                    }
                }
            }

            return matchFound;
        }

        /// <summary>
        /// Resolves a path below /IC/Modules/Tree in the loaded IC document and returns the
        /// property whose Name equals the element's name in the byte keyed by the parent's Address.
        /// It returns null when that byte is not registered or has no such property. The path must
        /// resolve, or xmlNode is null and the next line throws.
        /// </summary>
        public PropertyModel GetPropertyModelByNode(string node)
        {
            XmlNode xmlNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + node);

            if (ByteDictionary.byteDict.ContainsKey(xmlNode.ParentNode.Attributes["Address"].Value))
            {
                foreach (PropertyModel prop in ByteDictionary.GetByte(xmlNode.ParentNode.Attributes["Address"].Value).Properties)
                {
                    if (prop.Name == xmlNode.Name)
                        return prop;
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetPropertyModelByNode, but returns the property's TreeSlider value. It
        /// returns 0 when nothing matches, so a stored 0 and a missing property give the same
        /// result.
        /// </summary>
        public int GetValueByNodeString(string node)
        {
            XmlNode xmlNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + node);

            if (ByteDictionary.byteDict.ContainsKey(xmlNode.ParentNode.Attributes["Address"].Value))
            {
                foreach (PropertyModel prop in ByteDictionary.GetByte(xmlNode.ParentNode.Attributes["Address"].Value).Properties)
                {
                    if (prop.Name == xmlNode.Name)
                        return prop.TreeSlider;
                }
            }

            return 0;
        }
    }
}
