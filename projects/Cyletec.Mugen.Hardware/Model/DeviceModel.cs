// Hardware data model (missing from the tree): what the engine, the plug-ins and the
// command line pass around for one search, one device and its installed and available versions.
using System;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    /// <summary>One search: a platform, the plug-in that runs it, the SDK root and a scope (IP or name; empty = all).</summary>
    public class DeviceSelector
    {
        public DeviceSelector(Guid platform, IMugenPlugin discoveryPlugin, string root, string scope)
        {
            this.platform = platform;
            DiscoveryPlugin = discoveryPlugin;
            this.root = root;
            this.scope = scope;
        }

        public Guid platform { get; }
        public string root { get; }
        public string scope { get; }

        /// <summary>Set by the engine when it picks the plug-in, so a later cancel reaches the same one.</summary>
        public IMugenPlugin DiscoveryPlugin { get; set; }

        /// <summary>Selectors for the same platform, root and scope are the same search.</summary>
        public override bool Equals(object obj) =>
            obj is DeviceSelector other && platform == other.platform && root == other.root && scope == other.scope;

        public override int GetHashCode() => platform.GetHashCode() ^ (root ?? "").GetHashCode() ^ (scope ?? "").GetHashCode();
    }

    /// <summary>A device a plug-in found, with the plug-in bound to it (SetDevice) and the search that found it.</summary>
    public class DeviceFound
    {
        public DeviceFound(Guid platformId, IMugenPlugin plugin, IDevice device, DeviceSelector selector)
        {
            this.platformId = platformId;
            this.plugin = plugin;
            Device = device;
            this.selector = selector;
        }

        public Guid platformId { get; set; }
        public IMugenPlugin plugin { get; set; }
        public IDevice Device { get; set; }
        public DeviceSelector selector { get; set; }
        public string status { get; set; }

        /// <summary>The same device of the same platform, whichever search found it.</summary>
        public override bool Equals(object obj) =>
            obj is DeviceFound other && platformId == other.platformId && Equals(Device, other.Device);

        public override int GetHashCode() => platformId.GetHashCode() ^ (Device?.GetHashCode() ?? 0);
    }

    public class DiscoverDeviceResult
    {
        public DeviceSelector selector { get; set; }
        public IList<DeviceFound> devices { get; set; }
        /// <summary>How many devices were found.</summary>
        public int count => devices?.Count ?? 0;
    }

    /// <summary>The versions installed on a device; version is the plug-in's own object (DevkitVersion attributes).</summary>
    public class DeviceVersion
    {
        public DeviceVersion(DeviceFound device, object version)
        {
            this.device = device;
            this.version = version;
        }

        public DeviceFound device { get; set; }
        public object version { get; set; }
    }

    /// <summary>An environment whose files offer versions for a device (Root is the environment's folder).</summary>
    public class EnvironmentSearchCriteria
    {
        public string Name { get; set; }
        public string Root { get; set; }

        public override bool Equals(object obj) => obj is EnvironmentSearchCriteria other && Name == other.Name && Root == other.Root;

        public override int GetHashCode() => (Name ?? "").GetHashCode() ^ (Root ?? "").GetHashCode();
    }

    /// <summary>
    /// The versions an environment offers for a device; version is the plug-in's object (PotentialVersions attributes),
    /// or, handed back to UpdateAsync, the one chosen.
    /// </summary>
    public class DevicePotentialVersion
    {
        public DevicePotentialVersion(DeviceFound device, object version, EnvironmentSearchCriteria environment)
        {
            this.device = device;
            this.version = version;
            this.environment = environment;
        }

        public DeviceFound device { get; set; }
        public object version { get; set; }
        public EnvironmentSearchCriteria environment { get; set; }

        public override bool Equals(object obj) =>
            obj is DevicePotentialVersion other && Equals(device, other.device) && Equals(version, other.version) && Equals(environment, other.environment);

        public override int GetHashCode() => (device?.GetHashCode() ?? 0) ^ (version?.GetHashCode() ?? 0) ^ (environment?.GetHashCode() ?? 0);
    }

    /// <summary>A column a plug-in adds to the device list (BindingPath is a property of its device).</summary>
    public class DeviceColumn
    {
        public string BindingPath { get; set; }
        public string DisplayTextEn { get; set; }
        public string DisplayTextJa { get; set; }
        public double? Width { get; set; }
    }

    /// <summary>The part of a plug-in that the shell configures with the application context.</summary>
    public interface IMugenShellPlugin
    {
        void ConfigureForShellInterface(IApplicationContext appState);
    }
}
