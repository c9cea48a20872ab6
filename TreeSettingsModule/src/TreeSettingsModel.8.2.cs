using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CommonModule;
using Xceed.Wpf.Toolkit;
using MahApps.Metro.Controls;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using PropertyChanged;
using TreeSettingsModule.UserControls;
using TreeSettingsModule.PopUpSettings;
using System.Windows.Media.Media3D;
using System.Security.Cryptography;
using CommonModule.ChartData;

namespace TreeSettingsModule
{
    public partial class TreeSettingsModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Creates a PopUpHexIntInput for one tree setting, optionally showing it in hex, and wires
        /// it either to one PropertyModel or, when IsMultipleNodes is set, as the group control
        /// over every node in TreeNodesMult.
        /// </summary>
        public void HandleMultiByteProperty_0_HexIntInput_PopUp(XmlNode TreeSettingNode, XmlNode SettingNode, XmlNode TabNode,
            List<XmlNode> TreeNodesMult, BlockView newBlock, int StackCounter, bool IsVertical, bool IsMultipleNodes)
        {
            PopUpHexIntInput control = new PopUpHexIntInput();
            ApplyTitleFromSetting(SettingNode, control.Description);
            // When the setting gives no title, the description falls back to the tree node's Name
            // attribute, which must then be present.
            if (String.IsNullOrEmpty(control.Description.Text))
                control.Description.Text = TreeSettingNode.Attributes["Name"].Value;
            // SliderMax takes precedence over Max. If neither exists, reading Max throws, so every
            // hex/int setting needs one of them.
            control.Maximum = (int)int.Parse(TreeSettingNode.Attributes["SliderMax"]?.Value ?? TreeSettingNode.Attributes["Max"].Value);
            // The minimum falls back from SliderMin to Min to 0, so a node with neither gets a
            // range starting at zero.
            control.Minimum = (int)int.Parse(TreeSettingNode.Attributes["SliderMin"]?.Value ?? TreeSettingNode.Attributes["Min"]?.Value ?? "0");
            control.ToolTip = TreeSettingNode.Attributes["Tooltip"]?.Value;
            control.Properties = SettingNode.Attributes["Path"].Value;
            // The match is case-insensitive because the attribute is lower-cased first. An absent
            // attribute gives null and leaves the decimal layout in place.
            if (TreeSettingNode.Attributes["DefaultDisplay"]?.Value.ToLower() == "hex")
            {
                // Pulls the current value into [Minimum, Maximum] before switching panels, e.g.
                // 300 with Maximum 255 becomes 255. A null value fails both comparisons and is
                // left unchanged.
                if (control.TreeUpDownInt.Value > control.Maximum)
                    control.TreeUpDownInt.Value = control.Maximum;
                else if (control.TreeUpDownInt.Value < control.Minimum)
                    control.TreeUpDownInt.Value = control.Minimum;
                // Hidden rather than Collapsed, so the integer box keeps its layout slot while the
                // hex panel is shown over it.
                control.TreeUpDownInt.Visibility = Visibility.Hidden;
                control.TreeHexInputPanel.Visibility = Visibility.Visible;
                control.UnitType.Text = "hex:";
            }
            newBlock.SettingsGrid.Children.Add(control);
            // This layout choice reads the setting node's own Orientation attribute, separate from
            // the IsVertical flag used for grid placement below.
            if (SettingNode.Attributes["Orientation"]?.Value.ToLower() == "vertical")
            {
                control.MainGrid.RowDefinitions.Add(new RowDefinition());
                control.TreeHexInputPanel.SetValue(Grid.RowProperty, 1);
                control.TreeUpDownInt.SetValue(Grid.RowProperty, 1);
                control.TreeUpDownInt.HorizontalAlignment = HorizontalAlignment.Center;
                control.TreeHexInputPanel.HorizontalAlignment = HorizontalAlignment.Center;
                // With both inputs moved to a new second row and centred, the second column is
                // removed so the inputs span the control's width under the description.
                control.MainGrid.ColumnDefinitions.RemoveAt(1);
            }
            // SetGridPosition receives the row or column index StackCounter inside the block,
            // using the IsVertical flag.
            SetGridPosition(control, StackCounter, IsVertical);
            // In group mode the control does not bind to a model. It is stored under the tree
            // node's element name, and each member model points back to it by that key.
            if (IsMultipleNodes)
            {
                // Dictionary.Add throws if a group control with the same element name is already
                // registered.
                SelectAllControls.Add(TreeSettingNode.Name, control);
                for (int j = 0; j < TreeNodesMult.Count; j++)
                {
                    // A null entry means one of the setting's paths did not resolve in the tree,
                    // and building the tab stops with this message.
                    if (TreeNodesMult[j] == null)
                        throw new Exception(SettingNode.Attributes["Path"].Value + " can not be found in the tree to add to " + TabNode.Name + " for the pop-up settings");
                    else
                    {
                        // Each member's PropertyModel is found by its own parent's Address, so
                        // members may sit in different bytes.
                        List<PropertyModel> list = ByteDictionary.GetByte(TreeNodesMult[j].ParentNode.Attributes["Address"].Value).Properties;
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (list[i].Name == TreeNodesMult[j].Name)
                            {
                                // Both the member model and its already-built pop-up control get
                                // the group key. The cast needs the member's UIControlUsed_PopUp
                                // to be a PopUpHexIntInput, so the member must have been built
                                // first.
                                list[i].KeyOfControlToUpdate = TreeSettingNode.Name;
                                ((PopUpHexIntInput)list[i].UIControlUsed_PopUp).KeyToUpdate = TreeSettingNode.Name;
                                // Engineering-tagged controls take their Visibility from the tree
                                // model's IsEngineeringVisibility. Here the binding is repeated
                                // once per matched member on the same group control.
                                if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                                    treeModel.BindData(control, "IsEngineeringVisibility", UIElement.VisibilityProperty);
                                break;
                            }
                        }
                    }
                }
                // Registers the group control with the dependant property path and the value that
                // activates it, both null when the setting omits them.
                treeModel.MultipleSettingsControls.Add(new MultipleSettingsControl()
                {
                    control = control,
                    DependantPropertyPath = SettingNode.Attributes["DependantProperty"]?.Value,
                    DependantPropertyValue = SettingNode.Attributes["DependantPropertyValueToActivate"]?.Value
                });
                // The group handler pushes the entered number to every member. Red marks the group
                // control as not yet applied; the handler turns it black after writing.
                control.TreeUpDownInt.ValueChanged += TreeUpDownInt_ValueChanged;
                control.Description.Foreground = Brushes.Red;
            }
            else
            {
                // Single-node mode: the model is looked up by the tree node's parent Address and
                // matched by element name. If no name matches, the control is left unbound.
                string path = TreeSettingNode.ParentNode.Attributes["Address"].Value;
                List<PropertyModel> list = ByteDictionary.GetByte(path).Properties;
                for (int j = 0; j < list.Count; j++)
                {
                    if (list[j].Name == TreeSettingNode.Name)
                    {
                        // Binds the IntegerUpDown's Value to the model's TreeSlider property and
                        // records the control on the model, which is what later group setup casts.
                        list[j].BindData(control.TreeUpDownInt, "TreeSlider", IntegerUpDown.ValueProperty);
                        list[j].UIControlUsed_PopUp = control;
                        if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                            treeModel.BindData(control, "IsEngineeringVisibility", UIElement.VisibilityProperty);
                        break;
                    }
                }
                // The single-node handler only reacts when this control belongs to a group,
                // resetting that group control.
                control.TreeUpDownInt.ValueChanged += TreeUpDownInt_ValueChanged1;
            }
        }

        /// <summary>
        /// Builds either a PopUpSlider or, when the tree node has a TypeOfConversion attribute, a
        /// PopUpSliderWithConversion, and wires it as a single-node or group control like the
        /// hex/int builder.
        /// </summary>
        public void HandleMultiByteProperty_0_PopUp(XmlNode TreeSettingNode, XmlNode SettingNode, XmlNode TabNode, List<XmlNode> TreeNodesMult,
            BlockView newBlock, int StackCounter, bool IsVertical, bool IsMultipleNodes)
        {
            bool HasConversion = TreeSettingNode.Attributes["TypeOfConversion"] != null;
            // Unlike the other builders, Max is preferred here over SliderMax. With neither
            // present, int.Parse receives null and throws.
            int sliderMax = int.Parse(TreeSettingNode.Attributes["Max"]?.Value ?? TreeSettingNode.Attributes["SliderMax"]?.Value);
            int sliderMin = int.Parse(TreeSettingNode.Attributes["SliderMin"]?.Value ?? TreeSettingNode.Attributes["Min"]?.Value ?? "0");
            string toolTip = TreeSettingNode.Attributes["Tooltip"]?.Value;
            string properties = SettingNode.Attributes["Path"].Value;
            string title = SettingNode.Attributes["Title"]?.Value;
            string treeSettingNodeName = TreeSettingNode.Attributes["Name"].Value;
            string path = TreeSettingNode.ParentNode.Attributes["Address"].Value;
            // Tag is lower-cased once, so "Engineering" and "ENGINEERING" both match below, and a
            // missing Tag stays null.
            string tag = TreeSettingNode.Attributes["Tag"]?.Value?.ToLower();


            // Without a conversion attribute the plain slider is used and the setting's Path list
            // is copied into Properties for the group handler to split.
            if (!HasConversion)
            {
                var control = new PopUpSlider();
                control.Header.Text = title ?? treeSettingNodeName;
                control.SliderMax = sliderMax;
                control.SliderMin = sliderMin;
                control.ToolTip = toolTip;
                control.Properties = properties;
                newBlock.SettingsGrid.Children.Add(control);

                // Places the control directly in row StackCounter when stacking vertically,
                // otherwise in that column.
                if (IsVertical)
                    control.SetValue(Grid.RowProperty, StackCounter);
                else
                    control.SetValue(Grid.ColumnProperty, StackCounter);
                // This pass only attaches the engineering visibility binding once the model for
                // this node is found.
                List<PropertyModel> list = ByteDictionary.GetByte(TreeSettingNode.ParentNode.Attributes["Address"].Value).Properties;
                for (int j = 0; j < list.Count; j++)
                {
                    if (list[j].Name == TreeSettingNode.Name)
                    {
                        if (tag == "engineering")
                            treeModel.BindData(control, "IsEngineeringVisibility", UIElement.VisibilityProperty);
                        break;
                    }
                }

                //if multiple nodes
                if (IsMultipleNodes)
                {
                    // Group key registration works as in the hex/int builder; a duplicate element
                    // name makes Add throw.
                    SelectAllControls.Add(TreeSettingNode.Name, control);

                    for (int j = 0; j < TreeNodesMult.Count; j++)
                    {
                        if (TreeNodesMult[j] == null)
                            throw new Exception(properties + " cannot be found in the tree to add to " + TabNode.Name + " for the pop-up settings");
                        else
                        {
                            List<PropertyModel> list1 = ByteDictionary.GetByte(TreeNodesMult[j].ParentNode.Attributes["Address"].Value).Properties;
                            for (int i = 0; i < list1.Count; i++)
                            {
                                if (list1[i].Name == TreeNodesMult[j].Name)
                                {
                                    // The cast requires each member's pop-up control to already be
                                    // a PopUpSlider.
                                    list1[i].KeyOfControlToUpdate = TreeSettingNode.Name;
                                    ((PopUpSlider)list1[i].UIControlUsed_PopUp).KeyToUpdate = TreeSettingNode.Name;
                                    break;
                                }
                            }
                        }
                    }
                    treeModel.MultipleSettingsControls.Add(new MultipleSettingsControl()
                    {
                        control = control,
                        DependantPropertyPath = SettingNode.Attributes["DependantProperty"]?.Value,
                        DependantPropertyValue = SettingNode.Attributes["DependantPropertyValueToActivate"]?.Value
                    });
                    // TreeSlider_ValueChanged writes the slider value to every member listed in
                    // Properties.
                    control.TreeSlider.ValueChanged += TreeSlider_ValueChanged;
                    control.Header.Foreground = Brushes.Red;
                }
                else
                {
                    // Binds the slider's RangeBase.Value to the model's TreeSlider property, so
                    // the slider and the model value track each other through that binding.
                    List<PropertyModel> list1 = ByteDictionary.GetByte(path).Properties;
                    for (int j = 0; j < list1.Count; j++)
                    {
                        if (list1[j].Name == TreeSettingNode.Name)
                        {
                            list1[j].BindData(control.TreeSlider, "TreeSlider", RangeBase.ValueProperty);
                            list1[j].UIControlUsed_PopUp = control;
                            break;
                        }
                    }
                    control.TreeSlider.ValueChanged += TreeSlider_ValueChanged1;
                }
                // Runs after either branch, so in group mode too the model matching this tree node
                // has its UIControlUsed_PopUp set to this control.
                List<PropertyModel> list2 = ByteDictionary.GetByte(path).Properties;
                for (int j = 0; j < list2.Count; j++)
                {
                    if (list2[j].Name == TreeSettingNode.Name)
                    {
                        list2[j].UIControlUsed_PopUp = control;
                        break;
                    }
                }
            }
            else
            {
                // The conversion control shows the converted result in FinalVal alongside the raw
                // slider position.
                var control = new PopUpSliderWithConversion();
                // Description and Unit default to empty strings here, whereas
                // HandleSliderWithConversion_PopUp leaves them null when absent.
                control.DescriptionSlider = TreeSettingNode.Attributes["Description"]?.Value ?? "";
                control.Unit = TreeSettingNode.Attributes["Unit"]?.Value ?? "";
                // Path of grandparent, parent and node element names, e.g. "Module/Byte3/Gain" for
                // a Gain node under Byte3 under Module.
                control.SettingNodePath = TreeSettingNode.ParentNode.ParentNode.Name + "/" + TreeSettingNode.ParentNode.Name + "/" + TreeSettingNode.Name;
                control.Header.Text = title ?? treeSettingNodeName;
                control.SliderMax = sliderMax;
                control.SliderMin = sliderMin;
                control.ToolTip = toolTip;
                newBlock.SettingsGrid.Children.Add(control);

                if (IsVertical)
                    control.SetValue(Grid.RowProperty, StackCounter);
                else
                    control.SetValue(Grid.ColumnProperty, StackCounter);
                List<PropertyModel> list = ByteDictionary.GetByte(path).Properties;
                for (int j = 0; j < list.Count; j++)
                {
                    if (list[j].Name == TreeSettingNode.Name)
                    {
                        if (tag == "engineering")
                            treeModel.BindData(control, "IsEngineeringVisibility", UIElement.VisibilityProperty);
                        // The model's BindData links FinalVal's Text to the FinalValue path, so
                        // the converted value appears as text.
                        list[j].BindData(control.FinalVal, nameof(control.FinalVal.FinalValue), TextBlock.TextProperty);
                        // The bit width is copied from the tree-side TreeSliderWithConversion
                        // control, so that tree control must already exist for this model, or the
                        // access throws.
                        control.AmountOfBits = ((UserControls.TreeSliderWithConversion)list[j].UIControlUsed_Tree).AmountOfBits;
                        break;
                    }
                }
                // Group wiring mirrors the plain slider branch but casts members to
                // PopUpSliderWithConversion.
                if (IsMultipleNodes)
                {
                    SelectAllControls.Add(TreeSettingNode.Name, control);
                    for (int j = 0; j < TreeNodesMult.Count; j++)
                    {
                        if (TreeNodesMult[j] == null)
                            throw new Exception(properties + " cannot be found in the tree to add to " + TabNode.Name + " for the pop-up settings");
                        else
                        {
                            List<PropertyModel> list1 = ByteDictionary.GetByte(TreeNodesMult[j].ParentNode.Attributes["Address"].Value).Properties;
                            for (int i = 0; i < list1.Count; i++)
                            {
                                if (list1[i].Name == TreeNodesMult[j].Name)
                                {
                                    list1[i].KeyOfControlToUpdate = TreeSettingNode.Name;
                                    ((PopUpSliderWithConversion)list1[i].UIControlUsed_PopUp).KeyToUpdate = TreeSettingNode.Name;
                                    break;
                                }
                            }
                        }
                    }
                    treeModel.MultipleSettingsControls.Add(new MultipleSettingsControl()
                    {
                        control = control,
                        DependantPropertyPath = SettingNode.Attributes["DependantProperty"]?.Value,
                        DependantPropertyValue = SettingNode.Attributes["DependantPropertyValueToActivate"]?.Value
                    });
                    // TreeSlider_ValueChanged2 is the conversion-control form of the group write
                    // handler.
                    control.TreeSlider.ValueChanged += TreeSlider_ValueChanged2;
                    control.Header.Foreground = Brushes.Red;
                }
                else
                {
                    // Single-node wiring binds the raw slider to TreeSlider; FinalVal was already
                    // bound above.
                    List<PropertyModel> list1 = ByteDictionary.GetByte(path).Properties;
                    for (int j = 0; j < list1.Count; j++)
                    {
                        if (list1[j].Name == TreeSettingNode.Name)
                        {
                            list1[j].BindData(control.TreeSlider, "TreeSlider", RangeBase.ValueProperty);
                            list1[j].UIControlUsed_PopUp = control;
                            break;
                        }
                    }
                    // TreeSlider_ValueChanged3 resets the owning group control when this member is
                    // changed directly.
                    control.TreeSlider.ValueChanged += TreeSlider_ValueChanged3;
                }
            }
        }

        /// <summary>
        /// Builds a PopUpSliderWithConversion for a tree setting and wires it as single-node or
        /// group control. Unlike the branch above, it derives the bit width from the model's bit
        /// indices.
        /// </summary>
        public void HandleSliderWithConversion_PopUp(XmlNode TreeSettingNode, XmlNode SettingNode, XmlNode TabNode, List<XmlNode> TreeNodesMult,
            BlockView newBlock, int StackCounter, bool IsVertical, bool IsMultipleNodes)
        {
            var control = new PopUpSliderWithConversion();
            control.DescriptionSlider = TreeSettingNode.Attributes["Description"]?.Value;
            control.Unit = TreeSettingNode.Attributes["Unit"]?.Value;
            // SliderMax is preferred over Max here. A node lacking both throws when Max is read.
            control.SliderMax = int.Parse(TreeSettingNode.Attributes["SliderMax"]?.Value ?? TreeSettingNode.Attributes["Max"].Value);
            control.SliderMin = int.Parse(TreeSettingNode.Attributes["SliderMin"]?.Value ?? TreeSettingNode.Attributes["Min"]?.Value ?? "0");
            // Same grandparent/parent/node path form as above, e.g. "Module/Byte3/Gain".
            control.SettingNodePath = TreeSettingNode.ParentNode.ParentNode.Name + "/" + TreeSettingNode.ParentNode.Name + "/" + TreeSettingNode.Name;
            control.Header.Text = SettingNode.Attributes["Title"]?.Value ?? TreeSettingNode.Attributes["Name"].Value;
            control.ToolTip = TreeSettingNode.Attributes["Tooltip"]?.Value;
            control.Properties = SettingNode.Attributes["Path"].Value;
            newBlock.SettingsGrid.Children.Add(control);

            if (IsVertical)
                control.SetValue(Grid.RowProperty, StackCounter);
            else
                control.SetValue(Grid.ColumnProperty, StackCounter);

            string path = TreeSettingNode.ParentNode.Attributes["Address"].Value;
            List<PropertyModel> list = ByteDictionary.GetByte(path).Properties;
            for (int j = 0; j < list.Count; j++)
            {
                if (list[j].Name == TreeSettingNode.Name)
                {
                    if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                        treeModel.BindData(control, "IsEngineeringVisibility", UIElement.VisibilityProperty);
                    list[j].BindData(control.FinalVal, nameof(control.FinalVal.FinalValue), TextBlock.TextProperty);
                    // Bit width is inclusive of both ends: StartIndex 4 and EndIndex 7 give 7 - 4
                    // + 1 = 4 bits.
                    control.AmountOfBits = list[j].EndIndex - list[j].StartIndex + 1;
                    break;
                }
            }

            //if multiple nodes
            if (IsMultipleNodes)
            {
                // Group key registration works as in the other builders; the member casts below
                // need PopUpSliderWithConversion controls built earlier.
                SelectAllControls.Add(TreeSettingNode.Name, control);
                for (int j = 0; j < TreeNodesMult.Count; j++)
                {
                    if (TreeNodesMult[j] == null)
                        throw new Exception(SettingNode.Attributes["Path"].Value + " cannot be found in the tree to add to " + TabNode.Name + " for the pop-up settings");
                    else
                    {
                        List<PropertyModel> list1 = ByteDictionary.GetByte(TreeNodesMult[j].ParentNode.Attributes["Address"].Value).Properties;
                        for (int i = 0; i < list1.Count; i++)
                        {
                            if (list1[i].Name == TreeNodesMult[j].Name)
                            {
                                list1[i].KeyOfControlToUpdate = TreeSettingNode.Name;
                                ((PopUpSliderWithConversion)list1[i].UIControlUsed_PopUp).KeyToUpdate = TreeSettingNode.Name;
                                break;
                            }
                        }
                    }
                }
                treeModel.MultipleSettingsControls.Add(new MultipleSettingsControl()
                {
                    control = control,
                    DependantPropertyPath = SettingNode.Attributes["DependantProperty"]?.Value,
                    DependantPropertyValue = SettingNode.Attributes["DependantPropertyValueToActivate"]?.Value
                });
                control.TreeSlider.ValueChanged += TreeSlider_ValueChanged2;
                control.Header.Foreground = Brushes.Red;
            }
            else
            {
                // Single-node mode binds the slider to TreeSlider and records the control on its
                // model for later group setup.
                List<PropertyModel> list1 = ByteDictionary.GetByte(path).Properties;
                for (int j = 0; j < list1.Count; j++)
                {
                    if (list1[j].Name == TreeSettingNode.Name)
                    {
                        list1[j].BindData(control.TreeSlider, "TreeSlider", RangeBase.ValueProperty);
                        list1[j].UIControlUsed_PopUp = control;
                        break;
                    }
                }

                control.TreeSlider.ValueChanged += TreeSlider_ValueChanged3;
            }
        }
        /// <summary>
        /// Counts the values a bit field can take. A range "a-b" gives 2 to the power (b - a + 1);
        /// a single index gives 2.
        /// </summary>
        private int CalculateOptionCount(string bitsIndex)
        {
            if (bitsIndex.Contains("-"))
            {
                string[] splitted = bitsIndex.Split('-');
                // "4-6" gives 2^(6 - 4 + 1) = 8. A reversed range such as "6-4" gives 2^-1 = 0.5,
                // which truncates to 0.
                return (int)Math.Pow(2, int.Parse(splitted[1]) - int.Parse(splitted[0]) + 1);
            }
            else
                return 2;
        }

        /// <summary>
        /// Runs on a single-node conversion slider. If it belongs to a group and the change did not
        /// come from that group, the group control is marked red and zeroed.
        /// </summary>
        private void TreeSlider_ValueChanged3(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // DontUpdate stays set while the group slider is zeroed, so TreeSlider_ValueChanged2
            // fires but skips writing that 0 to the members.
            DontUpdate = true;
            PopUpSliderWithConversion control = ((sender as System.Windows.Controls.Slider).Parent as Grid).Parent as PopUpSliderWithConversion;
            // SelectAllClick is true while a group handler is writing, so member changes caused by
            // that write do not reset the group they came from.
            if (control.KeyToUpdate != null && !SelectAllClick)
            {
                (SelectAllControls[control.KeyToUpdate] as PopUpSliderWithConversion).Header.Foreground = Brushes.Red;
                (SelectAllControls[control.KeyToUpdate] as PopUpSliderWithConversion).TreeSlider.Value = 0;
            }
            // Cleared afterwards so the next user change on the group control is applied again.
            DontUpdate = false;
        }

        //Multiple nodes
        private void TreeSlider_ValueChanged2(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Skipped while DontUpdate is set, i.e. when a member handler is zeroing this group
            // control.
            if (!DontUpdate)
            {
                PopUpSliderWithConversion control = ((sender as System.Windows.Controls.Slider).Parent as Grid).Parent as PopUpSliderWithConversion;
                List<object> TreeNodes = new List<object>();
                // Set before writing so each member's ValueChanged1/ValueChanged3 handler, fired
                // as its bound slider follows the model, leaves this group control alone.
                SelectAllClick = true;
                // Properties holds comma-separated paths relative to /IC/Modules/Tree/, e.g.
                // "Block/Byte1/A,Block/Byte2/A" selects two nodes. Each path must resolve, as the
                // loop below reads its parent.
                for (int i = 0; i < control.Properties.Split(',').Count(); i++)
                    TreeNodes.Add(ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + control.Properties.Split(',')[i]));
                foreach (XmlNode node in TreeNodes)
                {
                    string byteAddress = node.ParentNode.Attributes["Address"].Value;
                    List<PropertyModel> list = ByteDictionary.GetByte(byteAddress).Properties;
                    for (int j = 0; j < list.Count; j++)
                    {
                        if (list[j].Name == node.Name)
                        {
                            // The slider's double value is truncated to int, e.g. 3.7 is stored as
                            // 3.
                            list[j].TreeSlider = (int)control.TreeSlider.Value;
                            break;
                        }
                    }
                }
                // Black signals the group value has been written to every member.
                SelectAllClick = false;
                control.Header.Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// Plain-slider counterpart of TreeSlider_ValueChanged3: a direct change on a member turns
        /// its group control red and zeroes it without pushing the zero.
        /// </summary>
        private void TreeSlider_ValueChanged1(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            DontUpdate = true;
            PopUpSlider control = ((sender as System.Windows.Controls.Slider).Parent as Grid).Parent as PopUpSlider;
            if (control.KeyToUpdate != null && !SelectAllClick)
            {
                (SelectAllControls[control.KeyToUpdate] as PopUpSlider).Header.Foreground = Brushes.Red;
                (SelectAllControls[control.KeyToUpdate] as PopUpSlider).TreeSlider.Value = 0;
            }
            DontUpdate = false;
        }

        /// <summary>
        /// Hex/int counterpart: a direct change on a member recolours its group control's
        /// description red and sets its value to 0 under DontUpdate.
        /// </summary>
        private void TreeUpDownInt_ValueChanged1(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            DontUpdate = true;
            PopUpHexIntInput control = ((sender as IntegerUpDown).Parent as Grid).Parent as PopUpHexIntInput;
            if (control.KeyToUpdate != null && !SelectAllClick)
            {
                (SelectAllControls[control.KeyToUpdate] as PopUpHexIntInput).Description.Foreground = Brushes.Red;
                (SelectAllControls[control.KeyToUpdate] as PopUpHexIntInput).TreeUpDownInt.Value = 0;
            }
            DontUpdate = false;
        }

        /// <summary>
        /// Group handler for plain sliders: writes the truncated slider value to the TreeSlider
        /// property of every node listed in Properties, then marks the header black.
        /// </summary>
        private void TreeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!DontUpdate)
            {
                PopUpSlider control = ((sender as System.Windows.Controls.Slider).Parent as Grid).Parent as PopUpSlider;
                List<object> TreeNodes = new List<object>();
                SelectAllClick = true;
                for (int i = 0; i < control.Properties.Split(',').Count(); i++)
                    TreeNodes.Add(ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + control.Properties.Split(',')[i]));
                foreach (XmlNode node in TreeNodes)
                {
                    string byteAddress = node.ParentNode.Attributes["Address"].Value;
                    List<PropertyModel> list = ByteDictionary.GetByte(byteAddress).Properties;
                    for (int j = 0; j < list.Count; j++)
                    {
                        if (list[j].Name == node.Name)
                        {
                            list[j].TreeSlider = (int)control.TreeSlider.Value;
                            break;
                        }
                    }
                }
                SelectAllClick = false;
                control.Header.Foreground = Brushes.Black;
            }
        }
        //Multiple node
        private void TreeUpDownInt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!DontUpdate)
            {
                PopUpHexIntInput control = ((sender as IntegerUpDown).Parent as Grid).Parent as PopUpHexIntInput;
                // Clearing the input produces a null value, and then nothing is written and the
                // description stays red.
                if (control.TreeUpDownInt.Value == null)
                    return;
                List<object> TreeNodes = new List<object>();
                SelectAllClick = true;
                for (int i = 0; i < control.Properties.Split(',').Count(); i++)
                    TreeNodes.Add(ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + control.Properties.Split(',')[i]));
                foreach (XmlNode node in TreeNodes)
                {
                    string byteAddress = node.ParentNode.Attributes["Address"].Value;
                    List<PropertyModel> list = ByteDictionary.GetByte(byteAddress).Properties;
                    for (int j = 0; j < list.Count; j++)
                    {
                        if (list[j].Name == node.Name)
                        {
                            // Value is a nullable int. A cleared input returns before this point,
                            // so .Value holds a number here.
                            list[j].TreeSlider = (int)control.TreeUpDownInt.Value.Value;
                            break;
                        }
                    }
                }
                SelectAllClick = false;
                control.Description.Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// Single-node checkbox handler: if the checkbox belongs to a group, unchecks that group's
        /// checkbox and colours its text red, with DontUpdate suppressing the group write.
        /// </summary>
        private void PopUpCheck_Click1(object sender, RoutedEventArgs e)
        {
            DontUpdate = true;
            // Here the CheckBox's direct parent is the PopUpCheckBox, with no Grid between them as
            // in the slider handlers.
            PopUpCheckBox control = (sender as System.Windows.Controls.CheckBox).Parent as PopUpCheckBox;
            if (control.KeyToUpdate != null && !SelectAllClick)
            {
                (SelectAllControls[control.KeyToUpdate] as PopUpCheckBox).PopUpCheckText.Foreground = Brushes.Red;
                (SelectAllControls[control.KeyToUpdate] as PopUpCheckBox).PopUpCheck.IsChecked = false;
            }
            DontUpdate = false;
        }

        /// <summary>
        /// Group checkbox handler: copies the checked state to the TreeCheck property of every node
        /// listed in Properties.
        /// </summary>
        private void PopUpCheck_Click(object sender, RoutedEventArgs e)
        {
            if (!DontUpdate)
            {
                PopUpCheckBox control = (sender as System.Windows.Controls.CheckBox).Parent as PopUpCheckBox;
                List<object> TreeNodes = new List<object>();
                SelectAllClick = true;
                for (int i = 0; i < control.Properties.Split(',').Count(); i++)
                    TreeNodes.Add(ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + control.Properties.Split(',')[i]));
                foreach (XmlNode node in TreeNodes)
                {
                    string byteAddress = node.ParentNode.Attributes["Address"].Value;
                    List<PropertyModel> list = ByteDictionary.GetByte(byteAddress).Properties;
                    for (int j = 0; j < list.Count; j++)
                    {
                        if (list[j].Name == node.Name)
                        {
                            // IsChecked.Value requires a definite true or false; an indeterminate
                            // (null) state throws here.
                            list[j].TreeCheck = control.PopUpCheck.IsChecked.Value;
                            break;
                        }
                    }
                }
                SelectAllClick = false;
                control.PopUpCheckText.Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// Single-node radio handler: only marks the group's header red. Unlike the other member
        /// handlers, it does not reset the group's selection.
        /// </summary>
        private void RadioStack_MouseDown1(object sender, MouseButtonEventArgs e)
        {
            DontUpdate = true;
            PopUpRadio control = (sender as StackPanel).Parent as PopUpRadio;
            // The StackPanel's direct parent must be the PopUpRadio for this cast to yield the
            // control.
            if (control.KeyToUpdate != null && !SelectAllClick)
            {
                (SelectAllControls[control.KeyToUpdate] as PopUpRadio).RadioHeader.Foreground = Brushes.Red;
            }
            DontUpdate = false;
        }

        /// <summary>
        /// Group radio handler: copies the checked state of every radio button in the group control
        /// to each listed node's TreeRadioOptions.
        /// </summary>
        private void RadioStack_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!DontUpdate)
            {
                PopUpRadio control = (sender as StackPanel).Parent as PopUpRadio;
                List<object> TreeNodes = new List<object>();
                SelectAllClick = true;
                for (int i = 0; i < control.Properties.Split(',').Count(); i++)
                    TreeNodes.Add(ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + control.Properties.Split(',')[i]));
                foreach (XmlNode node in TreeNodes)
                {
                    string byteAddress = node.ParentNode.Attributes["Address"].Value;
                    List<PropertyModel> list = ByteDictionary.GetByte(byteAddress).Properties;
                    for (int j = 0; j < list.Count; j++)
                    {
                        if (list[j].Name == node.Name)
                        {
                            // Each button carries its option index in Tag, as unlabelled options
                            // get no button.
                            foreach (RadioButton rd in control.RadioStack.FindVisualChildren<RadioButton>())
                            {
                                // Every option with a button is written explicitly, so options
                                // previously true are cleared when their button is not checked.
                                if (rd.IsChecked.Value)
                                    list[j].TreeRadioOptions[(int)rd.Tag] = true;
                                else list[j].TreeRadioOptions[(int)rd.Tag] = false;
                            }
                            break;
                        }
                    }
                }
                SelectAllClick = false;
                control.RadioHeader.Foreground = Brushes.Black;
            }
        }
    }
}
