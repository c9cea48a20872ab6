/*
 * Builds the slider panel from the Modules/Slider element the first time the control loads, using
 * the shared SliderModel as data context. For each element child it creates a CustomSlider and
 * derives its range from attributes or an Index-based default. It binds the slider's Maximum,
 * Minimum and Value to the entries at the same index in the model's collections. Sliders are
 * placed in SliderGrid as columns or rows according to StackOrientation.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using CommonModule;
using static CommonModule.CommonFunctions;
using CommonModule.XMLErrorMessages;

namespace SliderModule
{
    /// <summary>
    /// Interaction logic for SliderView.xaml
    /// </summary>
    public partial class SliderView : UserControl
    {
        XmlNode SlidersNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Slider");

        

        /// <summary>
        /// WPF can raise Loaded again when the control re-enters the visual tree; this flag stops
        /// sliders and models from being built a second time.
        /// </summary>
        bool UserControlLoaded = false;

        public SliderView()
        {
            InitializeComponent();

            
            this.DataContext = SliderModel.sliderModel;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!UserControlLoaded)
            {


                SliderModel.sliderModel.SetupSliderModels();


                // Counts processed slider elements and serves as both the collection index in
                // binding paths and the grid column or row.
                int AmountOfSliders = 0;

                // Each element child adds exactly one entry to each list, either in the try or in
                // the catch, so entry N always belongs to slider N.
                SliderModel.sliderModel.SliderMaximums = new ObservableCollection<int>();
                SliderModel.sliderModel.SliderMinimums = new ObservableCollection<int>();

                // The null-conditional covers both Value and ToUpper, so a missing Title yields
                // "SLIDERS".
                SliderModel.sliderModel.Title = SlidersNode.Attributes["Title"]?.Value.ToUpper()??"SLIDERS";
                if (SlidersNode.Attributes["Title"] == null)
                {
                    XMLValidator.AddMessage("INFO", "Slider", "'Title' attribute undefined, 'SLIDERS' will be used.");
                }

                
                if (SlidersNode.Attributes["StackOrientation"] == null)
                {
                    XMLValidator.AddMessage("WARNING", "Slider", "'StackOrientation' attribute undefined, 'Horizontal' will be used.");
                }

                foreach (XmlNode SliderNode in SlidersNode.ChildNodes)
                {
                    if (SliderNode.NodeType != XmlNodeType.Element) continue;


                    CustomSlider customSlider = new CustomSlider();


                    // The title text block is shown and filled only when this element has its own
                    // Title attribute.
                    if (SliderNode.Attributes["Title"]!=null)
                    {
                        customSlider.Title.Visibility = Visibility.Visible;
                        customSlider.Title.Text = SliderNode.Attributes["Title"].Value;
                    }


                    try
                    {
                        // Max is preferred over SliderMax, and Min over SliderMin. If both are
                        // missing, Parse gets null and throws; non-numeric text also throws. Min
                        // is parsed before either Add runs, so a failure leaves both lists
                        // untouched for the catch to fill.
                        int SliderMaximum = Int32.Parse(SliderNode.Attributes["Max"]?.Value??SliderNode.Attributes["SliderMax"]?.Value);
                        SliderModel.sliderModel.SliderMinimums.Add(Int32.Parse(SliderNode.Attributes["Min"]?.Value??SliderNode.Attributes["SliderMin"]?.Value));
                        SliderModel.sliderModel.SliderMaximums.Add(SliderMaximum);
                    }

                    catch
                    {
                        // The fallback replaces both bounds even when only one attribute failed.
                        // For example, Max="100" with Min="x" gives 0–255. An Index containing a
                        // hyphen gets 0–65535 instead.
                        if (SliderNode.Attributes["Index"]!=null)
                        {
                            if (SliderNode.Attributes["Index"].Value.Contains("-"))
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
                        else
                        {
                            SliderModel.sliderModel.SliderMaximums.Add(255);
                            SliderModel.sliderModel.SliderMinimums.Add(0);
                        }
                        
                    }





                    // Paths such as "SliderMaximums[2]" point at the entry just added for this
                    // slider.
                    BindData(SliderModel.sliderModel, customSlider.SliderControl, "SliderMaximums[" + AmountOfSliders + "]", Slider.MaximumProperty);
                    BindData(SliderModel.sliderModel, customSlider.SliderControl, "SliderMinimums[" + AmountOfSliders + "]", Slider.MinimumProperty);




                    // The comparison ignores case; a value other than horizontal or vertical
                    // leaves the slider's orientation unchanged.
                    if ((SliderNode.Attributes["Orientation"]?.Value.ToLower()??"horizontal") == "horizontal")
                    {
                        customSlider.SliderOrientation = Orientation.Horizontal;
                    }

                    if ((SliderNode.Attributes["Orientation"]?.Value.ToLower()??"horizontal") == "vertical")
                    {
                        customSlider.SliderOrientation = Orientation.Vertical;
                    }

                    if (SliderNode.Attributes["Orientation"]==null)
                    {
                        XMLValidator.AddMessage("WARNING", "Slider", "", SliderNode.Name, "'Orientation' attribute undefined, 'Horizontal' will be used.");
                    }

                    // A StackOrientation other than horizontal or vertical adds the slider to
                    // neither a column nor a row, so it is not shown. Its collection entries,
                    // bindings and counter increment still happen.
                    if ((SlidersNode.Attributes["StackOrientation"]?.Value.ToLower()??"horizontal") == "horizontal")
                    {
                        SliderGrid.ColumnDefinitions.Add(new ColumnDefinition());
                        SliderGrid.Children.Add(customSlider);
                        customSlider.SetValue(Grid.ColumnProperty, AmountOfSliders);


                    }

                    if ((SlidersNode.Attributes["StackOrientation"]?.Value.ToLower()??"horizontal") == "vertical")
                    {
                        SliderGrid.RowDefinitions.Add(new RowDefinition());
                        SliderGrid.Children.Add(customSlider);
                        customSlider.SetValue(Grid.RowProperty, AmountOfSliders);
                    }

                    

                    // Dt_Tick writes this slot; index N lines up with the Nth SingleSliderModel
                    // because both loops skip non-element children.
                    BindData(SliderModel.sliderModel, customSlider.SliderControl, "SliderDisplayValues[" + AmountOfSliders + "]", Slider.ValueProperty);

                    AmountOfSliders++;


                }

                UserControlLoaded = true;
            }

            
        }
    }
}
