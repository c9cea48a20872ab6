/*
 * Drives groups of popup combo boxes in which one select-all combo sets the others, and adds small
 * helpers for grid placement and titles plus the static Mastery popup window. A change on a member
 * combo turns its linked select-all control red and clears it. A change on a select-all combo
 * copies its index to the combo of each property named in its Properties list. The two handlers
 * share the DontUpdate and SelectAllClick flags so that changes made by one are not undone by the
 * other.
 */
using BackEnd;
using CommonModule;
using PresentationModule.CommandModel;
using PresentationModule.Helpers;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using ScopeModule.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using TextModule;
using TreeSettingsModule.ByteControls;
using ICprog.UserControls;
using TreeSettingsModule.PopUpSettings;
using TreeSettingsModule.TreeSettingsControls.GridControl;
using System.Data;
using TreeSettingsModule.ExtendetClasses;
using TreeSettingsModule.TreeSettingsControls.CustomOptionsControl;
using TreeSettingsModule.UserControls;
using TreeSettingsModule.UserControls.AllocationEditor;
using ScopeModule;

namespace TreeSettingsModule
{
    public partial class TreeSettingsModel : INotifyPropertyChanged
    {
        private void ComboBox_SelectionChanged1(object sender, SelectionChangedEventArgs e)
        {
            // DontUpdate stays true while the select-all combo is cleared below, so
            // ComboBox_SelectionChanged skips the selection change this causes.
            DontUpdate = true;
            PopUpComboBox popup = ((((sender as ComboBox).Parent as StackPanel).Parent) as PopUpComboBox);
            // Skipped while a select-all change is being copied out, otherwise the group control
            // would be reset by its own changes.
            if (popup.KeyToUpdate != null && SelectAllClick == false)
            {
                (SelectAllControls[popup.KeyToUpdate] as PopUpComboBox).ComboText.Foreground = Brushes.Red;
                (SelectAllControls[popup.KeyToUpdate] as PopUpComboBox).ComboBox.SelectedIndex = -1;
            }
            DontUpdate = false;
        }
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!DontUpdate)
            {
                PopUpComboBox popup = ((((sender as ComboBox).Parent as StackPanel).Parent) as PopUpComboBox);
                List<object> x = new List<object>();
                // Set before member indexes are written so ComboBox_SelectionChanged1 leaves this
                // select-all control untouched.
                SelectAllClick = true;
                for (int i = 0; i < popup.Properties.Split(',').Count(); i++)
                {
                    // Properties is a comma-separated list of paths under /IC/Modules/Tree, so
                    // "A,B" gives two nodes from the current IC document.
                    x.Add(CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/" + "Modules/Tree/" + popup.Properties.Split(',')[i]));
                }
                foreach (XmlNode item in x)
                {
                    // The node's parent holds the Address used to find the byte model whose
                    // properties own the popup controls.
                    foreach (PropertyModel property in ByteDictionary.GetByte((item.ParentNode).Attributes["Address"].Value).Properties)
                    {
                        if (property.Name == item.Name)
                        {
                            for (int i = 0; i < property.TreeRadioOptions.Count; i++)
                            {
                                (property.UIControlUsed_PopUp as PopUpComboBox).ComboBox.SelectedIndex = popup.ComboBox.SelectedIndex;
                            }
                            // Only the first property with a matching name is updated.
                            break;
                        }
                    }
                }
                SelectAllClick = false;
                // Black marks the group as matching again, undoing the red set by
                // ComboBox_SelectionChanged1.
                popup.ComboText.Foreground = Brushes.Black;
            }
        }
        private void SetGridPosition(UIElement control, int stackCounter, bool isVertical)
        {
            // Vertical stacks advance by row and horizontal ones by column, with stackCounter as
            // the index.
            if (isVertical)
                control.SetValue(Grid.RowProperty, stackCounter);
            else
                control.SetValue(Grid.ColumnProperty, stackCounter);
        }

        private void ApplyTitleFromSetting(XmlNode settingNode, TextBlock targetTextBlock)
        {
            string title = settingNode.Attributes["Title"]?.Value;
            // A missing or empty Title attribute leaves the existing text unchanged.
            if (!string.IsNullOrEmpty(title))
            {
                targetTextBlock.Text = title;
            }
        }

        public static MasteryPopUp MasteryUC = new MasteryPopUp() { DataContext = treeModel };
        /// <summary>
        /// Window that shows MasteryUC as its content, centered on screen at 500 by 550.
        /// </summary>
        public static Window MasteryWindow = new Window { Title = "Mastery", Content = MasteryUC, Width = 500, Height = 550, WindowStartupLocation = WindowStartupLocation.CenterScreen };
        public static TreeSettingsModel treeModel = new TreeSettingsModel();
    }
}
