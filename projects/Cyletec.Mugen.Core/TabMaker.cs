using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Unity;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Builds tab view models from IMugenTabModule types found in assemblies that pass the TORRALIX
    /// validity check.
    /// </summary>
    public class TabMaker:IDisposable
    {
        private const string ModulesFolder = "Modules";

        public List<IMugenTabModule> Modules { get; private set; }
        private IUnityContainer Container { get; set; }

        public TabMaker(IUnityContainer unity)
        {
            Container = unity;
        }

        /// <summary>
        /// Collects the assemblies of the app domain and of the modules folder and keeps the valid
        /// M.U.G.E.N. tab modules they define, ordered by their preferred tab order
        /// </summary>
        public void ImportModules()
        {
            List<Assembly> foundAssemblies = new List<Assembly>();
            List<IMugenTabModule> preOrdered = new List<IMugenTabModule>();
            List<IMugenTabModule> output = new List<IMugenTabModule>();
            // Reset first so that Modules is empty, not stale, if an exception escapes partway
            // through.
            Modules = new List<IMugenTabModule>();

            IEnumerable<string> possibleDlls = GetPossibleModuleDlls();
            
            foreach (Assembly currAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    foundAssemblies.Add(currAssembly);
                }
                catch
                {
                    //For tabs being exported from assemblies with dependency issues
                }
            }

            foreach (string filename in possibleDlls)
            {
                try
                {
                    Assembly possibleAssembly = Assembly.LoadFrom(filename);

                    foundAssemblies.Add(possibleAssembly);
                }
                catch
                {
                    //Assemblies that can't be loaded, just moving on to the next one
                }
            }

            // Distinct drops assemblies that were both already loaded and found in the folder;
            // sorting by full name keeps the load order stable.
            foreach (Assembly assembly in foundAssemblies.Distinct().OrderBy(a => a.FullName))
            {
                try
                {
                    preOrdered.AddRange(LoadModulesFromAssembly(assembly));
                }
                catch (Exception ex) when (!(ex is ApplicationException))
                {
                    // A module that cannot load here (one bound to WPF, under Mono) is left out;
                    // the validity check's ApplicationException still ends the start.
                    Logger.Instance.Log(ex);
                }
            }

            // Each module is checked a second time by its own type's assembly; a failed check
            // throws an installation-corrupted error rather than quietly skipping the module.
            foreach (IMugenTabModule module in preOrdered.OrderBy(t => t.TabPreferredOrder))
            {
                Assembly moduleAssembly = module.GetType().Assembly;
                try
                {
                    //Confirm that the TM was not built from an external source
                    if (Utils.IsValidNDIAssembly(moduleAssembly))
                    {
                        output.Add(module);
                    }
                }
                catch (ApplicationException ex)
                {
                    throw new ApplicationException(Localization.Utilities_InstallationCorrupted, ex);
                }
            }

            // Modules is replaced only after every module has been checked.
            Modules = output;
        }

        private IEnumerable<IMugenTabModule> LoadModulesFromAssembly(Assembly assembly)
        {
            // Types in assemblies that fail validation are never registered in the container.
            if (!Utils.IsValidNDIAssembly(assembly))
                yield break;

            var ourTypes = assembly.DefinedTypes.Where(t => t.ImplementedInterfaces.Contains(typeof(IMugenTabModule))); //this aggregates all the types we're interested in
            foreach (var type in ourTypes)
            {
                // Registration is named after the type name, so two modules with the same name in
                // different namespaces overwrite each other; the container-controlled lifetime
                // makes every later resolve return the same instance.
                Container.RegisterType(typeof(IMugenTabModule), type, type.Name, new Unity.Lifetime.ContainerControlledLifetimeManager());
                yield return Container.Resolve<IMugenTabModule>(type.Name);
            }
        }

        private IEnumerable<string> GetPossibleModuleDlls()
        {
            //dlls need to go in install_folder\Modules\Whatever
            string modulesFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ModulesFolder);
            // A missing folder gives no extra modules and is not treated as an error.
            if (!Directory.Exists(modulesFolder))
                return Enumerable.Empty<string>();

            List<string> filesFound = Directory.GetFiles(modulesFolder, "*.dll").ToList();
            // The search goes exactly one level down: Modules\*.dll and Modules\X\*.dll, never
            // deeper.
            string[] directories = Directory.GetDirectories(modulesFolder, "*", SearchOption.TopDirectoryOnly);
            foreach (string directory in directories)
                filesFound.AddRange(Directory.GetFiles(directory, "*.dll"));

            return filesFound;
        }

        public class ModuleAssemblyComparer : IComparer<Assembly>
        {
            /// <summary>
            /// Ranks an assembly after any assembly it references directly; unrelated pairs compare
            /// as equal, so this is not a full ordering.
            /// </summary>
            public int Compare(Assembly x, Assembly y)
            {
                if (x.GetReferencedAssemblies().Any(an => an.FullName == y.FullName))
                    return 1;
                if (y.GetReferencedAssemblies().Any(an => an.FullName == x.FullName))
                    return -1;
                return 0;
            }
        }

        public void Dispose()
        {
          
        }

        public IList<TabItemViewModel> CreateTabs()
        {
            List<TabItemViewModel> tabs = new List<TabItemViewModel>();
            foreach (IMugenTabModule module in Modules.OrderBy(o => o.TabPreferredOrder).ToList())
            {
                // CreateTabContent is called once here as a test and again later through the
                // passed delegate, so modules must allow repeated calls.
                if (module.CreateTabContent() != null)
                {
                    TabItemViewModel tab = new TabItemViewModel(module,
                                                           module.CreateTabContent);

                    tabs.Add(tab);
                }
            }
            return tabs;
        }
    }
}
