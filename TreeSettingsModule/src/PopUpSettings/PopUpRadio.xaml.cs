/*
 * Code-behind for a radio popup that only initialises its XAML and holds two string properties set
 * by the caller.
 */
using System.Windows;
using System.Windows.Controls;

namespace TreeSettingsModule.PopUpSettings
{
	/// <summary>
	/// Interaction logic for PopUpRadio.xaml
	/// </summary>
	public partial class PopUpRadio : UserControl
	{
		#region Properties
		public string Properties { get; set; }
		public string KeyToUpdate { get; set; }
		#endregion
		public PopUpRadio()
		{
			this.InitializeComponent();
		}
	}
}
