// Stand-in for Prism (Prism.Events.IEventAggregator): hands out one shared instance of each event type.
namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }
}
