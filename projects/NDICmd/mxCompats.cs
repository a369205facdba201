using System.Collections.Generic;
using Cyletec.DevInterface.CommandlineParser;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// The record of the new-environment wizard ('Wizard:NewEnv', edited with 'qe', used by
    /// 'EnvMgr CreateFromWizard'): the platforms, the SDK and toolset options and their versions.
    /// </summary>
    public sealed class mxCompats
    {
        public List<string> Platforms { get; set; } = new List<string>();

        public string SDK { get; set; }

        public string ToolSet { get; set; }

        public mxReleaseNameVerOnly SelectedSDK { get; set; }

        public mxReleaseNameVerOnly SelectedToolSet { get; set; }
    }

    /// <summary>
    /// A release named by name and version only.
    /// </summary>
    public sealed class mxReleaseNameVerOnly
    {
        public string Name { get; set; }

        public string Version { get; set; }
    }

    /// <summary>
    /// One manifest locale ('Manifest:ServerLocale'); as a filter, a null Locale keeps every one.
    /// </summary>
    public sealed class mxLocale
    {
        public mxLocale()
        {
        }

        public mxLocale(Locale locale)
        {
            Locale = locale;
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public Locale? Locale { get; set; }
    }
}
