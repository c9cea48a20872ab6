/*
 * Combines a main button with a drop-down combo so that they act as one control, using mouse enter
 * and leave events to record whether the pointer is over the combo or over the button. A click
 * that reaches the button while the pointer is over the combo is marked handled. When the combo's
 * list closes with the pointer on the button but off the combo, a Click is raised on MainButton
 * from code instead.
 */
using CommonModule;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;

namespace ButtonsModule
{
    /// <summary>
    /// Interaction logic for DropDownButton.xaml
    /// </summary>
    public partial class DropDownButton : UserControl
    {
        private bool IsDropDownBusy { get; set; }

        /// <summary>
        /// Set by the combo's enter and leave handlers and read by both click paths.
        /// </summary>
        private bool IsMouseOverDropDown { get; set; }

        private bool IsMouseOverButton { get; set; }
        
        

        public DropDownButton()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            
            if (IsMouseOverDropDown)
            {
                e.Handled = true;
            }
            
        }

        private void DropDownCombo_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void DropDownCombo_DropDownClosed(object sender, EventArgs e)
        {
            if (IsMouseOverButton && !IsMouseOverDropDown)
            {
                // The Click event is raised on MainButton from code, so its Click handlers run as
                // if it had been clicked.
                MainButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        private void DropDownCombo_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void DropDownCombo_MouseEnter(object sender, MouseEventArgs e)
        {
            
            IsMouseOverDropDown = true;
        }

        private void DropDownCombo_MouseLeave(object sender, MouseEventArgs e)
        {
            IsMouseOverDropDown = false;
        }



        private void MainButton_MouseEnter(object sender, MouseEventArgs e)
        {
            IsMouseOverButton = true;
        }

        private void MainButton_MouseLeave(object sender, MouseEventArgs e)
        {
            IsMouseOverButton = false;
        }
    }
}
