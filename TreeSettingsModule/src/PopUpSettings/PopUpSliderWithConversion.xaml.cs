using CommonModule;
using org.mariuszgromada.math.mxparser;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml;

namespace TreeSettingsModule.PopUpSettings
{
    /// <summary>
    /// Interaction logic for PopUpSliderWithConversion.xaml
    /// </summary>
    public partial class PopUpSliderWithConversion : System.Windows.Controls.UserControl
    {
        public PopUpSliderWithConversion()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Passes straight through to the Description text block, so this property holds no state
        /// of its own.
        /// </summary>
        public string DescriptionSlider
        {
            get { return Description.Text; }
            set { Description.Text = value; }
        }
        /// <summary>
        /// Sets the slider and the number box together so both keep the same range. The getter
        /// reads the number box and casts its value to int.
        /// </summary>
        public int SliderMax
        {
            get { return (int)TreeUpDown.Maximum; }
            set { TreeSlider.Maximum = value; TreeUpDown.Maximum = value; }
        }

        public int SliderMin
        {
            get { return (int)TreeUpDown.Minimum; }
            set { TreeSlider.Minimum = value; TreeUpDown.Minimum = value; }
        }

        public string Properties { get; set; }

        public string KeyToUpdate { get; set; }

        public string Unit { get; set; }

        public int AmountOfBits { get; set; }

        public bool DoTwosComplement { get; set; }

        public string MultiplicationValueNode { get; set; }

        /// <summary>
        /// Starts at 1, which is the neutral factor for multiplication.
        /// </summary>
        public double MultiplicationValue { get; set; } = 1;


        public string SettingNodePath
        {
            get; set;
        }

        /// <summary>
        /// We divided the value from the screen with this one and multiply it with the trackpad height
        /// </summary>
        public double PercentageDivideValue
        {
            get; set;
        } = 0;

        /// <summary> 
        /// Whenever calculation require a specific axis to be added in respect of height
        /// </summary>
        public double AddValue
        {
            get; set;
        } = 0;

        /// <summary>
        /// Whenever this connects to an converted setting but also to a not conected3 setting
        /// In this case it is for x and y_linearity
        /// </summary>
        public bool UpdateOtherProperties
        {
            get; set;
        }

        /// <summary>
        /// The amount of decimal place for mV conversion
        /// </summary>
        public int DecimalPlaces
        {
            // Starts at two decimal places unless the caller sets another count.
            get; set;
        } = 2;

        /// <summary>
        /// The Xml Node list of arguments that is required for calculation 
        /// </summary>
        public List<string> argumentnodes { get; set; } = new List<string>();

        /// <summary>
        /// The arguments list of property Models that is needed for calculation 
        /// </summary>
        public Dictionary<string, PropertyModel> arguments { get; set; } = new Dictionary<string, PropertyModel>();

        /// <summary>
        /// Shared by every instance of this control.
        /// </summary>
        private bool done;



        /// <summary>
        /// The expression class that contains the calculation equation from the xml
        /// </summary>
        public org.mariuszgromada.math.mxparser.Expression expression { get; set; }


    }
}
