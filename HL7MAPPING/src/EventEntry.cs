/*
 * Holds a rule direction, an event type and an enabled flag, all set by the constructor and left
 * as public writable fields.
 */
namespace HL7MAPPING
{
    //===========
    public class EventEntry
    {
        public RulesDirection Direction;
        //-------
        public string EventType;
        //-------
        public bool Enabled;

        //-------
        public EventEntry(RulesDirection pDirection, string pEventType, bool pEnabled)
        {
            Direction = pDirection;
            EventType = pEventType;
            Enabled = pEnabled;
        }

    }
}
