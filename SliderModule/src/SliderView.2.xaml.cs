/*
 * Builds one CustomSlider for each element child of /IC/Modules/Slider the first time the control
 * loads, and binds each slider's maximum, minimum and value to the shared SliderModel's
 * collections by position. Limits come from the Max/SliderMax and Min/SliderMin attributes, with
 * defaults when these are missing or unparsable. Sliders are placed in columns or rows of
 * SliderGrid according to the parent node's StackOrientation. The value bindings point into
 * SliderDisplayValues, which SliderModel.StartSlider creates, so those indexed paths resolve only
 * once that collection holds enough slots.
 */
using CommonModule;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;

namespace SliderModule
{
    /// <summary>
    /// Interaction logic for SliderView.xaml
    /// </summary>
    public partial class SliderView : UserControl
    {
        /// <summary>
        /// Loaded can fire again when the control is re-added to the visual tree, and this flag
        /// keeps the sliders from being built twice.
        /// </summary>
        private bool UserControlLoaded = false;
        XmlNode SlidersNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Slider");

        public SliderView()
        {
            InitializeComponent();
            DataContext = SliderModel.sliderModel;
        }
        
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!UserControlLoaded)//if the UserControl has not been loaded yet
            {
                int _count = 0;
                // These collections are new on each build, so index i in both lists matches the
                // i-th element node.
                SliderModel.sliderModel.SliderMaximums = new System.Collections.ObjectModel.ObservableCollection<int>();
                SliderModel.sliderModel.SliderMinimums = new System.Collections.ObjectModel.ObservableCollection<int>();
                // A missing Title falls back to "SLIDERS", and a Title that is present is
                // upper-cased.
                SliderModel.sliderModel.Title = SlidersNode.Attributes["Title"]?.Value.ToUpper() ?? "SLIDERS";
                foreach (XmlNode node in SlidersNode.ChildNodes)
                {
                    if (node.NodeType != XmlNodeType.Element) continue;
                  
                    var _slider = new CustomSlider();
                    if (node.Attributes["Title"] != null)
                        {
                        _slider.Title.Visibility = Visibility.Visible;
                        _slider.Title.Text = node.Attributes["Title"].Value;
                    }
                    try
                    {
                        // If neither attribute exists, int.Parse receives null and throws, and a
                        // non-numeric value throws too; in both cases the catch supplies the
                        // defaults.
                        int _max = int.Parse(node.Attributes["Max"]?.Value ?? node.Attributes["SliderMax"]?.Value);
                        int _min = int.Parse(node.Attributes["Min"]?.Value ?? node.Attributes["SliderMin"]?.Value);
                        // Both values are parsed before either is added, so a parse failure leaves
                        // the two lists the same length.
                        SliderModel.sliderModel.SliderMaximums.Add(_max);
                        SliderModel.sliderModel.SliderMinimums.Add(_min);
                    }
                    catch
                    {
                        // An Index containing "-" gets the range 0 to 65535; any other Index, or
                        // none, gets 0 to 255.
                        if (node.Attributes["Index"]?.Value.Contains("-") == true)
                        {
                            SliderModel.sliderModel.SliderMaximums.Add(65535);
                            SliderModel.sliderModel.SliderMinimums.Add(0);
                        }
                        else
                        {
                            SliderModel.sliderModel.SliderMaximums.Add(255);
                            SliderModel.sliderModel.SliderMinimums.Add(0);
                        }
                    }
                        // A path such as "SliderMaximums[2]" binds to the item at this slider's
                        // position, which _count keeps in step with the lists.
                        CommonFunctions.BindData(SliderModel.sliderModel, _slider.SliderControl, "SliderMaximums[" + _count.ToString() + "]", RangeBase.MaximumProperty);
                        CommonFunctions.BindData(SliderModel.sliderModel, _slider.SliderControl, "SliderMinimums[" + _count.ToString() + "]", RangeBase.MinimumProperty);
                        // Any other or missing Orientation value leaves the slider's XAML default
                        // in place.
                        if (node.Attributes["Orientation"]?.Value.ToLower() == "horizontal")
                        {
                            _slider.SliderOrientation = System.Windows.Controls.Orientation.Horizontal;
                        }
                        if (node.Attributes["Orientation"]?.Value.ToLower() == "vertical")
                        {
                        _slider.SliderOrientation = System.Windows.Controls.Orientation.Vertical;
                        }
                    // Only a StackOrientation of "horizontal" or "vertical" adds the slider to
                    // SliderGrid; with any other value the slider is created and bound but never
                    // shown.
                    if (SlidersNode.Attributes["StackOrientation"]?.Value.ToLower() == "horizontal")
                    {
                        SliderGrid.ColumnDefinitions.Add(new ColumnDefinition());
                        
                        SliderGrid.Children.Add(_slider);
                        // The column index equals _count, so the third element's slider goes into
                        // column 2.
                        _slider.SetValue(Grid.ColumnProperty, _count);
                    }
                    if (SlidersNode.Attributes["StackOrientation"]?.Value.ToLower() == "vertical")
                    {
                        SliderGrid.RowDefinitions.Add(new RowDefinition());
                      
                        SliderGrid.Children.Add(_slider);
                        _slider.SetValue(Grid.RowProperty, _count);
                    }
                        // Binds Value to this position's display slot, which Dt_Tick overwrites
                        // with each decoded value.
                        CommonFunctions.BindData(SliderModel.sliderModel, _slider.SliderControl, "SliderDisplayValues[" + _count.ToString() + "]", RangeBase.ValueProperty);


                    _count++;
                }
                UserControlLoaded = true;
            }
        }
    }
}
