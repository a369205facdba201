using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Cyletec.DevInterface.CommandlineParser
{
    /// <summary>
    /// Type discovery over the loaded assemblies, tolerating assemblies whose types cannot be read.
    /// </summary>
    internal static class ReflectionHelper
    {
        public static IList<Assembly> CurrentlyLoadedAssemblies
        {
            get
            {
                return AppDomain.CurrentDomain.GetAssemblies();
            }
        }

        /// <summary>
        /// Overload for whatever collection of assemblies you want to look at
        /// </summary>
        public static IList<Type> FindParticipants(IList<Assembly> assemblies, string system_name)
        {
            return assemblies.SelectMany(asm => FindParticipants(asm, system_name)).ToList();
        }

        //****** By default com.apple.mono's ReflectionOnlyLoad is not supported. The OnlyReflectionLoaded path requires assemblies
        //****** to be pre-loaded. Since we don't know all of those exhaustively ahead of time, we eat the hit of full reflection
        private static List<Type> GetAssemblyTypes(Assembly assembly)
        {
            // Get all classes from the executing snapshot - KLUDGE: it's not ideal to have to guard against this exception
            var types = new List<Type>();
            // Any of these load failures leaves the assembly contributing no types instead of
            // stopping discovery.
            try
            {
                var safe_typelist = assembly.GetTypes();
                if (safe_typelist != null)
                    types = safe_typelist.ToList();
            }
            catch (System.IO.IOException)
            {
                // Does not have a disk image
            }
            catch (ArgumentException)
            {
                // the specified module cannot be loaded by the LoaderOptimization.domain setting on the current thread.
            }
            catch (NotSupportedException)
            {
                // dynamic assembly 
            }
            catch (AmbiguousMatchException)
            {
            }
            catch (TypeLoadException)
            {
                // This can happen with odd assemblies. Don't know the root cause
            }
            catch (ReflectionTypeLoadException)
            {
                // This can happen with odd assemblies. Don't know the root cause
            }

            return types;
        }
        /// <summary>
        /// Find all classes tagged with the desired participation info, prune out everything else we found
        /// </summary>
        public static IList<Type> FindParticipants(Assembly which_assembly, string system_name)
        {
            var result = new List<Type>();

            // Get all classes from the executing snapshot - KLUDGE: it's not ideal to have to guard against this exception
            // NO HDD in ASP.NET 
            var types = GetAssemblyTypes(which_assembly);
            if (!types.Any())
                return result;

            // A type counts only if its participation attribute names exactly this system. The
            // comparison is ordinal and case-sensitive.
            result = types.Where(t => {
                try
                {
                    // Locate classes that declare that they are to be treated as participants
                    if (t != null)
                    {
                        var pa = t.GetCustomAttribute<FullParticipationWithAttribute>();
                        if (pa == null)
                            return false;

                        // Okay - we actually okay, but is it good to be good? 
                        // This extra check insures both type participants correctly blag their participation
                        if (pa.SystemName != system_name)
                            return false;

                        return true;
                    }
                }
                catch (System.IO.IOException)
                {
                    // Does not have a disk image
                }
                catch (ArgumentException)
                {
                    // the specified module cannot be loaded by the LoaderOptimization.domain setting on the current thread.
                }
                catch (NotSupportedException)
                {
                    // dynamic assembly 
                }
                catch (AmbiguousMatchException)
                {
                }
                catch (TypeLoadException)
                {
                    // This can happen with odd assemblies. Don't know the root cause
                }
                catch (ReflectionTypeLoadException)
                {
                    // This can happen with odd assemblies. Don't know the root cause
                }

                // A type whose attribute cannot be read is treated as not participating.
                return false;
            }).ToList();

            return result;
        }

        /// <summary>
        /// List a bunch of assemblies. Find all of the types and return the ones in the desired namespace
        /// </summary>
        public static IList<Type> FindClassesInNamespace(IList<Assembly> assemblies, string name_space)
        {
            // Really just a loop over a 'step' version
            return assemblies.SelectMany(asm => FindClassesInNamespace(asm, name_space)).ToList();
        }
        /// <summary>
        /// Find all types (both public and internal) in the given namespace
        /// </summary>
        public static IList<Type> FindClassesInNamespace(Assembly which_assembly, string name_space)
        {
            var result = new List<Type>();

            // Get all classes from the executing snapshot - KLUDGE: it's not ideal to have to guard against this exception
            // NO HDD in ASP.NET 
            var types = GetAssemblyTypes(which_assembly);
            if (!types.Any())
                return result;

            // Locate classes with the expected namespace
            result = types.Where(t => {
                // This is an exact namespace match. Types in child namespaces are not included.
                if (t != null && string.Equals(t.Namespace, name_space, StringComparison.InvariantCulture))
                    return true;
                return false;
            }).ToList();

            return result;
        }

    }
}
