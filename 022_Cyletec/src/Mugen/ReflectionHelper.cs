using Cyletec.NDI.AppStateCheckpoints;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Cyletec.Mugen
{
    public static class ReflectionHelper
    {
        public static object CreateObjectByName(string name)
        {
            // Get the type!
            Type type = GetTypeByName(name);
            // if the type wasn't found, return null
            if (type == null)
            {
                return null;
            }
            // Bring forth this new life.
            object instance = null;
            Exception exception = null;
            try
            {
                // Needs a public parameterless constructor; the listed failures are logged and
                // give null, while any other exception propagates.
                instance = Activator.CreateInstance(type);
            }
            catch (System.ArgumentException e)
            {
                exception = e;
            }
            catch (System.NotSupportedException e)
            {
                exception = e;
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                exception = e;
            }
            catch (System.MethodAccessException e)
            {
                exception = e;
            }
            catch (System.MemberAccessException e)
            {
                exception = e;
            }
            catch (System.Runtime.InteropServices.InvalidComObjectException e)
            {
                exception = e;
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                exception = e;
            }
            catch (System.TypeLoadException e)
            {
                exception = e;
            }
            // If these errors occur, log and then return null
            if (exception != null)
            {
                Logger.Instance.Log(string.Format("Unable to create instance of type '{0}'", name), ErrorLevel.Info, true);
                Logger.Instance.Log(exception, true);
            }

            return instance;
        }

        private static Dictionary<string, Type> controlTypeMap = new Dictionary<string, Type>();

        /// <summary>
        /// Helper method to obtain the System.Type for a fully qualified type name.
        /// </summary>
        /// <param name="name">The fully qualified name for the type.
        /// For example: Wpf.Framework.Controls.MainDisplayPanel, ExampleApp.Wpf</param>
        /// <returns>The Type object for the associated name, or null if not found.</returns>
        public static Type GetTypeByName(string name)
        {
            Type type = null;
            // If it's been indexed before, just get it from the dictionary
            if (!controlTypeMap.TryGetValue(name, out type))
            {
                // first try the current executing assembly
                Assembly mugenAsm = Assembly.GetExecutingAssembly();
                type = GetTypeFromMugenAssembly(mugenAsm, name);
                if (type == null)
                {
                    foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        // Test for equality first when possible to avoid unnecessary calls to GetTypeFromMugenAssembly.
                        if (asm.GetHashCode() != mugenAsm.GetHashCode())
                        {
                            type = GetTypeFromMugenAssembly(asm, name);
                            if (type != null)
                            {
                                break;
                            }
                        }
                    }
                }
                if (type == null)
                {
                    return null;
                }
            }
            return type;
        }

        public static Type GetTypeFromMugenAssembly(Assembly asm, string fullControlName)
        {
            if (asm == null || string.IsNullOrEmpty(fullControlName))
            {
                throw new ArgumentNullException();
            }

            Type controlType = null;
            try
            {
                // Only assemblies that pass Utils.IsValidNDIAssembly are searched. The type lookup
                // is case-sensitive and does not throw when the type is not found.
                if (Utils.IsValidNDIAssembly(asm))
                {
                    controlType = asm.GetType(fullControlName, false, false);
                }
            }
            catch (ApplicationException e)
            {
                // An ApplicationException from the check is rethrown as an installation-corrupted
                // error, with the original as the inner exception.
                throw new ApplicationException(Localization.Utilities_InstallationCorrupted, e);
            }
            catch (ArgumentException)
            {
                // One of the loaded assemblies (like ddl files) garbage exceptions are ok.
            }
            catch (IOException)
            {
                // Not a .NET exe? happens for visual studio something or other.
            }
            catch (BadImageFormatException)
            {
                // Also happens for internal events that visual studio wants; just ignore.
            }

            return controlType;
        }

        
    }
}
