using Cyletec.Mugen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Cyletec.DevInterface.CommandlineParser
{
    /// <summary>
    /// Reflection lookups over the loaded assemblies. Assemblies or types that fail to load are
    /// silently left out rather than stopping discovery.
    /// </summary>
    internal static class ReflectionHelper
    {
        /// <summary>
        /// Only assemblies already loaded at call time are searched, so an assembly loaded later is
        /// never scanned.
        /// </summary>
        public static IList<Assembly> CurrentlyLoadedAssemblies
        {
            get
            {
                return AppDomain.CurrentDomain.GetAssemblies();
            }
        }


        public static IList<Type> FindParticipants(IList<Assembly> assemblies, string system_name)
        {
            return assemblies.SelectMany(asm => FindParticipants(asm, system_name)).ToList();
        }

        /// <summary>
        /// Returns an empty list for any listed load failure. A ReflectionTypeLoadException drops
        /// the whole assembly, including the types that did load.
        /// </summary>
        static List<Type> GetAssemblyTypes(Assembly assembly)
        {
            List<Type> types = new List<Type>();
            try
            {
                Type[] exposed_types = assembly.GetTypes();
                if (exposed_types != null)
                {
                    types = exposed_types.ToList();
                }
            }
            catch (System.IO.IOException)
            {
                ; // eat the exception if any are caught
            }
            catch (ArgumentException)
            {
            }
            catch (NotSupportedException)
            {
                // hey something is very wrong if this gets the call!
            }
            catch (AmbiguousMatchException)
            {
                ; // same as above
            }
            catch (TypeLoadException)
            {
            }
            catch (ReflectionTypeLoadException)
            {
                // some types in that assembly didn't load; the assembly is skipped
            }

            return types;
        }

        /// <summary>
        /// A type qualifies only when it has FullParticipationWithAttribute and its SystemName
        /// matches exactly, case-sensitive.
        /// </summary>
        public static IList<Type> FindParticipants(Assembly which_assembly, string system_name)
        {
            List<Type> return_types = new List<Type>(); // default to an empty list
            var assembly_types = GetAssemblyTypes(which_assembly);
            if (!assembly_types.Any())
            {
                return return_types;
            }

            return_types = assembly_types
                        .Where(t =>
                        {
                            try
                            {
                                if (t != default(Type))
                                {
                                    var interesting_attr = t.GetCustomAttribute<Cyletec.Mugen.FullParticipationWithAttribute>();
                                    if (interesting_attr == null)
                                    {
                                        return false;
                                    }
                                    if (interesting_attr.SystemName != system_name)
                                    {
                                        return false;
                                    }

                                    // If nullref ex "couldn't interpret this type" then
                                    // one of the lower level project/solution references
                                    // is likely missing or wrong.
                                    // (models not referenced by the client library)

                                    return true;
                                }
                            }
                            catch (System.IO.IOException)
                            {
                                ; // eat the exception if any are caught
                            }
                            catch (ArgumentException)
                            {
                            }
                            catch (NotSupportedException)
                            {
                                // hey something is very wrong if this gets the call!
                            }
                            catch (AmbiguousMatchException)
                            {
                                ; // same as above
                            }
                            catch (TypeLoadException)
                            {
                            }
                            catch (ReflectionTypeLoadException)
                            {
                                // Also we can't even deal with a type here because it wasn't loaded!
                            }
                            // Any of the caught exceptions for a single type excludes only that
                            // type, not the assembly.
                            return false;
                        })
                        .ToList();
            return return_types;
        }

        public static IList<Type> FindClassesInNamespace(IList<Assembly> assemblies, string name_space)
        {
            return assemblies.SelectMany(asm => FindClassesInNamespace(asm, name_space)).ToList();
        }

        /// <summary>
        /// The namespace must match exactly. Types in child namespaces are not included.
        /// </summary>
        public static IList<Type> FindClassesInNamespace(Assembly which_assembly, string name_space)
        {
            List<Type> return_types = new List<Type>(); // default to an empty list
            var assembly_types = GetAssemblyTypes(which_assembly);
            if (assembly_types.Count() == 0)
            {
                return return_types;
            }

            return_types = assembly_types
                        .Where(t =>
                        {
                                    if (t != default(Type) && string.Equals(t.Namespace, name_space, StringComparison.InvariantCulture))
                                    {
                                        return true;
                                    }
                            return false;
                        })
                        .ToList();
            return return_types;
        }


    }
}
