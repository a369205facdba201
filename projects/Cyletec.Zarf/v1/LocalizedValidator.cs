/*
 * Walks a deserialized package description top-down and records every rule violation as a Problem
 * on an ErrorTreeNode tree, instead of stopping at the first error. Each ValidateRecursive
 * overload handles one model type: it reports a null object on the node it was given, adds child
 * nodes labelled with JSON property names such as "commandList" or "version", and hands each
 * sub-object to the overload for its type. Commands get the most checks: the handler kind picks
 * which of the _validate_cmd_* methods runs. Small helpers check strings, file signatures and
 * SemVer text, and all of them write into whichever node the caller passes. Exceptions are thrown
 * only for a collection element of an unhandled type when no debugger is attached, or for a
 * handler kind with no matching case.
 */
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.SemVer;
using Cyletec.NDI.Utilities.SemVer.Expressions;
using Cyletec.Zarf.v1.Resources;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Cyletec.Zarf.v1
{

    /// <summary>
    /// Static and stateless, so its methods share no data except the ErrorTreeNode that callers
    /// pass down. Which overload runs is decided at compile time from the declared type of each
    /// child property.
    /// </summary>
    public static class LocalizedValidator
    {
        /// <summary>
        /// Generic fallback for element collections. Each element gets its own EntryInCollection
        /// child, so problems stay attached to their position in the list. The runtime type of each
        /// element then picks the overload for that element.
        /// </summary>
        private static void ValidateRecursive<T>( ICollection<T> collectionToValidate, ErrorTreeNode record_here )
        {
            // A missing collection is reported on the caller's node, and no entry children are
            // created for it.
            if (collectionToValidate == null)
            {
                record_here.AddProblem(Problem.NullObjProblem);
                return;
            }

            foreach (var item in collectionToValidate)
            {
                // The child is created before the type switch, so even an element that reaches the
                // default branch leaves an empty entry node behind.
                var therecord = record_here.AddChild( Zarf1NodeKind.EntryInCollection, default );

                // Type patterns do not match null, so a null element falls through to the default
                // branch, as does any type not listed here.
                switch (item)
                {
                    case FileInventory x:
                        ValidateRecursive( x, therecord );
                        break;

                    case Command cmd:
                        ValidateRecursive( cmd, therecord );
                        break;

                    case TargetVersionSpecifier node:
                        ValidateRecursive( node, therecord);
                        break;

                    case DependenciesSpecifier node:
                        ValidateRecursive( node, therecord );
                        break;

                    case CompatibilitiesSpecifier node:
                        ValidateRecursive( node, therecord);
                        break;

                    case ExternalDependency node:
                        ValidateRecursive( node, therecord );
                        break;

                    case AddOnToSpecifier node:
                        ValidateRecursive( node, therecord );
                        break;

                    default:
                    {
                        // With a debugger attached, execution pauses here and then continues with
                        // the next element. Without one, an ApplicationException names the
                        // collection's element type T and ends the whole validation.
                        if (Debugger.IsAttached) 
                            Debugger.Break(); 
                        else
                            throw new ApplicationException( string.Format( Messages.ResolverError, typeof( T ) ) );
                        break;
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Checks one inventory entry: its filename must be present and have no invalid path
        /// characters, and its signature must be well formed. Every check records on the same node,
        /// so one entry can collect several problems.
        /// </summary>
        private static void ValidateRecursive( FileInventory node, ErrorTreeNode record_here )
        {
            if (node == null)
            {
                record_here.AddProblem(Problem.NullObjProblem);
                return;
            }

            string filename = node.Filename;
            // check path against OS-specific constraints
            if (string.IsNullOrWhiteSpace(filename))
            {
                record_here.AddProblem(new Problem(
                        ErrorCode.FileInventory_FileNameNullOrEmpty,
                        Messages.FileNameNullOrEmpty
                    ));
                // The placeholder lets the character and macro checks below, and the "file[...]"
                // label, run on non-null text. Without it, a null filename would make IndexOfAny
                // throw.
                filename = "(null filename)";
            }

            var chars = Path.GetInvalidFileNameChars();
            var path_chars = Path.GetInvalidPathChars();
            // Only the path-character set is tested here. Path.GetInvalidPathChars depends on the
            // platform, so the same name can pass on one OS and fail on another.
            if (filename.IndexOfAny(path_chars) >= 0)
            {
                var problem = new Problem(
                                ErrorCode.FileInventory_FileNameHasInvalidCharacters,
                                string.Format(Messages.FileNameHasInvalidChars, filename)
                            );

                record_here.AddProblem( problem );
            }

            // A problem is recorded whenever ContainsOurMacros returns false for the filename,
            // whatever that method decides internally.
            if ( !kReplacementMacroStrings.ContainsOurMacros( filename ) )
            {
                record_here.AddProblem( new Problem(
                        ErrorCode.FileInventory_FileNameHasInvalidMacro,
                        string.Format( Messages.FileNameHasInvalidMacro, filename )
                    ) );
            }

            // e47fabbe3e3fb29beef45bc76c957f94ce215dc1.74090 --> 40 characters of SHA1, single dot, size --> the rest to the end
            var filesig = node.Signature;
            // The label passed along is "file[" + filename + "]", so signature messages say which
            // entry they belong to. For a blank name that is "file[(null filename)]".
            _validate_standalone_filesig( filesig, $"file[{filename}]", record_here );
        }


        /// <summary>
        /// Checks a signature of the form hash text, a dot, then a size, and records problems under
        /// the given display name. Null, blank and dot-less input each record one problem and stop.
        /// Otherwise the hash length, the hash characters and the size are checked one after
        /// another, so one call can record up to three problems.
        /// </summary>
        private static void _validate_standalone_filesig(
                string FileSig,
                string name,
                ErrorTreeNode record_here
            )
        {
            if (FileSig == null)
            {
                record_here.AddProblem( new Problem(
                        ErrorCode.ObjectWasNull,
                        string.Format( Messages.NullFileSignature, name )
                    ) );

                return;
            }

            // Only reached for non-null text, so whitespace-only input such as "  " gets the
            // StringWasEmpty code and not ObjectWasNull.
            if ( string.IsNullOrWhiteSpace( FileSig ) )
            {
                record_here.AddProblem( new Problem(
                        ErrorCode.StringWasEmpty,
                        string.Format(Messages.EmptyFileSignature, name)
                    ) );
                return;
            }

            // This early return means the Split calls below always produce at least two parts, so
            // index 1 always exists.
            if ( ! FileSig.Contains( "." ) )
            {
                record_here.AddProblem( new Problem(
                        ErrorCode.FileInventory_FileSignatureMissingSeparator,
                        string.Format(Messages.FileSignatureMissingSeparator, name, FileSig )
                    ) );
                return;
            }

            // Only the text before the first dot is the hash part. For "abc.1024" the hash part is
            // "abc", whose length 3 is not 40, so a length problem is recorded. The character
            // check still runs afterwards.
            var array = FileSig.Split( '.' );
            var sha1portion = array[0];
            int sha1length = sha1portion.Length;

            if (sha1length != 40)
            {
                record_here.AddProblem( new Problem( 
                        ErrorCode.FileInventory_Sha1PortionIsWrongLength,
                        string.Format( Messages.FileSha1PortionIsWrongLength, name, sha1portion )
                    ) );
            }

            // char.IsLetterOrDigit accepts any Unicode letter or digit. The loop stops at the
            // first other character, so at most one character problem is recorded however many bad
            // characters there are.
            bool badFound = false;
            for (int i = 0; i < sha1length; i++)
            {
                if ( ! char.IsLetterOrDigit( sha1portion, i ) )
                {
                    badFound = true;
                    break;
                }
            }
            if (badFound)
            {
                record_here.AddProblem( new Problem( 
                        ErrorCode.FileInventory_Sha1PortionHasInvalidCharacters,
                        string.Format(Messages.FileSha1PortionHasInvalidCharacters, name, sha1portion )
                    ) );
            }

            try
            {
                // The second part is split out again here. For "x.12.7" it is "12"; anything after
                // a further dot is not examined.
                var sizeportion = FileSig.Split( '.' )[1];
                // Convert.ToInt64 throws for text that is not an integer (including an empty size,
                // as in "hash.") or that lies outside the long range. The bare catch turns any
                // such throw into a problem, and the parsed value itself is not used.
                long junk = Convert.ToInt64( sizeportion );
            }
            catch
            {
                record_here.AddProblem( new Problem(
                        ErrorCode.FileInventory_SizeNotConvertableToULong,
                        string.Format(Messages.FileSizeNotConvertableToULong, name, FileSig)
                    ) );
            }
        }


        /// <summary>
        /// Reports each blank entry with the same message on the same node, without its index. A
        /// list holding three blank strings therefore gets three identical problems.
        /// </summary>
        private static void ValidateRecursive( ICollection<string> strings, ErrorTreeNode record_here )
        {
            if (strings == null)
            {
                record_here.AddProblem(Problem.NullObjProblem);
                return;
            }

            foreach (var s in strings)
            {
                if (string.IsNullOrWhiteSpace( s ))
                {
                    record_here.AddProblem(new Problem(
                            ErrorCode.StringCollection_ContainsEmptyString,
                            Messages.ContainsEmptyString
                        ));
                }
            }

            return;
        }


        /// <summary>
        /// Same rule as the ICollection&lt;string&gt; overload, for the non-generic
        /// StringCollection. Its enumerator yields strings, so IsNullOrWhiteSpace applies directly.
        /// </summary>
        private static void ValidateRecursive( StringCollection collection, ErrorTreeNode record_here )
        {
            if (collection == null)
            {
                record_here.AddProblem(Problem.NullObjProblem);
                return;
            }


            foreach (var s in collection)
            {
                if (string.IsNullOrWhiteSpace( s ))
                {
                    record_here.AddProblem(new Problem(
                        ErrorCode.StringCollection_ContainsEmptyString,
                        Messages.ContainsEmptyString
                    ));
                }
            }

            return;
        }

        /// <summary>
        /// Localized text is accepted when at least one of the keys "en" or "ja" maps to non-blank
        /// text. Other keys are allowed but do not count towards this.
        /// </summary>
        private static void ValidateRecursive(DualText dict, ErrorTreeNode record_here)
        {
            if (dict == null)
            {
                record_here.AddProblem(Problem.NullObjProblem);
                return;
            }

            // An empty dictionary fails this check and also the key check below, so it gets two
            // DualText_IsEmpty problems with different messages.
            if ( dict.Count == 0 )
            {
                var problem = new Problem( ErrorCode.DualText_IsEmpty, Messages.DualTextIsEmpty );
                record_here.AddProblem(problem);
            }

            bool hasEn = dict.ContainsKey("en") && !string.IsNullOrWhiteSpace(dict["en"]);
            bool hasJa = dict.ContainsKey("ja") && !string.IsNullOrWhiteSpace(dict["ja"]);
            // Example: {"en":" ", "ja":"x"} passes because "ja" holds text. {"fr":"x"} has one
            // entry, so it passes the count check but fails here.
            if (!hasEn && !hasJa)
            {
                var problem = new Problem(
                        ErrorCode.DualText_IsEmpty,
                        string.Format(Messages.DualTextMissingKeys, "en", "ja")
                    );
                record_here.AddProblem(problem);
            }
        }


        /// <summary>
        /// Shared required-string check. A null value records ObjectWasNull and returns without
        /// running then_do. A blank value records StringWasEmpty but still runs then_do, so any
        /// follow-up action must cope with whitespace-only text.
        /// </summary>
        private static void _check_string_for_uselessness(
            string thingie_to_check,
            string name_of_thing,
            ErrorTreeNode record_here,
            Action then_do = default
        )
        {
            if (thingie_to_check == null)
            {
                var prob1 = new Problem(
                        ErrorCode.ObjectWasNull,
                        string.Format(Messages.InvalidNullObject, name_of_thing )
                    );
                record_here.AddProblem( prob1 );
                return;
            }

            if ( string.IsNullOrWhiteSpace( thingie_to_check ) )
            {
                var prob2 = new Problem(
                        ErrorCode.StringWasEmpty,
                        string.Format(Messages.InvalidNullString, name_of_thing)
                    );
                record_here.AddProblem(prob2);
            }

            then_do?.Invoke();
        }


        /// <summary>
        /// Returns false only for null. A string that fails to parse still returns true after its
        /// problem is recorded, so callers learn about bad syntax only from the error tree.
        /// </summary>
        private static bool _check_semver_string(
            string maybe_semver,
            ErrorTreeNode record_here
        )
        {
            if (maybe_semver == null)
            {
                record_here.AddProblem(Problem.NullObjProblem);
                return false;
            }

            if ( ! Cyletec.NDI.Utilities.SemVer.Version.TryParse( maybe_semver, out var unused ) )
            {
                record_here.AddProblem(new Problem(
                    ErrorCode.SemVer_SemverStringNotConformant,
                    string.Format(Messages.SemVerInvalid, maybe_semver)
                ));
            }

            return true;
        }


        /// <summary>
        /// Works like _check_semver_string but parses range expressions through a new
        /// ExpressionParser on each call. It returns false only for null, and the parsed expression
        /// is discarded.
        /// </summary>
        private static bool _check_semver_range_string(
            string maybe_semver_range,
            ErrorTreeNode record_here
        )
        {
            if (maybe_semver_range == null)
            {
                record_here.AddProblem(Problem.NullObjProblem);
                return false;
            }

            var unusedExp = new ExpressionParser();
            if ( ! unusedExp.TryParse( maybe_semver_range, out IExpression unused ) )
            {
                record_here.AddProblem( new Problem(
                        ErrorCode.SemVer_RangeMatcherStringNotConformant,
                        Messages.SemVerRangeMatcherStringNotConformant
                    ) );
            }

            return true;
        }


        #region Validation_of_the_childrenen

        /// <summary>
        /// Validates one command in two passes. The first decides whether dashboard details apply
        /// to this handler kind. The second sends the command to the handler-specific validator. An
        /// undefined handler value stops everything, because every later check depends on that
        /// value.
        /// </summary>
        public static void ValidateRecursive(Command cmd, ErrorTreeNode record_here)
        {
            if (cmd == null)
            {
                record_here.AddProblem(Problem.NullObjProblem);
                return;
            }

            // Enum.IsDefined rejects any numeric value without a named member, such as an integer
            // from input that the serializer cast straight into the enum.
            if ( !Enum.IsDefined(typeof(Command.HandlerKind), cmd.Handler) )
            {
                // this is an unrecoverable state ...  you have to stop 
                // a lot of the deterimintic processes that try to rely on the
                // correcteness of the Command / handler / args

                var caught = new Problem(
                        ErrorCode.UnknownEnumValue,
                        (ImpedimentKind.UnrecoverableViolation | ImpedimentKind.CurrentComponentProblem),
                        string.Format(Messages.InvalidCommandHandler, (ulong)cmd.Handler)
                    );

                // This problem goes on a "handler" child of the command node rather than on the
                // command node itself.
                record_here.AddChild( Zarf1NodeKind.JsonPath, "handler" ).AddProblem( caught );

                return;
            }

            var handler_kind = cmd.Handler;
            // The five RegisterDashboard kinds are the only ones for which dashboardDetails may
            // appear. For any other kind, a present object is flagged and its contents are not
            // examined.
            switch (handler_kind)
            {
                case Command.HandlerKind.RegisterDashboardInstallSoftware:
                case Command.HandlerKind.RegisterDashboardUpdateDevice:
                case Command.HandlerKind.RegisterDashboardExternalCmd:
                case Command.HandlerKind.RegisterDashboardExternalExe:
                case Command.HandlerKind.RegisterDashboardExternalPowershell2:
                    {
                        // A null DashboardDetails passes this call silently.
                        // RegisterDashboardInstallSoftware separately requires it in
                        // _validate_cmd_registerDashInstallSoftware.
                        ValidateRecursive( cmd.DashboardDetails, cmd.Handler, record_here );
                        break;
                    }

                default:
                    {
                        if (cmd.DashboardDetails is not null)
                        {
                            var caught = new Problem(
                                    ErrorCode.DashboardDetails_DoNotApply,
                                    string.Format( Messages.Errors_DashboardDetailsDoNotApply, cmd.Handler )
                                );

                            record_here.AddChild( Zarf1NodeKind.JsonPath, "dashboardDetails" ).AddProblem( caught );
                        }
                        break;
                    }
            }

            // Each RegisterDashboard kind uses the same argument validator as its plain external
            // counterpart. Those validators test the handler value to skip the return-code
            // requirement for the dashboard variants.
            switch (cmd.Handler)
            {
                case Command.HandlerKind.InternalParser:
                    {
                        _validate_cmd_internal( cmd, record_here );
                        break;
                    }

                case Command.HandlerKind.ExternalCmd:
                case Command.HandlerKind.RegisterDashboardExternalCmd:
                    {
                        _validate_cmd_dos_cmdexe( cmd, record_here );
                        break;
                    }

                case Command.HandlerKind.ExternalExe:
                case Command.HandlerKind.RegisterDashboardExternalExe:
                    {
                        _validate_cmd_externalExe( cmd, record_here );
                        break;
                    }

                case Command.HandlerKind.ExternalPowershell2:
                case Command.HandlerKind.RegisterDashboardExternalPowershell2:
                    {
                        _validate_cmd_powershell2( cmd, record_here );
                        break;
                    }

                case Command.HandlerKind.RegisterDashboardInstallSoftware:
                    {
                        _validate_cmd_registerDashInstallSoftware( cmd, record_here );
                        break;
                    }

                case Command.HandlerKind.RegisterDashboardUpdateDevice:
                    {
                        _validate_cmd_registerDashUpdateDevice( cmd, record_here );
                        break;
                    }

                // A handler value that passed the IsDefined check but has no case here throws
                // instead of recording a problem. Adding a HandlerKind member therefore needs a
                // matching case.
                default:
                {
                    throw new ApplicationException(string.Format(
                            Messages.FailedCommandHandlerValidation
                        ));
                    }
            }
        }


        /// <summary>
        /// Does nothing for null details, because whether they are required depends on the handler
        /// and is decided by the caller. The handler argument is not read.
        /// </summary>
        public static void ValidateRecursive( DashboardDetails details, Command.HandlerKind handler, ErrorTreeNode errors )
        {
            if (details == null)
            {
                return;
            }

            // IsNullOrEmpty lets a whitespace-only group name through, unlike the
            // IsNullOrWhiteSpace checks used elsewhere in this class.
            if (string.IsNullOrEmpty(details.GroupName))
            {
                var caught = new Problem( ErrorCode.ObjectWasNull,
                                    string.Format(Messages.MissingProperty, "groupName") );
                errors.AddChild( Zarf1NodeKind.JsonPath, "groupName" ).AddProblem( caught );
            }

            // Both texts are validated straight on the errors node, so their problems are not
            // separated under their own property names.
            ValidateRecursive( details.GroupDisplayName, errors );
            ValidateRecursive( details.DisplayText, errors );
        }


        private static void _validate_cmd_registerDashInstallSoftware(Command cmd, ErrorTreeNode record_here)
        {
            // The "dashboardDetails" child is added even when no problem follows, which keeps the
            // tree shape the same for every command of this kind.
            var RegDetails_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "dashboardDetails" );

            if (cmd.DashboardDetails == null)
            {
                var problem = new Problem(
                    ErrorCode.ObjectWasNull,
                    string.Format(Messages.InvalidNullObject, "dashboardDetails" )
                );
                RegDetails_node.AddProblem( problem );
            }
        }


        private static void _validate_cmd_registerDashUpdateDevice(Command cmd, ErrorTreeNode record_here)
        {
        }


        /// <summary>
        /// Validates a command run by the internal parser. The specifier must name a known internal
        /// command, or validation of the command stops. Its arguments are then checked for count,
        /// macros and per-argument rules. Finally the predicate, success codes and failure action
        /// are checked.
        /// </summary>
        private static void _validate_cmd_internal(Command cmd, ErrorTreeNode record_here)
        {
            // Starts as true and is cleared only inside the callback, once the trimmed specifier
            // is found in kInternalParserCommands.Names. A null specifier never runs the callback,
            // so it always ends up here as a bad command.
            bool done = true;
            var cmdspec_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "cmdSpecifier" );

            _check_string_for_uselessness(
                    cmd.CmdSpecifier, "cmdSpecifier", cmdspec_node,
                    then_do: () =>
                    {
                        var trimmed = cmd.CmdSpecifier.Trim();

                        if (kInternalParserCommands.Names.Contains( trimmed) )
                        {
                            done = false;
                        }
                    }
                );
            // An unknown command means the argument rules cannot be looked up, so two problems
            // (the bad name and a note that validation stopped) are recorded and the method
            // returns early.
            if (done)
            {
                record_here.AddProblem( new Problem(
                        ErrorCode.Cmd_BadInternalCommandSpecified,
                        string.Format( Messages.BadInternalCommandSpecified, cmd.CmdSpecifier ?? "(null)" )
                    ) );
                record_here.AddProblem( new Problem(
                        ErrorCode.AdditionalInfo,
                        Messages.UnableToValidateCommand
                    ) );
                return;
            }

            if (cmd.CmdArgs == null)
            {
                var prob1 = new Problem(
                        ErrorCode.ObjectWasNull,
                        string.Format(Messages.InvalidNullObject, "cmdArgs")
                    );
                record_here.AddProblem( prob1 );
            }
            else
            {
                int expected_count;
                // The lookup receives cmd.CmdSpecifier as stored, without the Trim applied for the
                // Names check. When the count is wrong, the per-argument checks are skipped
                // completely.
                if ( ! kInternalParserCommands.IsArgCountCorrectForCmd( cmd.CmdSpecifier, cmd.CmdArgs.Count, out expected_count ) )
                {
                    record_here.AddProblem( new Problem(
                            ErrorCode.Cmd_ArgCountDifferentThanExpected,
                            string.Format( Messages.ArgCountDifferentThanExpected, expected_count, cmd.CmdArgs.Count, cmd.CmdSpecifier )
                            ) );
                }
                else {
                    // Runs only after the count check passed, visiting indices 0 to
                    // expected_count-1. Each argument can get two separate problems: one for its
                    // macros and one from the command's own argument rule.
                    for (int i = 0; i < expected_count; i++)
                    {
                        var curr_arg = cmd.CmdArgs[i];

                        if ( ! kReplacementMacroStrings.ContainsOurMacros( curr_arg ) )
                        {
                            record_here.AddProblem( new Problem(
                                    ErrorCode.Cmd_BadMacroReplacement,
                                    string.Format( Messages.BadMacroReplacementInCmdArgs, i, cmd.CmdArgs[i] )
                                ) );
                        }

                        if ( !kInternalParserCommands.IsArgOkay( cmd.CmdSpecifier, i, cmd.CmdArgs[i] ) )
                        {
                            record_here.AddProblem( new Problem(
                                    ErrorCode.Cmd_ArgIsWonky,
                                    string.Format( Messages.BadArgumentInCmdArgs, i, cmd.CmdArgs[i] )
                                ) );
                        }


                    }
                }
            }

            #region PREDICATE_SHENANIGANS_ARG_COUNTING

            // Predicate values with no case here, if any exist, pass without checks because the
            // switch has no default branch.
            switch (cmd.Predicate)
            {
                case Command.PredicateKind.Null:
                    {
                        break;
                    }

                case Command.PredicateKind.BranchArbitrary:
                case Command.PredicateKind.TryFinish:
                    {

                        // These predicates need exactly one non-empty argument. For ["x"] nothing
                        // is recorded, ["x","y"] gets a count problem, and [""] gets an
                        // empty-argument problem reported as position 1.
                        if ( cmd.PredicateArgs == null || cmd.PredicateArgs.Count != 1)
                        {
                            record_here.AddProblem(new Problem(
                                ErrorCode.Cmd_BadPredicate,
                                Messages.InvalidNumberOfArgumentsInPredicate
                            ));
                        }
                        else if ( string.IsNullOrEmpty( cmd.PredicateArgs[0] ) )
                        {
                            record_here.AddProblem(new Problem(
                                ErrorCode.Cmd_BadPredicate,
                                string.Format(Messages.BadArgumentInCmdPredicate, 1, "NULL/EMPTY")
                            ));
                        }
                        break;
                    }

                case Command.PredicateKind.TryFinishWaitForTasks:
                case Command.PredicateKind.TryFinishExpectExitCode:
                    {
                        // The first argument may be a GUID on its own. Anything that does not
                        // parse as a GUID needs a second, non-empty argument. Example:
                        // ["name","5"] passes, and ["name"] gets a count problem.
                        if (cmd.PredicateArgs == null || cmd.PredicateArgs.Count == 0)
                        {
                            record_here.AddProblem(new Problem(
                                ErrorCode.Cmd_BadPredicate,
                                Messages.InvalidNumberOfArgumentsInPredicate
                            ));
                        }
                        else
                        {
                            // deal with the Guid
                            string maybe_guid = cmd.PredicateArgs[0];
                            if ( string.IsNullOrEmpty( maybe_guid ) )
                            {
                                record_here.AddProblem(new Problem(
                                    ErrorCode.Cmd_BadPredicate,
                                    string.Format(Messages.BadArgumentInCmdPredicate, 1, "NULL/EMPTY")
                                ));
                            }
                            // An empty first argument was reported just above and also fails
                            // Guid.TryParse, so it reaches the second-argument checks too. For
                            // instance, [""] yields both an empty-argument problem and a count
                            // problem.
                            if ( ! Guid.TryParse( maybe_guid, out var _ ) )
                            {
                                if ( cmd.PredicateArgs.Count  != 2)
                                {
                                    record_here.AddProblem(new Problem(
                                        ErrorCode.Cmd_BadPredicate,
                                        Messages.InvalidNumberOfArgumentsInPredicate
                                    ));
                                }

                                else if (string.IsNullOrEmpty(cmd.PredicateArgs[1]))
                                {
                                    record_here.AddProblem(new Problem(
                                        ErrorCode.Cmd_BadPredicate,
                                        string.Format(Messages.BadArgumentInCmdPredicate, 2, "NULL/EMPTY")
                                    ));
                                }
                            }
                        }
                        break;
                    }
            }

            #endregion PREDICATE_SHENANIGANS_ARG_COUNTING


            // Internal commands must not carry success return codes. Any non-null list is flagged,
            // including an empty one.
            if (cmd.SuccessReturnCodes != null)
            {
                record_here.AddProblem(new Problem(
                        ErrorCode.Cmd_SuccessReturnCodesNotValidHere,
                        Messages.SuccessReturnCodesInWrongLocation
                    ));
            }

            // OnFailure is optional. When present it must be a named FailureAction member; the
            // message shows its raw numeric value through the ulong cast.
            if (cmd.OnFailure.HasValue)
            {
                if ( ! Enum.IsDefined( typeof( Command.FailureAction ), cmd.OnFailure.Value ) )
                {
                    record_here.AddProblem( new Problem( 
                            ErrorCode.UnknownEnumValue,
                            string.Format(Messages.InvalidOnFailureEnum, (ulong)cmd.OnFailure.Value)
                        ) );
                }
            }

        }


        /// <summary>
        /// Validates a command run through cmd.exe: no specifier, at least one argument, and every
        /// argument passing the macro check. Success return codes are required unless the handler
        /// is the RegisterDashboard variant.
        /// </summary>
        private static void _validate_cmd_dos_cmdexe(Command cmd, ErrorTreeNode record_here)
        {
            if ( cmd.Handler == Command.HandlerKind.RegisterDashboardExternalCmd )
            {
                var TMP = cmd.DashboardDetails;
            }
            if (cmd.CmdSpecifier != null)
            {
                record_here.AddProblem(new Problem(
                        ErrorCode.Cmd_CmdSpecifierNotValidHere,
                        string.Format(Messages.CmdSpecifierInWrongLocation, "External-Cmd", "cmd.exe")
                    ));
            }

            // A null list and an empty list get different problems. An empty list gets the count
            // problem with expected 1 and actual 0, and the loop then does nothing.
            if (cmd.CmdArgs == null)
            {
                var prob1 = new Problem(
                        ErrorCode.ObjectWasNull,
                        string.Format(Messages.InvalidNullObject, "cmdArgs" )
                    );
                record_here.AddProblem( prob1 );
            }
            else
            {
                int count = cmd.CmdArgs.Count;  // must have at least one
                if ( count < 1 )
                {
                    record_here.AddProblem( new Problem(
                        ErrorCode.Cmd_ArgCountDifferentThanExpected,
                        string.Format( Messages.ArgCountDifferentThanExpected, 1, 0, "cmdArgs length" )
                    ) );
                }

                for (int i = 0; i < count; i++)
                {
                    if ( ! kReplacementMacroStrings.ContainsOurMacros( cmd.CmdArgs[i] ) )
                    {
                        record_here.AddProblem( new Problem(
                                ErrorCode.Cmd_BadMacroReplacement,
                                string.Format(Messages.BadMacroReplacementInCmdArgs, i, cmd.CmdArgs[i])
                            ) );
                    }
                }
            }

            // The dashboard variant shares this validator but may leave successReturnCodes out. A
            // list that is present but empty is reported with the InvalidNullString message.
            if (cmd.Handler != Command.HandlerKind.RegisterDashboardExternalCmd)
            {
                if (cmd.SuccessReturnCodes == null)
                {
                    var prob1 = new Problem(
                            ErrorCode.ObjectWasNull,
                            string.Format(Messages.InvalidNullObject, "successReturnCodes" )
                        );
                    record_here.AddProblem( prob1 );
                }

                else if ( cmd.SuccessReturnCodes.Count < 1 )
                {
                    record_here.AddProblem( new Problem(
                            ErrorCode.Cmd_SuccessReturnCodesIsEmpty,
                            string.Format(Messages.InvalidNullString, "successReturnCodes" )
                        ) );
                }
            }

            if (cmd.OnFailure.HasValue)
            {
                if ( ! Enum.IsDefined( typeof( Command.FailureAction ), cmd.OnFailure.Value ) )
                {
                    record_here.AddProblem( new Problem( 
                            ErrorCode.UnknownEnumValue,
                            string.Format(Messages.InvalidOnFailureEnum, (ulong)cmd.OnFailure.Value)
                        ) );
                }
            }
        }


        /// <summary>
        /// Validates an executable command. Unlike cmd.exe and PowerShell, the executable goes in
        /// cmdSpecifier, which is required and must pass the macro check. Arguments may be absent;
        /// any that are present are macro-checked one by one.
        /// </summary>
        private static void _validate_cmd_externalExe(Command cmd, ErrorTreeNode record_here)
        {
            if ( cmd.Handler == Command.HandlerKind.RegisterDashboardExternalExe )
            {
                var TMP = cmd.DashboardDetails;
            }
            // The macro check runs inside then_do, so it is skipped for a null specifier but still
            // applied to a whitespace-only one.
            _check_string_for_uselessness( cmd.CmdSpecifier, "cmdSpecifier", record_here,
                    then_do: () =>
                    {
                        if ( ! kReplacementMacroStrings.ContainsOurMacros( cmd.CmdSpecifier ) )
                        {
                            record_here.AddProblem( new Problem(
                                    ErrorCode.Cmd_BadMacroReplacement,
                                    string.Format(Messages.BadMacroInCmdSpecifier, cmd.CmdSpecifier)
                                ) );
                        }
                    } );

            if (cmd.CmdArgs != null)
            {
                int count = cmd.CmdArgs.Count;
                for (int i = 0; i < count; i++)
                {
                    if ( ! kReplacementMacroStrings.ContainsOurMacros( cmd.CmdArgs[i] ) )
                    {
                        record_here.AddProblem( new Problem(
                                ErrorCode.Cmd_BadMacroReplacement,
                                string.Format(Messages.BadMacroReplacementInCmdArgs, i, cmd.CmdArgs[i])
                            ) );
                    }
                }
            }

            if (cmd.Handler != Command.HandlerKind.RegisterDashboardExternalExe)
            {
                if (cmd.SuccessReturnCodes == null)
                {
                    var prob1 = new Problem(
                            ErrorCode.ObjectWasNull,
                            string.Format(Messages.InvalidNullObject, "successReturnCodes" )
                        );
                    record_here.AddProblem( prob1 );
                }

                else if ( cmd.SuccessReturnCodes.Count < 1 )
                {
                    record_here.AddProblem( new Problem(
                            ErrorCode.Cmd_SuccessReturnCodesIsEmpty,
                            string.Format(Messages.InvalidNullString, "successReturnCodes" )
                        ) );
                }
            }

            if (cmd.OnFailure.HasValue)
            {
                if ( ! Enum.IsDefined( typeof( Command.FailureAction ), cmd.OnFailure.Value ) )
                {
                    record_here.AddProblem( new Problem( 
                            ErrorCode.UnknownEnumValue,
                            string.Format(Messages.InvalidOnFailureEnum, (ulong)cmd.OnFailure.Value)
                        ) );
                }
            }
        }


        /// <summary>
        /// Follows the same rules as the cmd.exe validator: the script text goes in cmdArgs,
        /// cmdSpecifier must be null, and return codes are required except for the
        /// RegisterDashboard PowerShell variant.
        /// </summary>
        private static void _validate_cmd_powershell2(Command cmd, ErrorTreeNode record_here)
        {
            if (cmd.CmdSpecifier != null)
            {
                record_here.AddProblem(new Problem(
                        ErrorCode.Cmd_CmdSpecifierNotValidHere,
                        string.Format(Messages.CmdSpecifierInWrongLocation, "External-Powershell2", "PowerShell")
                    ));
            }

            if (cmd.CmdArgs == null)
            {
                var prob1 = new Problem(
                        ErrorCode.ObjectWasNull,
                        string.Format(Messages.InvalidNullObject, "cmdArgs" )
                    );
                record_here.AddProblem( prob1 );
            }
            else
            {
                int count = cmd.CmdArgs.Count;  // must have at least one
                if ( count < 1 )
                {
                    record_here.AddProblem( new Problem(
                        ErrorCode.Cmd_ArgCountDifferentThanExpected,
                        string.Format( Messages.ArgCountDifferentThanExpected, 1, 0, "cmdArgs length" )
                    ) );
                }

                for (int i = 0; i < count; i++)
                {
                    if ( ! kReplacementMacroStrings.ContainsOurMacros( cmd.CmdArgs[i] ) )
                    {
                        record_here.AddProblem( new Problem(
                                ErrorCode.Cmd_BadMacroReplacement,
                                string.Format(Messages.BadMacroReplacementInCmdArgs, i, cmd.CmdArgs[i])
                            ) );
                    }
                }
            }

            if (cmd.Handler != Command.HandlerKind.RegisterDashboardExternalPowershell2)
            {
                if (cmd.SuccessReturnCodes == null)
                {
                    var prob1 = new Problem(
                            ErrorCode.ObjectWasNull,
                            string.Format(Messages.InvalidNullObject, "successReturnCodes" )
                        );
                    record_here.AddProblem( prob1 );
                }

                else if ( cmd.SuccessReturnCodes.Count < 1 )
                {
                    record_here.AddProblem( new Problem(
                            ErrorCode.Cmd_SuccessReturnCodesIsEmpty,
                            string.Format(Messages.InvalidNullString, "successReturnCodes" )
                        ) );
                }
            }

            if (cmd.OnFailure.HasValue)
            {
                if ( ! Enum.IsDefined( typeof( Command.FailureAction ), cmd.OnFailure.Value ) )
                {
                    record_here.AddProblem( new Problem( 
                            ErrorCode.UnknownEnumValue,
                            string.Format(Messages.InvalidOnFailureEnum, (ulong)cmd.OnFailure.Value)
                        ) );
                }
            }

        }

        /// <summary>
        /// Wraps a command list under a "commandList" child. A null wrapper is reported on the
        /// caller's node, while a null inner list is reported by the collection overload on the
        /// child.
        /// </summary>
        private static void ValidateRecursive( ZarfCommandList prereqs, ErrorTreeNode record_here )
        {
            if (prereqs == null)
            {
                record_here.AddProblem(Problem.NullObjProblem);
                return;
            }

            var prereq_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "commandList" );

            ValidateRecursive( prereqs.CommandList, prereq_node );
        }


        /// <summary>
        /// Checks an install block: an optional rollback setting, a command list that must be
        /// present and non-empty, and optional post-install text.
        /// </summary>
        private static void ValidateRecursive( Install inst, ErrorTreeNode record_here )
        {
            if (inst == null)
            {
                record_here.AddProblem(Problem.NullObjProblem);
                return;
            }

            if (inst.RollBack.HasValue)
            {
                if (inst.RollBack.HasValue)
                {
                    var status_val = inst.RollBack.Value;

                    if ( ! Enum.IsDefined( typeof( Install.RollbackAction ), status_val ) )
                    {
                        ulong ul = (ulong)status_val;
                        record_here.AddProblem(new Problem(
                                ErrorCode.UnknownEnumValue, string.Format(Messages.InvalidRollbackEnum, ul)
                            ));
                    }
                }
            }

            var cmd_list_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "commandList" );

            ValidateRecursive( inst.CommandList, cmd_list_node );
            // A null list was already reported inside the call above, so this check handles only
            // the empty case. An empty list is reported on the install node, not on the
            // "commandList" child.
            if (inst.CommandList != null && inst.CommandList.Count == 0)
            {
                record_here.AddProblem( new Problem(
                        ErrorCode.InstallBlock_EmptyCommandList,
                        string.Format(Messages.EmptyCommandList, "Install")
                    ) );
            }

            if ( inst.PostInstallText != null )
            {
                var dict_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "postInstallText" );
                ValidateRecursive( inst.PostInstallText, dict_node );
            }
        }


        /// <summary>
        /// Mirrors the install block without a rollback setting: the command list must be present
        /// and non-empty, and the post-removal text is checked only when given.
        /// </summary>
        private static void ValidateRecursive( Uninstall uninst, ErrorTreeNode record_here )
        {
            if (uninst == null)
            {
                record_here.AddProblem(Problem.NullObjProblem);
                return;
            }

            var cmd_list_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "commandList" );

            ValidateRecursive( uninst.CommandList, cmd_list_node );
            if (uninst.CommandList != null && uninst.CommandList.Count == 0)
            {
                record_here.AddProblem( new Problem(
                        ErrorCode.UninstallBlock_EmptyCommandList,
                        string.Format(Messages.EmptyCommandList, "Uninstall")
                    ) );
            }


            if ( uninst.PostRemovalText != null )
            {
                var dict_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "postRemovalText" );
                ValidateRecursive( uninst.PostRemovalText, dict_node );
            }
        }


        /// <summary>
        /// A family is given in one of two ways. Without a FamilyId, a key is required. With a
        /// FamilyId, both key and department must be absent. Example: FamilyId set with key "abc"
        /// gets one problem, and with both key and department it gets two.
        /// </summary>
        public static void ValidateRecursive( FamilyInfo node, ErrorTreeNode record_here )
        {
            if (node == null)
            {
                record_here.AddProblem(Problem.NullObjProblem);
                return;
            }

            // The department is not checked in this branch, so a family without an id may carry
            // any department or none.
            if ( !node.FamilyId.HasValue )
            {
                if ( string.IsNullOrEmpty( node.Key ) )
                {
                    var problem = new Problem(
                            ErrorCode.Family_MissingKey,
                            string.Format( Messages.MissingFamilyProperty, "key" )
                        );
                    record_here.AddChild( Zarf1NodeKind.JsonPath, "key" ).AddProblem( problem );
                }
            }
            else
            {
                if ( !string.IsNullOrEmpty( node.Key ) )
                {
                    var problem = new Problem(
                                ErrorCode.Family_DontWantKeyOrDepartment,
                                string.Format( Messages.FamilyWithAdditionalProperty, "key" )
                            );
                    record_here.AddProblem( problem );
                }

                if ( !string.IsNullOrEmpty( node.Department ) )
                {
                    var problem = new Problem(
                                ErrorCode.Family_DontWantKeyOrDepartment,
                                string.Format( Messages.FamilyWithAdditionalProperty, "department" )
                            );
                    record_here.AddProblem( problem );
                }
            }
        }


        /// <summary>
        /// Name, description and version are required, and each of their problems lands under its
        /// own child node. Every other property is optional and validated only when present.
        /// </summary>
        public static void ValidateRecursive( ReleaseInfo node, ErrorTreeNode record_here )
        {
            if (node == null)
            {
                record_here.AddProblem(Problem.NullObjProblem);
                return;
            }

            var name_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "name" );
            ValidateRecursive( node.Name, name_node );

            var desc_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "description" );
            ValidateRecursive( node.Description, desc_node );

            var version_node = record_here.AddChild( Zarf1NodeKind.JsonPath, $"version" );
            // Beyond being non-null, the version must be a full SemVer version, not a range. Range
            // syntax is accepted only in TargetVersionSpecifier.
            _check_semver_string( node.Version, version_node );

            if (node.EULA != null)
            {
                var eula_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "eula" );
                ValidateRecursive( node.EULA, eula_node );
            }

            if (node.Qualifier != null)
            {
                // Qualifier problems go on the release node itself, not on a "qualifier" child.
                _check_string_for_uselessness(node.Qualifier, "qualifier", record_here);
            }

            if (node.ContentsLocale != null)
            {
                var locale_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "contentsLocale" );
                ValidateRecursive( node.ContentsLocale, locale_node );
            }
            if (node.ConsoleRegion != null)
            {
                var region_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "consoleRegion" );
                ValidateRecursive( node.ConsoleRegion, region_node );
            }
            if (node.ConsolePlatform != null)
            {
                var platform_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "consolePlatform" );
                ValidateRecursive( node.ConsolePlatform, platform_node );
            }
            if (node.EvolvedFrom != null)
            {
                // evolvedFrom uses the same hash-dot-size format as inventory signatures;
                // "evolvedFrom" becomes the name shown in the messages.
                _validate_standalone_filesig( node.EvolvedFrom, "evolvedFrom", record_here );
            }


            if (node.InstallerDependencies != null)
            {
                var instdep_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "installerDependencies" );
                ValidateRecursive( node.InstallerDependencies, instdep_node );
            }

            if (node.RuntimeDependencies != null)
            {
                var rundep_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "runtimeDependencies" );
                ValidateRecursive( node.RuntimeDependencies, rundep_node );
            }

            if (node.Compatibilities != null)
            {
                var compat_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "compatibilities" );
                ValidateRecursive( node.Compatibilities, compat_node );
            }

            if (node.ExternalDependencies != null)
            {
                var extdep_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "externalDependencies" );
                ValidateRecursive( node.ExternalDependencies, extdep_node );
            }

            if (node.AddOnTo != null)
            {
                var addonto_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "addOnTo" );
                ValidateRecursive( node.AddOnTo, addonto_node );
            }
        }


        /// <summary>
        /// Both family and release are required. A missing one is reported under its own child as a
        /// null object.
        /// </summary>
        public static void ValidateRecursive( About node, ErrorTreeNode record_here )
        {
            if (node == null)
            {
                record_here.AddProblem(Problem.NullObjProblem);
                return;
            }

            var fam_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "family" );
            ValidateRecursive( node.Family, fam_node );

            var release_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "release" );
            ValidateRecursive( node.Release, release_node );
        }


        /// <summary>
        /// An external dependency needs a name, description, version, cross-reference string and
        /// URL. The URL must also be an absolute, well-formed URI. The display override is
        /// optional, but if present it must not be blank.
        /// </summary>
        private static void ValidateRecursive( ExternalDependency node, ErrorTreeNode record_here )
        {
            if (node == null)
            {
                record_here.AddProblem(Problem.NullObjProblem);
                return;
            }

            var name_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "name" );
            ValidateRecursive( node.Name, name_node );

            var desc_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "description" );
            ValidateRecursive( node.Description, desc_node );

            var version_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "version" );
            ValidateRecursive( node.Version, version_node );


            _check_string_for_uselessness(node.XRefString, "xRefString", record_here);
            // The URI check runs only for non-null text. A whitespace URL therefore gets both the
            // empty-string problem and the poorly-formed URL problem.
            _check_string_for_uselessness(node.Url, "url", record_here
                , then_do: () =>
                    {
                        if ( ! Uri.IsWellFormedUriString( node.Url, UriKind.Absolute ) )
                        {
                            record_here.AddProblem( new Problem(
                                    ErrorCode.ExternalDependency_PoorlyFormedUrl,
                                    string.Format(Messages.PoorlyFormedURL, node.Url)
                                ) );
                        }
                    }
                );

            // nameof yields "UrlDisplayOverride", so this message names the C# property and not a
            // JSON-style name.
            if (node.UrlDisplayOverride != null && string.IsNullOrWhiteSpace(node.UrlDisplayOverride))
            {
                record_here.AddProblem(new Problem(
                        ErrorCode.StringWasEmpty,
                        string.Format(Messages.InvalidNullString, nameof(node.UrlDisplayOverride))
                    ));
            }
        }


        /// <summary>
        /// The version here is a range expression, not a single version, and its problems go on a
        /// "version" child. The locale, region and platform strings are optional, but any given
        /// must not be blank; their problems go on the specifier node itself.
        /// </summary>
        public static void ValidateRecursive( TargetVersionSpecifier node, ErrorTreeNode record_here )
        {
            if (node == null)
            {
                record_here.AddProblem(Problem.NullObjProblem);
                return;
            }

            var ver_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "version" );
            // The range parse runs through then_do, so it is skipped for null and still attempted
            // for whitespace-only text. That text then gets both an empty-string problem and a
            // range-syntax problem.
            _check_string_for_uselessness(node.Version, "version", ver_node,
                        then_do: () => _check_semver_range_string( node.Version, ver_node )
                    );

            if (node.ContentsLocale != null)
            {
                _check_string_for_uselessness( node.ContentsLocale, "contentsLocale", record_here );
            }

            if (node.ConsoleRegion != null)
            {
                _check_string_for_uselessness( node.ConsoleRegion, "consoleRegion", record_here );
            }

            if (node.ConsolePlatform != null)
            {
                _check_string_for_uselessness( node.ConsolePlatform, "consolePlatform", record_here );
            }
        }

        /// <summary>
        /// Family and versions are both passed on without null checks here. A missing one is
        /// reported by its own overload on the child node.
        /// </summary>
        private static void ValidateRecursive( CompatibilitiesSpecifier node, ErrorTreeNode record_here )
        {
            if (node == null)
            {
                record_here.AddProblem(Problem.NullObjProblem);
                return;
            }

            var fam_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "family" );
            ValidateRecursive( node.Family, fam_node );

            var vers_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "versions" );
            ValidateRecursive( node.Versions, vers_node );
        }


        /// <summary>
        /// Uses the same family-plus-versions shape as compatibilities, with problems stored under
        /// "family" and "versions" children.
        /// </summary>
        private static void ValidateRecursive( AddOnToSpecifier node, ErrorTreeNode record_here )
        {
            if (node == null)
            {
                record_here.AddProblem(Problem.NullObjProblem);
                return;
            }

            var fam_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "family" );
            ValidateRecursive( node.Family, fam_node );

            var vers_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "versions" );
            ValidateRecursive( node.Versions, vers_node );
        }


        /// <summary>
        /// Same structure again, used for each entry in the installer and runtime dependency lists.
        /// </summary>
        private static void ValidateRecursive( DependenciesSpecifier node, ErrorTreeNode record_here )
        {
            if (node == null)
            {
                record_here.AddProblem(Problem.NullObjProblem);
                return;
            }

            var fam_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "family" );
            ValidateRecursive( node.Family, fam_node );

            var versions_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "versions" );
            ValidateRecursive( node.Versions, versions_node );
        }

        /// <summary>
        /// Both signature lists are required. A null one is reported on its child by the collection
        /// overload. The lists of deleted and untracked files are optional and validated only when
        /// present.
        /// </summary>
        internal static void ValidateRecursive( Zarf1NdiRollback rb, ErrorTreeNode record_here )
        {
            if (rb == null)
            {
                record_here.AddProblem(Problem.NullObjProblem);
                return;
            }

            var unchanged_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "sigUnchanged" );
            ValidateRecursive( rb.SigUnchanged, unchanged_node );

            var modified_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "sigModified" );
            ValidateRecursive( rb.SigModified, modified_node );

            if (rb.FilesDeleted != null)
            {
                var deleted_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "filesDeleted" );
                ValidateRecursive( rb.FilesDeleted, deleted_node );
            }
            if (rb.FilesNotTracked != null)
            {
                var notTracked_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "filesNotTracked" );
                ValidateRecursive( rb.FilesNotTracked, notTracked_node );
            }
        }


        /// <summary>
        /// The install directory, install block and uninstall block are required. Prerequisites,
        /// post-install and uninstall prerequisites are optional. Every section gets its own child
        /// node, so problems show the property path.
        /// </summary>
        public static void ValidateRecursive( ZarfNdiInstructions insns, ErrorTreeNode record_here )
        {
            if (insns == null)
            {
                record_here.AddProblem(Problem.NullObjProblem);
                return;
            }

            var install_dir_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "installDirectory" );
            // nameof produces "InstallDirectory", the C# property name, which appears in the
            // messages while the node label is "installDirectory".
            _check_string_for_uselessness( insns.InstallDirectory, nameof(insns.InstallDirectory), install_dir_node);
            
            if (insns.Prerequisites != null)
            {
                var prereqs_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "prerequisites" );
                ValidateRecursive( insns.Prerequisites, prereqs_node );
            }

            var install_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "install" );
            ValidateRecursive( insns.Install, install_node );

            if (insns.PostInstall != null)
            {
                var postinst_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "postInstall" );
                ValidateRecursive( insns.PostInstall, postinst_node );
            }

            var uninst_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "uninstall" );
            ValidateRecursive( insns.Uninstall, uninst_node );

            if (insns.UninstallPrerequisites != null)
            {
                var uninst_prereqs_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "uninstallPrerequisites" );
                ValidateRecursive( insns.UninstallPrerequisites, uninst_prereqs_node );
            }
        }


        /// <summary>
        /// Top-level metadata. About, binPieces and logicPieces are always validated, so a missing
        /// one shows up as a null problem under its child. The pre-install warning is checked only
        /// when present.
        /// </summary>
        internal static void ValidateRecursive( ZarfNdiMetadata meta, ErrorTreeNode record_here )
        {
            if (meta == null)
            {
                record_here.AddProblem(Problem.NullObjProblem);
                return;
            }

            var about_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "about" );
            ValidateRecursive( meta.About, about_node );

            var bin_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "binPieces" );
            // Elements here pass through the generic collection overload, so each one is
            // dispatched by its runtime type, and an unexpected type stops validation with an
            // exception.
            ValidateRecursive( meta.BinPieces, bin_node );

            var logic_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "logicPieces" );
            ValidateRecursive( meta.LogicPieces, logic_node );

            if (meta.WarningBeforeInstall != null)
            {
                var warning_node = record_here.AddChild( Zarf1NodeKind.JsonPath, "warningBeforeInstall" );
                ValidateRecursive( meta.WarningBeforeInstall, warning_node );
            }
        }
        #endregion Validation_of_the_childrenen
    }
}
