/*
 * Builds tree titles, controls and byte models from the Tree section of the current IC's XML
 * document. SetupTreeIfNotVisible first reads the optional hex export block and the reconfigure
 * button flag. It then clears the shared ByteDictionary and the hex dictionaries and refills them.
 * Each child of Tree is a group, each group child is a byte, and each byte child is a property
 * whose UIControl attribute chooses the control built and the PropertyModel fields filled. Bytes
 * are stored under their Address as they finish, so a MultiByteProperty_1 entry can only extend a
 * slider on a byte stored earlier in document order.
 */
using CommonModule;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.Windows.Documents;
using TrackpadModule.Trackpad;
using ScopeModule;
using HallFlagsModule;
using System.ComponentModel;
using System.Xml;
using TreeSettingsModule.UserControls;
using System.Globalization;
using System.Security.AccessControl;
using Microsoft.Win32;
using static System.Net.Mime.MediaTypeNames;
using System.Windows.Media.Media3D;
using MahApps.Metro;

namespace TreeSettingsModule
{
    public partial class TreeSettingsModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Expects ICModel.CurrentIC to hold a loaded document with an /IC/Modules/Tree node. The
        /// method rebuilds its state from scratch on each call, because the shared ByteDictionary
        /// and both hex dictionaries are cleared before any group is read. A malformed attribute
        /// stops the run with an Exception that names the group/byte/property path. Bytes stored
        /// before that point stay in ByteDictionary.
        /// </summary>
        public void SetupTreeIfNotVisible()
        {
            #region Setup tree

            int count = -1;

            // The absolute XPath selects the first Tree element under /IC/Modules. Every later
            // step reads this node's attributes and children without a null check, so the Tree
            // section must exist.
            XmlNode TreeSettingsNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree");
			// The hex export settings are optional. When HexFileDataBlockAddress is absent, the
			// export button visibility, start address and byte count are left as they were.
			if (TreeSettingsNode.Attributes["HexFileDataBlockAddress"] != null)
			{
				treeModel.ExportHexButtonVisibility = Visibility.Visible;
				// The address is read as base 16, so "3F" gives 63 and "1F0" gives 496. It must
				// fit an unsigned 16-bit value, or Convert throws.
				treeModel.HexSettingsStartAddress = Convert.ToUInt16(TreeSettingsNode.Attributes["HexFileDataBlockAddress"].Value ,16);
				// Unlike the address, the length is parsed as a decimal Int32.
				// HexFileDataBlockLength must be present whenever HexFileDataBlockAddress is,
				// because its Value is read directly.
				treeModel.AmountOfHexBytes = Convert.ToInt32(TreeSettingsNode.Attributes["HexFileDataBlockLength"].Value);
			}

            // The Buttons section is read only to decide whether the reconfigure button is
            // offered. It is not used again in this method.
            XmlNode buttons = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Buttons");

            foreach (XmlNode but in buttons.ChildNodes)
            {
                // Both sides are lowercased, so "ResetBtn" matches an element named "resetbtn". If
                // ReconfigureDeviceButtonID is missing, the ?. chain yields null, the comparison
                // is false for every child, and the flag is not set here.
                if (but.Name.ToLower() == buttons.Attributes["ReconfigureDeviceButtonID"]?.Value.ToLower())
                {
                    treeModel.IsReconfigureDeviceButtonAvailable = true;
                    // One matching child is enough to set the flag, so the loop stops at the first
                    // match.
                    break;
                }
            }



			// Clearing first matters because SetByte below adds every byte again. Without it,
			// addresses from an earlier run would stay in the shared dictionary.
			ByteDictionary.byteDict.Clear();

			treeModel.MasteryHexDictionary.Clear();
			// HexFileDictionary is refilled from each byte's HexIndex further down. A stale entry
			// would collide with, or outlive, the new byte models.
			treeModel.HexFileDictionary.Clear();

			// Every child node of Tree is treated as a group and must carry a Name attribute.
			foreach (XmlNode GroupNode in TreeSettingsNode.ChildNodes)
			{
				TreeGroupTitle group = new TreeGroupTitle() { Title = GroupNode.Attributes["Name"].Value };
                // A missing Tag counts as "basic". The comparisons lowercase the tag, so
                // "Engineering" and "ENGINEERING" behave the same.
                string tag = GroupNode.Attributes["Tag"]?.Value ?? "basic"; 
                if(tag.ToLower() == "basic")
                {
                    // Basic groups are shown unconditionally by setting Visible once, with no
                    // binding to the model's mode flags.
                    group.Visible = true;
                }
                else if (tag.ToLower() == "engineering")
                {
                    // Engineering groups follow treeModel.IsEngineering through a binding, so they
                    // appear and disappear as that flag changes. A group tagged "advanced", or
                    // with any other tag, gets neither assignment and keeps Visible at its
                    // default.
                    CommonFunctions.BindData(treeModel, group, "IsEngineering", TreeGroupTitle.VisibleProperty);
                }
                count++;

				// Each child of a group is one byte. Its element name becomes the ByteModel name,
				// and its Address attribute becomes the dictionary key.
				foreach (XmlNode byteNode in GroupNode.ChildNodes)
				{
					// The byte title starts visible. A Tag other than advanced or engineering
					// therefore leaves it shown, while those two replace the value with a binding
					// to the matching mode flag.
					TreeByteTitle treeByte = new TreeByteTitle() { Title = byteNode.Attributes["Name"].Value, Visible = true, ToolTip = byteNode.Attributes["Tooltip"]?.Value };
                    // The title is added before its properties are parsed. Later checks may still
                    // take it out of the group.
                    group.GroupItem.Items.Add(treeByte);

					string tag2 = byteNode.Attributes["Tag"]?.Value ?? "basic";

                    if (tag2.ToLower() == "basic")
                    {
                        treeByte.Visible = true;
                    }
					else if(tag2.ToLower() == "advanced")
					{
						CommonFunctions.BindData(treeModel, treeByte, "IsAdvanced", TreeByteTitle.VisibleProperty);
					}
					else if(tag2.ToLower() == "engineering")
					{
						CommonFunctions.BindData(treeModel, treeByte, "IsEngineering", TreeByteTitle.VisibleProperty);
					}

                    // A byte whose only child is a MultiBitProperty has nothing to show, because
                    // that case builds no control. Its title is taken out of the group at once.
                    // This check reads UIControl on the first child directly, so that attribute
                    // must exist there.
                    if(byteNode.ChildNodes.Count == 1 && byteNode.ChildNodes[0].Attributes["UIControl"].Value == "MultiBitProperty")
                    {
                         group.GroupItem.Items.Remove(treeByte);
                    }

					// One ByteModel gathers every PropertyModel of this byte and is stored under
					// the byte's Address once all properties are read.
					ByteModel newByte = new ByteModel();
					newByte.Name = byteNode.Name;


					// Properties are handled in document order. The order of controls under the
					// byte title therefore follows the XML.
					foreach (XmlNode property in byteNode.ChildNodes)
					{
						Control control = new Control();

						// The UIControl value is matched exactly and case-sensitively. A value
						// that matches no case adds nothing for that property, neither a control
						// nor a PropertyModel.
						switch (property.Attributes["UIControl"].Value)
						{
							#region TreeCheckBox

							case ("Check"):
                                // A checkbox shows one bit as a TreeCheckBox nested directly under
                                // the byte title.
                                TreeCheckBox check = new TreeCheckBox() { Title = property.Attributes["Name"].Value, ToolTip = property.Attributes["Tooltip"]?.Value };

                                // As with bytes, a missing Tag means basic. The checkbox's own
                                // Visible is set or bound independently of its byte's visibility.
                                string tag3 = property.Attributes["Tag"]?.Value ?? "basic";

                                if (tag3.ToLower() == "basic")
                                {
                                    check.Visible = true;
                                }
                                else if (tag3.ToLower() == "advanced")
                                {
                                    CommonFunctions.BindData(treeModel, check, "IsAdvanced", TreeCheckBox.VisibleProperty);
                                }
                                else if (tag3.ToLower() == "engineering")
                                {
                                    CommonFunctions.BindData(treeModel, check, "IsEngineering", TreeCheckBox.VisibleProperty);
                                }

                                // TypeOfControl "TreeCheck" marks this model as a single-bit
                                // property. Name keeps the XML element name, and PropertyName
                                // keeps the display name.
                                PropertyModel newPropertyCheck = new PropertyModel() { Name = property.Name, TypeOfControl = "TreeCheck", PropertyName = property.Attributes["Name"].Value };

                                try
                                {
                                    // BitsIndex must be a single integer here. A range such as
                                    // "0-3" fails to parse and is reported by the catch below.
                                    newPropertyCheck.Index = int.Parse(property.Attributes["BitsIndex"].Value);
                                }
                                catch
                                {
                                    // The message builds a group/byte/property path from element
                                    // names, for example "Group1/Byte4/Enable", so the faulty node
                                    // can be found in the XML.
                                    throw new Exception("'" + property.ParentNode.ParentNode.Name + "/" + property.ParentNode.Name + "/" + newPropertyCheck.Name + "' has a 'BitsIndex' of '" + property.Attributes["BitsIndex"].Value + "' that was unable to be parsed as an integer. A checkbox must refer to a single bit.");
                                }
                                // Bit positions run from 0 to 7 within one byte. Index 8 or more
                                // is rejected.
                                if (newPropertyCheck.Index > 7)
                                {
                                    throw new Exception("'" + property.ParentNode.ParentNode.Name + "/" + property.ParentNode.Name + "/" + newPropertyCheck.Name + "' has an Index larger than 7");
                                }
                                // The dependency is recorded only when
                                // DependantPropertyValueToActivate is present. DependantProperty
                                // must then exist too, because its Value is read without a null
                                // check.
                                if (property.Attributes["DependantPropertyValueToActivate"]?.Value != null)
                                {
                                    newPropertyCheck.DependantPropertyPath = property.Attributes["DependantProperty"].Value;
                                    newPropertyCheck.DependantPropertyValue = property.Attributes["DependantPropertyValueToActivate"].Value;
                                    // ClearIfHidden is compared after lowercasing, so "True" also
                                    // sets the flag. A missing attribute yields null through ?.
                                    // and leaves ClearPropertyOnHide unset.
                                    if(property.Attributes["ClearIfHidden"]?.Value.ToLower() == "true")
                                    {
                                        newPropertyCheck.ClearPropertyOnHide = true;
                                    }
                                }

								// The model keeps a reference to its own tree control, so other
								// code can reach the checkbox from the PropertyModel.
								newPropertyCheck.UIControlUsed_Tree = check;

								// The checkbox's checked state and enabled state are both driven
								// from the PropertyModel through the shared BindData helper.
								CommonFunctions.BindData(newPropertyCheck, check.Checkbox, "TreeCheck", ToggleButton.IsCheckedProperty);
                                CommonFunctions.BindData(newPropertyCheck, check.Checkbox, "IsEnabled", UIElement.IsEnabledProperty);

								// Add it to byte model
								newByte.Properties.Add(newPropertyCheck);

								// The checkbox is added straight under the byte title. This keeps
								// the byte title non-empty, so it survives the removal check at
								// the end.
								treeByte.ByteItem.Items.Add(check);

								break;

							#endregion

							#region TreeRadioButton

							case ("Radio"):
								// Radio options get their own sub-title under the byte title. The
								// individual radio buttons are added under that sub-title.
								TreeByteTitle treeByte2 = new TreeByteTitle() { Title = property.Attributes["Name"].Value, ToolTip = property.Attributes["Tooltip"]?.Value };

								treeByte.ByteItem.Items.Add(treeByte2);
								string tag4 = property.Attributes["Tag"]?.Value ?? "basic";

								if (tag4.ToLower() == "basic")
                                {
                                    treeByte2.Visible = true;
                                }
								else if (tag4.ToLower() == "advanced")
								{
									CommonFunctions.BindData(treeModel, treeByte2, "IsAdvanced", TreeByteTitle.VisibleProperty);
								}
								else if (tag4.ToLower() == "engineering")
								{
									CommonFunctions.BindData(treeModel, treeByte2, "IsEngineering", TreeByteTitle.VisibleProperty);
								}

								// The number of options is the number of raw values the chosen
								// bits can hold, computed in one of the three branches below.
								int options = 0;
								PropertyModel newPropertyRadio = new PropertyModel() { Name = property.Name, TypeOfControl = "TreeRadio", PropertyName = property.Attributes["Name"].Value };

                                // A comma list names scattered bits. "0,3" stores Indices [0, 3]
                                // and gives 2^2 = 4 options. Every entry must parse as an integer.
                                if (property.Attributes["BitsIndex"].Value.Contains(','))
                                {
                                    newPropertyRadio.Indices = property.Attributes["BitsIndex"].Value.Split(',').Select(int.Parse).ToList();
                                    options = (int)Math.Pow(2, property.Attributes["BitsIndex"].Value.Split(',').Count());
								}
								else if (property.Attributes["BitsIndex"].Value.Contains('-'))
                                {
									// A range gives 2^(End − Start + 1) options, so "2-4" gives
									// 2^3 = 8.
									newPropertyRadio.StartIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[0]);
									newPropertyRadio.EndIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[1]);

									options = (int)Math.Pow(2, Convert.ToDouble(newPropertyRadio.EndIndex - newPropertyRadio.StartIndex + 1));
								}
								else
								{
									// A single bit such as "5" sets Start and End to the same
									// index and always gives two options.
									newPropertyRadio.StartIndex = int.Parse(property.Attributes["BitsIndex"].Value);
									newPropertyRadio.EndIndex = int.Parse(property.Attributes["BitsIndex"].Value);

									options = 2;
								}
                                // Only the range and single forms set EndIndex. The guard rejects
                                // any end bit beyond 7.
                                if(newPropertyRadio.EndIndex > 7)
                                {
                                    throw new Exception("'" + property.ParentNode.ParentNode.Name + "/" + property.ParentNode.Name + "/" + newPropertyRadio.Name + "' has an EndIndex larger than 7");
                                }

								newPropertyRadio.AmountOfRadioButtons = options;

								// Add radiobuttons to UI
								TreeRadioButton[] radiobuttons = new TreeRadioButton[options];
								// One button is created for every possible raw value, labelled
								// from attribute Value0, Value1 and so on, or "empty" when that
								// attribute is missing.
								for (int i = 0; i < options; i++)
								{
									// The group name joins the property's element name with the
									// byte's Address. The same property name in two different
									// bytes therefore gets two distinct group names.
									radiobuttons[i] = new TreeRadioButton() { Title = property.Attributes["Value" + i.ToString()]?.Value ?? "empty", GroupNameRadio = property.Name + byteNode.Attributes["Address"].Value };
                                    // Only values with a non-empty label are shown. With BitsIndex
                                    // "2-3" and no Value2, four buttons exist but only three
                                    // appear in the tree.
                                    if (property.Attributes["Value" + i.ToString()] != null && property.Attributes["Value" + i.ToString()].Value != "")
                                    {
                                        treeByte2.ByteItem.Items.Add(radiobuttons[i]);
                                    }
                                }


								// add radio buttons to propertymodel
								for (int i = 0; i < options; i++)
								{
									bool attribute = false;

									newPropertyRadio.TreeRadioOptions.Add(attribute);
									// After each Add, Count − 1 equals i. Button i is therefore
									// bound to TreeRadioOptions[i], and list position i always
									// matches raw value i, even for hidden buttons.
									CommonFunctions.BindData(newPropertyRadio, radiobuttons[i].RadioButton, "TreeRadioOptions[" + (newPropertyRadio.TreeRadioOptions.Count - 1) + "]", ToggleButton.IsCheckedProperty);

									// Names are added for every option, including "empty"
									// placeholders, so RadioButtonNames lines up with
									// TreeRadioOptions entry for entry.
									newPropertyRadio.RadioButtonNames.Add(radiobuttons[i].Title);
								}

                                // Add it to byte model
                                newByte.Properties.Add(newPropertyRadio);

								break;

							#endregion

							#region TreeSlider with conversion

							case ("SliderWithConversion"):
								// The converting slider shows a byte field scaled by the
								// conversion chosen below. It shares the "TreeSlider" model type
								// with the plain slider.
								TreeSliderWithConversion treeSlider = new TreeSliderWithConversion();

                                treeSlider.DescriptionSlider = property.Attributes["Description"]?.Value;
                                treeSlider.Unit = property.Attributes["Unit"]?.Value;
                                // SliderMax takes priority and Max is the fallback. If neither
                                // exists, reading Max's Value throws.
                                treeSlider.SliderMax = int.Parse(property.Attributes["SliderMax"]?.Value ?? property.Attributes["Max"].Value);
								// The path is built from element names only, for example
								// "Group1/Byte4/Speed". It gives the slider the location of its
								// setting node.
								treeSlider.SettingNodePath = property.ParentNode.ParentNode.Name + "/" + property.ParentNode.Name + "/" + property.Name;
                                treeSlider.ToolTip = property.Attributes["Tooltip"]?.Value;

								PropertyModel newPropertySlider = new PropertyModel() { Name = property.Name, TypeOfControl = "TreeSlider", PropertyName = property.Attributes["Name"].Value, UIControlUsed_Tree = treeSlider };
								// The slider holds a reference back to its model, and the model
								// holds one to the slider through UIControlUsed_Tree.
								treeSlider.property = newPropertySlider;

								try
								{
									// A slider needs a range. For a single value such as "3",
									// Split('-')[1] is out of range and the catch turns that into
									// the descriptive Exception below.
									newPropertySlider.StartIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[0]);
									newPropertySlider.EndIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[1]);
								}
								catch
								{
									// The same path format as the checkbox error is used, with the
									// property's element name at the end.
									throw new Exception("'" + property.ParentNode.ParentNode.Name + "/" + property.ParentNode.Name + "/" + property.Name + "' has a 'BitsIndex' of '" + property.Attributes["BitsIndex"].Value + "' that was unable to be parsed as an integer range between 0 and 7. A slider must refer to more than one bit and be in the format of '0-7' for example.");
								}
                                if (newPropertySlider.EndIndex > 7)
                                {
                                    throw new Exception("'" + property.ParentNode.ParentNode.Name + "/" + property.ParentNode.Name + "/" + property.Name + "' has an Index larger than 7");
                                }

                                // The bit width is inclusive of both ends, so "0-5" gives 6 bits
                                // and "0-7" gives 8.
                                treeSlider.AmountOfBits = newPropertySlider.EndIndex - newPropertySlider.StartIndex + 1;


								// Add to byte model
								newByte.Properties.Add(newPropertySlider);

								// SliderMin is assigned only if SliderMin or Min exists. Otherwise
								// the slider keeps its own default minimum, and the "0" fallback
								// inside is never reached.
								if ((property.Attributes["SliderMin"]?.Value ?? property.Attributes["Min"]?.Value) != null)
								{
									treeSlider.SliderMin = int.Parse(property.Attributes["SliderMin"]?.Value ?? property.Attributes["Min"]?.Value ?? "0");
								}

                                // The dependency fields are filled only when an activation value
                                // is given, in the same way as for checkboxes.
                                if(property.Attributes["DependantPropertyValueToActivate"]?.Value != null)
                                {
                                    newPropertySlider.DependantPropertyPath = property.Attributes["DependantProperty"].Value;
                                    newPropertySlider.DependantPropertyValue = property.Attributes["DependantPropertyValueToActivate"].Value;
                                    if(property.Attributes["ClearIfHidden"]?.Value.ToLower() == "true")
                                    {
                                        newPropertySlider.ClearPropertyOnHide = true;
                                    }
                                }

								// The sub-title is always built, but it is attached only for
								// sliders with a maximum below 255.
								TreeByteTitle treeByte3 = new TreeByteTitle() { Title = property.Attributes["Name"].Value };

								// Add to UI
								string tag5 = property.Attributes["Tag"]?.Value ?? "basic";

								if (tag5.ToLower() == "basic")
								{
									treeByte3.Visible = true;
								}
								else if (tag5.ToLower() == "advanced")
								{
									CommonFunctions.BindData(treeModel, treeByte3, "IsAdvanced", TreeByteTitle.VisibleProperty);
								}
								else if (tag5.ToLower() == "engineering")
								{
									CommonFunctions.BindData(treeModel, treeByte3, "IsEngineering", TreeByteTitle.VisibleProperty);
								}

                                // A slider below 255 gets its own titled row under the byte. A
                                // slider at 255 or above fills the byte row directly and uses the
                                // byte title instead.
                                if(treeSlider.SliderMax < 255)
                                {
                                    treeByte.ByteItem.Items.Add(treeByte3);
                                }
								

								// TypeOfConversion must be present, since its Value is read
								// directly. "Multiply" and "Percentage" are matched
								// case-sensitively, while twoscomplement is matched after
								// lowercasing.
								if (property.Attributes["TypeOfConversion"].Value == "Multiply")
								{
									// Without MultiplyWith the factor is 1. The invariant culture
									// makes "0.5" parse the same whatever the system's decimal
									// separator.
									treeSlider.MultiplicationValue = double.Parse(property.Attributes["MultiplyWith"]?.Value ?? "1", CultureInfo.InvariantCulture);
									// MultiplyWithNode is stored alongside the fixed factor, as a
									// string, only when the attribute is present.
									if (property.Attributes["MultiplyWithNode"] != null)
										treeSlider.MultiplicationValueNode = property.Attributes["MultiplyWithNode"].Value;
								}
								else if (property.Attributes["TypeOfConversion"].Value == "Percentage")
								{
									// The Percentage conversion requires DivideWith, parsed with
									// the invariant culture.
									treeSlider.PercentageDivideValue = double.Parse(property.Attributes["DivideWith"].Value, CultureInfo.InvariantCulture);
								}
								else if (property.Attributes["TypeOfConversion"].Value.ToLower() == "twoscomplement")
								{
									// Two's complement only sets a flag here. The bit width it
									// needs was stored in AmountOfBits above and may grow through
									// MultiByteProperty_1.
									treeSlider.DoTwosComplement = true;
								}
								// The offset is read for every conversion type and defaults to 0.
								treeSlider.AddValue = double.Parse(property.Attributes["Add"]?.Value ?? "0", CultureInfo.InvariantCulture);

								
								// The slider's Value is bound to the model's TreeSlider property.
								CommonFunctions.BindData(newPropertySlider, treeSlider.TreeSlider, "TreeSlider", RangeBase.ValueProperty);

                                // Same threshold as above. Here it decides where the slider
                                // control itself goes.
                                if (treeSlider.SliderMax < 255)
                                {
                                    treeByte3.ByteItem.Items.Add(treeSlider);
                                }
                                else
                                {
                                    treeByte.ByteItem.Items.Add(treeSlider);
                                    // When the slider replaces the byte row, the byte title takes
                                    // the property's tooltip.
                                    treeByte.ToolTip = property.Attributes["Tooltip"]?.Value;
                                }



								break;

							#endregion

							#region TreeSlider without conversion

							case ("Slider"):
								// The plain slider shows the raw field value with no scaling,
								// offset or sign handling.
								TreeSliderWithoutConversion treeSliderWithoutConversion = new TreeSliderWithoutConversion();

                                // Again SliderMax takes priority, with Max as the fallback. One of
                                // them must exist.
                                treeSliderWithoutConversion.SliderMax = int.Parse(property.Attributes["SliderMax"]?.Value ?? property.Attributes["Max"].Value);
                                treeSliderWithoutConversion.ToolTip = property.Attributes["Tooltip"]?.Value;

								PropertyModel newPropertySlider2 = new PropertyModel() { Name = property.Name, TypeOfControl = "TreeSlider", PropertyName = property.Attributes["Name"].Value, UIControlUsed_Tree = treeSliderWithoutConversion };

								try
								{
									// The same "start-end" format as the converting slider is
									// required, with the same error for a single bit.
									newPropertySlider2.StartIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[0]);
									newPropertySlider2.EndIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[1]);
								}
								catch
								{
									throw new Exception("'" + property.ParentNode.ParentNode.Name + "/" + property.ParentNode.Name + "/" + property.Name + "' has a 'BitsIndex' of '" + property.Attributes["BitsIndex"].Value + "' that was unable to be parsed as an integer range between 0 and 7. A slider must refer to more than one bit and be in the format of '0-7' for example.");
								}
                                if (newPropertySlider2.EndIndex > 7)
                                {
                                    throw new Exception("'" + property.ParentNode.ParentNode.Name + "/" + property.ParentNode.Name + "/" + property.Name + "' has an Index larger than 7");
                                }

                                if(property.Attributes["DependantPropertyValueToActivate"]?.Value != null)
                                {
                                    newPropertySlider2.DependantPropertyPath = property.Attributes["DependantProperty"].Value;
                                    newPropertySlider2.DependantPropertyValue = property.Attributes["DependantPropertyValueToActivate"].Value;
                                    if(property.Attributes["ClearIfHidden"]?.Value.ToLower() == "true")
                                    {
                                        newPropertySlider2.ClearPropertyOnHide = true;
                                    }
                                }

                                // Add to byte model
                                newByte.Properties.Add(newPropertySlider2);

                                treeSliderWithoutConversion.property = newPropertySlider2;
                                // Unlike the converting slider, the minimum is always assigned. It
                                // falls back to 0 when neither SliderMin nor Min is given.
                                treeSliderWithoutConversion.SliderMin = int.Parse(property.Attributes["SliderMin"]?.Value ?? property.Attributes["Min"]?.Value ?? "0");


                                // This sub-title is created with the property's tooltip, and the
                                // tooltip is assigned again below if the sub-title is used.
                                TreeByteTitle treeByte5 = new TreeByteTitle() { Title = property.Attributes["Name"].Value, ToolTip = property.Attributes["Tooltip"]?.Value };

								// Add to UI
								string tag7 = property.Attributes["Tag"]?.Value ?? "basic";

								if (tag7.ToLower() == "basic")
								{
									treeByte5.Visible = true;
								}
								else if (tag7.ToLower() == "advanced")
								{
									CommonFunctions.BindData(treeModel, treeByte5, "IsAdvanced", TreeByteTitle.VisibleProperty);
								}
								else if (tag7.ToLower() == "engineering")
								{
									CommonFunctions.BindData(treeModel, treeByte5, "IsEngineering", TreeByteTitle.VisibleProperty);
								}



								CommonFunctions.BindData(newPropertySlider2, treeSliderWithoutConversion.TreeSlider, "TreeSlider", RangeBase.ValueProperty);

                                // Sliders with a maximum below 255 sit under their own titled row.
                                // Full-range sliders take the byte row and its tooltip.
                                if(treeSliderWithoutConversion.SliderMax < 255)
                                {
                                    treeByte.ByteItem.Items.Add(treeByte5);
                                    treeByte5.ByteItem.Items.Add(treeSliderWithoutConversion);
                                    treeByte5.ToolTip = property.Attributes["Tooltip"]?.Value;
                                }
                                else
                                {
                                    treeByte.ByteItem.Items.Add(treeSliderWithoutConversion);
                                    treeByte.ToolTip = property.Attributes["Tooltip"]?.Value;
                                }





                                break;

							#endregion

							#region MultiBitProperty

							case ("MultiBitProperty"):
								// A MultiBitProperty creates no control. It only records which
								// bits of this byte and of a second byte belong to one value.
								PropertyModel property2 = new PropertyModel() { Name = property.Name, TypeOfControl = "MultiBitProperty", PropertyName = property.Attributes["Name"].Value };

								// Both BitsIndex and BitsIndexSecondByte must be ranges such as
								// "4-7". A single number fails at Split('-')[1] with no
								// descriptive message.
								property2.StartIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[0]);
								property2.EndIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[1]);

								property2.StartIndex_2 = int.Parse(property.Attributes["BitsIndexSecondByte"].Value.Split('-')[0]);
								property2.EndIndex_2 = int.Parse(property.Attributes["BitsIndexSecondByte"].Value.Split('-')[1]);

								// The second byte is named by address. This method does not check
								// whether that byte exists.
								property2.OtherAddress = property.Attributes["AddressOfOtherByte"].Value;


								// Add to byte model
								newByte.Properties.Add(property2);

								break;

                            #endregion

                            #region MultiByteProperty_0
                            case ("MultiByteProperty_0"):
								// This sub-title holds the slider only when the field does not
								// span the whole byte.
								TreeByteTitle treeByte6 = new TreeByteTitle() { Title = property.Attributes["Name"].Value , ToolTip = property.Attributes["Tooltip"]?.Value};
								

								string tag8 = property.Attributes["Tag"]?.Value ?? "basic";

								if (tag8.ToLower() == "basic")
								{
									treeByte6.Visible = true;
								}
								else if (tag8.ToLower() == "advanced")
								{
									CommonFunctions.BindData(treeModel, treeByte6, "IsAdvanced", TreeByteTitle.VisibleProperty);
								}
								else if (tag8.ToLower() == "engineering")
								{
									CommonFunctions.BindData(treeModel, treeByte6, "IsEngineering", TreeByteTitle.VisibleProperty);
								}

								// MultiByteProperty_0 describes the part of a wider value stored
								// in this byte, and AddressOfOtherByte names the byte holding the
								// rest.
								PropertyModel propertyMultiByte0 = new PropertyModel() { Name = property.Name, TypeOfControl = "MultiByteProperty_0", PropertyName = property.Attributes["Name"].Value };


                                // The format of BitsIndex decides how TotalValueIndex is read.
                                // With "0-7" for BitsIndex, TotalValueIndex must also be a range
                                // such as "0-7". With a single BitsIndex it must be a single
                                // number.
                                if (property.Attributes["BitsIndex"].Value.Contains('-'))
                                {
                                    propertyMultiByte0.StartIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[0]);
                                    propertyMultiByte0.EndIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[1]);
                                    propertyMultiByte0.MultiByteStartIndex = int.Parse(property.Attributes["TotalValueIndex"].Value.Split('-')[0]);
                                    propertyMultiByte0.MultiByteEndIndex = int.Parse(property.Attributes["TotalValueIndex"].Value.Split('-')[1]);
                                }
                                else
                                {
                                    propertyMultiByte0.StartIndex = int.Parse(property.Attributes["BitsIndex"].Value);
                                    propertyMultiByte0.EndIndex = int.Parse(property.Attributes["BitsIndex"].Value);
                                    propertyMultiByte0.MultiByteStartIndex = int.Parse(property.Attributes["TotalValueIndex"].Value);
                                    propertyMultiByte0.MultiByteEndIndex = int.Parse(property.Attributes["TotalValueIndex"].Value);
                                }
                                // The partner byte's address is stored as given, without checking
                                // that such a byte exists.
                                propertyMultiByte0.OtherAddress = property.Attributes["AddressOfOtherByte"].Value;

                                if (property.Attributes["DependantPropertyValueToActivate"]?.Value != null)
                                {
                                    propertyMultiByte0.DependantPropertyPath = property.Attributes["DependantProperty"].Value;
                                    propertyMultiByte0.DependantPropertyValue = property.Attributes["DependantPropertyValueToActivate"].Value;
                                    if (property.Attributes["ClearIfHidden"]?.Value.ToLower() == "true")
                                    {
                                        propertyMultiByte0.ClearPropertyOnHide = true;
                                    }
                                }



                                // Add to byte model
                                newByte.Properties.Add(propertyMultiByte0);

                                // The presence of TypeOfConversion, not its value, decides between
                                // a converting and a plain slider.
                                if (property.Attributes["TypeOfConversion"] != null)
                                {
									TreeSliderWithConversion treeSlider2 = new TreeSliderWithConversion();
									// Max is tried before SliderMax here, the reverse of the
									// single-byte sliders. If both are missing, int.Parse receives
									// null and throws.
									treeSlider2.SliderMax = int.Parse(property.Attributes["Max"]?.Value ?? property.Attributes["SliderMax"]?.Value);
									treeSlider2.ToolTip = property.Attributes["Tooltip"]?.Value;

									treeSlider2.property = propertyMultiByte0;

									
									treeSlider2.SliderMin = int.Parse(property.Attributes["Min"]?.Value ?? property.Attributes["SliderMin"]?.Value ?? "0");

									propertyMultiByte0.UIControlUsed_Tree = treeSlider2;

									CommonFunctions.BindData(propertyMultiByte0, treeSlider2.TreeSlider, "TreeSlider", RangeBase.ValueProperty);

                                    // A field covering bits 0 to 7 takes over the byte row, and
                                    // the byte title is renamed to the property's Name. A partial
                                    // field is nested under the sub-title instead.
                                    if (propertyMultiByte0.EndIndex == 7 && propertyMultiByte0.StartIndex == 0)
                                    {
                                        treeByte.ByteItem.Items.Add(treeSlider2);
                                        treeByte.Title = property.Attributes["Name"].Value;
                                    }
                                    else
                                    {
                                        treeByte6.ByteItem.Items.Add(treeSlider2);
                                        treeByte.ByteItem.Items.Add(treeByte6);
                                    }
                                    // Missing Description and Unit become empty strings here, not
                                    // null as in the single-byte converting slider.
                                    treeSlider2.DescriptionSlider = property.Attributes["Description"]?.Value ?? "";
									treeSlider2.Unit = property.Attributes["Unit"]?.Value ?? "";
									treeSlider2.SettingNodePath = property.ParentNode.ParentNode.Name + "/" + property.ParentNode.Name + "/" + property.Name;
                                    if (property.Attributes["TypeOfConversion"].Value == "Multiply")
                                    {
                                        // Unlike the single-byte converting slider, MultiplyWith
                                        // has no default here and must be present for "Multiply".
                                        treeSlider2.MultiplicationValue = double.Parse(property.Attributes["MultiplyWith"].Value, CultureInfo.InvariantCulture);
                                        if (property.Attributes["MultiplyWithNode"] != null)
                                            treeSlider2.MultiplicationValueNode = property.Attributes["MultiplyWithNode"].Value;
                                    }
                                    else if (property.Attributes["TypeOfConversion"].Value == "Percentage")
                                    {
                                        treeSlider2.PercentageDivideValue = double.Parse(property.Attributes["DivideWith"].Value, CultureInfo.InvariantCulture);
                                    }
                                    else if (property.Attributes["TypeOfConversion"].Value.ToLower() == "twoscomplement")
                                    {
                                        treeSlider2.DoTwosComplement = true;
                                        // Only the two's-complement branch sets the starting
                                        // width, which is this byte's part. For "0-7" it starts at
                                        // 8 and grows when MultiByteProperty_1 adds its bits.
                                        treeSlider2.AmountOfBits = propertyMultiByte0.EndIndex - propertyMultiByte0.StartIndex + 1;
                                    }
                                }
                                else
                                {
                                    // Without a conversion a plain slider is used, with the same
                                    // Max-before-SliderMax order and a minimum of 0 by default.
                                    TreeSliderWithoutConversion treeSlider2 = new TreeSliderWithoutConversion();
                                    treeSlider2.SliderMax = int.Parse(property.Attributes["Max"]?.Value ?? property.Attributes["SliderMax"]?.Value);

                                    treeSlider2.property = propertyMultiByte0;

                                    treeSlider2.SliderMin = int.Parse(property.Attributes["Min"]?.Value ?? property.Attributes["SliderMin"]?.Value ?? "0");

                                    propertyMultiByte0.UIControlUsed_Tree = treeSlider2;

                                    CommonFunctions.BindData(propertyMultiByte0, treeSlider2.TreeSlider, "TreeSlider", RangeBase.ValueProperty);

                                    // The placement rule matches the converting branch. The
                                    // tooltip goes to whichever row ends up holding the slider.
                                    if (propertyMultiByte0.EndIndex == 7 && propertyMultiByte0.StartIndex == 0)
                                    {
                                        treeByte.ByteItem.Items.Add(treeSlider2);
                                        treeByte.Title = property.Attributes["Name"].Value;
                                        treeByte.ToolTip = property.Attributes["Tooltip"]?.Value;
                                    }
                                    else
                                    {
                                        treeByte6.ByteItem.Items.Add(treeSlider2);
                                        treeByte.ByteItem.Items.Add(treeByte6);
                                        treeByte6.ToolTip = property.Attributes["Tooltip"]?.Value;
                                    }
                                }
								

								break;

                            #endregion

                            #region ComboBox_Discrete

                            case ("MultiByteProperty_0_ComboBox_Discrete"):
                                TreeByteTitle treeByte9 = new TreeByteTitle() { Title = property.Attributes["Name"].Value };
								treeByte9.ToolTip = property.Attributes["Tooltip"]?.Value;

                                // The discrete combo box maps each listed option to an arbitrary
                                // raw value, instead of to consecutive bit patterns.
                                TreeComboBox treeComboBox = new TreeComboBox() { Title = property.Attributes["Name"].Value };
								treeComboBox.ToolTip = property.Attributes["Tooltip"]?.Value;

                                string tag10 = property.Attributes["Tag"]?.Value ?? "basic";
								// Visibility for this case is applied to the combo box itself.
								if (tag10.ToLower() == "basic")
								{
									treeComboBox.Visible = true;
                                }
								else if (tag10.ToLower() == "advanced")
								{
									CommonFunctions.BindData(treeModel, treeComboBox, "IsAdvanced", TreeComboBox.VisibleProperty);
								}
								else if (tag10.ToLower() == "engineering")
								{
									CommonFunctions.BindData(treeModel, treeComboBox, "IsEngineering", TreeComboBox.VisibleProperty);
								}

								// Values is a comma list of integers, for example "0,5,10", and
								// each entry must parse.
								List<int> RadioDiscreteValues = property.Attributes["Values"].Value.Split(',').ToList().Select(x => int.Parse(x)).ToList();

								PropertyModel newPropertyRadioDiscrete = new PropertyModel();
								newPropertyRadioDiscrete.Name = property.Name;
								newPropertyRadioDiscrete.TypeOfControl = "MultiByteProperty_0_ComboBox_Discrete";
                                // The option count is the number of comma entries in Values.
                                newPropertyRadioDiscrete.AmountOfRadioButtons = property.Attributes["Values"].Value.Split(',').Count();
                                // BitsIndex must be a "start-end" range at this point. Other
                                // formats fail here before any later parsing.
                                newPropertyRadioDiscrete.StartIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[0]);
                                newPropertyRadioDiscrete.EndIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[1]);
                                newPropertyRadioDiscrete.RadioDiscreteValues = RadioDiscreteValues;
                                newPropertyRadioDiscrete.PropertyName = property.Attributes["Name"].Value;
                                newPropertyRadioDiscrete.UIControlUsed_Tree = treeComboBox;

                                // One item is created per Values entry. Its text is the entry at
                                // the same position in Options, so Options must list at least as
                                // many entries as Values.
                                ComboBoxItem[] cbis = new ComboBoxItem[property.Attributes["Values"].Value.Split(',').Count()];
                                for (int i = 0; i < property.Attributes["Values"].Value.Split(',').Count(); i++)
                                {
                                    cbis[i] = new ComboBoxItem();
                                    // With Values "0,5,10" and Options "Off,Slow,Fast", the second
                                    // item reads "Slow" and sits at index 1, the same index as 5
                                    // in RadioDiscreteValues.
                                    cbis[i].Content = property.Attributes["Options"].Value.Split(',')[i];
                                    treeComboBox.ComboBoxControl.Items.Add(cbis[i]);
                                }
                                for (int i = 0; i < property.Attributes["Values"].Value.Split(',').Count(); i++)
                                {
                                    // Add to model
                                    bool attribute = false;
                                    newPropertyRadioDiscrete.TreeRadioOptions.Add(attribute);
                                    newPropertyRadioDiscrete.RadioButtonNames.Add(cbis[i].Content.ToString());
                                    // ComboBoxItem inherits IsSelected from ListBoxItem. Selecting
                                    // item i is therefore bound to TreeRadioOptions[i], which
                                    // lines up with RadioDiscreteValues[i].
                                    CommonFunctions.BindData(newPropertyRadioDiscrete, cbis[i], "TreeRadioOptions[" + (newPropertyRadioDiscrete.TreeRadioOptions.Count - 1) + "]", ListBoxItem.IsSelectedProperty);
                                }

                                newPropertyRadioDiscrete.StartIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[0]);
                                newPropertyRadioDiscrete.EndIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[1]);
                                // AddressOfOtherByte and TotalValueIndex are required here, and
                                // TotalValueIndex must be a "start-end" range.
                                newPropertyRadioDiscrete.OtherAddress = property.Attributes["AddressOfOtherByte"].Value;

                                newPropertyRadioDiscrete.MultiByteStartIndex = int.Parse(property.Attributes["TotalValueIndex"].Value.Split('-')[0]);
                                newPropertyRadioDiscrete.MultiByteEndIndex = int.Parse(property.Attributes["TotalValueIndex"].Value.Split('-')[1]);

                                
                                // Add it to byte model
                                newByte.Properties.Add(newPropertyRadioDiscrete);

                                if (property.Attributes["BitsIndex"].Value.Contains(','))
                                {
                                    newPropertyRadioDiscrete.Indices = property.Attributes["BitsIndex"].Value.Split(',').Select(int.Parse).ToList();
                                   
                                }
                                else if (property.Attributes["BitsIndex"].Value.Contains('-'))
                                {
                                    newPropertyRadioDiscrete.StartIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[0]);
                                    newPropertyRadioDiscrete.EndIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[1]);
                                }
                                else
                                {
                                    newPropertyRadioDiscrete.StartIndex = int.Parse(property.Attributes["BitsIndex"].Value);
                                    newPropertyRadioDiscrete.EndIndex = int.Parse(property.Attributes["BitsIndex"].Value);
                                }

                                newPropertyRadioDiscrete.AmountOfRadioButtons = property.Attributes["Values"].Value.Split(',').Count();

                                // The combo box goes straight under the byte title, with no
                                // sub-title.
                                treeByte.ByteItem.Items.Add(treeComboBox);


                                // Link dependant properties (dependant property = next/other byte)
                                if (property.Attributes["DependantPropertyValueToActivate"]?.Value != null)
                                {
                                    // The dependency fields follow the same rule as in the other
                                    // cases and need DependantProperty whenever an activation
                                    // value is given.
                                    newPropertyRadioDiscrete.DependantPropertyPath = property.Attributes["DependantProperty"].Value;
                                    newPropertyRadioDiscrete.DependantPropertyValue = property.Attributes["DependantPropertyValueToActivate"].Value;
                                    if (property.Attributes["ClearIfHidden"]?.Value.ToLower() == "true")
                                    {
                                        newPropertyRadioDiscrete.ClearPropertyOnHide = true;
                                    }
                                }

                                newByte.Properties.Add(newPropertyRadioDiscrete);

                                break;

                            #endregion

                            #region Slider other byte

                            case ("MultiByteProperty_1"):

								// MultiByteProperty_1 builds no control. It holds the part of a
								// value whose slider was built on the other byte.
								PropertyModel propertyMultiByte = new PropertyModel() { Name = property.Name, TypeOfControl = "MultiByteProperty_1", PropertyName = property.Attributes["Name"].Value };

								// BitsIndex may be a range or a single bit. A single bit sets
								// Start and End to the same index.
								if (property.Attributes["BitsIndex"].Value.Contains('-'))
								{
									propertyMultiByte.StartIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[0]);
									propertyMultiByte.EndIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[1]);
								}
								else
								{
									propertyMultiByte.StartIndex = int.Parse(property.Attributes["BitsIndex"].Value);
									propertyMultiByte.EndIndex = int.Parse(property.Attributes["BitsIndex"].Value);
								}

                                // The partner byte must already be in ByteDictionary. It is stored
                                // only after all its properties are read, so it must come earlier
                                // in the XML than this byte.
                                foreach (PropertyModel modelS in ByteDictionary.GetByte(property.Attributes["AddressOfOtherByte"].Value).Properties.ToList())
                                {
                                    // Only a same-named property whose tree control is a
                                    // converting slider is extended. A plain slider or combo box
                                    // with that name is skipped.
                                    if (modelS.Name == property.Name && modelS.UIControlUsed_Tree.GetType() == typeof(TreeSliderWithConversion))
                                    {
                                        TreeSliderWithConversion slider = modelS.UIControlUsed_Tree as TreeSliderWithConversion;


                                        // The slider's width grows by this byte's share. A partner
                                        // with "0-7" in two's complement gives 8, and this byte's
                                        // "0-3" makes it 12. The loop stops after the first match.
                                        slider.AmountOfBits = slider.AmountOfBits + propertyMultiByte.EndIndex - propertyMultiByte.StartIndex + 1;
                                        break;
                                    }

                                }


								propertyMultiByte.OtherAddress = property.Attributes["AddressOfOtherByte"].Value;

								// TotalValueIndex must be a "start-end" range here, unlike the
								// single-number form allowed for MultiByteProperty_0.
								propertyMultiByte.MultiByteStartIndex = int.Parse(property.Attributes["TotalValueIndex"].Value.Split('-')[0]);
								propertyMultiByte.MultiByteEndIndex = int.Parse(property.Attributes["TotalValueIndex"].Value.Split('-')[1]);

								// Add it to byte model
								newByte.Properties.Add(propertyMultiByte);


                                if (property.Attributes["DependantPropertyValueToActivate"]?.Value != null)
                                {
                                    propertyMultiByte.DependantPropertyPath = property.Attributes["DependantProperty"].Value;
                                    propertyMultiByte.DependantPropertyValue = property.Attributes["DependantPropertyValueToActivate"].Value;
                                    if (property.Attributes["ClearIfHidden"]?.Value.ToLower() == "true")
                                    {
                                        propertyMultiByte.ClearPropertyOnHide = true;
                                    }
                                }


                                break;
                                #endregion

                                #region ComboBox
                            case ("ComboBox"):
                                // This combo box covers consecutive bit patterns in the same way
                                // as the Radio case, but shows them as a drop-down list.
                                TreeComboBox treeComboBox1 = new TreeComboBox() { Title = property.Attributes["Name"].Value };
                                treeComboBox1.ToolTip = property.Attributes["Tooltip"]?.Value;

                                string tag11 = property.Attributes["Tag"]?.Value ?? "basic";
                                if (tag11.ToLower() == "basic")
                                {
                                    treeComboBox1.Visible = true;
                                }
                                else if (tag11.ToLower() == "advanced")
                                {
                                    CommonFunctions.BindData(treeModel, treeComboBox1, "IsAdvanced", TreeComboBox.VisibleProperty);
                                }
                                else if (tag11.ToLower() == "engineering")
                                {
                                    CommonFunctions.BindData(treeModel, treeComboBox1, "IsEngineering", TreeComboBox.VisibleProperty);
                                }

                                int options1 = 0;
                                // The model is typed "TreeRadio", the same as the radio buttons,
                                // so consumers of the model see one kind of property. Only
                                // UIControlUsed_Tree tells them apart.
                                PropertyModel newPropertyRadio1 = new PropertyModel() { Name = property.Name, TypeOfControl = "TreeRadio", PropertyName = property.Attributes["Name"].Value, UIControlUsed_Tree = treeComboBox1 };



                                // The option count follows the Radio rules: 2^(entries) for a
                                // comma list, 2^(width) for a range and 2 for a single bit.
                                if (property.Attributes["BitsIndex"].Value.Contains(','))
                                {
                                    newPropertyRadio1.Indices = property.Attributes["BitsIndex"].Value.Split(',').Select(int.Parse).ToList();
                                    options1 = (int)Math.Pow(2, property.Attributes["BitsIndex"].Value.Split(',').Count());
                                }
                                else if (property.Attributes["BitsIndex"].Value.Contains('-'))
                                {
                                    newPropertyRadio1.StartIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[0]);
                                    newPropertyRadio1.EndIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[1]);

                                    options1 = (int)Math.Pow(2, Convert.ToDouble(newPropertyRadio1.EndIndex - newPropertyRadio1.StartIndex + 1));
                                }
                                else
                                {
                                    newPropertyRadio1.StartIndex = int.Parse(property.Attributes["BitsIndex"].Value);
                                    newPropertyRadio1.EndIndex = int.Parse(property.Attributes["BitsIndex"].Value);

                                    options1 = 2;
                                }
                                if (newPropertyRadio1.EndIndex > 7)
                                {
                                    // This message names only the byte and the property, not the
                                    // group.
                                    throw new Exception("'" + property.ParentNode.Name + "/" + newPropertyRadio1.Name + "' has an EndIndex larger than 7");
                                }
                                newPropertyRadio1.AmountOfRadioButtons = options1;

                                // Add radiobuttons to UI
                                ComboBoxItem[] cbis1 = new ComboBoxItem[options1];
                                for (int i = 0; i < options1; i++)
                                {
                                    // Items exist for every raw value. Those without a Value
                                    // attribute read "empty".
                                    cbis1[i] = new ComboBoxItem() { Content = property.Attributes["Value" + i.ToString()]?.Value ?? "empty" };
                                    // Only values with a non-empty label are shown in the list.
                                    // The combo box's visual order can therefore skip raw values.
                                    if (property.Attributes["Value" + i.ToString()] != null && property.Attributes["Value" + i.ToString()].Value != "")
                                    {
                                        treeComboBox1.ComboBoxControl.Items.Add(cbis1[i]);
                                    }
                                }


                                // The combo box is added before its model bindings are created,
                                // directly under the byte title.
                                treeByte.ByteItem.Items.Add(treeComboBox1);

                                // add radio buttons to propertymodel
                                for (int i = 0; i < options1; i++)
                                {
                                    bool attribute = false;

                                    // A slot is added for every raw value, so TreeRadioOptions[i]
                                    // always stands for raw value i.
                                    newPropertyRadio1.TreeRadioOptions.Add(attribute);
                                    // Bindings and names are added only for options whose Value
                                    // attribute exists. With Value0, Value1 and Value3 present,
                                    // four slots exist but only three names. Selecting the third
                                    // visible item sets slot 3.
                                    if (property.Attributes["Value" + i.ToString()] != null)
                                    {
                                        CommonFunctions.BindData(newPropertyRadio1, cbis1[i], "TreeRadioOptions[" + (newPropertyRadio1.TreeRadioOptions.Count - 1) + "]", ListBoxItem.IsSelectedProperty);

                                        newPropertyRadio1.RadioButtonNames.Add(cbis1[i].Content.ToString());
                                    }

                                }


                                // Link dependant properties (dependant property = next/other byte)
                                if (property.Attributes["DependantPropertyValueToActivate"]?.Value != null)
                                {
                                    newPropertyRadio1.DependantPropertyPath = property.Attributes["DependantProperty"].Value;
                                    newPropertyRadio1.DependantPropertyValue = property.Attributes["DependantPropertyValueToActivate"].Value;
                                    if (property.Attributes["ClearIfHidden"]?.Value.ToLower() == "true")
                                    {
                                        newPropertyRadio1.ClearPropertyOnHide = true;
                                    }
                                }

                                // Add it to byte model
                                newByte.Properties.Add(newPropertyRadio1);

                                break;
                            #endregion
                            #region RadioButtonDiscrete
                            case ("RadioDiscreteValues"):
                                // Discrete radio buttons sit under their own sub-title, which is
                                // added to the byte title before the buttons are built.
                                TreeByteTitle treeByte4 = new TreeByteTitle() { Title = property.Attributes["Name"].Value };
                                treeByte4.ToolTip = property.Attributes["Tooltip"]?.Value;
                                treeByte.ByteItem.Items.Add(treeByte4);

                                // AmountOfOptions fixes the number of buttons, and it is parsed
                                // again in each loop below.
                                TreeRadioButton[] radioButtons = new TreeRadioButton[int.Parse(property.Attributes["AmountOfOptions"].Value)];
                                for (int i = 0; i < int.Parse(property.Attributes["AmountOfOptions"].Value); i++)
                                {
                                    radioButtons[i] = new TreeRadioButton();
                                    // Options must hold at least AmountOfOptions comma entries, or
                                    // indexing past its end throws.
                                    radioButtons[i].Title = property.Attributes["Options"].Value.Split(',')[i];
                                    // The group name is built as in the Radio case, from the
                                    // property's element name and the byte's Address.
                                    radioButtons[i].GroupNameRadio = property.Name + byteNode.Attributes["Address"].Value;


                                }
								string tag3_discrete = property.Attributes["Tag"]?.Value ?? "basic";
								if (tag3_discrete.ToLower() == "basic")
								{
									treeByte4.Visible = true;
								}
								else if (tag3_discrete.ToLower() == "advanced")
								{
									CommonFunctions.BindData(treeModel, treeByte4, "IsAdvanced", TreeByteTitle.VisibleProperty);
								}
								else if (tag3_discrete.ToLower() == "engineering")
								{
									CommonFunctions.BindData(treeModel, treeByte4, "IsEngineering", TreeByteTitle.VisibleProperty);
								}
								for (int i = 0; i < int.Parse(property.Attributes["AmountOfOptions"].Value); i++)
                                {
                                    treeByte4.ByteItem.Items.Add(radioButtons[i]);
                                }



                                // Values holds the integer raw value for each option in the same
                                // order as Options. Its length is not checked against
                                // AmountOfOptions.
                                List<int> RadioDiscreteValues_2 = property.Attributes["Values"].Value.Split(',').ToList().Select(x => int.Parse(x)).ToList();

                                PropertyModel newPropertyRadioDiscrete_2 = new PropertyModel();
                                newPropertyRadioDiscrete_2.Name = property.Name;
                                // TypeOfControl "TreeRadioDiscrete" separates this case from the
                                // bit-pattern "TreeRadio" properties.
                                newPropertyRadioDiscrete_2.TypeOfControl = "TreeRadioDiscrete";
                                newPropertyRadioDiscrete_2.AmountOfRadioButtons = int.Parse(property.Attributes["AmountOfOptions"].Value);
                                // BitsIndex must be a "start-end" range for discrete radio
                                // buttons.
                                newPropertyRadioDiscrete_2.StartIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[0]);
                                newPropertyRadioDiscrete_2.EndIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[1]);
                                newPropertyRadioDiscrete_2.RadioDiscreteValues = RadioDiscreteValues_2;
                                newPropertyRadioDiscrete_2.PropertyName = property.Attributes["Name"].Value;


                                for (int i = 0; i < int.Parse(property.Attributes["AmountOfOptions"].Value); i++)
                                {
                                    // Add to model
                                    bool attribute = false;
                                    newPropertyRadioDiscrete_2.TreeRadioOptions.Add(attribute);
                                    newPropertyRadioDiscrete_2.RadioButtonNames.Add(radioButtons[i].Title);
                                    // Button i's checked state is bound to TreeRadioOptions[i],
                                    // which matches RadioDiscreteValues[i] by position.
                                    CommonFunctions.BindData(newPropertyRadioDiscrete_2, radioButtons[i].RadioButton, "TreeRadioOptions[" + (newPropertyRadioDiscrete_2.TreeRadioOptions.Count - 1) + "]", ToggleButton.IsCheckedProperty);
                                }

                                // Add it to byte model
                                newByte.Properties.Add(newPropertyRadioDiscrete_2);

                                break;

                            #endregion

                            #region RadioButtonDiscreteDependant
                            case ("RadioDiscreteValuesDependant"):
								// This case builds its buttons in the same way as
								// RadioDiscreteValues. The difference is in the model it fills.
								TreeByteTitle treeByte7 = new TreeByteTitle() { Title = property.Attributes["Name"].Value };
								treeByte7.ToolTip = property.Attributes["Tooltip"]?.Value;
								treeByte.ByteItem.Items.Add(treeByte7);

								TreeRadioButton[] radioButtons2 = new TreeRadioButton[int.Parse(property.Attributes["AmountOfOptions"].Value)];

                                string tag6 = property.Attributes["Tag"]?.Value ?? "basic";

								if (tag6.ToLower() == "basic")
								{
									treeByte7.Visible = true;
								}
								else if (tag6.ToLower() == "advanced")
								{
									CommonFunctions.BindData(treeModel, treeByte7, "IsAdvanced", TreeByteTitle.VisibleProperty);
								}
								else if (tag6.ToLower() == "engineering")
								{
									CommonFunctions.BindData(treeModel, treeByte7, "IsEngineering", TreeByteTitle.VisibleProperty);
								}



								for (int i = 0; i < int.Parse(property.Attributes["AmountOfOptions"].Value); i++)
								{
									radioButtons2[i] = new TreeRadioButton();
									radioButtons2[i].Title = property.Attributes["Options"].Value.Split(',')[i];
									// The group name is built from the element name and the byte's
									// Address, as in the other radio cases.
									radioButtons2[i].GroupNameRadio = property.Name + byteNode.Attributes["Address"].Value;


								}


								for (int i = 0; i < int.Parse(property.Attributes["AmountOfOptions"].Value); i++)
                                {
                                    treeByte7.ByteItem.Items.Add(radioButtons2[i]);
                                }


                                // Unlike the plain discrete case, Values are kept as strings and
                                // are not parsed as integers.
                                List<string> RadioDiscreteValuesDependant = property.Attributes["Values"].Value.Split(',').ToList();

                                PropertyModel newPropertyRadioDiscreteDependant = new PropertyModel();
								newPropertyRadioDiscreteDependant.Name = property.Name;
								// TypeOfControl "TreeRadioDiscreteDependant" marks a model whose
								// option values live in RadioDiscreteValuesDependant, not in
								// RadioDiscreteValues.
								newPropertyRadioDiscreteDependant.TypeOfControl = "TreeRadioDiscreteDependant";
								newPropertyRadioDiscreteDependant.AmountOfRadioButtons = int.Parse(property.Attributes["AmountOfOptions"].Value);
								newPropertyRadioDiscreteDependant.StartIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[0]);
								newPropertyRadioDiscreteDependant.EndIndex = int.Parse(property.Attributes["BitsIndex"].Value.Split('-')[1]);
								newPropertyRadioDiscreteDependant.RadioDiscreteValuesDependant = RadioDiscreteValuesDependant;
								newPropertyRadioDiscreteDependant.PropertyName = property.Attributes["Name"].Value;



								for (int i = 0; i < int.Parse(property.Attributes["AmountOfOptions"].Value); i++)
								{
									// Add to model
									bool attribute = false;
									newPropertyRadioDiscreteDependant.TreeRadioOptions.Add(attribute);
									newPropertyRadioDiscreteDependant.RadioButtonNames.Add(radioButtons2[i].Title);
									// The index binding keeps TreeRadioOptions, RadioButtonNames
									// and the string values aligned by position.
									CommonFunctions.BindData(newPropertyRadioDiscreteDependant, radioButtons2[i].RadioButton, "TreeRadioOptions[" + (newPropertyRadioDiscreteDependant.TreeRadioOptions.Count - 1) + "]", ToggleButton.IsCheckedProperty);



								}

                                // Add it to byte model
                                newByte.Properties.Add(newPropertyRadioDiscreteDependant);

                                break;

                                #endregion
                        }
                    }
                    // The byte model is stored under its Address only after every property is
                    // read. Later MultiByteProperty_1 lookups by this address see the complete
                    // property list.
                    ByteDictionary.SetByte(byteNode.Attributes["Address"].Value, newByte);

					// HexIndex is optional. A missing or empty attribute leaves the byte out of
					// the hex map.
					if (byteNode.Attributes["HexIndex"] != null && byteNode.Attributes["HexIndex"].Value != "")
					{
						try
						{
							// HexIndex is parsed as a plain decimal integer and used as the key
							// for this byte in HexFileDictionary.
							treeModel.HexFileDictionary.Add(int.Parse(byteNode.Attributes["HexIndex"].Value), newByte);
						}
						catch
						{
							// Both a parse failure and a failed Add end here. The message carries
							// the byte address and the raw HexIndex.
							throw new Exception("Byte in tree with address " + byteNode.Attributes["Address"].Value + ": HexIndex could not be parsed. HexIndex : '" + byteNode.Attributes["HexIndex"].Value + "' can not be parsed or has already been used for other byte");
						}
					}


					// A byte title left without children, for example when all its properties are
					// MultiBitProperty or MultiByteProperty_1, is taken out of its group so no
					// empty row remains.
					if(treeByte.ByteItem.Items.Count == 0)
					{
						group.GroupItem.Items.Remove(treeByte);
					}

                }
			}

				#endregion
		}
    }
}
