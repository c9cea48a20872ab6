/*
 * Drives a popup slider whose computed result is shown as text. The slider and the up-down share
 * their limits, and a math expression is re-evaluated once a second from the live values of its
 * argument properties. Callers fill arguments, set expression, and then start CheckNode.
 * GetTwosComplement turns a raw register value into a signed decimal string for a given bit width.
 */
using CommonModule;
using Prism.Events;
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using TrackpadModule;

namespace TreeSettingsModule.PopUpSettings
{
    /// <summary>
    /// Interaction logic for PopUpSliderWithConversion.xaml
    /// </summary>
    public partial class PopUpSliderWithConversion : UserControl
    {
        public double MultiplicationValue { get; set; } = 1;
        public List<string> argumentnodes { get; set; } = new List<string>();
        /// <summary>
        /// Keys are used as argument names in expression. A null value is skipped on each refresh,
        /// which leaves that argument at its previous value.
        /// </summary>
        public Dictionary<string, PropertyModel?> arguments { get; set; } = new Dictionary<string, PropertyModel?>();
        /// <summary>
        /// This is the number of digits kept when CheckNode rounds the calculated result.
        /// </summary>
        public int DecimalPlaces { get; set; } = 2;
        public PopUpSliderWithConversion()
        {
            InitializeComponent();
        }
        public string DescriptionSlider
        {
            get { return Description.Text; }
            set { Description.Text = value; }
        }
        /// <summary>
        /// The setters update the slider and the up-down together so both controls share one range.
        /// The getters read the up-down's nullable limit, so they expect it to have a value.
        /// </summary>
        public int SliderMax
        {
            get { return TreeUpDown.Maximum.Value; }
            set
            {
                TreeSlider.Maximum = (double) value; TreeUpDown.Maximum = value;
            }
        }
        public int SliderMin
        {
            get { return TreeUpDown.Minimum.Value; }
            set {TreeSlider.Minimum = (double)value;TreeUpDown.Minimum = value; }
        }
        public string? Properties { get; set; }
        public string KeyToUpdate { get; set; }
        public string Unit { get; set; }
        public int AmountOfBits { get; set; }
        public bool DoTwosComplement { get; set; }
        public string? MultiplicationValueNode { get; set; }
        public string SettingNodePath { get; set; }
        public double PercentageDivideValue { get; set; }
        public double AddValue { get; set; }

        public bool UpdateOtherProperties { get; set; }

        #region CalcNode
        public org.mariuszgromada.math.mxparser.Expression? expression { get; set; }

        #endregion
        private void TreeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

        }
        private void TreeSlider_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The loop has no exit condition and sleeps one second between refreshes, so awaiting this
        /// task does not finish while it runs normally.
        /// </summary>
        public async Task CheckNode()
        {
            while (true)
            {
 
                await Task.Delay(1000);
                foreach (KeyValuePair<string, PropertyModel> entry in arguments)
                {

                    if (entry.Value != null)
                    {
                        // The property's TreeSlider value is cast to int, so 37.6 is passed to the
                        // expression as 37.
                        expression.setArgumentValue(entry.Key, (int)entry.Value.TreeSlider);
                    }

                }
                // Errors from calculating or writing FinalVal are swallowed so the refresh loop
                // keeps going. For example, a result of 12.3456 with DecimalPlaces 2 and Unit "V"
                // shows "12.35 V".
                try
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        FinalVal.Text = Math.Round(expression.calculate(), DecimalPlaces).ToString() + " " + Unit;
                    });
                }
                catch
                {
                }
            }
        }
        #region Calc Code
        /// <summary>
        /// Resolves a path relative to /IC/Modules/Tree and uses its parent's Address attribute to
        /// fetch the byte. Returns the first property named like the element, or null when none
        /// matches.
        /// </summary>
        public PropertyModel GetPropertyModelByNode(string node)
        {
            XmlNode nodeC = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + node);
            var props = ByteDictionary.GetByte(nodeC.ParentNode.Attributes["Address"].Value).Properties;
            foreach (var prop in props)
            {
                if (prop.Name == nodeC.Name)
                {
                    return prop;
                }
            }
            return null;
        }
      
     
        /// <summary>
        /// Expands the low 16 bits of value into bits ordered from least significant, keeps the
        /// lowest amountofbits of them, and treats the highest kept bit as the sign. For this to
        /// work, amountofbits must be between 1 and 16.
        /// </summary>
        public string GetTwosComplement(int value, int amountofbits)
        {
            var bitsLength = amountofbits;
            var bitArray = new System.Collections.BitArray(new byte[] { (byte)value, (byte)(value >> 8) });
            int[] array = bitArray.Cast<bool>().Select(bit => bit ? 1 : 0).ToArray();
            var array2 = array.Take(bitsLength).ToArray();
            if(array2[(bitsLength - 1)] == 1)
            {
                string sString = "";
                // Each kept bit is inverted from most to least significant and appended to a
                // binary string, then 1 is added and the result is negated. For example, value 240
                // with 8 bits: 11110000 inverts to 00001111 = 15, adding 1 gives 16, and the
                // method returns "-16".
                for (int i = bitsLength - 1; i >= 0; i--)
                {
                    if (array2[i] == 0)
                    {
                        array2[i] = 1;
                    }
                    else if (array2[i] == 1)
                    {
                        array2[i] = 0;
                    }
                    sString = sString + array2[i];
                }
                int sn = Convert.ToInt32(sString, 2);

                int sb = Convert.ToInt32("1", 2);

                int result = Convert.ToInt32(Convert.ToString(sn + sb, 2), 2) * -1;
                return (result).ToString();
            }
            else
            {
                // When the sign bit is clear, value is returned unchanged, including any bits
                // above amountofbits.
                return value.ToString();
            }
        }
        #endregion
    }
}
