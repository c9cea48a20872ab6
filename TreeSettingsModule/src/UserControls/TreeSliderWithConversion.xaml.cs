/*
 * Shows a tree setting as a slider with a computed display value, alongside two simpler controls.
 * TreeSliderWithConversion turns the whole-number slider value into text in several steps: an
 * optional mXparser expression whose other arguments are read from other properties, then an
 * optional two's complement step, then scaling, offset or percentage. It stores that text in the
 * property model's FinalValue. Value changes raise Loaded on dependent elements so they recompute,
 * and on load the slider registers itself with the property that supplies its multiplier.
 * TreeSliderWithoutConversion stores the raw slider value, and TreeUpDown wraps an integer up-down
 * with a description.
 */
using CommonModule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using TreeSettingsModule.PopUpSettings;
using System.Xml;
using org.mariuszgromada.math.mxparser;

#pragma warning disable CS8618, CS8625, CS8602, CS8604
namespace TreeSettingsModule.UserControls
{
    public partial class TreeSliderWithConversion : UserControl
    {

        /// <summary>
        /// Scale applied to the computed value in the multiplier and plain display branches; 1
        /// leaves the value unchanged.
        /// </summary>
        public double MultiplicationValue { get; set; } = 1;

        /// <summary>
        /// Maps an expression argument name to a setting path; these paths are resolved into
        /// arguments when first needed.
        /// </summary>
        public Dictionary<string, string> argumentnodes { get; set; } = new Dictionary<string, string>();

        public Dictionary<string, PropertyModel> arguments { get; set; } = new Dictionary<string, PropertyModel>();
        /// <summary>
        /// Argument names whose source values are converted to two's complement of AmountOfBits
        /// before being passed to the expression.
        /// </summary>
        public List<string> signedarguments { get; set; } = new List<string>();

        /// <summary>
        /// Number of decimal places the expression result is rounded to.
        /// </summary>
        public int DecimalPlaces { get; set; } = 2;

        public TreeSliderWithConversion()
        {
            InitializeComponent();
        }

        public string DescriptionSlider
        {
            get { return Description.Text; }
            set { Description.Text = value; }
        }

        /// <summary>
        /// Keeps the slider and the up-down on the same range; the getter reads the up-down's
        /// range.
        /// </summary>
        public int SliderMax
        {
            get { return (int)TreeUpDown.Maximum; }
            set
            {
                TreeSlider.Maximum = value;
                TreeUpDown.Maximum = value;
            }
        }

        public int SliderMin
        {
            get { return (int)TreeUpDown.Minimum; }
            set {
                TreeSlider.Minimum = value;
                TreeUpDown.Minimum = value;
            }
        }

        public bool DoTwosComplement { get; set; }
        public string Unit { get; set; }

        public int AmountOfBits { get; set; }

        public string SettingNodePath { get; set; }

        public string MultiplicationValueNode { get; set; }

        public string Conversion { get; set; }

        /// <summary>
        /// 0 selects the plain scale-and-offset display, a positive value selects a percentage, and
        /// a negative value shows the raw number.
        /// </summary>
        public double PercentageDivideValue { get; set; }

        public double AddValue { get; set; }

        public bool UpdateOtherProperties { get; set; }


        public Expression expression { get; set; }
        public PropertyModel property { get; set; }

        /// <summary>
        /// Set after the first Loaded run so the slider registers with the multiplier property only
        /// once, even when Loaded is raised again.
        /// </summary>
        bool done = false;

        private void TreeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double multiplier, final;

            // Raising Loaded on each dependent element reruns its load handler, so it recomputes
            // from this property's new value; the IQS7221 pop-up also gets its own refresh event.
            if (property.UpdateOtherProperties)
            {
                foreach (var iu in property.PropertiesToUpdate)
                {
                    iu.RaiseEvent(new RoutedEventArgs(UserControl.LoadedEvent));
                    if (iu.GetType() == typeof(IQS7221CustomPopUpSettings))
                    {
                        iu.RaiseEvent(new RoutedEventArgs(IQS7221CustomPopUpSettings.RefreshEvent));
                    }
                }
            }

            // The cast truncates toward zero, so 12.7 becomes 12.
            final = (int)TreeSlider.Value;

            if (expression != null)
            {
                // Argument models are resolved again whenever the counts differ; indexer
                // assignment adds a missing key or replaces an existing one.
                if (argumentnodes.Count != arguments.Count)
                {
                    foreach (var argumentnode in argumentnodes)
                    {
                        if (!argumentnodes.ContainsKey(argumentnode.Key))
                        {
                            arguments.Add(argumentnode.Key, GetPropertyModelByNode(argumentnode.Value));
                        }
                        else
                        {
                            arguments[argumentnode.Key] = GetPropertyModelByNode(argumentnode.Value);
                        }

                    }
                }

                // The slider value is always passed as the argument named value.
                expression.setArgumentValue("value", final);

                for (int z = 0; z < arguments.Count; z++)
                {

                    // Null argument models are skipped, so the expression keeps whatever value
                    // that argument already had.
                    if (arguments.Values.ToList()[z] != null)
                    {
                        
                        expression.setArgumentValue(arguments.Keys.ToList()[z], arguments.Values.ToList()[z].TreeSlider);
                        // Signed arguments go through CommonFunctions.GetTwosComplement with this
                        // control's AmountOfBits, and the returned string is parsed back to an
                        // int.
                        if (signedarguments.Contains(arguments.Keys.ToList()[z]))
                        {
                            expression.setArgumentValue(arguments.Keys.ToList()[z], int.Parse(CommonFunctions.GetTwosComplement(arguments.Values.ToList()[z].TreeSlider, AmountOfBits)));
                        }
                        else
                        {
                            expression.setArgumentValue(arguments.Keys.ToList()[z], arguments.Values.ToList()[z].TreeSlider);
                        }
                    }
                }

                // Example: for the expression value/4 with DecimalPlaces 2, a slider at 10 gives
                // 2.5.
                final = Math.Round(expression.calculate(), DecimalPlaces);
            }

            if (DoTwosComplement)
            {
                // The value is passed as an int, so any fraction from the expression is dropped
                // before the conversion.
                final = int.Parse(CommonFunctions.GetTwosComplement((int)final, AmountOfBits));
            }

            if (MultiplicationValueNode != null)
            {
                var multiplierProperty = GetPropertyModelByNode(MultiplicationValueNode);
                if (multiplierProperty != null)
                {
                    multiplier = multiplierProperty.TreeSlider;
                    // Example: final 10, MultiplicationValue 0.5, multiplier 3 and AddValue 1 give
                    // Math.Round(16) = 16. Math.Round rounds halves to even, so 2.5 shows as 2. If
                    // the multiplier property is not found, FinalVal keeps its previous text.
                    FinalVal.Text = Math.Round(final * MultiplicationValue * multiplier + AddValue).ToString() + " " + Unit;
                }
            }
            else
            {
                if (PercentageDivideValue == 0)
                {
                    // This branch does no rounding, so scaling can show many digits.
                    FinalVal.Text = (final * MultiplicationValue + AddValue).ToString() + " " + Unit;
                }
                else
                {
                    if(PercentageDivideValue > 0)
                    {
                        // Example: final 50, PercentageDivideValue 200 and AddValue 0 give
                        // ceiling(0.25 * 100) = 25.
                        FinalVal.Text = Math.Ceiling((final / PercentageDivideValue + AddValue) * 100).ToString() + " " + Unit;
                    }
                    else
                    {
                        FinalVal.Text = final.ToString() + " " + Unit;
                    }
                }
            }

            // This is the control's own flag, not the model's flag checked at the top; the
            // dependents are taken from the model at SettingNodePath.
            if (UpdateOtherProperties)
            {
                foreach (var iu in GetPropertyModelByNode(SettingNodePath).PropertiesToUpdate)
                {
                    iu.RaiseEvent(new RoutedEventArgs(UserControl.LoadedEvent));
                }
            }

            property.FinalValue = FinalVal.Text;
            // Every branch that writes FinalVal appends a space and the unit. This fallback
            // therefore applies only when no branch wrote FinalVal and it is still empty.
            if (property.FinalValue == "") { property.FinalValue = final.ToString(); }
        }

        /// <summary>
        /// Computes the same display text as TreeSlider_ValueChanged, either when the control loads
        /// or when another control raises Loaded. Argument models are resolved only while none are
        /// stored, and unresolved ones count as 0. Signed arguments get no two's complement step
        /// here.
        /// </summary>
        private void TreeSlider_Loaded(object sender, RoutedEventArgs e)
        {
            double multiplier, final;

            final = (int)TreeSlider.Value;

            if (expression != null)
            {
                expression.setArgumentValue("value", final);
                if (argumentnodes.Count > 0 && arguments.Count == 0)
                {
                    foreach (var argumentnode in argumentnodes)
                    {
                        if (!argumentnodes.ContainsKey(argumentnode.Key))
                        {
                            arguments.Add(argumentnode.Key, GetPropertyModelByNode(argumentnode.Value));
                        }
                        else
                        {
                            arguments[argumentnode.Key] = GetPropertyModelByNode(argumentnode.Value);
                        }
                    }
                }

                foreach (var item in this.arguments)
                {
                    if (item.Value != null)
                    {
                        
                        expression.setArgumentValue(item.Key, item.Value.TreeSlider);
                    }
                    else { expression.setArgumentValue(item.Key, 0); }
                }

                final = Math.Round(expression.calculate(), DecimalPlaces);
            }

            if (DoTwosComplement)
            {
                final = int.Parse(CommonFunctions.GetTwosComplement((int)final, AmountOfBits));
            }

            if (MultiplicationValueNode != null)
            {
                var multiplierProperty = GetPropertyModelByNode(MultiplicationValueNode);

                if (multiplierProperty != null)
                {
                    multiplier = multiplierProperty.TreeSlider;


                    if (!done)
                    {
                        multiplierProperty.UpdateOtherProperties = true;
                        // Registers this slider with the multiplier property, so a change there
                        // raises Loaded here and refreshes the text. The handler must be attached
                        // to a Slider for this cast to work.
                        multiplierProperty.PropertiesToUpdate.Add((Slider)sender);
                    }
                    FinalVal.Text = Math.Round((final * MultiplicationValue) * multiplier + AddValue).ToString() + " " + Unit;
                }

            }
            else
            {
                if (PercentageDivideValue == 0)
                {
                    FinalVal.Text = (final * MultiplicationValue + AddValue).ToString() + " " + Unit;
                }
                else
                {
                    if(PercentageDivideValue > 0)
                    {
                        FinalVal.Text = Math.Ceiling((final / PercentageDivideValue + AddValue) * 100).ToString() + " " + Unit;
                    }
                    else
                    {
                        FinalVal.Text = final.ToString() + " " + Unit;
                    }
                    
                }
            }

            if (UpdateOtherProperties)
            {
                foreach (var item in GetPropertyModelByNode(SettingNodePath).PropertiesToUpdate)
                {
                        item.RaiseEvent(new RoutedEventArgs(UserControl.LoadedEvent));
                }
            }

            done = true;

            property.FinalValue = FinalVal.Text;
            if (property.FinalValue == "") { property.FinalValue = final.ToString(); }

        }

        /// <summary>
        /// Looks the setting up by path in the string cache, then by XML node in the node cache.
        /// Failing both, it searches the properties of the byte named by the parent node's Address
        /// attribute, matching by element name, and returns null when nothing matches.
        /// </summary>
        public PropertyModel GetPropertyModelByNode(string node)
        {


            // Check if the node is in cache
            if (ByteDictionary._propertyCache_string.TryGetValue(node, out PropertyModel cachedModel))
            {
                return cachedModel;
            }

            var doc = ICModel.CurrentIC.ICDocument;

            // Get the node from the ICDocument
            XmlNode settingsnode = doc.DocumentElement.SelectSingleNode("/IC/Modules/Tree/" + node);

            // Try to retrieve the PropertyModel from the cache
            if (ByteDictionary._propertyCache.TryGetValue(settingsnode, out PropertyModel cachedPropertyModel))
            {
                return cachedPropertyModel;
            }

            // Fall back on the ByteDictionary if the cache doesn't have the model
            var byte_ = ByteDictionary.GetByte(settingsnode.ParentNode.Attributes["Address"].Value);
            foreach (var item in byte_.Properties)
            {
                if (item.Name == settingsnode.Name)
                {
                    return item;
                }
            }

            // If not found in any list, return null
            return null;
        }

        /// <summary>
        /// Binds the given dependency property of the control to the named property path on Source.
        /// </summary>
        public void BindData(object Source, Control control, string propToBind, DependencyProperty propToBindTo)
        {
            var binding = new System.Windows.Data.Binding(propToBind)
            {
                Source = Source,
                Path = new PropertyPath(propToBind),
            };

            control.SetBinding(propToBindTo, binding);
        }
    }


    public partial class TreeSliderWithoutConversion : UserControl
    {
        bool done = false;

        public TreeSliderWithoutConversion()
        {
            InitializeComponent();
        }

        public PropertyModel property { get; set; }

        public int SliderMax
        {
            get { return (int)TreeUpDown.Maximum; }
            set
            {
                TreeSlider.Maximum = value;
                TreeUpDown.Maximum = value;
            }
        }

        public int SliderMin
        {
            get { return (int)TreeUpDown.Minimum; }
            set
            {
                TreeSlider.Minimum = value;
                TreeUpDown.Minimum = value;
            }
        }


        /// <summary>
        /// Raises Loaded on dependent elements so they recompute, then stores the raw slider value
        /// as text in FinalValue.
        /// </summary>
        private void TreeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (property.UpdateOtherProperties)
            {
                foreach (var iu in property.PropertiesToUpdate)
                {
                    iu.RaiseEvent(new RoutedEventArgs(UserControl.LoadedEvent));

                }
            }
            property.FinalValue = TreeSlider.Value.ToString();
        }

        private void TreeSlider_Loaded(object sender, RoutedEventArgs e)
        {

            // FinalValue is set from the slider only on the first load; after that,
            // TreeSlider_ValueChanged keeps it current.
            if (!done)
            {
                property.FinalValue = TreeSlider.Value.ToString();
                done = true;
            }

        }
    }

    public partial class TreeUpDown : UserControl
    {
        public TreeUpDown()
        {
            InitializeComponent();
        }

        public string DescriptionUpDown
        {
            get { return Description.Text; }
            set { Description.Text = value; }
        }

        public int Max
        {
            get { return TreeUpDownInt.Maximum.Value; }
            set
            {
                TreeUpDownInt.Maximum = value;
            }
        }

    }
}
