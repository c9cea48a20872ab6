using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using CommonModule;
using Prism.Events;

namespace EventsModule
{
    /// <summary>
    /// One row of indicators per event group; an indicator is lit while its event is active.
    /// </summary>
    public partial class EventsView : UserControl
    {
        EventsModel eventsModel;

        /// <summary>
        /// Each view creates its own model at the ModelCounter position, like ScopeView.
        /// </summary>
        public EventsView()
        {
            this.InitializeComponent();

            EventsModule1.EventsModels.Add(new EventsModel() { events_id = EventsModule1.ModelCounter });
            eventsModel = EventsModule1.EventsModels[EventsModule1.ModelCounter];
            eventsModel.SetupEventsModel();
            this.DataContext = eventsModel;
            EventsModule1.ModelCounter++;

            // The style buttons of the engineering settings publish this after changing the palette.
            EventAg.EventsEventAggregator.GetEvent<PubSubEvent>().Subscribe(CreateEventsView);
            CreateEventsView();
        }

        /// <summary>
        /// Builds the indicators in the palette's current colours (Color_1 titles, Color_4 lit
        /// events without a ColorRGB of their own).
        /// </summary>
        public void CreateEventsView()
        {
            EventsPanel.Children.Clear();
            Brush titleBrush = TryFindResource("Color_1") as Brush ?? Brushes.SteelBlue;
            Brush litBrush = TryFindResource("Color_4") as Brush ?? Brushes.DodgerBlue;

            foreach (EventGroupModel group in eventsModel.EventGroups)
            {
                EventsPanel.Children.Add(new TextBlock() { Text = group.Name, FontWeight = FontWeights.Bold, Foreground = Brushes.White, Background = titleBrush, Padding = new Thickness(4, 2, 4, 2) });

                WrapPanel eventsRow = new WrapPanel() { Margin = new Thickness(0, 2, 0, 6) };
                foreach (SingleEventModel singleEvent in group.Events)
                {
                    Style indicatorStyle = new Style(typeof(Border));
                    indicatorStyle.Setters.Add(new Setter(Border.BackgroundProperty, Brushes.LightGray));
                    DataTrigger lit = new DataTrigger() { Binding = new Binding("IsActive"), Value = true };
                    lit.Setters.Add(new Setter(Border.BackgroundProperty, singleEvent.ColorRGB != null ? CommonFunctions.GetSolidColorBrushFromRGB(singleEvent.ColorRGB) : litBrush));
                    indicatorStyle.Triggers.Add(lit);

                    TextBlock eventText = new TextBlock() { Margin = new Thickness(6, 3, 6, 3), HorizontalAlignment = HorizontalAlignment.Center };
                    eventText.SetBinding(TextBlock.TextProperty, new Binding("DisplayText"));

                    eventsRow.Children.Add(new Border()
                    {
                        DataContext = singleEvent,
                        Style = indicatorStyle,
                        CornerRadius = new CornerRadius(3),
                        Margin = new Thickness(2),
                        MinWidth = 60,
                        Child = eventText
                    });
                }
                EventsPanel.Children.Add(eventsRow);
            }
        }
    }
}
