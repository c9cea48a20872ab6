/*
 * Lets the user edit one integer either as a decimal up-down or as hex text, keeping both views in
 * step. The two change handlers copy the value across in each direction, sharing the changing flag
 * so an update made by one does not bounce back through the other. The toggle swaps which editor
 * is visible and clamps the number to Minimum and Maximum.
 */
using Xceed.Wpf.Toolkit;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TreeSettingsModule.PopUpSettings
{
    /// <summary>
    /// Interaction logic for PopUpHexIntInput.xaml
    /// </summary>
    public partial class PopUpHexIntInput : UserControl
    {
        #region Properties
        public string Properties { get; set; }
        public string KeyToUpdate { get; set; }
        /// <summary>
        /// Set while either handler writes into the other editor; both handlers skip their work
        /// while it is set, which breaks the loop of each assignment raising the other's change
        /// event.
        /// </summary>
        private bool changing = false;
        public int Maximum { get; set; }
        public int Minimum { get; set; }
        #endregion
        public PopUpHexIntInput()
        {
            InitializeComponent();
        }
        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // The label text itself records the current mode, so the branch taken depends on it
            // reading exactly "dec:" or "hex:".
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
                UnitType.Text = "dec:";
                if (TreeUpDownInt.Value > Maximum)
                {
                    TreeUpDownInt.Value = Maximum;
                }
                else if (TreeUpDownInt.Value < Minimum)
                {
                    TreeUpDownInt.Value = Minimum;
                }
            }
        }
        private void TreeUpDownInt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (changing == false)
            {
                changing = true;
                try
                {
                    // X2 pads to at least two uppercase hex digits, e.g. 10 gives "0A" and 4096
                    // gives "1000"; if Value is null, reading .Value throws and the catch fills
                    // the number from the text instead.
                    if (TreeHexInput.Text != TreeUpDownInt.Value.Value.ToString("X2"))
                    {
                        TreeHexInput.Text = TreeUpDownInt.Value.Value.ToString("X2");
                    }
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
            if (changing == false)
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
                        if (TreeUpDownInt.Value != Convert.ToInt32(TreeHexInput.Text, 16))
                        {
                            TreeUpDownInt.Value = Convert.ToInt32(TreeHexInput.Text, 16);
                            // Normalises typed lower-case digits, e.g. "ff" sets 255 and shows
                            // "FF"; the caret is then put back at the end so typing can continue.
                            TreeHexInput.Text = TreeHexInput.Text.ToUpper();
                            TreeHexInput.Select(TreeHexInput.Text.Length, 0);
                        }
                    }
                    catch
                    {
                        // Text that is not valid hex, or too long for an int, makes Convert throw;
                        // the box is then rewritten from the current number, undoing the edit.
                        TreeHexInput.Text = TreeUpDownInt.Value.Value.ToString("x2").ToUpper();
                    }
                }
                changing = false;
            }
        }
    }
}
