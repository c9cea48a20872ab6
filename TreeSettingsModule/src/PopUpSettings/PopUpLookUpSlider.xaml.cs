/*
 * Drives several tree settings from one slider of preset positions. On first load it records each
 * target setting's current value; position 0 restores those recorded values, and any higher
 * position n applies the n-th value from each path's list. Each setting is found by its path in
 * the current IC document and resolved to a PropertyModel; its control first pushes its shown
 * value to the binding source, then the new value is written according to the control type.
 */
using CommonModule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml;

namespace TreeSettingsModule.PopUpSettings
{
	/// <summary>
	/// Interaction logic for PopUpLookUpSlider.xaml
	/// </summary>
	public partial class PopUpLookUpSlider : UserControl
	{

		/// <summary>
		/// Maps each path under /IC/Modules/Tree/ to its preset values; slider position n uses
		/// entry n-1, so each list needs at least as many entries as the slider's highest position.
		/// </summary>
		public Dictionary<string, List<int>> PathAndValues { get; set; } = new Dictionary<string, List<int>>();
		/// <summary>
		/// Filled by UserControl_Loaded; position 0 reads it, so every path in PathAndValues must
		/// be recorded here before position 0 is applied.
		/// </summary>
		public Dictionary<string, int> PrevPathAndValue { get; set; } = new Dictionary<string, int>();
		public List<string> OptionNames { get; set; } = new List<string>();
		private bool usercontrolloaded = false;

		public PopUpLookUpSlider()
		{
			this.InitializeComponent();
		}

		private void TreeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// The slider value is truncated to a whole index; when OptionNames has no entry for
			// it, the raw number is shown instead.
			int currentIndex = (int)TreeSlider.Value;

			// Update display text
			TreeValueText.Text = (OptionNames.Count > 0 && currentIndex < OptionNames.Count)
				? OptionNames[currentIndex]
				: TreeSlider.Value.ToString();

			// Apply the selected control value for each path
			foreach (var kvp in PathAndValues)
			{
				string pathKey = kvp.Key;
				List<int> values = kvp.Value;

				// Get the property model for this path
				PropertyModel propModel = GetPropertyModel(pathKey);

				// Determine which value to apply to the control
				int targetValue = currentIndex == 0 ? PrevPathAndValue[pathKey] : values[currentIndex - 1];

				// Synchronize the control with its underlying binding source
				UpdateControlBindingSource(propModel);

				// Apply the new property value
				ApplyPropertyValue(propModel, targetValue, pathKey);
			}
		}
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Returns on later Loaded events, e.g. when the popup is shown again, so the values
			// captured the first time are not replaced by presets applied since.
			if (usercontrolloaded)
			{
				return;
			}

			TreeValueText.Text = OptionNames.Count > 0 ? OptionNames[0] : TreeSlider.Value.ToString();

			foreach (KeyValuePair<string, List<int>> kvp in PathAndValues)
			{
				string path = kvp.Key;

				PropertyModel propModel = GetPropertyModel(path);
				switch (propModel.TypeOfControl)
				{
					case "TreeSlider":
					case "MultiByteProperty_0":
					case "TreeHexIntInput":
						PrevPathAndValue[path] = propModel.TreeSlider;
						break;
					case "TreeRadio":
						// IndexOf(true) yields -1 when no option is selected, which
						// ApplyPropertyValue later treats as restoring an empty selection.
						PrevPathAndValue[path] = propModel.TreeRadioOptions.IndexOf(true);
						break;
					case "TreeCheck":
						PrevPathAndValue[path] = propModel.TreeCheck ? 1 : 0;
						break;
					default:
						throw new Exception("Error with LookUpSlider: Path = " + path + " points to an unsupported control.");
				}
			}
			usercontrolloaded = true;
		}
		private PropertyModel GetPropertyModel(string pathKey)
		{
			// The path is appended to an absolute XPath, so it is evaluated from the document
			// root; a node that is not found throws.
			XmlNode settingNode = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement
				.SelectSingleNode("/IC/Modules/Tree/" + pathKey)
				?? throw new Exception("Error with LookUpSlider: Path = " + pathKey + " can not be found");

			if (ByteDictionary._propertyCache.TryGetValue(settingNode, out var cachedProp))
				return cachedProp;

			// On a cache miss, the parent element's Address attribute (null if absent) goes to
			// ByteDictionary.GetByte, and the property whose Name matches the node's element name
			// is taken.
			return ByteDictionary.GetByte(settingNode.ParentNode?.Attributes?["Address"]?.Value)
				.Properties
				.FirstOrDefault(p => p.Name == settingNode.Name)
				?? throw new Exception($"PropertyModel for path '{pathKey}' could not be matched.");
		}

		/// <summary>
		/// Commits the value the property's tree control currently shows to its binding source
		/// before the model is overwritten; control types not listed are left untouched.
		/// </summary>
		private void UpdateControlBindingSource(PropertyModel propModel)
		{
			Control control = propModel.UIControlUsed_Tree;

			switch (control)
			{
				case TreeSettingsModule.UserControls.TreeSliderWithConversion treeSliderWithConversion:
					treeSliderWithConversion.TreeSlider.GetBindingExpression(Slider.ValueProperty)?.UpdateSource();
					break;

				case TreeSettingsModule.UserControls.TreeSliderWithoutConversion treeSliderWithoutConversion:
					treeSliderWithoutConversion.TreeSlider.GetBindingExpression(Slider.ValueProperty)?.UpdateSource();
					break;

				case TreeViewItem treeRadioItem:
					foreach (RadioButton radioBtn in treeRadioItem.Items.OfType<RadioButton>())
					{
						radioBtn.GetBindingExpression(RadioButton.IsCheckedProperty)?.UpdateSource();
					}
					break;

				case TreeSettingsModule.UserControls.TreeComboBox treeCombo:
					foreach (ComboBoxItem comboItem in treeCombo.ComboBoxControl.Items.OfType<ComboBoxItem>())
					{
						comboItem.GetBindingExpression(ComboBoxItem.IsSelectedProperty)?.UpdateSource();
					}
					break;

				case TreeSettingsModule.UserControls.TreeHexIntInput treeHexInt:
					treeHexInt.TreeUpDownInt.GetBindingExpression(Xceed.Wpf.Toolkit.IntegerUpDown.ValueProperty)?.UpdateSource();
					break;

				case TreeSettingsModule.UserControls.TreeCheckBox treeCheckbox:
					treeCheckbox.Checkbox.GetBindingExpression(CheckBox.IsCheckedProperty)?.UpdateSource();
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
					// -1 is the value recorded for a radio group with nothing selected, so it
					// clears any combo selection and flags the bindings for reset instead of
					// indexing the options.
					if (targetValue == -1)
					{
						// For "None" selection - deselect all radio buttons
						if (propModel.UIControlUsed_Tree is TreeSettingsModule.UserControls.TreeComboBox treeCombo)
						{
							treeCombo.ComboBoxControl.SelectedItem = null;
						}
						propModel.ShouldBindingsBeReset = true;
					}
					else
					{
						// Normal radio button selection
						propModel.TreeRadioOptions[targetValue] = true;
					}
					break;

				case "TreeCheck":
					// Values above 1 are rejected; any value other than 1, negatives included,
					// unchecks the box.
					if (targetValue > 1)
					{
						throw new Exception("Error with LookUpSlider: Path = " + pathKey + " is a checkbox and cannot have a value other than 0 or 1");
					}
					propModel.TreeCheck = (targetValue == 1);
					break;

				default:
					throw new Exception("Error with LookUpSlider: Path = " + pathKey + " points to an unsupported control.");
			}
		}
	}
}
