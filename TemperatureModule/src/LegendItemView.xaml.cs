/*
 * A legend entry control; TemperatureView fills in its colour swatch and its label text.
 */
using System.Windows;
using System.Windows.Controls;

namespace TemperatureModule
{
    public partial class LegendItemView : UserControl
    {
        public LegendItemView()
        {
            InitializeComponent();
        }
    }
}
