using CommonModule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using Colors = System.Windows.Media.Colors;

namespace TrackpadModule
{
    /// <summary>
    /// Interaction logic for XYLineControl.xaml
    /// </summary>
    public partial class XYLineControl : UserControl
    {
        public XYLineControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the whole list from the model's colours; the new value in e is not read.
        /// </summary>
        private void ColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            StringBuilder colorListForSaving = new StringBuilder();
            //when a line color changes we rebuild the comma separated list of line colors as Hex

            foreach(Color color in TrackpadModel.trackpadModel.XYLineColor)
            {
                // Entries build up like "#FF0000,#00FF00," until the trailing comma is removed.
                colorListForSaving.Append(HexConverter(color) +",");
            }
            //now remove the last comma from the string.
            colorListForSaving.Remove(colorListForSaving.Length - 1, 1);

            //now update the session's line colors with the new colors.
            if(Session.thisSession.Trackpad.LineColors != null)
            {
                // Only replaces an existing value; a null LineColors stays null and nothing is
                // saved.
                Session.thisSession.Trackpad.LineColors = colorListForSaving.ToString();
            }
        }
        private String HexConverter(Color c)
        {
            // Alpha is dropped, so opaque red becomes "#FF0000".
            return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }
    }
}
