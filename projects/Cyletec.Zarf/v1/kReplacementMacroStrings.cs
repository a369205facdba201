namespace Cyletec.Zarf.v1
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;


    /// <summary>
    /// This class contains string macros recognized as being special in a zarf (JSON editing only).
    /// Some are magic prefixed, but others aren't.
    /// They all also begin with an open brace: '{', 
    /// and end with a close brace: '}'.
    /// </summary>
    public static class kReplacementMacroStrings
    {

        /// <summary>
        /// Tells you where on the system that is replacing the zarf for install 
        /// (an absolute path), the zarf is going to wind up deployed.
        /// Device must choose what path this translates into.
        /// It is suggested that the NVN device app return the path to the content directory 
        /// of the application that's right there in the package
        /// (you can have new app packages immediately replace old app packages).
        /// Or, the NVN device app may choose a path known to it, like /sd/ZarfRepos,
        /// to define a location to receive the contents of the ['deploy-bin'] folder 
        /// intact before install.
        /// </summary>
        /// <returns>
        /// The ['deploy-bin'] path should translate to deployment of 'deploy-bin' 
        /// folder contents at AppCloud deployment time.
        /// </returns>
        [MacroForMagicTempDir]
        public const string ReplaceWithAbsoluteDeployBinPath = "{fulldir-deploy-bin}";

        /// <summary>
        /// Tells you where on the system that is replacing the zarf for install 
        /// (an absolute path), zarf content is going to wind up deployed to 
        /// (these are usually NDL files deployed to this path).
        /// Device must choose what path this translates into.
        /// It is suggested that the NVN device app return the path to the content directory 
        /// of the application that's right there in the package
        /// (you can have new app packages immediately replace old app packages).
        /// Or, the NVN device app may choose a path known to it, like /sd/ZarfRepos,
        /// to define a location to receive the contents of the ['deploy-bin'] folder 
        /// intact before install.
        /// </summary>
        /// <returns>
        /// The ['deploy-logic'] folder should be deployed in a place that doesn't 
        /// attract the attention of end users.
        /// </returns>
        [MacroForMagicTempDir]
        public const string ReplaceWithAbsoluteDeployLogicPath = "{fulldir-deploy-logic}";

        /// <summary>
        /// Tells you what the absolute path of the near-free-for-all on your local system should be
        /// (provides an idea as to where to write temporary files or scratch data that needs to be written).
        /// Device must choose what path this translates into.
        /// Please use an area that's always accessible like your temporary scratch partition
        /// </summary>
        /// <returns>
        /// The temp area should be writable by the processes that you expect to be tasked with performing 
        /// ZARF installation, as well as rollback.
        /// </returns>
        [MacroForMagicTempDir]
        public const string ReplaceWithAbsoluteTempPath = "{fulldir-temp}";

        /// <summary>
        /// Tells you what the absolute path to the emulated instance of the NVN environment is.
        /// Device must choose what path this translates into.
        /// KEY: This macro only exists in LOCAL ZARFs that 
        /// *ARE NEVER SUPPOSED TO BE SHIPPED BACK TO A PRODUCTION DEVICE*!
        /// </summary>
        /// <returns>
        /// The ['deploy-bin'] folder should be deployed in a place that doesn't 
        /// attract the attention of end users.
        /// </returns>
        public const string ReplaceWithAbsoluteEnvironmentPath = "{fulldir-local-env}";

        /// <summary>
        /// Tells you what the absolute path is to the install path as it was already specified in the JSON.
        /// Device must choose what path this translates into.
        /// It is suggested that the NVN device app return the path to the content directory 
        /// of the application that's right there in the package
        /// (you can have new app packages immediately replace old app packages).
        /// Or, the NVN device app may choose a path known to it, like /sd/ZarfRepos,
        /// to define a location to used as the top of your install/release path.
        /// (So if install-path was {some-dir}{some-release-name}{some-release-version}, 
        /// this would translate to be just {some-dir}).
        /// </summary>
        public const string ReplaceWithAbsoluteReleaseInstallPath = "{release-installdir}";

        /// <summary>
        /// Tells you what the release name is as specified by the author of the JSON.
        /// </summary>
        /// <returns>
        /// The release name in whatever encoding they've chosen to specify (they SHOULD use UTF8, but 
        /// are free to specify otherwise).
        /// </returns>
        public const string ReplaceWithReleaseName = "{release-name}";

        /// <summary>
        /// Tells you what the release version is as specified by the author of the JSON.
        /// If the release path specifier is {release-name}/{release-version}, and release-version is 6.0.0, 
        /// then expect 6.0.0 in the return value.
        /// </summary>
        public const string ReplaceWithReleaseVersion = "{release-version}";

        /// <summary>
        /// Tells you what the family name is as specified by the author of the JSON.
        /// </summary>
        public const string ReplaceWithFamilyName = "{family-name}";

        /// <summary>
        /// Tells you whether the NDI exec was launched in silent or gui mode
        /// </summary>
        public const string ReplaceNDIMode = "{ndi-gui-mode}";

        /// <summary>
        /// Tells you what the install directory is of NDI
        /// </summary>
        public const string ReplaceWithNDIInstallPath = "{ndi-installdir}";

        /// <summary>
        /// NDI installation program's temporary directory
        /// </summary>
        public const string ReplaceWithNDITempDirToken = "{ndi-tempdir}";

        /// <summary>
        /// A directory where NDI will help you download and place a package that will be installed by bit-upgrade
        /// </summary>
        public const string ReplaceWithNDIUpdateDirToken = "{ndi-updatedir}";
        
        /// <summary>
        /// Filled once by the static constructor and never reassigned, so every caller reads the
        /// same array of macro values.
        /// </summary>
        private static string[] s_all_names;

        /// <summary>
        /// Matches any brace-wrapped run of letters and hyphens, so a token holding digits or
        /// underscores is never seen as a macro candidate.
        /// </summary>
        private static System.Text.RegularExpressions.Regex s_regex;

        /// <summary>
        /// Exposes the array as a read-only list, but callers still share the same backing array.
        /// </summary>
        public static IReadOnlyList<string> Names { get { return s_all_names; } }

        /// <summary>
        /// Collects the values of all public constants above into the list of known macro names.
        /// </summary>
        static kReplacementMacroStrings()
        {
            // GetFields with no flags returns only public fields, so the private static fields are
            // left out and only the public string constants are collected.
            var all_fields = typeof(kReplacementMacroStrings).GetFields();

            int cnt = all_fields.Length;

            string[] names = new string[cnt];

            for (int n=0; n<cnt; n++)
            {
                // Every public field here is a string const, so GetRawConstantValue always yields
                // its literal; a public non-const field added later would make this throw during
                // type initialization.
                names[n] = (string)all_fields[n].GetRawConstantValue();
            }

            s_all_names = names;

            // Built after the names array so both are ready before any caller can reach
            // ContainsOurMacros.
            s_regex = new System.Text.RegularExpressions.Regex(@"{[-a-zA-Z]+}", RegexOptions.Compiled);
        }

        /// <summary>
        /// Returns true when every brace token in the text is a known macro, and also when the text
        /// holds no brace tokens at all; a null argument makes Matches throw.
        /// </summary>
        public static bool ContainsOurMacros(string p)
        {
            // Unknown text between braces only counts if it fits the pattern, so "{abc1}" is
            // ignored rather than rejected.
            var matches = s_regex.Matches(p);

            for (int n=0, m=matches.Count; n<m; n++)
            {
                if (matches[n].Success)
                {
                    // The comparison is ordinal and case-sensitive, so "{Release-Name}" is treated
                    // as unknown and fails the whole check.
                    if (!s_all_names.Contains(matches[n].Value))
                        return false;
                }
            }

            // The first unknown token returns false right away; reaching here means no unknown
            // token was found.
            return true;
        }
    }
}
