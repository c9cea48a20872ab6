/*
 * Dialog listing the recent XML paths stored in GenShell.shell, showing only those that exist on
 * disk. Open, by button or double-click, stores the chosen path in SelectedFilePath and closes
 * with DialogResult true. Open With passes the file to the Windows "Open with" chooser and leaves
 * the dialog open. Clearing the list or removing one entry changes the shared GenShell.shell and
 * saves it through SaveConfiguration, so the JSON config file follows. The constructor reads
 * GenShell.shell without a null check, so it must be set before the window is created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;

namespace AlvoLio
{
    public partial class RecentXMLWindow : Window
    {
        /// <summary>
        /// Set only by a successful Open; the caller should read it after ShowDialog returns true.
        /// </summary>
        public string SelectedFilePath { get; private set; }

        public RecentXMLWindow()
        {
            InitializeComponent();

            // Items must be empty before ItemsSource is assigned, or WPF throws
            // InvalidOperationException.
            RecentFilesListBox.Items.Clear();

            // Missing files are only hidden here; they stay in RecentXMLFileNames. The same filter
            // is applied again after each removal.
            var existingFiles = GenShell.shell.RecentXMLFileNames.Where(path => File.Exists(path)).ToList();

            // Set the items source for the list box
            RecentFilesListBox.ItemsSource = existingFiles;

            // Select the first item if the list is not empty
            if (existingFiles.Any())
            {
                RecentFilesListBox.SelectedIndex = 0;
            }
        }

        private void OpenFile_Click(object sender, RoutedEventArgs e)
        {
            if (RecentFilesListBox.SelectedItem is string selectedFile)
            {
                SelectedFilePath = selectedFile;
                // DialogResult true tells the ShowDialog caller that SelectedFilePath holds a
                // choice.
                DialogResult = true;
                Close();
            }
            else
            {
                System.Windows.MessageBox.Show("Please select a file.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void OpenFileWith_Click(object sender, RoutedEventArgs e)
        {
            if (RecentFilesListBox.SelectedItem is string selectedFile)
            {
                // Build the command to open the "Open with" dialog
                string command = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "shell32.dll");
                // rundll32 receives shell32.dll's full system path, then ",OpenAs_RunDLL ", then
                // the selected path, which opens the shell's "Open with" chooser for that file.
                command += ",OpenAs_RunDLL " + selectedFile;

                // Execute the command
                Process.Start("rundll32.exe", command);
            }
            else
            {
                System.Windows.MessageBox.Show("Please select a file.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void RecentFilesListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // OpenFile_Click does not read its event args, so passing null is harmless; with
            // nothing selected, the same warning appears.
            OpenFile_Click(sender, null); // Reuse the existing Open functionality
        }

        private void ClearList_Click(object sender, RoutedEventArgs e)
        {

            // Only a Yes answer clears. The list is emptied in memory before the save, so if the
            // save fails the window stays open with the in-memory list empty while the file keeps
            // the old entries.
            if (Xceed.Wpf.Toolkit.MessageBox.Show("Are you sure you want to clear the entire list of recent XML files?", "Confirm Clear List", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                if (GenShell.shell != null && GenShell.shell.RecentXMLFileNames != null)
                {
                    GenShell.shell.RecentXMLFileNames.Clear();
                    try
                    {
                        GenShell.SaveConfiguration();
                        Xceed.Wpf.Toolkit.MessageBox.Show("Recent files list cleared successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                        // DialogResult false closes the dialog and tells the caller that no file
                        // was chosen.
                        DialogResult = false;
                        Close();
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show($"Failed to save configuration: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private void RemoveItem_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button carries its path in Tag; other senders and Tags that are not
            // strings are ignored.
            if (sender is Button button && button.Tag is string path)
            {
                if (GenShell.shell != null && GenShell.shell.RecentXMLFileNames != null)
                {
                    // List.Remove deletes only the first equal entry, so a path listed twice keeps
                    // one copy. When nothing was removed, no save takes place.
                    if (GenShell.shell.RecentXMLFileNames.Remove(path))  // Ensure the path is removed and check if the removal was successful
                    {
                        // Check if the path is the last used XML
                        if (GenShell.shell.LastUsedXMLFileName == path)
                        {
                            // Clear the last used XML since it was removed
                            GenShell.shell.LastUsedXMLFileName = null;
                        }

                        try
                        {
                            GenShell.SaveConfiguration();

                            // The list is rebound to a fresh filtered copy. An index past the end
                            // is moved to the last entry, no selection becomes the first entry,
                            // and an empty list is left with no selection.
                            var updatedExistingFiles = GenShell.shell.RecentXMLFileNames.Where(p => File.Exists(p)).ToList();
                            RecentFilesListBox.ItemsSource = updatedExistingFiles;
                            if (updatedExistingFiles.Any())
                            {
                                // If the item was removed at or after the selected index, adjust the selection
                                if (RecentFilesListBox.SelectedIndex >= updatedExistingFiles.Count)
                                {
                                    // Set to the last valid index if out of range
                                    RecentFilesListBox.SelectedIndex = updatedExistingFiles.Count - 1;
                                }
                                // Handle scenario where no item was selected
                                else if (RecentFilesListBox.SelectedIndex == -1)
                                {
                                    RecentFilesListBox.SelectedIndex = 0;  // Select the first item if none was selected
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show($"Failed to save configuration after removal: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
        }
    }
}
