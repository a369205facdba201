namespace Cyletec.Mugen
{
	using Cyletec.NDI.Utilities;
	using System;
	using System.Collections.Generic;
	using System.Reflection;

	/// <summary>
	/// Resolves types by full name, first in this assembly and then in other loaded assemblies, and
	/// only from assemblies that pass Utils.IsValidNDIAssembly.
	/// </summary>
	public static class ReflectionHelper
	{
		/// <summary>
		/// Read in GetTypeByName but never written here, so every lookup currently searches the
		/// assemblies again.
		/// </summary>
		private static Dictionary<string, Type> controlTypeMap = new Dictionary<string, Type>();

		/// <summary>
		/// Returns null when the type is not found or cannot be constructed. Construction failures
		/// are logged, not thrown; other exception types still propagate.
		/// </summary>
		public static object CreateObjectByName(string name)
		{
			Type type = GetTypeByName(name);
			if (type == null)
			{
				return null;
			}
			else
			{
				object obj = null;
				Exception exception = null;
				try
				{
					// Needs a public parameterless constructor; without one, a
					// MissingMethodException (a MemberAccessException) is logged and null is
					// returned.
					obj = Activator.CreateInstance(type);
				}
				catch (ArgumentException e)
				{
					exception = e;
				}
				catch (NotSupportedException e)
				{
					exception = e;
				}
				catch (TargetInvocationException e)
				{
					exception = e;
				}
				catch (MethodAccessException e)
				{
					exception = e;
				}
				catch (MemberAccessException e)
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

				if (exception != null)
				{
					Logger.Instance.Log(string.Format("Unable to create instance of type '{0}'", name), ErrorLevel.Error, true);
					Logger.Instance.Log(exception, true);
				}
				return obj;
			}
		}

		/// <summary>
		/// Get type in this assembly, otherwise use type in foreign typed in UI configuration
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static Type GetTypeByName(string name)
		{
			Type type = null;
			// A null name makes TryGetValue throw ArgumentNullException before any assembly is
			// searched.
			if (!controlTypeMap.TryGetValue(name, out type))
			{
				// NOTE: changing this to Assembly.GetCallingAssembly will cause the
				// function to fail. It's called from Model - not the assembly we're
				// looking for. Don't change!
				Assembly currentAssembly = Assembly.GetExecutingAssembly();
				// look for assembly used for installation
				type = GetTypeFromMugenAssembly(currentAssembly, name);
				if (type == null)
				{
					// look in other assemblies OMAS might be configured to use as well
					Assembly[] asmList = AppDomain.CurrentDomain.GetAssemblies();
					// Stops at the first assembly that yields the type, so if two assemblies
					// define the same full name, load order decides which one wins.
					foreach (Assembly asm in asmList)
					{
						// Skips the executing assembly, which was already searched above.
						if (asm.GetHashCode() != currentAssembly.GetHashCode())
						{
							type = GetTypeFromMugenAssembly(asm, name);
							if (type != null)
								break;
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

		/// <summary>
		/// Get control type from assembly by full control name with namespace (i.e. Cyletec.Mugen.Resources.UI.ControlName)
		/// </summary>
		/// <param name="asm">Assembly to search for control</param>
		/// <param name="fullControlName">Full name of control/class (namespace + control name)</param>
		/// <returns>Type for the desired control from the given asembly; null if not found</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when one of the arguments has a null value.</exception>
		public static Type GetTypeFromMugenAssembly(Assembly asm, string fullControlName)
		{
			// An empty name also throws ArgumentNullException, not ArgumentException.
			if (asm == null || string.IsNullOrEmpty(fullControlName))
			{
				throw new System.ArgumentNullException();
			}
			Type type = null;
			try
			{
				// Only validated assemblies are searched; others yield null without being probed.
				if (Utils.IsValidNDIAssembly(asm))
				{
					type = asm.GetType(fullControlName, false);
				}
			}
			catch (System.ApplicationException ex)
			{
				// installation is corrupted, should not proceed
				throw new System.ApplicationException(Cyletec.Mugen.Localization.Utilities_InstallationCorrupted, ex);
			}
			catch (System.ArgumentException)
			{
				// ignore, non fatal
			}
			catch (System.IO.IOException)
			{
				// ignore, non fatal
			}
			catch (System.BadImageFormatException)
			{
				// ignore, non fatal, impossible to open this assembly (not a NDI UI assembly)
			}

			return type;
		}
	}
}
