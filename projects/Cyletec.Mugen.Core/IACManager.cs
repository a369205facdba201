using System;

namespace Cyletec.Mugen
{
    /// <summary>Gives access to the current user's saved sign-in data.</summary>
    public interface IACManager
    {
        /// <summary>
        /// Data for the user who is currently signed in.
        /// </summary>
        ILMUserData CurrentUser { get; }

        Uri DefaultLocation { get; }

        /// <summary>
        /// Reloads the saved sign-in data.
        /// </summary>
        void Refresh();
    }
}
