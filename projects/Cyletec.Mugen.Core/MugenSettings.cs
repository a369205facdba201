/*
 * Keeps application settings as a string-to-string dictionary behind one lock, raises a change
 * event on each write, and adds typed read and write helpers on top. UseSettings reads
 * settings.json from the application data folder, builds a MugenSettings over that same dictionary
 * instance, registers it in the Unity container, and writes the dictionary back as indented JSON
 * when ApplicationExitEvent fires. The typed helpers store value types and strings as plain text
 * and other classes as JSON, so a setting should be read with the same kind of type it was written
 * with.
 */
namespace Cyletec.Mugen
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Cyletec.NDI.Infrastructure;
    using Cyletec.NDI.Utilities;
    using Cyletec.NDI.Infrastructure.IO;
    using Cyletec.NDI.Infrastructure.Events;
    using Prism.Events;
    using System.IO;
    using Unity;
    using Unity.Resolution;

    public class MugenSettings : IMugenSettings
    {
        /// <summary>
        /// Raised by AddOrUpdateSetting on every write, even when the new value equals the old one;
        /// RemoveSetting raises nothing.
        /// </summary>
        public event ChangedSettingEventHandler SettingChanged;
        public event ChangedSettingEventHandler ApplicationWideSettingChanged;

        public MugenSettings()
            : this(new Dictionary<string, string>())
        {
        }

        /// <summary>
        /// Guards the dictionary for the reads and writes made through this class's own methods.
        /// </summary>
        private object syncLock = new object();

        /// <summary>
        /// The dictionary is kept by reference, not copied, so the caller and this object see the
        /// same entries; UseSettings relies on this to save the changes.
        /// </summary>
        public MugenSettings(Dictionary<string, string> settings)
        {
            this.PersistentSettings = settings;
        }

        public Dictionary<string, string> PersistentSettings { get; private set; }

        public void NotifySettingChanged(string settingName, string settingValue)
        {
            if (this.SettingChanged != null)
            {
                this.SettingChanged(this, new ChangedSettingEventArgs(settingName, settingValue));
            }
        }

        public void NotifyApplicationWideSettingChanged(string settingName, string settingValue)
        {
            if (this.ApplicationWideSettingChanged != null)
            {
                this.ApplicationWideSettingChanged(this, new ChangedSettingEventArgs(settingName, settingValue));
            }
        }

        public void RemoveSetting(string settingName)
        {
            lock (syncLock)
            {
                if (this.PersistentSettings.ContainsKey(settingName))
                {
                    this.PersistentSettings.Remove(settingName);
                }
            }
        }

        /// <summary>
        /// The change event is raised while the lock is held, so a handler that calls back into
        /// these settings from another thread can deadlock.
        /// </summary>
        public void AddOrUpdateSetting(string settingName, string settingValue)
        {
            lock (syncLock)
            {
                // Remove followed by Add replaces an existing value, so a key never appears twice
                // and Add cannot throw on a duplicate.
                if (this.PersistentSettings.ContainsKey(settingName))
                {
                    this.PersistentSettings.Remove(settingName);
                }

                this.PersistentSettings.Add(settingName, settingValue);

                this.NotifySettingChanged(settingName, settingValue);
            }
        }

        public bool ContainsSetting(string settingName)
        {
            lock (syncLock)
            {
                return this.PersistentSettings.ContainsKey(settingName);
            }
        }

        public string GetSettingValue(string settingName)
        {
            lock (syncLock)
            {
                // The lock is re-entrant, so the nested ContainsSetting call on the same thread
                // does not block.
                if (ContainsSetting(settingName))
                {
                    return this.PersistentSettings[settingName];
                }

                // A missing key throws rather than returning null, so callers check
                // ContainsSetting first, as GetSettingValue<T> does.
                throw new InvalidOperationException("settingName");
            }
        }
    }

    public static class MugenSettingsExtensions
    {
        /// <summary>
        /// A missing key returns defaultValue. For example, a stored "42" read as int gives 42.
        /// Enums are parsed with Enum.Parse, which matches names case-sensitively.
        /// </summary>
        public static T GetSettingValue<T>(this IMugenSettings settings, string settingName, T defaultValue = default(T))
        {
            if (settings.ContainsSetting(settingName))
            {
                // Value types and strings are stored as plain text; other classes are stored as
                // JSON.
                if (typeof(T).IsValueType || typeof(T) == typeof(string))
                {
                    var raw = settings.GetSettingValue(settingName);
                    var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                    // For a nullable type such as int?, an empty stored value gives null rather
                    // than defaultValue.
                    if (type != typeof(T) && string.IsNullOrEmpty(raw))
                    {
                        return default(T);
                    }

                    return type.IsEnum ? (T)Enum.Parse(type, raw) : (T)Convert.ChangeType(raw, type);
                }

                // An interface type is neither a value type nor a class, so it falls through and
                // returns defaultValue.
                if (typeof(T).IsClass)
                {
                    // Non-string reference types are read back as JSON, matching
                    // AddOrUpdateSetting<T>.
                    return JsonConvert.DeserializeObject<T>(settings.GetSettingValue(settingName));
                }
            }

            return defaultValue;
        }

        public static void AddOrUpdateSetting<T>(this IMugenSettings settings, string settingName, T value)
        {
            // Strings are stored as plain text, matching the string branch of GetSettingValue<T>.
            if (typeof(T).IsClass && typeof(T) != typeof(string))
            {
                // As in GetSettingValue<T>, an interface type T matches neither branch and nothing
                // is written.
                settings.AddOrUpdateSetting(settingName, JsonConvert.SerializeObject(value));
            }
            else if (typeof(T).IsValueType || typeof(T) == typeof(string))
            {
                // A null string is stored as a null value, and the key still counts as present.
                settings.AddOrUpdateSetting(settingName, value?.ToString());
            }
        }

        public static IUnityContainer UseSettings(
            this IUnityContainer services
        )
        {
            var specialFolders = services.Resolve<ISpecialFolders>();

            var settingsFile = GetSettingsPath(specialFolders);
            var fs = services.Resolve<IFileSystem>();

            // The same dictionary instance is saved on exit, so every change made through
            // MugenSettings is written out.
            fs.TryParseJson<Dictionary<string, string>>(settingsFile, out var settings);
            // When parsing yields no dictionary, settings start empty and are created on the first
            // save.
            settings = settings ?? new Dictionary<string, string>();

            ((IEventAggregator)services.Resolve(typeof(IEventAggregator))).GetEvent<ApplicationExitEvent>().Subscribe(() =>
            {
                // Subscribed with a strong reference so the handler stays alive until exit; write
                // failures are swallowed.
                Exceptions.Swallow(() => fs.WriteAllText(settingsFile, JsonConvert.SerializeObject(settings, Formatting.Indented)));
            }, true);


            var mugenSettings = new MugenSettings(settings);

            // One shared instance is registered, so every resolve of IMugenSettings returns these
            // same settings.
            services.RegisterInstance<IMugenSettings>(mugenSettings);

            return services;
        }

        public static string GetSettingsPath(this ISpecialFolders specialFolders)
        {
            // The file is always named settings.json directly inside the folder returned by
            // GetApplicationDataFolder.
            return Path.Combine(specialFolders.GetApplicationDataFolder(), "settings.json");
        }
    }
}
