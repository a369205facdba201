// Stand-in for Prism (Prism.Events.ThreadOption): the thread a subscriber is called on.
namespace Prism.Events
{
    public enum ThreadOption
    {
        /// <summary>On the publisher's thread, before Publish returns.</summary>
        PublisherThread,

        /// <summary>On the synchronization context the event was given (the UI thread); synchronously if none.</summary>
        UIThread,

        /// <summary>On a thread-pool thread.</summary>
        BackgroundThread
    }
}
