using Cyletec.NDI.AccountManagerInterfaces;
using Cyletec.NDI.AppStateCheckpoints;
using Cyletec.NDI.ConnectivityInterfaces;
using Cyletec.NDI.Utilities;
using System;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Provides access to a tabbed module's settings content and interface
    /// </summary>
    public class MugenTabModuleSettingsContent
    {
        #region Public Properties
        /// <summary>
        /// Gets the user control (element?) to be rendered in the Settings area
        /// </summary>
        public object ContentControl
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the settings interface for this settings content
        /// </summary>
        public IMugenTabModuleSettings SettingsInterface
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Header for this settings content. If this is null then a sensible
        /// value will be used.
        /// </summary>
        public string Header
        {
            get;
            private set;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new instance with the provided user control and settings interface
        /// </summary>
        public MugenTabModuleSettingsContent(object ContentControl, IMugenTabModuleSettings SettingsInterface, string header)
        {
            // A null header is allowed; only the control and the settings interface are required.
            if (ContentControl == null)
            {
                throw new ArgumentNullException("ContentControl");
            }

            if (SettingsInterface == null)
            {
                throw new ArgumentNullException("SettingsInterface");
            }

            this.ContentControl = ContentControl;
            this.SettingsInterface = SettingsInterface;
            this.Header = header;
        }
        #endregion
    }
}
