/*
 * A process-wide singleton that discovers tab modules, initializes them against a Unity container,
 * and builds tab and settings view models from them. ImportModules collects modules from loaded
 * assemblies and from a Modules folder, keeping those whose assembly passes IsValidNDIAssembly.
 * Container must be set before ImportModules and InitializeModules, and Modules is null until
 * ImportModules runs, so the tab-building methods depend on that call. syncLock serializes import,
 * initialization and settings-tab creation; CreateTabs and ShutdownTabModules do not take it.
 */
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Cyletec.Mugen
{
    public class TabMaker
    {
        /// <summary>
        /// Static, so every caller of the singleton shares this one lock.
        /// </summary>
        private static object syncLock = new object();
        private static TabMaker _Singleton = new TabMaker();
        public static TabMaker Singleton
        {
            get
            {
                return _Singleton;
            }
        }

        private readonly string MODULES_FOLDER = "Modules";
        /// <summary>
        /// Read from Localization when the singleton is constructed, so it holds the header text
        /// current at that moment; CreateTabs compares against it.
        /// </summary>
        private readonly string TAB_WITH_LOGIN = Localization.InstallerDesktopView_InstallerTabHeader;

        private TabMaker() { }

        /// <summary>
        /// ImportMany marks Modules for MEF composition; in this class it is assigned directly by
        /// ImportModules.
        /// </summary>
        [ImportMany(typeof(IMugenTabModule))]
        public List<IMugenTabModule> Modules { get; private set; }

        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Discovers modules, checks each assembly again, and replaces Modules with the valid ones
        /// sorted by TabPreferredOrder.
        /// </summary>
        public void ImportModules()
        {
            if (Container == null)
            {
                throw new ArgumentNullException("Container");
            }

            lock (syncLock)
            {
                var modules = new List<IMugenTabModule>();
                var NDIModules = new List<IMugenTabModule>();
                // Reset first, so if the wrapped ApplicationException below escapes, Modules is
                // left as an empty list rather than the previous one.
                Modules = new List<IMugenTabModule>();

                //Load from AppDomain
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // LoadModulesFromAssembly is a lazy iterator, so its validity check and each
                    // instance creation run inside AddRange. Any failure there is swallowed here
                    // and that assembly is skipped.
                    try
                    {
                        modules.AddRange(LoadModulesFromAssembly(assembly));
                    }
                    catch { }
                }

                //Load from modules folder
                foreach (var fileName in GetPossibleModuleDlls())
                {
                    try
                    {
                        Assembly assembly = Assembly.LoadFile(fileName);
                        modules.AddRange(LoadModulesFromAssembly(assembly));

                    }
                    catch { }
                }

                // OrderBy is stable, so modules with equal TabPreferredOrder keep their discovery
                // order in the final list.
                foreach (var module in modules.OrderBy(t => t.TabPreferredOrder))
                {
                    var assemblyType = module.GetType();
                    var assembly = assemblyType.Assembly;

                    try
                    {
                        if (assembly.IsValidNDIAssembly())
                        {
                            NDIModules.Add(module);
                        }
                    }
                    catch (ApplicationException ex)
                    {
                        // Only ApplicationException from the validity check is wrapped with the
                        // installation-corrupted message; other exception types propagate as they
                        // are.
                        throw new ApplicationException(Localization.Utilities_InstallationCorrupted, ex);
                    }
                }

                Modules = NDIModules;
            }
        }

        /// <summary>
        /// Initializes modules in preferred order. The first ApplicationException is wrapped and
        /// rethrown, leaving later modules uninitialized.
        /// </summary>
        public void InitializeModules()
        {
            if (Container == null)
            {
                throw new ArgumentNullException("Container");
            }
            if (Modules == null)
            {
                throw new ArgumentNullException("Modules");
            }

            lock (syncLock)
            {
                foreach (var module in Modules.OrderBy(t => t.TabPreferredOrder))
                {
                    try
                    {
                        module.InitializeModule(Container);
                    }
                    catch (ApplicationException ex)
                    {
                        throw new ApplicationException(Localization.Utilities_InstallationCorrupted, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Yields nothing for an assembly that fails IsValidNDIAssembly; otherwise it yields one
        /// new instance per defined type that implements IMugenTabModule.
        /// </summary>
        private IEnumerable<IMugenTabModule> LoadModulesFromAssembly(Assembly assembly)
        {

            if (false == assembly.IsValidNDIAssembly())
            {
                yield break;
            }

            var moduleTypes = assembly.DefinedTypes.Where(t => t.ImplementedInterfaces.Contains(typeof(IMugenTabModule)));
            foreach (var typeInfo in moduleTypes)
            {
                // Activator.CreateInstance needs a public parameterless constructor; when it
                // throws, the exception surfaces in the caller's AddRange.
                yield return Activator.CreateInstance(typeInfo) as IMugenTabModule;
            }
        }

        /// <summary>
        /// Lists .dll files directly in Modules and in each of its immediate subfolders; for
        /// example, Modules/A/x.dll is included, but Modules/A/B/y.dll is not.
        /// </summary>
        private IEnumerable<string> GetPossibleModuleDlls()
        {
            var modulesFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, MODULES_FOLDER);
            var possibleDllNames = Directory.GetFiles(modulesFolder, "*.dll").ToList();

            //Grab any DLLs one directory layer down, as well
            var directories = Directory.GetDirectories(modulesFolder, "*", SearchOption.TopDirectoryOnly);
            foreach (var directory in directories)
            {
                possibleDllNames.AddRange(Directory.GetFiles(directory, "*.dll"));
            }

            return possibleDllNames;
        }

        /// <summary>
        /// Calls ShutdownModule in list order without the lock; an exception from one module stops
        /// the rest.
        /// </summary>
        public void ShutdownTabModules()
        {
            if (Modules == null || Modules.Count == 0)
            {
                return;
            }

            foreach (var module in Modules)
            {
                module.ShutdownModule();
            }
        }

        /// <summary>
        /// Builds a tab for each module in preferred order that returns non-null content, and
        /// records where the login tab landed.
        /// </summary>
        public IList<TabItemViewModel> CreateTabs(UIApplicationState appState)
        {
            var tabs = new List<TabItemViewModel>();

            int index = -1;

            foreach (var tab in Modules.OrderBy(o => o.TabPreferredOrder).ToList())
            {
                // CreateTabContent is called here only as a test. The tab keeps the method itself,
                // so content is created again whenever EntryStep is read.
                if (tab.CreateTabContent() == null)
                {
                    continue;
                }

                // index counts only tabs actually added. Example: modules A (null content), B, and
                // C whose header matches TAB_WITH_LOGIN give B index 0, C index 1, and
                // IndexOfLoginTab 1.
                ++index;

                var tabItem = new TabItemViewModel(tab, tab.CreateTabContent);
                // If no header matches, IndexOfLoginTab is left unchanged.
                if (tab.TabHeader.Equals(TAB_WITH_LOGIN, StringComparison.CurrentCulture))
                {
                    appState.IndexOfLoginTab = index;
                }

                tabs.Add(tabItem);
            }

            return tabs;
        }

        /// <summary>
        /// Collects settings content from each module in preferred order. A module that throws or
        /// returns null is left out; for example, UpdateTabModule is left out when its control
        /// cannot be created.
        /// </summary>
        public IList<MugenTabModuleSettingsContent> CreateSettingsTabs()
        {
            lock (syncLock)
            {
                var settingsContents = new List<MugenTabModuleSettingsContent>();

                foreach (var module in Modules.OrderBy(module => module.TabPreferredOrder))
                {
                    MugenTabModuleSettingsContent settingsContent = null;

                    try
                    {
                        settingsContent = module.CreateSettingsContent();
                    }
                    catch
                    {
                        //Skip - we don't care
                    }

                    if (settingsContent != null)
                    {
                        settingsContents.Add(settingsContent);
                    }
                }

                return settingsContents;
            }
        }
    }
}
