/*
 * Edits the Buttons entries of the current IC's XML document through a form. Each button is a
 * child element of /IC/Modules/Buttons whose element name is its ID, and its BitIndex, Name,
 * Address and Action attributes map to the form fields. The add, save and delete handlers change
 * ICModel.CurrentIC.ICDocument in place and write it to disk at once. The list box is rebuilt from
 * the document after adds and deletes, and selecting an item copies its element back into the
 * form.
 */
using CommonModule;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Xceed.Wpf.Toolkit;

namespace ButtonsModule
{
    /// <summary>
    /// Interaction logic for CreateButtonsView.xaml
    /// </summary>
    public partial class CreateButtonsView : UserControl
    {
        public CreateButtonsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the list once the list box is loaded, so the document must already contain
        /// /IC/Modules/Buttons by then.
        /// </summary>
        private void ButtonsListBox_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateButtonsListBox();
        }

        private void AddNewButtonButton_Click(object sender, RoutedEventArgs e)
        {
            XmlNode buttons = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Buttons");
            // The ID text becomes the element name itself, so it has to be a valid XML name; later
            // lookups find the button by putting this name into the XPath.
            XmlElement NewButton = ICModel.CurrentIC.ICDocument.CreateElement(ButtonIDText.Text);
            XmlAttribute Index = ICModel.CurrentIC.ICDocument.CreateAttribute("BitIndex");
            XmlAttribute Name = ICModel.CurrentIC.ICDocument.CreateAttribute("Name");
            XmlAttribute Address = ICModel.CurrentIC.ICDocument.CreateAttribute("Address");
            XmlAttribute Action = ICModel.CurrentIC.ICDocument.CreateAttribute("Action");

            Name.Value = ButtonNameText.Text;
            Index.Value = ButtonIndexText.Text;
            // Combo index 0 maps to SetBit and 1 to ClearBit; with any other index the Action
            // attribute is still added, but its value is never set.
            if (ActionCombo.SelectedIndex == 0)
            {
                Action.Value = "SetBit";
            }
            else if (ActionCombo.SelectedIndex == 1)
            {
                Action.Value = "ClearBit";
            }

            // Address and offset are joined with an underscore, so address 0x10 and offset 2 are
            // stored as 0x10_2; the selection handlers split them back on '_'.
            Address.Value = ButtonAddressText.Text + "_" + ButtonOffsetText.Text;
            
            // Attributes are appended in this order, which is also the order they appear in the
            // saved file.
            NewButton.Attributes.Append(Index);
            NewButton.Attributes.Append(Name);
            NewButton.Attributes.Append(Address);
            NewButton.Attributes.Append(Action);

            buttons.AppendChild(NewButton);
            // Writes the whole document to <XMLDataPath><DeviceName>_GUI.xml.
            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
            // The list is rebuilt from the document so the new element appears in it.
            UpdateButtonsListBox();

        }

        private void SaveChangesButtonButton_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonsListBox.SelectedValue == null)
            {
                return;
            }
            // The element name is the trimmed text after the first ':' in the selected value's
            // string, e.g. "System.Windows.Controls.ListBoxItem: Btn1" yields "Btn1".
            string itemselected = ButtonsListBox.SelectedValue.ToString().Split(':')[1].Trim();
            // Edits are written only when the ID box still holds the selected element's name; the
            // element name itself is never changed here.
            if (itemselected == ButtonIDText.Text)
            { 
            // With duplicate IDs, SelectSingleNode returns the first matching element, so only
            // that one is edited.
            XmlNode currentbutton = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Buttons/" + itemselected);
            currentbutton.Attributes["Name"].Value = ButtonNameText.Text;
            currentbutton.Attributes["BitIndex"].Value = ButtonIndexText.Text;
            // An unrecognised combo index leaves the stored Action unchanged.
            if (ActionCombo.SelectedIndex == 0)
            {
                currentbutton.Attributes["Action"].Value = "SetBit";
            }
            else if (ActionCombo.SelectedIndex == 1)
            {
                currentbutton.Attributes["Action"].Value = "ClearBit";
            }
            currentbutton.Attributes["Address"].Value = ButtonAddressText.Text + "_" + ButtonOffsetText.Text;
            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
            }
            else
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Not allowed to change ID of Button", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // The ID box is reset to the selected name, so the next save matches the selection
                // again.
                ButtonIDText.Text = itemselected;
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch: each child of the Buttons node becomes one ListBoxItem
        /// showing the child's name, in document order.
        /// </summary>
        public void UpdateButtonsListBox()
        {
            ButtonsListBox.Items.Clear();
            XmlNode buttons = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Buttons");
            foreach (XmlNode button in buttons.ChildNodes)
            {
                ButtonsListBox.Items.Add(new ListBoxItem { Content = button.Name });
            }
        }

        private void ButtonsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing or rebuilding the list can leave no selection, and in that case nothing is
            // loaded.
            if (ButtonsListBox.SelectedValue != null)
            {
                string itemselected = ButtonsListBox.SelectedValue.ToString().Split(':')[1].Trim();
                XmlNode currentbutton = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Buttons/" + itemselected);
                ButtonIDText.Text = currentbutton.Name;
                ButtonNameText.Text = currentbutton.Attributes["Name"].Value;
                ButtonIndexText.Text = currentbutton.Attributes["BitIndex"].Value;
                // An Action other than SetBit or ClearBit leaves the combo on its previous choice.
                if (currentbutton.Attributes["Action"].Value == "SetBit")
                {
                    ActionCombo.SelectedIndex = 0;
                }
                else if (currentbutton.Attributes["Action"].Value == "ClearBit")
                {
                    ActionCombo.SelectedIndex = 1;
                }
                // The stored Address is split on '_' into address and offset, which undoes the
                // join made when saving.
                ButtonAddressText.Text = currentbutton.Attributes["Address"].Value.Split('_')[0];
                ButtonOffsetText.Text = currentbutton.Attributes["Address"].Value.Split('_')[1];
                }
     
            
        }

        /// <summary>
        /// Loads the selected element into the form in the same way as the selection handler, but
        /// without a null check, so a button must be selected before this is called.
        /// </summary>
        public void UpdateButtonInfo()
        {
            string itemselected = ButtonsListBox.SelectedValue.ToString().Split(':')[1].Trim();
            XmlNode currentbutton = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Buttons/" + itemselected);
            ButtonIDText.Text = currentbutton.Name;
            ButtonNameText.Text = currentbutton.Attributes["Name"].Value;
            ButtonIndexText.Text = currentbutton.Attributes["BitIndex"].Value;
            if (currentbutton.Attributes["Action"].Value == "SetBit")
            {
                ActionCombo.SelectedIndex = 0;
            }
            else if (currentbutton.Attributes["Action"].Value == "ClearBit")
            {
                ActionCombo.SelectedIndex = 1;
            }
            ButtonAddressText.Text = currentbutton.Attributes["Address"].Value.Split('_')[0];
            ButtonOffsetText.Text = currentbutton.Attributes["Address"].Value.Split('_')[1];
        }

        private void GenerateNewButtonsButton_Click(object sender, RoutedEventArgs e)
        {
            // Generation is left entirely to ButtonsClass; this view only forwards the click.
            ButtonsClass.GenerateButtons();
        }


        private void ClearFormButton_Click(object sender, RoutedEventArgs e)
        {
            ClearForm();
        }

        public void ClearForm()
        {
            ButtonIDText.Text = "";
            ButtonNameText.Text = "";
            ButtonIndexText.Text = "";
            ButtonAddressText.Text = "";
            ButtonOffsetText.Text = "";
            // Index -1 deselects the combo, so no Action is chosen until the user picks one.
            ActionCombo.SelectedIndex = -1;
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonsListBox.SelectedValue == null)
            {
                return;
            }
            string itemselected = ButtonsListBox.SelectedValue.ToString().Split(':')[1].Trim();
            XmlNode Buttons = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Buttons");
            XmlNode currentbutton = ICModel.CurrentIC.ICDocument.SelectSingleNode("/IC/Modules/Buttons/" + itemselected);
            // The document is saved to <XMLDataPath><DeviceName>_GUI.xml straight after the removal.
            Buttons.RemoveChild(currentbutton);
            ICModel.CurrentIC.ICDocument.Save(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_GUI.xml");
            // After saving, the list is rebuilt and the form cleared, so no field still shows the
            // removed button.
            UpdateButtonsListBox();
            ClearForm();
        }

    }
}
