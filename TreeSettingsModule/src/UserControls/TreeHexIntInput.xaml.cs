/*
 * Integer input that shows the same value either in a decimal up-down box or in a hex text box.
 * The UnitType label text, "dec:" or "hex:", records which one is showing, and the toggle switches
 * between them, clamping the value to Minimum and Maximum. Each box's change handler writes into
 * the other, and the shared changing flag stops that write from bouncing back.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TreeSettingsModule.UserControls
{
    /// <summary>
    /// Interaction logic for TreeHexIntInput.xaml
    /// </summary>
    public partial class TreeHexIntInput : UserControl
    {
        /// <summary>
        /// Bounds used only when the toggle switches views; typing is not clamped here.
        /// </summary>
        public int Maximum { get; set; }
        public int Minimum { get; set; }

        public TreeHexIntInput()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Coming from decimal, the value is clamped and the hex panel shown. Coming from hex, the
        /// up-down box is shown and then clamped. For example, with Maximum 255, a value of 300
        /// becomes 255 either way.
        /// </summary>
        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            if (UnitType.Text == "dec:")
            {
                if (TreeUpDownInt.Value > Maximum)
                {
                    TreeUpDownInt.Value = Maximum;
                }
                else if (TreeUpDownInt.Value < Minimum)
                {
                    TreeUpDownInt.Value = Minimum;
                }
                TreeUpDownInt.Visibility = Visibility.Hidden;
                TreeHexInputPanel.Visibility = Visibility.Visible;
                UnitType.Text = "hex:";
            }
            else
            {
                TreeUpDownInt.Visibility = Visibility.Visible;
                TreeHexInputPanel.Visibility = Visibility.Hidden;
                if (TreeUpDownInt.Value > Maximum)
                {
                    TreeUpDownInt.Value = Maximum;
                }
                else if (TreeUpDownInt.Value < Minimum)
                {
                    TreeUpDownInt.Value = Minimum;
                }
                UnitType.Text = "dec:";
            }
        }

        /// <summary>
        /// Set while one handler is updating the other box; that box's change event then returns at
        /// once instead of writing back.
        /// </summary>
        private bool changing;
        private void TreeUpDownInt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!changing)
            {
                changing = true;
                
                try
                {
                    // "X2" gives upper-case hex with at least two digits: 10 becomes "0A" and 300
                    // becomes "12C". The text is written only when it differs.
                    if (TreeHexInput.Text != TreeUpDownInt.Value.Value.ToString("X2"))
                    {
                        TreeHexInput.Text = TreeUpDownInt.Value.Value.ToString("X2");
                    }
                }
                catch
                {
                    // Value.Value throws when the up-down box is empty. The value is then rebuilt
                    // from the hex text, with empty text giving 0.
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
                // Clearing the hex text sets the value to 0.
                if (TreeHexInput.Text == "")
                {
                    TreeUpDownInt.Value = 0;
                }
                else
                {
                    try
                    {
                        // The text is parsed as base 16, so "1a" gives 26. Nothing changes when
                        // the value already matches.
                        if (TreeUpDownInt.Value != Convert.ToInt32(TreeHexInput.Text, 16))
                        {
                            TreeUpDownInt.Value = Convert.ToInt32(TreeHexInput.Text, 16);
                            // Replacing the text moves the caret, so it is put back at the end
                            // after upper-casing.
                            TreeHexInput.Text = TreeHexInput.Text.ToUpper();
                            TreeHexInput.Select(TreeHexInput.Text.Length, 0);
                        }
                    }
                    catch
                    {
                        // Text that is not valid hex, such as "G", throws, and the box is restored
                        // from the current value.
                        TreeHexInput.Text = TreeUpDownInt.Value.Value.ToString("x2").ToUpper();
                    }
                }
                changing = false;
            }
        }
    }
}
