/*
 * Code-behind for one drawn key; the keyboard view sets its text and border.
 */
using System.Windows;
using System.Windows.Controls;

namespace KeyboardModule;

public partial class KeyControl : UserControl
{
	public KeyControl()
	{
		InitializeComponent();
	}
}
