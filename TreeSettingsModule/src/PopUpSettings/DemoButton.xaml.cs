/*
 * Holds data for a demo button user control: two string path lists, an EEPROM flag and a RedoATI
 * string, all plain settable properties with no logic beyond loading the XAML.
 */
#pragma warning disable CS8618, CS8625, CS8602, CS8604

using CommonModule;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TreeSettingsModule.PopUpSettings
{
    public partial class DemoButton : UserControl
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
