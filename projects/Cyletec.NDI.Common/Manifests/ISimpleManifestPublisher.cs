/*
 * Contract for building a manifest from domain models for one locale. GenerateManifest takes
 * releases and families keyed by Guid, plus a filtering switch, and returns the model. The two
 * publish methods return strings, and ContentType is exposed alongside them.
 */
using Cyletec.NDI.Common.Manifest.Model;
using Cyletec.NDI.Common.Models;
using System;
using System.Collections.Generic;

namespace Cyletec.NDI.Common.Manifests
{
    public interface ISimpleManifestPublisher
    {
        string Publish(List<IRelease> releases, IList<IBundle> bundles, string locale);
        string PublishWithoutFiltering(List<IRelease> releases, IList<IBundle> bundles, string locale);
        Manifest.Model.Manifest GenerateManifest(string locale, IDictionary<Guid, IRelease> releases, IDictionary<Guid, IFamily> families, IEnumerable<IPlatform> platforms, IEnumerable<IOption> categoryOptions, IEnumerable<IRegion> regions, IEnumerable<IBundle> bundles, bool performFiltering);
        string ContentType { get; }
    }
}
