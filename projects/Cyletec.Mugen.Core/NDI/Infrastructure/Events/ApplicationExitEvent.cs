using Prism.Events;

namespace Cyletec.NDI.Infrastructure.Events
{
    /// <summary>
    /// Published once when the application exits (after <see cref="ApplicationExitingEvent"/> has collected
    /// the exit warnings); subscribers save their state.
    /// </summary>
    public class ApplicationExitEvent : PubSubEvent { }
}
