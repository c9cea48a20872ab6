using CommonModule;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Media;
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using Xceed.Wpf.Toolkit.Primitives;
using TreeSettingsModule.PopUpSettings;

namespace TreeSettingsModule
{
    public partial class TreeSettingsModel : INotifyPropertyChanged
    {    
        /// <summary>
        /// Builds one check box for a bit setting. With IsMultipleNodes false it binds to one
        /// property; with it true it acts as a shared control over every node in TreeNodesMult.
        /// Name and Path must exist on their nodes, since their Value is read without a null check;
        /// a missing Tooltip just leaves no tooltip.
        /// </summary>
        public  void HandleCheckBox_PopUp(XmlNode TreeSettingNode, XmlNode PopUpSettingNode, XmlNode TabNode, List<XmlNode> TreeNodesMult, PopUpSettings.BlockView newBlock, int StackCounter, bool IsVertical, bool IsMultipleNodes)
        {
            PopUpCheckBox TreeCheckBox = new PopUpCheckBox();
            TreeCheckBox.PopUpCheckText.Text = TreeSettingNode.Attributes["Name"].Value;
            TreeCheckBox.PopUpCheckText.ToolTip = TreeSettingNode.Attributes["Tooltip"]?.Value;
            // Runs after the Name text is set, so Name stays as the label unless the helper
            // changes it from the pop-up setting.
            ApplyTitleFromSetting(PopUpSettingNode, TreeCheckBox.PopUpCheckText);
            TreeCheckBox.Properties = PopUpSettingNode.Attributes["Path"].Value;
            newBlock.SettingsGrid.Children.Add(TreeCheckBox);
            SetGridPosition(TreeCheckBox, StackCounter, IsVertical);

            if (IsMultipleNodes)
            {
                // Keyed by the tree setting's element name; the indexer is used here, while the
                // combo box, slider and hex handlers call Add on the same collection.
                SelectAllControls[TreeSettingNode.Name] = TreeCheckBox;
                foreach (XmlNode TreeSetting in TreeNodesMult)
                {
                    // A null entry in TreeNodesMult aborts building the whole block with an
                    // exception naming the pop-up Path and the tab.
                    if (TreeSetting == null)
                    {
                        throw new Exception(PopUpSettingNode.Attributes["Path"].Value + " cannot be found in the tree for " + TabNode.Name);
                    }
                    // Finds the property for this node in the byte at the parent's Address by
                    // matching the element name; only the first match is updated because of the
                    // break below.
                    foreach (var Property in ByteDictionary.GetByte(TreeSetting.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (Property.Name == TreeSetting.Name)
                        {
                            // Points the property at the shared control by key. The as-cast needs
                            // the property's UIControlUsed_PopUp to already hold a PopUpCheckBox,
                            // otherwise it yields null and setting KeyToUpdate throws.
                            Property.KeyOfControlToUpdate = TreeSettingNode.Name;
                            (Property.UIControlUsed_PopUp as PopUpSettings.PopUpCheckBox).KeyToUpdate = TreeSettingNode.Name;
                            // The Tag test is case-insensitive; a missing Tag yields null and
                            // never matches. Here it runs once per matched node, so if no node in
                            // TreeNodesMult matches, the shared control gets no visibility
                            // binding.
                            if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                            {
                                CommonFunctions.BindData(treeModel, TreeCheckBox, "IsEngineeringVisibility", System.Windows.UIElement.VisibilityProperty);

                            }
                            break;
                        }
                    }
                }
                // Records the shared control with its optional dependency: the DependantProperty
                // path and the value that activates it, both null when the attributes are absent.
                treeModel.MultipleSettingsControls.Add(new MultipleSettingsControl()
                {
                    control = TreeCheckBox,
                    DependantPropertyPath = PopUpSettingNode.Attributes["DependantProperty"]?.Value,
                    DependantPropertyValue = PopUpSettingNode.Attributes["DependantPropertyValueToActivate"]?.Value
                });


                // The shared check box has no data binding; clicks go to PopUpCheck_Click, and its
                // label is drawn in red as for every multi-node control in this file.
                TreeCheckBox.PopUpCheck.Click += PopUpCheck_Click;
                TreeCheckBox.PopUpCheckText.Foreground = Brushes.Red;

            }
            else
            {
                // Single-node mode looks the property up the same way; if none matches, the check
                // box stays unbound but still gets the click handler below.
                var TreeProperty = ByteDictionary.GetByte(TreeSettingNode.ParentNode.Attributes["Address"].Value).Properties.FirstOrDefault(p => (p.Name == TreeSettingNode.Name));
                if (TreeProperty != null)
                {
                    // IsChecked follows the property's TreeCheck and IsEnabled its IsEnabled, and
                    // the property keeps this control in UIControlUsed_PopUp, which a later
                    // multi-node call reads.
                    CommonFunctions.BindData(TreeProperty, TreeCheckBox.PopUpCheck, "TreeCheck", ToggleButton.IsCheckedProperty);
                    CommonFunctions.BindData(TreeProperty, TreeCheckBox.PopUpCheck, "IsEnabled", System.Windows.UIElement.IsEnabledProperty);                    
                    TreeProperty.UIControlUsed_PopUp = TreeCheckBox;
                    if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                    {
                        CommonFunctions.BindData(treeModel, TreeCheckBox, "IsEngineeringVisibility", System.Windows.UIElement.VisibilityProperty);

                    }

                }
            }
            // Single-node check boxes get PopUpCheck_Click1 and multi-node ones PopUpCheck_Click,
            // so the two modes never share a click handler.
            if (!IsMultipleNodes)
            {
                TreeCheckBox.PopUpCheck.Click += PopUpCheck_Click1;
            }

        }

        /// <summary>
        /// Builds a labelled stack of radio buttons, one per non-empty ValueN attribute of the tree
        /// setting, in single- or multi-node mode like the check box.
        /// </summary>
        public  void HandleRadio_PopUp(XmlNode TreeSettingNode, XmlNode PopUpSettingNode, XmlNode TabNode, List<XmlNode> TreeNodesMult, PopUpSettings.BlockView newBlock, int StackCounter, bool IsVertical, bool IsMultipleNodes)
        {

            PopUpRadio TreeRadio = new PopUpRadio()
            {
                RadioHeader = { Text = TreeSettingNode.Attributes["Name"].Value },
                RadioStack = { ToolTip = TreeSettingNode.Attributes["Tooltip"]?.Value },
                Properties = PopUpSettingNode.Attributes["Path"].Value
            };
            ApplyTitleFromSetting(PopUpSettingNode, TreeRadio.RadioHeader);
            newBlock.SettingsGrid.Children.Add(TreeRadio);
            SetGridPosition(TreeRadio, StackCounter, IsVertical);

            // The number of candidate indexes comes from the BitsIndex attribute; each index i is
            // tried as the attribute name Value{i}.
            int OptionCount = CalculateOptionCount(TreeSettingNode.Attributes["BitsIndex"].Value);
            for (int i = 0; i < OptionCount; i++)
            {
                // A missing attribute, an empty text or the literal "empty" skips the index, so
                // button positions need not match indexes: Value0="Off" and Value2="On" with no
                // Value1 give two buttons tagged 0 and 2.
                string RadioText = TreeSettingNode.Attributes[string.Format("Value{0}", i)]?.Value;

                if (!string.IsNullOrEmpty(RadioText) && RadioText != "empty")
                {
                    // Tag holds the option index. GroupName joins the element name, the parent
                    // Address and a literal suffix, so the buttons of one setting are mutually
                    // exclusive while other settings' groups stay apart.
                    RadioButton TreeRadioButton = new RadioButton
                    {
                        Tag = i,
                        GroupName = TreeSettingNode.Name + TreeSettingNode.ParentNode.Attributes["Address"].Value+"2",
                        Content = new TextBlock { Text = RadioText, TextWrapping = TextWrapping.Wrap }
                    };

                    TreeRadio.RadioStack.Children.Add(TreeRadioButton);
                    // In single-node mode each button's IsChecked binds to TreeRadioOptions[i],
                    // the entry whose index matches the button's Tag; the property lookup is
                    // repeated for every shown option.
                    if (!IsMultipleNodes)
                    {
                        var TreeProperty = ByteDictionary.GetByte(TreeSettingNode.ParentNode.Attributes["Address"].Value).Properties.FirstOrDefault(p => (p.Name == TreeSettingNode.Name));
                        if (TreeProperty != null)
                        {
                            CommonFunctions.BindData(TreeProperty, TreeRadioButton, string.Format("TreeRadioOptions[{0}]", i), ToggleButton.IsCheckedProperty);
                            TreeProperty.UIControlUsed_PopUp = TreeRadio;
                        }
                    }

                }
            }
            if (IsMultipleNodes)
            {
                // Same keyed registration as in the check box handler, using the indexer.
                SelectAllControls[TreeSettingNode.Name] = TreeRadio;
                foreach (XmlNode TreeSetting in TreeNodesMult)
                {
                    if (TreeSetting == null)
                    {
                        throw new Exception(PopUpSettingNode.Attributes["Path"].Value + " cannot be found in the tree for " + TabNode.Name);
                    }
                    // As with the check box, KeyToUpdate is set through an as-cast, so each listed
                    // property must already have a PopUpRadio in UIControlUsed_PopUp.
                    foreach (var Property in ByteDictionary.GetByte(TreeSetting.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (Property.Name == TreeSetting.Name)
                        {
                            Property.KeyOfControlToUpdate = TreeSettingNode.Name;
                            (Property.UIControlUsed_PopUp as PopUpSettings.PopUpRadio).KeyToUpdate = TreeSettingNode.Name;
                            if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                            {
                                CommonFunctions.BindData(treeModel, TreeRadio, "IsEngineeringVisibility", System.Windows.UIElement.VisibilityProperty);

                            }
                            break;
                        }
                    }
                }
                treeModel.MultipleSettingsControls.Add(new MultipleSettingsControl()
                {
                    control = TreeRadio,
                    DependantPropertyPath = PopUpSettingNode.Attributes["DependantProperty"]?.Value,
                    DependantPropertyValue = PopUpSettingNode.Attributes["DependantPropertyValueToActivate"]?.Value
                });
                // Radio changes are picked up through the release of a click on the whole stack,
                // handled or not, after the button is checked, and not through the individual buttons.
                TreeRadio.RadioStack.AddHandler(UIElement.MouseLeftButtonUpEvent, new System.Windows.Input.MouseButtonEventHandler(RadioStack_MouseDown), true);
                // The multi-node buttons are left without bindings, and the header turns red.
                TreeRadio.RadioHeader.Foreground = Brushes.Red;
            }
            else
            {
                // Single-node mode gives the property this radio group as its pop-up control; the
                // engineering visibility binding is made only when the property exists.
                var TreeProperty = ByteDictionary.GetByte(TreeSettingNode.ParentNode.Attributes["Address"].Value).Properties.FirstOrDefault(p => (p.Name == TreeSettingNode.Name));
                if (TreeProperty != null)
                {
                    TreeProperty.UIControlUsed_PopUp = TreeRadio;
                    if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                    {
                        CommonFunctions.BindData(treeModel, TreeRadio, "IsEngineeringVisibility", System.Windows.UIElement.VisibilityProperty);

                    }
                }

                // Same stack-level mouse-up hook with handledEventsToo set to true, routed to
                // RadioStack_MouseDown1 for the single-node case.
                TreeRadio.RadioStack.AddHandler(UIElement.MouseLeftButtonUpEvent, new System.Windows.Input.MouseButtonEventHandler(RadioStack_MouseDown1), true);
            }


        }
        /// <summary>
        /// Builds a combo box for a bit-field setting, with one candidate item per possible value
        /// of its bits.
        /// </summary>
        public  void HandleComboBox_PopUp(XmlNode TreeSettingNode, XmlNode SettingNode, XmlNode TabNode, List<XmlNode> TreeNodesMult, PopUpSettings.BlockView newBlock, int StackCounter, bool IsVertical, bool IsMultipleNodes)
        {
            //Handle combobox
            string Tooltip = TreeSettingNode.Attributes["Tooltip"]?.Value;
            string Name = TreeSettingNode.Attributes["Name"].Value;
            string Path = SettingNode.Attributes["Path"].Value;
            PopUpComboBox TreeCombobox = new PopUpComboBox()
            {
                Properties = Path,
            };

            // The tooltip goes on both the stack and the label, and later on each item too.
            TreeCombobox.ComboStack.ToolTip = Tooltip;
            TreeCombobox.ComboText.ToolTip = Tooltip;
            // A colon is appended to the Name before the title helper runs.
            TreeCombobox.ComboText.Text = Name + ":";
            ApplyTitleFromSetting(SettingNode, TreeCombobox.ComboText);
            newBlock.SettingsGrid.Children.Add(TreeCombobox);
            SetGridPosition(TreeCombobox, StackCounter, IsVertical);

            // BitsIndex "a-b" is a bit range giving 2^(b-a+1) values; any other form counts as one
            // bit and gives 2. For "2-4" that is 2^3 = 8 items; for "4-2" the exponent is -1,
            // Math.Pow returns 0.5 and the cast yields 0, so no items are made.
            int OptionCount = TreeSettingNode.Attributes["BitsIndex"].Value.Contains("-") == true ? (int)Math.Pow(2, (int.Parse(TreeSettingNode.Attributes["BitsIndex"].Value.Split(new char[] { '-' })[1]) - int.Parse(TreeSettingNode.Attributes["BitsIndex"].Value.Split(new char[] { '-' })[0]) + 1)) : 2;
            // Sorting by value is the default: only a SortByValue attribute whose text is not
            // "true" in any case switches to attribute order.
            bool SortbyValue = (TreeSettingNode.Attributes["SortByValue"]?.Value.ToLower() ?? "true") == "true";
            List<ComboBoxItem> TreeComboBoxItems = new List<ComboBoxItem>();
            for (int i = 0; i < OptionCount; i++)
            {
                // Every index gets an item, with "empty" as content when ValueN is missing, so
                // TreeComboBoxItems[i] always stands for value i even though empty items are never
                // shown.
                string TreeItem = TreeSettingNode.Attributes["Value" + i.ToString()]?.Value ?? "empty";
                ComboBoxItem TreeComboBoxItem = new ComboBoxItem()
                {
                    Content = TreeItem,
                    ToolTip = Tooltip
                };
                TreeComboBoxItems.Add(TreeComboBoxItem); // Store all items for later population


                // In single-node mode only items with real text bind IsSelected to
                // TreeRadioOptions[i]; the property lookup is repeated for each index.
                if (!IsMultipleNodes)
                {
                    foreach (var Property in ByteDictionary.GetByte(TreeSettingNode.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (Property.Name == TreeSettingNode.Name)
                        {
                            if (!string.IsNullOrEmpty(TreeItem) && TreeItem != "empty")
                            {
                                CommonFunctions.BindData(Property, TreeComboBoxItem, string.Format("TreeRadioOptions[{0}]", i), ListBoxItem.IsSelectedProperty);
                                Property.UIControlUsed_PopUp = TreeCombobox;

                            }
                            break;
                        }
                    }

                }
            }
            
            // Value order: items are added in index order, skipping empty and "empty" ones.
            if (SortbyValue)
            {
                foreach (var item in TreeComboBoxItems)
                {
                    if (!string.IsNullOrEmpty(item.Content?.ToString()) && item.Content.ToString() != "empty")
                    {
                        TreeCombobox.ComboBox.Items.Add(item);
                    }
                }
            }
            else
            {
                // Attribute order: items follow the order in which ValueN attributes are written
                // in the XML. Names whose suffix is not an integer, such as Values, and indexes at
                // or past the item count are skipped; with Value3 written before Value0 the list
                // shows item 3 first.
                foreach (var attribute in TreeSettingNode.Attributes.OfType<XmlAttribute>())
                {
                    if (attribute.Name.StartsWith("Value") && int.TryParse(attribute.Name.Substring(5), out int valueIndex))
                    {
                        if (valueIndex < TreeComboBoxItems.Count && !string.IsNullOrEmpty(attribute.Value) && attribute.Value != "empty")
                        {
                            TreeCombobox.ComboBox.Items.Add(TreeComboBoxItems[valueIndex]);
                        }
                    }
                }
            }


            if (IsMultipleNodes)
            {
                // Unlike the check box and radio handlers, registration here uses Add.
                SelectAllControls.Add(TreeSettingNode.Name, TreeCombobox);
                foreach (XmlNode TreeSetting in TreeNodesMult)
                {

                    if (TreeSetting == null)
                    {
                        throw new Exception(Path + " cannot be found in the tree to add to " + TabNode.Name + " for the pop-up settings");
                    }
                    // Each listed property must already hold a PopUpComboBox in
                    // UIControlUsed_PopUp for the as-cast to set KeyToUpdate.
                    foreach (var Property in ByteDictionary.GetByte(TreeSetting.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (Property.Name == TreeSetting.Name)
                        {
                            Property.KeyOfControlToUpdate = TreeSettingNode.Name;
                            (Property.UIControlUsed_PopUp as PopUpSettings.PopUpComboBox).KeyToUpdate = TreeSettingNode.Name;
                            if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                            {
                                CommonFunctions.BindData(treeModel, TreeCombobox, "IsEngineeringVisibility", System.Windows.UIElement.VisibilityProperty);

                            }
                            break;
                        }
                    }
                }
                treeModel.MultipleSettingsControls.Add(new MultipleSettingsControl()
                {
                    control = TreeCombobox,
                    DependantPropertyPath = SettingNode.Attributes["DependantProperty"]?.Value,
                    DependantPropertyValue = SettingNode.Attributes["DependantPropertyValueToActivate"]?.Value
                });
                // Multi-node selection changes go to ComboBox_SelectionChanged; single-node ones
                // go to ComboBox_SelectionChanged1 further down.
                TreeCombobox.ComboBox.SelectionChanged += ComboBox_SelectionChanged;
                TreeCombobox.ComboText.Foreground = Brushes.Red;

            }
            else
            {
                // Single-node mode records the combo box on the matching property and adds the
                // engineering visibility binding; nothing here runs if no property matches.
                foreach (var Property in ByteDictionary.GetByte(TreeSettingNode.ParentNode.Attributes["Address"].Value).Properties)
                {
                    if (Property.Name == TreeSettingNode.Name)
                    {
                        Property.UIControlUsed_PopUp = TreeCombobox;
                        if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                        {
                            CommonFunctions.BindData(treeModel, TreeCombobox, "IsEngineeringVisibility", System.Windows.UIElement.VisibilityProperty);

                        }
                        break;
                    }
                }

            }
            if (!IsMultipleNodes)
            {
                TreeCombobox.ComboBox.SelectionChanged += ComboBox_SelectionChanged1;
            }


        }
        /// <summary>
        /// Builds a combo box whose item texts come from the comma-separated Options attribute,
        /// with the item count taken from the comma-separated Values attribute instead of a bit
        /// range.
        /// </summary>
        public  void HandleMultiByteProperty_0_Combobox_PopUp(XmlNode TreeSettingNode, XmlNode PopUpSettingNode, XmlNode TabNode, List<XmlNode> TreeNodesMult, PopUpSettings.BlockView newBlock, int StackCounter, bool IsVertical, bool IsMultipleNodes)
        {
            string Tooltip = TreeSettingNode.Attributes["Tooltip"]?.Value;
            // Name is read with ?. here, so a missing Name leaves the label as just the colon.
            string Name = TreeSettingNode.Attributes["Name"]?.Value;
            string Path = PopUpSettingNode.Attributes["Path"].Value;
            string Address = TreeSettingNode.ParentNode.Attributes["Address"].Value;
            // Options needs at least as many entries as Values, since Options[i] is read for every
            // index of Values; Values "0,1,2" with Options "Low,Mid,High" gives three items at
            // indexes 0 to 2.
            string[] Options = TreeSettingNode.Attributes["Options"].Value.Split(',');
            int Count = TreeSettingNode.Attributes["Values"].Value.Split(',').Length;

            PopUpComboBox TreeCombobox = new PopUpComboBox()
            {
                Properties = Path
            };
            TreeCombobox.ComboStack.ToolTip = Tooltip;
            TreeCombobox.ComboText.ToolTip = Tooltip;
            TreeCombobox.ComboText.Text = Name + ":";
            ApplyTitleFromSetting(PopUpSettingNode, TreeCombobox.ComboText);
            newBlock.SettingsGrid.Children.Add(TreeCombobox);

            // The engineering visibility binding is made once here, before placement and in both
            // modes, provided a property of this name exists at Address.
            foreach (var Property in ByteDictionary.GetByte(Address).Properties)
            {
                if (Property.Name == TreeSettingNode.Name)
                {
                    if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                    {
                        CommonFunctions.BindData(treeModel, TreeCombobox, "IsEngineeringVisibility", System.Windows.UIElement.VisibilityProperty);

                    }
                    break;
                }
            }
            SetGridPosition(TreeCombobox, StackCounter, IsVertical);

            // Every item is added without skipping empty texts, so item i always matches
            // TreeRadioOptions[i] when bound in single-node mode.
            for (int i = 0; i < Count; i++)
            {

                ComboBoxItem TreeComboBoxItem = new ComboBoxItem()
                {
                    Content = Options[i],
                    ToolTip = Tooltip
                };
                TreeCombobox.ComboBox.Items.Add(TreeComboBoxItem);
                if (!IsMultipleNodes)
                {
                    foreach (var Property in ByteDictionary.GetByte(Address).Properties)
                    {
                        if (Property.Name == TreeSettingNode.Name)
                        {
                            CommonFunctions.BindData(Property, TreeComboBoxItem, string.Format("TreeRadioOptions[{0}]", i), ListBoxItem.IsSelectedProperty);
                            Property.UIControlUsed_PopUp = TreeCombobox;

                            break;
                        }
                    }

                }
            }
            if (IsMultipleNodes)
            {
                SelectAllControls.Add(TreeSettingNode.Name, TreeCombobox);
                foreach (XmlNode TreeSetting in TreeNodesMult)
                {

                    if (TreeSetting == null)
                    {
                        throw new Exception(Path + " cannot be found in the tree to add to " + TabNode.Name + " for the pop-up settings");
                    }
                    // Only the two keys are set per node; as elsewhere, the as-cast needs an
                    // existing PopUpComboBox on each property.
                    foreach (var Property in ByteDictionary.GetByte(TreeSetting.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (Property.Name == TreeSetting.Name)
                        {
                            Property.KeyOfControlToUpdate = TreeSettingNode.Name;
                            (Property.UIControlUsed_PopUp as PopUpSettings.PopUpComboBox).KeyToUpdate = TreeSettingNode.Name;
                            break;
                        }
                    }

                }
                treeModel.MultipleSettingsControls.Add(new MultipleSettingsControl()
                {
                    control = TreeCombobox,
                    DependantPropertyPath = PopUpSettingNode.Attributes["DependantProperty"]?.Value,
                    DependantPropertyValue = PopUpSettingNode.Attributes["DependantPropertyValueToActivate"]?.Value
                });
                TreeCombobox.ComboBox.SelectionChanged += ComboBox_SelectionChanged;
                TreeCombobox.ComboText.Foreground = Brushes.Red;
            }
            else
            {
                // Single-node mode stores the control on the property and attaches
                // ComboBox_SelectionChanged1 inside this branch.
                foreach (var Property in ByteDictionary.GetByte(Address).Properties)
                {
                    if (Property.Name == TreeSettingNode.Name)
                    {
                        Property.UIControlUsed_PopUp = TreeCombobox;
                        break;
                    }
                }
                TreeCombobox.ComboBox.SelectionChanged += ComboBox_SelectionChanged1;
            }

        }
        /// <summary>
        /// Builds a slider whose range comes from the tree setting node.
        /// </summary>
        public  void HandleSlider_PopUp(XmlNode TreeSettingNode, XmlNode PopUpSettingNode, XmlNode TabNode, List<XmlNode> TreeNodesMult, PopUpSettings.BlockView newBlock, int StackCounter, bool IsVertical, bool IsMultipleNodes)
        {
            PopUpSlider TreeSlider = new PopUpSlider();
            // The title is applied first; the setting's Name is only a fallback when the header is
            // still empty afterwards.
            ApplyTitleFromSetting(PopUpSettingNode, TreeSlider.Header);
            if (string.IsNullOrEmpty(TreeSlider.Header.Text))
            {
                TreeSlider.Header.Text = TreeSettingNode.Attributes["Name"].Value;
            }
            // SliderMax wins over Max and SliderMin over Min, and the minimum defaults to 0. Max
            // is required when SliderMax is absent, and each value must parse as an Int32. With
            // only Max="255" given, the range is 0 to 255.
            TreeSlider.SliderMax = Int32.Parse(TreeSettingNode.Attributes["SliderMax"]?.Value ?? TreeSettingNode.Attributes["Max"].Value);
            TreeSlider.SliderMin = Int32.Parse(TreeSettingNode.Attributes["SliderMin"]?.Value ?? (TreeSettingNode.Attributes["Min"]?.Value ?? "0"));
            TreeSlider.ToolTip = TreeSettingNode.Attributes["Tooltip"]?.Value;

            TreeSlider.Properties = PopUpSettingNode.Attributes["Path"].Value;
            newBlock.SettingsGrid.Children.Add(TreeSlider);
            SetGridPosition(TreeSlider, StackCounter, IsVertical);


            // Engineering visibility is bound once here for both modes, if a property of this name
            // exists at the parent's Address.
            foreach (var Property in ByteDictionary.GetByte(TreeSettingNode.ParentNode.Attributes["Address"].Value).Properties)
            {

                if (Property.Name == TreeSettingNode.Name)
                {
                    if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                    {
                        CommonFunctions.BindData(treeModel, TreeSlider, "IsEngineeringVisibility", System.Windows.UIElement.VisibilityProperty);
                    }
                    break;
                }
            }

            if (IsMultipleNodes)
            {
                SelectAllControls.Add(TreeSettingNode.Name, TreeSlider);
                foreach (XmlNode TreeSetting in TreeNodesMult)
                {
                    if (TreeSetting == null)
                    {
                        throw new Exception(PopUpSettingNode.Attributes["Path"].Value + " can not be found in the tree to add to " + TabNode.Name + " for the pop-up settings");
                    }
                    foreach (var Property in ByteDictionary.GetByte(TreeSetting.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (Property.Name == TreeSetting.Name)
                        {
                            Property.KeyOfControlToUpdate = TreeSettingNode.Name;
                            // Unlike the other handlers, a property whose pop-up control is not a
                            // PopUpSlider is skipped instead of failing; its KeyOfControlToUpdate
                            // has already been set.
                            if (!(Property.UIControlUsed_PopUp is PopUpSettings.PopUpSlider PopupControl)) { break; }
                            PopupControl.KeyToUpdate = TreeSettingNode.Name;
                            break;
                        }
                    }

                }
                treeModel.MultipleSettingsControls.Add(new MultipleSettingsControl()
                {
                    control = TreeSlider,
                    DependantPropertyPath = PopUpSettingNode.Attributes["DependantProperty"]?.Value,
                    DependantPropertyValue = PopUpSettingNode.Attributes["DependantPropertyValueToActivate"]?.Value
                });
                // The shared slider is unbound and reports through TreeSlider_ValueChanged; the
                // single-node slider below binds its Value to the property's TreeSlider and uses
                // TreeSlider_ValueChanged1.
                TreeSlider.TreeSlider.ValueChanged += TreeSlider_ValueChanged;
                TreeSlider.Header.Foreground = Brushes.Red;

            }
            else
            {
                foreach (var Property in ByteDictionary.GetByte(TreeSettingNode.ParentNode.Attributes["Address"].Value).Properties)
                {
                    if (Property.Name == TreeSettingNode.Name)
                    {
                        CommonFunctions.BindData(Property, TreeSlider.TreeSlider, "TreeSlider", RangeBase.ValueProperty);
                        Property.UIControlUsed_PopUp = TreeSlider;
                        break;
                    }
                }
                TreeSlider.TreeSlider.ValueChanged += TreeSlider_ValueChanged1;
            }

        }


        /// <summary>
        /// Builds an integer up-down input that can start in hex display, with the same range rules
        /// as the slider.
        /// </summary>
        public  void HandleHexIntInput_PopUp(XmlNode TreeSettingNode, XmlNode SettingNode, XmlNode TabNode, List<XmlNode> TreeNodesMult, PopUpSettings.BlockView newBlock, int StackCounter, bool IsVertical, bool IsMultipleNodes)
        {
            PopUpHexIntInput TreeHexInput = new PopUpHexIntInput();
            ApplyTitleFromSetting(SettingNode, TreeHexInput.Description);
            if (string.IsNullOrEmpty(TreeHexInput.Description.Text))
            {
                TreeHexInput.Description.Text = TreeSettingNode.Attributes["Name"].Value;
            }
            TreeHexInput.Maximum = Int32.Parse(TreeSettingNode.Attributes["SliderMax"]?.Value ?? TreeSettingNode.Attributes["Max"].Value);
            // Minimum falls back from SliderMin to Min to 0, the same chain as the slider, with
            // the last null-coalescing placed outside the parentheses.
            TreeHexInput.Minimum = Int32.Parse(TreeSettingNode.Attributes["SliderMin"]?.Value ?? (TreeSettingNode.Attributes["Min"]?.Value) ?? "0");
            TreeHexInput.ToolTip = TreeSettingNode.Attributes["Tooltip"]?.Value;

            TreeHexInput.Properties = SettingNode.Attributes["Path"].Value;
            // Hex display is chosen only by DefaultDisplay equal to "hex" in any case. The current
            // value is first clamped into Minimum..Maximum, where a null value fails both
            // comparisons and stays null. Then the up-down box is collapsed and the hex panel
            // shown.
            if (TreeSettingNode.Attributes["DefaultDisplay"]?.Value.ToLower() == "hex")
            {
                if (TreeHexInput.TreeUpDownInt.Value > TreeHexInput.Maximum)
                {
                    TreeHexInput.TreeUpDownInt.Value = TreeHexInput.Maximum;

                }
                else if (TreeHexInput.TreeUpDownInt.Value < TreeHexInput.Minimum)
                {
                    TreeHexInput.TreeUpDownInt.Value = TreeHexInput.Minimum;

                }
                TreeHexInput.TreeUpDownInt.Visibility = Visibility.Collapsed;
                TreeHexInput.TreeHexInputPanel.Visibility = Visibility.Visible;
                TreeHexInput.UnitType.Text = "hex:";
            }
            newBlock.SettingsGrid.Children.Add(TreeHexInput);

            // Orientation here comes from the pop-up setting node itself, independent of
            // IsVertical. Vertical moves both inputs into a new second row, centres them and
            // removes the second column, so MainGrid needs at least two columns.
            if (SettingNode.Attributes["Orientation"]?.Value.ToLower() == "vertical")
            {
                TreeHexInput.MainGrid.RowDefinitions.Add(new RowDefinition());
                TreeHexInput.TreeHexInputPanel.SetValue(Grid.RowProperty, 1);
                TreeHexInput.TreeUpDownInt.SetValue(Grid.RowProperty, 1);
                TreeHexInput.TreeUpDownInt.HorizontalAlignment = HorizontalAlignment.Center;
                TreeHexInput.TreeHexInputPanel.HorizontalAlignment = HorizontalAlignment.Center; // Ensure alignment within the second row
                TreeHexInput.MainGrid.ColumnDefinitions.RemoveAt(1);
            }
            SetGridPosition(TreeHexInput, StackCounter, IsVertical);


            // Engineering visibility is bound once for both modes, as in the slider handler.
            foreach (var Property in ByteDictionary.GetByte(TreeSettingNode.ParentNode.Attributes["Address"].Value).Properties)
            {
                if (Property.Name == TreeSettingNode.Name)
                {
                    if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                    {
                        CommonFunctions.BindData(treeModel, TreeHexInput, "IsEngineeringVisibility", System.Windows.UIElement.VisibilityProperty);


                    }
                    break;
                }
            }

            if (IsMultipleNodes)
            {
                SelectAllControls.Add(TreeSettingNode.Name, TreeHexInput);
                foreach (XmlNode TreeSetting in TreeNodesMult)
                {
                    if (TreeSetting == null)
                    {
                        throw new Exception(SettingNode.Attributes["Path"].Value + " can not be found in the tree to add to " + TabNode.Name + " for the pop-up settings");
                    }
                    foreach (var Property in ByteDictionary.GetByte(TreeSetting.ParentNode.Attributes["Address"].Value).Properties)
                    {

                        if (Property.Name == TreeSetting.Name)
                        {

                            // Each listed property must already hold a PopUpHexIntInput for the
                            // as-cast to set KeyToUpdate.
                            Property.KeyOfControlToUpdate = TreeSettingNode.Name;
                            (Property.UIControlUsed_PopUp as PopUpSettings.PopUpHexIntInput).KeyToUpdate = TreeSettingNode.Name;
                            break;
                        }
                    }
                }
                treeModel.MultipleSettingsControls.Add(new MultipleSettingsControl()
                {
                    control = TreeHexInput,
                    DependantPropertyPath = SettingNode.Attributes["DependantProperty"]?.Value,
                    DependantPropertyValue = SettingNode.Attributes["DependantPropertyValueToActivate"]?.Value
                });
                TreeHexInput.TreeUpDownInt.ValueChanged += TreeUpDownInt_ValueChanged;
                TreeHexInput.Description.Foreground = Brushes.Red;
            }
            else
            {
                foreach (var Property in ByteDictionary.GetByte(TreeSettingNode.ParentNode.Attributes["Address"].Value).Properties)
                {
                    if (Property.Name == TreeSettingNode.Name)
                    {
                        // The single-node binding targets the up-down's int? Value against the
                        // property's TreeSlider, the same source path the slider uses.
                        CommonFunctions.BindData(Property, TreeHexInput.TreeUpDownInt, "TreeSlider", UpDownBase<int?>.ValueProperty);
                        Property.UIControlUsed_PopUp = TreeHexInput;
                        break;
                    }
                }

                // ValueChanged goes to TreeUpDownInt_ValueChanged1 here and to
                // TreeUpDownInt_ValueChanged for the shared control.
                TreeHexInput.TreeUpDownInt.ValueChanged += TreeUpDownInt_ValueChanged1;
            }
        }
    }
}
