/*
 * Keeps a slider angle in degrees in step, both ways, with two integer register properties that
 * hold its sine and cosine scaled by ScalingFactor. Moving the slider writes the absolute scaled
 * values; loading the control or raising Refresh reads them back, derives an angle and moves the
 * slider. Both paths share the _isUpdatingFromSlider flag, so neither triggers the other.
 * ErrorText appears when the stored pair fits no single angle within Tolerance.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace TreeSettingsModule.PopUpSettings
{
    /// <summary>
    /// Interaction logic for IQS7221CustomPopUpSettings.xaml
    /// </summary>
    public partial class IQS7221CustomPopUpSettings : UserControl
    {
        /// <summary>
        /// A null node makes reads return 0 and writes do nothing.
        /// </summary>
        public XmlNode SinNode { get; set; }
        public XmlNode CosNode { get; set; }
        public event RoutedEventHandler Refresh
        {
            add { AddHandler(RefreshEvent, value); }
            remove { RemoveHandler(RefreshEvent, value); }
        }
        public static readonly RoutedEvent RefreshEvent = EventManager.RegisterRoutedEvent("Refresh", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(IQS7221CustomPopUpSettings));
        public void RaiseRefresh()
        {
            RaiseEvent(new RoutedEventArgs(RefreshEvent));
        }
        public int ScalingFactor { get; set; } = 65536;
        /// <summary>
        /// Allowed difference, in raw counts, between a stored register and the value recomputed
        /// from the derived angle.
        /// </summary>
        public double Tolerance { get; set; } = 1.0;

        private bool _isUpdatingFromSlider = false;

        public IQS7221CustomPopUpSettings()
        {
            InitializeComponent();
            this.Refresh += new RoutedEventHandler(OnRefresh);
        }
        private void OnRefresh(object sender, RoutedEventArgs e)
        {
            RecalculateFromRegisters();
        }

        private void TreeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_isUpdatingFromSlider) return;
            _isUpdatingFromSlider = true;
            ErrorText.Visibility = Visibility.Hidden;          
            double radians = TreeSlider.Value * Math.PI / 180.0;
            // Example at 30 degrees with 65536: sine gives 32768 and cosine gives round(56755.8) =
            // 56756. Because of Math.Abs, angles beyond 0 to 90 store the same magnitudes as their
            // mirror angle.
            int sinValue = Math.Abs((int)Math.Round(ScalingFactor * Math.Sin(radians)));
            int cosValue = Math.Abs((int)Math.Round(ScalingFactor * Math.Cos(radians)));   
            UpdateProperty(SinNode, sinValue);
            UpdateProperty(CosNode, cosValue);    

            _isUpdatingFromSlider = false;
        }

        private void RecalculateFromRegisters()
        {
            if (_isUpdatingFromSlider) return;

            int sin = GetPropertyValue(SinNode);
            int cos = GetPropertyValue(CosNode);

            // When both registers are zero, the slider and error text are left unchanged.
            if (sin == 0 && cos == 0) return;

            _isUpdatingFromSlider = true;

            double sinNormalized = (double)sin / ScalingFactor;
            double cosNormalized = (double)cos / ScalingFactor;

            double angle;
            // Inverts the smaller register, since asin and acos lose precision as their input
            // nears 1; the other register is then checked against the angle.
            if (sin < cos)
            {
                angle = Math.Asin(sinNormalized) * 180.0 / Math.PI;
                // Example: sine 32768 and cosine 56756 give 30 degrees; 65536 times cos 30 rounds
                // to 56756, a difference of 0, so it passes.
                if (Math.Abs(Math.Round(ScalingFactor * Math.Cos(angle * Math.PI / 180.0)) - cos) > Tolerance)
                {
                    ErrorText.Visibility = Visibility.Visible;
                    _isUpdatingFromSlider = false;
                    return;
                }
                ErrorText.Visibility = Visibility.Hidden;
            }
            else
            {
                angle = Math.Acos(cosNormalized) * 180.0 / Math.PI;
                if (Math.Abs(Math.Round(ScalingFactor * Math.Sin(angle * Math.PI / 180.0)) - sin) > Tolerance)
                {
                    ErrorText.Visibility = Visibility.Visible;
                    _isUpdatingFromSlider = false;
                    return;
                }
                ErrorText.Visibility = Visibility.Hidden;
            }

            // This assignment fires ValueChanged, which returns early on the flag, so the stored
            // registers are not rewritten.
            TreeSlider.Value = Math.Round(angle, 2);

            _isUpdatingFromSlider = false;

        }

        private int GetPropertyValue(XmlNode node)
        {
            if (node == null) return 0;

            // The property is looked up by node name inside the byte keyed by the parent's Address
            // attribute; if none matches, the read returns 0.
            var prop = ByteDictionary.GetByte(node.ParentNode.Attributes["Address"].Value)
                .Properties.FirstOrDefault(p => p.Name == node.Name);
            return prop?.TreeSlider ?? 0;
        }

        private void UpdateProperty(XmlNode node, int value)
        {
            if (node == null) return;

            var prop = ByteDictionary.GetByte(node.ParentNode.Attributes["Address"].Value)
                .Properties.FirstOrDefault(p => p.Name == node.Name);

            if (prop != null)
            {
                prop.TreeSlider = value;
            }
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            RecalculateFromRegisters();
        }
    }
}
