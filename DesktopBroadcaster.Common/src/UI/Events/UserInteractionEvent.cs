/*
 * Defines an event class that carries no data, with a public parameterless constructor.
 */
namespace DesktopBroadcaster.UI.Events
{
    public class UserInteractionEvent
    {
        public UserInteractionEvent() { }
    }
}
