using System.Windows.Controls;

namespace TreeSettingsModule
{
    /// <summary>
    /// A pop-up settings control that is shown only while another tree setting
    /// (DependantPropertyPath, "Group/Byte/Bit") has the value DependantPropertyValue.
    /// </summary>
    public class MultipleSettingsControl
    {
        public UserControl control { get; set; }
        public string DependantPropertyPath { get; set; }
        public string DependantPropertyValue { get; set; }
    }
}
