/*
 * Shows a slider whose integer position is turned into a displayed value, which is also stored on
 * the bound PropertyModel as FinalValue. On load and on every change, the position can be fed into
 * an mxparser formula together with other sliders' positions, which are found by tree node path.
 * The result can then be read as a signed two's-complement number. It is then scaled by a factor,
 * by another slider or by a percentage divisor, and the unit is appended. Other sliders' models
 * are looked up through the current IC's XML tree and the byte dictionary. Controls listed in a
 * model's PropertiesToUpdate are refreshed by raising Loaded on them, which is how a multiplier
 * slider makes its dependent sliders recompute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BackEnd;
using CommonModule;
using TreeSettingsModule.PopUpSettings;
using TreeSettingsModule.Utilities;
using org.mariuszgromada.math.mxparser;
using Xceed.Wpf.Toolkit;
using MahApps.Metro.Controls;
using System.Windows.Shapes;

namespace TreeSettingsModule.UserControls
{
    public partial class TreeSliderWithConversion : UserControl
    {
        /// <summary>
        /// Set after the first Loaded run, so this control registers itself with the multiplier
        /// slider's model only once, even though other controls raise Loaded again later.
        /// </summary>
        private bool done;

        public TreeSliderWithConversion()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Factor applied to the value before AddValue is added; the default of 1 leaves the value
        /// unscaled.
        /// </summary>
        public double MultiplicationValue { get; set; } = 1;

        /// <summary>
        /// Maps each formula argument name to a tree node path; these paths are resolved into the
        /// arguments map, which holds the PropertyModel whose slider feeds that argument, or null
        /// when the path matched no property.
        /// </summary>
        public Dictionary<string, string> argumentnodes { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, PropertyModel> arguments { get; set; } = new Dictionary<string, PropertyModel>();
        /// <summary>
        /// Names of arguments whose slider positions are read as signed AmountOfBits-wide
        /// two's-complement numbers before they enter the formula.
        /// </summary>
        public List<string> signedarguments { get; set; } = new List<string>();

        public string DescriptionSlider
        {
            get => Description.Text;
            set => Description.Text = value;
        }

        /// <summary>
        /// Keeps the slider and the numeric up-down on the same range; the getter reads the
        /// up-down's nullable bound, so .Value throws if that bound was never set.
        /// </summary>
        public int SliderMax
        {
            get => TreeUpDown.Maximum.Value;
            set
            {
                TreeSlider.Maximum = value;
                TreeUpDown.Maximum = value;
            }
        }

        public int SliderMin
        {
            get => TreeUpDown.Minimum.Value;
            set
            {
                TreeSlider.Minimum = value;
                TreeUpDown.Minimum = value;
            }
        }

        /// <summary>
        /// When true, the computed value is reinterpreted as a signed AmountOfBits-wide number, so
        /// AmountOfBits must then be between 1 and 16.
        /// </summary>
        public bool DoTwosComplement { get; set; } = false;

        public string Unit { get; set; }

        public int AmountOfBits { get; set; } = 0;
        public int DecimalPlaces { get; set; } = 2;
        public string SettingNodePath { get; set; }

        /// <summary>
        /// Tree node path of another slider whose position multiplies the result; when it is set,
        /// it takes precedence over the percentage branches.
        /// </summary>
        public string MultiplicationValueNode { get; set; } = null;

        public string Conversion { get; set; }

        /// <summary>
        /// Zero means plain scaling, a positive value shows the value as a percentage of this
        /// divisor, and a negative value shows the raw value.
        /// </summary>
        public double PercentageDivideValue { get; set; } = 0.0;

        public double AddValue { get; set; } = 0.0;

        public bool UpdateOtherProperties { get; set; } = false;
        /// <summary>
        /// The formula's argument named value receives this slider's position, and its other
        /// arguments receive other sliders' positions.
        /// </summary>
        public Expression expression { get; set; } = null;

        public PropertyModel property { get; set; }

        private void TreeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            // property must be assigned before the first change event; dependents of this setting
            // are refreshed first, and an IQS7221CustomPopUpSettings dependent also gets its
            // RefreshEvent.
            if (property.UpdateOtherProperties == true)
            {
                foreach (UIElement i in property.PropertiesToUpdate)
                {
                    i.RaiseEvent(new RoutedEventArgs(LoadedEvent));
                    if (i.GetType() == typeof(IQS7221CustomPopUpSettings))
                    {
                        i.RaiseEvent(new RoutedEventArgs(IQS7221CustomPopUpSettings.RefreshEvent));
                    }
                }
            }
            // The cast truncates the slider position, so 12.7 becomes 12.
            double value = (int)TreeSlider.Value;
            if (expression != null)
            {
                // The argument map is rebuilt only when its size differs from the node map;
                // assigning through the indexer adds a missing key or replaces the existing model.
                if (argumentnodes.Count != arguments.Count)
                {
                    foreach (KeyValuePair<string, string> i in argumentnodes)
                    {
                        if (!argumentnodes.ContainsKey(i.Key))
                        {
                            arguments.Add(i.Key, GetPropertyModelByNode(i.Value));
                        }
                        else
                        {
                            arguments[i.Key] = GetPropertyModelByNode(i.Value);
                        }
                    }
                }
                expression.setArgumentValue("value", value);
                int x = 0;
                // Each resolved argument gets its slider position, converted to a signed number
                // when it is listed in signedarguments; an argument with a null model keeps
                // whatever value the expression already holds.
                for (int i = 0; i < arguments.Count; i++)
                {
                    if (arguments.Values.ToList()[i] != null)
                    {
                        expression.setArgumentValue(arguments.Keys.ToList()[i], arguments.Values.ToList()[i].TreeSlider);
                        if (signedarguments.Contains(arguments.Keys.ToList()[i]))
                        {
                            expression.setArgumentValue(arguments.Keys.ToList()[i], int.Parse(GetTwosComplement(System.Convert.ToInt32(arguments.Values.ToList()[i].TreeSlider), AmountOfBits)));
                        }
                        else
                        {
                            expression.setArgumentValue(arguments.Keys.ToList()[i], arguments.Values.ToList()[i].TreeSlider);
                        }
                    }
                    x += 1;
                }
                // The formula result is rounded to DecimalPlaces before any further conversion.
                value = Math.Round(expression.calculate(), DecimalPlaces);
            }
            if (DoTwosComplement == true)
            {
                value = int.Parse(GetTwosComplement(System.Convert.ToInt32(value), AmountOfBits));
            }

            // Example with a multiplier node: value 50, MultiplicationValue 0.1, the other slider
            // at 4 and AddValue 2 give 50*0.1*4+2 = 22 plus the unit; if the node resolves to no
            // model, the text is left unchanged.
            if (MultiplicationValueNode != null)
            {
                PropertyModel multiplicationmodel = GetPropertyModelByNode(MultiplicationValueNode);
                if (multiplicationmodel != null)
                {
                    double dividevalue = multiplicationmodel.TreeSlider;
                    FinalVal.Text = (Math.Round((value * MultiplicationValue * dividevalue + AddValue)) + " " + Unit);
                }
            }
            else if (PercentageDivideValue == 0)
            {
                FinalVal.Text = ((value * (MultiplicationValue) + AddValue) + " " + Unit);
            }
            else if (PercentageDivideValue > 0)
            {
                // AddValue is added before the percentage is taken: value 128, divisor 256 and
                // AddValue 0 give (0.5+0)*100 = 50, rounded up to a whole number.
                FinalVal.Text = (Math.Ceiling((((value / PercentageDivideValue) + AddValue) * 100)) + " " + Unit);
            }
            else
            {
                FinalVal.Text = (value + " " + Unit);
            }

            // Controls registered on this setting's own model are re-loaded so they recompute;
            // SettingNodePath must resolve to a model, or this throws.
            if (UpdateOtherProperties == true)
            {
                foreach (UIElement i in GetPropertyModelByNode(SettingNodePath).PropertiesToUpdate)
                {
                    i.RaiseEvent(new RoutedEventArgs(LoadedEvent));
                }
            }
            // FinalValue mirrors the shown text; the bare number is used only when FinalVal is
            // still empty, for example when the multiplier node resolved to nothing and the text
            // was never set.
            property.FinalValue = FinalVal.Text;
            if (property.FinalValue == "")
            {
                property.FinalValue = value.ToString();
            }
        }

        /// <summary>
        /// Reads the low amountofbits bits of value, at most 16, as a two's-complement number and
        /// returns it as a decimal string.
        /// </summary>
        public string GetTwosComplement(int value, int amountofbits)
        {
            // lower 16 bits of value to an array of ints (each bit is one entry)
            int[] boolArray = new System.Collections.BitArray(new[] { (byte)value, (byte)(value >> 8) })
                .Cast<bool>()
                .Select(bit => bit ? 1 : 0)
                .ToArray()
                .Take(amountofbits)
                .ToArray();
            // BitArray orders bits least significant first, so this index is the sign bit. For
            // example, with 8 bits and value 254, the bits 11111110 invert to 00000001, adding one
            // gives 2, and the method returns -2.
            if (boolArray[amountofbits-1] == 1)
            {
                StringBuilder sb = new StringBuilder();
                // Walking from the top bit down both inverts each bit and builds the binary string
                // most significant bit first.
                for (int i = amountofbits - 1; i >= 0; i--)
                {
                    if (boolArray[i] == 0)
                        boolArray[i] = 1;
                    else if (boolArray[i] == 1)
                        boolArray[i] = 0;

                    sb.Append(boolArray[i].ToString());

                }
                var number = sb.ToString();
                var n1 = System.Convert.ToInt32(number, 2);
                var n2 = System.Convert.ToInt32("01", 2);
                return (System.Convert.ToInt32(Convert.ToString((n1 + n2), 2), 2) * -1).ToString();
            }
            else
            {
                // With the sign bit clear, the input is returned unchanged, including any bits
                // above amountofbits.
                return value.ToString();
            }
        }
        /// <summary>
        /// Runs forever and recomputes the formula once a second from the argument sliders, through
        /// the same conversion as a slider change (signed reading, scaling, unit, FinalValue), so
        /// the display follows changes made elsewhere. Evaluation errors are ignored so the loop
        /// keeps going. This requires a non-null expression.
        /// </summary>
        public async Task CheckNode()
        {
            while (true)
            {
                await Task.Delay(1000);
                foreach (KeyValuePair<string, PropertyModel> model in arguments)
                {
                    if (model.Value != null)
                    {
                        expression.setArgumentValue(model.Key, model.Value.TreeSlider);
                    }
                }
                try
                {
                    // The handler touches WPF controls, so it has to run on the UI thread; it
                    // never reads its event args, so null is passed.
                    Application.Current.Dispatcher.Invoke(() => TreeSlider_ValueChanged(TreeSlider, null));
                }
                catch { }
            }
        }

        private void TreeSlider_Loaded(object sender, RoutedEventArgs e)
        {
            // Mirrors the change handler, but builds the argument map only when it is still empty
            // and gives unresolved arguments 0.
            double value = (int)TreeSlider.Value;
            if (expression != null)
            {
                expression.setArgumentValue("value", value);
                if (argumentnodes.Count > 0 && arguments.Count == 0)
                {
                    foreach (KeyValuePair<string, string> i in argumentnodes)
                    {
                        if (!argumentnodes.ContainsKey(i.Key))
                        {
                            arguments.Add(i.Key, GetPropertyModelByNode(i.Value));
                        }
                        else
                        {
                            arguments[i.Key] = GetPropertyModelByNode(i.Value);
                        }
                    }
                }
                foreach (KeyValuePair<string, PropertyModel> model in arguments)
                {
                    if (model.Value != null)
                    {
                        expression.setArgumentValue(model.Key, model.Value.TreeSlider);
                    }
                    else
                    {
                        expression.setArgumentValue(model.Key, 0);
                    }
                }
                value = Math.Round(expression.calculate(),DecimalPlaces);
            }
            if (DoTwosComplement == true)
            {
                value = int.Parse(GetTwosComplement(System.Convert.ToInt32(value), AmountOfBits));
            }
            if (MultiplicationValueNode != null)
            {
                PropertyModel p = GetPropertyModelByNode(MultiplicationValueNode);
                if (p != null)
                {
                    double i = p.TreeSlider;
                    // On the first load, the sender is added to the multiplier model's dependents,
                    // so moving the multiplier slider raises Loaded here and recomputes this
                    // display.
                    if (done == false)
                    {
                        p.UpdateOtherProperties = true;
                        p.PropertiesToUpdate.Add((UIElement)sender);
                    }

                    FinalVal.Text = (Math.Round((value * MultiplicationValue * i + (double)AddValue)) + " " + Unit);
                }
            }
            else if (PercentageDivideValue == 0.0)
            {
                FinalVal.Text = ((value * MultiplicationValue + AddValue) + " " + Unit);
            }
            else if (PercentageDivideValue > 0)
            {
                FinalVal.Text = (Math.Ceiling((((value / PercentageDivideValue) + AddValue) * 100)) + " " + Unit);
            }
            else
            {
                FinalVal.Text = (value + " " + Unit);
            }
            if (UpdateOtherProperties == true)
            {
                foreach (UIElement i in GetPropertyModelByNode(SettingNodePath).PropertiesToUpdate)
                {
                    i.RaiseEvent(new RoutedEventArgs(LoadedEvent));
                }
            }
            done = true;
            property.FinalValue = FinalVal.Text;
            if (property.FinalValue == "")
            {
                property.FinalValue = value.ToString();
            }
        }

        public PropertyModel GetPropertyModelByNode(string node)
        {
            // Looks the node up under /IC/Modules/Tree in the current IC document; the node must
            // exist and its parent must carry an Address attribute, otherwise this throws.
            System.Xml.XmlNode xnode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + node);
            // The parent's address selects a byte, and the first property of that byte whose name
            // equals the element name is returned; the result is null when none matches.
            foreach (PropertyModel j in ByteDictionary.GetByte(xnode.ParentNode.Attributes["Address"].Value).Properties)
            {
                if (j.Name == xnode.Name)
                {
                    return j;
                }
            }
            return null;
        }

        public void BindData(object Source, Control control, string propToBind, System.Windows.DependencyProperty propToBindTo)
        {

            // Binds the dependency property on the control to the propToBind path of Source.
            Binding binding = new System.Windows.Data.Binding(propToBind)
            {
                Source = Source,
                Path = new System.Windows.PropertyPath(propToBind, Array.Empty<object>())
            };
            control.SetBinding(propToBindTo, binding);
        }
    }
}
