using System.Collections.Generic;
using System.Linq;
using Cyletec.Mugen.Extensions;
using static Cyletec.NDI.Common.Constants;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Extension methods regarding the binding of a ISession to the IManifest type.
    /// </summary>
    public static class SessionExtensions
    {
        /// <summary>
        /// Creates the installer engine.  The passed installer, if any, has its internal state copied to the new
        /// one.
        /// </summary>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <param name="ancestor">
        /// The engine to copy lost data from - may be null.
        /// </param>
        /// <returns>
        /// An initialized installer engine.
        /// </returns>
        public static IInstallerEngine CreateInstallerEngine(this ISession session, IInstallerEngine ancestor = null)
        {
            // The context is the server manifest joined with the local recorder. When disconnected
            // it is built from an empty manifest.
            IManifest context = session.CreateContext();

            IInstallerEngine installerEngine =
                session.Get<IInstallerEngine>(new KeyValuePair<string, object>("context", context));

            if (ancestor != null)
            {
                // Runs after the new engine exists, so the ancestor's state is layered over the
                // fresh context.
                installerEngine.CopyInternalState(ancestor);
            }

            return installerEngine;
        }

        public static IManifest CreateContext(this ISession session)
        {
            var manifest = session.GetManifest();
            var recorder = session.GetRecorder();
            return manifest.Join(recorder);
        }

        public static IManifest GetManifest(this ISession session)
        {
            if (session.Server == ServerInfo.Disconnected)
            {
                return Manifest.Empty;
            }

            return session.Get<IManifestService>().Manifest;
        }

        public static IRecorder GetRecorder(this ISession session)
        {
            return session.Get<IRecorder>();
        }

        public static bool IsOffline(this ISession session)
        {
            // Offline covers both no server at all and a server in offline authentication mode.
            return session.Server == ServerInfo.Disconnected || session.Server.Mode == AuthenticationMode.Offline;
        }
    }
}
