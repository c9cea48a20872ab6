/*
 * Builds the settings tree for the current IC from its /IC/Modules/Tree XML node. Each group, byte
 * and bit-field item becomes tree controls plus a ByteModel of PropertyModel entries that record
 * which bits the item occupies. An item's UIControl attribute decides how its control and property
 * are made, data bindings tie control state to the property, and Tag attributes either show a
 * control always or bind its visibility to treeModel's IsAdvanced or IsEngineering. Finished
 * ByteModels are stored in ByteDictionary by Address and, when a HexIndex is given, in
 * treeModel.HexFileDictionary. Both are cleared first, so a MultiByteProperty_1 item only finds
 * the byte it names if that byte appears earlier in the document.
 */
using CommonModule;
using EventsModule;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;
using TreeSettingsModule.UserControls;

namespace TreeSettingsModule
{
    /// <summary>
    /// The view model. All logic here.
    /// </summary>
    public partial class TreeSettingsModel : INotifyPropertyChanged
    {

        /// <summary>
        /// Every time the user switches to another IEM in the list or disconnects from device this method is called
        /// </summary>
        public void SetupTreeIfNotVisible()
        {
            int initAtZero = -1;

            // The absolute XPath requires a Tree element under /IC/Modules. Without one, node is
            // null and reading its attributes just below throws a NullReferenceException, so every
            // IC description handled here must provide that element.
            XmlNode node = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree");

            // Read and write walk these, as after TreeSettingsView.SetupTree.
            treeModel.TreeNode = node;
            treeModel.FirstBarEnableBitsCheck = true;
            // A missing AmountOfBytesPerAddress falls back to 2. A value that is present but not
            // numeric makes int.Parse throw a FormatException, and the whole setup stops before
            // any tree item is built.
            treeModel.amountofbytesperaddress = int.Parse(node.Attributes["AmountOfBytesPerAddress"]?.Value ?? "2");
            // Hex export settings are only touched when HexFileDataBlockAddress exists. In that
            // case the export button is made visible and HexFileDataBlockLength becomes required
            // as well, since its Value is read without a null check.
            if (node.Attributes["HexFileDataBlockAddress"] != null)
            {
                treeModel.ExportHexButtonVisibility = Visibility.Visible;
                // The start address is read as hexadecimal into 16 bits, so "1F00" gives 7936. A
                // value above FFFF does not fit a UInt16 and Convert throws an OverflowException.
                treeModel.HexSettingsStartAddress = Convert.ToUInt16(node.Attributes["HexFileDataBlockAddress"].Value, 16);
                // Unlike the address, the block length is parsed as a decimal number, so "64"
                // means sixty-four bytes and not one hundred.
                treeModel.AmountOfHexBytes = Convert.ToInt32(node.Attributes["HexFileDataBlockLength"].Value);
            }

            // A description without /IC/Modules/Buttons has no reconfigure button to find.
            XmlNode buttonsNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Buttons");

            // The button list is only scanned when the Buttons node exists. Otherwise this method
            // leaves IsReconfigureDeviceButtonAvailable as it was.
            if (buttonsNode != null)
            {
                // Each child element of Buttons is one button, identified by its element name
                // rather than by an attribute.
                foreach (XmlNode button in buttonsNode.ChildNodes)
                {
                    // The child element name is compared case-insensitively with the Buttons
                    // node's ReconfigureDeviceButtonID attribute, so an ID of "Reset" matches an
                    // element named RESET. If that attribute is absent, the right side is null, no
                    // name can match, and the loop completes without setting the flag.
                    if (button.Name.ToLower() == buttonsNode.Attributes["ReconfigureDeviceButtonID"]?.Value.ToLower())
                    {
                        // One match is enough to enable the reconfigure feature, so the scan stops
                        // at the first one.
                        treeModel.IsReconfigureDeviceButtonAvailable = true;
                        break;
                    }
                }
            }

            // The three lookups are emptied before they are refilled, so a rebuild for another
            // device keeps no bytes from the previous one. The HexIndex duplicate check further
            // down then only compares bytes of the current build.
            ByteDictionary.byteDict.Clear();
            treeModel.MasteryHexDictionary.Clear();
            treeModel.HexFileDictionary.Clear();


            // Each child of the Tree node is one group, its children are bytes, and their children
            // are the items that map onto bits. Every group needs a Name attribute, or the title
            // assignment throws.
            foreach (XmlNode byteGroup in node.ChildNodes)
            {
                TreeGroupTitle byteGroupTitle = new TreeGroupTitle()
                {
                    Title = byteGroup.Attributes["Name"].Value
                };

                // A missing Tag counts as "basic". Tags are compared in lower case, so
                // "Engineering" and "ENGINEERING" behave alike.
                string byteGroupTag = byteGroup.Attributes["Tag"]?.Value ?? "basic";

                //Sets the visibility depending on the permissions
                if (byteGroupTag.ToLower() == "basic")
                {
                    // A basic group is always shown. At group level only basic and engineering are
                    // handled, so any other tag leaves Visible at whatever TreeGroupTitle sets by
                    // default.
                    byteGroupTitle.Visible = true;
                }
                else if (byteGroupTag.ToLower() == "engineering")
                {
                    // Instead of a fixed value, the group's Visible is bound to
                    // treeModel.IsEngineering through CommonFunctions.BindData. The group then
                    // appears and disappears as that flag changes, without the tree being rebuilt.
                    CommonFunctions.BindData(treeModel, byteGroupTitle, "IsEngineering", TreeGroupTitle.VisibleProperty);
                }


                initAtZero++;

                // Each byte element must carry an Address attribute, which becomes the
                // ByteDictionary key and part of the radio group names. Its children are the items
                // handled by the switch below.
                foreach (XmlNode byteInGroup in byteGroup.ChildNodes)
                {
                    // Visible starts as true and is replaced by a binding below when the byte is
                    // tagged advanced or engineering. Name is required here, while Tooltip may be
                    // missing and then stays null.
                    TreeByteTitle byteTitle = new TreeByteTitle()
                    {
                        Title = byteInGroup.Attributes["Name"].Value,
                        Visible = true,
                        ToolTip = byteInGroup.Attributes["Tooltip"]?.Value
                    };

                    // The byte title is added before its items are known. It is taken out again
                    // when its only item is a MultiBitProperty, or at the end when no item placed
                    // a control under it.
                    byteGroupTitle.GroupItem.Items.Add(byteTitle);

                    string byteTag = byteInGroup.Attributes["Tag"]?.Value ?? "basic";

                    //Sets the visibility depending on the permissions
                    if (byteTag.ToLower() == "basic")
                    {
                        // Bytes, unlike groups, also honour "advanced", which binds Visible to
                        // treeModel.IsAdvanced. The same three-way tag choice repeats for the
                        // controls made by each case below.
                        byteTitle.Visible = true;
                    }
                    else if (byteTag.ToLower() == "advanced")
                    {
                        CommonFunctions.BindData(treeModel, byteTitle, "IsAdvanced", TreeByteTitle.VisibleProperty);
                    }
                    else if (byteTag.ToLower() == "engineering")
                    {
                        CommonFunctions.BindData(treeModel, byteTitle, "IsEngineering", TreeByteTitle.VisibleProperty);
                    }

                    // A MultiBitProperty item creates no control, so a byte holding only that one
                    // item has nothing to show and its title is dropped at once. The first child
                    // must carry a UIControl attribute for this test to run.
                    if (byteInGroup.ChildNodes.Count == 1 && byteInGroup.ChildNodes[0].Attributes["UIControl"].Value == "MultiBitProperty")
                    {
                        byteGroupTitle.GroupItem.Items.Remove(byteTitle);
                    }

                    // One ByteModel is made per byte element, named by its element name. Each case
                    // below appends its PropertyModel to Properties in document order, and
                    // ByteDictionary receives the model only after every item has been handled.
                    ByteModel byteModel = new ByteModel() { Name = byteInGroup.Name };
                    foreach (XmlNode item in byteInGroup.ChildNodes)
                    {
                        Control control = new Control();
                        // The UIControl attribute decides how the item is built and is required.
                        // An unknown value reaches the default branch and contributes neither a
                        // control nor a property.
                        switch (item.Attributes["UIControl"].Value)
                        {
                            case "Check":

                                // A checkbox stands for a single bit of the byte. Name gives the
                                // label and Tooltip is optional.
                                TreeCheckBox treeCheck = new TreeCheckBox
                                {
                                    Title = item.Attributes["Name"].Value,
                                    ToolTip = item.Attributes["Tooltip"]?.Value,
                                };

                                //Makes them visible if the user is advanced
                                string itemTag = item.Attributes["Tag"]?.Value ?? "basic";

                                // Items follow the byte rules: basic is always visible, while
                                // advanced and engineering bind Visible to the matching treeModel
                                // flag. A tag with any other value sets neither.
                                if (itemTag.ToLower() == "basic")
                                {
                                    treeCheck.Visible = true;
                                }
                                else if (itemTag.ToLower() == "advanced")
                                {
                                    CommonFunctions.BindData(treeModel, treeCheck, "IsAdvanced", TreeCheckBox.VisibleProperty);
                                }
                                else if (itemTag.ToLower() == "engineering")
                                {
                                    CommonFunctions.BindData(treeModel, treeCheck, "IsEngineering", TreeCheckBox.VisibleProperty);
                                }

                                // The PropertyModel is the non-visual side of the checkbox. Name
                                // keeps the XML element name, PropertyName the display name, and
                                // TypeOfControl "TreeCheck" marks it as a single-bit property.
                                PropertyModel propertyTreeCheck = new PropertyModel
                                {
                                    Name = item.Name,
                                    TypeOfControl = "TreeCheck",
                                    PropertyName = item.Attributes["Name"].Value,
                                };

                                // BitsIndex must be one integer, such as "3". A range like "0-1"
                                // fails to parse and is reported with the item path
                                // Group/Byte/Item, so the description can be corrected.
                                try
                                {
                                    propertyTreeCheck.Index = int.Parse(item.Attributes["BitsIndex"].Value);
                                }
                                catch
                                {
                                    throw new Exception("'" + item.ParentNode.ParentNode.Name + "/" + item.ParentNode.Name + "/" + propertyTreeCheck.Name + "' has a 'BitsIndex' of '" + item.Attributes["BitsIndex"].Value + "' that was unable to be parsed as an integer. A checkbox must refer to a single bit.");
                                }

                                // Bit positions within one byte run from 0 to 7, so an index of 8
                                // or more is refused before the property is stored.
                                if (propertyTreeCheck.Index > 7)
                                {
                                    throw new Exception("'" + item.ParentNode.ParentNode.Name + "/" + item.ParentNode.Name + "/" + propertyTreeCheck.Name + "' has an Index larger than 7");
                                }

                                // Dependency data is only read when
                                // DependantPropertyValueToActivate is present, and then
                                // DependantProperty is required. ClearIfHidden is compared
                                // case-insensitively with "true", and any other value leaves
                                // ClearPropertyOnHide unset.
                                if (item.Attributes["DependantPropertyValueToActivate"]?.Value != null)
                                {
                                    propertyTreeCheck.DependantPropertyPath = item.Attributes["DependantProperty"].Value;
                                    propertyTreeCheck.DependantPropertyValue = item.Attributes["DependantPropertyValueToActivate"].Value;
                                    if (item.Attributes["ClearIfHidden"]?.Value.ToLower() == "true")
                                    {
                                        propertyTreeCheck.ClearPropertyOnHide = true;
                                    }
                                }


                                // The control is kept on the property, so code that holds only the
                                // PropertyModel can still reach the checkbox it drives.
                                propertyTreeCheck.UIControlUsed_Tree = treeCheck;

                                // The inner checkbox's IsChecked follows the property's TreeCheck,
                                // and its IsEnabled follows the property's IsEnabled. Both states
                                // are therefore changed through the model rather than on the
                                // control itself.
                                CommonFunctions.BindData(propertyTreeCheck, treeCheck.Checkbox, "TreeCheck", ToggleButton.IsCheckedProperty);
                                CommonFunctions.BindData(propertyTreeCheck, treeCheck.Checkbox, "IsEnabled", UIElement.IsEnabledProperty);

                                // The property joins the byte model even when its control is
                                // hidden by the user level, so hidden bits still belong to the
                                // byte.
                                byteModel.Properties.Add(propertyTreeCheck);


                                byteTitle.ByteItem.Items.Add(treeCheck);

                                break;

                            case "Radio":

                                // A TreeByteTitle acts as the sub-header that holds this item's
                                // radio buttons beneath the byte title.
                                TreeByteTitle treeRadio = new TreeByteTitle()
                                {
                                    Title = item.Attributes["Name"].Value,
                                    ToolTip = item.Attributes["Tooltip"]?.Value,
                                };

                                byteTitle.ByteItem.Items.Add(treeRadio);

                                string itemTagStr = item.Attributes["Tag"]?.Value ?? "basic";

                                //Makes them visible if the user is advanced
                                if (itemTagStr.ToLower() == "basic")
                                {
                                    treeRadio.Visible = true;
                                }
                                else if (itemTagStr.ToLower() == "advanced")
                                {
                                    CommonFunctions.BindData(treeModel, treeRadio, "IsAdvanced", TreeByteTitle.VisibleProperty);
                                }
                                else if (itemTagStr.ToLower() == "engineering")
                                {
                                    CommonFunctions.BindData(treeModel, treeRadio, "IsEngineering", TreeByteTitle.VisibleProperty);
                                }

                                // amountOfRadioButtons counts every value the selected bits can
                                // hold, not only the labelled ones.
                                int amountOfRadioButtons = 0;

                                PropertyModel propertyRadioButton = new PropertyModel()
                                {
                                    Name = item.Name,
                                    TypeOfControl = "TreeRadio",
                                    PropertyName = item.Attributes["Name"].Value
                                };


                                // BitsIndex has three accepted forms. A comma list such as "0,2,5"
                                // names scattered bits stored as Indices, giving 2^3 = 8 values. A
                                // range such as "2-4" sets StartIndex 2 and EndIndex 4, also 8
                                // values. A single "3" means one bit and 2 values.
                                if (item.Attributes["BitsIndex"].Value.Contains(','))
                                {
                                    propertyRadioButton.Indices = item.Attributes["BitsIndex"].Value.Split(',').Select(int.Parse).ToList();
                                    amountOfRadioButtons = (int)Math.Pow(2, item.Attributes["BitsIndex"].Value.Split(',').Count());
                                }
                                else if (item.Attributes["BitsIndex"].Value.Contains('-'))
                                {
                                    propertyRadioButton.StartIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[0]);
                                    propertyRadioButton.EndIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[1]);
                                    amountOfRadioButtons = (int)Math.Pow(2, propertyRadioButton.EndIndex - propertyRadioButton.StartIndex + 1);
                                }
                                else
                                {
                                    propertyRadioButton.StartIndex = int.Parse(item.Attributes["BitsIndex"].Value);
                                    propertyRadioButton.EndIndex = int.Parse(item.Attributes["BitsIndex"].Value);
                                    amountOfRadioButtons = 2;
                                }


                                // The upper-bound check reads EndIndex, which only the range and
                                // single-bit forms assign in this case.
                                if (propertyRadioButton.EndIndex > 7)
                                {
                                    throw new Exception("'" + item.ParentNode.ParentNode.Name + "/" + item.ParentNode.Name + "/" + propertyRadioButton.Name + "' has an EndIndex larger than 7");
                                }



                                propertyRadioButton.AmountOfRadioButtons = amountOfRadioButtons;

                                // One button is made for each possible value i. Its label comes
                                // from the attribute Value0, Value1 and so on, or "empty" when
                                // that attribute is absent.
                                TreeRadioButton[] treeRadioButtons = new TreeRadioButton[amountOfRadioButtons];

                                for (int i = 0; i < amountOfRadioButtons; i++)
                                {
                                    // GroupNameRadio joins the item name and the byte Address, so
                                    // "Mode" at address "12" gives "Mode12". Only the buttons of
                                    // one item in one byte exclude each other.
                                    treeRadioButtons[i] = new TreeRadioButton()
                                    {
                                        Title = item.Attributes["Value" + i.ToString()]?.Value ?? "empty",
                                        GroupNameRadio = item.Name + byteInGroup.Attributes["Address"].Value
                                    };

                                    // Only values with a non-empty label are shown. Unlabelled
                                    // ones stay in the array and still get a binding below, which
                                    // keeps each array position equal to its bit value.
                                    if (item.Attributes["Value" + i.ToString()] != null && item.Attributes["Value" + i.ToString()].Value != "")
                                    {
                                        treeRadio.ByteItem.Items.Add(treeRadioButtons[i]);
                                    }
                                }

                                // TreeRadioOptions gets one flag per possible value, so flag i
                                // always matches bit value i. The binding path uses Count - 1,
                                // which equals i at that moment, to tie button i's IsChecked to
                                // "TreeRadioOptions[i]".
                                for (int i = 0; i < amountOfRadioButtons; i++)
                                {
                                    propertyRadioButton.TreeRadioOptions.Add(false);

                                    CommonFunctions.BindData(propertyRadioButton, treeRadioButtons[i].RadioButton, "TreeRadioOptions[" + (propertyRadioButton.TreeRadioOptions.Count - 1).ToString() + "]", ToggleButton.IsCheckedProperty);

                                    // RadioButtonNames keeps the same order as the flags and
                                    // includes the "empty" placeholders.
                                    propertyRadioButton.RadioButtonNames.Add(treeRadioButtons[i].Title);
                                }

                                byteModel.Properties.Add(propertyRadioButton);

                                break;

                            case "SliderWithConversion":

                                // This slider converts the raw bit value for display. Its
                                // description, unit, limits and conversion settings come from the
                                // item's attributes.
                                TreeSliderWithConversion treeSlider = new TreeSliderWithConversion();

                                treeSlider.DescriptionSlider = item.Attributes["Description"]?.Value;
                                treeSlider.Unit = item.Attributes["Unit"]?.Value;
                                // SliderMax wins over Max when both are given. When neither
                                // exists, the Max lookup throws a NullReferenceException.
                                treeSlider.SliderMax = int.Parse(item.Attributes["SliderMax"]?.Value ?? item.Attributes["Max"].Value);
                                // SettingNodePath is the group, byte and item element names joined
                                // with slashes, which is the same path format the error messages
                                // use.
                                treeSlider.SettingNodePath = item.ParentNode.ParentNode.Name + "/" + item.ParentNode.Name + "/" + item.Name;
                                treeSlider.ToolTip = item.Attributes["Tooltip"]?.Value;

                                PropertyModel propertyTreeSlider = new PropertyModel()
                                {
                                    Name = item.Name,
                                    TypeOfControl = "TreeSlider",
                                    PropertyName = item.Attributes["Name"].Value,
                                    UIControlUsed_Tree = treeSlider,
                                };

                                // The slider and its property reference each other, so either one
                                // can be reached from the other.
                                treeSlider.property = propertyTreeSlider;

                                // A slider needs a "start-end" range such as "2-6". A single "3"
                                // has no second part, so the indexer throws, and the catch
                                // replaces that error with a message that names the item.
                                try
                                {
                                    propertyTreeSlider.StartIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[0]);
                                    propertyTreeSlider.EndIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[1]);
                                }
                                catch
                                {
                                    throw new Exception("'" + item.ParentNode.ParentNode.Name + "/" + item.ParentNode.Name + "/" + item.Name + "' has a 'BitsIndex' of '" + item.Attributes["BitsIndex"].Value + "' that was unable to be parsed as an integer range between 0 and 7. A slider must refer to more than one bit and be in the format of '0-7' for example.");
                                }

                                // Only the end of the range is compared with 7. A start above the
                                // end still passes this check.
                                if (propertyTreeSlider.EndIndex > 7)
                                {
                                    throw new Exception("'" + item.ParentNode.ParentNode.Name + "/" + item.ParentNode.Name + "/" + item.Name + "' has an Index larger than 7");
                                }

                                // AmountOfBits is the width of the range, so "2-6" gives 6 - 2 + 1
                                // = 5.
                                treeSlider.AmountOfBits = propertyTreeSlider.EndIndex - propertyTreeSlider.StartIndex + 1;

                                byteModel.Properties.Add(propertyTreeSlider);

                                // SliderMin is only assigned when SliderMin or Min is present,
                                // with SliderMin taking precedence. Otherwise the slider keeps its
                                // own initial minimum.
                                if (item.Attributes["SliderMin"]?.Value != null || item.Attributes["Min"]?.Value != null)
                                {
                                    treeSlider.SliderMin = int.Parse(item.Attributes["SliderMin"]?.Value ?? item.Attributes["Min"]?.Value ?? "0");
                                }

                                if (item.Attributes["DependantPropertyValueToActivate"]?.Value != null)
                                {
                                    propertyTreeSlider.DependantPropertyPath = item.Attributes["DependantProperty"].Value;
                                    propertyTreeSlider.DependantPropertyValue = item.Attributes["DependantPropertyValueToActivate"].Value;
                                    if (item.Attributes["ClearIfHidden"]?.Value.ToLower() == "true")
                                    {
                                        propertyTreeSlider.ClearPropertyOnHide = true;
                                    }
                                }

                                // This header carries the item's name and tag visibility. It is
                                // created in every case, but it is only placed in the tree when
                                // SliderMax is below 255.
                                TreeByteTitle treeByteTitleUnderWhichSliderIsPlaced = new TreeByteTitle
                                {
                                    Title = item.Attributes["Name"].Value
                                };

                                //Makes them visible if the user is advanced
                                string treeByteTitleUnderWhichSliderIsPlacedTag = item.Attributes["Tag"]?.Value ?? "basic";

                                if (treeByteTitleUnderWhichSliderIsPlacedTag.ToLower() == "basic")
                                {
                                    treeByteTitleUnderWhichSliderIsPlaced.Visible = true;
                                }
                                else if (treeByteTitleUnderWhichSliderIsPlacedTag.ToLower() == "advanced")
                                {
                                    CommonFunctions.BindData(treeModel, treeByteTitleUnderWhichSliderIsPlaced, "IsAdvanced", TreeByteTitle.VisibleProperty);
                                }
                                else if (treeByteTitleUnderWhichSliderIsPlacedTag.ToLower() == "engineering")
                                {
                                    CommonFunctions.BindData(treeModel, treeByteTitleUnderWhichSliderIsPlaced, "IsEngineering", TreeByteTitle.VisibleProperty);
                                }

                                // A SliderMax below 255 gets a titled header above the slider. A
                                // SliderMax of 255 or more puts the slider directly under the byte
                                // title, which then takes over the item's tooltip.
                                if (treeSlider.SliderMax < 255)
                                {
                                    byteTitle.ByteItem.Items.Add(treeByteTitleUnderWhichSliderIsPlaced);
                                }

                                // TypeOfConversion is required here. "Multiply" reads MultiplyWith
                                // (default 1) and an optional MultiplyWithNode, "Percentage" needs
                                // DivideWith, and "twosComplement", matched without regard to
                                // case, sets DoTwosComplement. Any other value sets none of these.
                                if (item.Attributes["TypeOfConversion"].Value == "Multiply")
                                {
                                    // InvariantCulture makes "0.5" parse as one half on every
                                    // machine, whatever its locale writes as the decimal
                                    // separator.
                                    treeSlider.MultiplicationValue = double.Parse(item.Attributes["MultiplyWith"]?.Value ?? "1", System.Globalization.CultureInfo.InvariantCulture);
                                    if (item.Attributes["MultiplyWithNode"] != null)
                                    {
                                        treeSlider.MultiplicationValueNode = item.Attributes["MultiplyWithNode"].Value;
                                    }
                                }
                                else if (item.Attributes["TypeOfConversion"].Value == "Percentage")
                                {
                                    // DivideWith has no default here, so a Percentage item without
                                    // it throws when parsed.
                                    treeSlider.PercentageDivideValue = double.Parse(item.Attributes["DivideWith"].Value, System.Globalization.CultureInfo.InvariantCulture);
                                }
                                else if (string.Equals(item.Attributes["TypeOfConversion"].Value, "twosComplement", StringComparison.OrdinalIgnoreCase))
                                {
                                    treeSlider.DoTwosComplement = true;
                                }

                                // Add is read for every conversion type, with 0 when the attribute
                                // is missing, and is parsed with the same invariant culture.
                                treeSlider.AddValue = double.Parse(item.Attributes["Add"]?.Value ?? "0", System.Globalization.CultureInfo.InvariantCulture);

                                // The inner slider's Value is bound to the property's TreeSlider,
                                // so slider moves and model updates reach each other through that
                                // one path.
                                CommonFunctions.BindData(propertyTreeSlider, treeSlider.TreeSlider, "TreeSlider", RangeBase.ValueProperty);

                                // This repeats the threshold used for the header. Below 255, the
                                // slider goes inside the header that was just added. Otherwise it
                                // stands directly under the byte title.
                                if (treeSlider.SliderMax < 255)
                                {
                                    treeByteTitleUnderWhichSliderIsPlaced.ByteItem.Items.Add(treeSlider);
                                }
                                else
                                {
                                    byteTitle.ByteItem.Items.Add(treeSlider);
                                    byteTitle.ToolTip = item.Attributes["Tooltip"]?.Value;
                                }


                                break;

                            case "Slider":

                                // A plain slider shows the raw value without conversion. SliderMax
                                // is taken first, and Max, which must then exist, is the fallback.
                                TreeSliderWithoutConversion treeSlider1 = new TreeSliderWithoutConversion
                                {
                                    SliderMax = int.Parse(item.Attributes["SliderMax"]?.Value ?? item.Attributes["Max"].Value),
                                    ToolTip = item.Attributes["Tooltip"]?.Value
                                };



                                PropertyModel propertyTreeSlider1 = new PropertyModel()
                                {
                                    Name = item.Name,
                                    TypeOfControl = "TreeSlider",
                                    PropertyName = item.Attributes["Name"].Value,
                                    UIControlUsed_Tree = treeSlider1,
                                };

                                // The range rule is the same as for the converting slider:
                                // "start-end" with both parts integers, or an exception that names
                                // the item.
                                try
                                {
                                    propertyTreeSlider1.StartIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[0]);
                                    propertyTreeSlider1.EndIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[1]);
                                }
                                catch
                                {
                                    throw new Exception("'" + item.ParentNode.ParentNode.Name + "/" + item.ParentNode.Name + "/" + item.Name + "' has a 'BitsIndex' of '" + item.Attributes["BitsIndex"].Value + "' that was unable to be parsed as an integer range between 0 and 7. A slider must refer to more than one bit and be in the format of '0-7' for example.");
                                }

                                if (propertyTreeSlider1.EndIndex > 7)
                                {
                                    throw new Exception("'" + item.ParentNode.ParentNode.Name + "/" + item.ParentNode.Name + "/" + item.Name + "' has an Index larger than 7");
                                }

                                if (item.Attributes["DependantPropertyValueToActivate"]?.Value != null)
                                {
                                    propertyTreeSlider1.DependantPropertyPath = item.Attributes["DependantProperty"].Value;
                                    propertyTreeSlider1.DependantPropertyValue = item.Attributes["DependantPropertyValueToActivate"].Value;
                                    if (item.Attributes["ClearIfHidden"]?.Value.ToLower() == "true")
                                    {
                                        propertyTreeSlider1.ClearPropertyOnHide = true;
                                    }
                                }


                                // Unlike the checkbox, the property is stored before the
                                // dependency fields would matter to later readers, but only after
                                // its bit range has been validated.
                                byteModel.Properties.Add(propertyTreeSlider1);


                                treeSlider1.property = propertyTreeSlider1;

                                // SliderMin falls back to 0 when neither SliderMin nor Min is
                                // given. When both exist, SliderMin is preferred.
                                treeSlider1.SliderMin = item.Attributes["SliderMin"]?.Value != null || item.Attributes["Min"]?.Value != null ? int.Parse(item.Attributes["SliderMin"]?.Value ?? item.Attributes["Min"]?.Value ?? "0") : 0;


                                TreeByteTitle treeByteTitleUnderWhichSliderIsPlaced1 = new TreeByteTitle
                                {
                                    Title = item.Attributes["Name"].Value,
                                    ToolTip = item.Attributes["Tooltip"]?.Value
                                };
                                //Makes them visible if the user is advanced
                                string treeByteTitleUnderWhichSliderIsPlaced1Tag = item.Attributes["Tag"]?.Value ?? "basic";
                                if (treeByteTitleUnderWhichSliderIsPlaced1Tag.ToLower() == "basic")
                                {
                                    treeByteTitleUnderWhichSliderIsPlaced1.Visible = true;
                                }
                                else if (treeByteTitleUnderWhichSliderIsPlaced1Tag.ToLower() == "advanced")
                                {
                                    CommonFunctions.BindData(treeModel, treeByteTitleUnderWhichSliderIsPlaced1, "IsAdvanced", TreeByteTitle.VisibleProperty);
                                }
                                else if (treeByteTitleUnderWhichSliderIsPlaced1Tag.ToLower() == "engineering")
                                {
                                    CommonFunctions.BindData(treeModel, treeByteTitleUnderWhichSliderIsPlaced1, "IsEngineering", TreeByteTitle.VisibleProperty);
                                }


                                CommonFunctions.BindData(propertyTreeSlider1, treeSlider1.TreeSlider, "TreeSlider", RangeBase.ValueProperty);

                                // Below 255, the slider sits under a header carrying the item's
                                // name and tooltip. Otherwise it goes directly under the byte
                                // title, which receives the tooltip.
                                if (treeSlider1.SliderMax < 255)
                                {
                                    byteTitle.ByteItem.Items.Add(treeByteTitleUnderWhichSliderIsPlaced1);
                                    treeByteTitleUnderWhichSliderIsPlaced1.ByteItem.Items.Add(treeSlider1);
                                    treeByteTitleUnderWhichSliderIsPlaced1.ToolTip = item.Attributes["Tooltip"]?.Value;
                                }
                                else
                                {
                                    byteTitle.ByteItem.Items.Add(treeSlider1);
                                    byteTitle.ToolTip = item.Attributes["Tooltip"]?.Value;
                                }



                                break;

                            case "MultiBitProperty":

                                // This records a value split between this byte and another one,
                                // with no control of its own. BitsIndex and BitsIndexSecondByte
                                // must both be ranges, such as "6-7" and "0-3", and
                                // AddressOfOtherByte names the second byte.
                                PropertyModel multiBitProperty = new PropertyModel()
                                {
                                    Name = item.Name,
                                    TypeOfControl = "MultiBitProperty",
                                    PropertyName = item.Attributes["Name"].Value,
                                };

                                multiBitProperty.StartIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[0]);
                                multiBitProperty.EndIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[1]);

                                multiBitProperty.StartIndex_2 = int.Parse(item.Attributes["BitsIndexSecondByte"].Value.Split('-')[0]);
                                multiBitProperty.EndIndex_2 = int.Parse(item.Attributes["BitsIndexSecondByte"].Value.Split('-')[1]);

                                multiBitProperty.OtherAddress = item.Attributes["AddressOfOtherByte"].Value;

                                byteModel.Properties.Add(multiBitProperty);

                                break;

                            case "MultiByteProperty_0":

                                // This header is only used when the part covers less than bits 0
                                // to 7. It still receives its tag visibility in either case.
                                TreeByteTitle treeByteTitleMultiByte = new TreeByteTitle
                                {
                                    Title = item.Attributes["Name"].Value,
                                    ToolTip = item.Attributes["Tooltip"]?.Value
                                };

                                //Makes them visible if the user is advanced
                                string treeByteTitleMultiByteTag = item.Attributes["Tag"]?.Value ?? "basic";
                                if (treeByteTitleMultiByteTag.ToLower() == "basic")
                                {
                                    treeByteTitleMultiByte.Visible = true;
                                }
                                else if (treeByteTitleMultiByteTag.ToLower() == "advanced")
                                {
                                    CommonFunctions.BindData(treeModel, treeByteTitleMultiByte, "IsAdvanced", TreeByteTitle.VisibleProperty);
                                }
                                else if (treeByteTitleMultiByteTag.ToLower() == "engineering")
                                {
                                    CommonFunctions.BindData(treeModel, treeByteTitleMultiByte, "IsEngineering", TreeByteTitle.VisibleProperty);
                                }

                                // This property is one part of a value spread over several bytes,
                                // and the other byte is named by AddressOfOtherByte.
                                PropertyModel multiByteProperty_0 = new PropertyModel()
                                {
                                    Name = item.Name,
                                    TypeOfControl = "MultiByteProperty_0",
                                    PropertyName = item.Attributes["Name"].Value,
                                };


                                // BitsIndex and TotalValueIndex must take the same form: both
                                // ranges like "0-7", or both single numbers. BitsIndex decides how
                                // TotalValueIndex is parsed, so mixing the forms makes int.Parse
                                // or the Split indexer throw.
                                if (item.Attributes["BitsIndex"].Value.Contains('-'))
                                {
                                    multiByteProperty_0.StartIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[0]);
                                    multiByteProperty_0.EndIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[1]);

                                    multiByteProperty_0.MultiByteStartIndex = int.Parse(item.Attributes["TotalValueIndex"].Value.Split('-')[0]);
                                    multiByteProperty_0.MultiByteEndIndex = int.Parse(item.Attributes["TotalValueIndex"].Value.Split('-')[1]);
                                }
                                else
                                {
                                    multiByteProperty_0.StartIndex = int.Parse(item.Attributes["BitsIndex"].Value);
                                    multiByteProperty_0.EndIndex = int.Parse(item.Attributes["BitsIndex"].Value);


                                    multiByteProperty_0.MultiByteStartIndex = int.Parse(item.Attributes["TotalValueIndex"].Value);
                                    multiByteProperty_0.MultiByteEndIndex = int.Parse(item.Attributes["TotalValueIndex"].Value);
                                }

                                multiByteProperty_0.OtherAddress = item.Attributes["AddressOfOtherByte"].Value;

                                if (item.Attributes["DependantPropertyValueToActivate"]?.Value != null)
                                {
                                    multiByteProperty_0.DependantPropertyPath = item.Attributes["DependantProperty"].Value;
                                    multiByteProperty_0.DependantPropertyValue = item.Attributes["DependantPropertyValueToActivate"].Value;
                                    if (item.Attributes["ClearIfHidden"]?.Value.ToLower() == "true")
                                    {
                                        multiByteProperty_0.ClearPropertyOnHide = true;
                                    }
                                }


                                byteModel.Properties.Add(multiByteProperty_0);

                                // With TypeOfConversion, the part gets a converting slider, and
                                // without it a plain one. Both prefer Max over SliderMax, the
                                // reverse of the other slider cases, and int.Parse throws when
                                // neither attribute exists.
                                if (item.Attributes["TypeOfConversion"] != null)
                                {
                                    TreeSliderWithConversion multiByteSlider_noBind = new TreeSliderWithConversion
                                    {
                                        SliderMax = int.Parse(item.Attributes["Max"]?.Value ?? item.Attributes["SliderMax"]?.Value),
                                        ToolTip = item.Attributes["Tooltip"]?.Value,
                                        property = multiByteProperty_0,
                                        SliderMin = int.Parse(item.Attributes["Min"]?.Value ?? item.Attributes["SliderMin"]?.Value ?? "0")
                                    };

                                    // Both branches store their slider as the property's control,
                                    // which is what a later MultiByteProperty_1 item inspects when
                                    // it adjusts the bit count.
                                    multiByteProperty_0.UIControlUsed_Tree = multiByteSlider_noBind;



                                    CommonFunctions.BindData(multiByteProperty_0, multiByteSlider_noBind.TreeSlider, "TreeSlider", RangeBase.ValueProperty);

                                    //Upper part of a mulitbyte might be 255, then it doesn't need a 'TreeByteTitle' above it
                                    if (multiByteProperty_0.EndIndex == 7 && multiByteProperty_0.StartIndex == 0)
                                    {
                                        // A part covering bits 0 to 7 goes straight under the byte
                                        // title, which is renamed to the item's Name. Any narrower
                                        // part goes under the header, and the header is added to
                                        // the byte title instead.
                                        byteTitle.ByteItem.Items.Add(multiByteSlider_noBind);
                                        byteTitle.Title = item.Attributes["Name"].Value;
                                    }
                                    else
                                    {
                                        treeByteTitleMultiByte.ByteItem.Items.Add(multiByteSlider_noBind);
                                        byteTitle.ByteItem.Items.Add(treeByteTitleMultiByte);
                                    }

                                    // A missing Description or Unit becomes an empty string rather
                                    // than null.
                                    multiByteSlider_noBind.DescriptionSlider = item.Attributes["Description"]?.Value ?? "";
                                    multiByteSlider_noBind.Unit = item.Attributes["Unit"]?.Value ?? "";

                                    multiByteSlider_noBind.SettingNodePath = item.ParentNode.ParentNode.Name + "/" + item.ParentNode.Name + "/" + item.Name;

                                    // These are the same conversion choices as the
                                    // SliderWithConversion case, except that MultiplyWith is
                                    // required here with no default of 1.
                                    if (item.Attributes["TypeOfConversion"].Value == "Multiply")
                                    {
                                        multiByteSlider_noBind.MultiplicationValue = double.Parse(item.Attributes["MultiplyWith"].Value, System.Globalization.CultureInfo.InvariantCulture);
                                        if (item.Attributes["MultiplyWithNode"] != null)
                                        {
                                            multiByteSlider_noBind.MultiplicationValueNode = item.Attributes["MultiplyWithNode"].Value;
                                        }
                                    }
                                    else if (item.Attributes["TypeOfConversion"].Value == "Percentage")
                                    {
                                        multiByteSlider_noBind.PercentageDivideValue = double.Parse(item.Attributes["DivideWith"].Value, System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                    else if (string.Equals(item.Attributes["TypeOfConversion"].Value, "twosComplement", StringComparison.OrdinalIgnoreCase))
                                    {
                                        multiByteSlider_noBind.DoTwosComplement = true;
                                        // For twosComplement, AmountOfBits starts at this byte's
                                        // width, for example 8 for "0-7". A later
                                        // MultiByteProperty_1 item with the same element name then
                                        // adds its own bits to that count.
                                        multiByteSlider_noBind.AmountOfBits = multiByteProperty_0.EndIndex - multiByteProperty_0.StartIndex + 1;
                                    }
                                }
                                else
                                {
                                    TreeSliderWithoutConversion multiByteSlider_noConversion_noBind = new TreeSliderWithoutConversion
                                    {
                                        SliderMax = int.Parse(item.Attributes["Max"]?.Value ?? item.Attributes["SliderMax"]?.Value),
                                        property = multiByteProperty_0,
                                        SliderMin = int.Parse(item.Attributes["Min"]?.Value ?? item.Attributes["SliderMin"]?.Value ?? "0")
                                    };

                                    multiByteProperty_0.UIControlUsed_Tree = multiByteSlider_noConversion_noBind;

                                    CommonFunctions.BindData(multiByteProperty_0, multiByteSlider_noConversion_noBind.TreeSlider, "TreeSlider", RangeBase.ValueProperty);

                                    //Upper part of a mulitbyte might be 255, then it doesn't need a 'TreeByteTitle' above it
                                    if (multiByteProperty_0.EndIndex == 7 && multiByteProperty_0.StartIndex == 0)
                                    {
                                        // The placement rule matches the converting branch. Here
                                        // the tooltip goes to whichever title ends up holding the
                                        // slider.
                                        byteTitle.ByteItem.Items.Add(multiByteSlider_noConversion_noBind);
                                        byteTitle.Title = item.Attributes["Name"].Value;
                                        byteTitle.ToolTip = item.Attributes["Tooltip"]?.Value;
                                    }
                                    else
                                    {
                                        treeByteTitleMultiByte.ByteItem.Items.Add(multiByteSlider_noConversion_noBind);


                                        byteTitle.ByteItem.Items.Add(treeByteTitleMultiByte);
                                        treeByteTitleMultiByte.ToolTip = item.Attributes["Tooltip"]?.Value;

                                    }
                                }

                                break;

                            case "MultiByteProperty_0_ComboBox_Discrete":

                                //Make tooltip for multibyte combobox
                                TreeByteTitle treeByteOverHead = new TreeByteTitle()
                                {
                                    Title = item.Attributes["Name"].Value,
                                };

                                treeByteOverHead.ToolTip = item.Attributes["Tooltip"]?.Value;

                                // Discrete values are shown in a combobox. Values lists the raw
                                // numbers and Options the labels, matched by position, so "0,4,8"
                                // with "Off,Low,High" shows three entries.
                                TreeComboBox cmbDiscreteRadio = new TreeComboBox { Title = item.Attributes["Name"].Value, ToolTip = item.Attributes["Tooltip"]?.Value };

                                //Makes them visible if the user is advanced

                                string cmbDiscRadioTag = item.Attributes["Tag"]?.Value ?? "basic";
                                if (cmbDiscRadioTag.ToLower() == "basic")
                                {
                                    cmbDiscreteRadio.Visible = true;
                                }
                                else if (cmbDiscRadioTag.ToLower() == "advanced")
                                {
                                    CommonFunctions.BindData(treeModel, cmbDiscreteRadio, "IsAdvanced", TreeComboBox.VisibleProperty);
                                }
                                else if (cmbDiscRadioTag.ToLower() == "engineering")
                                {
                                    CommonFunctions.BindData(treeModel, cmbDiscreteRadio, "IsEngineering", TreeComboBox.VisibleProperty);
                                }


                                // Every comma-separated entry of Values must be an integer, or the
                                // Select throws a FormatException.
                                List<int> radioValues = item.Attributes["Values"].Value.Split(',').ToList().Select(x => int.Parse(x)).ToList();

                                PropertyModel propertyRadioButtonDiscrete_0 = new PropertyModel();
                                propertyRadioButtonDiscrete_0.Name = item.Name;
                                propertyRadioButtonDiscrete_0.TypeOfControl = "MultiByteProperty_0_ComboBox_Discrete";
                                // The number of entries follows the count of Values, not the width
                                // of the bit range.
                                propertyRadioButtonDiscrete_0.AmountOfRadioButtons = item.Attributes["Values"].Value.Split(',').Count();

                                // BitsIndex must be a range "a-b" at this point, or the second
                                // part cannot be read.
                                propertyRadioButtonDiscrete_0.StartIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[0]);
                                propertyRadioButtonDiscrete_0.EndIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[1]);

                                propertyRadioButtonDiscrete_0.RadioDiscreteValues = radioValues;
                                propertyRadioButtonDiscrete_0.PropertyName = item.Attributes["Name"].Value;
                                propertyRadioButtonDiscrete_0.UIControlUsed_Tree = cmbDiscreteRadio;

                                // Options must have at least as many comma-separated entries as
                                // Values, or the label lookup inside the loop throws.
                                ComboBoxItem[] cmbItems = new ComboBoxItem[item.Attributes["Values"].Value.Split(',').Count()];

                                for (int i = 0; i < item.Attributes["Values"].Value.Split(',').Count(); i++)
                                {
                                    cmbItems[i] = new ComboBoxItem()
                                    {
                                        Content = item.Attributes["Options"].Value.Split(',')[i],

                                    };
                                    cmbDiscreteRadio.ComboBoxControl.Items.Add(cmbItems[i]);
                                }

                                // One flag per entry is bound to that ComboBoxItem's IsSelected,
                                // so selecting entry i sets flag i. The names are copied from the
                                // item labels in the same order.
                                for (int i = 0; i < item.Attributes["Values"].Value.Split(',').Count(); i++)
                                {
                                    propertyRadioButtonDiscrete_0.TreeRadioOptions.Add(false);
                                    propertyRadioButtonDiscrete_0.RadioButtonNames.Add(cmbItems[i].Content.ToString());

                                    CommonFunctions.BindData(propertyRadioButtonDiscrete_0, cmbItems[i], "TreeRadioOptions[" + (propertyRadioButtonDiscrete_0.TreeRadioOptions.Count - 1).ToString() + "]", ListBoxItem.IsSelectedProperty);
                                }

                                propertyRadioButtonDiscrete_0.StartIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[0]);
                                propertyRadioButtonDiscrete_0.EndIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[1]);

                                // AddressOfOtherByte and TotalValueIndex are both required, and
                                // TotalValueIndex must be a range.
                                propertyRadioButtonDiscrete_0.OtherAddress = item.Attributes["AddressOfOtherByte"].Value;
                                propertyRadioButtonDiscrete_0.MultiByteStartIndex = int.Parse(item.Attributes["TotalValueIndex"].Value.Split('-')[0]);
                                propertyRadioButtonDiscrete_0.MultiByteEndIndex = int.Parse(item.Attributes["TotalValueIndex"].Value.Split('-')[1]);

                                byteModel.Properties.Add(propertyRadioButtonDiscrete_0);

                                int amountMulti = item.Attributes["Values"].Value.Split(',').Count();


                                if (item.Attributes["BitsIndex"].Value.Contains(','))
                                {
                                    propertyRadioButtonDiscrete_0.Indices = item.Attributes["BitsIndex"].Value.Split(',').Select(int.Parse).ToList();
                                }
                                else if (item.Attributes["BitsIndex"].Value.Contains('-'))
                                {
                                    propertyRadioButtonDiscrete_0.StartIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[0]);
                                    propertyRadioButtonDiscrete_0.EndIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[1]);
                                }
                                else
                                {
                                    propertyRadioButtonDiscrete_0.StartIndex = int.Parse(item.Attributes["BitsIndex"].Value);
                                    propertyRadioButtonDiscrete_0.EndIndex = int.Parse(item.Attributes["BitsIndex"].Value);
                                }

                                propertyRadioButtonDiscrete_0.AmountOfRadioButtons = amountMulti;

                                // The combobox sits directly under the byte title, without a
                                // header.
                                byteTitle.ByteItem.Items.Add(cmbDiscreteRadio);

                                if (item.Attributes["DependantPropertyValueToActivate"]?.Value != null)
                                {
                                    propertyRadioButtonDiscrete_0.DependantPropertyPath = item.Attributes["DependantProperty"].Value;
                                    propertyRadioButtonDiscrete_0.DependantPropertyValue = item.Attributes["DependantPropertyValueToActivate"].Value;
                                    if (item.Attributes["ClearIfHidden"]?.Value.ToLower() == "true")
                                    {
                                        propertyRadioButtonDiscrete_0.ClearPropertyOnHide = true;
                                    }
                                }


                                byteModel.Properties.Add(propertyRadioButtonDiscrete_0);

                                break;

                            case "MultiByteProperty_1":

                                // This is another part of a multi-byte value whose counterpart
                                // sits in the byte named by AddressOfOtherByte. No control is
                                // added to the tree for it.
                                PropertyModel multiBitProperty_1 = new PropertyModel()
                                {
                                    Name = item.Name,
                                    TypeOfControl = "MultiByteProperty_1",
                                    PropertyName = item.Attributes["Name"].Value,
                                };

                                // BitsIndex may be a range or a single bit, and a single bit gives
                                // equal start and end.
                                if (item.Attributes["BitsIndex"].Value.Contains('-'))
                                {
                                    multiBitProperty_1.StartIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[0]);
                                    multiBitProperty_1.EndIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[1]);
                                }
                                else
                                {
                                    multiBitProperty_1.StartIndex = int.Parse(item.Attributes["BitsIndex"].Value);
                                    multiBitProperty_1.EndIndex = int.Parse(item.Attributes["BitsIndex"].Value);
                                }

                                //We need to adjust the map here vs the one on the device
                                foreach (PropertyModel prop in ByteDictionary.GetByte(item.Attributes["AddressOfOtherByte"].Value).Properties.ToList())
                                {
                                    // The match requires the same element name and a control whose
                                    // type is exactly TreeSliderWithConversion. The slider's
                                    // AmountOfBits is widened by this part's width, so 8 plus
                                    // "0-3" gives 8 + 4 = 12, and only the first match is changed.
                                    if (prop.Name == item.Name && prop.UIControlUsed_Tree.GetType() == typeof(TreeSliderWithConversion))
                                    {
                                        (prop.UIControlUsed_Tree as TreeSliderWithConversion).AmountOfBits = (prop.UIControlUsed_Tree as TreeSliderWithConversion).AmountOfBits + multiBitProperty_1.EndIndex - multiBitProperty_1.StartIndex + 1;
                                        break;
                                    }
                                }

                                multiBitProperty_1.OtherAddress = item.Attributes["AddressOfOtherByte"].Value;
                                // TotalValueIndex must be a range here, even when BitsIndex is a
                                // single bit.
                                multiBitProperty_1.MultiByteStartIndex = int.Parse(item.Attributes["TotalValueIndex"].Value.Split('-')[0]);
                                multiBitProperty_1.MultiByteEndIndex = int.Parse(item.Attributes["TotalValueIndex"].Value.Split('-')[1]);

                                byteModel.Properties.Add(multiBitProperty_1);

                                if (item.Attributes["DependantPropertyValueToActivate"]?.Value != null)
                                {
                                    multiBitProperty_1.DependantPropertyPath = item.Attributes["DependantProperty"].Value;
                                    multiBitProperty_1.DependantPropertyValue = item.Attributes["DependantPropertyValueToActivate"].Value;
                                    if (item.Attributes["ClearIfHidden"]?.Value.ToLower() == "true")
                                    {
                                        multiBitProperty_1.ClearPropertyOnHide = true;
                                    }
                                }


                                break;

                            case "ComboBox":

                                // A combobox lists the values of a bit field. It is built like the
                                // Radio case, with list items in place of radio buttons.
                                TreeComboBox cmbRadio = new TreeComboBox { Title = item.Attributes["Name"].Value, ToolTip = item.Attributes["Tooltip"]?.Value };

                                //Makes them visible if the user is advanced
                                string cmbRadioTag = item.Attributes["Tag"]?.Value ?? "basic";
                                if (cmbRadioTag.ToLower() == "basic")
                                {
                                    cmbRadio.Visible = true;
                                }
                                else if (cmbRadioTag.ToLower() == "advanced")
                                {
                                    CommonFunctions.BindData(treeModel, cmbRadio, "IsAdvanced", TreeComboBox.VisibleProperty);
                                }
                                else if (cmbRadioTag.ToLower() == "engineering")
                                {
                                    CommonFunctions.BindData(treeModel, cmbRadio, "IsEngineering", TreeComboBox.VisibleProperty);
                                }

                                int amount = 0;

                                // TypeOfControl is "TreeRadio", the same tag the Radio case uses,
                                // so the property is recorded like a radio group.
                                PropertyModel propertyComboBoxButton = new PropertyModel()
                                {
                                    Name = item.Name,
                                    TypeOfControl = "TreeRadio",
                                    PropertyName = item.Attributes["Name"].Value,
                                    UIControlUsed_Tree = cmbRadio
                                };


                                // The same three BitsIndex forms as in the Radio case apply: "0,2"
                                // gives 4 entries, "1-3" gives 8, and a single bit gives 2.
                                if (item.Attributes["BitsIndex"].Value.Contains(','))
                                {
                                    propertyComboBoxButton.Indices = item.Attributes["BitsIndex"].Value.Split(',').Select(int.Parse).ToList();
                                    amount = (int)Math.Pow(2, item.Attributes["BitsIndex"].Value.Split(',').Count());
                                }
                                else if (item.Attributes["BitsIndex"].Value.Contains('-'))
                                {
                                    propertyComboBoxButton.StartIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[0]);
                                    propertyComboBoxButton.EndIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[1]);
                                    amount = (int)Math.Pow(2, propertyComboBoxButton.EndIndex - propertyComboBoxButton.StartIndex + 1);
                                }
                                else
                                {
                                    propertyComboBoxButton.StartIndex = int.Parse(item.Attributes["BitsIndex"].Value);
                                    propertyComboBoxButton.EndIndex = int.Parse(item.Attributes["BitsIndex"].Value);
                                    amount = 2;
                                }

                                if (propertyComboBoxButton.EndIndex > 7)
                                {
                                    throw new Exception("'" + item.ParentNode.Name + "/" + propertyComboBoxButton.Name + "' has an EndIndex larger than 7");
                                }

                                propertyComboBoxButton.AmountOfRadioButtons = amount;

                                ComboBoxItem[] comboBoxButtons = new ComboBoxItem[amount];

                                // Each possible value gets an item, labelled by ValueN or "empty".
                                // Only non-empty labels are added to the combobox, so its visible
                                // index need not equal the bit value.
                                for (int i = 0; i < amount; i++)
                                {
                                    comboBoxButtons[i] = new ComboBoxItem()
                                    {
                                        Content = item.Attributes["Value" + i.ToString()]?.Value ?? "empty"
                                    };

                                    if (item.Attributes["Value" + i.ToString()] != null && item.Attributes["Value" + i.ToString()].Value != "")
                                    {
                                        cmbRadio.ComboBoxControl.Items.Add(comboBoxButtons[i]);
                                    }
                                }

                                byteTitle.ByteItem.Items.Add(cmbRadio);

                                // A flag is added for every possible value, but bindings and names
                                // only for values whose attribute exists. RadioButtonNames can
                                // therefore be shorter than TreeRadioOptions, while each binding
                                // path still uses its flag's own position.
                                for (int i = 0; i < amount; i++)
                                {
                                    propertyComboBoxButton.TreeRadioOptions.Add(false);

                                    if (item.Attributes["Value" + i.ToString()] != null)
                                    {
                                        CommonFunctions.BindData(propertyComboBoxButton, comboBoxButtons[i], "TreeRadioOptions[" + (propertyComboBoxButton.TreeRadioOptions.Count - 1).ToString() + "]", ListBoxItem.IsSelectedProperty);
                                        propertyComboBoxButton.RadioButtonNames.Add(comboBoxButtons[i].Content.ToString());
                                    }
                                }

                                byteModel.Properties.Add(propertyComboBoxButton);

                                if (item.Attributes["DependantPropertyValueToActivate"]?.Value != null)
                                {
                                    propertyComboBoxButton.DependantPropertyPath = item.Attributes["DependantProperty"].Value;
                                    propertyComboBoxButton.DependantPropertyValue = item.Attributes["DependantPropertyValueToActivate"].Value;
                                    if (item.Attributes["ClearIfHidden"]?.Value.ToLower() == "true")
                                    {
                                        propertyComboBoxButton.ClearPropertyOnHide = true;
                                    }
                                }


                                break;
                            case "RadioDiscreteValues":
                                // Radio buttons are made for a fixed set of values.
                                // AmountOfOptions gives how many buttons there are, Options gives
                                // their labels, and Values gives the raw number for each, as in
                                // "0,3,7" for three options.
                                TreeByteTitle byteTitleFromFile = new TreeByteTitle()
                                {
                                    Title = item.Attributes["Name"].Value,
                                    ToolTip = item.Attributes["Tooltip"]?.Value
                                };

                                byteTitle.ByteItem.Items.Add(byteTitleFromFile);

                                // AmountOfOptions must be an integer, and Options needs at least
                                // that many entries, or the label lookup throws.
                                TreeRadioButton[] treeRadioButtonsDiscreteValues = new TreeRadioButton[int.Parse(item.Attributes["AmountOfOptions"].Value)];



                                for (int i = 0; i < int.Parse(item.Attributes["AmountOfOptions"].Value); i++)
                                {
                                    // Radio group names use the same item-name-plus-Address scheme
                                    // as the Radio case, so the buttons exclude each other only
                                    // within this item.
                                    treeRadioButtonsDiscreteValues[i] = new TreeRadioButton()
                                    {
                                        Title = item.Attributes["Options"].Value.Split(',')[i],
                                        GroupNameRadio = item.Name + byteInGroup.Attributes["Address"].Value
                                    };
                                }
                                //Makes them visible if the user is advanced
                                string itemTagStr1 = item.Attributes["Tag"]?.Value ?? "basic";
                                if (itemTagStr1.ToLower() == "basic")
                                {
                                    byteTitleFromFile.Visible = true;
                                }
                                else if (itemTagStr1.ToLower() == "advanced")
                                {
                                    CommonFunctions.BindData(treeModel, byteTitleFromFile, "IsAdvanced", TreeByteTitle.VisibleProperty);
                                }
                                else if (itemTagStr1.ToLower() == "engineering")
                                {
                                    CommonFunctions.BindData(treeModel, byteTitleFromFile, "IsEngineering", TreeByteTitle.VisibleProperty);
                                }

                                for (int i = 0; i < int.Parse(item.Attributes["AmountOfOptions"].Value); i++)
                                {
                                    byteTitleFromFile.ByteItem.Items.Add(treeRadioButtonsDiscreteValues[i]);
                                }

                                // Values is parsed to integers. Its length is not compared with
                                // AmountOfOptions here.
                                List<int> radioValuesDiscreteValues = item.Attributes["Values"].Value.Split(',').ToList().Select(x => int.Parse(x)).ToList();

                                PropertyModel propertyRadioButtonDiscrete = new PropertyModel();
                                propertyRadioButtonDiscrete.Name = item.Name;
                                // The property is tagged "TreeRadioDiscrete" and needs BitsIndex
                                // as a range "a-b".
                                propertyRadioButtonDiscrete.TypeOfControl = "TreeRadioDiscrete";
                                propertyRadioButtonDiscrete.AmountOfRadioButtons = int.Parse(item.Attributes["AmountOfOptions"].Value);

                                propertyRadioButtonDiscrete.StartIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[0]);
                                propertyRadioButtonDiscrete.EndIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[1]);

                                propertyRadioButtonDiscrete.RadioDiscreteValues = radioValuesDiscreteValues;
                                propertyRadioButtonDiscrete.PropertyName = item.Attributes["Name"].Value;

                                // Flag i is bound to button i's IsChecked, and its name is that
                                // button's label, so flags, names and Values all share one order.
                                for (int i = 0; i < int.Parse(item.Attributes["AmountOfOptions"].Value); i++)
                                {
                                    propertyRadioButtonDiscrete.TreeRadioOptions.Add(false);
                                    propertyRadioButtonDiscrete.RadioButtonNames.Add(treeRadioButtonsDiscreteValues[i].Title);


                                    CommonFunctions.BindData(propertyRadioButtonDiscrete, treeRadioButtonsDiscreteValues[i].RadioButton, "TreeRadioOptions[" + (propertyRadioButtonDiscrete.TreeRadioOptions.Count - 1).ToString() + "]", ToggleButton.IsCheckedProperty);
                                }

                                byteModel.Properties.Add(propertyRadioButtonDiscrete);

                                break;

                            case "RadioDiscreteValuesDependant":
                                // This follows the same layout as RadioDiscreteValues. The
                                // differences are that the Values entries are kept as strings in
                                // RadioDiscreteValuesDependant, and the property is tagged
                                // "TreeRadioDiscreteDependant".
                                TreeByteTitle byteTitleFromFileDep = new TreeByteTitle()
                                {
                                    Title = item.Attributes["Name"].Value,
                                    ToolTip = item.Attributes["Tooltip"]?.Value
                                };

                                byteTitle.ByteItem.Items.Add(byteTitleFromFileDep);

                                TreeRadioButton[] treeRadioButtonsDiscreteValuesDep = new TreeRadioButton[int.Parse(item.Attributes["AmountOfOptions"].Value)];



                                for (int i = 0; i < int.Parse(item.Attributes["AmountOfOptions"].Value); i++)
                                {
                                    treeRadioButtonsDiscreteValuesDep[i] = new TreeRadioButton()
                                    {
                                        Title = item.Attributes["Options"].Value.Split(',')[i],
                                        GroupNameRadio = item.Name + byteInGroup.Attributes["Address"].Value
                                    };
                                }
                                //Makes them visible if the user is advanced
                                string itemTag1Dep = item.Attributes["Tag"]?.Value ?? "basic";
                                if (itemTag1Dep.ToLower() == "basic")
                                {
                                    byteTitleFromFileDep.Visible = true;
                                }
                                else if (itemTag1Dep.ToLower() == "advanced")
                                {
                                    CommonFunctions.BindData(treeModel, byteTitleFromFileDep, "IsAdvanced", TreeByteTitle.VisibleProperty);
                                }
                                else if (itemTag1Dep.ToLower() == "engineering")
                                {
                                    CommonFunctions.BindData(treeModel, byteTitleFromFileDep, "IsEngineering", TreeByteTitle.VisibleProperty);
                                }

                                for (int i = 0; i < int.Parse(item.Attributes["AmountOfOptions"].Value); i++)
                                {
                                    byteTitleFromFileDep.ByteItem.Items.Add(treeRadioButtonsDiscreteValuesDep[i]);
                                }

                                // Values entries stay as strings, so they do not need to be
                                // numbers when the tree is built.
                                List<string> radioValuesDiscreteValuesDep = item.Attributes["Values"].Value.Split(',').ToList();


                                PropertyModel propertyRadioButtonDiscreteDependant = new PropertyModel();
                                propertyRadioButtonDiscreteDependant.Name = item.Name;
                                propertyRadioButtonDiscreteDependant.TypeOfControl = "TreeRadioDiscreteDependant";
                                propertyRadioButtonDiscreteDependant.AmountOfRadioButtons = int.Parse(item.Attributes["AmountOfOptions"].Value);

                                propertyRadioButtonDiscreteDependant.StartIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[0]);
                                propertyRadioButtonDiscreteDependant.EndIndex = int.Parse(item.Attributes["BitsIndex"].Value.Split('-')[1]);

                                propertyRadioButtonDiscreteDependant.RadioDiscreteValuesDependant = radioValuesDiscreteValuesDep;
                                propertyRadioButtonDiscreteDependant.PropertyName = item.Attributes["Name"].Value;

                                for (int i = 0; i < int.Parse(item.Attributes["AmountOfOptions"].Value); i++)
                                {
                                    propertyRadioButtonDiscreteDependant.TreeRadioOptions.Add(false);
                                    propertyRadioButtonDiscreteDependant.RadioButtonNames.Add(treeRadioButtonsDiscreteValuesDep[i].Title);


                                    CommonFunctions.BindData(propertyRadioButtonDiscreteDependant, treeRadioButtonsDiscreteValuesDep[i].RadioButton, "TreeRadioOptions[" + (propertyRadioButtonDiscreteDependant.TreeRadioOptions.Count - 1).ToString() + "]", ToggleButton.IsCheckedProperty);
                                }

                                byteModel.Properties.Add(propertyRadioButtonDiscreteDependant);

                                break;

                            // An unrecognised UIControl adds nothing, and the byte is still stored
                            // below.
                            default:
                                break;
                        }
                    }

                    // Address is required. The byte model is stored after all its items are
                    // handled, even when it holds no properties, so items in later bytes can look
                    // it up.
                    ByteDictionary.SetByte(byteInGroup.Attributes["Address"].Value, byteModel);

                    // HexIndex is optional, and an empty value counts as absent.
                    if (byteInGroup.Attributes["HexIndex"] != null && byteInGroup.Attributes["HexIndex"].Value != "")
                    {
                        // A non-integer HexIndex, or one already used by another byte such as two
                        // bytes both given "3", ends up in the catch. It is rethrown with the
                        // byte's Address and the offending value.
                        try
                        {
                            treeModel.HexFileDictionary.Add(int.Parse(byteInGroup.Attributes["HexIndex"].Value), byteModel);
                        }
                        catch
                        {
                            throw new Exception("Byte in tree with address " + byteInGroup.Attributes["Address"].Value + ": HexIndex could not be parsed. HexIndex : '" + byteInGroup.Attributes["HexIndex"].Value + "' can not be parsed or has already been used for other byte");
                        }
                    }

                    // A byte whose items produced no child controls, such as one holding only
                    // MultiByteProperty_1 or unknown items, is removed from its group so no empty
                    // title shows. Its ByteModel stays in ByteDictionary.
                    if (byteTitle.ByteItem.Items.Count == 0)
                    {
                        byteGroupTitle.GroupItem.Items.Remove(byteTitle);
                    }
                }
            }
        }
    }
}
