/*
 * Builds tree-view entries from XML setting nodes: a hex or integer input for a bit range inside
 * one byte, and 16-bit values split across two bytes. Each handler reads attributes of the bit
 * node (Bit) and its byte node (Byte) and fills a PropertyModel with its bit range. It registers
 * the model through SetDependantProperty and in newByte.Properties, binds a widget to it, and
 * places that widget under the byte title, either directly or inside a nested title whose
 * visibility follows the Tag. The multi-byte handlers also create a second ByteModel for the other
 * half of the value. They store it in ByteDictionary under the byte's address with its numeric
 * suffix raised by one, and in treeModel.HexFileDictionary at HexIndex + 1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.XPath;
using org.mariuszgromada.math.mxparser;
using CommonModule;
using BarModule;
using EventsModule;
using GridModule;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Prism.Events;
using ScopeModule;
using TextModule;
using TreeSettingsModule.UserControls;
using XYModule;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;
using SliderModule;
using BackEnd;


namespace TreeSettingsModule
{
	public partial class TreeSettingsModel : INotifyPropertyChanged
	{
        #region HexInput Handling


        /// <summary>
        /// Adds one integer input for the bit range named in BitsIndex. The input can be switched
        /// to a hex view, and its default maximum is the largest value that range can hold.
        /// </summary>
        public void HandleHexIntInput(XmlNode Bit, XmlNode Byte, ByteModel newByte, UserControls.TreeByteTitle newByteTitle, bool AutoExpand, TreeView Tree)
		{
			var newWidget = new UserControls.TreeHexIntInput()
			{
				ToolTip = Bit.Attributes["Tooltip"]?.Value,
			};

			// The label falls back from the bit's Name to the byte's Name, then to the literal
			// "<EMPTY>". The same chain is reused for the property name and the nested title.
			newWidget.Description.Text = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>";
			// Min wins over SliderMin, and the minimum is 0 when neither is present. A non-numeric
			// value makes Int32.Parse throw.
			newWidget.Minimum = Int32.Parse(Bit.Attributes["Min"]?.Value ?? Bit.Attributes["SliderMin"]?.Value ?? "0");

			// The comparison ignores case, and a missing DefaultDisplay leaves the up-down control
			// showing.
			if (Bit.Attributes["DefaultDisplay"]?.Value?.ToLower() == "hex")
			{
				newWidget.TreeUpDownInt.Visibility = Visibility.Hidden;
				newWidget.TreeHexInputPanel.Visibility = Visibility.Visible;
				newWidget.UnitType.Text = "hex:";
			}

			PropertyModel newProperty = new PropertyModel()
			{
				Name = Bit.Name,
				TypeOfControl = "TreeHexIntInput",
				PropertyName = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>",
				UIControlUsed_Tree = newWidget,
			};

			// Overwritten below with the all-ones mask of the bit range, which becomes the default
			// maximum.
			int dependantTag = 0xff;
			string[] BitsIndexString;
			try
			{
				// BitsIndex must read "start-end". A missing attribute, a single number or a
				// non-numeric part all throw here and are rethrown with the node path in the
				// message.
				BitsIndexString = Bit.Attributes["BitsIndex"].Value.Split('-');
				newProperty.StartIndex = Int32.Parse(BitsIndexString[0]);
				newProperty.EndIndex = Int32.Parse(BitsIndexString[1]);
			}
			catch
			{
				throw new Exception("'" + Bit.ParentNode?.ParentNode?.Name + "/" + Bit.ParentNode?.Name + "/" + Bit.Name + "' has a 'BitsIndex' of '" + Bit.Attributes["BitsIndex"]?.Value + "' that was unable to be parsed as an integer range between 0 and 7. A slider must refer to more than one bit and be in the format of '0-7' for example.");
			}

			// Rejects ranges that reach past bit 7 of the byte.
			if (newProperty.EndIndex > 7)
			{
				throw new Exception("'" + Bit.ParentNode?.ParentNode?.Name + "/" + Bit.ParentNode?.Name + "/" + Bit.Name + "' has an Index larger than 7");
			}


			// Width of the range as a bit mask. For example, BitsIndex "2-5" is 4 bits, 2^4 - 1 =
			// 15, so the maximum is 15 unless Max or SliderMax is given.
			dependantTag = (Int32)(Math.Pow(2, newProperty.EndIndex - newProperty.StartIndex + 1) - 1);
			newWidget.Maximum = Int32.Parse(Bit.Attributes["Max"]?.Value ?? Bit.Attributes["SliderMax"]?.Value ?? dependantTag.ToString());

			SetDependantProperty(Bit, newProperty);
			newByte.Properties.Add(newProperty);
            // Both caches keep the first model registered for a node. The first is keyed by the
            // XmlNode, the second by the path "grandparent/parent/bit".
            if (!ByteDictionary._propertyCache.ContainsKey(Bit))
            {
				ByteDictionary._propertyCache.Add(Bit, newProperty);
			}
			if (!ByteDictionary._propertyCache_string.ContainsKey(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name))
			{
				ByteDictionary._propertyCache_string.Add(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name, newProperty);
			}

			UserControls.TreeByteTitle newNewByteTitle = new UserControls.TreeByteTitle()
			{
				Title = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>",
				ToolTip = Bit.Attributes["Tooltip"]?.Value,
			};
			if (AutoExpand)
			{
				newNewByteTitle.ByteItem.IsExpanded = true;
			}

			// The tag defaults to "basic". An "engineering" tag on the parent byte overrides
			// whatever the bit itself declares.
			var Tag = Bit.Attributes["Tag"]?.Value?.ToLower() ?? "basic";
			var TagParent = Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic";
			if (TagParent == "engineering") Tag = TagParent;

			// The width converter is chosen by the inner up-down control's maximum: below 255 uses
			// WidthConverter2, otherwise WidthConverter.
			if (newWidget.TreeUpDownInt.Maximum < 255)
			{
				CommonFunctions.BindData(Tree, newWidget, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
			}
			else
			{
				CommonFunctions.BindData(Tree, newWidget, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter());
			}

			// The same property feeds both views: TreeSlider drives the numeric up-down and
			// TreeHexValue the hex text, so switching views shows one value.
			CommonFunctions.BindData(newProperty, newWidget.TreeUpDownInt, "TreeSlider", UpDownBase<Nullable<Int32>>.ValueProperty);
			CommonFunctions.BindData(newProperty, newWidget.TreeHexInput, "TreeHexValue", TextBlock.TextProperty);

			// A field covering the whole byte (0-7) goes straight under the byte title. A partial
			// field gets its own nested title so several fields can share one byte.
			if (newProperty.StartIndex == 0 && newProperty.EndIndex == 7)
			{
				newByteTitle.ByteItem.Items.Add(newWidget);
				SetVisibility(Tag, newByteTitle, newProperty);
			}
			else
			{
				newByteTitle.ByteItem.Items.Add(newNewByteTitle);
				newNewByteTitle.ByteItem.Items.Add(newWidget);
				SetVisibility(Tag, newNewByteTitle, newProperty);
			}
		}
		
		/// <summary>
		/// Splits one 16-bit value over this byte and the next address. The first half gets a
		/// slider, with or without a value conversion. The second half becomes a separate ByteModel
		/// that holds only a PropertyModel for the other eight bits.
		/// </summary>
		public void HandleMultiByteProperty(XmlNode Bit, XmlNode Byte, ByteModel newByte, UserControls.TreeByteTitle newByteTitle, bool AutoExpand, TreeView Tree)
		{
			newByte.Name = newByte.Name + "_0";

			UserControls.TreeByteTitle newNewByteTitle = new UserControls.TreeByteTitle()
			{
				Title = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>",
				ToolTip = Bit.Attributes["Tooltip"]?.Value,
			};

			// IsLittleEndian ends up false only when Endian is "big" (any case); a missing or other
			// value keeps it true.
			bool IsLittleEndian = true;
			// The null-conditional reaches only Value's owner: a present Endian attribute is
			// lowercased, and a missing one compares as null and keeps little-endian.
			if (Bit.Attributes["Endian"]?.Value.ToLower() == "big") IsLittleEndian = false;

			if (AutoExpand)
			{
				newNewByteTitle.ByteItem.IsExpanded = true;
			}

			PropertyModel newProperty = new PropertyModel()
			{
				Name = Bit.Name,
				TypeOfControl = "MultiByteProperty_0",
				PropertyName = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>",
				OtherAddress = ((Byte.Attributes["Address"]?.Value?.Contains('_') ?? false) && Int32.TryParse(Byte.Attributes["Address"].Value.Split('_')[1], out int otherAddrSuffix)) ? Byte.Attributes["Address"]?.Value.Split('_')[0] + "_" + (otherAddrSuffix + 1).ToString() : null,
			};
			var Tag = Bit.Attributes["Tag"]?.Value.ToLower() ?? "basic";
			var TagParent = Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic";
			if (TagParent == "engineering") Tag = TagParent;


			// The first half always occupies the whole physical byte. Which half of the 16-bit
			// value it holds is set by the MultiByte indices below.
			newProperty.StartIndex = 0;
			newProperty.EndIndex = 7;


			// With IsLittleEndian true, this byte carries bits 0-7 of the 16-bit value and the second
			// byte bits 8-15. With Endian="big" the halves swap. The second byte's ranges further
			// down must stay the mirror of these.
			if (IsLittleEndian)
			{
				newProperty.MultiByteStartIndex = 0;
				newProperty.MultiByteEndIndex = 7;
			}
			else
			{
				newProperty.MultiByteStartIndex = 8;
				newProperty.MultiByteEndIndex = 15;
			}

			SetDependantProperty(Bit, newProperty);
			newByte.Properties.Add(newProperty);

            if (!ByteDictionary._propertyCache.ContainsKey(Bit))
            {
				ByteDictionary._propertyCache.Add(Bit, newProperty);
			}
			if (!ByteDictionary._propertyCache_string.ContainsKey(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name))
			{
				ByteDictionary._propertyCache_string.Add(Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name, newProperty);
			}

			// Any TypeOfConversion value selects the converting slider. Its default maximum of
			// 65535 spans the full 16-bit value rather than one byte.
			if (Bit.Attributes["TypeOfConversion"] != null)
			{
				UserControls.TreeSliderWithConversion newSlider = new UserControls.TreeSliderWithConversion()
				{
					SliderMax = Int32.Parse(Bit.Attributes["Max"]?.Value ?? Bit.Attributes["SliderMax"]?.Value ?? "65535"),
					ToolTip = Bit.Attributes["Tooltip"]?.Value,
					Margin = new Thickness(0, 1, 0, 1),
					property = newProperty,
					SliderMin = Int32.Parse(Bit.Attributes["Min"]?.Value ?? Bit.Attributes["SliderMin"]?.Value ?? "0"),
					DescriptionSlider = Bit.Attributes["Description"]?.Value ?? "",
					Unit = Bit.Attributes["Unit"]?.Value ?? "",
					SettingNodePath = Bit.ParentNode.ParentNode.Name + "/" + Bit.ParentNode.Name + "/" + Bit.Name,
				};
				// Starts at 8 bits for this byte. The lookup after the second byte is built can
				// widen it by a further 8.
				newSlider.AmountOfBits = newProperty.EndIndex - newProperty.StartIndex + 1;

				newProperty.UIControlUsed_Tree = newSlider;

				CommonFunctions.BindData(Tree, newSlider, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
				CommonFunctions.BindData(newProperty, newSlider.TreeSlider, "TreeSlider", Slider.ValueProperty);
				// With the 0-7 range set above, the slider goes directly under the byte title, and
				// the title is renamed to the field's name.
				if (newProperty.EndIndex == 7 && newProperty.StartIndex == 0)
				{
					newByteTitle.ByteItem.Items.Add(newSlider);
					newByteTitle.Title = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>";
					SetVisibility(Tag.ToLower(), newByteTitle, newProperty);
				}
				else
				{
					newNewByteTitle.ByteItem.Items.Add(newSlider);
					newByteTitle.ByteItem.Items.Add(newNewByteTitle);
					SetVisibility(Tag.ToLower(), newNewByteTitle, newProperty);
				}

				// Unrecognised conversion names fall through the switch and leave the slider with
				// no conversion settings.
				switch (Bit.Attributes["TypeOfConversion"].Value.ToLower())
				{
					case "multiply":
						// The factor is parsed with the invariant culture, so "0.5" works whatever
						// the system locale is. The factor defaults to 1, and MultiplyWithNode is
						// stored only as a node name.
						newSlider.MultiplicationValue = Double.Parse(Bit.Attributes["MultiplyWith"]?.Value ?? "1", CultureInfo.InvariantCulture);
						if (Bit.Attributes["MultiplyWithNode"] != null)
						{
							newSlider.MultiplicationValueNode = Bit.Attributes["MultiplyWithNode"].Value;
						}
						break;

					case "percentage":
						// DivideWith is required for "percentage". Without it the attribute access
						// throws a NullReferenceException.
						newSlider.PercentageDivideValue = Double.Parse(Bit.Attributes["DivideWith"].Value, CultureInfo.InvariantCulture);
						break;

					case "twoscomplement":
						newSlider.DoTwosComplement = true;
						break;

					case "math":
						// "math" needs a Conversion child with Expression and DecimalPlaces
						// attributes. The expression always gets a "value" argument starting at 0.
						XmlNode ConversionNode = Bit.SelectSingleNode("Conversion");
						newSlider.expression = new Expression(ConversionNode.Attributes["Expression"].Value);
						newSlider.expression.addArguments(new Argument("value", 0));

						if (ConversionNode.Attributes["Expression"].Value.Contains("version"))
						{
							// Registers version_0 through version_19 as arguments, but only those
							// whose names occur in the expression text.
							for (int i = 0; i < 20; i++)
							{
								string arg_name = String.Format("version_{0}", i);
								if (ConversionNode.Attributes["Expression"].Value.Contains(arg_name))
								{
									newSlider.expression.addArguments(new Argument(arg_name, 0));
								}
								properties_containing_version_arguments.Add(newSlider);
							}
						}

						if (ConversionNode.Attributes["Arguments"] != null)
						{
							// Arguments reads as "name=nodepath,name=nodepath". Each name becomes
							// an expression argument starting at 0 and its node path is stored.
							// The linked PropertyModel is recorded now only if
							// GetPropertyModelByNode already finds it.
							foreach (var arg in ConversionNode.Attributes["Arguments"].Value.Split(','))
							{
								string[] arg_name_node = arg.Split('=');
								newSlider.expression.addArguments(new Argument(arg_name_node[0], 0));

								var connected_prop = GetPropertyModelByNode(arg_name_node[1]);
								if (connected_prop != null)
                                {
									newSlider.arguments.Add(arg_name_node[0], connected_prop);
								}
								newSlider.argumentnodes.Add(arg_name_node[0], arg_name_node[1]);
							}
						}

						if (ConversionNode.Attributes["SignedArguments"] != null)
						{
							foreach (var arg in ConversionNode.Attributes["SignedArguments"].Value.Split(','))
							{
								// SignedArguments is a plain comma list of argument names, kept as
								// given.
								newSlider.signedarguments.Add(arg);
							}
						}

						newSlider.DecimalPlaces = Int32.Parse(ConversionNode.Attributes["DecimalPlaces"].Value);

						// Math sliders are collected in treeModel's list so they can be handled
						// together with other sliders that take tree arguments.
						treeModel.properties_containing_tree_arguments.Add(newSlider);
						break;
				}
			}
			else
			{
				// Without a conversion the slider only gets limits and its property. The tooltip
				// goes on whichever title holds it, below.
				UserControls.TreeSliderWithoutConversion newSlider = new UserControls.TreeSliderWithoutConversion()
				{
					SliderMax = Int32.Parse(Bit.Attributes["Max"]?.Value ?? Bit.Attributes["SliderMax"]?.Value ?? "65535"),
					property = newProperty,
					SliderMin = Int32.Parse(Bit.Attributes["Min"]?.Value ?? Bit.Attributes["SliderMin"]?.Value ?? "0"),
				};
				newProperty.UIControlUsed_Tree = newSlider;

				CommonFunctions.BindData(Tree, newSlider, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
				CommonFunctions.BindData(newProperty, newSlider.TreeSlider, "TreeSlider", Slider.ValueProperty);
				if (newProperty.EndIndex == 7 && newProperty.StartIndex == 0)
				{
					newByteTitle.ByteItem.Items.Add(newSlider);
					newByteTitle.Title = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>";
					newByteTitle.ToolTip = Bit.Attributes["Tooltip"]?.Value;
					SetVisibility(Tag.ToLower(), newByteTitle, newProperty);
				}
				else
				{
					newNewByteTitle.ByteItem.Items.Add(newSlider);
					newByteTitle.ByteItem.Items.Add(newNewByteTitle);
					newNewByteTitle.ToolTip = Bit.Attributes["Tooltip"]?.Value;
					SetVisibility(Tag.ToLower(), newNewByteTitle, newProperty);
				}
			}

			// The second half is a separate ByteModel. Its property reuses the bit's element name,
			// which lets the lookup below find the first half's slider.
			ByteModel secondByte = new ByteModel();
			secondByte.Name = newByte.Name + "_1";
			PropertyModel secondProperty = new PropertyModel()
			{
				Name = Bit.Name,
				TypeOfControl = "MultiByteProperty_1",
				PropertyName = Bit.Attributes["Name"]?.Value ?? Bit.ParentNode.Attributes["Name"]?.Value ?? "<EMPTY>",
			};
			secondProperty.StartIndex = 0;
			secondProperty.EndIndex = 7;

			string otherAddress = Byte.Attributes["Address"].Value;
			// For the first property under this byte's Address that shares the bit name and uses a
			// converting slider, the bit count is widened by the second byte's 8 bits, so 8
			// becomes 16.
			List<PropertyModel> PropertyInOtherByte = ByteDictionary.GetByte(otherAddress)?.Properties.ToList();
			if (PropertyInOtherByte != null)
			{
				foreach (PropertyModel otherprop in PropertyInOtherByte)
				{
					if (otherprop.Name == Bit.Name)
					{
						if (otherprop.UIControlUsed_Tree is TreeSliderWithConversion withConv)
						{
							withConv.AmountOfBits += secondProperty.EndIndex - secondProperty.StartIndex + 1;
							break;
						}
					}
				}
			}
			secondProperty.OtherAddress = otherAddress;

			// This must stay the mirror of the first half: with little-endian the second byte
			// holds bits 8-15, with Endian="big" it holds bits 0-7.
			if (IsLittleEndian)
			{
				secondProperty.MultiByteStartIndex = 8;
				secondProperty.MultiByteEndIndex = 15;
			}
			else
			{
				secondProperty.MultiByteStartIndex = 0;
				secondProperty.MultiByteEndIndex = 7;
			}

			secondByte.Properties.Add(secondProperty);
			SetDependantProperty(Bit, secondProperty);

			// The second byte is stored at the next address. "A_4" maps to "A_5".
			string Address = Byte.Attributes["Address"]?.Value;

            if (Address != null && Address.Contains('_')) {
                string[] parts = Address.Split('_');
                int parsedAddr;
                if (int.TryParse(parts[1], out parsedAddr)) {
                    ByteDictionary.SetByte(parts[0] + "_" + (parsedAddr + 1).ToString(), secondByte);
                } else {
                    // When the suffix is not numeric, the key is built from the parent's
                    // StartAddress plus Offset, or the running counter, plus one. For example,
                    // StartAddress "P" with counter 3 gives "P_4". The counter then advances.
                    int addrToUse = int.Parse(Byte.Attributes["Offset"]?.Value ?? treeModel.address_offset_counter.ToString());
                    string baseAddr = Byte.ParentNode.Attributes["StartAddress"].Value;
                    ByteDictionary.SetByte(baseAddr + "_" + (addrToUse + 1).ToString(), secondByte);
                    treeModel.address_offset_counter++;
                }
            } else {
                // With no underscore in Address, the same StartAddress and offset rule applies,
                // and the counter advances even when Offset was given.
                int addrToUse = int.Parse(Byte.Attributes["Offset"]?.Value ?? treeModel.address_offset_counter.ToString());
                string baseAddr = Byte.ParentNode.Attributes["StartAddress"].Value;
                ByteDictionary.SetByte(baseAddr + "_" + (addrToUse + 1).ToString(), secondByte);
                treeModel.address_offset_counter += 1;
            }

            // An empty or missing HexIndex skips this step. A non-numeric index, or an index + 1
            // already taken by another byte, makes Add throw, and the error is rethrown with the
            // address.
            if (Byte.Attributes["HexIndex"] != null && Byte.Attributes["HexIndex"].Value != "")
			{
				try
				{
					//----------------------------------------------------------------------------------
					// multiBytePRoperty have twice the HexIndex
					treeModel.HexFileDictionary.Add((Int32.Parse(Byte.Attributes["HexIndex"].Value)) + 1, secondByte);
					//----------------------------------------------------------------------------------
				}
				catch
				{
					throw new Exception("Byte in tree with address " + Byte.Attributes["Address"].Value + ": HexIndex could not be parsed. HexIndex : '" + Byte.Attributes["HexIndex"].Value + "' can not be parsed or has already been used for other byte");
				}
			}
		}
		
		/// <summary>
		/// Works like HandleMultiByteProperty, but the first half is a hex or integer input over
		/// BitsIndex. The other byte's address and the value bits come from the AddressOfOtherByte
		/// and TotalValueIndex attributes. Name, BitsIndex, AddressOfOtherByte and TotalValueIndex
		/// are all required: a missing one throws without an added message.
		/// </summary>
		public void HandleMultiBytePropertyHexIntInput(XmlNode Bit, XmlNode Byte, ByteModel newByte, UserControls.TreeByteTitle newByteTitle, bool AutoExpand, TreeView Tree)
		{
			UserControls.TreeHexIntInput newWidget = new UserControls.TreeHexIntInput()
			{
				ToolTip = Bit.Attributes["Tooltip"]?.Value,
			};
			newWidget.Description.Text = Bit.Attributes["Name"].Value;
			newWidget.Maximum = Int32.Parse(Bit.Attributes["Max"]?.Value ?? Bit.Attributes["SliderMax"]?.Value ?? "65535");
			newWidget.Minimum = Int32.Parse(Bit.Attributes["Min"]?.Value ?? Bit.Attributes["SliderMin"]?.Value ?? "0");

			if (Bit.Attributes["DefaultDisplay"]?.Value.ToLower() == "hex")
			{
				// The current value is clamped into [Minimum, Maximum] before the hex view is
				// shown.
				if (newWidget.TreeUpDownInt.Value > newWidget.Maximum)
				{
					newWidget.TreeUpDownInt.Value = newWidget.Maximum;
				}
				else if (newWidget.TreeUpDownInt.Value < newWidget.Minimum)
				{
					newWidget.TreeUpDownInt.Value = newWidget.Minimum;
				}
				newWidget.TreeUpDownInt.Visibility = Visibility.Hidden;
				newWidget.TreeHexInputPanel.Visibility = Visibility.Visible;
				newWidget.UnitType.Text = "hex:";
			}

			PropertyModel newProperty = new PropertyModel()
			{
				Name = Bit.Name,
				TypeOfControl = "MultiByteProperty_0_HexIntInput",
				PropertyName = Bit.Attributes["Name"].Value,
				UIControlUsed_Tree = newWidget,
			};
			string[] BitsIndexString = Bit.Attributes["BitsIndex"].Value.Split('-');
			newProperty.StartIndex = Int32.Parse(BitsIndexString[0]);
			newProperty.EndIndex = Int32.Parse(BitsIndexString[1]);

			SetDependantProperty(Bit, newProperty);

			newProperty.OtherAddress = Bit.Attributes["AddressOfOtherByte"].Value;
			// TotalValueIndex gives this byte's place in the combined value, for example "0-7" for
			// the low byte.
			string[] TotalValueIndexString = Bit.Attributes["TotalValueIndex"].Value.Split('-');
			newProperty.MultiByteStartIndex = Int32.Parse(TotalValueIndexString[0]);
			newProperty.MultiByteEndIndex = Int32.Parse(TotalValueIndexString[1]);


			newByte.Properties.Add(newProperty);

            UserControls.TreeByteTitle newNewByteTitle = new UserControls.TreeByteTitle()
            {
                Title = Bit.Attributes["Name"].Value,
                ToolTip = Bit.Attributes["Tooltip"]?.Value,
            };

			if (AutoExpand)
			{
				newNewByteTitle.ByteItem.IsExpanded = true;
			}

			var Tag = Bit.Attributes["Tag"]?.Value.ToLower() ?? "basic";
			var TagParent = Bit.ParentNode.Attributes["Tag"]?.Value.ToLower() ?? "basic";
			if (TagParent == "engineering") Tag = TagParent;

            // Here the width converter depends on whether the field covers the whole byte, not on
            // the maximum.
            if (newProperty.StartIndex == 0 && newProperty.EndIndex == 7)
            {
                CommonFunctions.BindData(Tree, newWidget, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter());
            }
            else
            {
                CommonFunctions.BindData(Tree, newWidget, "ActualWidth", FrameworkElement.WidthProperty, new WidthConverter2());
            }

            CommonFunctions.BindData(newProperty, newWidget.TreeUpDownInt, "TreeSlider", UpDownBase<Nullable<Int32>>.ValueProperty);
            CommonFunctions.BindData(newProperty, newWidget.TreeHexInput, "TreeHexValue", TextBlock.TextProperty);

            if (newProperty.StartIndex == 0 && newProperty.EndIndex == 7)
            {
                newByteTitle.ByteItem.Items.Add(newWidget);
				newByteTitle.ToolTip = Bit.Attributes["Tooltip"]?.Value;
				SetVisibility(Tag.ToLower(), newByteTitle, newProperty);
            }
            else
            {
                newByteTitle.ByteItem.Items.Add(newNewByteTitle);
                newNewByteTitle.ByteItem.Items.Add(newWidget);
				newNewByteTitle.ToolTip = Bit.Attributes["Tooltip"]?.Value;
				SetVisibility(Tag.ToLower(), newNewByteTitle, newProperty);
            }





            // The first byte is renamed only after its widget is wired. The second byte's name
            // below is built from this new name.
            newByte.Name = newByte.Name + "_0";

			ByteModel secondByte = new ByteModel();
			secondByte.Name = newByte.Name + "_1";
			PropertyModel secondProperty = new PropertyModel()
			{
				Name = Bit.Name,
				TypeOfControl = "MultiByteProperty_1",
				PropertyName = Bit.Attributes["Name"].Value,
			};
			secondProperty.StartIndex = 0;
			secondProperty.EndIndex = 7;

			string otherAddress = Byte.Attributes["Address"].Value;
			List<PropertyModel> PropertyInOtherByte = ByteDictionary.GetByte(otherAddress)?.Properties.ToList();
			if (PropertyInOtherByte != null)
			{
				foreach (PropertyModel otherprop in PropertyInOtherByte)
				{
					if (otherprop.Name == Bit.Name)
					{
						if (otherprop.UIControlUsed_Tree is TreeSliderWithConversion withConv)
						{
							withConv.AmountOfBits += secondProperty.EndIndex - secondProperty.StartIndex + 1;
							break;
						}
					}
				}
			}
			secondProperty.OtherAddress = otherAddress;

			// Endian only decides which half the second byte holds; the first half's place came
			// from TotalValueIndex.
			bool IsLittleEndian = true;
			if (Bit.Attributes["Endian"]?.Value.ToLower() == "big") IsLittleEndian = false;

			if (IsLittleEndian)
			{
				secondProperty.MultiByteStartIndex = 8;
				secondProperty.MultiByteEndIndex = 15;
			}
			else
			{
				secondProperty.MultiByteStartIndex = 0;
				secondProperty.MultiByteEndIndex = 7;
			}



			secondByte.Properties.Add(secondProperty);
			SetDependantProperty(Bit, secondProperty);

			// Address must contain '_' followed by a number, otherwise Split or Parse throws.
			// "A_4" stores the second byte at "A_5".
			string multibyteString = Byte.Attributes["Address"].Value.Split('_')[0] + "_" + (Int32.Parse(Byte.Attributes["Address"].Value.Split('_')[1]) + 1).ToString();
			ByteDictionary.SetByte(multibyteString, secondByte);

			// As in HandleMultiByteProperty, the second byte takes HexIndex + 1, and a bad or
			// already-used index is reported with the address.
			if (Byte.Attributes["HexIndex"] != null && Byte.Attributes["HexIndex"].Value != "")
			{
				try
				{
					//----------------------------------------------------------------------------------
					// multiBytePRoperty have twice the HexIndex
					treeModel.HexFileDictionary.Add((Int32.Parse(Byte.Attributes["HexIndex"].Value)) + 1, secondByte);
					//----------------------------------------------------------------------------------
				}
				catch
				{
					throw new Exception("Byte in tree with address " + Byte.Attributes["Address"].Value + ": HexIndex could not be parsed. HexIndex : '" + Byte.Attributes["HexIndex"].Value + "' can not be parsed or has already been used for other byte");
				}
			}

		}
		#endregion
	}
}
