/*
 * Prism pub/sub event that carries an IManifest payload to its subscribers.
 */
using Prism.Events;
using Cyletec.Mugen;

namespace Cyletec.NDI.Installer.Events
{
    public class ManifestChangedEvent : PubSubEvent<IManifest>
    {
    }
}
