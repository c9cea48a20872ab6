/*
 * Code-behind for a pop-up combo box that builds its XAML content and exposes two settable
 * strings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;




namespace TreeSettingsModule.PopUpSettings
{
    /// <summary>
    /// Interaction logic for PopUpComboBox.xaml.
    /// </summary>
    public partial class PopUpComboBox : UserControl
    {
        #region Initialisation
        public PopUpComboBox()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Plain auto-property; null until assigned.
        /// </summary>
        public string Properties { get; set; }

        public string KeyToUpdate { get; set; }
        #endregion Initialisation
    }
}
