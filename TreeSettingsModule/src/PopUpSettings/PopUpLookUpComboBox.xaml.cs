/*
 * Drives a combo box whose items each stand for a set of values across several tree setting paths.
 * On load it records each path's current value and selects the first item whose values match every
 * path, or no item at all. When the selection changes, each path's property model receives that
 * item's value, or its recorded value when nothing is selected. Before that value is assigned, the
 * property's control bindings are pushed back to the model. Property models come from a shared
 * cache, or from the byte that owns the setting's XML node.
 */
#pragma warning disable CS8618, CS8625, CS8602, CS8604

using CommonModule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TreeSettingsModule.UserControls;

namespace TreeSettingsModule.PopUpSettings
{
    public partial class PopUpLookUpComboBox : UserControl
    {
        private bool usercontrolloaded = false;

        /// <summary>
        /// Maps a setting path under /IC/Modules/Tree to one value per combo box item; the position
        /// in the list is the item index.
        /// </summary>
        public Dictionary<string, List<int>> PathAndValues { get; set; } = new Dictionary<string, List<int>>();
        /// <summary>
        /// Value each path had when the control loaded; ComboBox_Loaded fills it and
        /// SelectionChanged reads it back when the selection becomes -1.
        /// </summary>
        public Dictionary<string, int> PrevPathAndValue { get; set; } = new Dictionary<string, int>();
        public List<string> OptionNames { get; set; } = new List<string>();

        public PopUpLookUpComboBox()
        {
            InitializeComponent();
        }
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            int selectedIndex = ComboBox.SelectedIndex;



            foreach (var kvp in PathAndValues)
            {
                PropertyModel primaryRefData = GetPropertyModel(kvp.Key);
                // -1 means no item is selected, so the path falls back to its recorded value. That
                // lookup needs ComboBox_Loaded to have run first, or the key is missing and it
                // throws.
                int transferValue = selectedIndex != -1 ? kvp.Value[selectedIndex] : PrevPathAndValue[kvp.Key];

                // Pushes the control's current value into its bound source before the new value is
                // assigned below.
                UpdateControlBindingSource(primaryRefData);
                ApplyPropertyValue(primaryRefData, transferValue, kvp.Key);
            }


        }


        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // will contain all the indexes of all the combobox items. these have to interpret the same value
            List<int> IndexFoundInAllComboBoxItems = new List<int>();
            bool firstPath = true;


            foreach (var kvp in PathAndValues)
            {
                PropertyModel primaryRefData = GetPropertyModel(kvp.Key);

                // Store previous value for each property  
                var controlType = primaryRefData.TypeOfControl;
                switch (controlType)
                {
                    case "TreeSlider":
                    case "MultiByteProperty_0":
                    case "TreeHexIntInput":
                        // All three numeric control kinds keep their value in TreeSlider.
                        PrevPathAndValue[kvp.Key] = primaryRefData.TreeSlider;
                        break;
                    case "TreeRadio":
                        // Index of the selected radio option, or -1 when none is set.
                        PrevPathAndValue[kvp.Key] = primaryRefData.TreeRadioOptions.IndexOf(true);
                        break;
                    case "TreeCheck":
                        PrevPathAndValue[kvp.Key] = primaryRefData.TreeCheck ? 1 : 0;
                        break;
                    default:
                        throw new Exception("Error with LookUpSlider: Path = " + kvp.Key + " points to an unsupported control.");
                }

                // After the first path, keep only the intersection; the first path initializes the list.
                if (!firstPath)
                {
                    // Iterates a copy so entries can be removed inside the loop. Each list must be
                    // at least as long as any index kept from the first list, or the lookup
                    // throws.
                    foreach (int index in IndexFoundInAllComboBoxItems.ToList())
                    {
                        if (!IsValueMatch(primaryRefData, kvp.Value[index]))
                        {
                            IndexFoundInAllComboBoxItems.Remove(index);
                        }
                    }
                }
                else
                {
                    firstPath = false;
                    for (int index = 0; index < kvp.Value.Count; index++)
                    {
                        if (IsValueMatch(primaryRefData, kvp.Value[index]))
                        {
                            IndexFoundInAllComboBoxItems.Add(index);
                        }
                    }
                }
            }


            // Example: A has [0,1,2] and is currently 1, B has [5,5,7] and is currently 5. The
            // first path keeps index 1, B's entry at 1 is 5 so it stays, and item 1 is selected.
            // Setting SelectedIndex to a different value raises SelectionChanged, which reapplies
            // that item's values.
            if (IndexFoundInAllComboBoxItems.Count > 0)
            {
                ComboBox.SelectedIndex = IndexFoundInAllComboBoxItems[0];
            }
            else
            {
                ComboBox.SelectedIndex = -1; // no matching config found so, set the control to a 'blank' state.
            }

            usercontrolloaded = true;
        }


        private bool IsValueMatch(PropertyModel property, int val)
        {
            switch (property.TypeOfControl)
            {
                case "TreeSlider":
                case "MultiByteProperty_0":
                case "TreeHexIntInput":
                    return property.TreeSlider == val;

                case "TreeCheck":
                    // A checked box matches 1 and an unchecked one matches 0; any other value
                    // never matches.
                    return (property.TreeCheck && val == 1) || (!property.TreeCheck && val == 0);

                case "TreeRadio":
                    return property.TreeRadioOptions.IndexOf(true) == val;
                default:
                    // Unsupported control types match nothing; ComboBox_Loaded already throws for
                    // them before it gets here.
                    return false;
            }
        }

        private PropertyModel GetPropertyModel(string pathKey)
        {
            // Resolves the path relative to the tree module node and throws when the node does not
            // exist.
            var settingNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + pathKey) ?? throw new Exception("Error with LookUpSlider: Path = " + pathKey + " can not be found");

            // Check cache first
            if (ByteDictionary._propertyCache.TryGetValue(settingNode, out var cachedPropertyModel))
            {

                return cachedPropertyModel;
            }


            // On a cache miss the owning byte is found by the parent node's Address attribute, and
            // the property is matched by element name.
            var byteModel = ByteDictionary.GetByte(settingNode.ParentNode?.Attributes?["Address"]?.Value);
            return byteModel.Properties.FirstOrDefault(p => p.Name == settingNode.Name) ?? throw new Exception($"PropertyModel for path '{pathKey}' could not be matched.");
        }

        /// <summary>
        /// Calls UpdateSource on the binding of whichever UI control shows the property, so the
        /// control's current value is written into the property model. Control types not listed are
        /// left alone. Radio buttons and combo box items each carry their own binding, so every one
        /// of them is updated.
        /// </summary>
        private void UpdateControlBindingSource(PropertyModel propModel)
        {
            switch (propModel.UIControlUsed_Tree)
            {
                case TreeSliderWithConversion sliderWithConversion:
                    sliderWithConversion.TreeSlider
                        .GetBindingExpression(Slider.ValueProperty)?.UpdateSource();
                    break;

                case TreeSliderWithoutConversion sliderWithoutConversion:
                    sliderWithoutConversion.TreeSlider
                        .GetBindingExpression(Slider.ValueProperty)?.UpdateSource();
                    break;

                case TreeViewItem treeViewItem:
                    // Radio button - update all its bindings
                    foreach (var radioButton in treeViewItem.Items.OfType<RadioButton>())
                    {
                        radioButton.GetBindingExpression(RadioButton.IsCheckedProperty)?.UpdateSource();
                    }
                    break;

                case TreeComboBox comboBox:
                    // Update selection status of all items
                    foreach (var comboItem in comboBox.ComboBoxControl.Items.OfType<ComboBoxItem>())
                    {
                        comboItem.GetBindingExpression(ComboBoxItem.IsSelectedProperty)?.UpdateSource();
                    }

                    break;

                case TreeHexIntInput hexInput:
                    hexInput.TreeUpDownInt
                        .GetBindingExpression(Xceed.Wpf.Toolkit.IntegerUpDown.ValueProperty)?.UpdateSource();
                    break;

                case TreeCheckBox checkBox:
                    checkBox.Checkbox
                        .GetBindingExpression(CheckBox.IsCheckedProperty)?.UpdateSource();
                    break;
            }
        }

        private void ApplyPropertyValue(PropertyModel propModel, int targetValue, string pathKey)
        {
            switch (propModel.TypeOfControl)
            {
                case "TreeSlider":
                case "MultiByteProperty_0":
                case "TreeHexIntInput":
                    propModel.TreeSlider = targetValue;
                    break;

                case "TreeRadio":
                    // -1 comes from a radio property that had no option selected at load. The
                    // combo box form is cleared and the model is flagged to reset its bindings
                    // instead of setting an option.
                    if (targetValue == -1)
                    {
                        if (propModel.UIControlUsed_Tree is TreeComboBox tci)
                        {
                            tci.ComboBoxControl.SelectedItem = null;
                        }
                        propModel.ShouldBindingsBeReset = true;
                    }
                    else
                    {
                        // Sets only the option at that index to true.
                        propModel.TreeRadioOptions[targetValue] = true;
                    }
                    break;

                case "TreeCheck":
                    // Only values above 1 are rejected; 0 and any other value not equal to 1 give
                    // an unchecked box.
                    if (targetValue > 1)
                        throw new Exception("Error with LookUpSlider: Path = " + pathKey + " is a checkbox and cannot have a value other than 0 or 1");
                    propModel.TreeCheck = (targetValue == 1);
                    break;

                default:
                    throw new Exception("Error with LookUpSlider: Path = " + pathKey + " points to an unsupported control.");
            }
        }
    }
}
