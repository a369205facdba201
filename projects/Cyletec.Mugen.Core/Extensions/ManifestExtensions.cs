/*
 * Looks up a category in the context by its Guid and returns its options, for either the Sandbox
 * (toolset) or the SDK category. When the context has no such category, it returns an empty
 * sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Cyletec.NDI.Common.Constants;

namespace Cyletec.Mugen.Extensions
{
    public static class ManifestExtensions
    {
        public static IEnumerable<IOption> ToolsetOptions(this IMugenContext manifest)
        {
            var sandboxCategory = manifest.Categories.FirstOrDefault(c => c.Guid == Categories.Sandbox);
            return sandboxCategory != null ? sandboxCategory.Options : Enumerable.Empty<IOption>();
        }

        public static IEnumerable<IOption> SDKOptions(this IMugenContext manifest)
        {
            var sdkCategory = manifest.Categories.FirstOrDefault(c => c.Guid == Categories.SDK);
            return sdkCategory != null ? sdkCategory.Options : Enumerable.Empty<IOption>();
        }
    }
}
