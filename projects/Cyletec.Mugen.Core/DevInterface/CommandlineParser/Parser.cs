using Cyletec.NDI.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Cyletec.Mugen;
using Unity;
using Unity.Resolution;

namespace Cyletec.DevInterface.CommandlineParser
{
    /// <summary>
    /// Parsing runs in four steps that must be called in order: split the raw arguments, map them
    /// to invokers, run the switches, then run the commands.
    /// </summary>
    public sealed class Parser
    {
        /// <summary>
        /// Switches are accepted only at the start of the arguments. The first token that is not a
        /// switch moves the parser into command mode for the rest of the input.
        /// </summary>
        private enum ParserMode
        {
            LookingForSwitches,
            LookingForCommandBlocks
        };

        // Task for loading and constructing reflection determined objects
        private Task m_boot_task;

        /// <summary>
        /// Search for 'participants' via this designation
        /// </summary>
        private readonly string m_system_name_of_participants;

        /// <summary>
        /// Additional namespaces to search in along with the participant detection
        /// </summary>
        private readonly string[] m_namespace_buddies;
        /// <summary>
        /// Every switch and command object is resolved from this container. Its registrations must
        /// be able to build each participant type.
        /// </summary>
        private readonly IUnityContainer _services;

        /// <summary>
        /// Collection of switch objects tied to their constructor. Constructors cover
        /// all dependency injected objects that can be needed.
        /// </summary>
        private Dictionary<Type, SwitchDescriptor> m_switch_descriptors;
        /// <summary>
        /// A type that qualifies as a switch is never also stored as a command.
        /// </summary>
        private Dictionary<Type, CommandDescriptor> m_command_descriptors;

        /// <summary>
        /// Maps the allowable string keyword and the bool it represents
        /// </summary>
        private Dictionary<string, bool> m_allowed_switch_decorations;
        
        /// <summary>
        /// Ctor
        /// </summary>
        public Parser(string system_name_of_participants, IUnityContainer services, params string[] namespaces_to_also_search)
        {
            _services = services;
            m_system_name_of_participants = system_name_of_participants;
            m_namespace_buddies = namespaces_to_also_search;

            // Decorations are compared after lowercasing, so "ON" and "Off" match as well. Step 2
            // indexes this map directly, so Step 1 must reject any decoration that is not a key
            // here.
            m_allowed_switch_decorations = new Dictionary<string, bool>();
                m_allowed_switch_decorations.Add("true",    true);
                m_allowed_switch_decorations.Add("on",      true);
                m_allowed_switch_decorations.Add("false",   false);
                m_allowed_switch_decorations.Add("off",     false);
            
            m_switch_descriptors    = new Dictionary<Type, SwitchDescriptor>();
            m_command_descriptors   = new Dictionary<Type, CommandDescriptor>();
            // Discovery runs in the background from the constructor. Every reader of the
            // descriptor maps must wait on this task first, or it may see partially filled
            // dictionaries.
            m_boot_task              = Task.Run(() => { _determine_participants(); });

            // Results from every Step 4 call are appended to this same list, so output builds up
            // over the life of the Parser.
            AccumulatedExecResults = new List<CommandOutput>();
        }

        /// <summary>
        /// Support the case where the calling code wants to determine the command/switch descriptions from types it already has on hand. This
        /// can optimize when it's scanning the entire bolded executing assembly for what it needs, AND the scan results come back later,
        /// i.e., later than the actual reflection path to pull the other art out.
        /// </summary>
        private void _add_qualifying_types(IEnumerable<Type> types_to_consider)
        {          
            // Fill the lists with what we've discovered
            foreach( Type t in types_to_consider)
            {
                SwitchDescriptor sd;
                // Trying the switch test first means a type that passes both tests is registered
                // only as a switch. The ContainsKey check skips a type that is found twice, once
                // as a participant and once in a buddy namespace.
                if (m_switch_descriptors.ContainsKey(t) == false && SwitchDescriptor.TryCreate(t, out sd))
                {
                    m_switch_descriptors.Add(t, sd);
                }
                else
                {
                    CommandDescriptor cd;
                    if (m_command_descriptors.ContainsKey(t) == false && CommandDescriptor.TryCreate(t, out cd))
                        m_command_descriptors.Add(t, cd);
                }                
            }            
        }

        /// <summary>
        /// Invoked during the prelude task
        /// Determine the participants we can find compiled into (through their AssemblyQualifiedName - LoL) this assembly who 
        /// ALSO are declaring that they should participate in the arg parsing system.
        /// </summary>
        private void _determine_participants()
        {
            // This scans only the assemblies already loaded when the task runs. Handlers in
            // assemblies that load later are not found.
            var assembly_list = ReflectionHelper.CurrentlyLoadedAssemblies;

            // determine participant types in this program               //****** Naive assumption that the system's command reside here
            var participants = ReflectionHelper.FindParticipants(assembly_list, m_system_name_of_participants);
            // Participants are added before buddy namespace types. Since the ContainsKey checks
            // skip any type already added, this order decides which pass adds a type.
            _add_qualifying_types(participants);
            
            // Support additional buddy namepaces
            if (m_namespace_buddies != null && m_namespace_buddies.Length > 0)
            {
                foreach( var buddy_namespace in m_namespace_buddies)
                {
                    var buddy_types = ReflectionHelper.FindClassesInNamespace(assembly_list, buddy_namespace);
                    _add_qualifying_types(buddy_types);
                }                               
            }        
        }
        
        /// <summary>
        /// Everything the current deployment knows about switch handling
        /// </summary>
        public IList<SwitchDescriptor> SwitchDescriptors
        {
            // This blocks until discovery has finished. If discovery threw, Wait rethrows that
            // failure as an AggregateException.
            get
            {
                m_boot_task.Wait();
                // Returns a fresh list on each call. Loops in Step 2 that read this property
                // rebuild the list on every outer iteration.
                return m_switch_descriptors.Values.ToList();
            }
        }

        /// <summary>
        /// Everything the current deployment knows about command handling
        /// </summary>
        public IList<CommandDescriptor> CommandDescriptors
        {
            get
            {
                m_boot_task.Wait();
                return m_command_descriptors.Values.ToList();
            }
        }
        public List<CommandOutput> AccumulatedExecResults { get; private set; }

        /// <summary>
        /// Basically the lexer - the first pass is very NDC-CLI specific, but the overall rule that the second pass uses could be enabled further
        /// to target a more generalized syntax
        /// </summary>
        public FirstOrderParseResults Step1_ParseInputIntoSwitchesAndCommands(IList<string> args)
        {
            var results = new FirstOrderParseResults();
            var switches = new List<string>();
            results.Switches = switches;
            var cmdBlocks = new List<List<string>>();
            results.CommandBlocks = cmdBlocks;
            var problems = new List<ErrorTextAndHelp>();
            results.Problems = problems;

            var parse_mode = ParserMode.LookingForSwitches;
            var accumulating_command_block = new List<string>();

            // Let's process this using a good solid "pop w/o destroying incoming argument list"
            var args_copy = new Queue<string>(args);
            // Example: "-v:on build x then test" gives the switch "-v:on" and the blocks [build,
            // x] and [test].
            while (args_copy.Count > 0)
            {
                string str_to_process = args_copy.Dequeue();

                // A blank token is only reported as a Warning and then skipped. Because IsOkay
                // treats every non-Diagnostic problem as a failure, a blank token still makes the
                // results not okay.
                if (string.IsNullOrWhiteSpace(str_to_process))
                {
                    var error = new ErrorTextAndHelp(ProblemSeverity.Warning, Localization.Cmd2_CLP_EmptyInput_Error, Localization.Cmd2_CLP_EmptyInput_Help);
                    problems.Add(error);    // external code will decide if this 'error' is worth the time to abort the effort
                    continue;
                }

                if (parse_mode == ParserMode.LookingForSwitches)
                {
                    // Should we switch into looking for command blocks mode?
                    if (str_to_process[0] != '-' && str_to_process[0] != '/')
                        parse_mode = ParserMode.LookingForCommandBlocks;

                    // Do we have a switch?
                    else
                    {
                        // Could there be a switch with a value?
                        var subparts = str_to_process.Substring(1).Split(':');
                        // Example: "-v:on:x" splits into three parts and is rejected. "-v" alone
                        // has one part and is accepted as a bare switch.
                        if (subparts.Length > 1)
                        {
                            // Any more colons is obviously an error
                            if (subparts.Length > 2)
                            {
                                string error_message = string.Format(Localization.Cmd2_CLP_Switch_Multipart_Error, str_to_process);
                                string helptext_message = string.Format(Localization.Cmd2_CLP_Switch_Generic_Help, ":false", ":off", ":on", ":true");
                                var error = new ErrorTextAndHelp(ProblemSeverity.Error, error_message, helptext_message);
                                results.Problems.Add(error);
                                // A null Switches list marks results that failed early. Callers
                                // must check IsOkay before reading them.
                                results.Switches = null;
                                return results;
                            }

                            // does what we have pass muster with our rules?
                            string possible_decorator = subparts[1].ToLowerInvariant();
                            if (!m_allowed_switch_decorations.ContainsKey(possible_decorator))
                            {
                                string error_message = string.Format(Localization.Cmd2_CLP_Switch_Decoration_Error, str_to_process, possible_decorator);
                                string helptext_message = string.Format(Localization.Cmd2_CLP_Switch_Generic_Help, ":false", ":off", ":on", ":true");
                                var error = new ErrorTextAndHelp(ProblemSeverity.Error, error_message, helptext_message);
                                results.Problems.Add(error);
                                results.Switches = null;
                                return results;
                            }
                        }

                        // Supported!
                        switches.Add(str_to_process);
                        continue;
                    }
                }
                
                // If we're not looking for switches, then we must be looking for command blocks
                if (parse_mode == ParserMode.LookingForCommandBlocks)
                {
                    string lc = str_to_process.ToLowerInvariant();       //**** compare case insensitive, but preserve original case
                    // "then" only separates blocks. Repeated or leading "then" tokens never
                    // produce an empty block.
                    if (lc.ToLowerInvariant() == "then")
                    {
                        if (accumulating_command_block.Count > 0)
                        {
                            cmdBlocks.Add(accumulating_command_block);
                            accumulating_command_block = new List<string>();
                        }
                    }
                    else
                    {
                        accumulating_command_block.Add(str_to_process);
                    }
                }
            } // while(args_copy.Count > 0)

            // Flushes the last block, since it is not followed by a "then".
            if (accumulating_command_block.Count > 0)
            {
                cmdBlocks.Add(accumulating_command_block);
                accumulating_command_block = null;
            }

            return results;
        }


        /// <summary>
        /// Maps incoming results from the first parse phase into actions
        /// </summary>
        public SecondOrderParseResults Step2_Map1stOrderResultsToActions(FirstOrderParseResults tokenized_input)
        {
            // Step 1 must have succeeded. Its Switches list can be null on failure, and that would
            // fail further down.
            if (! tokenized_input.IsOkay)
                throw new ArgumentException();   // programming error, not a user error

            var results = new SecondOrderParseResults();
            results.Switches = new List<SwitchInvoker>();
            results.Commands = new List<CommandInvoker>();
            results.Problems = new List<ErrorTextAndHelp>();

            m_boot_task.Wait(); // ensure the reflection-based objects are built

            //*** work on the switches            
            foreach (string incoming_switch_with_value in tokenized_input.Switches)
            {
                string switch_str;
                // A switch with no decoration, such as "-v", means true.
                string switch_decorator = "true";
                
                var portions = incoming_switch_with_value.Substring(1).Split(':');

                switch_str = portions[0].ToLowerInvariant();
                if (portions.Length > 1)
                    switch_decorator = portions[1].ToLowerInvariant();

                bool found_matching_switch = false;
                foreach (var descriptor in SwitchDescriptors)
                {
                    if (descriptor.LowercaseIdentifiers.Contains(switch_str))
                    {
                        found_matching_switch = true;
                        // Step 1 already checked this decoration, so the indexer cannot throw here
                        // for input that came through Step 1.
                        bool switch_value = m_allowed_switch_decorations[switch_decorator];
                        var invoker = new SwitchInvoker(descriptor.Type, switch_value, _services);
                        results.Switches.Add(invoker);
                        break;
                    }
                }

                if (!found_matching_switch)
                {
                    string error_message = string.Format(Localization.Cmd2_CLP_Switch_NoMatch_Error, incoming_switch_with_value);
                    string helptext_message = Localization.Cmd2_CLP_Switch_NoMatch_Help;
                    var error = new ErrorTextAndHelp(ProblemSeverity.Error, error_message, helptext_message);
                    results.Problems.Add(error);
                    results.Switches = null;
                    return results;
                }
            } // foreach(switch)


            //*** the commands
            foreach( var incoming_command_block in tokenized_input.CommandBlocks)
            {
                var sb = new System.Text.StringBuilder();

                foreach( var str in incoming_command_block)
                {
                    sb.AppendFormat("{0} ", str);
                }
                // Removes the trailing space. Example: [build, x] becomes "build x". This string
                // is used only in error messages.
                if (sb.Length > 1)
                    sb.Remove(sb.Length - 1, 1);
                var cmd_as_str = sb.ToString();

                var assembled_type_and_function_call_args = new Queue<string>(incoming_command_block);
                // Slow linear search - should make a lower case command lookup .. but there's not going to be a ton of command types so it's probably okay - the question becomes one of garbage collection overhead
                string first_cmd = assembled_type_and_function_call_args.Dequeue().ToLowerInvariant();

                // Look for matching command by identifier
                CommandDescriptor cmd_descriptor = null;
                foreach( var test_descriptor in CommandDescriptors)
                {
                    if (test_descriptor.LowercaseIdentifiers.Contains(first_cmd))
                    {
                        cmd_descriptor = test_descriptor;
                        break;
                    }
                }

                // If no command could be found bonk out
                if (cmd_descriptor == null)
                {
                    string error_message = string.Format(Localization.Cmd2_CLP_Cmd_Unknown_Error, first_cmd, cmd_as_str);
                    string helptext_message = Localization.Cmd2_CLP_Cmd_Unknown_Help;
                    var error = new ErrorTextAndHelp(ProblemSeverity.Error, error_message, helptext_message);
                    results.Problems.Add(error);
                    results.Switches = null;
                    results.Commands = null;
                    return results;
                }

                // Command has no entry points, everything's FUBAR
                if (cmd_descriptor.AvailableMethods.Count == 0)
                {
                    string error_message = string.Format(Localization.Cmd2_CLP_Cmd_NoMethods_Error, first_cmd);
                    string helptext_message = Localization.Cmd2_CLP_Cmd_NoMethods_Help;
                    var error = new ErrorTextAndHelp(ProblemSeverity.Error, error_message, helptext_message);
                    results.Problems.Add(error);
                    results.Switches = null;
                    results.Commands = null;
                    return results;
                }

                // We found a command, now we look at the methods it has
                string function_name_str;
                IList<System.Reflection.MethodInfo> candidates;

                // Special case - the command decription stated that its main identifier (class name, in this case)
                // carried the overall function, and there was function name override
                if (cmd_descriptor.IsSingleCommandKind)
                {
                    function_name_str   = cmd_descriptor.OriginalMainIdentifier;
                    candidates          = cmd_descriptor.AvailableMethods;
                }
                else
                {
                    // Do we have another portion?
                    if (assembled_type_and_function_call_args.Count == 0)
                    {
                        if (cmd_descriptor.DefaultFunctionName == null)
                        {
                            string error_message = string.Format(Localization.Cmd2_CLP_Cmd_MissingParam_Error, first_cmd);
                            string helptext_message = string.Format(Localization.Cmd2_CLP_Cmd_MissingParam_Help, first_cmd);
                            var error = new ErrorTextAndHelp(ProblemSeverity.Error, error_message, helptext_message);
                            foreach( var mi in cmd_descriptor.AvailableMethods)
                            {
                                string human = cmd_descriptor._make_human_readable_func_call(mi);
                                error.AdditionalInfo.Add(human);
                            }
                            results.Problems.Add(error);
                            results.Switches = null;
                            results.Commands = null;
                            return results;
                        }
                        else
                        {
                            // The function being invoked is the explicit default
                            function_name_str = cmd_descriptor.DefaultFunctionName;
                        }
                    }
                    else
                    {
                        // Any token after the command name is taken as the method name. A default
                        // function is used only when nothing follows the command name.
                        function_name_str = assembled_type_and_function_call_args.Dequeue();
                    }

                    // Find matches by function name, and make sure we at least have one - it's okay to have more than one, since we allow
                    // for method overloading (i.e., PersonAccount() and PersonAccount(string) are both fine - just not from the same 
                    // idiom to our code)
                    var function_to_invoke = function_name_str.ToLowerInvariant();
                    // Method names match case-insensitively. Overloads that share a name all
                    // remain as candidates.
                    candidates = cmd_descriptor.AvailableMethods.Where(mi => mi.Name.ToLowerInvariant() == function_to_invoke).ToList();
                    if (candidates.Count == 0)
                    {
                        string error_message = string.Format(Localization.Cmd2_CLP_Cmd_UnknownParam_Error, function_name_str, cmd_as_str);
                        string helptext_message = Localization.Cmd2_CLP_Cmd_UnknownParam_Help;
                        var error = new ErrorTextAndHelp(ProblemSeverity.Error, error_message, helptext_message);
                        foreach (var mi in cmd_descriptor.AvailableMethods)
                        {
                            string human = cmd_descriptor._make_human_readable_func_call(mi);
                            error.AdditionalInfo.Add(human);
                        }
                        results.Problems.Add(error);
                        results.Switches = null;
                        results.Commands = null;
                        return results;
                    }
                }

                // Next, weed methods with problematic definitions from explicit call invocation - i.e, the method sig may have
                // optional set of immutabled/fixed value pairs, but I'm only willing to match it if it's the sole method in the 
                // working set
                if (candidates.Count > 1)
                {
                    // First check to see if the function takes a default expression
                    var definitive_candidates = candidates.Where(mi => {
                        var parms = mi.GetParameters();
                        if (parms.Length == 0)
                            return true;
                        if (parms[0].ParameterType == typeof(string))
                            return false;
                        if (parms[0].ParameterType == typeof(string[]))
                            return false;

                        // explicit method sig
                        return true;
                    });
                    var probably_safe_enough_to_match_explict = candidates.Where(mi => {
                        var parms = mi.GetParameters();
                        if (parms.Length == 0)
                            return false; 
                        if (parms[0].ParameterType == typeof(string))
                            return true; 
                        if (parms[0].ParameterType == typeof(string[]))
                            return true;

                        return false;
                    });

                    candidates = definitive_candidates.Concat(probably_safe_enough_to_match_explict).ToArray();
                }

                //***** Okay at this point we have a list of possible 'right' methods both in name and in 'signatures'
                var found_invokable_cmd = false;
                var converted_type_args = assembled_type_and_function_call_args.ToArray();    
                // The first candidate whose parameters coerce successfully wins. The order set
                // above therefore decides which overload is chosen.
                foreach (var target_method in candidates)
                {
                    var possibly_good_args = CommandDescriptor.CoerceAndMaybePackMethodParams(target_method, converted_type_args);
                    if (possibly_good_args != null)                    
                    {
                        found_invokable_cmd = true;
                        var invoker = new CommandInvoker(cmd_descriptor.Type, target_method, possibly_good_args, _services);
                        results.Commands.Add(invoker);
                        break;
                    }
                }

                if (!found_invokable_cmd)
                {
                    var sb_args = new System.Text.StringBuilder();
                    foreach (var str in converted_type_args)
                    {
                        sb_args.AppendFormat("{0} ", str);
                    }
                    if (sb_args.Length > 1)
                        sb_args.Remove(sb_args.Length - 1, 1);

                    string str_args = sb_args.ToString();
                    string error_message = string.Format(Localization.Cmd2_CLP_Cmd_BadParam_Error, function_name_str, str_args);
                    string helptext_message = string.Format(Localization.Cmd2_CLP_Cmd_BadParam_Help, function_name_str);
                    var error = new ErrorTextAndHelp(ProblemSeverity.Error, error_message, helptext_message);                    
                    foreach (var mi in candidates)
                    {
                        string human = cmd_descriptor._make_human_readable_func_call(mi);
                        error.AdditionalInfo.Add(human);
                    }
                    results.Problems.Add(error);
                    results.Switches = null;
                    results.Commands = null;
                    return results;
                }
            }// foreach(command)

            return results;
        }


        /// <summary>
        /// Invoke the SET portions of the command process - these are carrried out BEFORE any command is run
        /// </summary>
        public void Step3_RunFinalizedSwitches(SecondOrderParseResults parsed_results)
        {
            // Switches run before any command so that commands see switch state through the shared
            // SwitchInvoker cache.
            if (!parsed_results.IsOkay)
                throw new ArgumentException();  // programming error, not user error
            
            foreach( var invoker in parsed_results.Switches)
            {
                invoker.Invoke();
            }
        }

        /// <summary>
        /// Back to Command, takes all the invokers and...invokes them
        /// </summary>
        public async Task<List<CommandOutput>> Step4_RunFinalizedCommandsAsync(SecondOrderParseResults parsed_results)
        {
            if (!parsed_results.IsOkay)
                throw new ArgumentException();  // programming error, not user error

            // This cast fails unless the container maps IProcessOutputHandler to a
            // CommandProcessOutputHandler.
            var outputHandler = (CommandProcessOutputHandler)_services.Resolve<IProcessOutputHandler>();
            var results = AccumulatedExecResults;
            var idx = 0;
            foreach (var invoker in parsed_results.Commands)
            {
                if (idx > 0)
                {
                    // A placeholder is added while the command runs. It is removed again below
                    // before the real result is stored.
                    var marker = new CommandOutput("About to invoke next command");
                    results.Add(marker);
                }
                CommandOutput result;
                if (invoker.IsAsync)
                {
                    result = await invoker.InvokeAsync();
                }
                else
                {
                    result = invoker.Invoke();
                }

                // Text that the command wrote through the output handler is attached to its
                // result. The buffer is then cleared so the next command starts empty.
                if (outputHandler.Messages.Length > 0)
                {
                    result.PrintedResults.Add(outputHandler.Messages.ToString());
                    outputHandler.Messages.Clear();
                }

                // Remove the 'about to' marker we added before - we want a clean output.
                if (idx > 0)
                    results.RemoveAt(results.Count - 1);
                results.Add(result);
                idx++;
            }

            return results;
        }
    }
}
