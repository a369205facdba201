using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ProtoBuf;

namespace Cyletec.Zarf.v1
{
    /// <summary>
    /// One step of an install, uninstall, prerequisite or post-install list. Protobuf tags 1 to 9
    /// are part of the stored format and must not be renumbered.
    /// </summary>
    [ProtoContract]
    public class Command
    {
        /// <summary>
        /// In JSON this is written as the EnumMember string, for example "External-Cmd", not as the
        /// member name.
        /// </summary>
        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(1)]
        public HandlerKind Handler { get; set; }

        //This should usually be the full or partial filename (ex an exe, a .msi, a .cmd, or whatever).  
        //For powershell the filename and parameters should be separate, as powershell has parameters
        // which must be supplied to its interpreter, ie.
        //  powershell powershellFilename -noninteractive -executionpolicy Bypass - windowstyle hidden
        //
        //Please refer to powershell command line help for explanation of the various powershell parameters
        [ProtoMember(2)]
        public string CmdSpecifier { get; set; }

        //These are the parameters or arguments supplied to the command as specified above
        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(3)]
        public IList<string> CmdArgs { get; set; }

        //This is a list of others values that we'll accept as a success. Usually this will be 0, but if for example
        //you execute a command, and it errors, generating a return code of 5 or whatever, you can put that down as a 
        //permitted return code 
        [ProtoMember(4)]
        public ICollection<int> SuccessReturnCodes { get; set; }

        //This is used when telling ZarfManager which external dependencies have a particular problem.  This tells
        //us which item to offer for download/update, etc. 
        [ProtoMember(5)]
        public string WhichExternalDependency { get; set; }

        // Allows to choose what action we will take if the command fails (what we'll tell the user)
        // defaults to the DoNothing but user can set it to alert the user, or to print stdout, 
        // stderr, or all of what the command printed
        [ProtoMember(6)]
        public FailureAction? OnFailure { get; set; }

        // If this is a command which is ALSO supposed to register something with the dashboard, then this object
        // will be non-null and it will tell us what we want to show the customer
        [ProtoMember(7)]
        public DashboardDetails DashboardDetails { get; set; }

        //Sometimes you want to run a command only if another component or product is present or
        //not present.  "Present" here means either if it is in the process of being installed (not
        //yet fully committed) or is fully installed.
        [ProtoMember(8)]
        public PredicateKind Predicate { get; set; }

        /// <summary>
        /// Normalize turns an empty list here into null, so an empty list is never serialized.
        /// </summary>
        [ProtoMember(9)] // Note: usually "null", unless there is a predicate that needs to be preserved in serialized data
        public IList<string> PredicateArgs { get; set; }


        //Handy for debugging, but probably isn't used outside of that
        public override string ToString()
        {
            // Indented JSON of the whole command, nested DashboardDetails included.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Call this before serializing. It turns an empty SuccessReturnCodes or PredicateArgs into
        /// null so that only null or a non-empty list is ever written. Null lists stay untouched,
        /// so calling it twice is harmless.
        /// </summary>
        public void Normalize()
        {
            if ((SuccessReturnCodes != null) && (!SuccessReturnCodes.Any()))
            {
                // Newtonsoft.JSON serializer can't quite COMPLETELY comply with the JSON schema because this is an array
                // and can't be specified as "minLength": 1, has a different default when doing serialization (makes it into
                // an empty vs a null), etc. so we have to fix this. When we attempt to Serialize<Command>(), it will throw
                // an error, if we don't do this
                SuccessReturnCodes = null;
            }
            if ((PredicateArgs != null) && (!PredicateArgs.Any()))
            {
                // Same problem as for SuccessReturnCodes in that Newtonsoft can't comply with the JSON schema per above comment.
                PredicateArgs = null;
            }
        }

        /// <summary>
        /// The EnumMember values are the JSON spellings. Renaming one stops existing packages from
        /// deserializing.
        /// </summary>
        [JsonConverter(typeof(DeclaredNameEnumConverter))]
        public enum HandlerKind
        {
            [EnumMember(Value = "Internal-Parser")]
            InternalParser,
            [EnumMember(Value = "External-Cmd")]
            ExternalCmd,
            [EnumMember(Value = "External-Powershell2")]
            ExternalPowershell2,
            [EnumMember(Value = "External-Exe")]
            ExternalExe,
            /// <summary>
            /// The five Register-Dashboard kinds are exactly the ones IsDashboardHandler reports as
            /// true. Add any new one there as well.
            /// </summary>
            [EnumMember(Value = "Register-Dashboard-UpdateDevice")]
            RegisterDashboardUpdateDevice,
            [EnumMember(Value = "Register-Dashboard-InstallSoftware")]
            RegisterDashboardInstallSoftware,
            [EnumMember(Value = "Register-Dashboard-External-Cmd")]
            RegisterDashboardExternalCmd,
            [EnumMember(Value = "Register-Dashboard-External-Powershell2")]
            RegisterDashboardExternalPowershell2,
            [EnumMember(Value = "Register-Dashboard-External-Exe")]
            RegisterDashboardExternalExe,
            // Aliases: the names other files use for the same kinds (no EnumMember: JSON keeps the names above).
            InternalCommand = InternalParser, Platform = InternalParser, PowerShell = ExternalPowershell2,
            RegisterInDashboardAs_DoNotSpecifyTheType = RegisterDashboardUpdateDevice,
            RegisterInDashboardAs_InternalCommand = RegisterDashboardInstallSoftware,
            RegisterInDashboardAs_ExternalCmd = RegisterDashboardExternalCmd,
            RegisterInDashboardAs_PowerShell = RegisterDashboardExternalPowershell2,
            RegisterInDashboardAs_ExternalExe = RegisterDashboardExternalExe,
            Launcher = ExternalCmd, Updater = ExternalPowershell2, Generic = ExternalExe,
            TitleContent = ExternalCmd, SystemUpdate = ExternalPowershell2, SystemContent = ExternalExe
        }

        /// <summary>
        /// There is no EnumMember here, so the member names themselves are the JSON strings.
        /// Renaming a member changes the format.
        /// </summary>
        [JsonConverter(typeof (StringEnumConverter))]
        public enum FailureAction
        {
            /// <summary>
            /// This is the first member, value 0, so an unset value in the proto data reads back as
            /// DoNothing.
            /// </summary>
            DoNothing,
            AlertUser,
            ShowStdOut,
            ShowStdErr,
            ShowEverything
        }

        /// <summary>
        /// AlwaysExecute is value 0, so a command with no predicate given runs unconditionally.
        /// </summary>
        [JsonConverter(typeof(DeclaredNameEnumConverter))]
        public enum PredicateKind
        {
            [EnumMember(Value = "Always-Execute")]
            AlwaysExecute,
            [EnumMember(Value = "Component-Installed")]
            ComponentInstalled,
            [EnumMember(Value = "Component-Not-Installed")]
            ComponentNotInstalled,
            [EnumMember(Value = "Release-Installed")]
            ReleaseInstalled,
            [EnumMember(Value = "Release-Not-Installed")]
            ReleaseNotInstalled,
            // Aliases: the names other files use for the same kinds (no EnumMember: JSON keeps the names above).
            None = AlwaysExecute, NDIComponentIsInstalled = ComponentInstalled, NDIComponentIsNotInstalled = ComponentNotInstalled,
            IsInstalled = ReleaseInstalled, IsNotInstalled = ReleaseNotInstalled,
            Null = AlwaysExecute, BranchArbitrary = ComponentInstalled, TryFinish = ComponentNotInstalled,
            TryFinishWaitForTasks = ReleaseInstalled, TryFinishExpectExitCode = ReleaseNotInstalled
        }
    }

}
