using System;
using System.Linq;
using Unity;
using Unity.Resolution;

namespace Cyletec.NDI.Infrastructure.IoC
{
	/// <summary>Inversion of control service locator.</summary>
	public static class ServiceLocator
	{
		#region Private Variables

		/// <summary>
		/// Holds the one container shared by every caller; stays null until Initialize runs, and
		/// every Get fails before then.
		/// </summary>
		private static IUnityContainer _unity;

		#endregion

		#region Public Methods

		/// <summary>Initialize the service locator and store the IUnity container.</summary>
		public static void Initialize(IUnityContainer unity)
		{
			if (unity == null) { throw new ArgumentNullException("unity"); }
			_unity = unity;
		}

		/// <summary>Attempt to get a dependency from the Unity service locator.</summary>
		public static T Get<T>(params Tuple<string, object>[] args)
		{
			ValidateInitialization();

			// Each tuple becomes a constructor parameter override, matched by parameter name
			// (Item1) with Item2 as the value; no tuples means plain resolution.
			var overrides = args.Select(a => new ParameterOverride(a.Item1, a.Item2)).Cast<ResolverOverride>().ToArray();
			return _unity.Resolve<T>(overrides);
		}

		/// <summary>Attempt to get a dependency from the Unity service locator.</summary>
		public static object Get(Type type)
		{
			ValidateInitialization();
			return _unity.Resolve(type);
		}

		/// <summary>Validate that the service locator has been initialized.</summary>
		private static void ValidateInitialization()
		{
			// Guards both Get overloads so a call made before Initialize fails here rather than on
			// a null container.
			if (_unity == null) { throw new Exception("ServiceLocator has not been properly initialized."); }
		}

		/// <summary>Gets if the service locator has been initialized.</summary>
		public static bool IsInitialized => _unity != null;

		/// <summary>Cleanup resources used by the service locator.</summary>
		public static void Dispose()
		{
			// The field is not cleared, so IsInitialized still reports true after this call.
			_unity?.Dispose();
		}

		#endregion
	}
}
