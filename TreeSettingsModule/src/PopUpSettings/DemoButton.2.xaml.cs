/*
 * A user control that only builds its XAML layout and carries settable data for its users: two
 * string lists of file paths and their versions, an EEPROM flag and the RedoATI string.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BackEnd;

namespace TreeSettingsModule.PopUpSettings
{
    public partial class DemoButton : System.Windows.Controls.UserControl
    {
        public List<string> HFilePaths { get; set; } = new List<string>();
        public List<string> HFilePathsVersions { get; set; } = new List<string>();

        public DemoButton()
        {
            InitializeComponent();
        }
        public bool IsEEPROMButton { get; set; }

        public string RedoATI { get; set; }
    }
}
