using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

// ReSharper disable CheckNamespace
namespace Cyletec.Zarf.v1
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Names of the built-in commands, declared as public const fields. Their attributes describe
    /// the arguments each one expects.
    /// </summary>
    public static class kInternalParserCommands
    {
        /// <summary>
        /// This declares no ArgParam, so it takes exactly zero arguments, and IsArgOkay rejects
        /// every argument for it.
        /// </summary>
        public const string CleanTempDir = "cleanTempDir";

        [ArgParam(0, "x", "name of the file to delete.", true)]
        public const string DeleteFile = "deleteFile";

        [ArgParam(0, "x", "name of the directory to recursively delete.", true)]
        public const string DeleteDir = "deleteDir";

        [ArgParam(0, "x", "if the named file or directory exists, the command should return as if there was a processing error.", true)]
        public const string FailIfEntityExists = "failIfEntityExists";

        [ArgParam(0, "src", "file or directory used as source of copy operation.", true)]
        [ArgParam(1, "dest", "file or directory used as the destination of copy operation.", true)]
        public const string MergeCopy = "mergeCopy";

        [ArgParam(0, "src", "file or directory used as source of copy operation.", true)]
        [ArgParam(1, "dest", "file or directory used as the destination of copy operation.", true)]
        public const string ReplacementCopy = "replacementCopy";

        public const string UninstallCopiedFiles = "uninstallCopiedFiles";

        /// <summary>
        /// Marked as a filesystem entry false, so the argument is checked only for non-blank text
        /// and not for path characters.
        /// </summary>
        [ArgParam(0, "displayName", "The contents of the \"DisplayName\" value of a Windows Registry key.", false)]
        [AllowedToHaveAdditionalArgs]
        public const string UninstallViaRegistryKey = "uninstallViaRegistryKey";

        [ArgParam(0, "x", "name of a file in the \"deploy-bin\" folder which you want unzipped into \"temp\".", true)]
        public const string Unzip = "unzip";



        // Implementation details.
        // Declare a list of constant-strings,  get their runtime values, and save them
        // into a peer list. 

        private static readonly string[] s_all_argNames;
        /// <summary>
        /// Gathers every public field's constant value into s_all_argNames. Every public field
        /// added here must be a const string. Any other public field makes GetRawConstantValue
        /// throw, and the type then fails to initialize.
        /// </summary>
        static kInternalParserCommands()
        {
            FieldInfo[] allSpecs = typeof(kInternalParserCommands).GetFields();
            int ix = allSpecs.Length;
            var argList = new string[ix];
            for (int index = 0; index < ix; index++)
            {
                argList[index] = (string)allSpecs[index].GetRawConstantValue();
            }
            s_all_argNames = argList;
        }

        private static bool _is_cmd_legit(string cmd_name)
        {
            // A null name is never a legal command.
            if (cmd_name == null)
                return false;

            return s_all_argNames.Contains(cmd_name);
        }


        /// <summary>
        /// Returns whether extra arguments are allowed, not whether the command was found. An
        /// unknown command returns false and leaves argumentParameters null.
        /// </summary>
        public static bool GetArgAttributesForCommand(string commandName, out ArgParamAttribute[] argumentParameters)
        {
            // This function deliberately tells us in its RETURN statement whether the command
            // accepts additional arguments.  It's NOT an error condition to deliver a command with no arguments!  
            // Please don't overload this meaning.
            AllowedToHaveAdditionalArgsAttribute allowedAdditionalArgsFlag = null;
            argumentParameters = null;

            // This isn't a particular fast-performing method, but the design
            // intent here is that it is used on a small number of commands, which individually
            // are relatively costly to run anyway, so the perf impact of this method overall
            // will be tiny.

            FieldInfo[] commandDeclarationFields = typeof(kInternalParserCommands).GetFields();
            int nFields = commandDeclarationFields.Length;
            for (int iField = 0; iField < nFields; ++iField)
            {
                // This is case-sensitive. "DeleteFile" does not match "deleteFile".
                if ((string)commandDeclarationFields[iField].GetRawConstantValue() == commandName)
                {
                    allowedAdditionalArgsFlag = commandDeclarationFields[iField].GetCustomAttribute<AllowedToHaveAdditionalArgsAttribute>();
                    argumentParameters = (ArgParamAttribute[])commandDeclarationFields[iField].GetCustomAttributes(typeof(ArgParamAttribute), inherit: false);
                    break;
                }
            }

            return (allowedAdditionalArgsFlag != null);
        }

        /// <summary>
        /// This exposes the array itself, cast to a read-only list.
        /// </summary>
        public static IReadOnlyList<string> Names => s_all_argNames;


        /// <summary>
        /// An unknown command returns false with a minimum of 0. For example, mergeCopy needs
        /// exactly 2 arguments, while uninstallViaRegistryKey accepts 1 or more.
        /// </summary>
        public static bool IsArgCountCorrectForCmd(string cmd_name, int num_args_present, out int minimum_expected)
        {
            minimum_expected = 0;
            if (!_is_cmd_legit(cmd_name))
                return false;

            ArgParamAttribute[] argParams;
            bool extraAllowed = GetArgAttributesForCommand(cmd_name, out argParams);

            int nArgs = 0;
            if (argParams!=null)
                nArgs = argParams.Length;
            minimum_expected = nArgs;

            if (extraAllowed == false)
            {
                // Stricter check: we don't allow extra arguments.
                return num_args_present == minimum_expected;
            }
            else
            {
                // More relaxed:  okay as long as you have gotten the minimum # of arguments.
                return num_args_present >= minimum_expected;
            }
        }


        // does not take format into account.  Would have to specify regex for that if we load another file type..
        public static bool IsArgOkay(string cmd_name, int zero_based_arg_number, string param)
        {
            // Checks one argument against its declared parameter. An unknown command, or one that
            // declares no parameters, rejects every argument.
            if (!_is_cmd_legit(cmd_name))
                return false;

            ArgParamAttribute[] argParams;
            bool extraAllowed = GetArgAttributesForCommand(cmd_name, out argParams);

            int nArgs = 0;
            if (argParams != null)
                nArgs = argParams.Length;
            if (nArgs == 0)
                return false;

            // Without extras, any index past the declared ones is rejected. For deleteFile, index
            // 1 returns false.
            if (!extraAllowed)
            {
                // Stricter check: since we don't allow extra arguments, and we've been called with
                // an argument number not in our range, then its an error.
                if (zero_based_arg_number > (argParams.Length - 1))
                    return false;
            }


            // If you've gotten here, then you're calling me correctly with a VALID/legit arg number now.

            bool check_the_given_param = false;

            // With extras, an index past the declared ones is checked only for non-blank text.
            if (extraAllowed)
            {
                // It's a number NOT covered by any parameter spec
                if (zero_based_arg_number > (argParams.Length - 1))
                {
                    // and in this case we are okay if the string is non-empty
                    check_the_given_param = true;
                }
            }

            // If you're here either
            // a) the argument is extra, and only needs to be non-empty, or
            // b) the argument is declared, and we only check it for emptiness if the corresponding
            //    parameter is NOT by itself a filesystem entry.

            if (!check_the_given_param && !argParams[zero_based_arg_number].TreatAsFilesystemEntry)
                check_the_given_param = true;

            // If you're here, then you're at the end of your rope, and one of two things must be true:
            // a) the parameter in question gets treated as a name or file in the targeted filesystem.
            // b) the parameter is "extra" or not a filesystem entry, and you only want to check for emptiness ( "any non-empty string is okay.")



            if (check_the_given_param)
                return !string.IsNullOrWhiteSpace(param);  // meaning what was asked

            // If you're here, the parameter is treated as a filesystem entry.
            if (string.IsNullOrWhiteSpace(param))
                return false;

            // This checks only the characters allowed in a path, not whether the path exists or
            // whether its file name is valid.
            char[] invalidChars = Path.GetInvalidPathChars();

            if (param.IndexOfAny(invalidChars) >= 0)
                return false;

            // It has passed all the checks, so it's OK.
            return true;

        }
    }
}
