/*
 * Edits a three-level settings tree kept in the shared XML document ICModel.CurrentIC.ICDocument
 * under /IC/Modules/Tree. Memory blocks are children of Tree, bytes are children of a block and
 * properties are children of a byte, and each item's ID is its XML element name. Three list boxes
 * show element names: picking a block fills the block form and byte list, picking a byte fills the
 * byte form and property list, and picking a property fills the property form. Add, save and
 * delete handlers find nodes with XPath strings built from the ID text boxes, change the document,
 * write the whole document to disk, then refresh the affected list and clear the lower forms. The
 * handlers therefore rely on the ID boxes still holding the IDs of the block, byte and property
 * that are shown.
 */
using CommonModule;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml;
using Xceed.Wpf.Toolkit;

namespace TreeSettingsModule
{
    /// <summary>
    /// Interaction logic for CreateTreeView.xaml
    /// </summary>
    public partial class CreateTreeView : UserControl
    {
        public CreateTreeView()
        {
            // Builds the controls declared in the XAML; every list box and text box used by the
            // handlers below exists only after this call.
            InitializeComponent();
        }

        /// <summary>
        /// Appends a new memory block element named after the ID box, with start address, name and
        /// byte count stored as text attributes exactly as typed; nothing is parsed or
        /// range-checked. The ID must be a valid XML element name. Reusing an ID already in the
        /// tree adds a second element with that name, which later lookups never reach because
        /// SelectSingleNode returns the first match.
        /// </summary>
        private void AddNewMemBlockButton_Click(object sender, RoutedEventArgs e)
        {
            //Save to xml
            XmlNode treeNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Tree");
            // The ID becomes the element name itself, and so also a step in every XPath built for
            // this block later.
            XmlElement memBlockElement = ICModel.CurrentIC.ICDocument.CreateElement(this.MemBlockIDText.Text);
            XmlAttribute startAdrAtt = ICModel.CurrentIC.ICDocument.CreateAttribute("StartAddress");
            XmlAttribute nameAtt = ICModel.CurrentIC.ICDocument.CreateAttribute("Name");
            XmlAttribute amountAtt = ICModel.CurrentIC.ICDocument.CreateAttribute("AmountOfBytes");
            startAdrAtt.Value = this.MemBlockStartAdrText.Text;
            nameAtt.Value = this.MemBlockNameText.Text;
            amountAtt.Value = this.MemBlockAmountOfBytesText.Text;
            memBlockElement.Attributes.Append(startAdrAtt);
            memBlockElement.Attributes.Append(nameAtt);
            memBlockElement.Attributes.Append(amountAtt);
            // The new block has no byte children yet; bytes are added one by one under it.
            treeNode.AppendChild(memBlockElement);
            // Every edit writes the whole document to <XMLDataPath><DeviceName>_GUI.xml, so the file
            // always mirrors the in-memory tree after each change.
            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");

            //Update list
            UpdateMemBlockList();
        }
        /// <summary>
        /// Updates the selected block in place. Because the ID is the element name, an edited ID is
        /// not applied: it is refused and the old text is restored.
        /// </summary>
        private void SaveChangesMemBlockButton_Click(object sender, RoutedEventArgs e)
        {
            // With no SelectedValuePath, SelectedValue is the ListBoxItem itself, and its ToString
            // gives the type name, a colon and the content. The text after the first colon,
            // trimmed, is therefore the element name. This throws if no block is selected.
            string oldMemBlockID = this.MemBlockListBox.SelectedValue.ToString().Split(':')[1].Trim();

            //ID has not been changed
            if (this.MemBlockIDText.Text == oldMemBlockID)
            {
                //Save to xml
                XmlNode memBlockNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Tree/" + this.MemBlockIDText.Text);
                // A null node means the ID box no longer names any block, and the edit is dropped
                // without a message.
                if (memBlockNode != null)
                {
                    memBlockNode.Attributes["StartAddress"].Value = this.MemBlockStartAdrText.Text;
                    // Byte addresses are stored as '<start>_<offset>'. Each child keeps its offset
                    // and takes the new start: a start of '0x20' turns a byte Address of '0x10_3'
                    // into '0x20_3'. An Address with no underscore makes Split(...)[1] throw.
                    foreach (XmlNode byteNode in memBlockNode.ChildNodes)
                    {
                        byteNode.Attributes["Address"].Value = this.MemBlockStartAdrText.Text + "_" + byteNode.Attributes["Address"].Value.Split('_')[1];
                    }

                    // AmountOfBytes is only stored; no byte elements are added or removed to match
                    // it.
                    memBlockNode.Attributes["AmountOfBytes"].Value = this.MemBlockAmountOfBytesText.Text;
                    memBlockNode.Attributes["Name"].Value = this.MemBlockNameText.Text;
                    ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");

                    //Form update not needed
                }
            }
            else
            {
                // Refuses the ID change and puts the old ID back, leaving the document as it was.
                Xceed.Wpf.Toolkit.MessageBox.Show("Not allowed to change ID of Memory Block", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                //Restore ID
                this.MemBlockIDText.Text = oldMemBlockID;
            }
        }

        /// <summary>
        /// Adds a byte element under the block whose ID is in the block ID box, which need not be
        /// the one selected in the list. Address joins the address box and the offset box with an
        /// underscore: '0x10' and '3' give '0x10_3'. UpdatePropertyList and the block start-address
        /// edit both split this format apart again. Throws if no block with that ID exists.
        /// </summary>
        private void AddNewByteButton_Click(object sender, RoutedEventArgs e)
        {
            //Save to xml
            XmlNode memBlockNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Tree/" + this.MemBlockIDText.Text);
            // Byte IDs follow the same element-name rule as block IDs. The same byte ID may be
            // used under two blocks, since every lookup includes the block step.
            XmlElement byteElement = ICModel.CurrentIC.ICDocument.CreateElement(this.ByteIDText.Text);
            XmlAttribute addressAtt = ICModel.CurrentIC.ICDocument.CreateAttribute("Address");
            XmlAttribute nameAtt = ICModel.CurrentIC.ICDocument.CreateAttribute("Name");
            nameAtt.Value = this.ByteNameText.Text;
            addressAtt.Value = this.ByteAddressText.Text;
            addressAtt.Value = addressAtt.Value + "_" + this.ByteOffsetText.Text;
            byteElement.Attributes.Append(addressAtt);
            byteElement.Attributes.Append(nameAtt);
            memBlockNode.AppendChild(byteElement);
            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");

            //Update list
            UpdateByteList(this.MemBlockIDText.Text);
            // After the byte list is refreshed, the byte and property forms are emptied and the
            // byte selection is dropped, so the next byte starts from a clean form.
            ClearByteSetupForm();
            ClearPropertyInfo();
            ByteListBox.SelectedIndex = -1;
        }
        /// <summary>
        /// Updates the name and address of the selected byte; an edited ID is refused and restored,
        /// as for blocks.
        /// </summary>
        private void SaveChangesByteButton_Click(object sender, RoutedEventArgs e)
        {
            // Same ListBoxItem text parsing as for blocks; throws if no byte is selected.
            string oldByteID = ByteListBox.SelectedValue.ToString().Split(':')[1].Trim();

            //ID has not been changed
            if (this.ByteIDText.Text == oldByteID)
            {
                //Save to xml
                XmlNode byteNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Tree/" + this.MemBlockIDText.Text + "/" + 
                    this.ByteIDText.Text);
                // The address is rebuilt in two steps, the block start-address box first and then
                // '_' plus the offset: start '0x10' and offset '5' give '0x10_5'. The byte address
                // box is not read here.
                byteNode.Attributes["Address"].Value = this.MemBlockStartAdrText.Text;
                byteNode.Attributes["Address"].Value = byteNode.Attributes["Address"].Value + "_" + this.ByteOffsetText.Text;
                byteNode.Attributes["Name"].Value = this.ByteNameText.Text;
                ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");

                //Update list
                UpdateByteList(this.MemBlockIDText.Text);
                ClearByteSetupForm();
                ClearPropertyInfo();
                ByteListBox.SelectedIndex = -1;
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Not allowed to change ID of Byte", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                //Restore ID
                this.ByteIDText.Text = oldByteID;
            }
        }

        /// <summary>
        /// Builds a property element under the byte named in the ID boxes. BitsIndex and Name are
        /// always written; the other attributes depend on the control combo index: 0 Check, 1
        /// Radio, 2 ComboBox, 3 Slider, 4 SliderWithConversion. With nothing chosen (index -1) the
        /// element is added without a UIControl attribute.
        /// </summary>
        private void AddNewPropertyButton_Click(object sender, RoutedEventArgs e)
        {
            //Save to xml
            XmlNode byteNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Tree/" + this.MemBlockIDText.Text + "/" + this.ByteIDText.Text);
            // The property ID becomes the element name, under the same naming rule as blocks and
            // bytes.
            XmlElement propertyElement = ICModel.CurrentIC.ICDocument.CreateElement(this.PropertyIDText.Text);
            XmlAttribute bitsIndexAtt = ICModel.CurrentIC.ICDocument.CreateAttribute("BitsIndex");
            XmlAttribute nameAtt = ICModel.CurrentIC.ICDocument.CreateAttribute("Name");
            XmlAttribute UIControlAtt = ICModel.CurrentIC.ICDocument.CreateAttribute("UIControl");
            // Created for every property but appended only in the Radio and ComboBox branches.
            XmlAttribute amountOfOptionsAtt = ICModel.CurrentIC.ICDocument.CreateAttribute("AmountOfOptions");
            bitsIndexAtt.Value = this.PropertyBitsIndexText.Text;
            nameAtt.Value = this.PropertyNameText.Text;
            propertyElement.Attributes.Append(bitsIndexAtt);
            propertyElement.Attributes.Append(nameAtt);
            int selectedUIControl = PropertyUIControlCombo.SelectedIndex;
            switch (selectedUIControl)
            {
                case 0: //Check
                    UIControlAtt.Value = "Check";
                    propertyElement.Attributes.Append(UIControlAtt);
                    break;
                case 1: //Radio
                    UIControlAtt.Value = "Radio";
                    // Option names are the comma-separated parts of the names box, stored
                    // untrimmed as Value0, Value1 and so on, with their count in AmountOfOptions.
                    // 'Low,High' gives AmountOfOptions '2', Value0 'Low' and Value1 'High'. An
                    // empty box still gives one empty option, because splitting an empty string
                    // yields one element.
                    amountOfOptionsAtt.Value = this.RadioButtonsNamesText.Text.Split(',').Length.ToString();
                    propertyElement.Attributes.Append(UIControlAtt);
                    propertyElement.Attributes.Append(amountOfOptionsAtt);
                    for (int i = 0; i < this.RadioButtonsNamesText.Text.Split(',').Length; i++)
                    {
                        XmlAttribute radioButtonAtt = ICModel.CurrentIC.ICDocument.CreateAttribute("Value" + i.ToString());
                        radioButtonAtt.Value = this.RadioButtonsNamesText.Text.Split(',')[i];
                        propertyElement.Attributes.Append(radioButtonAtt);
                    }
                    // A one-character bit index is widened into a range with equal ends, so '3'
                    // becomes '3-3'. Longer text such as '2-4' or '10' is stored as typed.
                    if (this.PropertyBitsIndexText.Text.Length == 1)
                    {
                        propertyElement.Attributes["BitsIndex"].Value = propertyElement.Attributes["BitsIndex"].Value + "-" + propertyElement.Attributes["BitsIndex"].Value;
                    }
                    break;
                case 2: //ComboBox
                    UIControlAtt.Value = "ComboBox";
                    // Same option layout as Radio; only the UIControl value differs.
                    amountOfOptionsAtt.Value = this.RadioButtonsNamesText.Text.Split(',').Length.ToString();
                    propertyElement.Attributes.Append(UIControlAtt);
                    propertyElement.Attributes.Append(amountOfOptionsAtt);
                    for (int i = 0; i < this.RadioButtonsNamesText.Text.Split(',').Length; i++)
                    {
                        XmlAttribute radioButtonAtt = ICModel.CurrentIC.ICDocument.CreateAttribute("Value" + i.ToString());
                        radioButtonAtt.Value = this.RadioButtonsNamesText.Text.Split(',')[i];
                        propertyElement.Attributes.Append(radioButtonAtt);
                    }
                    // Same single-character widening as in the Radio branch.
                    if (this.PropertyBitsIndexText.Text.Length == 1)
                    {
                        propertyElement.Attributes["BitsIndex"].Value = propertyElement.Attributes["BitsIndex"].Value + "-" + propertyElement.Attributes["BitsIndex"].Value;
                    }
                    break;
                case 3: //Slider
                    UIControlAtt.Value = "Slider";
                    propertyElement.Attributes.Append(UIControlAtt);
                    // A plain slider stores only its maximum, as typed.
                    XmlAttribute maxValueAtt = ICModel.CurrentIC.ICDocument.CreateAttribute("SliderMax");
                    maxValueAtt.Value = this.SliderMaxText.Text;
                    propertyElement.Attributes.Append(maxValueAtt);
                    break;
                case 4: //SliderWithConversion
                    UIControlAtt.Value = "SliderWithConversion";
                    propertyElement.Attributes.Append(UIControlAtt);
                    XmlAttribute unitAtt = ICModel.CurrentIC.ICDocument.CreateAttribute("Unit");
                    XmlAttribute multiplyWithAtt = ICModel.CurrentIC.ICDocument.CreateAttribute("MultiplyWith");
                    XmlAttribute typeOfConversionAtt = ICModel.CurrentIC.ICDocument.CreateAttribute("TypeOfConversion");
                    XmlAttribute maxValueConversionAtt = ICModel.CurrentIC.ICDocument.CreateAttribute("SliderMax");
                    XmlAttribute descriptionAtt = ICModel.CurrentIC.ICDocument.CreateAttribute("Description");
                    unitAtt.Value = this.SliderUnitText.Text;
                    multiplyWithAtt.Value = this.SliderMultiplyWithText.Text;
                    // TypeOfConversion is always 'Multiply'. Unit, MultiplyWith, SliderMax and
                    // Description are copied from their boxes without parsing.
                    typeOfConversionAtt.Value = "Multiply";
                    maxValueConversionAtt.Value = this.SliderMaxText.Text;
                    descriptionAtt.Value = this.SliderDescriptionText.Text;
                    propertyElement.Attributes.Append(unitAtt);
                    propertyElement.Attributes.Append(multiplyWithAtt);
                    propertyElement.Attributes.Append(typeOfConversionAtt);
                    propertyElement.Attributes.Append(maxValueConversionAtt);
                    propertyElement.Attributes.Append(descriptionAtt);
                    break;
                default:
                    //Nothing selected
                    break;
            }
            // byteNode is null, and this throws, when the block or byte in the ID boxes cannot be
            // found.
            byteNode.AppendChild(propertyElement);
            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");

            //Update list
            UpdatePropertyList(this.MemBlockIDText.Text, this.ByteIDText.Text);
            ClearPropertyInfo();
            PropertyListBox.SelectedIndex = -1;
        }
        /// <summary>
        /// Overwrites the attributes of the selected property in place. It expects the element to
        /// already carry the attributes of the chosen control type. Value entries are the
        /// exception: they are added when the new option list is longer than the stored one.
        /// </summary>
        private void SaveChangesPropertyButton_Click(object sender, RoutedEventArgs e)
        {
            // Same ListBoxItem text parsing as for blocks and bytes; throws if no property is
            // selected.
            string oldPropertyID = this.PropertyListBox.SelectedValue.ToString().Split(':')[1].Trim();

            //ID has not been changed
            if (this.PropertyIDText.Text == oldPropertyID)
            {
                //Save to xml
                XmlNode propertyNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Tree/" + this.MemBlockIDText.Text + "/" + this.ByteIDText.Text + "/"
                    + this.PropertyIDText.Text);
                propertyNode.Attributes["Name"].Value = this.PropertyNameText.Text;
                // BitsIndex is written as typed; the single-character widening done on add is not
                // applied on save.
                propertyNode.Attributes["BitsIndex"].Value = this.PropertyBitsIndexText.Text;
                int selectedUIControl = PropertyUIControlCombo.SelectedIndex;
                switch (selectedUIControl)
                {
                    case 0: //Check
                        propertyNode.Attributes["UIControl"].Value = "Check";
                        break;
                    case 1: //Radio
                        propertyNode.Attributes["UIControl"].Value = "Radio";
                        propertyNode.Attributes["AmountOfOptions"].Value = this.RadioButtonsNamesText.Text.Split(',').Length.ToString();
                        // AmountOfOptions gets the new count, and Value0 up to Value(n-1) are
                        // overwritten or added. For example, 'A,B,C' over a stored 'A,B' updates
                        // Value0 and Value1 and adds Value2. Stored Value attributes beyond the
                        // new count stay in the element, but UpdatePropertyInfo reads only up to
                        // AmountOfOptions.
                        for (int i = 0; i < this.RadioButtonsNamesText.Text.Split(',').Length; i++)
                        {
                            if (propertyNode.Attributes["Value" + i.ToString()] != null)
                            {
                                propertyNode.Attributes["Value" + i.ToString()].Value = this.RadioButtonsNamesText.Text.Split(',')[i];
                            }
                            else
                            {
                                XmlAttribute radioButtonAtt = ICModel.CurrentIC.ICDocument.CreateAttribute("Value" + i.ToString());
                                radioButtonAtt.Value = this.RadioButtonsNamesText.Text.Split(',')[i];
                                propertyNode.Attributes.Append(radioButtonAtt);
                            }
                        }
                        break;
                    case 2: //Combobox
                        propertyNode.Attributes["UIControl"].Value = "ComboBox";
                        propertyNode.Attributes["AmountOfOptions"].Value = this.RadioButtonsNamesText.Text.Split(',').Length.ToString();
                        // Same option update as the Radio branch.
                        for (int i = 0; i < this.RadioButtonsNamesText.Text.Split(',').Length; i++)
                        {
                            if (propertyNode.Attributes["Value" + i.ToString()] != null)
                            {
                                propertyNode.Attributes["Value" + i.ToString()].Value = this.RadioButtonsNamesText.Text.Split(',')[i];
                            }
                            else
                            {
                                XmlAttribute radioButtonAtt = ICModel.CurrentIC.ICDocument.CreateAttribute("Value" + i.ToString());
                                radioButtonAtt.Value = this.RadioButtonsNamesText.Text.Split(',')[i];
                                propertyNode.Attributes.Append(radioButtonAtt);
                            }
                        }
                        break;
                    case 3: //Slider
                        // For a plain slider only SliderMax is rewritten; the stored UIControl
                        // value is left as it is.
                        propertyNode.Attributes["SliderMax"].Value = this.SliderMaxText.Text;
                        break;
                    case 4: //SliderWithConversion
                        propertyNode.Attributes["UIControl"].Value = "SliderWithConversion";
                        propertyNode.Attributes["Unit"].Value = this.SliderUnitText.Text;
                        propertyNode.Attributes["MultiplyWith"].Value = this.SliderMultiplyWithText.Text;
                        // TypeOfConversion is set back to 'Multiply' on every save.
                        propertyNode.Attributes["TypeOfConversion"].Value = "Multiply";
                        propertyNode.Attributes["SliderMax"].Value = this.SliderMaxText.Text;
                        propertyNode.Attributes["Description"].Value = this.SliderDescriptionText.Text;
                        break;
                    default:
                        //Nothing selected
                        break;
                }

                ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");

                //Update list
                UpdatePropertyList(this.MemBlockIDText.Text, this.ByteIDText.Text);
                ClearPropertyInfo();
                PropertyListBox.SelectedIndex = -1;
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Not allowed to change ID of Property", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                //Restore ID
                this.PropertyIDText.Text = oldPropertyID;
            }
        }

        /// <summary>
        /// Rebuilds the block list each time the list box raises Loaded.
        /// </summary>
        private void MemBlockListBox_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateMemBlockList();
        }

        /// <summary>
        /// When a byte is picked, fills the property list and the byte form for it. When the
        /// selection becomes empty, it clears the byte and property forms. Expects a block to be
        /// selected as well, because the block name is read from the block list and not from the ID
        /// box.
        /// </summary>
        private void ByteListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ByteListBox.SelectedValue != null)
            {
                string memBlockName = this.MemBlockListBox.SelectedValue.ToString().Split(':')[1].Trim();
                string byteName = ByteListBox.SelectedValue.ToString().Split(':')[1].Trim();

                XmlNode byteNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Tree/" + memBlockName + "/" + byteName);
                UpdatePropertyList(memBlockName, byteName);
            }
            else
            {
                ClearByteSetupForm();
                ClearPropertyInfo();
            }
        }

        /// <summary>
        /// Fills the property form for the picked property. The block and byte lists must also have
        /// selections, because all three names come from the list boxes and not from the ID boxes.
        /// </summary>
        private void PropertyListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PropertyListBox.SelectedValue != null)
            {
                string memBlockName = this.MemBlockListBox.SelectedValue.ToString().Split(':')[1].Trim();
                string byteName = ByteListBox.SelectedValue.ToString().Split(':')[1].Trim();
                string propertyName = PropertyListBox.SelectedValue.ToString().Split(':')[1].Trim();

                XmlNode memBlockNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Tree/" + memBlockName + "/" + byteName + "/" + propertyName);
                UpdatePropertyInfo(memBlockName, byteName, propertyName);
            }
            else
            {
                ClearPropertyInfo();
            }
        }

        /// <summary>
        /// Rebuilds the block list from the Tree node's children, one item per element name, in
        /// document order. Clearing the items first also drops any previous selection.
        /// </summary>
        public void UpdateMemBlockList()
        {
            this.MemBlockListBox.Items.Clear();
            XmlNode treeNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Tree");
            foreach (XmlNode node in treeNode.ChildNodes)
            {
                this.MemBlockListBox.Items.Add(new ListBoxItem { Content = node.Name });
            }
        }
        /// <summary>
        /// Lists the bytes of the named block and copies the block's ID, Name, StartAddress and
        /// AmountOfBytes into the block form. After this call the block ID box names the block
        /// whose bytes are shown. Throws if the block is missing or lacks one of these attributes.
        /// </summary>
        public void UpdateByteList(string MemBlockName)
        {
            this.ByteListBox.Items.Clear();
            XmlNode memBlockNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Tree/" + MemBlockName);
            foreach (XmlNode node in memBlockNode.ChildNodes)
            {
                this.ByteListBox.Items.Add(new ListBoxItem { Content = node.Name });
            }
            this.MemBlockIDText.Text = MemBlockName;
            this.MemBlockNameText.Text = memBlockNode.Attributes["Name"].Value;
            this.MemBlockStartAdrText.Text = memBlockNode.Attributes["StartAddress"].Value;
            this.MemBlockAmountOfBytesText.Text = memBlockNode.Attributes["AmountOfBytes"].Value;
        }
        /// <summary>
        /// Lists the properties of one byte and loads the byte form, splitting Address at the
        /// underscore: '0x10_3' puts '0x10' in the address box and '3' in the offset box. An
        /// Address with no underscore makes the offset lookup throw.
        /// </summary>
        public void UpdatePropertyList(string MemBlockName, string ByteName)
        {
            this.PropertyListBox.Items.Clear();
            XmlNode ByteNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Tree/" + MemBlockName + "/" + ByteName);
            foreach (XmlNode node in ByteNode.ChildNodes)
            {
                this.PropertyListBox.Items.Add(new ListBoxItem { Content = node.Name });
            }
            this.ByteIDText.Text = ByteName;
            this.ByteNameText.Text = ByteNode.Attributes["Name"].Value;
            this.ByteAddressText.Text = ByteNode.Attributes["Address"].Value.Split('_')[0];
            this.ByteOffsetText.Text = ByteNode.Attributes["Address"].Value.Split('_')[1];
        }

        /// <summary>
        /// Empties the property list and the byte ID, name and offset boxes.
        /// </summary>
        public void ClearByteSetupForm()
        {
            this.PropertyListBox.Items.Clear();
            this.ByteIDText.Text = "";
            this.ByteNameText.Text = "";
            this.ByteOffsetText.Text = "";
        }
        /// <summary>
        /// Loads one property into the form and selects the entry that matches its UIControl value.
        /// For Radio and ComboBox it rebuilds the comma-joined names from Value0 up to
        /// AmountOfOptions-1, the reverse of the split done when saving: Value0 'Low' and Value1
        /// 'High' give 'Low,High'.
        /// </summary>
        public void UpdatePropertyInfo(string MemBlockName, string ByteName, string PropertyName)
        {
            XmlNode propertyNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Tree/" + MemBlockName + "/" + ByteName + "/" +
                PropertyName);
            this.PropertyIDText.Text = PropertyName;
            this.PropertyNameText.Text = propertyNode.Attributes["Name"].Value;
            this.PropertyBitsIndexText.Text = propertyNode.Attributes["BitsIndex"].Value;
            switch (propertyNode.Attributes["UIControl"].Value)
            {
                case "Check":
                    CheckboxUIControl.IsSelected = true;
                    break;
                case "Radio":
                    RadioUIControl.IsSelected = true;
                    // Emptied first so the loop starts from nothing. Index 0 is assigned without a
                    // leading comma, and each later name is added after a comma.
                    this.RadioButtonsNamesText.Text = "";
                    // AmountOfOptions is parsed as an int, so a non-numeric stored value throws
                    // here.
                    for (int i = 0; i < int.Parse(propertyNode.Attributes["AmountOfOptions"].Value); i++)
                    {
                        if (i != 0)
                        {
                            this.RadioButtonsNamesText.Text = this.RadioButtonsNamesText.Text + "," + propertyNode.Attributes["Value" + i.ToString()].Value;
                        }
                        else
                        {
                            this.RadioButtonsNamesText.Text = propertyNode.Attributes["Value" + i.ToString()].Value;
                        }
                    }
                    break;
                case "ComboBox":
                    ComboBoxUIControl.IsSelected = true;
                    // Same rebuilding of comma-joined names as in the Radio branch.
                    this.RadioButtonsNamesText.Text = "";
                    for (int i = 0; i < int.Parse(propertyNode.Attributes["AmountOfOptions"].Value); i++)
                    {
                        if (i != 0)
                        {
                            this.RadioButtonsNamesText.Text = this.RadioButtonsNamesText.Text + "," + propertyNode.Attributes["Value" + i.ToString()].Value;
                        }
                        else
                        {
                            this.RadioButtonsNamesText.Text = propertyNode.Attributes["Value" + i.ToString()].Value;
                        }
                    }
                    break;
                case "SliderWithConversion":
                    SliderConversionUIControl.IsSelected = true;
                    this.SliderDescriptionText.Text = propertyNode.Attributes["Description"].Value;
                    this.SliderMaxText.Text = propertyNode.Attributes["SliderMax"].Value;
                    this.SliderMultiplyWithText.Text = propertyNode.Attributes["MultiplyWith"].Value;
                    this.SliderUnitText.Text = propertyNode.Attributes["Unit"].Value;
                    break;
                case "Slider":
                    SliderUIControl.IsSelected = true;
                    this.SliderMaxText.Text = propertyNode.Attributes["SliderMax"].Value;
                    break;
                default:
                    //Nothing selected
                    break;
            }
        }
        /// <summary>
        /// Empties every property field and sets the control combo to no selection. Adding a
        /// property before a control is picked again then takes the default branch in
        /// AddNewPropertyButton_Click.
        /// </summary>
        public void ClearPropertyInfo()
        {
            this.PropertyNameText.Text = "";
            this.PropertyBitsIndexText.Text = "";
            this.RadioButtonsNamesText.Text = "";
            this.SliderDescriptionText.Text = "";
            this.SliderMaxText.Text = "";
            this.SliderMultiplyWithText.Text = "";
            this.SliderUnitText.Text = "";
            this.PropertyIDText.Text = "";
            this.PropertyUIControlCombo.SelectedIndex = -1;
        }

        /// <summary>
        /// Loads the picked block only if an element with that name exists under Tree. An empty
        /// selection leaves the forms as they are, so the clear buttons have to empty the forms
        /// themselves. Duplicate block names make the loop load the same block once per match.
        /// </summary>
        private void MemBlockListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MemBlockListBox.SelectedValue != null)
            {
                string selectedMemBlock = MemBlockListBox.SelectedValue.ToString().Split(':')[1].Trim();

                foreach (XmlNode memBlock in ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Tree").ChildNodes)
                {
                    if (memBlock.Name == selectedMemBlock)
                    {
                        UpdateByteList(selectedMemBlock);
                    }
                }
            }
        }

        /// <summary>
        /// Empties the block, byte and property forms, then drops the block selection. The
        /// selection change that follows does nothing, because it has no value.
        /// </summary>
        private void MemBlockClearButton_Click(object sender, RoutedEventArgs e)
        {
            ClearMemBlockForm();
            ClearByteSetupForm();
            ClearPropertyInfo();
            this.MemBlockListBox.SelectedIndex = -1;
        }
        /// <summary>
        /// Empties the block form and the byte list, but not the block list itself.
        /// </summary>
        public void ClearMemBlockForm()
        {
            this.MemBlockIDText.Text = "";
            this.MemBlockStartAdrText.Text = "";
            this.MemBlockNameText.Text = "";
            this.MemBlockAmountOfBytesText.Text = "";
            this.ByteListBox.Items.Clear();
        }

        /// <summary>
        /// Empties the property form and drops the property selection; the document is not changed.
        /// </summary>
        private void ClearPropertySetupButton_Click(object sender, RoutedEventArgs e)
        {
            ClearPropertyInfo();
            this.PropertyListBox.SelectedIndex = -1;
        }

        /// <summary>
        /// Empties the byte and property forms and drops the byte selection, so a new byte can be
        /// entered under the same block.
        /// </summary>
        private void ClearByteSetupButton_Click(object sender, RoutedEventArgs e)
        {
            ClearByteSetupForm();
            ClearPropertyInfo();
            this.ByteListBox.SelectedIndex = -1;
        }

        /// <summary>
        /// Hands the work to CreateTreeEventClass.GenerateTree; nothing in this form is read here.
        /// </summary>
        private void CreateTreeButton_Click(object sender, RoutedEventArgs e)
        {
            CreateTreeEventClass.GenerateTree();
        }

        /// <summary>
        /// Removes the byte named in the byte ID box, with all its properties, from the block named
        /// in the block ID box. Fails if either lookup finds nothing.
        /// </summary>
        private void DeleteByteButton_Click(object sender, RoutedEventArgs e)
        {
            XmlNode memBlockNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Tree/" + this.MemBlockIDText.Text);
            XmlNode byteNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Tree/" + this.MemBlockIDText.Text + "/" +
                this.ByteIDText.Text);
            memBlockNode.RemoveChild(byteNode);
            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");

            //Update list
            UpdateByteList(this.MemBlockIDText.Text);
            ClearByteSetupForm();
            ClearPropertyInfo();
        }
        /// <summary>
        /// Removes the block in the block ID box, with every byte and property under it, then
        /// resets the block list and all three forms.
        /// </summary>
        private void DeleteMemBlockButton_Click(object sender, RoutedEventArgs e)
        {
            XmlNode treeNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Tree");
            XmlNode memBlockNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Tree/" + this.MemBlockIDText.Text);
            treeNode.RemoveChild(memBlockNode);
            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");

            //Update lists
            UpdateMemBlockList();
            ClearMemBlockForm();
            ClearByteSetupForm();
            ClearPropertyInfo();
        }
        /// <summary>
        /// Removes one property from the byte named in the ID boxes. The property list is then
        /// refreshed, which also reloads the byte form from the document.
        /// </summary>
        private void DeletePropertyButton_Click(object sender, RoutedEventArgs e)
        {
            XmlNode byteNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Tree/" + MemBlockIDText.Text + "/" + this.ByteIDText.Text);
            XmlNode propertyNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Tree/" + MemBlockIDText.Text + "/" + this.ByteIDText.Text + "/" + 
                this.PropertyIDText.Text);
            // The removal is written to the file straight away, like the other edits.
            byteNode.RemoveChild(propertyNode);
            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
            UpdatePropertyList(this.MemBlockIDText.Text, this.ByteIDText.Text);
            ClearPropertyInfo();
        }

        /// <summary>
        /// Discards the whole tree, but only after the user confirms. RemoveAll drops the Tree
        /// node's attributes as well as its children, so TwoByteRegisters is created again and set
        /// from the addressing flags: 'True' for 16-bit and 'False' for 8-bit. Cancel leaves the
        /// document and byteDict untouched.
        /// </summary>
        private void AddressingRadio_Click(object sender, RoutedEventArgs e)
        {
            if(Xceed.Wpf.Toolkit.MessageBox.Show("Changing the addressing will delete the entire tree. " +
                "Are you sure you want to continue?", "Addressing Change", MessageBoxButton.OKCancel, MessageBoxImage.Warning)
                        == MessageBoxResult.OK)
            {
                XmlNode treeNode = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Tree");
                treeNode.RemoveAll();
                XmlAttribute twoByteRegsAtt = ICModel.CurrentIC.ICDocument.CreateAttribute("TwoByteRegisters");
                treeNode.Attributes.Append(twoByteRegsAtt);
                // If both flags are set, the 8-bit check runs last and its 'False' wins. If
                // neither is set, the attribute stays empty.
                if (CreateTreeModel.createTreeModel.Addressing_16bit)
                {
                    treeNode.Attributes["TwoByteRegisters"].Value = "True";
                }
                if (CreateTreeModel.createTreeModel.Addressing_8bit)
                {
                    treeNode.Attributes["TwoByteRegisters"].Value = "False";
                }
                // The shared byte dictionary is emptied too, so no entries from the old tree
                // remain in it.
                ByteDictionary.byteDict.Clear();
                ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");

                //Update
                UpdateMemBlockList();
                ClearMemBlockForm();
                ClearByteSetupForm();
                ClearPropertyInfo();
                // Called last, after the emptied tree has been saved and all forms have been
                // reset.
                CreateTreeEventClass.GenerateTree();
            }
        }
    }
}
