/*
 * Turns command-line tokens into switch and command invocations found by reflection, in four steps
 * that the caller runs in order. The constructor starts a background task that scans loaded
 * assemblies for types marked with the given system name and for types in extra namespaces, and
 * sorts them into switch and command descriptors. Members that read those descriptors wait on that
 * task first. Step 1 splits tokens into leading switches and "then"-separated command blocks. Step
 * 2 matches them to descriptors and methods, then Steps 3 and 4 run the switches and the commands.
 * A failing step records a problem and nulls or clears what it had collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

using Cyletec.Mugen;

namespace Cyletec.DevInterface.CommandlineParser
{
    /// <summary>
    /// The descriptor dictionaries are written only by the boot task, and AccumulatedExecResults
    /// outlives each Step4 call, so one Parser carries state across runs.
    /// </summary>
    internal class Parser
    {
        /// <summary>
        /// The list is copied to an array before chaining, so later changes to the caller's list do
        /// not reach the parser; a null list makes ToArray throw before the primary constructor
        /// runs.
        /// </summary>
        internal Parser(string system_name_of_participants, IList<string> namespaces_to_also_search) : this(system_name_of_participants, namespaces_to_also_search.ToArray())
        {
            // This constructor just delegates to the primary constructor below because if it didn't the
            // contract for requiring a string params argument to be positioned last in its parameter list
            // would be violated.  Reformulating the method signature is not an option.
        }

        /// <summary>
        /// namespaces_to_also_search may be empty or null, and _determine_participants checks for
        /// both before using it.
        /// </summary>
        internal Parser(string system_name_of_participants, params string[] namespaces_to_also_search)
        {
            m_system_name_of_participants = system_name_of_participants;
            m_namespace_buddies = namespaces_to_also_search;

            // Keys are lowercase and both steps lowercase the decoration before lookup, so
            // "-v:Off" becomes "off" and maps to false; any other word is rejected in Step 1.
            m_allowed_switch_decorations = new Dictionary<string, bool>();
            m_allowed_switch_decorations.Add("true", true);
            m_allowed_switch_decorations.Add("on", true);
            m_allowed_switch_decorations.Add("false", false);
            m_allowed_switch_decorations.Add("off", false);

            m_switch_descriptors = new Dictionary<System.Type, SwitchDescriptor>();
            m_command_descriptors = new Dictionary<System.Type, CommandDescriptor>();

            // The task starts only after the descriptor dictionaries exist, because it writes into
            // them at once; from here on it runs alongside the caller.
            m_boot_task = Task.Run(() => { _determine_participants(); });

            AccumulatedExecResults = new List<CommandOutput>();
        }

        /// <summary>
        /// Step 1 moves one way only, from LookingForSwitches to LookingForCommandBlocks, at the
        /// first token that is not a switch.
        /// </summary>
        private enum ParserMode { LookingForSwitches, LookingForCommandBlocks }



        /// <summary>
        /// Completion of this task is the gate for every read of the two descriptor dictionaries.
        /// </summary>
        private Task m_boot_task;
        private readonly string m_system_name_of_participants;
        private readonly string[] m_namespace_buddies;

        /// <summary>
        /// Keyed by Type, so a type found both by system name and through a listed namespace is
        /// stored only once.
        /// </summary>
        private Dictionary<Type, SwitchDescriptor> m_switch_descriptors;
        private Dictionary<Type, CommandDescriptor> m_command_descriptors;
        private Dictionary<string, bool> m_allowed_switch_decorations;

        // This is not automatically threadsafe but that's fine.
        // It is only called from the boot task at startup time
        private void _add_qualifying_types(IEnumerable<Type> types_to_consider)
        {
            // Each type is offered to SwitchDescriptor.TryCreate first, and
            // CommandDescriptor.TryCreate is tried only when that test fails; each dictionary
            // skips types it already holds.
            foreach (Type t in types_to_consider)
            {
                SwitchDescriptor sd;
                if ( (!m_switch_descriptors.ContainsKey(t)) && SwitchDescriptor.TryCreate(t, out sd))
                {
                    m_switch_descriptors.Add(t, sd);
                }
                else
                {
                    CommandDescriptor cd;
                    if ( (!m_command_descriptors.ContainsKey(t)) && CommandDescriptor.TryCreate(t, out cd))
                    {
                        m_command_descriptors.Add(t, cd);
                    }
                } // if this is or was a command descriptor
            } // foreach type we're considering
        }

        /// <summary>
        /// Marked types go through classification first, then every type from each listed namespace
        /// in turn, all through the same _add_qualifying_types filter.
        /// </summary>
        private void _determine_participants()
        {
            // This is a snapshot taken when the task runs, so assemblies loaded later are not
            // scanned.
            var assemblies = ReflectionHelper.CurrentlyLoadedAssemblies;

            var switch_types = ReflectionHelper.FindParticipants(assemblies, m_system_name_of_participants);
            _add_qualifying_types(switch_types);

            if (m_namespace_buddies != null && m_namespace_buddies.Length > 0)
            {
                foreach (var name_space in m_namespace_buddies)
                {
                    var buddy_classes = ReflectionHelper.FindClassesInNamespace(assemblies, name_space);
                    _add_qualifying_types(buddy_classes);
                }
            } // else there are no namespace buddy classes to find
        }


        /// <summary>
        /// Each getter blocks until the scan finishes and returns a new list copied from the
        /// dictionary, so callers cannot change the stored descriptors through it.
        /// </summary>
        public IList<SwitchDescriptor> SwitchDescriptors { get { m_boot_task.Wait(); return this.m_switch_descriptors.Values.ToList(); } }
        public IList<CommandDescriptor> CommandDescriptors { get { m_boot_task.Wait(); return this.m_command_descriptors.Values.ToList(); } }


        /// <summary>
        /// Step4 appends to this same list on every call and nothing here clears it, so outputs
        /// from earlier runs remain.
        /// </summary>
        public List<CommandOutput> AccumulatedExecResults
        {
            get;
            private set;
        }


        /// <summary>
        /// Tokens are read in order: leading tokens that start with '-' or '/' are switches, the
        /// first other token starts command mode, and "then" closes a block. For example ["-v",
        /// "/x:on", "build", "all", "then", "clean"] gives switches ["-v", "/x:on"] and blocks
        /// [["build", "all"], ["clean"]]. Repeated or trailing "then" makes no empty block.
        /// </summary>
        public FirstOrderParseResults Step1_ParseInputIntoSwitchesAndCommands(IList<string> args)
        {
            var ret_val = new FirstOrderParseResults();

            var collected_switches = new List<string>();
            ret_val.Switches = collected_switches;

            var collected_blocks = new List<List<string>>();
            ret_val.CommandBlocks = collected_blocks;

            var problems = new List<ErrorTextAndHelp>();
            ret_val.Problems = problems;



            var mode = ParserMode.LookingForSwitches;
            List<string> current_block = new List<string>();

            // A queue makes each token consumed exactly once as the loop advances.
            var input = new Queue<string>(args);
            while (input.Count > 0)
            {
                var i = input.Dequeue();
                // Blank tokens get only a warning and are skipped, so parsing still goes on and
                // the result can still be used.
                if (string.IsNullOrWhiteSpace(i))
                {
                    // It depends on how you feel about normal whitespace for this type of app
                    var p = new ErrorTextAndHelp(ProblemSeverity.Warning, 
                        Localization.Cmd2_CLP_EmptyInput_Error, Localization.Cmd2_CLP_EmptyInput_Help);
                    problems.Add(p);
                    continue;
                }

                switch (mode)
                {
                    case ParserMode.LookingForSwitches:
                        if (i[0] == '-' || i[0] == '/') 
                        {
                            // since empty strings and whitespace strings have been weeded out we
                            // can assume the array has at least one element
                            var switch_parts = i.Substring(1).Split(':');
                            // Worked split: "-x:on" gives ["x", "on"] and is checked, "-x" gives
                            // ["x"] and skips the checks, and "-x:a:b" gives three parts and is
                            // refused below.
                            if (switch_parts.Length > 1)
                            {

                                // this kind of stuff is obnoxious to check for
                                if (switch_parts.Length > 2)
                                {
                                    var e = string.Format(Localization.Cmd2_CLP_Switch_Multipart_Error, i);
                                    var s = string.Format(Localization.Cmd2_CLP_Switch_Generic_Help, 
                                        ":false", ":off", ":on", ":true");
                                    var p = new ErrorTextAndHelp(ProblemSeverity.Error, e,s);
                                    problems.Add(p);

                                    // there can't be any false sense of confidence left here!
                                    ret_val.Switches = null;
                                    return ret_val;
                                }

                                var decoration = switch_parts[1].ToLowerInvariant();
                                if ( ! m_allowed_switch_decorations.ContainsKey(decoration))
                                {
                                    var e = string.Format(Localization.Cmd2_CLP_Switch_Decoration_Error, i, decoration);
                                    var s = string.Format(Localization.Cmd2_CLP_Switch_Generic_Help, 
                                        ":false", ":off", ":on", ":true");
                                    var p = new ErrorTextAndHelp(ProblemSeverity.Error, e, s);
                                    problems.Add(p);

                                    // there can't be any false sense of confidence left here!
                                    ret_val.Switches = null;
                                    return ret_val;
                                }

                            }
                            // The raw token is kept with its prefix and decoration, and Step 2
                            // splits it again.
                            collected_switches.Add(i); // to be processed later by parse2
                            continue;
                        }

                        // goto case lets this first non-switch token start the first command block
                        // instead of being dropped.
                        mode = ParserMode.LookingForCommandBlocks;
                        goto case ParserMode.LookingForCommandBlocks;

                    case ParserMode.LookingForCommandBlocks:
                        // Once command blocks have started, any later switch is an error, whatever
                        // its position.
                        if (i[0] == '-' || i[0] == '/') 
                        {
                            var e = string.Format(Localization.Cmd2_CLP_Switch_Unexpected_Error, i);
                            var s = Localization.Cmd2_CLP_Switch_Unexpected_Help;
                            var p = new ErrorTextAndHelp(ProblemSeverity.Error, e,s);
                            problems.Add(p);
                                    
                            // there can't be any false sense of confidence left here!
                            collected_blocks.Clear();
                            collected_switches.Clear();
                            return ret_val;
                        }

                        // "then" is matched case-insensitively, so "THEN" also separates blocks
                        // and is never passed to a command.
                        if (i.ToLowerInvariant() == "then")
                        {
                            if (current_block.Count > 0)
                            {
                                collected_blocks.Add(current_block);
                                current_block = new List<string>();
                            }
                        }
                        else
                        {
                            current_block.Add(i);
                        }
                        break;
                } // switch()

            } // while


            // The last block has no closing "then" and is added here; an empty block is never
            // added, so every block holds at least one token.
            if (current_block.Count > 0)
            {
                collected_blocks.Add(current_block);
                current_block = null;
            }

            return ret_val;
        } // parse1

        /// <summary>
        /// Throws unless Step 1's result reports IsOkay, then waits for the scan. Each switch maps
        /// to the first descriptor whose LowercaseIdentifiers holds its name. Each block maps to a
        /// command descriptor, then to one method and its coerced arguments. The first failure
        /// returns at once with Switches and, for command errors, Commands set to null.
        /// </summary>
        public SecondOrderParseResults Step2_Map1stOrderResultsToActions(FirstOrderParseResults tokenized_input)
        {
            // 1st method explicitly ensuring proper ordering from a caller as a runtime check
            if (tokenized_input.IsOkay == false)
            {
                throw new ArgumentException(); // no really good area to raise the flag here
            }

            var ret_val = new SecondOrderParseResults();
            ret_val.Switches = new List<SwitchInvoker>();
            ret_val.Commands = new List<CommandInvoker>();
            ret_val.Problems = new List<ErrorTextAndHelp>();


            m_boot_task.Wait(); //because we needed to know what the switches and commands actually looked like

            foreach (var s in tokenized_input.Switches)
            {
                // assume we've been handed a validly formed switch chunk since step 1 checked it

                string identifier;
                // A bare switch such as "-v" counts as "-v:true".
                string decoration = "true";
                bool found_match;

                var switch_parts = s.Substring(1).Split(':');
                identifier = switch_parts[0].ToLowerInvariant();
                if (switch_parts.Length > 1)
                {
                    decoration = switch_parts[1].ToLowerInvariant();
                }

                found_match = false;
                foreach (var sd in this.SwitchDescriptors)
                {
                    if (sd.LowercaseIdentifiers.Contains(identifier))
                    {
                        found_match = true;

                        // This indexer would throw on a word not in the map; the lookup is safe
                        // because Step 1 already rejected such decorations.
                        var setting = m_allowed_switch_decorations[decoration];
                        var shortcut = new SwitchInvoker(sd.Type, setting);
                        ret_val.Switches.Add(shortcut);
                        break;
                    }
                } // foreach known switch descriptor

                if (!found_match)
                {
                    var e = string.Format(Localization.Cmd2_CLP_Switch_NoMatch_Error, s);
                    var h = Localization.Cmd2_CLP_Switch_NoMatch_Help;
                    var p = new ErrorTextAndHelp(ProblemSeverity.Error, e, h);
                    ret_val.Problems.Add(p);


                    // There can be no false sense of confidence left here because the results are suspect.
                    ret_val.Switches = null;
                    return ret_val;
                }
            }

            foreach (var One_Command in tokenized_input.CommandBlocks)
            {
                // Joins the whole block for error text; ["build", "all"] becomes "build all" once
                // the trailing space is trimmed.
                var b = new StringBuilder();
                foreach (var s in One_Command)
                {
                    b.AppendFormat("{0} ", s);
                }
                if (b.Length > 1) { b.Remove(b.Length - 1, 1); }
                var command_as_string = b.ToString();

                var queue_version = new Queue<string>(One_Command);
                // Blocks are never empty, so this Dequeue always succeeds; the first token names
                // the command and is matched in lowercase.
                var It_s_A_Command_Name = queue_version.Dequeue().ToLowerInvariant();

                CommandDescriptor cd = null;
                foreach (var cm in this.CommandDescriptors)
                {
                    if (cm.LowercaseIdentifiers.Contains(It_s_A_Command_Name))
                    {
                        cd = cm;
                        break;
                    }
                } // foreach command descriptor

                if (cd == null)
                {
                        var e = string.Format(Localization.Cmd2_CLP_Cmd_Unknown_Error, It_s_A_Command_Name, command_as_string);
                        var h = Localization.Cmd2_CLP_Cmd_Unknown_Help;
                        var p = new ErrorTextAndHelp(ProblemSeverity.Error, e, h);
                        ret_val.Problems.Add(p);

                        // can't leave a false sense of confidence
                        ret_val.Switches = null;
                        ret_val.Commands = null;
                        return ret_val;
                } // if command not found

                if (cd.AvailableMethods.Count == 0)
                {
                    var e = string.Format(Localization.Cmd2_CLP_Cmd_NoMethods_Error, It_s_A_Command_Name);
                    var h = Localization.Cmd2_CLP_Cmd_NoMethods_Help;
                    var p = new ErrorTextAndHelp(ProblemSeverity.Error, e, h);
                    ret_val.Problems.Add(p);

                    // can't leave a false sense of confidence
                    ret_val.Switches = null;
                    ret_val.Commands = null;
                    return ret_val;
                }


                string subcommand_name;
                IList<MethodInfo> selected_methods;

                // A single-command kind treats every remaining token as an argument. Any other
                // kind takes the next token as the method name, and falls back to
                // DefaultFunctionName when no token is left.
                if (cd.IsSingleCommandKind)
                {
                    subcommand_name = cd.OriginalMainIdentifier;
                    selected_methods = cd.AvailableMethods;
                }
                else
                {
                    if (queue_version.Count == 0)
                    {
                        if(cd.DefaultFunctionName == null)
                        {
                            var e = string.Format(Localization.Cmd2_CLP_Cmd_MissingParam_Error, It_s_A_Command_Name);
                            var h = string.Format(Localization.Cmd2_CLP_Cmd_MissingParam_Help, It_s_A_Command_Name);
                            var p = new ErrorTextAndHelp(ProblemSeverity.Error, e, h);
                            foreach (var mi in cd.AvailableMethods)
                            {
                                var call_signature = cd._make_human_readable_func_call(mi);
                                p.AdditionalInfo.Add(call_signature);
                            }
                            ret_val.Problems.Add(p);

                            // can't leave a false sense of confidence
                            ret_val.Switches = null;
                            ret_val.Commands = null;
                            return ret_val;
                        }
                        else
                        {
                            subcommand_name = cd.DefaultFunctionName;
                        }
                    }
                    else
                    {
                        subcommand_name = queue_version.Dequeue();
                    }
                    
                    // Method names are compared in lowercase, so several overloads of one name can
                    // all be selected here.
                    var function_to_invoke = subcommand_name.ToLowerInvariant();
                    selected_methods = cd.AvailableMethods
                                            .Where(mi => mi.Name.ToLowerInvariant() == function_to_invoke)
                                            .ToList();

                    if (selected_methods.Count == 0)
                    {
                        var e = string.Format(Localization.Cmd2_CLP_Cmd_UnknownParam_Error, subcommand_name, command_as_string);
                        var h = Localization.Cmd2_CLP_Cmd_UnknownParam_Help;
                        var p = new ErrorTextAndHelp(ProblemSeverity.Error, e, h);
                        foreach (var mi in cd.AvailableMethods)
                        {
                            var call_signature = cd._make_human_readable_func_call(mi);
                            p.AdditionalInfo.Add(call_signature);
                        }
                        ret_val.Problems.Add(p);

                        // can't leave a false sense of confidence
                        ret_val.Switches = null;
                        ret_val.Commands = null;
                        return ret_val;
                    }
                }

                // The first overload whose parameters accept the arguments wins, so this order
                // decides the choice. With overloads (), (string) and (int), the order becomes (),
                // (int), (string), and a string-typed overload is tried only after those that take
                // no parameters or a non-string first parameter.
                if (selected_methods.Count > 1)
                {
                    // Sort them into a stable order: methods whose first parameter is not
                    // a string or string array come before those whose first parameter is
                    var stringon = selected_methods.Where(mi => 
                             {
                                 var pi = mi.GetParameters();
                                 if (pi.Length == 0) { return true; } // no params isn't string/array
                                 if (pi[0].ParameterType == typeof(string)) { return false; }
                                 if (pi[0].ParameterType == typeof(string[])) { return false; }
                                 return true; // would be other param types which aren't supported
                             } );
                    var arrayon = selected_methods.Where(mi =>
                             {
                                 var pi = mi.GetParameters();
                                 if (pi.Length == 0) { return false; } // no params isn't string/array
                                 if (pi[0].ParameterType == typeof(string)) { return true; }
                                 if (pi[0].ParameterType == typeof(string[])) { return true; }
                                 return false; // would be other param types which aren't supported
                             } );
                    // Concat keeps the original relative order inside each group before ToArray
                    // materializes it.
                    selected_methods = stringon.Concat(arrayon).ToArray();
                } // if selected > 1

                bool found_option = false; // means succesful selection of command option and smooth processiong of args
                // Only the tokens left after the command name, and after the method name for
                // multi-method kinds, are handed to coercion.
                var command_args = queue_version.ToArray();
                foreach(var mi in selected_methods)
                {
                    // A non-null result means the arguments fit this method's parameters; the loop
                    // stops at the first fit.
                    var complete_params = CommandDescriptor.CoerceAndMaybePackMethodParams(mi, command_args);
                    if (complete_params != null)
                    {
                        found_option = true;
                        var shortcut = new CommandInvoker(cd.Type, mi, complete_params);
                        ret_val.Commands.Add(shortcut);
                        break;
                    }
                } // foreach mi

                if ( ! found_option)
                {
                    // The error text shows the leftover arguments joined by single spaces, trimmed
                    // the same way as the whole-block text above.
                    var b2 = new StringBuilder();
                    foreach (var s in command_args)
                    {
                        b2.AppendFormat("{0} ", s);
                    }
                    if (b2.Length > 1) { b2.Remove(b2.Length - 1, 1); }
                    var remainingbody = b2.ToString();

                    var e = string.Format(Localization.Cmd2_CLP_Cmd_BadParam_Error, subcommand_name, remainingbody);
                    var h = string.Format(Localization.Cmd2_CLP_Cmd_BadParam_Help, subcommand_name);
                    var p = new ErrorTextAndHelp(ProblemSeverity.Error, e, h);
                    // Only the overloads that shared the chosen name are listed as signatures, not
                    // every method the command has.
                    foreach (var mi in selected_methods)
                    {
                        var call_signature = cd._make_human_readable_func_call(mi);
                        p.AdditionalInfo.Add(call_signature);
                    }
                    ret_val.Problems.Add(p);

                    // can't leave a false sense of confidence
                    ret_val.Switches = null;
                    ret_val.Commands = null;
                    return ret_val;
                }
            }


            return ret_val;
        } // parse2



        /// <summary>
        /// Throws unless the results report IsOkay, then invokes each switch in command-line order
        /// before any command runs in Step 4.
        /// </summary>
        public void Step3_RunFinalizedSwitches(SecondOrderParseResults parsed_results)
        {
            if(parsed_results.IsOkay == false)
            {
                throw new ArgumentException(); // no really good area to raise the flag here
            }

            foreach(var swi in parsed_results.Switches)
            {
                swi.Invoke();
            }
        }

        /// <summary>
        /// Throws unless the results report IsOkay. A placeholder entry is added before each
        /// command and replaced by its output afterwards, so an Invoke that throws leaves the
        /// placeholder at the end of the shared list. The list returned is AccumulatedExecResults
        /// itself, not a copy.
        /// </summary>
        public List<CommandOutput> Step4_RunFinalizedCommands(SecondOrderParseResults parsed_results)
        {
            if (parsed_results.IsOkay == false)
            {
                throw new ArgumentException(); // no really good area to raise the flag here
            }

            var ret_val = AccumulatedExecResults;

            foreach(var cmd_inv in parsed_results.Commands)
            {
                var seed = new CommandOutput("About to invoke next command");
                ret_val.Add(seed);

                var output = cmd_inv.Invoke();

                // After a normal return, the last entry is removed and the command's real output
                // is added in its place.
                ret_val.RemoveAt(ret_val.Count - 1);
                ret_val.Add(output);
            } // foreach cmd (method invoker tuple)

            return ret_val;
        }
    }
}
