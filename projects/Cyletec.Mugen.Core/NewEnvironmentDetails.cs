/*
 * Holds the choices for a new environment and works out which toolset release it will use.
 * GetToolset returns the explicit Toolset if one is set. Otherwise it filters the releases of
 * ToolsetOption by the UseStable flag and by compatibility with Sdk, then picks the one with the
 * lowest Order. For a global family, an already installed release either replaces that pick or
 * causes a MugenException. The extension methods classify the environment through GetToolset, so
 * they can throw the same exception.
 */
using NDK = Cyletec.NDI.Common.Models;
using NDM = Cyletec.NDI.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Cyletec.Mugen.Extensions;


namespace Cyletec.Mugen
{
    /// <summary>
    /// Plain data holder pairing a release family id with an SDK id.
    /// </summary>
    public class SdkRef
    {
        public SdkRef()
        {
        }

        public SdkRef(Guid familyId, Guid sdkId)
        {
            FamilyId = familyId;
            SdkId = sdkId;
        }
        public Guid FamilyId { get; set; }
        public Guid SdkId { get; set; }
    }

    public class NewEnvironmentDetails
    {
        // gets the selected toolset option or the selected toolset if specified
        public IRelease GetToolset()
        {
            // A null ToolsetOption yields null even when Toolset is set, because this check comes
            // before the explicit Toolset check.
            if (ToolsetOption == null)
            {
                return null;
            }

            if (Toolset != null)
            {
                return Toolset;
            }

            IRelease toolset = null;

            bool getStable = UseStable;
            // Keeps only non-experimental releases when UseStable is true and only experimental
            // ones when it is false. It also keeps only releases whose compatible list contains
            // Sdk.Id, so Sdk must be set here. ToList fixes the set so the Contains check below
            // tests the same filtered releases.
            var toolsets = ToolsetOption.GetReleases()
                .Where(r => getStable && !r.Attributes.HasFlag(NDK.ReleaseAttributes.Experimental) ||
                    !getStable && r.Attributes.HasFlag(NDK.ReleaseAttributes.Experimental))
                .Where(r => r.GetCompatibleReleases().Select(c => c.Guid).Contains(Sdk.Id))
                .OrderBy(r => r.Order)
                .ToList();
            if (toolsets.Any())
            {
                // The ordering makes this the release with the smallest Order, for example Order 1
                // over Order 3.
                toolset = toolsets.First();

                if (toolset.Family.IsGlobal)
                {
                    var family = toolset.Family;
                    if (family.ReleaseInstalled != null)
                    {
                        // check if the globally installed toolset is compatible with our sdk
                        if (toolsets.Contains(family.ReleaseInstalled))
                        {
                            // globally compatible toolset installed, no override needed
                            toolset = family.ReleaseInstalled;
                        }
                        else
                        {
                            // globally incompatible toolset installed
                            throw new MugenException(String.Format(Localization.Errors_IncompatibleToolset,
                                        ToolsetOption.Name,
                                        family.ReleaseInstalled.Version,
                                        Sdk.Family.Name,
                                        Sdk.Version)
                            );
                        }
                    }
                }
            }

            // Null when no release passes the filters.
            return toolset;
        }

        public IOption SDKOption { get; set; }
        public IOption ToolsetOption { get; set; }
        public IEnumerable<IPlatform> Platforms { get; set; }
        public string Name { get; set; }
        public string Root { get; set; }
        public string Locale { get; set; }

        public IProduct Product { get; set; }

        public bool UseStable { get; set; }
        public IRelease Sdk { get; set; }
        public IRelease Toolset { get; set; }
        public IEnumerable<IRelease> AddOns { get; set; }
    }

    public static class NewEnvironmentDetailsExtensions
    {
        /// <summary>
        /// Each call reruns the whole selection in GetToolset and may throw MugenException.
        /// </summary>
        public static bool IsUnityEnvironment(this NewEnvironmentDetails details)
        {
            var toolset = details.GetToolset();
            return toolset != null && toolset.Family.IsUnityToolset();
        }

        public static bool IsBezelEngineEnvironment(this NewEnvironmentDetails details)
        {
            var toolset = details.GetToolset();
            return toolset != null && toolset.Family.IsBezelEngineToolset();
        }

        public static bool IsSystemUpdaterEnvironment(this NewEnvironmentDetails details)
        {
            var toolset = details.GetToolset();
            return toolset != null && toolset.Family.IsSystemUpdaterToolset();
        }
    }
}
