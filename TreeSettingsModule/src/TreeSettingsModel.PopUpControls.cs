using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Xml;
using TreeSettingsModule.PopUpSettings;
using TreeSettingsModule.UserControls;
using System.Windows.Media;
using CommonModule;

namespace TreeSettingsModule
{
    public partial class TreeSettingsModel : INotifyPropertyChanged
    {

        /// <summary>
        /// Builds one combo box on the pop-up page for a bit-field tree setting. Items come from
        /// the ValueN attributes of TreeSettingNode, with N the bit value. With IsMultipleNodes
        /// false each item is bound to the property of TreeSettingNode; with it true no item is
        /// bound and the control is registered against the nodes in TreeNodesMult instead.
        /// </summary>
        public void HandleComboBox_PopUp(XmlNode TreeSettingNode, XmlNode SettingNode, XmlNode TabNode, List<XmlNode> TreeNodesMult, BlockView newBlock, int StackCounter, bool IsVertical, bool IsMultipleNodes)
        {
            string ToolTipString = TreeSettingNode.Attributes["Tooltip"]?.Value;
            // Name is required here and there is no null check, even when a Title later replaces
            // the header.
            string HeaderName = TreeSettingNode.Attributes["Name"].Value;
            string PropertyPath = SettingNode.Attributes["Path"].Value;

            //create a new combo box to add on the pop_up page
            PopUpComboBox newPopUpComboBox = new PopUpComboBox();
            newPopUpComboBox.Properties = PropertyPath;
            newPopUpComboBox.ComboStack.ToolTip = ToolTipString;
            newPopUpComboBox.ComboText.ToolTip = ToolTipString;
            newPopUpComboBox.ComboText.Text = HeaderName + ":";
            // Runs after the header text is set, so a Title in the setting can replace the
            // Name-based header.
            ApplyTitleFromSetting(SettingNode, newPopUpComboBox.ComboText);
            newBlock.SettingsGrid.Children.Add(newPopUpComboBox);
            SetGridPosition(newPopUpComboBox, StackCounter, IsVertical);

            //find the number of values based on the bitsInex
            int numberOfValues = (TreeSettingNode.Attributes["BitsIndex"].Value.Contains("-") == true) ?
                                (int)Math.Pow(2, Int32.Parse(TreeSettingNode.Attributes["BitsIndex"].Value.Split('-')[1])              //get the value 1 form the "1-2"  It means that, it starts from 1 and it has 2 bits
                                                - Int32.Parse(TreeSettingNode.Attributes["BitsIndex"].Value.Split('-')[0]) + 1) : 2; //get the value 0 form the "1-2"

            //check if we want to sort the values by value. it means to get them form all Values attributes, or just add the used option attribute
            bool sortByValue = ((TreeSettingNode.Attributes["SortByValue"]?.Value.ToLower() ?? "true") == "true") ? true : false;

            //first we add all the values in the order. later, we add them to the combobox based on sort type
            List<ComboBoxItem> ordered_ComboboxItems = new List<ComboBoxItem>();

            // The loop runs once per possible bit value of the field. BitsIndex "a-b" gives
            // 2^(b-a+1) entries, so "3-5" gives 2^3 = 8 and "1-2" gives 2^2 = 4. Without a dash
            // the field counts as one bit and gets 2 entries. ValueN attributes at or above that
            // count are never read.
            for (int i = 0; i < numberOfValues; i++)
            {
                //get the value(name) that we need to display
                string item = TreeSettingNode.Attributes["Value" + i.ToString()]?.Value ?? "empty";

                //create a new ComboBox Item
                ComboBoxItem newCombobBoxItem = new ComboBoxItem();
                newCombobBoxItem.ToolTip  = ToolTipString;
                newCombobBoxItem.Content = item;
                // Every index gets an item, including the "empty" placeholders, so list position i
                // always equals bit value i. The TreeRadioOptions[i] binding and the lookup by
                // number in the attribute-order branch both rely on this. That is why items are
                // bound here, before any reordering.
                ordered_ComboboxItems.Add(newCombobBoxItem);

                //Bind the combobox with properties
                if (IsMultipleNodes == false) //even for list based one at the moment only one control, we should mark it as TreeListBox even that for multi lists it includes the plus/minus buttons as well
                {
                    // The cache is tried first. On a miss, the byte at the parent's Address is
                    // searched by node name. If neither finds a property, the item is still added
                    // to the list but stays unbound.
                    if (ByteDictionary._propertyCache.TryGetValue(TreeSettingNode, out PropertyModel whichProperty))
                    {
                        if ((string.IsNullOrEmpty(item) == false) && (item != "empty"))//do not add the empty ones in the combobox
                        {
                            //we don't have the Byte yet so we just add to add to the property node and the tree will be bind latter
                            CommonFunctions.BindData(whichProperty, newCombobBoxItem, String.Format("TreeRadioOptions[{0}]", i), ComboBoxItem.IsSelectedProperty);
                            whichProperty.UIControlUsed_PopUp = newPopUpComboBox;
                        }
                    }
                    else
                    {
                        foreach (PropertyModel item1 in ByteDictionary.GetByte(TreeSettingNode.ParentNode.Attributes["Address"].Value).Properties)
                        {
                            if (item1.Name == TreeSettingNode.Name)
                            {
                                if ((string.IsNullOrEmpty(item) == false) && (item != "empty"))//do not add the empty ones in the combobox
                                {
                                    //bind the properties with the combobox
                                    CommonFunctions.BindData(item1, newCombobBoxItem, String.Format("TreeRadioOptions[{0}]", i), ComboBoxItem.IsSelectedProperty);
                                    item1.UIControlUsed_PopUp = newPopUpComboBox;
                                }
                                // Stops at the first property with this name, so only that one is
                                // bound even if the byte holds others with the same name.
                                break;
                            }
                        }
                    }
                }
            }

            //add them to the combobox in order
            if (sortByValue == true)
            {
                // The default order is by bit value. SortByValue is compared case-insensitively
                // and counts as true when it is absent. Any other text selects the attribute-order
                // branch.
                foreach (ComboBoxItem item in ordered_ComboboxItems)
                {
                    if ((string.IsNullOrEmpty(item.Content?.ToString()) == false) && (item.Content.ToString() != "empty"))//do not add the empty ones in the combobox
                    {
                        newPopUpComboBox.ComboBox.Items.Add(item);
                    }
                }
            }
            else //get " */Value*"/ to add only one option per each property index.
            {
                //we can use the attribute collection to add them to the combobox
                foreach (XmlAttribute item in TreeSettingNode.Attributes)
                {
                    // Only attributes named Value followed by a parsable integer take part; a bare
                    // "Value" leaves an empty suffix and is skipped. Items appear in the order the
                    // attributes are written in the XML, so Value2 written before Value0 is listed
                    // first. Each item still keeps its binding to its own bit value.
                    if ((item.Name.StartsWith("Value")) && (Int32.TryParse(item.Name.Substring("Value".Length), out int number)))
                    {
                        if ((number < ordered_ComboboxItems.Count()) && (string.IsNullOrEmpty(item.Value) == false) && (item.Value != "empty"))//do not add the empty ones in the combobox
                        {
                            newPopUpComboBox.ComboBox.Items.Add(ordered_ComboboxItems[number]);
                        }
                    }
                }
            }

            //if it's Multiple nodes, we need to create the Pop-up View page once byte ot byte
            if (IsMultipleNodes == true)
            {
                //Add the selected control to the list to update the control when user changes the combox to Check All option
                SelectAllControls.Add(TreeSettingNode.Name, newPopUpComboBox);

                //we need to bind the properties to create event based on them and handle the Check All option
                foreach (XmlNode item4 in TreeNodesMult)
                {
                    // Entries are processed in order, so nodes before a null entry have already
                    // had their keys changed when this throws.
                    if (item4 == null)
                    {
                        //somethings is wrong. In the PopUpSettings.xml we have looking for a byte index that does not exist in the tab index
                        throw new Exception(PropertyPath + " cannot be found in the tree to add to " + TabNode.Name + " for the pop-up settings");
                    }

                    //find the properties in that node
                    if (ByteDictionary._propertyCache.TryGetValue(item4, out PropertyModel cachedProperty))
                    {
                        // Each node here must already have a PopUpComboBox as its pop-up control.
                        // Otherwise the as-cast on the next line yields null and the KeyToUpdate
                        // assignment throws.
                        cachedProperty.KeyOfControlToUpdate = TreeSettingNode.Name;//if there is subscribe message for this combobox, the key will change to true futher
                        (cachedProperty.UIControlUsed_PopUp as PopUpComboBox).KeyToUpdate = TreeSettingNode.Name;//if that node already used in the popup page, we need to update also the key there
                        // Tag is compared case-insensitively, and a missing Tag never matches. In
                        // multi mode the binding is made only inside this loop. With an empty
                        // TreeNodesMult, or when no property matches, the control keeps its
                        // default visibility.
                        if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                        {
                            CommonFunctions.BindData(treeModel, newPopUpComboBox, "IsEngineeringVisibility", UIElement.VisibilityProperty);
                        }
                    }
                    else
                    {
                        foreach (PropertyModel item1 in ByteDictionary.GetByte(item4.ParentNode.Attributes["Address"].Value).Properties)
                        {
                            if (item1.Name == item4.Name)
                            {
                                item1.KeyOfControlToUpdate = TreeSettingNode.Name;//if there is subscribe message for this combobox, the key will change to true futher
                                (item1.UIControlUsed_PopUp as PopUpComboBox).KeyToUpdate = TreeSettingNode.Name;//if that node already used in the popup page, we need to update also the key there
                                                                                                                //if in the SettingsXML the attribute used is marked as engineering, we need to add the Visibility prioperty so it will be displayed only when the engineering view is chosen
                                if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                                {
                                    CommonFunctions.BindData(treeModel, newPopUpComboBox, "IsEngineeringVisibility", UIElement.VisibilityProperty);
                                }
                                break;
                            }
                        }
                    }
                }

                //add the control to the array to define the events on the MessageSetting xml to interpred how to send the messages
                treeModel.MultipleSettingsControls.Add(new MultipleSettingsControl()
                {
                    control = newPopUpComboBox,
                    DependantPropertyPath = SettingNode.Attributes["DependantProperty"]?.Value,
                    DependantPropertyValue = SettingNode.Attributes["DependantPropertyValueToActivate"]?.Value
                });

                //not to change the original GetByte in the GenerateSendMessage to check the Enable List value, we handle it on the UI side. If the pop-up node of the Combining changes, we handle the UI behaviour.
                newPopUpComboBox.ComboBox.SelectionChanged += SharedComboBox_SelectionChanged;

                //change the header fore color to red, so the user knows the message will be subscribed
                newPopUpComboBox.ComboText.Foreground = Brushes.Red;
            }
            else
            {
                //bind the properties
                if (ByteDictionary._propertyCache.TryGetValue(TreeSettingNode, out PropertyModel cachedProperty))
                {
                    // This sets the pop-up control even when every item was an "empty"
                    // placeholder, so that none of the loop bindings above assigned it.
                    cachedProperty.UIControlUsed_PopUp = newPopUpComboBox;
                    if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                    {
                        CommonFunctions.BindData(treeModel, newPopUpComboBox, "IsEngineeringVisibility", UIElement.VisibilityProperty);
                    }
                }
                else
                {
                    foreach (PropertyModel item5 in ByteDictionary.GetByte(TreeSettingNode.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (item5.Name == TreeSettingNode.Name)
                        {
                            item5.UIControlUsed_PopUp = newPopUpComboBox;
                            if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                            {
                                CommonFunctions.BindData(treeModel, newPopUpComboBox, "IsEngineeringVisibility", UIElement.VisibilityProperty);
                            }
                            break;
                        }
                    }
                }
                // Single-node controls get a different SelectionChanged handler from the one
                // attached to multi-node controls above.
                newPopUpComboBox.ComboBox.SelectionChanged += LinkedComboBox_SelectionChanged;
            }
        }

        /// <summary>
        /// Builds a combo box for a multi-byte property whose choices are listed in the
        /// comma-separated Options and Values attributes, not in ValueN attributes. Every option is
        /// shown, with no empty filtering and no reordering.
        /// </summary>
        public void HandleMultiByteProperty_0_Combobox_PopUp(XmlNode TreeSettingNode, XmlNode PopUpSettingNode, XmlNode TabNode, List<XmlNode> TreeNodesMult, BlockView newBlock, int StackCounter, bool IsVertical, bool IsMultipleNodes)
        {
            string ToolTipString = TreeSettingNode.Attributes["Tooltip"]?.Value;
            string HeaderName = TreeSettingNode.Attributes["Name"]?.Value;
            string PropertyPath = PopUpSettingNode.Attributes["Path"].Value;
            // Read up front, so a parent without Address throws in both modes, although only the
            // single-node path uses it.
            string Address = TreeSettingNode.ParentNode.Attributes["Address"].Value;

            //for this one, convert index always starts from 1 and there is only 1 bit. so we don't need to do any calculation using bit index
            string[] options = TreeSettingNode.Attributes["Options"].Value.Split(',');
            // The item count comes from Values, not Options, and options[i] is indexed by it.
            // Options therefore needs at least as many entries: Values "0,1,2" with Options
            // "Off,On" throws at i = 2.
            int numberOfValues = TreeSettingNode.Attributes["Values"].Value.Split(',').Length;

            //create a new combo box to add on the pop_up page
            PopUpComboBox newPopUpComboBox = new PopUpComboBox();
            newPopUpComboBox.Properties = PropertyPath;
            newPopUpComboBox.ComboStack.ToolTip = ToolTipString;
            newPopUpComboBox.ComboText.ToolTip = ToolTipString;
            // Name is optional here. If it is missing, the header becomes just ":".
            newPopUpComboBox.ComboText.Text = HeaderName + ":";
            ApplyTitleFromSetting(PopUpSettingNode, newPopUpComboBox.ComboText);
            newBlock.SettingsGrid.Children.Add(newPopUpComboBox);

            // Unlike HandleComboBox_PopUp, the engineering binding is made once here, for single
            // and multi mode alike.
            if ((TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering"))
            {
                //add the visibility binder for the new combobox
                CommonFunctions.BindData(treeModel, newPopUpComboBox, "IsEngineeringVisibility", UIElement.VisibilityProperty);
            }

            //check if it needs to be added to the first column(horizonatl settings) or second column(vertical settings)
            SetGridPosition(newPopUpComboBox, StackCounter, IsVertical);

            for (int i = 0; i < numberOfValues; i++)
            {
                //create a new ComboBox Item
                ComboBoxItem newCombobBoxItem = new ComboBoxItem();
                newCombobBoxItem.ToolTip = ToolTipString;
                newCombobBoxItem.Content = options[i];
                newPopUpComboBox.ComboBox.Items.Add(newCombobBoxItem);

                //Bind the combobox with properties
                if (IsMultipleNodes == false) //even for list based one at the moment only one control, we should mark it as TreeListBox even that for multi lists it includes the plus/minus buttons as well
                {
                    // This path goes straight to the byte at Address. The cache is consulted only
                    // later, when the pop-up control is stored.
                    foreach (PropertyModel item1 in ByteDictionary.GetByte(Address).Properties)
                    {
                        if (item1.Name == TreeSettingNode.Name)
                        {
                            //bind the properties with the combobox
                            CommonFunctions.BindData(item1, newCombobBoxItem, String.Format("TreeRadioOptions[{0}]", i), ComboBoxItem.IsSelectedProperty);
                            item1.UIControlUsed_PopUp = newPopUpComboBox;
                            break;
                        }
                    }
                }
            }

            //if it's Multiple nodes, we need to create the Pop-up View page once byte ot byte
            if (IsMultipleNodes == true)
            {
                //Add the selected control to the list to update the control when user changes the combox to Check All option
                SelectAllControls.Add(TreeSettingNode.Name, newPopUpComboBox);
                
                //we need to bind the properties to create event based on them and handle the Check All option
                foreach (XmlNode item4 in TreeNodesMult)
                {
                    if (item4 == null)
                    {
                        //somethings is wrong. In the PopUpSettings.xml we have looking for a byte index that does not exist in the tab index
                        throw new Exception(PropertyPath + " cannot be found in the tree to add to " + TabNode.Name + " for the pop-up settings");
                    }

                    //find the properties in that node
                    if (ByteDictionary._propertyCache.TryGetValue(item4, out PropertyModel cachedProperty))
                    {
                        // Same precondition as in HandleComboBox_PopUp: the node's pop-up control
                        // must already be a PopUpComboBox, or the next line throws.
                        cachedProperty.KeyOfControlToUpdate = TreeSettingNode.Name;//if there is subscribe message for this combobox, the key will change to true futher
                        (cachedProperty.UIControlUsed_PopUp as PopUpComboBox).KeyToUpdate = TreeSettingNode.Name;//if that node already used in the popup page, we need to update also the key there
                    }
                    else
                    {
                        foreach (PropertyModel item1 in ByteDictionary.GetByte(item4.ParentNode.Attributes["Address"].Value).Properties)
                        {
                            if (item1.Name == item4.Name)
                            {
                                item1.KeyOfControlToUpdate = TreeSettingNode.Name;//if there is subscribe message for this combobox, the key will change to true futher
                                (item1.UIControlUsed_PopUp as PopUpComboBox).KeyToUpdate = TreeSettingNode.Name;//if that node already used in the popup page, we need to update also the key there
                                break;
                            }
                        }
                    }
                }

                //add the control to the array to define the events on the MessageSetting xml to interpred how to send the messages
                treeModel.MultipleSettingsControls.Add(
                    new MultipleSettingsControl() {
                        control = newPopUpComboBox,
                        DependantPropertyPath = PopUpSettingNode.Attributes["DependantProperty"]?.Value,
                        DependantPropertyValue = PopUpSettingNode.Attributes["DependantPropertyValueToActivate"]?.Value });

                //not to change the original GetByte in the GenerateSendMessage to check the Enable List value, we handle it on the UI side. If the pop-up node of the Combining changes, we handle the UI behaviour.
                newPopUpComboBox.ComboBox.SelectionChanged += SharedComboBox_SelectionChanged;

                //change the header fore color to red, so the user knows the message will be subscribed
                newPopUpComboBox.ComboText.Foreground = Brushes.Red;
            }
            else
            {
                //bind the properties
                if (ByteDictionary._propertyCache.TryGetValue(TreeSettingNode, out PropertyModel cachedProperty))
                {
                    cachedProperty.UIControlUsed_PopUp = newPopUpComboBox;
                }
                else
                {
                    foreach (PropertyModel item1 in ByteDictionary.GetByte(Address).Properties)
                    {
                        if (item1.Name == TreeSettingNode.Name)
                        {
                            item1.UIControlUsed_PopUp = newPopUpComboBox;
                            break;
                        }
                    }
                }
                newPopUpComboBox.ComboBox.SelectionChanged += LinkedComboBox_SelectionChanged;
            }
        }

        /// <summary>
        /// Builds a pop-up slider. Its range and tooltip are copied at the end from the tree
        /// control of the matched property, so that control must be a TreeSliderWithoutConversion.
        /// Otherwise the as-cast yields null and the copy throws.
        /// </summary>
        public void HandleSlider_PopUp(XmlNode TreeSettingNode, XmlNode PopUpSettingNode, XmlNode TabNode, List<XmlNode> TreeNodesMult, BlockView newBlock, int StackCounter, bool IsVertical, bool IsMultipleNodes)
        {
            PopUpSlider newPopUpSlider = new PopUpSlider();
            // The Title takes precedence. Name is read only when the title leaves the header
            // empty, so Name is required only then.
            ApplyTitleFromSetting(PopUpSettingNode, newPopUpSlider.Header);
            if (string.IsNullOrEmpty(newPopUpSlider.Header.Text))
            {
                //it must be hading the tree Name if we don't have the new Title attribute
                newPopUpSlider.Header.Text = TreeSettingNode.Attributes["Name"].Value;
            }
            newPopUpSlider.Properties = PopUpSettingNode.Attributes["Path"].Value;
            newBlock.SettingsGrid.Children.Add(newPopUpSlider);
            SetGridPosition(newPopUpSlider, StackCounter, IsVertical);

            if ((TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering"))
            {
                //add the visibility binder for the new combobox
                CommonFunctions.BindData(treeModel, newPopUpSlider, "IsEngineeringVisibility", UIElement.VisibilityProperty);
            }

            //find the property,
            //no need for the Bit index, because by pass to byte all is the same
            PropertyModel property = null;
            // In multi mode the slider value is not bound to any property. It reaches the nodes
            // only through the ValueChanged handler attached below.
            if (IsMultipleNodes == true)
            {
                //Add the selected control to the list to update the control when user changes the combox to Check All option
                SelectAllControls.Add(TreeSettingNode.Name, newPopUpSlider);

                //we need to bind the properties to create event based on them and handle the Check All option
                foreach (XmlNode item4 in TreeNodesMult)
                {
                    if (item4 == null)
                    {
                        //somethings is wrong. In the PopUpSettings.xml we have looking for a byte index that does not exist in the tab index
                        throw new Exception(PopUpSettingNode.Attributes["Path"].Value + " can not be found in the tree to add to " + TabNode.Name + " for the pop-up settings");
                    }

                    //find the properties in that node
                    foreach (PropertyModel item1 in ByteDictionary.GetByte(item4.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (item1.Name == item4.Name)
                        {
                            item1.KeyOfControlToUpdate = TreeSettingNode.Name;
                            // Nodes whose pop-up control is not a PopUpSlider keep their old
                            // KeyToUpdate. Only KeyOfControlToUpdate changes for them.
                            if (item1.UIControlUsed_PopUp is PopUpSlider)
                            {
                                //if that node already used in the popup page, we need to update also the key there
                                (item1.UIControlUsed_PopUp as PopUpSlider).KeyToUpdate = TreeSettingNode.Name;
                            }

                            // Overwritten for every node, so the range and tooltip copied at the
                            // end come from the last node in TreeNodesMult that matched. If none
                            // matched, property stays null and those copies throw.
                            property = item1;
                            break;
                        }
                    }
                }

                //add the control to the array to define the events on the MessageSetting xml to interpred how to send the messages
                treeModel.MultipleSettingsControls.Add(
                    new MultipleSettingsControl()
                    {
                        control = newPopUpSlider,
                        DependantPropertyPath = PopUpSettingNode.Attributes["DependantProperty"]?.Value,
                        DependantPropertyValue = PopUpSettingNode.Attributes["DependantPropertyValueToActivate"]?.Value
                    });

                //not to change the original GetByte in the GenerateSendMessage to check the Enable List value, we handle it on the UI side. If the pop-up node of the Combining changes, we handle the UI behaviour.
                newPopUpSlider.TreeSlider.ValueChanged += SharedSlider_ValueChanged;

                //change the header fore color to red, so the user knows the message will be subscribed
                newPopUpSlider.Header.Foreground = Brushes.Red;
            }
            else
            {
                // Bound through the "TreeSlider" path on the property, the same path the number
                // inputs below bind to.
                if (ByteDictionary._propertyCache.TryGetValue(TreeSettingNode, out PropertyModel cachedProperty))
                {
                    CommonFunctions.BindData(cachedProperty, newPopUpSlider.TreeSlider, "TreeSlider", System.Windows.Controls.Primitives.RangeBase.ValueProperty);
                    cachedProperty.UIControlUsed_PopUp = newPopUpSlider;
                    property = cachedProperty;
                }
                else
                {
                    foreach (PropertyModel item1 in ByteDictionary.GetByte(TreeSettingNode.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (item1.Name == TreeSettingNode.Name)
                        {
                            //bind the properties
                            CommonFunctions.BindData(item1, newPopUpSlider.TreeSlider, "TreeSlider", System.Windows.Controls.Primitives.RangeBase.ValueProperty);
                            item1.UIControlUsed_PopUp = newPopUpSlider;
                            property = item1;
                            break; //we are going properties[0] so we can stop if we are going for bit index one!
                        }
                    }
                }
                //not to change the original GetByte in the GenerateSendMessage to check the Enable List value, we handle it on the UI side. If the pop-up node of the Combining changes, we handle the UI behaviour.
                newPopUpSlider.TreeSlider.ValueChanged += LinkedSlider_ValueChanged;
            }

            //add setting from treeSetting, as the pop_up properties are not used directly
            newPopUpSlider.SliderMax = (property.UIControlUsed_Tree as TreeSliderWithoutConversion).SliderMax;
            newPopUpSlider.SliderMin = (property.UIControlUsed_Tree as TreeSliderWithoutConversion).SliderMin;
            newPopUpSlider.ToolTip = (property.UIControlUsed_Tree as TreeSliderWithoutConversion).ToolTip;
        }

        /// <summary>
        /// Builds a pop-up number input that can be shown as hex. As with the slider, Maximum,
        /// Minimum and tooltip are copied at the end from the property's tree control. That control
        /// must be a TreeHexIntInput, and a property must have been found, or the copy throws.
        /// </summary>
        public void HandleHexIntInput_PopUp(XmlNode TreeSettingNode, XmlNode SettingNode, XmlNode TabNode, List<XmlNode> TreeNodesMult, BlockView newBlock, int StackCounter, bool IsVertical, bool IsMultipleNodes)
        {
            PopUpHexIntInput popupHex = new PopUpHexIntInput();
            ApplyTitleFromSetting(SettingNode, popupHex.Description);
            if (string.IsNullOrEmpty(popupHex.Description.Text))
            {
                //it must be hading the tree Name if we don't have the new Title attribute
                popupHex.Description.Text = TreeSettingNode.Attributes["Name"].Value;
            }
            popupHex.Properties = SettingNode.Attributes["Path"].Value;

            // DefaultDisplay is compared case-insensitively. Any other value, or none, keeps the
            // decimal input visible.
            if (TreeSettingNode.Attributes["DefaultDisplay"]?.Value.ToLower() == "hex")
            {
                // The clamp uses the limits the control holds at this point. The tree-derived
                // Maximum and Minimum are copied only at the end of the method. For example, a
                // Maximum of 255 turns a value of 300 into 255 before the hex panel takes over.
                popupHex.TreeUpDownInt.Value = ((popupHex.TreeUpDownInt.Value > popupHex.Maximum) ? popupHex.Maximum : popupHex.TreeUpDownInt.Value);           //this has to be done,   because when we change the real hex number stuff into the decimal and if the set limit of the hex is
                popupHex.TreeUpDownInt.Value = ((popupHex.TreeUpDownInt.Value < popupHex.Minimum) ? popupHex.Minimum : popupHex.TreeUpDownInt.Value);           //bigger than the actual range difference of the decimal value between Maximum and Minimum, using converted then exceeds that limit

                //change the display if it needs to be hex value as it's bind to decimal, when we click the "Show Set Values" Button, hex value will change the tree to the value that set DefaultValue.
                popupHex.TreeUpDownInt.Visibility = Visibility.Collapsed;
                // The decimal up-down stays the bound element even while collapsed. The hex panel
                // only changes what is displayed.
                popupHex.TreeHexInputPanel.Visibility = Visibility.Visible;
                popupHex.UnitType.Text = "hex:";
            }

            newBlock.SettingsGrid.Children.Add(popupHex);

            //if its Vertical, we need to adjust the position
            if (SettingNode.Attributes["Orientation"]?.Value.ToLower() == "vertical")
            {
                // The Orientation attribute only rearranges the inner layout: both inputs move to
                // a new second row and the second column is dropped. MainGrid must therefore start
                // with at least two columns, or RemoveAt throws. Placement in the block grid is
                // still decided by IsVertical.
                popupHex.MainGrid.RowDefinitions.Add(new RowDefinition());
                popupHex.TreeHexInputPanel.SetValue(Grid.RowProperty, 1);
                popupHex.TreeUpDownInt.SetValue(Grid.RowProperty, 1);
                popupHex.TreeUpDownInt.HorizontalAlignment = HorizontalAlignment.Center;
                popupHex.TreeHexInputPanel.HorizontalAlignment = HorizontalAlignment.Center;
                popupHex.MainGrid.ColumnDefinitions.RemoveAt(1);
            }

            SetGridPosition(popupHex, StackCounter, IsVertical);

            //add the visibility binder for the new input
            CommonFunctions.BindData(treeModel, popupHex, "IsEngineeringVisibility", UIElement.VisibilityProperty);

            //find the property,
            //no need for the Bit index, because by pass to byte all is the same
            PropertyModel property = null;
            if (IsMultipleNodes == true)
            {
                //Add the selected control to the list to update the control when user changes the combox to Check All option
                SelectAllControls.Add(TreeSettingNode.Name, popupHex);

                //we need to bind the properties to create event based on them and handle the Check All option
                foreach (XmlNode item4 in TreeNodesMult)
                {
                    if (item4 == null)
                    {
                        //somethings is wrong. In the PopUpSettings.xml we have looking for a byte index that does not exist in the tab index
                        throw new Exception(SettingNode.Attributes["Path"].Value + " can not be found in the tree to add to " + TabNode.Name + " for the pop-up settings");
                    }

                    //find the properties in that node
                    foreach (PropertyModel item1 in ByteDictionary.GetByte(item4.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        // property is overwritten for each node, so the limits copied at the end
                        // come from the last matching node. It stays null if none matched.
                        if (item1.Name == item4.Name)
                        {
                            item1.KeyOfControlToUpdate = TreeSettingNode.Name;

                            if (item1.UIControlUsed_PopUp is PopUpHexIntInput)
                            {
                                //if that node already used in the popup page, we need to update also the key there
                                (item1.UIControlUsed_PopUp as PopUpHexIntInput).KeyToUpdate = TreeSettingNode.Name;
                            }
                            property = item1;
                            break;
                        }
                    }
                }

                //add the control to the array to define the events on the MessageSetting xml to interpred how to send the messages
                treeModel.MultipleSettingsControls.Add(
                    new MultipleSettingsControl()
                    {
                        control = popupHex,
                        DependantPropertyPath = SettingNode.Attributes["DependantProperty"]?.Value,
                        DependantPropertyValue = SettingNode.Attributes["DependantPropertyValueToActivate"]?.Value
                    });

                //not to change the original GetByte in the GenerateSendMessage to check the Enable List value, we handle it on the UI side. If the pop-up node of the Combining changes, we handle the UI behaviour.
                popupHex.TreeUpDownInt.ValueChanged += SharedHexIntInput_ValueChanged;

                //change the header fore color to red, so the user knows the message will be subscribed
                popupHex.Description.Foreground = Brushes.Red;
            }
            else
            {
                //bind the properties
                foreach (PropertyModel item1 in ByteDictionary.GetByte(TreeSettingNode.ParentNode.Attributes["Address"].Value).Properties)
                {
                    // Single mode searches only the byte at the parent's Address. Unlike
                    // HandleMultiByteProperty_0_HexIntInput_PopUp, there is no cache lookup here.
                    if (item1.Name == TreeSettingNode.Name)
                    {
                        // Binds the nullable int Value of the up-down, whichever panel is visible.
                        CommonFunctions.BindData(item1, popupHex.TreeUpDownInt, "TreeSlider", Xceed.Wpf.Toolkit.Primitives.UpDownBase<Nullable<int>>.ValueProperty);
                        item1.UIControlUsed_PopUp = popupHex;
                        property = item1;
                        break; //we are going properties[0] so we can stop if we are going for bit index one!
                    }
                }
                
                //not to change the original GetByte in the GenerateSendMessage to check the Enable List value, we handle it on the UI side. If the pop-up node of the Combining changes, we handle the UI behaviour.
                popupHex.TreeUpDownInt.ValueChanged += LinkedHexIntInput_ValueChanged;
            }

            //add setting from treeSetting, as the pop_up properties are not used directly
            popupHex.Maximum = (property.UIControlUsed_Tree as TreeHexIntInput).Maximum;
            popupHex.Minimum = (property.UIControlUsed_Tree as TreeHexIntInput).Minimum;
            popupHex.ToolTip = (property.UIControlUsed_Tree as TreeHexIntInput).ToolTip;
        }
        
        /// <summary>
        /// Builds the same input as HandleHexIntInput_PopUp, with two differences. The engineering
        /// binding depends on the Tag attribute, and single mode tries the property cache before
        /// searching the byte. The same rules apply: the tree control must be a TreeHexIntInput,
        /// and the last matching node supplies the limits.
        /// </summary>
        public void HandleMultiByteProperty_0_HexIntInput_PopUp(XmlNode TreeSettingNode, XmlNode SettingNode, XmlNode TabNode, List<XmlNode> TreeNodesMult, BlockView newBlock, int StackCounter, bool IsVertical, bool IsMultipleNodes)
        {
            //it looks fine to use PopUhHexIntInput as TreeHexIntInput are having same usercontrol
            PopUpHexIntInput popupHex = new PopUpHexIntInput();
            ApplyTitleFromSetting(SettingNode, popupHex.Description);
            if (string.IsNullOrEmpty(popupHex.Description.Text))
            {
                //it must be hading the tree Name if we don't have the new Title attribute
                popupHex.Description.Text = TreeSettingNode.Attributes["Name"].Value;
            }
            popupHex.Properties = SettingNode.Attributes["Path"].Value;

            if (TreeSettingNode.Attributes["DefaultDisplay"]?.Value.ToLower() == "hex")
            {
                popupHex.TreeUpDownInt.Value = ((popupHex.TreeUpDownInt.Value > popupHex.Maximum) ? popupHex.Maximum : popupHex.TreeUpDownInt.Value);           //this has to be done,   because when we change the real hex number stuff into the decimal and if the set limit of the hex is
                popupHex.TreeUpDownInt.Value = ((popupHex.TreeUpDownInt.Value < popupHex.Minimum) ? popupHex.Minimum : popupHex.TreeUpDownInt.Value);           //bigger than the actual range difference of the decimal value between Maximum and Minimum, using converted then exceeds that limit

                //change the display if it needs to be hex value as it's bind to decimal, when we click the "Show Set Values" Button, hex value will change the tree to the value that set DefaultValue.
                popupHex.TreeUpDownInt.Visibility = Visibility.Collapsed;
                popupHex.TreeHexInputPanel.Visibility = Visibility.Visible;
                popupHex.UnitType.Text = "hex:";
            }

            newBlock.SettingsGrid.Children.Add(popupHex);

            //if its Vertical, we need to adjust the position
            if (SettingNode.Attributes["Orientation"]?.Value.ToLower() == "vertical")
            {
                popupHex.MainGrid.RowDefinitions.Add(new RowDefinition());
                popupHex.TreeHexInputPanel.SetValue(Grid.RowProperty, 1);
                popupHex.TreeUpDownInt.SetValue(Grid.RowProperty, 1);
                popupHex.TreeUpDownInt.HorizontalAlignment = HorizontalAlignment.Center;
                popupHex.TreeHexInputPanel.HorizontalAlignment = HorizontalAlignment.Center;
                popupHex.MainGrid.ColumnDefinitions.RemoveAt(1);
            }

            SetGridPosition(popupHex, StackCounter, IsVertical);

            // Compared case-insensitively. A missing Tag leaves the input visible in every view.
            if ((TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering"))
            {
                //add the visibility binder for the new input
                CommonFunctions.BindData(treeModel, popupHex, "IsEngineeringVisibility", UIElement.VisibilityProperty);
            }

            //find the property,
            //no need for the Bit index, because by pass to byte all is the same
            PropertyModel property = null;
            if (IsMultipleNodes == true)
            {
                //Add the selected control to the list to update the control when user changes the combox to Check All option
                SelectAllControls.Add(TreeSettingNode.Name, popupHex);

                //we need to bind the properties to create event based on them and handle the Check All option
                foreach (XmlNode item4 in TreeNodesMult)
                {
                    if (item4 == null)
                    {
                        //somethings is wrong. In the PopUpSettings.xml we have looking for a byte index that does not exist in the tab index
                        throw new Exception(SettingNode.Attributes["Path"].Value + " can not be found in the tree to add to " + TabNode.Name + " for the pop-up settings");
                    }

                    //find the properties in that node
                    foreach (PropertyModel item1 in ByteDictionary.GetByte(item4.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        // property is overwritten on each match, so the last matching node in
                        // TreeNodesMult supplies Maximum, Minimum and tooltip.
                        if (item1.Name == item4.Name)
                        {
                            item1.KeyOfControlToUpdate = TreeSettingNode.Name;

                            if (item1.UIControlUsed_PopUp is PopUpHexIntInput)
                            {
                                //if that node already used in the popup page, we need to update also the key there
                                (item1.UIControlUsed_PopUp as PopUpHexIntInput).KeyToUpdate = TreeSettingNode.Name;
                            }
                            property = item1;
                            break;
                        }
                    }
                }

                //add the control to the array to define the events on the MessageSetting xml to interpred how to send the messages
                treeModel.MultipleSettingsControls.Add(
                    new MultipleSettingsControl()
                    {
                        control = popupHex,
                        DependantPropertyPath = SettingNode.Attributes["DependantProperty"]?.Value,
                        DependantPropertyValue = SettingNode.Attributes["DependantPropertyValueToActivate"]?.Value
                    });

                //not to change the original GetByte in the GenerateSendMessage to check the Enable List value, we handle it on the UI side. If the pop-up node of the Combining changes, we handle the UI behaviour.
                popupHex.TreeUpDownInt.ValueChanged += SharedHexIntInput_ValueChanged;

                //change the header fore color to red, so the user knows the message will be subscribed
                popupHex.Description.Foreground = Brushes.Red;
            }
            else
            {
                //bind the properties
                if (ByteDictionary._propertyCache.TryGetValue(TreeSettingNode, out PropertyModel cachedProperty))
                {
                    //bind the properties with the IntUpDown
                    CommonFunctions.BindData(cachedProperty, popupHex.TreeUpDownInt, "TreeSlider", Xceed.Wpf.Toolkit.Primitives.UpDownBase<Nullable<int>>.ValueProperty);
                    cachedProperty.UIControlUsed_PopUp = popupHex;
                    // Setting property here as well as in the fallback search keeps the final copy
                    // of limits valid on both paths.
                    property = cachedProperty;
                }
                else
                {
                    foreach (PropertyModel item1 in ByteDictionary.GetByte(TreeSettingNode.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (item1.Name == TreeSettingNode.Name)
                        {
                            //bind the properties with the IntUpDown
                            CommonFunctions.BindData(item1, popupHex.TreeUpDownInt, "TreeSlider", Xceed.Wpf.Toolkit.Primitives.UpDownBase<Nullable<int>>.ValueProperty);
                            item1.UIControlUsed_PopUp = popupHex;
                            property = item1;
                            break; //we are going properties[0] so we can stop if we are going for bit index one!
                        }
                    }
                }
                //not to change the original GetByte in the GenerateSendMessage to check the Enable List value, we handle it on the UI side. If the pop-up node of the Combining changes, we handle the UI behaviour.
                popupHex.TreeUpDownInt.ValueChanged += LinkedHexIntInput_ValueChanged;
            }

            //add setting from treeSetting, as the pop_up properties are not used directly
            popupHex.Maximum = (property.UIControlUsed_Tree as TreeHexIntInput).Maximum;
            popupHex.Minimum = (property.UIControlUsed_Tree as TreeHexIntInput).Minimum;
            popupHex.ToolTip = (property.UIControlUsed_Tree as TreeHexIntInput).ToolTip;
        }
    }
}
