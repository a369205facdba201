/*
 * Extensions that link an option to the families listing it in OptionRefs and to those families'
 * releases. They also decide whether an SDK option fits a toolset for the selected platforms.
 * GetFamilies works only on the concrete Option type, and the other lookups build on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyletec.Mugen.Extensions;
using static Cyletec.NDI.Common.Constants;
using Cyletec.NDI.Common.Models;
namespace Cyletec.Mugen.Extensions
{
    public static class OptionExtensions
    {
        /// <summary>
        /// Other IOption implementations throw. With the flag set, families marked RecorderOnly are
        /// left out.
        /// </summary>
        public static IEnumerable<IFamily> GetFamilies(this IOption option, bool excludeRecorderOnlyFamilies = false)
        {
            if (option is Option)
            {
                return excludeRecorderOnlyFamilies ?
                    ((Option)option).Manifest.Families.Where(f => f.RecorderOnly == false && f.OptionRefs.Contains(option.Id)) :
                    ((Option)option).Manifest.Families.Where(f => f.OptionRefs.Contains(option.Id));
            }

            throw new Exception("Extension 'GetFamilies' cannot be used on outside implementations of IOption.");
        }

        public static bool HasFamily(this IOption option, IFamily family)
        {
            return option.GetFamilies().Any(f => f == family);
        }

        public static IEnumerable<IRelease> GetReleases(this IOption option)
        {
            return option.GetFamilies().SelectMany(f => ((Family)f).Releases);
        }

        public static bool IsSdk(this IOption option)
        {
            return option.Category.Id == Categories.SDK;
        }

        public static bool IsDocumentation(this IOption option)
        {
            return option.Name == "Documents";
        }

        /// <summary>
        /// With the SdkOnlyOption sentinel, the SDK is kept when its families' platforms cover
        /// every selected platform; an empty selection always passes. Otherwise the same coverage
        /// test over the SDK's families must pass. After that, the SDK is kept only when some
        /// toolset release lists one of the SDK's release Guids among its CompatibleReleases Ids.
        /// </summary>
        public static bool FilterSDKFromToolset(this IOption sdk, IOption toolset, IEnumerable<IPlatform> selectedPlatforms)
        {
            IOption sdkOption = sdk;
            IOption toolsetOption = toolset;
            if (toolsetOption == Option.SdkOnlyOption)
            {
                var sdkPlatforms = sdkOption.GetFamilies().SelectMany(f => f.GetPlatforms()).Distinct().ToList();
                return selectedPlatforms.All(sp => sdkPlatforms.Contains(sp));
            }
            else
            {
                var toolsetPlatforms = sdkOption.GetFamilies().SelectMany(f => f.GetPlatforms()).Distinct().ToList();
                if (!selectedPlatforms.All(sp => toolsetPlatforms.Contains(sp)))
                {
                    return false;
                }
            }

            var sdkReleaseIds = sdkOption.GetFamilies().SelectMany(f => f.GetReleases()).Select(r => r.Guid);
            return toolsetOption.GetFamilies().SelectMany(f => f.GetReleases().Cast<IRelease>()).SelectMany(r => r.CompatibleReleases.Select(c => c.Id)).Distinct().Intersect(sdkReleaseIds).Any();
        }
    }
}
