/*
 * Declares the lookup sets a manifest context exposes and the manifest built on them.
 * IMugenContext offers typed, read-only sets of releases, families, platforms, regions,
 * categories, bundles and products. It also offers an environment set keyed by Guid, whose
 * changing members are AddEnvironment and RemoveEnvironment. IManifest adds a schema version,
 * URLs, a client-update flag, telemetry settings, a tag, joining with a recorder, cloning, and
 * setting the current environment or SDK compatibility. IMugenSet<T, TID> is an enumerable that
 * can be looked up by id through a method, the try-pattern, a key check and an indexer, and it
 * lists its ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Cyletec.Zarf;

namespace Cyletec.Mugen
{
    public interface IMugenContext
    {
        IMugenSet<IRelease> Releases { get; }
        IMugenSet<IFamily> Families { get; }
        IMugenSet<IPlatform> Platforms { get; }
        IMugenSet<NDI.Common.Models.IRegion> Regions { get; }
        IMugenSet<ICategory> Categories { get; }
        IMugenSet<IBundle> Bundles { get; }
        IMugenSet<IProduct> Products { get; }
        void AddEnvironment(IEnvironmentInfo env);
        bool RemoveEnvironment(Guid key);
        IMugenSet<IEnvironmentInfo, Guid> Environments { get; }
    }

    public interface IManifest : IMugenContext
    {
        int SchemaVersion { get; set; }
        String BaseUrl { get; set; }
        String UpdateUrl { get; set; }
        bool ClientUpdateRequired {get; set;}
        string TelemetrySettings { get; set; }

        string TelemetrySettingsIV { get; set; }
        string Tag { get; set; }
        IManifest Join(IRecorder recorder);

        new IManifest Clone();

        void SetEnvironment(IEnvironmentInfo environment);

        void SetSdkCompatibility(IEnumerable<Guid> sdkIds);
    }

    public interface IMugenSet<T, TID> : IEnumerable<T>
    {
        T GetById(TID id);
        /// <summary>
        /// These attributes only silence two code-analysis naming rules and do not change behavior.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool",
            Justification = "CodeStyleRules: Prefer the specific type (bool) over the general (bool)"),
         SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration", MessageId = "1#",
             Justification = "CodeStyleRules: Prefer consistency to the general rule (...NamesShouldMatchBaseDeclaration)")]
        bool TryGetById(TID id, out T entity);

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "bool",
            Justification = "CodeStyleRules: Prefer the specific type (bool) over the general (bool)")]
        bool ContainsKey(TID id);

        T this[TID index] { get; }

        IEnumerable<TID> Ids { get; } 
    }
}
