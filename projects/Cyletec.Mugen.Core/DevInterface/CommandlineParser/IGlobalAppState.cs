using Cyletec.Mugen;



namespace Cyletec.DevInterface.CommandlineParser
{
    /// <summary>Application level state that scripting can control and probe.</summary>
    public interface IGlobalAppState : ICacheManager
    {
        /// <summary>Number of seconds to wait before a request should timeout.</summary>
        int SecondsBeforeTimeout { get; }

        /// <summary>User defined default devkit.</summary>
        gsDevkitSelector DefaultDevkit { get; }

        /// <summary>True if application should show results for menus, False if it should auto-accept defaults.</summary>
        bool InteractiveMode { get; set; }

        /// <summary>User defined default environment to use.</summary>
        gsEnvironmentSelector DefaultEnvironment { get; set; }

        /// <summary>User defined login selector (default or manual).</summary>
        gsLoginSelector Login { get; set; }

        /// <summary>True for no output at all from the application, unless there is an error of some sort.</summary>
        bool QuietMode { get; set; }

        /// <summary>When true, automatically removes globally-defined environments after a final command has been issued. Default is true.</summary>
        bool RemoveGlobalsAfterLastEnv { get; set; }

        /// <summary>True to format machine-specific date strings using the user's "Current Culture" settings; defaults to false.</summary>
        bool UseDataLocale { get; set; }

        /// <summary>
        /// True if executing the "help" command should conclude a batch, false if it should not.  Defaults to false.  Does not affect help for "show command" or "show command version"
        /// </summary>
        bool HelpCmdSaysStop { get; set; }
    }
}
