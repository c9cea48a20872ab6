/*
 * Code-behind for the chart view. It binds to the shared TemperatureModel and, on its first load,
 * adds "Normal" and "Trip" legend entries coloured from the same ColorRGB and TriggerRGB
 * attributes the model reads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CommonModule;
using System;
using System.Xml;

namespace TemperatureModule
{
    public partial class TemperatureView : UserControl
    {
        public TemperatureView()
        {
            InitializeComponent();
            // Every view instance shares the one static model, so all of them show the same plot.
            this.DataContext = TemperatureModel.temperatureModel;
        }

        /// <summary>
        /// Loaded can fire again when the control is re-added to the visual tree. This flag keeps
        /// the legend from being added twice.
        /// </summary>
        bool done = false;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Unlike the model, this path has no null check, so a missing Temperature node throws
            // at the Attributes lookup.
            XmlNode node = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement
                .SelectSingleNode("/IC/Modules/Temperature");

            if (!done)
            {
                LegendItemView rect1 = new LegendItemView();
                LegendItemView rect2 = new LegendItemView();

                byte colorR = (byte)int.Parse(node.Attributes["ColorRGB"].Value.Split(',')[0]);
                byte colorG = (byte)int.Parse(node.Attributes["ColorRGB"].Value.Split(',')[1]);
                byte colorB = (byte)int.Parse(node.Attributes["ColorRGB"].Value.Split(',')[2]);

                byte triggerR = (byte)int.Parse(node.Attributes["TriggerRGB"].Value.Split(',')[0]);
                byte triggerG = (byte)int.Parse(node.Attributes["TriggerRGB"].Value.Split(',')[1]);
                byte triggerB = (byte)int.Parse(node.Attributes["TriggerRGB"].Value.Split(',')[2]);
        

                // Uses the same RGB triple as the bar's normal colour, so the legend matches the
                // chart.
                rect1.LegendColor.Fill = new SolidColorBrush(Color.FromRgb(colorR, colorG, colorB)); ;
                rect1.LegendText.Text = "Normal";

                rect2.LegendColor.Fill = new SolidColorBrush(Color.FromRgb(triggerR, triggerG, triggerB));
                rect2.LegendText.Text = "Trip";

                LegendPanel.Children.Add(rect1);
                LegendPanel.Children.Add(rect2);
                done = true;
            }
        }
    }
}
