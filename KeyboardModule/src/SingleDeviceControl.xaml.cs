/*
 * Code-behind for one device's panel; the view adds rows to its MainGrid.
 */
using System.Windows;
using System.Windows.Controls;

namespace KeyboardModule;

public partial class SingleDeviceControl : UserControl
{
	public SingleDeviceControl()
	{
		InitializeComponent();
	}
}
