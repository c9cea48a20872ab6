/*
 * Gives the whole application one shared set of Prism event aggregators and thin static wrappers
 * that publish on them, so modules can signal each other without holding references to one
 * another. A caller invokes a wrapper such as StartStreaming or PublishMessage. The wrapper asks
 * the matching static aggregator in EventAg for an event type and publishes it, and the handlers
 * subscribed to that aggregator and event type then run. Most wrappers publish a payload-free
 * PubSubEvent, while the message, EEPROM-status, event-log and visibility wrappers build and send
 * a typed payload. Nothing is returned, and the aggregators themselves are the only state shared
 * between calls.
 */
using Prism.Events;
using System.Windows;
using System.Windows.Media;

namespace CommonModule
{
    /// <summary>
    /// Each field is a separate aggregator, and events published on one never reach subscribers of
    /// another. A subscriber must take the same field and the same payload type the publisher uses,
    /// because Prism keys events by type within an aggregator.
    /// </summary>
    public class EventAg
    {
        /// <summary>
        /// Every aggregator is created when EventAg is first used, and nothing shown here disposes
        /// or replaces one. The fields are static and not readonly, so every module sees the same
        /// instances. Assigning a new aggregator to a field would leave earlier subscribers on the
        /// old instance, where they would no longer receive anything published through that field.
        /// </summary>
        public static IEventAggregator TreeEventAggregator = new EventAggregator();
        public static IEventAggregator PopUpEventAggregator = new EventAggregator();
        public static IEventAggregator LookUpPopUpEventAggregator = new EventAggregator();
        public static IEventAggregator DrawKeyboardEventAggregator = new EventAggregator();
        public static IEventAggregator EventsEventAggregator = new EventAggregator();
        public static IEventAggregator ButtonsEventAggregator = new EventAggregator();
        public static IEventAggregator CheckButtonsEventAggregator = new EventAggregator();
        public static IEventAggregator ScopeEventAggregator = new EventAggregator();
        /// <summary>
        /// Carries PubSubEvent&lt;Message&gt; from MessageClass.PublishMessage, and a subscriber
        /// needs that exact generic type to receive the messages.
        /// </summary>
        public static IEventAggregator MessagesAggregator = new EventAggregator();
        /// <summary>
        /// Carries PubSubEvent&lt;EEPROMStatus&gt; from EEPROMStatusClass.PublishStatus, not the
        /// payload-free import, read or refresh events, which have aggregators of their own.
        /// </summary>
        public static IEventAggregator EEPROMAggregator = new EventAggregator();
        public static IEventAggregator StopGUIAggregator = new EventAggregator();
        public static IEventAggregator ClearResetAggregator = new EventAggregator();
        /// <summary>
        /// Set and clear for reset are split over two aggregators, so a view that reacts to both
        /// must subscribe on each one separately.
        /// </summary>
        public static IEventAggregator SetResetAggregator = new EventAggregator();
        public static IEventAggregator SetLPAggregator = new EventAggregator();
        public static IEventAggregator ClearLPAggregator = new EventAggregator();
        public static IEventAggregator StartStreamingAggregator = new EventAggregator();
        /// <summary>
        /// Restart has its own aggregator, so handlers subscribed on StartStreamingAggregator are
        /// not run by ReStartStreaming, and the reverse.
        /// </summary>
        public static IEventAggregator ReStartStreamingAggregator = new EventAggregator();
        public static IEventAggregator ReadButtonPressAggregator = new EventAggregator();
        public static IEventAggregator WriteButtonPressAggregator = new EventAggregator();
        public static IEventAggregator ClickAckResetEventAggregator = new EventAggregator();
        public static IEventAggregator ClickReconfigureDeviceEventAggregator = new EventAggregator();
        public static IEventAggregator ClickATIAllEventAggregator = new EventAggregator();
        public static IEventAggregator CreateGUIEventAggregator = new EventAggregator();
        public static IEventAggregator CreateGUISelectionEventAggregator = new EventAggregator();
        public static IEventAggregator AddVariableStreamingAggregator = new EventAggregator();
        public static IEventAggregator CheckCommsForceBitAggregator = new EventAggregator();
        public static IEventAggregator EnterEventModeAggregator = new EventAggregator();
        public static IEventAggregator ExitEventModeAggregator = new EventAggregator();
        public static IEventAggregator DrawRxTxMappingEventAggregator = new EventAggregator();
        public static IEventAggregator DrawTPInputGridEventAggregator = new EventAggregator();
        public static IEventAggregator DrawTPEventAggregator = new EventAggregator();
        /// <summary>
        /// Carries PubSubEvent&lt;EventLogEntry&gt; from EventLogEntryClass.PublishEventLogEntry.
        /// </summary>
        public static IEventAggregator EventLogEntriesAggregator = new EventAggregator();
        public static IEventAggregator LookUpReadBackEventAggregator = new EventAggregator();
        public static IEventAggregator UpdateTrackpadLoggingEventAggregator = new EventAggregator();
        public static IEventAggregator StartEventLoggingEventAggregator = new EventAggregator();
        public static IEventAggregator ToggleEngineeringSettingsEventAggregator = new EventAggregator();
        public static IEventAggregator ReadStreamingDataEventAggregator = new EventAggregator();
        public static IEventAggregator ReadStreamingDataButtonVisibilityEventAggregator = new EventAggregator();
        public static IEventAggregator ImportFromEEPROMEventAggregator = new EventAggregator();
        public static IEventAggregator ReadFromEEPROMEventAggregator = new EventAggregator();
        public static IEventAggregator RefreshLiveValuesForEEPROMEventAggregator = new EventAggregator();
    }

    /// <summary>
    /// These wrappers publish payload-free events. Subscribers get no data and must read any state
    /// they need elsewhere.
    /// </summary>
    public class UpdateTrackpadLoggingClass
    {
        /// <summary>
        /// Publishing with no subscribers does nothing and raises no error, so calling this before
        /// any view has subscribed is harmless and simply has no effect.
        /// </summary>
        public static void UpdateTrackpadLogging()
        {
            // With Prism's default subscription option, handlers run on the caller's thread before
            // Publish returns.
            EventAg.UpdateTrackpadLoggingEventAggregator.GetEvent<PubSubEvent>().Publish();    
        }
    }
    public class StartEventLoggingClass
    {
        public static void StartEventLogging()
        {
            EventAg.StartEventLoggingEventAggregator.GetEvent<PubSubEvent>().Publish();    
        }
    }
    public class AddVariableStreamingClass
    {
        public static void AddVariableStreaming()
        {
            EventAg.AddVariableStreamingAggregator.GetEvent<PubSubEvent>().Publish();    
        }
    }
    public class CheckCommsForceBitClass
    {
        public static void CheckCommsForceBit()
        {
            EventAg.CheckCommsForceBitAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    /// <summary>
    /// Enter and exit use different aggregators, so a handler for one never sees the other.
    /// </summary>
    public class EnterExitEventModeClass
    {
        public static void EnterEventMode()
        {
            EventAg.EnterEventModeAggregator.GetEvent<PubSubEvent>().Publish();
        }
        public static void ExitEventMode()
        {
            EventAg.ExitEventModeAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class CreateGUIClass
    {
        public static void CreateGUI()
        {
            EventAg.CreateGUIEventAggregator.GetEvent<PubSubEvent>().Publish();    
        }
    }
    public class CreateGUISelectionClass
    {
        public static void CreateGUISelection()
        {
            // CreateGUISelection publishes on its own aggregator, so handlers subscribed for
            // CreateGUI are not run by this call.
            EventAg.CreateGUISelectionEventAggregator.GetEvent<PubSubEvent>().Publish();    
        }
    }
    public class DrawKeyboardClass
    {
        public static void DrawKeyboard()
        {
            EventAg.DrawKeyboardEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class CreateTreeEventClass
    {
        public static void GenerateTree()
        {
            // GenerateTree publishes on TreeEventAggregator, and the class and method names differ
            // from the field name, so trace subscribers by the field.
            EventAg.TreeEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    /// <summary>
    /// Pop-up generation, look-up updates and read-back updates go through three separate
    /// aggregators, and each needs its own subscription.
    /// </summary>
    public class CreatePopUpEventClass
    {
        public static void GeneratePopUp()
        {
            EventAg.PopUpEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
        public static void UpdateLookUps()
        {
            EventAg.LookUpPopUpEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
        public static void UpdateLookUpsAfterRead()
        {
            EventAg.LookUpReadBackEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class CreateEventsClass
    {
        public static void GenerateEvents()
        {
            EventAg.EventsEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class ButtonsClass
    {
        public static void GenerateButtons()
        {
            EventAg.ButtonsEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
        /// <summary>
        /// Uses CheckButtonsEventAggregator rather than ButtonsEventAggregator, so handlers
        /// subscribed for GenerateButtons are not run by this call, and the reverse.
        /// </summary>
        public static void CheckToggleButtonStatus()
        {
            EventAg.CheckButtonsEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
        public static void ClickAckResetButton()
        {
            EventAg.ClickAckResetEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
        public static void ClickReconfigureDeviceButton()
        {
            EventAg.ClickReconfigureDeviceEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
        public static void ClickATIAllButton()
        {
            EventAg.ClickATIAllEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class StartUpdatingScopeClass
    {
        public static void StartUpdatingScope()
        {
            EventAg.ScopeEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class StopGUIClass
    {
        public static void StopGUI()
        {
            EventAg.StopGUIAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class ClearResetClass
    {
        public static void ClearReset()
        {
            EventAg.ClearResetAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class SetResetClass
    {
        public static void SetReset()
        {
            EventAg.SetResetAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class ClearLPClass
    {
        public static void ClearLP()
        {
            // ClearLP and SetLP, like ClearReset and SetReset, publish on separate aggregators
            // with no payload. A handler can only tell which of the pair fired by being subscribed
            // to just one of them.
            EventAg.ClearLPAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class SetLPClass
    {
        public static void SetLP()
        {
            EventAg.SetLPAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class StartStreamingClass
    {
        public static void StartStreaming()
        {
            EventAg.StartStreamingAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class DrawTPClass
    {
        public static void DrawTrackpad()
        {
            // DrawTrackpad, DrawRxTx and DrawTPInputGrid each use their own aggregator, so a view
            // that redraws on all three needs three subscriptions.
            EventAg.DrawTPEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class DrawRXTXClass
    {
        public static void DrawRxTx()
        {
            EventAg.DrawRxTxMappingEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class DrawTPInputGridClass
    {
        public static void DrawTPInputGrid()
        {
            EventAg.DrawTPInputGridEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class ReStartStreamingClass
    {
        public static void ReStartStreaming()
        {
            EventAg.ReStartStreamingAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class ReadButtonPress
    {
        public static void ExecuteRead()
        {
            // The read button goes out on ReadButtonPressAggregator, which is distinct from
            // ReadFromEEPROMEventAggregator and ReadStreamingDataEventAggregator, so each read
            // path has its own subscribers.
            EventAg.ReadButtonPressAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class WriteButtonPress
    {
        public static void ExecuteWrite()
        {
            EventAg.WriteButtonPressAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class ToggleEngineeringSettingsClass
    {
        public static void ToggleEngineeringSettings()
        {
            EventAg.ToggleEngineeringSettingsEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class ReadStreamingDataClass
    {
        public static void ReadStreamingData()
        {
            EventAg.ReadStreamingDataEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
        /// <summary>
        /// This uses ReadStreamingDataEventAggregator, where PubSubEvent&lt;Visibility&gt; is a
        /// different event from the payload-free one. Subscribers must request the Visibility-typed
        /// event from that same aggregator to receive it.
        /// </summary>
        public static void ReadStreamingDataButtonVisibility(Visibility visibility)
        {
            // Visibility is an enum, so the value is copied into the publish. It can be Visible,
            // Hidden or Collapsed, and subscribers receive whichever the caller passed.
            EventAg.ReadStreamingDataEventAggregator.GetEvent<PubSubEvent<Visibility>>().Publish(visibility);
        }
    }
    public class ImportFromEEPROMClass
    {
        public static void ImportFromEEPROM()
        {
            // Import, read and refresh for EEPROM use three distinct aggregators, none of them
            // EEPROMAggregator, so status subscribers on EEPROMAggregator are not run by these
            // calls.
            EventAg.ImportFromEEPROMEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class ReadFromEEPROMClass
    {
        public static void ReadFromEEPROM()
        {
            EventAg.ReadFromEEPROMEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    public class RefreshFromLiveDataClass
    {
        public static void RefreshLiveValuesForEEPROM()
        {
            EventAg.RefreshLiveValuesForEEPROMEventAggregator.GetEvent<PubSubEvent>().Publish();
        }
    }
    /// <summary>
    /// Payload for MessagesAggregator. The brush is handed on by reference, and an unfrozen WPF
    /// brush can only be used on the thread that created it.
    /// </summary>
    public class Message
    {
        /// <summary>
        /// No check is made on the text, so null or empty strings reach subscribers unchanged.
        /// </summary>
        public string MessageText { get; set; }
        public Brush MessageColor { get; set; }
    }
    
    public class MessageClass
    {
        /// <summary>
        /// A new Message is built on each call, so subscribers never share one instance across
        /// calls.
        /// </summary>
        public static void PublishMessage(string MessageText, System.Windows.Media.Brush MessageColor)
        {
            // Prism creates the event on the first GetEvent request for this type and returns that
            // same instance afterwards, so repeated calls publish to one shared subscriber list.
            PubSubEvent<Message> eventToPublish = EventAg.MessagesAggregator.GetEvent<PubSubEvent<Message>>();
            Message messageToSend = new Message() { MessageText = MessageText, MessageColor = MessageColor };
            // Every handler receives this one instance, and its properties have public setters. A
            // handler that changes it therefore changes what later handlers in the same publish
            // see.
            eventToPublish.Publish(messageToSend);
        }
    }
    /// <summary>
    /// Has the same text-and-brush shape as Message but is a separate type, so a
    /// PubSubEvent&lt;Message&gt; subscriber would not receive it even on the same aggregator.
    /// </summary>
    public class EEPROMStatus
    {
        public string StatusText { get; set; }
        public Brush StatusColor { get; set; }
    }
    public class EEPROMStatusClass
    {
        /// <summary>
        /// The MessageText and MessageColor arguments fill StatusText and StatusColor, and the
        /// status goes out on EEPROMAggregator.
        /// </summary>
        public static void PublishStatus(string MessageText, System.Windows.Media.Brush MessageColor)
        {
            PubSubEvent<EEPROMStatus> eventToPublish = EventAg.EEPROMAggregator.GetEvent<PubSubEvent<EEPROMStatus>>();
            EEPROMStatus messageToSend = new EEPROMStatus() { StatusText = MessageText, StatusColor = MessageColor };
            eventToPublish.Publish(messageToSend);
        }
    }
    /// <summary>
    /// Has the same text-and-brush shape as Message, but is its own type sent on its own
    /// aggregator, so log views and message views subscribe independently.
    /// </summary>
    public class EventLogEntry
    {
        public string EventLogEntryText { get; set; }
        public Brush EventLogEntryColor { get; set; }
    }

    public class EventLogEntryClass
    {
        /// <summary>
        /// Publishes on EventLogEntriesAggregator as PubSubEvent&lt;EventLogEntry&gt;. Subscribers
        /// on MessagesAggregator do not receive these entries.
        /// </summary>
        public static void PublishEventLogEntry(string EventLogEntryText, System.Windows.Media.Brush EventLogEntryColor)
        {
            PubSubEvent<EventLogEntry> eventToPublish = EventAg.EventLogEntriesAggregator.GetEvent<PubSubEvent<EventLogEntry>>();
            EventLogEntry LogEntryToSend = new EventLogEntry() { EventLogEntryText = EventLogEntryText, EventLogEntryColor = EventLogEntryColor };
            eventToPublish.Publish(LogEntryToSend);
        }
    }
}
