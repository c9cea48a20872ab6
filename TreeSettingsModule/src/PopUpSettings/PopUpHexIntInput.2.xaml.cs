/*
 * Edits an integer that can be entered as a decimal in an up-down control or as hexadecimal text,
 * switched by a toggle button. Each input's change handler writes into the other, and a shared
 * flag stops those writes from echoing back. The value is clamped to Minimum and Maximum only when
 * the mode switches, so hex typed outside that range stays until the next toggle.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


namespace TreeSettingsModule.PopUpSettings
{
    /// <summary>
    /// Interaction logic for PopUpHexIntInput.xaml.
    /// </summary>

    public partial class PopUpHexIntInput : UserControl
    {
        #region Initialisation
        public PopUpHexIntInput()
        {
            InitializeComponent();

        }

        public string Properties { get; set; }

        public string KeyToUpdate { get; set; }

        public int Maximum { get; set; }
        public int Minimum { get; set; }
        #endregion Initialisation

        /// <summary>
        /// Set while one handler writes into the other control, so the change event that write
        /// raises is ignored instead of writing back again.
        /// </summary>
        private bool changing = false;
        /// <summary>
        /// UnitType's text holds the mode: "dec:" means decimal is shown. For example, with Maximum
        /// 255 and value 300, the value is clamped to 255, and ValueChanged then sets the hex text
        /// to "FF".
        /// </summary>
        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            if (UnitType.Text == "dec:")
            {
                if (TreeUpDownInt.Value > Maximum)
                    TreeUpDownInt.Value = Maximum;
                else if (TreeUpDownInt.Value < Minimum)
                    TreeUpDownInt.Value = Minimum;
                TreeUpDownInt.Visibility = Visibility.Hidden;
                TreeHexInputPanel.Visibility = Visibility.Visible;
                UnitType.Text = "hex:";
            }
            else
            {
                TreeUpDownInt.Visibility = Visibility.Visible;
                TreeHexInputPanel.Visibility = Visibility.Hidden;
                UnitType.Text = "dec:";
                if (TreeUpDownInt.Value > Maximum)
                    TreeUpDownInt.Value = Maximum;
                else if (TreeUpDownInt.Value < Minimum)
                    TreeUpDownInt.Value = Minimum;
            }
        }

        private void TreeUpDownInt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!changing)
            {
                changing = true;
                try
                {
                    // "X2" gives at least two uppercase hex digits: 10 becomes "0A" and 300
                    // becomes "12C". Value.Value throws when the up-down is empty, and the catch
                    // then takes the value from the hex text, or 0 if that is empty.
                    if (TreeHexInput.Text != TreeUpDownInt.Value.Value.ToString("X2"))
                        TreeHexInput.Text = TreeUpDownInt.Value.Value.ToString("X2");
                }
                catch
                {
                    TreeUpDownInt.Value = TreeHexInput.Text == "" ? 0 : Convert.ToInt32(TreeHexInput.Text, 16);
                }

                changing = false;
            }
        }

        private void TreeHexInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!changing)
            {
                changing = true;
                // Empty text maps to 0 but is left empty rather than rewritten as "00".
                if (TreeHexInput.Text == "")
                {
                    TreeUpDownInt.Value = 0;
                }
                else
                {
                    try
                    {
                        // Convert.ToInt32 with base 16 throws on characters that are not hex, such
                        // as "1G", and the catch then restores the text from the current value.
                        // Valid input like "ff" becomes 255, is shown as "FF", and the caret is
                        // moved to the end, because replacing the text resets it.
                        if (TreeUpDownInt.Value != Convert.ToInt32(TreeHexInput.Text, 16))
                        {
                            TreeUpDownInt.Value = Convert.ToInt32(TreeHexInput.Text, 16);
                            TreeHexInput.Text = TreeHexInput.Text.ToUpper();
                            TreeHexInput.Select(TreeHexInput.Text.Length, 0);
                        }
                    }
                    catch
                    {
                        TreeHexInput.Text = TreeUpDownInt.Value.Value.ToString("x2").ToUpper();
                    }
                }

                changing = false;
            }
        }
    }
}
