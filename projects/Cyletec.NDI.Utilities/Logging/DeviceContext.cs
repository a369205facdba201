/*
 * Describes the device an entry comes from, all as plain strings. Combine builds a new instance
 * field by field, taking the more specific value when it is not null.
 */
using System;
using System.Diagnostics.Tracing;

namespace Cyletec.NDI.Utilities.Logging
{
    [EventData]
    public class DeviceContext
    {
        public string Id { get; set; }

        public string Ip { get; set; }

        public string Language { get; set; }

        public string Model { get; set; }

        public string NetworkType { get; set; }

        public string OemName { get; set; }

        public string OperatingSystem { get; set; }

        public string ScreenResolution { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// Only null falls back to this instance, so an empty string in moreSpecific still
        /// overrides. Example: this {Model "A", Ip "1"} with moreSpecific {Ip "2"} gives {Model
        /// "A", Ip "2"}.
        /// </summary>
        public DeviceContext Combine(DeviceContext moreSpecific)
        {
            return new DeviceContext
            {
                Id = moreSpecific.Id != null ? moreSpecific.Id : Id,

                Ip = moreSpecific.Ip != null ? moreSpecific.Ip : Ip,

                Language = moreSpecific.Language != null ? moreSpecific.Language : Language,

                Model = moreSpecific.Model != null ? moreSpecific.Model : Model,

                NetworkType = moreSpecific.NetworkType != null ? moreSpecific.NetworkType : NetworkType,

                OemName = moreSpecific.OemName != null ? moreSpecific.OemName : OemName,

                OperatingSystem = moreSpecific.OperatingSystem != null ? moreSpecific.OperatingSystem : OperatingSystem,

                ScreenResolution = moreSpecific.ScreenResolution != null ? moreSpecific.ScreenResolution : ScreenResolution,

                Type = moreSpecific.Type != null ? moreSpecific.Type : Type,
            };
        }
    }
}
