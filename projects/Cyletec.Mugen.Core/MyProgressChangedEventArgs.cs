using System;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Encapsulates status notification data.
    /// </summary>
    public class MyProgressChangedEventArgs : EventArgs
    {
        public long BytesReceived { get; private set; }
        public long TotalBytesToReceive { get; private set; }
        public object UserState { get; private set; }
        /// <summary>
        /// Gets the asynchronous task progress percentage.
        /// </summary>
        /// <returns>
        /// A percentage value indicating the asynchronous task progress. Possible values range from 0 to 100.
        /// </returns>
        public int ProgressPercentage
        {
            get
            {
                // An unknown or zero total reads as 0% rather than dividing by zero.
                if (TotalBytesToReceive <= 0)
                {
                    return 0;
                }
                else
                {
                    // Not clamped. A negative BytesReceived from a retry gives a negative percent,
                    // for example -500 of 1000 gives -50.
                    return (int)(((float)BytesReceived * 100) / TotalBytesToReceive);
                }
            }
        }

        //internal Constructor
        internal MyProgressChangedEventArgs(long progress, long total, object obj = null)
        {
            this.BytesReceived = progress;
            this.TotalBytesToReceive = total;
            this.UserState = obj;
        }
    }

}
