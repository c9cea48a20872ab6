/*
 * Integer input that shows one value either as a decimal up-down box or as hex text, with a toggle
 * to switch between them. Each view's change handler writes into the other view, and the shared
 * changing flag makes the handler reached by that write return at once, so the two never loop.
 * Switching views clamps the value to Minimum and Maximum.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace TreeSettingsModule.UserControls
{
    /// <summary>
    /// Interaction logic for TreeHexIntInput.xaml
    /// </summary>
    public partial class TreeHexIntInput : UserControl
    {
        private Boolean changing = false;
        public TreeHexIntInput()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Minimum and Maximum both start at 0, so unless a host sets them each toggle clamps a
        /// non-null value to 0.
        /// </summary>
        public int Maximum
        {
            get;
            set;
        }

        public int Minimum
        {
            get;
            set;
        }

        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // UnitType's label records which view is showing: dec: means the decimal box is up and
            // this click switches to hex.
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
                TreeUpDownInt.Visibility = Visibility.Collapsed;
                TreeHexInputPanel.Visibility = Visibility.Visible;
                UnitType.Text = "hex:";
            }
            else
            {
                TreeUpDownInt.Visibility = Visibility.Visible;
                TreeHexInputPanel.Visibility = Visibility.Collapsed;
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

        private void TreeUpDownInt_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            if (!changing)
            {
                changing = true;
                try
                {
                    // X2 gives upper-case hex with at least two digits: 10 becomes 0A, 4096
                    // becomes 1000.
                    if (TreeHexInput.Text != TreeUpDownInt.Value.Value.ToString("X2"))
                    {
                        TreeHexInput.Text = TreeUpDownInt.Value.Value.ToString("X2");
                    }
                }
                catch
                {
                    // Reached when Value is null, since reading .Value then throws; the value is
                    // rebuilt from the hex text, with empty text meaning 0.
                    TreeUpDownInt.Value = TreeHexInput.Text == "" ? 0 : Convert.ToInt32(TreeHexInput.Text, 16);
                }
                changing = false;
            }
        }

        private void TreeHexInput_TextChanged(Object sender, TextChangedEventArgs e)
        {
            if (!changing)
            {
                changing = true;
                if (TreeHexInput.Text == "")
                {
                    TreeUpDownInt.Value = 0;
                }
                else
                {
                    try
                    {
                        // Convert.ToInt32 with base 16 throws on non-hex characters or text beyond
                        // 32 bits, and the catch below then rewrites the text from the current
                        // value.
                        if (TreeUpDownInt.Value != Convert.ToInt32(TreeHexInput.Text, 16))
                        {
                            TreeUpDownInt.Value = Convert.ToInt32(TreeHexInput.Text, 16);
                            // Typed 1a sets the value to 26 and the text to 1A; while changing is
                            // set the value handler leaves the text alone, and the caret goes back
                            // to the end after the text is replaced.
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
