namespace Cyletec.NDI.Infrastructure.Startup
{
    /// <summary>
    /// Service for storing and displaying bootup notifications.
    /// </summary>
    public interface IStartupNotifications
    {
        /// <summary>
        /// Pushes a start up notification to the list of notifications to be displayed to the user.
        /// </summary>
        /// <param name="message">The string to get pushed.</param>
        void Push(string message);

        /// <summary>
        /// Pops the earliest notification is removed from the list and shown to the user.
        /// </summary>
        string Pop();

        /// <summary>
        /// Checks to see if there are any start up notifications left.
        /// </summary>
        bool IsEmpty { get; }
    }
}
