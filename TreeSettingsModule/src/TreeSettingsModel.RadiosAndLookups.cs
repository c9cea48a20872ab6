/*
 * Builds the tree and pop-up controls for radio-button and check-box settings that an XML device
 * description defines, and resolves settings back to their PropertyModel. The two tree radio
 * handlers turn a Bit node into a titled tree item with radio buttons, bind each button's check
 * state to one slot of the property's TreeRadioOptions list, and register the property in the
 * byte's Properties and in two caches. The caches are keyed by XmlNode and by a
 * "grandparent/parent/bit" name path. GetPropertyModelByNode and GetValueByNodeString read those
 * caches first and otherwise look the byte up by its Address attribute. The pop-up handlers later
 * find the same PropertyModel instances and bind them to pop-up controls, so the tree must be
 * built before the pop-ups.
 */
using BackEnd;
using CommonModule;
using CommonModule.ModelClasses;
using CommonModule.ViewModelClasses;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Converters;
using System.Windows.Threading;
using System.Xml;
using TreeSettingsModule.UserControls;
using TreeSettingsModule.PopUpSettings;
using EventsModule;
using static TreeSettingsModule.ByteDictionary;
using System.Windows.Media.Animation;
using OxyPlot;
using UIElement = System.Windows.UIElement;
using OxyPlot.Series;
using TextModule;
using Xceed.Wpf.Toolkit;
using static BackEnd.ICDevice;
using System.Data;

namespace TreeSettingsModule
{
    public partial class TreeSettingsModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Builds a titled tree item holding one radio button per bit option and binds them to a
        /// new PropertyModel, which is added to the byte and cached. The BitsIndex attribute
        /// decides how many buttons are made: "1,3,5" gives three with Indices [1,3,5], "2-4" gives
        /// three with StartIndex 2 and EndIndex 4, and "6" gives one.
        /// </summary>
        public void HandleRadioDiscreteValues(XmlNode Bit, XmlNode Byte, ByteModel newByte, TreeByteTitle newByteTitle, bool AutoExpand, System.Windows.Controls.TreeView Tree)
        {
            TreeByteTitle CurrentTitle;
            // The title falls back to the parent node's Name and then to the literal "<EMPTY>",
            // and the same text becomes the property's PropertyName.
            string nodeName = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>";
            string tooltip = Bit.Attributes["Tooltip"]?.Value;

            CurrentTitle = new TreeByteTitle { Title = nodeName, ToolTip = tooltip };

            if (AutoExpand)
            {
                CurrentTitle.ByteItem.IsExpanded = true;                                         //Tree structure members
            }

            newByteTitle.ByteItem.Items.Add(CurrentTitle);

            PropertyModel PropFromByte = new PropertyModel()
            {
                Name = Bit.Name,
                TypeOfControl = "TreeRadioDiscrete",
                PropertyName = nodeName
            };


            // Tags are compared in lower case; a parent tagged "engineering" overrides whatever
            // the bit itself declares, while any other parent tag is ignored.
            string tag = Bit.Attributes["Tag"]?.Value?.ToLower() ?? "basic";
            string parentTag = Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            if (parentTag == "engineering")
            {
                tag = parentTag;
            }
            SetVisibility(tag, CurrentTitle, PropFromByte);

            // BitsIndex is required here; a missing attribute or a part that is not an integer
            // makes this method throw.
            string bitsIndex = Bit.Attributes["BitsIndex"].Value;
            int amountOfRadioButtons;

            if (bitsIndex.Contains(','))
            {
                // Handle comma-separated values
                PropFromByte.Indices = bitsIndex.Split(',').Select(int.Parse).ToList();
                amountOfRadioButtons = PropFromByte.Indices.Count;
            }
            else if (bitsIndex.Contains('-'))
            {
                // Handle range
                string[] BitsIndexRange = bitsIndex.Split('-');
                PropFromByte.StartIndex = int.Parse(BitsIndexRange[0]);
                PropFromByte.EndIndex = int.Parse(BitsIndexRange[1]);
                amountOfRadioButtons = PropFromByte.EndIndex - PropFromByte.StartIndex + 1;
            }
            else
            {
                // Handle single value
                int singleIndex = int.Parse(bitsIndex);
                PropFromByte.StartIndex = singleIndex;
                PropFromByte.EndIndex = singleIndex;
                amountOfRadioButtons = 1;
            }

            // Bit indices address a single byte, so 0..7 is the allowed range; for "3-9" this
            // throws with the grandparent/parent/bit path in the message.
            if (PropFromByte.EndIndex > 7)
            {
                throw new Exception("'" + Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + PropFromByte.Name + "' has an EndIndex larger than 7");
            }

            TreeRadioButton[] RadioOptions = new TreeRadioButton[amountOfRadioButtons];

            for (int i = 0; i < amountOfRadioButtons; i++)
            {
                // Button captions come from the attributes Value0, Value1 and onward, one per
                // option. A missing attribute becomes "empty".
                string Content = Bit.Attributes["Value" + i.ToString()]?.Value ?? "empty";

                // The group name joins the bit name and the byte address, so the buttons of one
                // bit field exclude each other while fields in other bytes stay independent.
                RadioOptions[i] = new TreeRadioButton { Title = Content, GroupNameRadio = Bit.Name + Byte.Attributes["Address"].Value };
                CommonFunctions.BindData(Tree, RadioOptions[i], "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());

                // Buttons whose caption is "empty" are still created and bound below but never
                // shown, so slot i of TreeRadioOptions keeps matching Value{i}.
                if (!string.IsNullOrEmpty(Content) && Content != "empty")
                {
                    CurrentTitle.ByteItem.Items.Add(RadioOptions[i]);
                }
            }
            // Reads any dependency attributes before the property is stored.
            SetDependantProperty(Bit, PropFromByte);

            // Keeps the tree item on the property so other code can reach the control that shows
            // it.
            PropFromByte.UIControlUsed_Tree = CurrentTitle.ByteItem;

            // One false slot is appended per button and bound by index i. For "2-4", slots 0..2
            // stand for bits 2, 3 and 4.
            for (int i = 0; i < amountOfRadioButtons; i++)
            {
                PropFromByte.TreeRadioOptions.Add(false);
                CommonFunctions.BindData(PropFromByte, RadioOptions[i].RadioButton, $"TreeRadioOptions[{i}]", ToggleButton.IsCheckedProperty);
                PropFromByte.RadioButtonNames.Add(RadioOptions[i].Title);
            }

            newByte.Properties.Add(PropFromByte);

            // The first property registered for a node or path wins; later calls for the same key
            // leave the cached entry unchanged.
            if (!_propertyCache.ContainsKey(Bit))
            {
                _propertyCache.Add(Bit, PropFromByte);
            }
            // The string key is "grandparent/parent/bit" by element name, the form that
            // GetPropertyModelByNode(string) and GetValueByNodeString look up.
            if (!_propertyCache_string.ContainsKey(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name))
            {
                _propertyCache_string.Add(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name, PropFromByte);
            }

        }

        /// <summary>
        /// Variant of the radio builder whose option captions come from one comma-separated Options
        /// attribute. The matching Values list is stored on the property, and the button count is
        /// given by AmountOfOptions rather than derived from BitsIndex.
        /// </summary>
        public void HandleRadioDiscreteValuesDependant(XmlNode Bit, XmlNode Byte, ByteModel newByte, TreeByteTitle newByteTitle, bool AutoExpand, System.Windows.Controls.TreeView Tree)
        {
            TreeByteTitle CurrentTitle = new TreeByteTitle
            {
                Title = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>",
                ToolTip = Bit.Attributes["Tooltip"]?.Value
            };
            newByteTitle.ByteItem.Items.Add(CurrentTitle);

            if (AutoExpand)
            {
                CurrentTitle.ByteItem.IsExpanded = true;                                         //Tree structure members
            }

            // All three attributes are required; each check names the failing node before any
            // parsing is tried.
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

            int AmountOfRadioButtons = int.Parse(Bit.Attributes["AmountOfOptions"].Value);
            // Values is kept as raw strings in RadioDiscreteValuesDependant; nothing here checks
            // that its length matches the option count.
            List<string> RadioDiscreteValuesDependant = Bit.Attributes["Values"].Value.Split(',').ToList();

            // BitsIndex must be a range such as "0-2"; a single number has no second part after
            // the split and makes this throw.
            PropertyModel PropFromByte = new PropertyModel()
            {
                Name = Bit.Name,
                TypeOfControl = "TreeRadioDiscreteDependant",
                PropertyName = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>",
                AmountOfRadioButtons = AmountOfRadioButtons,
                StartIndex = int.Parse(Bit.Attributes["BitsIndex"].Value.Split('-')[0]),
                EndIndex = int.Parse(Bit.Attributes["BitsIndex"].Value.Split('-')[1]),

                RadioDiscreteValuesDependant = RadioDiscreteValuesDependant
            };

            string tag = Bit.Attributes["Tag"]?.Value?.ToLower() ?? "basic";
            string parentTag = Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic";
            if (parentTag == "engineering")
            {
                tag = parentTag;
            }

            SetVisibility(tag, CurrentTitle, PropFromByte);


            TreeRadioButton[] RadioOptions = new TreeRadioButton[AmountOfRadioButtons];
            // Options must hold at least AmountOfOptions entries, otherwise indexing options[i]
            // throws; extra entries are ignored.
            string[] options = Bit.Attributes["Options"].Value.Split(',');
            string groupNameRadio = Bit.Name + Byte.Attributes["Address"].Value;

            // Unlike the other builder, every option is shown, with no "empty" filtering.
            for (int i = 0; i < AmountOfRadioButtons; i++)
            {
                RadioOptions[i] = new TreeRadioButton { Title = options[i], GroupNameRadio = groupNameRadio };
                CommonFunctions.BindData(Tree, RadioOptions[i], "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
                CurrentTitle.ByteItem.Items.Add(RadioOptions[i]);
            }


            for (int i = 0; i < AmountOfRadioButtons; i++)
            {
                PropFromByte.TreeRadioOptions.Add(false);
                PropFromByte.RadioButtonNames.Add(RadioOptions[i].Title);
                // Count - 1 is the index of the slot just appended, so each button binds to its
                // own entry of TreeRadioOptions.
                CommonFunctions.BindData(PropFromByte, RadioOptions[i].RadioButton, $"TreeRadioOptions[{PropFromByte.TreeRadioOptions.Count - 1}]", ToggleButton.IsCheckedProperty);
            }

            newByte.Properties.Add(PropFromByte);

            if (!_propertyCache.ContainsKey(Bit))
            {
                _propertyCache.Add(Bit, PropFromByte);
            }
            if (!_propertyCache_string.ContainsKey(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name))
            {
                _propertyCache_string.Add(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name, PropFromByte);
            }
        }

        /// <summary>
        /// Applies a visibility rule by tag: "basic" shows the control at once, "advanced" follows
        /// treeModel.IsAdvanced, and "engineering" marks the property and follows
        /// treeModel.IsEngineering. Any other tag leaves the control untouched.
        /// </summary>
        private void SetVisibility(string tag, FrameworkElement control, PropertyModel property)
        {
            // Sets both the WPF Visibility and, for the three tree control types, their own
            // Visible flag.
            void SetVisible()
            {
                control.Visibility = Visibility.Visible;
                // The checks compare exact runtime types, so a class derived from these controls
                // does not match.
                if (control.GetType() == typeof(TreeCheckBox))
                {
                    (control as TreeCheckBox).Visible = true;
                }
                if (control.GetType() == typeof(TreeByteTitle))
                {
                    (control as TreeByteTitle).Visible = true;
                }
                if (control.GetType() == typeof(TreeComboBox))
                {
                    (control as TreeComboBox).Visible = true;
                }
            }


            switch (tag)
            {
                case "basic":
                    {
                        SetVisible();
                        break;
                    }

                case "advanced":
                    {//Control is only visible when the program is in advance mode.
                        // BooleanToVisibilityConverter maps true to Visible and false to
                        // Collapsed, so the control takes no layout space outside advanced mode.
                        CommonFunctions.BindData(treeModel, control, "IsAdvanced", UIElement.VisibilityProperty, new BooleanToVisibilityConverter());
                        break;
                    }
                case "engineering":
                    {
                        // Only the custom Visible property is bound in this case; the control's
                        // Visibility is not changed here.
                        property.IsEngineering = true;
                        if (control.GetType() == typeof(TreeCheckBox))
                        {
                            CommonFunctions.BindData(treeModel, control, "IsEngineering", TreeCheckBox.VisibleProperty);
                        }
                        if (control.GetType() == typeof(TreeByteTitle))
                        {
                            CommonFunctions.BindData(treeModel, control, "IsEngineering", TreeByteTitle.VisibleProperty);
                        }
                        if (control.GetType() == typeof(TreeComboBox))
                        {
                            CommonFunctions.BindData(treeModel, control, "IsEngineering", TreeComboBox.VisibleProperty);
                        }
                        break;

                    }


            }

        }

        /// <summary>
        /// Copies the dependency rule onto the property only when DependantPropertyValueToActivate
        /// is present. In that case DependantProperty must also exist, or reading its Value throws.
        /// </summary>
        private void  SetDependantProperty(XmlNode Bit, PropertyModel property)
        {
            if (Bit.Attributes["DependantPropertyValueToActivate"]?.Value != null)
            {
                property.DependantPropertyPath = Bit.Attributes["DependantProperty"].Value;
                property.DependantPropertyValue = Bit.Attributes["DependantPropertyValueToActivate"].Value;
                // ClearIfHidden is matched case-insensitively, so "True" and "TRUE" both enable
                // clearing; anything else leaves the flag as it was.
                if (Bit.Attributes["ClearIfHidden"]?.Value?.ToLower() == "true")
                {
                    property.ClearPropertyOnHide = true;
                }
            }
        }



        /// <summary>
        /// Returns true when the device's current version matches any entry of the node's Version
        /// attribute. Entries are comma-separated and their parts colon-separated, and each entry
        /// is compared as a prefix. With device version [1,2,5], "1:2" matches, "1:3" does not, and
        /// "2,1:2" matches through its second entry.
        /// </summary>
        public bool IsVersionMatch(XmlNode TreeSettingNode)
        {
            bool result = false;

            // With no device version known, the result is false whatever the node declares.
            if (ICModel.CurrentIC.CurrentDeviceVersion?.Count > 0)
            {
                List<string> allowedVersions = new List<string>();

                // The Version attribute is required; a missing one throws here.
                if (TreeSettingNode.Attributes["Version"].Value.Contains(','))
                {
                    allowedVersions = TreeSettingNode.Attributes["Version"].Value.Split(',').ToList();
                }
                else
                {
                    allowedVersions.Add(TreeSettingNode.Attributes["Version"].Value);
                }

                foreach (string version in allowedVersions)
                {
                    List<int> allowedVersion = new List<int>();

                    allowedVersion = version.Split(':').Select(int.Parse).ToList();

                    bool hasMatched = true;

                    // Only as many parts as the entry lists are compared, which is why a shorter
                    // entry acts as a prefix.
                    for (int i = 0; i < allowedVersion.Count; i++)
                    {
                        if (allowedVersion[i] != ICModel.CurrentIC.CurrentDeviceVersion[i])
                        {
                            hasMatched = false;
                            break;
                        }
                    }

                    if (hasMatched)
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Resolves a tree path relative to /IC/Modules/Tree to its PropertyModel, first through
        /// the path cache and then through the XML document and the byte dictionary.
        /// </summary>
        public PropertyModel GetPropertyModelByNode(string node)
        {//node mut not include /Byte or /Bit

            //Check cached property
            if (_propertyCache_string.TryGetValue(node, out PropertyModel cachedProperty))
            {
                return cachedProperty;
            }


            // Retrieve the relevant byte and property
            XmlNode bitNode = bitNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + node);
            // The parent element's Address attribute is the key into the byte dictionary. A parent
            // with no registered byte yields null instead of an error.
            if (!byteDict.ContainsKey(bitNode.ParentNode.Attributes["Address"].Value))
            {
                //Maybe the node will be accessed under Byte: "/IC/Modules/Tree/ChipInfo/OTPSetting"
                //Then no Byte data is tied to it
                return null;
            }
            List<PropertyModel> properties = ByteDictionary.GetByte(bitNode.ParentNode.Attributes["Address"].Value).Properties;
            // Properties within a byte are matched by element name; the first match is returned.
            foreach (PropertyModel property in properties)
            {
                if (property.Name == bitNode.Name)
                {
                    return property;
                }
            }
            return null; ;
        }
        /// <summary>
        /// Same lookup as the string overload, but starting from an XmlNode already in hand and
        /// using the node-keyed cache.
        /// </summary>
        public PropertyModel GetPropertyModelByNode(XmlNode Node)
        {
            if (_propertyCache.TryGetValue(Node, out PropertyModel cachedProperty))
            {
                return cachedProperty;
            }

            if (!byteDict.ContainsKey(Node.ParentNode.Attributes["Address"].Value))
            {
                //Maybe the node will be accessed under Byte: "/IC/Modules/Tree/ChipInfo/OTPSetting"
                //Then no Byte data is tied to it
                return null;
            }

            List<PropertyModel> properties = ByteDictionary.GetByte(Node.ParentNode.Attributes["Address"].Value).Properties;
            foreach (PropertyModel property in properties)
            {
                if (property.Name == Node.Name)
                {
                    return property;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the TreeSlider value of the property at a tree path, using the same
        /// cache-then-XML lookup as GetPropertyModelByNode(string). Both "no byte" and "no
        /// property" give 0, which cannot be told apart from a stored value of 0.
        /// </summary>
        public int GetValueByNodeString(string node)
        {//node mut not include /Byte or /Bit

            // Check cached property
            if (_propertyCache_string.TryGetValue(node, out PropertyModel cachedProperty))
            {
                return cachedProperty.TreeSlider;
            }


            // Retrieve the relevant byte and property
            XmlNode bitNode = bitNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + node);
            if (!byteDict.ContainsKey(bitNode.ParentNode.Attributes["Address"].Value))
            {
                //Maybe the node will be accessed under Byte: "/IC/Modules/Tree/ChipInfo/OTPSetting"
                //Then no Byte data is tied to it
                return 0;
            }
            List<PropertyModel> properties = ByteDictionary.GetByte(bitNode.ParentNode.Attributes["Address"].Value).Properties;
            foreach (PropertyModel property in properties)
            {
                if (property.Name == bitNode.Name)
                {
                    return property.TreeSlider;
                }
            }

            // If no matching property is found return default 
            return 0;
        }


        /// <summary>
        /// Builds a pop-up check box for a setting and places it in the block's grid. In multiple
        /// mode it becomes a shared control that fronts several tree settings; otherwise it binds
        /// directly to one property.
        /// </summary>
        public void HandleCheckBox_PopUp(XmlNode TreeSettingNode, XmlNode PopUpSettingNode, XmlNode TabNode, List<XmlNode> TreeNodesMult, BlockView newBlock, int StackCounter, bool IsVertical, bool IsMultipleNodes)
        {             
            PopUpCheckBox PopUpCheck = new PopUpCheckBox();
            PopUpCheck.PopUpCheckText.Text = TreeSettingNode.Attributes["Name"].Value;
            PopUpCheck.PopUpCheckText.ToolTip = TreeSettingNode.Attributes["Tooltip"]?.Value;
            // The pop-up setting may replace the title text taken from the tree node.
            ApplyTitleFromSetting(PopUpSettingNode, PopUpCheck.PopUpCheckText);
            PopUpCheck.Properties = PopUpSettingNode.Attributes["Path"].Value;

            newBlock.SettingsGrid.Children.Add(PopUpCheck);

            SetGridPosition(PopUpCheck, StackCounter, IsVertical);

            if (IsMultipleNodes == true)
            {
                // The shared control is registered under the tree setting's element name, which is
                // also the key written into each linked property below.
                SelectAllControls[TreeSettingNode.Name] = PopUpCheck;

                // Every node in the list must resolve; a null entry means the pop-up Path was not
                // found in the tree, and the whole build stops with an exception.
                foreach (var TreeSettingNodeMult in TreeNodesMult)
                {
                    if (TreeSettingNodeMult == null)
                    {
                        throw new Exception(PopUpSettingNode.Attributes["Path"].Value + " cannot be found in the tree for " + TabNode.Name);
                    }
                    // Each linked property must already carry a PopUpCheckBox in
                    // UIControlUsed_PopUp, which the single-node branch sets. Those controls must
                    // therefore be built before the shared one.
                    if (_propertyCache.TryGetValue(TreeSettingNodeMult, out var cachedProperty))
                    {
                        cachedProperty.KeyOfControlToUpdate = TreeSettingNode.Name;
                        (cachedProperty.UIControlUsed_PopUp as PopUpCheckBox).KeyToUpdate = TreeSettingNode.Name;

                        if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                        {
                            CommonFunctions.BindData(treeModel, PopUpCheck, "IsEngineeringVisibility", UIElement.VisibilityProperty);
                        }

                        continue;
                    }


                    var property = ByteDictionary.GetByte(TreeSettingNodeMult.ParentNode.Attributes["Address"].Value).Properties
                                    .FirstOrDefault(p => p.Name == TreeSettingNodeMult.Name);
                    if (property != null)
                    {

                        property.KeyOfControlToUpdate = TreeSettingNode.Name;
                        (property.UIControlUsed_PopUp as PopUpCheckBox).KeyToUpdate = TreeSettingNode.Name;
                        if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                        {
                            CommonFunctions.BindData(treeModel, PopUpCheck, "IsEngineeringVisibility", UIElement.VisibilityProperty);
                        }
                    }

                }

                // Records the shared control with its optional dependency so it can be shown or
                // hidden as a group.
                treeModel.MultipleSettingsControls.Add(new MultipleSettingsControl() { control = PopUpCheck, DependantPropertyPath = PopUpSettingNode.Attributes["DependantProperty"]?.Value, DependantPropertyValue = PopUpSettingNode.Attributes["DependantPropertyValueToActivate"]?.Value });
                PopUpCheck.PopUpCheck.Click += SharedCheckBox_Click;
                // Red text marks a check box that writes to several settings at once.
                PopUpCheck.PopUpCheckText.Foreground = Brushes.Red;
            }
            else
            {
                PropertyModel property = null;
                // The cached property is preferred; the byte lookup is used only for nodes the
                // tree builders did not cache.
                if (_propertyCache.TryGetValue(TreeSettingNode, out var cachedProperty))
                {
                    property = cachedProperty;
                }
                else
                {
                    property = ByteDictionary.GetByte(TreeSettingNode.ParentNode.Attributes["Address"].Value).Properties.FirstOrDefault(p => p.Name == TreeSettingNode.Name);

                }
                if (property != null)
                {
                    // Check state and enabled state both follow the property, so tree and pop-up
                    // stay in step.
                    CommonFunctions.BindData(property, PopUpCheck.PopUpCheck, "TreeCheck", ToggleButton.IsCheckedProperty);
                    CommonFunctions.BindData(property, PopUpCheck.PopUpCheck, "IsEnabled", UIElement.IsEnabledProperty);
                    // Storing this control lets a later shared control find it and set its
                    // KeyToUpdate.
                    property.UIControlUsed_PopUp = PopUpCheck;
                    if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                    {
                        CommonFunctions.BindData(treeModel, PopUpCheck, "IsEngineeringVisibility", UIElement.VisibilityProperty);
                    }
                }


            }

            // Multiple mode has already attached SharedCheckBox_Click, so each check box gets exactly
            // one of the two click handlers.
            if (IsMultipleNodes == false)
            {
                PopUpCheck.PopUpCheck.Click += LinkedCheckBox_Click;
            }
        }

        /// <summary>
        /// Builds a pop-up radio group for one setting or, in multiple mode, one group that drives
        /// several settings, with clicks handled through SharedRadio_MouseDown.
        /// </summary>
        public void HandleRadio_PopUp(XmlNode TreeSettingNode, XmlNode PopUpSettingNode, XmlNode TabNode, List<XmlNode> TreeNodesMult, BlockView newBlock, int StackCounter, bool IsVertical, bool IsMultipleNodes)
        {
            // The nested initializers set Text and ToolTip on the header and stack objects that
            // PopUpRadio already holds, rather than creating new ones.
            PopUpRadio PopUpRadio = new PopUpRadio
            {
                RadioHeader = { Text = TreeSettingNode.Attributes["Name"].Value },
                RadioStack = { ToolTip = TreeSettingNode.Attributes["Tooltip"]?.Value },
                Properties = PopUpSettingNode.Attributes["Path"].Value
            };

            ApplyTitleFromSetting(PopUpSettingNode, PopUpRadio.RadioHeader);
            newBlock.SettingsGrid.Children.Add(PopUpRadio);

            SetGridPosition(PopUpRadio, StackCounter, IsVertical);



            // --- OPTION COUNT CALCULATION ---
            int optionCount = CalculateOptionCount(TreeSettingNode.Attributes["BitsIndex"].Value);

            // --- RADIO BUTTON CREATION ---
            for (int i = 0; i < optionCount; i++)
            {
                // Captions use the same Value0, Value1, and onward attributes as the tree builder,
                // and "empty" or missing options are skipped.
                string valueAttribute = TreeSettingNode.Attributes[$"Value{i}"]?.Value;
                if (!string.IsNullOrEmpty(valueAttribute) && valueAttribute != "empty")
                {
                    // Tag keeps the original option index, so a skipped "empty" option leaves a
                    // gap instead of shifting the indices of later buttons.
                    var radioButton = new RadioButton
                    {
                        Tag = i,
                        GroupName = TreeSettingNode.Name + TreeSettingNode.ParentNode.Attributes["Address"]?.Value,
                        Content = new TextBlock
                        {
                            Text = valueAttribute,
                            TextWrapping = TextWrapping.Wrap
                        }
                    };

                    PopUpRadio.RadioStack.Children.Add(radioButton);

                    // In single mode each visible button binds to TreeRadioOptions[i], the same
                    // slot its tree counterpart uses.
                    if (!IsMultipleNodes)
                    {
                        PropertyModel property = ByteDictionary.GetByte(TreeSettingNode.ParentNode.Attributes["Address"].Value)
                                                    .Properties.FirstOrDefault(p => p.Name == TreeSettingNode.Name);
                        if (property != null)
                        {
                            CommonFunctions.BindData(property, radioButton, $"TreeRadioOptions[{i}]", ToggleButton.IsCheckedProperty);
                            property.UIControlUsed_PopUp = PopUpRadio;
                        }
                    }
                }
            }

            // --- HANDLING MULTIPLE NODES ---
            if (IsMultipleNodes)
            {
                // The shared radio group is keyed by element name, as in the check-box handler.
                SelectAllControls[TreeSettingNode.Name] = PopUpRadio;
                foreach (var treeSettingNodeMult in TreeNodesMult)
                {
                    if (treeSettingNodeMult == null)
                    {
                        throw new Exception($"{PopUpSettingNode.Attributes["Path"].Value} cannot be found in the tree for {TabNode.Name}");
                    }

                    // Each linked property must already hold a PopUpRadio in UIControlUsed_PopUp,
                    // so single pop-ups for those settings must be created first.
                    if (_propertyCache.TryGetValue(treeSettingNodeMult, out var cachedProperty))
                    {
                        cachedProperty.KeyOfControlToUpdate = TreeSettingNode.Name;
                        (cachedProperty.UIControlUsed_PopUp as PopUpRadio).KeyToUpdate = TreeSettingNode.Name;

                        if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                        {
                            CommonFunctions.BindData(treeModel, PopUpRadio, "IsEngineeringVisibility", UIElement.VisibilityProperty);
                        }

                        continue;
                    }

                    var property = ByteDictionary.GetByte(treeSettingNodeMult.ParentNode.Attributes["Address"].Value).Properties
                                    .FirstOrDefault(p => p.Name == treeSettingNodeMult.Name);
                    if (property != null)
                    {
                        property.KeyOfControlToUpdate = TreeSettingNode.Name;
                        (property.UIControlUsed_PopUp as PopUpRadio).KeyToUpdate = TreeSettingNode.Name;
                        if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                        {
                            CommonFunctions.BindData(treeModel, PopUpRadio, "IsEngineeringVisibility", UIElement.VisibilityProperty);
                        }
                    }
                }

                // Records the shared group and its optional dependency with the other shared
                // controls.
                treeModel.MultipleSettingsControls.Add(new MultipleSettingsControl
                {
                    control = PopUpRadio,
                    DependantPropertyPath = PopUpSettingNode.Attributes["DependantProperty"]?.Value,
                    DependantPropertyValue = PopUpSettingNode.Attributes["DependantPropertyValueToActivate"]?.Value
                });

                // A radio button handles the mouse itself, so the stack takes the release even when
                // handled, after the click has checked the button.
                PopUpRadio.RadioStack.AddHandler(UIElement.MouseLeftButtonUpEvent, new System.Windows.Input.MouseButtonEventHandler(SharedRadio_MouseDown), true);
                // Red header text marks a group that drives several settings.
                PopUpRadio.RadioHeader.Foreground = Brushes.Red;
            }
            else
            {
                PropertyModel property = null;
                // Resolves the property through the cache first, then the byte lookup, as the
                // check-box handler does.
                if (_propertyCache.TryGetValue(TreeSettingNode, out var cachedProperty))
                {
                    property = cachedProperty;
                }
                else
                {
                    property = ByteDictionary.GetByte(TreeSettingNode.ParentNode.Attributes["Address"].Value).Properties
                                .FirstOrDefault(p => p.Name == TreeSettingNode.Name);
                }

                if (property != null)
                {
                    // Storing the group here lets a later shared group set its KeyToUpdate.
                    property.UIControlUsed_PopUp = PopUpRadio;
                    if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                    {
                        CommonFunctions.BindData(treeModel, PopUpRadio, "IsEngineeringVisibility", UIElement.VisibilityProperty);
                    }
                }

                // Passing true receives the mouse-up even after the radio button has marked it
                // handled.
                PopUpRadio.RadioStack.AddHandler(UIElement.MouseLeftButtonUpEvent, new System.Windows.Input.MouseButtonEventHandler(LinkedRadio_MouseDown), true);
            }
        }

    }
}
