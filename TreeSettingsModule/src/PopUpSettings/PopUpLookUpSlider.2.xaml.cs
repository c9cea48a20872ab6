/*
 * Drives a group of tree settings from a single slider: each slider position above zero selects,
 * for every configured path, one preset value to write into that setting's model, and position
 * zero puts back the values the settings held when the control first loaded. Paths are resolved
 * under /IC/Modules/Tree in the current IC document, and the parent element's Address attribute
 * picks the byte whose property list holds the setting with the node's name. The Loaded handler
 * fills PrevPathAndValue once, and the ValueChanged handler reads it for position zero, so that
 * snapshot must exist before the slider is moved back to zero. Each supported control type has its
 * own switch case, and any other type raises an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using CommonModule;
using TreeSettingsModule.UserControls;
using Xceed.Wpf.Toolkit.Primitives;

namespace TreeSettingsModule.PopUpSettings
{
    /// <summary>
    /// Interaction logic for PopUpLookUpSlider.xaml
    /// </summary>
    public partial class PopUpLookUpSlider : UserControl
    {
        /// <summary>
        /// Set after the first Loaded run so that later Loaded events, which WPF raises each time
        /// the control re-enters the visual tree, do not overwrite the snapshot taken the first
        /// time.
        /// </summary>
        private bool usercontrolloaded = false;

        public PopUpLookUpSlider()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Maps each path below /IC/Modules/Tree to its preset values. Slider position i uses the
        /// entry at index i - 1, so each list needs one entry for every position from 1 up to the
        /// slider's maximum. For example, with a list of [5, 7], position 2 writes 7.
        /// </summary>
        public Dictionary<string,List<int>> PathAndValues { get; set; } = new Dictionary<string, List<int>>();

        /// <summary>
        /// Holds, for each path, the value it had at first load, and slider position zero writes
        /// these values back. Radio settings store the index of the first selected option, or -1
        /// when none is selected. Checkboxes store 1 or 0.
        /// </summary>
        public Dictionary<string, int> PrevPathAndValue { get; set; } = new Dictionary<string, int>();

        /// <summary>
        /// Labels for the slider positions, indexed directly by position. When the list is
        /// non-empty it needs an entry for position 0 and for every position up to the maximum.
        /// When it is empty, the numeric slider value is shown instead.
        /// </summary>
        public List<string> OptionNames { get; set; } = new List<string>();

        /// <summary>
        /// Refreshes the label, then applies the slider's new position to every configured path,
        /// writing either the preset for that position or the value recorded at load.
        /// </summary>
        private void TreeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates the double slider value, so a fractional position such as 2.6 is
            // treated as 2.
            int i = (int)TreeSlider.Value;

            if (OptionNames.Count > 0)
            {
                TreeValueText.Text = OptionNames[i];
            }
            else
            {
                TreeValueText.Text = TreeSlider.Value.ToString();
            }

            // Paths are processed one after another, so an exception on one path leaves the paths
            // already handled in this loop updated.
            foreach (var itemset in PathAndValues)
            {
                // The key is appended to an absolute XPath, so it must be a path relative to the
                // Tree element.
                XmlNode node = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + itemset.Key);

                // A path that matches no node in the current document stops the whole update with
                // an exception.
                if (node == null)
                {
                    throw new Exception("Error with LookUpSlider: Path = " + itemset.Key + " can not be found");
                }

                // The parent element's Address attribute is the lookup key into ByteDictionary.
                // The setting itself is then found by comparing its node name with the property
                // names of that byte.
                IEnumerable<PropertyModel> propertiesInTree = ByteDictionary.GetByte(node.ParentNode.Attributes["Address"].Value).Properties;

                foreach (PropertyModel property in propertiesInTree)
                {
                    if (property.Name == node.Name)
                    {
                        // Positions above zero take the preset at index i - 1. Position zero
                        // restores the value recorded at load, in the else branch.
                        if (i != 0 )
                        {
                            switch (property.TypeOfControl)
                            {
                                // Before the model value is replaced, UpdateSource pushes the
                                // slider control's current value back into its binding source, for
                                // whichever of the two slider control types is in use.
                                case "TreeSlider":
                                    if (property.UIControlUsed_Tree.GetType() == typeof(TreeSliderWithConversion))
                                    {
                                        ((TreeSliderWithConversion)property.UIControlUsed_Tree).TreeSlider.GetBindingExpression(System.Windows.Controls.Primitives.RangeBase.ValueProperty).UpdateSource();
                                    }
                                    else if (property.UIControlUsed_Tree.GetType() == typeof(TreeSliderWithoutConversion))
                                    {
                                        ((TreeSliderWithoutConversion)property.UIControlUsed_Tree).TreeSlider.GetBindingExpression(System.Windows.Controls.Primitives.RangeBase.ValueProperty).UpdateSource();
                                    }
                                    // For i = 3 this takes the third list entry, itemset.Value[2].
                                    property.TreeSlider = itemset.Value[i - 1];
                                    break;
                                // Handled the same way as TreeSlider: the slider control's binding
                                // is flushed and the preset goes into TreeSlider.
                                case "MultiByteProperty_0":
                                    if (property.UIControlUsed_Tree.GetType() == typeof(TreeSliderWithConversion))
                                    {
                                        ((TreeSliderWithConversion)property.UIControlUsed_Tree).TreeSlider.GetBindingExpression(System.Windows.Controls.Primitives.RangeBase.ValueProperty).UpdateSource();
                                    }
                                    else if (property.UIControlUsed_Tree.GetType() == typeof(TreeSliderWithoutConversion))
                                    {
                                        ((TreeSliderWithoutConversion)property.UIControlUsed_Tree).TreeSlider.GetBindingExpression(System.Windows.Controls.Primitives.RangeBase.ValueProperty).UpdateSource();
                                    }
                                    property.TreeSlider = itemset.Value[i - 1];
                                    break;
                                // Radio settings can be shown as radio buttons or as a combo box.
                                // The binding of every item is flushed before the option chosen by
                                // the preset is set.
                                case "TreeRadio":
                                    if (property.UIControlUsed_Tree.GetType() == typeof(TreeRadioButton))
                                    {
                                        foreach (RadioButton item in ((TreeRadioButton)property.UIControlUsed_Tree).Items)
                                        {
                                            item.GetBindingExpression(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty).UpdateSource();
                                        }
                                    }
                                    else if (property.UIControlUsed_Tree.GetType() == typeof(TreeComboBox))
                                    {
                                        foreach (ComboBoxItem item in ((TreeComboBox)property.UIControlUsed_Tree).ComboBoxControl.Items)
                                        {
                                            item.GetBindingExpression(System.Windows.Controls.Primitives.Selector.IsSelectedProperty).UpdateSource();
                                        }
                                    }
                                    // The preset is an option index, not a value, so it must lie
                                    // within the range of TreeRadioOptions. For a preset of 2, the
                                    // third option is set to true. Only that entry is written
                                    // here.
                                    property.TreeRadioOptions[itemset.Value[i - 1]] = true;
                                    break;
                                // Assumes the control is a TreeHexIntInput. The integer up-down
                                // binding is flushed and the preset is stored in TreeSlider.
                                case "TreeHexIntInput":
                                    ((TreeHexIntInput)property.UIControlUsed_Tree).TreeUpDownInt.GetBindingExpression(Xceed.Wpf.Toolkit.Primitives.UpDownBase<int?>.ValueProperty).UpdateSource();
                                    property.TreeSlider = itemset.Value[i - 1];
                                    break;
                                // Checkbox presets must be 0 or 1. A value above 1 throws, and any
                                // other value except 1 sets TreeCheck to false.
                                case "TreeCheck":
                                    if (itemset.Value[i - 1] > 1)
                                    {
                                        throw new Exception("Error with LookUpSlider: Path = " + itemset.Key + " is a checkbox and can not have a value other than 0 or 1");
                                    }
                                    ((TreeCheckBox)property.UIControlUsed_Tree).Checkbox.GetBindingExpression(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty).UpdateSource();
                                    property.TreeCheck = itemset.Value[i - 1] == 1;
                                    break;
                                // Control types not listed above cannot be driven by this slider
                                // and stop the update with an exception.
                                default:
                                    throw new Exception("Error with LookUpSlider: Path = " + itemset.Key + " points to a control that is not supported within the LookUpSlider");
                            }
                        }
                        else
                        {
                            // Mirrors the branch above, but every value comes from
                            // PrevPathAndValue. That lookup throws KeyNotFoundException if Loaded
                            // has not yet recorded this path.
                            switch (property.TypeOfControl)
                            {
                                case "TreeSlider":
                                    if (property.UIControlUsed_Tree.GetType() == typeof(TreeSliderWithConversion))
                                    {
                                        ((TreeSliderWithConversion)property.UIControlUsed_Tree).TreeSlider.GetBindingExpression(System.Windows.Controls.Primitives.RangeBase.ValueProperty).UpdateSource();
                                    }
                                    else if (property.UIControlUsed_Tree.GetType() == typeof(TreeSliderWithoutConversion))
                                    {
                                        ((TreeSliderWithoutConversion)property.UIControlUsed_Tree).TreeSlider.GetBindingExpression(System.Windows.Controls.Primitives.RangeBase.ValueProperty).UpdateSource();
                                    }
                                    property.TreeSlider = PrevPathAndValue[itemset.Key];
                                    break;
                                case "MultiByteProperty_0":
                                    if (property.UIControlUsed_Tree.GetType() == typeof(TreeSliderWithConversion))
                                    {
                                        ((TreeSliderWithConversion)property.UIControlUsed_Tree).TreeSlider.GetBindingExpression(System.Windows.Controls.Primitives.RangeBase.ValueProperty).UpdateSource();
                                    }
                                    else if (property.UIControlUsed_Tree.GetType() == typeof(TreeSliderWithoutConversion))
                                    {
                                        ((TreeSliderWithoutConversion)property.UIControlUsed_Tree).TreeSlider.GetBindingExpression(System.Windows.Controls.Primitives.RangeBase.ValueProperty).UpdateSource();
                                    }
                                    property.TreeSlider = PrevPathAndValue[itemset.Key];
                                    break;
                                case "TreeRadio":
                                    if (property.UIControlUsed_Tree.GetType() == typeof(TreeRadioButton))
                                    {
                                        foreach (RadioButton item in ((TreeRadioButton)property.UIControlUsed_Tree).Items)
                                        {
                                            item.GetBindingExpression(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty).UpdateSource();
                                        }
                                    }
                                    else if (property.UIControlUsed_Tree.GetType() == typeof(TreeComboBox))
                                    {
                                        foreach (ComboBoxItem item in ((TreeComboBox)property.UIControlUsed_Tree).ComboBoxControl.Items)
                                        {
                                            item.GetBindingExpression(System.Windows.Controls.Primitives.Selector.IsSelectedProperty).UpdateSource();
                                        }
                                    }
                                    // -1 marks a radio setting that had no option selected at
                                    // load. Instead of selecting an option, the combo box
                                    // selection is cleared and ShouldBindingsBeReset is set.
                                    if (PrevPathAndValue[itemset.Key] == -1)
                                    {
                                        if (property.UIControlUsed_Tree.GetType() == typeof(TreeComboBox))
                                        {
                                            ((TreeComboBox)property.UIControlUsed_Tree).ComboBoxControl.SelectedItem = null;
                                        }
                                        property.ShouldBindingsBeReset = true;
                                    }
                                    else
                                    {
                                        // Otherwise the option recorded at load is selected again
                                        // by its index.
                                        property.TreeRadioOptions[PrevPathAndValue[itemset.Key]] = true;
                                    }
                                    break;
                                case "TreeHexIntInput":
                                    ((TreeHexIntInput)property.UIControlUsed_Tree).TreeUpDownInt.GetBindingExpression(Xceed.Wpf.Toolkit.Primitives.UpDownBase<int?>.ValueProperty).UpdateSource();
                                    property.TreeSlider = PrevPathAndValue[itemset.Key];
                                    break;
                                // Loaded only stores 0 or 1 for checkboxes, but PrevPathAndValue
                                // is public and can hold other values, which this check rejects.
                                case "TreeCheck":
                                    if (PrevPathAndValue[itemset.Key] > 1)
                                    {
                                        throw new Exception("Error with LookUpSlider: Path = " + itemset.Key + " is a checkbox and can not have a value other than 0 or 1");
                                    }
                                    ((TreeCheckBox)property.UIControlUsed_Tree).Checkbox.GetBindingExpression(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty).UpdateSource();
                                    property.TreeCheck = PrevPathAndValue[itemset.Key] == 1;
                                    break;
                                default:
                                    throw new Exception("Error with LookUpSlider: Path = " + itemset.Key + " points to a control that is not supported within the LookUpSlider");
                            }
                        }
                        // Leaves the property loop after the first property with a matching name,
                        // so any later property with the same name is not touched.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Records the current model value of each configured setting into PrevPathAndValue, so
        /// that slider position zero can restore it. Also sets the initial label to the first
        /// option name or to the slider value.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs only on the first Loaded event.
            if (!usercontrolloaded)
            {
                // The label shows OptionNames[0] regardless of the slider's starting value, while
                // the fallback shows the actual slider value.
                if (OptionNames.Count > 0)
                {
                    TreeValueText.Text = OptionNames[0];
                }
                else
                {
                    TreeValueText.Text = TreeSlider.Value.ToString();
                }

                // Uses the same path lookup as TreeSlider_ValueChanged and throws under the same
                // conditions, so a missing path or an unsupported control is reported as soon as
                // the control loads.
                foreach (var itemset in PathAndValues)
                {
                    XmlNode node = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + itemset.Key);

                    if (node == null)
                    {
                        throw new Exception("Error with LookUpSlider: Path = " + itemset.Key + " can not be found");
                    }

                    // The byte is found by the parent's Address attribute, exactly as in the
                    // ValueChanged handler.
                    IEnumerable<PropertyModel> properties = ByteDictionary.GetByte(node.ParentNode.Attributes["Address"].Value).Properties;

                    foreach (PropertyModel property in properties)
                    {

                        if (property.Name == node.Name)
                        {
                            switch (property.TypeOfControl)
                            {
                                case "TreeSlider":
                                    PrevPathAndValue[itemset.Key] = property.TreeSlider;
                                    break;
                                case "MultiByteProperty_0":
                                    PrevPathAndValue[itemset.Key] = property.TreeSlider;
                                    break;
                                // Stores the index of the first option set to true. For options
                                // [false, true, false] the recorded value is 1, and with no true
                                // option it is -1.
                                case "TreeRadio":
                                    if (property.TreeRadioOptions.Contains(true))
                                    {
                                        for (int i = 0; i < property.TreeRadioOptions.Count; i++)
                                        {
                                            if (property.TreeRadioOptions[i])
                                            {
                                                PrevPathAndValue[itemset.Key] = i;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        PrevPathAndValue[itemset.Key] = -1;
                                    }
                                    break;
                                case "TreeHexIntInput":
                                    PrevPathAndValue[itemset.Key] = property.TreeSlider;
                                    break;
                                // Checkbox state is stored as 1 for checked and 0 for unchecked,
                                // matching how the ValueChanged handler reads it back.
                                case "TreeCheck":
                                    if (property.TreeCheck)
                                    {
                                        PrevPathAndValue[itemset.Key] = 1;
                                    }
                                    else
                                    {
                                        PrevPathAndValue[itemset.Key] = 0;
                                    }
                                    break;
                                default:
                                    throw new Exception("Error with LookUpSlider: Path = " + itemset.Key + " points to a control that is not supported within the LookUpSlider");
                            }
                            // As in the ValueChanged handler, only the first matching property is
                            // recorded.
                            break;
                        }

                    }                   

                }
                // Set only after every path has been processed, so if an exception is thrown
                // above, the next Loaded event records the values again.
                usercontrolloaded = true;
            }
        }
    }
}
