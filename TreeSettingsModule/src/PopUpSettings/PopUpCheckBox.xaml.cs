/*
 * Code-behind for a pop-up check box that builds its XAML content and exposes two plain settable
 * strings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using TreeSettingsModule;
using BackEnd;
using CommonModule;
using static TextModule.TextModel;



namespace TreeSettingsModule.PopUpSettings
{
    /// <summary>
    /// Interaction logic for PopUpCheckBox.xaml.
    /// </summary>
    public partial class PopUpCheckBox : UserControl
    {
        #region Initialisation
        public PopUpCheckBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Auto-property with no change notification; null until assigned.
        /// </summary>
        public string Properties { get; set; }

        public string KeyToUpdate { get; set; }

        #endregion Initialisation
    }
}
