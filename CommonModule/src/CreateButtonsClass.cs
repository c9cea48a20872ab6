/*
 * Raises a payload-free Prism PubSubEvent; any button creation is left to its subscribers.
 */
using CommonModule.Event;

namespace CommonModule
{
    public class CreateButtonsClass
    {
       
        public static void GenerateButtons()
        {
            EventAg.ButtonsEventAggregator.GetEvent<Prism.Events.PubSubEvent>().Publish();
        }
    }
}
