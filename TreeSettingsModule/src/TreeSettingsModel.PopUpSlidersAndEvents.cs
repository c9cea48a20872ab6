/*
 * Builds the pop-up copies of tree settings and keeps them in step with the tree's properties. The
 * Handle methods read a setting's XML nodes and create a slider in the block's grid. They find the
 * matching PropertyModel by the parent node's Address and the node's name, then either bind it
 * one-to-one or register one shared control in SelectAllControls under the tree node's name.
 * Linked handlers fire on single controls and flag and zero the shared control. Shared handlers
 * write the shared value to every path in Properties. The DontUpdate and SelectAllClick flags stop
 * the two kinds of handler from setting each other off.
 */
using CommonModule;
using BackEnd;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Xml;
using TreeSettingsModule.PopUpSettings;
using TreeSettingsModule.UserControls;
using Xceed.Wpf.Toolkit;

namespace TreeSettingsModule
{
    public partial class TreeSettingsModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Builds a pop-up for a tree setting. It uses a plain PopUpSlider when the tree node has
        /// no TypeOfConversion attribute and a PopUpSliderWithConversion otherwise. The plain
        /// branch returns early, so everything after it handles only the conversion case.
        /// </summary>
        public void HandleMultiByteProperty_0_PopUp(XmlNode TreeSettingNode, XmlNode SettingNode, XmlNode TabNode, List<XmlNode> TreeNodesMult, BlockView newBlock, int StackCounter, bool IsVertical, bool IsMultipleNodes)
        {
            bool conversionNodeExists = TreeSettingNode.Attributes["TypeOfConversion"] != null;
            string pathToProperty = SettingNode.Attributes["Path"].Value;

            // Title is optional and falls back to the tree node's Name below. Path, Name and the
            // parent's Address are required, since reading .Value on a missing attribute throws a
            // NullReferenceException.
            string settingName = SettingNode.Attributes["Title"]?.Value;
            string nameNode = TreeSettingNode.Attributes["Name"].Value;

            string parentNodeAddress = TreeSettingNode.ParentNode.Attributes["Address"].Value;
            // Tag is lowercased so "Engineering" and "ENGINEERING" both match the check below; a
            // missing Tag gives null and matches nothing.
            string treeSettingTag = TreeSettingNode.Attributes["Tag"]?.Value?.ToLower();

            if (!conversionNodeExists)
            {
                PopUpSlider slider = new PopUpSlider();
                slider.Header.Text = settingName ?? nameNode;   //check if there is a custom name otherwise put the name given in the Tree definition
                slider.Properties = pathToProperty;

                newBlock.SettingsGrid.Children.Add(slider);
                // StackCounter is the control's slot in the block's grid: a row when the block
                // stacks vertically, a column otherwise.
                if (IsVertical)
                {
                    slider.SetValue(Grid.RowProperty, StackCounter);
                }
                else
                {
                    slider.SetValue(Grid.ColumnProperty, StackCounter);
                }

                // Engineering settings take their Visibility from treeModel's
                // IsEngineeringVisibility, so they show or hide with that one switch.
                if (treeSettingTag == "engineering")
                    CommonModule.CommonFunctions.BindData(treeModel, slider, "IsEngineeringVisibility", UIElement.VisibilityProperty);

                PropertyModel treeProperty = null;
                // Multiple mode: one shared slider stands for several tree nodes. It is registered
                // under the tree node's name, and each linked property and its existing pop-up
                // control get that name as the key the Linked handler uses to find it.
                if (IsMultipleNodes)
                {
                    SelectAllControls.Add(TreeSettingNode.Name, slider);
                    foreach (var item in TreeNodesMult)
                    {
                        // A null entry means one of the setting's paths did not resolve to a tree
                        // node; the error names the path and the tab.
                        if (item == null) throw new Exception($"{pathToProperty} cannot be found in the tree to add to {TabNode.Name} for the pop-up settings");

                        //Link old propertiy to new UIelement
                        foreach (var property in ByteDictionary.GetByte(item.ParentNode.Attributes["Address"].Value).Properties)
                        {
                            if (property.Name == item.Name)
                            {
                                // Each linked property must already hold a PopUpSlider as its
                                // pop-up control from an earlier single-mode call. Any other
                                // control type fails the cast, and no control at all gives a
                                // NullReferenceException.
                                property.KeyOfControlToUpdate = TreeSettingNode.Name;
                                ((PopUpSlider)property.UIControlUsed_PopUp).KeyToUpdate = TreeSettingNode.Name;
                                // When several nodes match, treeProperty ends as the last match,
                                // and the range below is copied from its tree control.
                                treeProperty = property;
                                break;
                            }
                        }
                    }
                    // Records the shared control with the DependantProperty path and activating
                    // value from the setting node; both are null when the attributes are absent.
                    treeModel.MultipleSettingsControls.Add(new MultipleSettingsControl() { control = slider, DependantPropertyPath = SettingNode.Attributes["DependantProperty"]?.Value, DependantPropertyValue = SettingNode.Attributes["DependantPropertyValueToActivate"]?.Value });
                    slider.TreeSlider.ValueChanged += SharedSlider_ValueChanged;
                    // Shared controls start with a red header; SharedSlider_ValueChanged turns it
                    // black once it has written a value to every linked property.
                    slider.Header.Foreground = Brushes.Red;
                }
                else
                {
                    // Single mode looks the property up in ByteDictionary's cache by tree node
                    // first, and otherwise scans the parent byte's properties for a matching name.
                    // The match is bound to the slider value and records this slider as its pop-up
                    // control, which later multiple-mode calls cast and use.
                    if (ByteDictionary._propertyCache.TryGetValue(TreeSettingNode, out PropertyModel property2))
                    {
                        CommonModule.CommonFunctions.BindData(property2, slider.TreeSlider, "TreeSlider", RangeBase.ValueProperty);

                        property2.UIControlUsed_PopUp = slider;

                        treeProperty = property2;
                    }
                    else
                    {
                        foreach (var property in ByteDictionary.GetByte(parentNodeAddress).Properties)
                        {
                            if (property.Name == TreeSettingNode.Name)
                            {
                                CommonModule.CommonFunctions.BindData(property, slider.TreeSlider, "TreeSlider", RangeBase.ValueProperty);

                                property.UIControlUsed_PopUp = slider;

                                treeProperty = property;
                                break;
                            }
                        }
                    }
                    // LinkedSlider_ValueChanged makes any change here mark the shared control that
                    // also covers this property, if one exists.
                    slider.TreeSlider.ValueChanged += LinkedSlider_ValueChanged;
                }

                // Range and tooltip come from the property's tree control, which must be a
                // TreeSliderWithoutConversion; if no property matched, treeProperty is null and
                // this line throws.
                slider.SliderMax = ((TreeSliderWithoutConversion)treeProperty.UIControlUsed_Tree).SliderMax;
                slider.SliderMin = ((TreeSliderWithoutConversion)treeProperty.UIControlUsed_Tree).SliderMin;
                slider.ToolTip = ((TreeSliderWithoutConversion)treeProperty.UIControlUsed_Tree).ToolTip;
                return;

            }

            PopUpSliderWithConversion sliderWithConversion = new PopUpSliderWithConversion();
            // Description and Unit default to empty strings rather than null.
            sliderWithConversion.DescriptionSlider = TreeSettingNode.Attributes["Description"]?.Value ?? "";
            sliderWithConversion.Unit = TreeSettingNode.Attributes["Unit"]?.Value ?? "";
            // SettingNodePath joins the grandparent, parent and node names; for example, nodes A >
            // B > C give "A/B/C".
            sliderWithConversion.SettingNodePath = TreeSettingNode.ParentNode.ParentNode.Name + "/" + TreeSettingNode.ParentNode.Name + "/" + TreeSettingNode.Name;
            sliderWithConversion.Header.Text = settingName ?? nameNode;   //check if there is a custom name otherwise put the name given in the Tree definition
            sliderWithConversion.Properties = pathToProperty;

            newBlock.SettingsGrid.Children.Add(sliderWithConversion);
            if (IsVertical)
            {
                sliderWithConversion.SetValue(Grid.RowProperty, StackCounter);
            }
            else
            {
                sliderWithConversion.SetValue(Grid.ColumnProperty, StackCounter);
            }

            if (treeSettingTag == "engineering")
                CommonModule.CommonFunctions.BindData(treeModel, sliderWithConversion, "IsEngineeringVisibility", UIElement.VisibilityProperty);

            // The text showing the converted value is bound to the property's FinalValue, and the
            // bit width is taken from its tree control. This lookup uses the tree node itself,
            // even in multiple mode, not the linked nodes.
            foreach (var property in ByteDictionary.GetByte(parentNodeAddress).Properties)
            {
                if (property.Name == TreeSettingNode.Name)
                {
                    CommonModule.CommonFunctions.BindData(property, sliderWithConversion.FinalVal, "FinalValue", TextBlock.TextProperty);   //bind the textblock showing the final value of the slider with conversion
                    sliderWithConversion.AmountOfBits = ((TreeSliderWithConversion)property.UIControlUsed_Tree).AmountOfBits;
                    break;
                }
            }

            // From here the conversion branch repeats the plain one with conversion types: shared
            // registration plus SharedSliderWithConversion_ValueChanged in multiple mode, and
            // binding plus LinkedSliderWithConversion_ValueChanged otherwise.
            PropertyModel conversionProperty = null;
            if (IsMultipleNodes)
            {
                SelectAllControls.Add(TreeSettingNode.Name, sliderWithConversion);
                foreach (var item in TreeNodesMult)
                {
                    if (item == null) throw new Exception($"{pathToProperty} cannot be found in the tree to add to {TabNode.Name} for the pop-up settings");

                    //Link old propertiy to new UIelement
                    foreach (var property in ByteDictionary.GetByte(item.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (property.Name == item.Name)
                        {
                            // Linked properties must already hold a PopUpSliderWithConversion as
                            // their pop-up control, or the cast on the next line fails.
                            property.KeyOfControlToUpdate = TreeSettingNode.Name;
                            ((PopUpSliderWithConversion)property.UIControlUsed_PopUp).KeyToUpdate = TreeSettingNode.Name;
                            conversionProperty = property;
                            break;
                        }
                    }
                }
                treeModel.MultipleSettingsControls.Add(new MultipleSettingsControl() { control = sliderWithConversion, DependantPropertyPath = SettingNode.Attributes["DependantProperty"]?.Value, DependantPropertyValue = SettingNode.Attributes["DependantPropertyValueToActivate"]?.Value });
                sliderWithConversion.TreeSlider.ValueChanged += SharedSliderWithConversion_ValueChanged;
                sliderWithConversion.Header.Foreground = Brushes.Red;
            }
            else
            {
                if (ByteDictionary._propertyCache.TryGetValue(TreeSettingNode, out PropertyModel property2))
                {
                    CommonModule.CommonFunctions.BindData(property2, sliderWithConversion.TreeSlider, "TreeSlider", RangeBase.ValueProperty);

                    property2.UIControlUsed_PopUp = sliderWithConversion;

                    conversionProperty = property2;
                }
                else
                {
                    foreach (var property in ByteDictionary.GetByte(parentNodeAddress).Properties)
                    {
                        if (property.Name == TreeSettingNode.Name)
                        {
                            CommonModule.CommonFunctions.BindData(property, sliderWithConversion.TreeSlider, "TreeSlider", RangeBase.ValueProperty);

                            property.UIControlUsed_PopUp = sliderWithConversion;

                            conversionProperty = property;
                            break;
                        }
                    }
                }
                sliderWithConversion.TreeSlider.ValueChanged += LinkedSliderWithConversion_ValueChanged;
            }

            // Range and tooltip come from the matched property's TreeSliderWithConversion, so a
            // match is required here as in the plain branch.
            sliderWithConversion.SliderMax = ((TreeSliderWithConversion)conversionProperty.UIControlUsed_Tree).SliderMax;
            sliderWithConversion.SliderMin = ((TreeSliderWithConversion)conversionProperty.UIControlUsed_Tree).SliderMin;
            sliderWithConversion.ToolTip = ((TreeSliderWithConversion)conversionProperty.UIControlUsed_Tree).ToolTip;
        }

        /// <summary>
        /// Builds a PopUpSliderWithConversion for one tree setting. It works like the conversion
        /// branch of HandleMultiByteProperty_0_PopUp, but takes the bit count from the property's
        /// index range and leaves Description null when the attribute is absent.
        /// </summary>
        public void HandleSliderWithConversion_PopUp(XmlNode TreeSettingNode, XmlNode SettingNode, XmlNode TabNode,
            List<XmlNode> TreeNodesMult, BlockView newBlock, int StackCounter, bool IsVertical, bool IsMultipleNodes)
        {
            PopUpSliderWithConversion slider = new PopUpSliderWithConversion
            {
                DescriptionSlider = TreeSettingNode.Attributes["Description"]?.Value, //can be empty
                SettingNodePath = TreeSettingNode.ParentNode.ParentNode.Name + "/" + TreeSettingNode.ParentNode.Name + "/" + TreeSettingNode.Name
            };
            slider.Header.Text = SettingNode.Attributes["Title"]?.Value ?? TreeSettingNode.Attributes["Name"].Value; //check if there is a custom name otherwise put the name given in the Tree definition
            // This tooltip from the tree node is replaced at the end of the method by the tree
            // control's tooltip.
            slider.ToolTip = TreeSettingNode.Attributes["Tooltip"]?.Value;
            slider.Properties = SettingNode.Attributes["Path"].Value;

            newBlock.SettingsGrid.Children.Add(slider);
            if (IsVertical)
            {
                slider.SetValue(Grid.RowProperty, StackCounter);
            }
            else
            {
                slider.SetValue(Grid.ColumnProperty, StackCounter);
            }

            if (TreeSettingNode.Attributes["Tag"]?.Value.ToLower() == "engineering")
                CommonModule.CommonFunctions.BindData(treeModel, slider, "IsEngineeringVisibility", UIElement.VisibilityProperty);

            string parentNodeAddress = TreeSettingNode.ParentNode.Attributes["Address"].Value;

            // The bit width is the inclusive index span; for example, StartIndex 3 and EndIndex 6
            // give 6 - 3 + 1 = 4 bits.
            foreach (var property in ByteDictionary.GetByte(parentNodeAddress).Properties)
            {
                if (property.Name == TreeSettingNode.Name)
                {
                    CommonModule.CommonFunctions.BindData(property, slider.FinalVal, "FinalValue", TextBlock.TextProperty);              //bind the textblock showing the final value of the slider with conversion

                    slider.AmountOfBits = (property.EndIndex - property.StartIndex) + 1;                                                //amount of bits the slider is controlling
                    break;
                }
            }

            PropertyModel treeProperty = null;

            // Multiple and single modes follow the same steps as in
            // HandleMultiByteProperty_0_PopUp, using the conversion handlers.
            if (IsMultipleNodes)
            {
                SelectAllControls.Add(TreeSettingNode.Name, slider);
                foreach (var item in TreeNodesMult)
                {
                    // A path in the setting's Path list that resolved to no tree node stops the
                    // build with this message.
                    if (item == null) throw new Exception($"{SettingNode.Attributes["Path"].Value} cannot be found in the tree to add to {TabNode.Name} for the pop-up settings");
                    //Link old propertiy to new UIelement
                    foreach (var property in ByteDictionary.GetByte(item.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (property.Name == item.Name)
                        {
                            property.KeyOfControlToUpdate = TreeSettingNode.Name;
                            ((PopUpSliderWithConversion)property.UIControlUsed_PopUp).KeyToUpdate = TreeSettingNode.Name;
                            treeProperty = property;
                            break;
                        }
                    }
                }
                // The shared control is stored with its optional dependency path and activating
                // value, which are null when the attributes are absent.
                treeModel.MultipleSettingsControls.Add(new MultipleSettingsControl() { control = slider, DependantPropertyPath = SettingNode.Attributes["DependantProperty"]?.Value, DependantPropertyValue = SettingNode.Attributes["DependantPropertyValueToActivate"]?.Value });
                slider.TreeSlider.ValueChanged += SharedSliderWithConversion_ValueChanged;
                slider.Header.Foreground = Brushes.Red;
            }
            else
            {
                // Cache first, then a name scan of the parent byte; the match records this slider
                // as its pop-up control, so later multiple-mode calls can set its KeyToUpdate.
                if (ByteDictionary._propertyCache.TryGetValue(TreeSettingNode, out PropertyModel property2))
                {
                    CommonModule.CommonFunctions.BindData(property2, slider.TreeSlider, "TreeSlider", RangeBase.ValueProperty);

                    property2.UIControlUsed_PopUp = slider;

                    treeProperty = property2;
                }
                else
                {
                    foreach (var property in ByteDictionary.GetByte(parentNodeAddress).Properties)
                    {
                        if (property.Name == TreeSettingNode.Name)
                        {
                            CommonModule.CommonFunctions.BindData(property, slider.TreeSlider, "TreeSlider", RangeBase.ValueProperty);

                            property.UIControlUsed_PopUp = slider;

                            treeProperty = property;
                            break;
                        }
                    }
                }
                slider.TreeSlider.ValueChanged += LinkedSliderWithConversion_ValueChanged;
            }

            // If no property matched in either mode, treeProperty is still null here and these
            // lines throw.
            slider.SliderMax = ((TreeSliderWithConversion)treeProperty.UIControlUsed_Tree).SliderMax;
            slider.SliderMin = ((TreeSliderWithConversion)treeProperty.UIControlUsed_Tree).SliderMin;
            slider.ToolTip = ((TreeSliderWithConversion)treeProperty.UIControlUsed_Tree).ToolTip;
        }

        #region PopUp Settings

        /// <summary>
        /// Mastery pop-up and the window that hosts it, each created once as a static field; the
        /// window is 500 by 550 and opens centred on screen.
        /// </summary>
        public static MasteryPopUp MasteryUC = new MasteryPopUp() { DataContext = TreeSettingsModel.treeModel };
        public static Window MasteryWindow = new Window() { Title = "Mastery", Content = MasteryUC, Width = 500, Height = 550, WindowStartupLocation = WindowStartupLocation.CenterScreen };
        /// <summary>
        /// Shared TreeSettingsModel instance, used as the binding source for engineering visibility
        /// and as the holder of MultipleSettingsControls.
        /// </summary>
        public static TreeSettingsModel treeModel = new TreeSettingsModel();

        /// <summary>
        /// Counts the values a bit field can take. "a-b" is an inclusive range of b - a + 1 bits,
        /// so "4-6" gives 2^3 = 8; a single index such as "5" is one bit and gives 2.
        /// </summary>
        private int CalculateOptionCount(string bitsIndex)
        {
            if (bitsIndex.Contains("-"))
            {
                string[] segmented = bitsIndex.Split('-');
                return (int)Math.Pow(2, (int.Parse(segmented[1]) - int.Parse(segmented[0]) + 1));
            }
            else
            {
                return 2;
            }
        }

        /// <summary>
        /// Runs when a single-mode slider changes. If a shared control covers its property
        /// (KeyToUpdate set), that control's header turns red and its value is set to 0.
        /// SelectAllClick skips this while a shared handler is writing. DontUpdate keeps the reset
        /// to 0 from running the shared handler and sending 0 to every linked property.
        /// </summary>
        private void LinkedSliderWithConversion_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            DontUpdate = true;
            // The sender is the inner Slider, whose parent Grid sits directly inside the pop-up
            // control; the casts depend on that layout.
            PopUpSliderWithConversion PopUpSlider = (PopUpSliderWithConversion)((Grid)((Slider)sender).Parent).Parent;
            if (PopUpSlider.KeyToUpdate != null)
            {
                if (!SelectAllClick)
                {
                    ((PopUpSliderWithConversion)SelectAllControls[PopUpSlider.KeyToUpdate]).Header.Foreground = Brushes.Red;
                    ((PopUpSliderWithConversion)SelectAllControls[PopUpSlider.KeyToUpdate]).TreeSlider.Value = 0;
                }
            }
            DontUpdate = false;
        }

        /// <summary>
        /// Runs when a shared slider changes outside a Linked reset. Each comma-separated entry of
        /// Properties is a path under /IC/Modules/Tree in the current IC document. The matching
        /// property in each node's parent byte gets the slider value cast to int, which drops any
        /// fraction, so 3.7 becomes 3.
        /// </summary>
        private void SharedSliderWithConversion_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!DontUpdate)
            {
                PopUpSliderWithConversion PopUpSlider = (PopUpSliderWithConversion)((Grid)((Slider)sender).Parent).Parent;
                List<object> TreeNodesMult = new List<object>();
                // While this is true, Linked handlers fired by the writes below leave this shared
                // control alone instead of zeroing it.
                SelectAllClick = true;
                for (int i = 0; i < PopUpSlider.Properties.Split(',').Count(); i++)
                {
                    // A path that matches no node adds null, and reading its ParentNode below then
                    // throws.
                    TreeNodesMult.Add(CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + PopUpSlider.Properties.Split(',')[i]));
                }

                foreach (XmlNode item in TreeNodesMult)
                {
                    foreach (var property in ByteDictionary.GetByte(item.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (property.Name == item.Name)
                        {
                            property.TreeSlider = (int)PopUpSlider.TreeSlider.Value;
                            break;
                        }
                    }
                }
                SelectAllClick = false;

                // A black header marks that every linked property now holds this value.
                PopUpSlider.Header.Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// The plain-slider counterpart of LinkedSliderWithConversion_ValueChanged.
        /// </summary>
        private void LinkedSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Raising DontUpdate before zeroing the shared slider keeps SharedSlider_ValueChanged
            // from writing 0 to every linked property.
            DontUpdate = true;
            PopUpSlider PopUpSlider = (PopUpSlider)((Grid)((Slider)sender).Parent).Parent;
            if (PopUpSlider.KeyToUpdate != null)
            {
                if (!SelectAllClick)
                {
                    ((PopUpSlider)SelectAllControls[PopUpSlider.KeyToUpdate]).Header.Foreground = Brushes.Red;
                    ((PopUpSlider)SelectAllControls[PopUpSlider.KeyToUpdate]).TreeSlider.Value = 0;
                }
            }
            DontUpdate = false;
        }

        /// <summary>
        /// Hex/int version of the Linked handlers: the sender is the IntegerUpDown, and the shared
        /// input's Description turns red and its value is set to 0.
        /// </summary>
        private void LinkedHexIntInput_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            DontUpdate = true;
            PopUpHexIntInput popupHex = (PopUpHexIntInput)((Grid)((IntegerUpDown)sender).Parent).Parent;
            if (popupHex.KeyToUpdate != null)
            {
                if (!SelectAllClick)
                {
                    ((PopUpHexIntInput)SelectAllControls[popupHex.KeyToUpdate]).Description.Foreground = Brushes.Red;
                    ((PopUpHexIntInput)SelectAllControls[popupHex.KeyToUpdate]).TreeUpDownInt.Value = 0;
                }
            }
            DontUpdate = false;
        }

        /// <summary>
        /// The plain-slider counterpart of SharedSliderWithConversion_ValueChanged.
        /// </summary>
        private void SharedSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Skipped while a Linked handler is resetting this control, so a reset to 0 is not
            // sent to the linked properties.
            if (!DontUpdate)
            {
                PopUpSlider PopUpSlider = (PopUpSlider)((Grid)((Slider)sender).Parent).Parent;
                List<object> TreeNodesMult = new List<object>();
                SelectAllClick = true;
                for (int i = 0; i < PopUpSlider.Properties.Split(',').Count(); i++)
                {
                    TreeNodesMult.Add(CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + PopUpSlider.Properties.Split(',')[i]));
                }

                foreach (XmlNode item in TreeNodesMult)
                {
                    foreach (var property in ByteDictionary.GetByte(item.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (property.Name == item.Name)
                        {
                            // The double slider value is truncated to int before it is stored.
                            property.TreeSlider = (int)PopUpSlider.TreeSlider.Value;
                            break;
                        }
                    }
                }
                SelectAllClick = false;

                PopUpSlider.Header.Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// Sends a shared hex/int input's value to each linked property. A cleared box (null Value)
        /// writes nothing and leaves the header colour unchanged.
        /// </summary>
        private void SharedHexIntInput_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!DontUpdate)
            {
                PopUpHexIntInput popupHex = (PopUpHexIntInput)((Grid)((IntegerUpDown)sender).Parent).Parent;
                if (popupHex.TreeUpDownInt.Value == null)
                    return;
                List<object> TreeNodesMult = new List<object>();
                SelectAllClick = true;
                for (int i = 0; i < popupHex.Properties.Split(',').Count(); i++)
                {
                    TreeNodesMult.Add(CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + popupHex.Properties.Split(',')[i]));
                }

                foreach (XmlNode item in TreeNodesMult)
                {
                    foreach (var property in ByteDictionary.GetByte(item.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (property.Name == item.Name)
                        {
                            // A cleared box returns before this point, so Value holds a number
                            // here.
                            property.TreeSlider = popupHex.TreeUpDownInt.Value.Value;
                            break;
                        }
                    }
                }
                SelectAllClick = false;

                popupHex.Description.Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// Checkbox version of the Linked handlers. The CheckBox is a direct child of the
        /// PopUpCheckBox, and the shared checkbox is unchecked rather than zeroed.
        /// </summary>
        private void LinkedCheckBox_Click(object sender, RoutedEventArgs e)
        {
            DontUpdate = true;
            PopUpCheckBox PopUpCheck = (PopUpCheckBox)((CheckBox)sender).Parent;
            if (PopUpCheck.KeyToUpdate != null)
            {
                if (!SelectAllClick)
                {
                    ((PopUpCheckBox)SelectAllControls[PopUpCheck.KeyToUpdate]).PopUpCheckText.Foreground = Brushes.Red;
                    ((PopUpCheckBox)SelectAllControls[PopUpCheck.KeyToUpdate]).PopUpCheck.IsChecked = false;
                }
            }
            DontUpdate = false;
        }

        /// <summary>
        /// Writes the shared checkbox's state to TreeCheck on each linked property; IsChecked.Value
        /// requires the box not to be in the indeterminate (null) state.
        /// </summary>
        private void SharedCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (!DontUpdate)
            {
                PopUpCheckBox PopUpCheck = (PopUpCheckBox)((CheckBox)sender).Parent;
                List<object> TreeNodesMult = new List<object>();
                SelectAllClick = true;
                for (int i = 0; i < PopUpCheck.Properties.Split(',').Count(); i++)
                {
                    TreeNodesMult.Add(CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + PopUpCheck.Properties.Split(',')[i]));
                }

                foreach (XmlNode item in TreeNodesMult)
                {
                    foreach (var property in ByteDictionary.GetByte(item.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (property.Name == item.Name)
                        {
                            property.TreeCheck = PopUpCheck.PopUpCheck.IsChecked.Value;
                            break;
                        }
                    }
                }
                SelectAllClick = false;

                PopUpCheck.PopUpCheckText.Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// Radio version of the Linked handlers: the MouseDown sender is the StackPanel inside the
        /// PopUpRadio, and only the shared radio's header turns red, while its selection is left as
        /// it is.
        /// </summary>
        private void LinkedRadio_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DontUpdate = true;
            PopUpRadio PopUpRadio = (PopUpRadio)((StackPanel)sender).Parent;
            if (PopUpRadio.KeyToUpdate != null)
            {
                if (!SelectAllClick)
                {
                    ((PopUpRadio)SelectAllControls[PopUpRadio.KeyToUpdate]).RadioHeader.Foreground = Brushes.Red;
                }
            }
            DontUpdate = false;
        }

        /// <summary>
        /// Copies the state of every radio button in the shared control into each linked property's
        /// TreeRadioOptions, so the checked option's index becomes true and the others false.
        /// </summary>
        private void SharedRadio_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!DontUpdate)
            {
                PopUpRadio PopUpRadio = (PopUpRadio)((StackPanel)sender).Parent;
                List<object> TreeNodesMult = new List<object>();
                SelectAllClick = true;
                for (int i = 0; i < PopUpRadio.Properties.Split(',').Count(); i++)
                {
                    TreeNodesMult.Add(CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + PopUpRadio.Properties.Split(',')[i]));
                }

                foreach (XmlNode item in TreeNodesMult)
                {
                    foreach (var property in ByteDictionary.GetByte(item.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (property.Name == item.Name)
                        {
                            // Each radio button carries its option index in Tag, as unlabelled
                            // options get no button. Each property needs at least as many options.
                            foreach (var option in CommonModule.CommonFunctions.FindVisualChildren<RadioButton>(PopUpRadio.RadioStack))
                            {
                                if (option.IsChecked.Value)
                                {
                                    property.TreeRadioOptions[(int)option.Tag] = true;
                                }
                                else
                                {
                                    property.TreeRadioOptions[(int)option.Tag] = false;
                                }
                            }
                            break;
                        }
                    }
                }
                SelectAllClick = false;

                PopUpRadio.RadioHeader.Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// Combo version of the Linked handlers. The ComboBox sits in a StackPanel inside the
        /// PopUpComboBox, and SelectedIndex -1 clears the shared combo's selection.
        /// </summary>
        private void LinkedComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            DontUpdate = true;
            PopUpComboBox PopUpCombo = (PopUpComboBox)((StackPanel)((ComboBox)sender).Parent).Parent;
            if (PopUpCombo.KeyToUpdate != null)
            {
                if (!SelectAllClick)
                {
                    ((PopUpComboBox)SelectAllControls[PopUpCombo.KeyToUpdate]).ComboText.Foreground = Brushes.Red;
                    ((PopUpComboBox)SelectAllControls[PopUpCombo.KeyToUpdate]).ComboBox.SelectedIndex = -1;
                }
            }
            DontUpdate = false;
        }
        /// <summary>
        /// Pushes the shared selection into each linked property's own PopUpComboBox rather than
        /// writing a property value, so each linked property's pop-up control must be a
        /// PopUpComboBox.
        /// </summary>
        private void SharedComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!DontUpdate)
            {
                PopUpComboBox PopUpCombo = (PopUpComboBox)((StackPanel)((ComboBox)sender).Parent).Parent;
                List<object> TreeNodesMult = new List<object>();
                SelectAllClick = true;
                for (int i = 0; i < PopUpCombo.Properties.Split(',').Count(); i++)
                {
                    TreeNodesMult.Add(CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + PopUpCombo.Properties.Split(',')[i]));
                }

                foreach (XmlNode item in TreeNodesMult)
                {
                    foreach (var property in ByteDictionary.GetByte(item.ParentNode.Attributes["Address"].Value).Properties)
                    {
                        if (property.Name == item.Name)
                        {
                            // The same index is assigned on every pass; the pass count is the
                            // property's number of radio options.
                            for (int i = 0; i < property.TreeRadioOptions.Count; i++)
                            {
                                ((PopUpComboBox)property.UIControlUsed_PopUp).ComboBox.SelectedIndex = PopUpCombo.ComboBox.SelectedIndex;
                            }
                            break;
                        }
                    }
                }
                SelectAllClick = false;

                PopUpCombo.ComboText.Foreground = Brushes.Black;
            }
        }

        #endregion

        #region UIElements Setters

        /// <summary>
        /// Puts a control in grid row stackCounter when the layout is vertical and in that column
        /// otherwise, the same placement the Handle methods do inline.
        /// </summary>
        private void SetGridPosition(UIElement control, int stackCounter, bool isVertical)
        {
            if (isVertical)
            {
                control.SetValue(Grid.RowProperty, stackCounter);
            }
            else
            {
                control.SetValue(Grid.ColumnProperty, stackCounter);
            }
        }

        /// <summary>
        /// Sets the text only when the setting node has a non-empty Title, so the control's
        /// existing text stays as the fallback.
        /// </summary>
        private void ApplyTitleFromSetting(XmlNode settingNode, TextBlock targetTextBlock)
        {
            string title = settingNode.Attributes["Title"]?.Value;
            if (!string.IsNullOrEmpty(title))
            {
                targetTextBlock.Text = title;
            }
        }
        #endregion
    }
}
