using System.Collections.Generic;

namespace Cyletec.Mugen {
	public interface IConfigurationService {
		/// <summary>
		/// Gets the global application config file.
		/// </summary>
		/// <value>The global application config file.</value>
		string GlobalAppConfigFile { get; }

		/// <summary>
		/// Returns only the non-empty entries of an appSettings-style section.
		/// </summary>
		Dictionary<string, string> GetConfigurationSection(string sectionName);
	}
}
