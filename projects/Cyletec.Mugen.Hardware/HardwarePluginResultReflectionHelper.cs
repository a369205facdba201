/*
 * Turns plugin result objects into plain descriptors by using reflection to read public properties
 * tagged with marker attributes, then works on the configuration lists that result.
 * ReflectPotentialVersions builds one PossibleHardwareConfiguration per tagged, non-empty list
 * property and stamps each version with its source environment. MergePotentialConfigs joins two
 * such lists by group name. SelectDefaultUpdateOptions then picks each configuration's newest
 * version only when it is newer than the one a hardware list item reports. GetDevkitDescriptor
 * copies a device's tagged identifier and version properties into a SingleDevkitDescriptor.
 */
using Newtonsoft.Json.Linq;
using Cyletec.NDI.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Cyletec.Mugen
{
    public static class HardwarePluginResultReflectionHelper
    {
        public static IList<PossibleHardwareConfiguration> ReflectPotentialVersions(DevicePotentialVersion potentialVersion)
        {
            // Incomplete input yields null. Complete input with no tagged, non-empty list yields
            // an empty list.
            if (potentialVersion == null || potentialVersion.version == null || potentialVersion.device.selector == null
                || string.IsNullOrEmpty(potentialVersion.environment.Name) || string.IsNullOrEmpty(potentialVersion.environment.Root))
            {
                return null;
            }

            Type descriptorType = potentialVersion.version.GetType();
            string environmentRoot = potentialVersion.environment.Root;
            string environmentName = potentialVersion.environment.Name;

            List<PossibleHardwareConfiguration> possibleConfigurations = new List<PossibleHardwareConfiguration>();

            // Each public property is checked for PotentialVersionsAttribute; a property carrying
            // it more than once gives one configuration per attribute.
            foreach (PropertyInfo property in descriptorType.GetProperties())
            {
                foreach (Attribute att in Attribute.GetCustomAttributes(property))
                {
                    PotentialVersionsAttribute pvAtt = att as PotentialVersionsAttribute;

                    if (pvAtt != null)
                    {
                        // The getter's value counts only if it implements the non-generic IList,
                        // so a value of any other type, null, or an empty list adds nothing for
                        // this group.
                        System.Collections.IList potentialModelsList = property.GetGetMethod().Invoke(potentialVersion.version, null) as System.Collections.IList;

                        if (potentialModelsList != null && potentialModelsList.Count > 0)
                        {
                            PossibleHardwareConfiguration possibleConfiguration = new PossibleHardwareConfiguration();
                            possibleConfiguration.GroupName = pvAtt.GroupName;
                            possibleConfiguration.IsEnvironmentIndependent = pvAtt.IsEnvironmentIndependent;
                            possibleConfiguration.Versions = new List<PotentialVersion>();

                            // Each element becomes one PotentialVersion that keeps the element
                            // itself, its ToString() text (the text SelectDefaultUpdateOptions
                            // compares), and this environment's Root and Name.
                            foreach (object potentialVersionObj in potentialModelsList)
                            {
                                PotentialVersion pVersion = new PotentialVersion();
                                pVersion.VersionString = potentialVersionObj.ToString();
                                pVersion.PluginPotentialVersionObject = potentialVersionObj;
                                pVersion.SourceEnvironmentRoot = environmentRoot;
                                pVersion.SourceEnvironmentName = environmentName;
                                possibleConfiguration.Versions.Add(pVersion);
                            }

                            possibleConfigurations.Add(possibleConfiguration);
                        }
                    }
                }
            }

            return possibleConfigurations;
        }

        /// <summary>
        /// Either argument may be null: that half is skipped and the descriptor is still returned,
        /// so a device with no version object gives IDs but no Versions.
        /// </summary>
        public static SingleDevkitDescriptor GetDevkitDescriptor(DeviceFound DevkitObject, DeviceVersion VersionObject)
        {
            SingleDevkitDescriptor descriptor = new SingleDevkitDescriptor();

            DeviceFound devkitAsObject = DevkitObject;
            if (devkitAsObject != null && devkitAsObject.Device != null)
            {
                descriptor.DevkitObject = devkitAsObject;

                // Each device property carrying DevkitIdentifierAttribute becomes one identifier:
                // the property's current value as text, plus group name and width from the
                // attribute, added in the order reflection returns the properties.
                foreach (PropertyInfo property in devkitAsObject.Device.GetType().GetProperties())
                {
                    foreach (Attribute att in Attribute.GetCustomAttributes(property))
                    {
                        DevkitIdentifierAttribute devIdAtt = att as DevkitIdentifierAttribute;

                        if (devIdAtt != null)
                        {
                            DevkitIdentifier id = new DevkitIdentifier();
                            id.GroupName = devIdAtt.GroupName;
                            id.Value = property.GetGetMethod().Invoke(devkitAsObject.Device, null).ToString();
                            id.Width = devIdAtt.Width;
                            descriptor.IDs.Add(id);
                        }
                    }
                }
            }

            DeviceVersion versionDescriptor = VersionObject;
            if (versionDescriptor != null && versionDescriptor.version != null)
            {
                descriptor.VersionObject = versionDescriptor;

                // The version object follows the same pattern, using DevkitVersionAttribute to
                // fill Versions.
                foreach (PropertyInfo property in versionDescriptor.version.GetType().GetProperties())
                {
                    foreach (Attribute att in Attribute.GetCustomAttributes(property))
                    {
                        DevkitVersionAttribute devidAtt = att as DevkitVersionAttribute;
                        if (devidAtt != null)
                        {
                            DevkitVersion version = new DevkitVersion();
                            version.GroupName = devidAtt.GroupName;
                            version.Value = property.GetGetMethod().Invoke(versionDescriptor.version, null).ToString();
                            version.Width = devidAtt.Width;
                            descriptor.Versions.Add(version);
                        }
                    }
                }
            }

            return descriptor;
        }

        /// <summary>
        /// SelectedVersionIndex ends as the index of the greatest version when that version is
        /// newer than the list item's, and as -1 otherwise, including when the item lacks the
        /// property or its value is empty.
        /// </summary>
        public static void SelectDefaultUpdateOptions(object HardwareListItem, IList<PossibleHardwareConfiguration> ConfigToSelectOn)
        {
            if (HardwareListItem == null || ConfigToSelectOn == null)
            {
                return;
            }

            Type type = HardwareListItem.GetType();

            foreach (PossibleHardwareConfiguration config in ConfigToSelectOn)
            {
                if (config.Versions.Count == 0)
                {
                    config.SelectedVersionIndex = -1;
                    continue;
                }

                // The greatest is found in VersionStringsWithEnvironment and its position there
                // indexes Versions, so the two lists are taken to line up one to one.
                VersionNumberStringComparer greatestVersion = VersionNumberStringComparer.GetGreatestInList(VersionNumberStringComparer.FromStringList(config.VersionStringsWithEnvironment));
                int indexOfGreatest = config.VersionStringsWithEnvironment.IndexOf(greatestVersion.SourceString);
                VersionNumberStringComparer selectedPlatformVersion = new VersionNumberStringComparer(config.Versions[indexOfGreatest].VersionString);
                // The reset comes before the checks below, so every early continue leaves no
                // selection.
                config.SelectedVersionIndex = -1;

                // The device's current version comes from a property on the item's runtime type
                // that is named after the group; a value that is not a string counts as missing.
                string propertyName = HardwareRuntimeTypeHelpers.VersionGroupNameToPropertyName(config.GroupName);
                PropertyInfo selectedPropertyItem = type.GetProperty(propertyName);
                object deviceVersionObj = null;
                if (selectedPropertyItem != null)
                {
                    deviceVersionObj = selectedPropertyItem.GetValue(HardwareListItem, null);
                }

                string deviceVersion = deviceVersionObj as string;
                if (string.IsNullOrEmpty(deviceVersion))
                {
                    continue;
                }

                VersionNumberStringComparer deviceVersionNumber = new VersionNumberStringComparer(deviceVersion);

                // Only a strictly newer platform version is selected: with greatest 2.1.0 and
                // device 2.0.5 the index is set, while with device 2.1.0 it stays -1.
                if (selectedPlatformVersion.CompareTo(deviceVersionNumber) > 0)
                {
                    config.SelectedVersionIndex = indexOfGreatest;
                }
            }
        }

        /// <summary>
        /// When one side is null, the other list itself is returned, not a copy; when both are
        /// present a new list is built.
        /// </summary>
        public static IList<PossibleHardwareConfiguration> MergePotentialConfigs(IList<PossibleHardwareConfiguration> List1, IList<PossibleHardwareConfiguration> List2)
        {
            if (List1 == null && List2 == null)
                return null;

            if (List1 == null)
                return List2;

            if (List2 == null)
                return List1;

            List<PossibleHardwareConfiguration> mergedList = new List<PossibleHardwareConfiguration>();

            foreach (PossibleHardwareConfiguration config in List1)
            {
                if (config.IsEnvironmentIndependent)
                {
                    mergedList.Add(config);
                    continue;
                }

                bool matchFound = false;

                foreach (PossibleHardwareConfiguration config2 in List2)
                {
                    if (config2.IsEnvironmentIndependent)
                        continue;

                    // Non-independent configurations with equal group names (string.Compare,
                    // case-sensitive) are joined into a new configuration; the first match in
                    // List2 is used.
                    if (string.Compare(config.GroupName, config2.GroupName) == 0)
                    {
                        PossibleHardwareConfiguration mergedConfig = new PossibleHardwareConfiguration();
                        mergedConfig.GroupName = config.GroupName;
                        mergedConfig.IsEnvironmentIndependent = false;

                        // Union keeps List1's versions first, then those of List2 that
                        // PotentialVersionEqualityComparer finds new, so A{v1,v2} with A{v2,v3}
                        // gives A{v1,v2,v3} when the two v2 compare equal.
                        List<PotentialVersion> uniqueVersions = ((IEnumerable<PotentialVersion>)config.Versions).Union(config2.Versions, new PotentialVersionEqualityComparer()).ToList();
                        mergedConfig.Versions = uniqueVersions;
                        mergedList.Add(mergedConfig);
                        matchFound = true;
                        break;
                    }
                }

                if (!matchFound)
                    mergedList.Add(config);
            }

            // A List2 configuration is appended only if no List1 configuration shares its group
            // name, merged or not; so where either side is environment-independent, the List1
            // entry is kept and the List2 one dropped.
            foreach (PossibleHardwareConfiguration config2 in List2)
            {
                bool match = false;
                foreach (PossibleHardwareConfiguration config in List1)
                {
                    if (string.Compare(config.GroupName, config2.GroupName) == 0)
                    {
                        match = true;
                        break;
                    }
                }
                if (!match)
                    mergedList.Add(config2);
            }

            return mergedList;
        }
    }
}
