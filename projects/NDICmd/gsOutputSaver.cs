/*
 * Describes a file for extra output and how to save it, with Action read and written by enum name
 * through StringEnumConverter.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Cyletec.DevInterface.CommandLineApp
{
    public enum AdditionalOutputCtrl
    {
        NoSave,
        Overwrite,
        Append,
        CreateUnique,
    }

    public sealed class gsOutputSaver
    {
        public String FileName { get; set; }

        [JsonConverter( typeof( StringEnumConverter ) )]
        public AdditionalOutputCtrl Action { get; set; }
    }
}
