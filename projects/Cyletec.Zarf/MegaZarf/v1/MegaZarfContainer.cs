/*
 * JSON-serializable descriptions of a package that bundles several Zarf packages. They hold the
 * install options, the install order and the creator, plus a container that adds those
 * instructions, a manifest string and the detected format to a plain ZarfContainer.
 */
using Cyletec.NDI.Utilities;
using Cyletec.Zarf.v1;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cyletec.MegaZarf.v1
{
   public class PathComponent
    {
        /// <summary>
        /// Required.Always makes Json.NET reject input in which Path is missing or null.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string Path { get; set; }
        public bool IsLocked { get; set; }
    }

    public class InstallOptions
    {
        public PathComponent RootFolder {get; set;}
        public PathComponent EnvironmentName { get; set; }
        public string Notes { get; set; }
        public bool StrictInstallationMode { get; set; }
        public IList<Guid> SdkIds { get; set; }
    }

    public class MegaZarfInstructions
    {
        [JsonProperty(Required = Required.Always)]
        public static string Type { get { return "Complete Environment/1"; } }
        public InstallOptions InstallOptions { get; set; }
        [JsonProperty(Required = Required.Always)]
        public IList<string> InstallOrder { get; set; }
        [JsonProperty(Required = Required.Always)]
        public string CreatedBy { get; set; }

    }

    public class MegaZarfContainer : ZarfContainer
    {
        public MegaZarfInstructions Instructions { get; set; }
        public string Manifest { get; set; }
        /// <summary>
        /// Set during extraction, according to whether the embedded packages were extracted.
        /// </summary>
        public MegaZarfFormat MegaZarfFormat { get; set; }
    }

}
