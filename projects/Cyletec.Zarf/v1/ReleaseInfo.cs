using Newtonsoft.Json;
using ProtoBuf;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Cyletec.Zarf.v1
{
    /// <summary>
    /// Human-facing and dependency metadata for one release. Protobuf tags 1 to 15 are part of the
    /// stored format.
    /// </summary>
    [ProtoContract]
    public class ReleaseInfo
    {

        //Used for humans
        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(1)]
        public DualText Name { get; set; }

        //Used for humans
        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(2)]
        public DualText Description { get; set; }

        /// <summary>
        /// Required.Default, unlike its neighbours, means the EULA key may be missing from the
        /// JSON.
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        [ProtoMember(3)]
        public DualText EULA { get; set; }

        //ex "3.0.0-1"
        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(4)]
        public string Version { get; set; }

        // A digit-limited "number" associated with this version. While in flux, this contains a number of 
        // seconds since 1/1/1970, which we get from a C#to[something] conversion mechanism already in use elsewhere. 
        // if its null, then for user display we construct what it ought to be from the version number.
        // if it's non-null, then it stores the master integer used as the basis for uploading, keyed on
        // uploadId and packageId at the server end
        [ProtoMember(5)]
        public ulong? BuildNumber { get; set; }

        //ex "beta", "rc", "release", "hack1", "gmBase"
        //Leave out for release candidates later on.  Just put "rc"
        [ProtoMember(6)]
        public string Qualifier { get; set; }

        //"enUS"
        [ProtoMember(7)]
        public StringCollection ContentsLocale { get; set; }

        //"BCAH"
        [ProtoMember(8)]
        public StringCollection ConsoleRegion { get; set; }

        //"windows", "nx"
        [ProtoMember(9)]
        public StringCollection ConsolePlatform { get; set; }

        /// <summary>
        /// A single string, not a family or version specifier.
        /// </summary>
        [ProtoMember(10)]
        public string EvolvedFrom { get; set; }

        // List of the family metadata and versions of application's the installer requires to install something (to provide the UII of the installer)
        [ProtoMember(11)]
        public ICollection<DependenciesSpecifier> InstallerDependencies { get; set; }

        // List of the family metadata and versions of copmponents that an end product requires to function (typcially this shows up in the GoLaunch UI), 
        [ProtoMember(12)]
        public ICollection<DependenciesSpecifier> RuntimeDependencies { get; set; }

        // Family and version specifiers of all products this product is compatible _TO_ or can function with.  
        // For example, when Internet Browser 3.0.4 is compatible with Switch FW 3.0.0, 3.0.2, and 3.0.4, the 
        // specifier would include the family reference specifier for both Cyletec Switch, as well as Cyletec 
        // Switch Menu Firmware, with version specifiers ">=3.0.0-0, <=3.0.4-999 "
        [ProtoMember(13)]
        public ICollection<CompatibilitiesSpecifier> Compatibilities { get; set; }

        // Signifies that "this" product should be treated as an add-on to the specified family and version, vs being an
        // standalone application, or some other kind of plugin. Note: "Add-on" is NOT a compatibility, because a Switch Snap 
        // Camera can ONLY be used when a user is in unison with a Joy-Con, not just any old Joy-Con.  For example, plugging in 
        // a Joy-Con does not enable a user to use a Switch Snap Camera with a Switch NES game (a Switch Snap Camera is uselss
        // and therefore non-functional outside the context of a Switch Joy-Con). However, an Internet Browser application add-on to 
        // Switch FW 3.0.0 is compatible to ALL applications and plugins of Switch FW 3.0.0, as well as 6.0.0 and 8.0.0 and 13.0.0.
        // This entry is used to declare that this plugin, addon, app, service, or other type of component claims that the current 
        // component is being compatible with
        [ProtoMember(14)]
        public AddOnToSpecifier AddOnTo { get; set; }

        /// <summary>
        /// These appear by name in Command.WhichExternalDependency when a command reports a missing
        /// dependency.
        /// </summary>
        [ProtoMember(15)]
        public ICollection<ExternalDependency> ExternalDependencies { get; set; }
    }
}
