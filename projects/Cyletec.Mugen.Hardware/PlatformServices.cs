// The plug-in loader that every caller uses (HardwareEngine, HardwareState, HardwareTabModule, the hardware
// selection view model) and that is declared nowhere in the tree. Plug-ins are plain classes
// that implement IMugenPlugin and have a public constructor (PluginMode); they are looked for in the loaded
// assemblies and in the dlls of the Plugins folder beside the program (Plugins/*.dll, Plugins/*/*.dll).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cyletec.Mugen;

namespace Cyletec.NDI.PluginInterfaces
{
    public static class PlatformServices
    {
        private static readonly object _lock = new object();
        private static List<Type> _pluginTypes;
        private static Dictionary<Type, Guid> _platformOfType;
        private static List<IMugenPlugin> _uiEnabledPlugins;

        /// <summary>The folder searched for plug-in dlls: "Plugins" beside the program.</summary>
        public static string PluginFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");

        /// <summary>The application context handed to every plug-in made here (ConfigureForShellInterface).</summary>
        public static IApplicationContext Context { get; private set; }

        /// <summary>Sets the context the plug-ins are configured with; the composition root calls it once.</summary>
        public static void Initialize(IApplicationContext context)
        {
            lock (_lock)
            {
                Context = context;
                _uiEnabledPlugins = null;
            }
        }

        /// <summary>Platform name (the plug-in's PluginType, else its class name) to platform Guid.</summary>
        public static IDictionary<string, Guid> Platforms
        {
            get
            {
                var platforms = new Dictionary<string, Guid>();
                foreach (IMugenPlugin plugin in UiEnabledPlugins)
                    platforms[NameOf(plugin)] = plugin.Platform;
                return platforms;
            }
        }

        /// <summary>One instance of each plug-in, made in UI mode.</summary>
        public static IEnumerable<IMugenPlugin> UiEnabledPlugins
        {
            get
            {
                lock (_lock)
                {
                    if (_uiEnabledPlugins == null)
                        _uiEnabledPlugins = PluginTypes().Select(t => Create(t, PluginMode.UIEnabled)).Where(p => p != null).ToList();
                    return _uiEnabledPlugins.ToList();
                }
            }
        }

        /// <summary>
        /// A new plug-in for the platform (plug-ins keep the device of SetDevice, so each device gets its own),
        /// or null when no plug-in serves the platform.
        /// </summary>
        public static IMugenPlugin GetPlugin(PluginMode mode, Guid platform)
        {
            Type type;
            lock (_lock)
                type = PluginTypes().FirstOrDefault(t => _platformOfType[t] == platform);
            return type == null ? null : Create(type, mode);
        }

        private static string NameOf(IMugenPlugin plugin)
        {
            try
            {
                if (!string.IsNullOrEmpty(plugin.PluginType))
                    return plugin.PluginType;
            }
            catch (Exception e)
            {
                Logger.Instance.Log("Plug-in " + plugin.GetType().FullName + " has no type name: " + e.Message, ErrorLevel.Warning);
            }
            return plugin.GetType().Name;
        }

        private static IMugenPlugin Create(Type type, PluginMode mode, bool configure = true)
        {
            try
            {
                var plugin = (IMugenPlugin)Activator.CreateInstance(type, mode);
                if (configure && Context != null)
                    plugin.ConfigureForShellInterface(Context);
                return plugin;
            }
            catch (Exception e)
            {
                Logger.Instance.Log("Plug-in " + type.FullName + " cannot be made: " + (e.InnerException ?? e).Message, ErrorLevel.Warning);
                return null;
            }
        }

        /// <summary>The plug-in classes, found once: in the loaded assemblies, then in the Plugins folder's dlls.</summary>
        private static List<Type> PluginTypes()
        {
            if (_pluginTypes != null)
                return _pluginTypes;

            var assemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
            if (Directory.Exists(PluginFolder))
            {
                var files = Directory.GetFiles(PluginFolder, "*.dll")
                    .Concat(Directory.GetDirectories(PluginFolder).SelectMany(d => Directory.GetFiles(d, "*.dll")));
                foreach (string file in files)
                {
                    try
                    {
                        string name = AssemblyName.GetAssemblyName(file).FullName;
                        if (!assemblies.Any(a => a.FullName == name))
                            assemblies.Add(Assembly.LoadFrom(file));
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.Log("Plug-in folder: " + file + " is not loaded: " + e.Message, ErrorLevel.Warning);
                    }
                }
            }

            string hardware = typeof(IMugenPlugin).Assembly.GetName().Name;
            var types = new List<Type>();
            foreach (Assembly assembly in assemblies.Where(a => a.GetReferencedAssemblies().Any(r => r.Name == hardware)))
            {
                Type[] candidates;
                try
                {
                    candidates = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // Types that cannot load here (e.g. WPF views under Mono) are skipped; the others still count.
                    candidates = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in candidates)
                {
                    try
                    {
                        if (type.IsClass && !type.IsAbstract && typeof(IMugenPlugin).IsAssignableFrom(type)
                            && type.GetConstructor(new[] { typeof(PluginMode) }) != null)
                            types.Add(type);
                    }
                    catch (Exception)
                    {
                        // A type whose base or interfaces cannot load is no plug-in.
                    }
                }
            }
            _platformOfType = new Dictionary<Type, Guid>();
            foreach (Type type in types)
            {
                IMugenPlugin plugin = Create(type, PluginMode.CmdLineEnabled, configure: false);
                if (plugin != null)
                    _platformOfType[type] = plugin.Platform;
            }
            _pluginTypes = types.Where(_platformOfType.ContainsKey).ToList();
            return _pluginTypes;
        }
    }
}
