/*
 * Describes types found by reflection as command-line switches or commands, and builds help data
 * for them. A type is a switch when its name ends in "Switch" or it carries
 * MustBeParsedAsSwitchAttribute, and it has a public void processswitch(bool) method. A type is a
 * command when it exposes methods returning CommandOutput or Task<CommandOutput>. Each TryCreate
 * checks the type before running the private constructor, which sets Type and the identifiers
 * before building an ExpandoObject help object from them. CoerceAndMaybePackMethodParams turns
 * string arguments into the typed argument array for a chosen command method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Reflection;
using Cyletec.NDI.Common;

namespace Cyletec.DevInterface.CommandlineParser
{
    public sealed class SwitchDescriptor : AbstractDescriptor
    {
        private const string ConventionalSuffix = "Switch";

        public static bool TryCreate(Type t, out SwitchDescriptor descriptor)
        {
            if (!IsSwitch(t))
            {
                descriptor = null;
                return false;
            }

            descriptor = new SwitchDescriptor(t);
            return true;
        }

        /// <summary>
        /// The name or attribute test alone is not enough: the type must also expose a public
        /// method named processswitch (any casing) that returns void and takes exactly one bool, or
        /// it is rejected.
        /// </summary>
        public static bool IsSwitch(Type t)
        {
            bool matches_naming_convention =     t.Name.EndsWith(ConventionalSuffix, StringComparison.InvariantCultureIgnoreCase);
            bool the_type_has_an_annotation = null != t.GetCustomAttribute<MustBeParsedAsSwitchAttribute>();

            if (!(matches_naming_convention || the_type_has_an_annotation))
            {
                return false;
            }

            foreach (var method in t.GetMethods().ToList())
            {
                if (method.Name.ToLowerInvariant() != "processswitch") continue;
                if (method.ReturnType != typeof(void)) continue;

                var parameters = method.GetParameters();
                if (parameters.Length != 1) continue;
                if (parameters[0].ParameterType != typeof(bool)) continue;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the help record with Name, Aliases (every identifier after the first), the
        /// enabled and disabled behavior texts from SwitchHelpAttribute (empty when the attribute
        /// is absent), and AllNames.
        /// </summary>
        private object  _make_help_object()
        {
            dynamic x = new System.Dynamic.ExpandoObject();
            
            {
                var help_attr = Type.GetCustomAttribute<SwitchHelpAttribute>();

                x.Name = OriginalMainIdentifier;
                x.Aliases = OriginalIdentifiers.Skip(1).ToList();

                x.EnabledBehavior  = help_attr == null ? string.Empty : help_attr.EnabledBehavior;
                x.DisabledBehavior = help_attr == null ? string.Empty : help_attr.DisabledBehavior;


                var sb = new StringBuilder();
                sb.AppendFormat("-{0} [or] ", OriginalMainIdentifier);
                foreach (string n in x.Aliases)
                {
                    sb.AppendFormat("-{0} [or] ", n);
                }
                // Each name appends a trailing " [or] ", which is six characters, so this trims
                // the last one. For example, main "verbose" with alias "v" gives "-verbose [or] -v
                // [or] ", trimmed to "-verbose [or] -v".
                sb.Remove(sb.Length - 6, 6);

                x.AllNames = sb.ToString();
            }

            return x;
        }

        private SwitchDescriptor(Type t)
        {
            Type = t;
            // Type and the identifiers must be set before the help object is built, because the
            // help object reads OriginalMainIdentifier and OriginalIdentifiers.
            _set_identifiers( __sort_out_identifiers(t, ConventionalSuffix) );
            HelpObject = _make_help_object();
        }

        public override string ToString() { return OriginalMainIdentifier; }

        public object                   HelpObject { get; private set; }
    }

    public sealed class CommandDescriptor : AbstractDescriptor
    {
        private const string ConventionalSuffix = "Commands";

        /// <summary>
        /// A single command has a name without the "Commands" suffix and a public method named
        /// docommand (any casing) returning CommandOutput or Task&lt;CommandOutput&gt;. The suffix
        /// check makes this test and the multi-command test mutually exclusive.
        /// </summary>
        private static bool __is_single_command(Type t)
        {
            if(t.Name.EndsWith(ConventionalSuffix, StringComparison.InvariantCultureIgnoreCase)) return false;

            return

                t.GetMethods().Where(mi =>
                {
                    bool  the_name_checks_out   = mi.Name.ToLowerInvariant() == "docommand";
                    bool  the_signature_matches = (mi.ReturnType == typeof(CommandOutput) ) || (mi.ReturnType == typeof(Task<CommandOutput>));

                    return the_name_checks_out && the_signature_matches;

                }).Count() > 0;
        }

        private static bool __is_multi_command(Type t)
        {
            // A multi-command type must end in "Commands". Then any public method with a
            // CommandOutput or Task<CommandOutput> return type counts, whatever its name.
            if (!t.Name.EndsWith(ConventionalSuffix, StringComparison.InvariantCultureIgnoreCase)) return false;
            
            return

                t.GetMethods().Where(mi => (mi.ReturnType == typeof(CommandOutput) || mi.ReturnType == typeof(Task<CommandOutput>))
                ).Count() > 0;
        }

        public static bool TryCreate(Type t, out CommandDescriptor descriptor)
        {
            if (!IsCommand(t))
            {
                descriptor = null;
                return false;
            }

            descriptor = new CommandDescriptor(t);
            return true;
        }

        public static bool IsCommand(Type t)
        {
            return (__is_single_command(t)) || (__is_multi_command(t));
        }

        /// <summary>
        /// Returns null when the value count does not fit the method or any conversion throws,
        /// because the catch swallows format, overflow and index errors. Plain parameters use
        /// Convert.ChangeType, and enums use case-insensitive Enum.Parse.
        /// </summary>
        public static object[] CoerceAndMaybePackMethodParams(MethodInfo mi, string[] input_thingie_values)
        {
            try
            {
                var                         method_params = mi.GetParameters();
                if (method_params.Length == 0 && input_thingie_values.Length == 0) return new object[0];
                // Only the last parameter is checked for params, so only a trailing params array
                // absorbs extra values. Without one, the counts must match exactly.
                var                         has_paramsarray_attr = method_params.Length == 0 ? false : (null != method_params.Last().GetCustomAttribute<ParamArrayAttribute>());
                if (!has_paramsarray_attr && input_thingie_values.Length != method_params.Length) return null;

                var          method_params_as_objects = new object[method_params.Length];

                // i1 walks the input values and i walks the method parameters. They diverge only
                // inside the params array.
                int                         i1 = 0;
                for (int i = 0; i < method_params.Length; i++)
                {
                    var                     iparam = method_params[i];
                    Type                    param_type = iparam.ParameterType;
                    var                     is_paramsarray = iparam.GetCustomAttribute<ParamArrayAttribute>() != null;

                    if (!is_paramsarray)
                    {
                        if (!param_type.IsEnum)
                            method_params_as_objects[i] = Convert.ChangeType(input_thingie_values[i1++], param_type);
                        else
                            method_params_as_objects[i] = System.Enum.Parse(param_type, input_thingie_values[i1++], true);

                        continue;
                    }

                        var                     list_type = param_type.GetElementType();
                    // The values left over after the fixed parameters. For (string name, params
                    // int[] xs) with inputs "a","1","2", this is 3 - 2 + 1 = 2, giving an int[2]
                    // of 1 and 2.
                    int                         product_params_count = input_thingie_values.Length - method_params.Length + 1;

                    // With exactly one fewer value than parameters, the params slot gets null
                    // instead of an empty array. The break ends the loop, since the params array
                    // is the last parameter.
                    if (product_params_count == 0)
                    {
                        method_params_as_objects[i] = null;
                        break;
                    }

                    // The array is created through the single-int constructor that array types
                    // expose, with product_params_count as its length.
                    object                  arr = param_type.GetConstructor(new Type[] { typeof(int) }).Invoke(new object[] { product_params_count });

                    Array                   arr_as_array = arr as Array;
                    int                     i2 = 0;
                    while (product_params_count > 0)
                    {
                        object               num = null;

                        if (!list_type.IsEnum)
                            num = Convert.ChangeType(input_thingie_values[i1++], list_type);
                        else
                            num = System.Enum.Parse(list_type, input_thingie_values[i1++], true);

                        arr_as_array.SetValue(num, i2++);

                        product_params_count--;
                    }

                    method_params_as_objects[i] = arr;}

                return method_params_as_objects;
            }
            catch { return null; }
        }

        private CommandDescriptor(Type t)
        {
            Type = t;
            _set_identifiers( __sort_out_identifiers(t, ConventionalSuffix) );

            // In the single kind, only docommand methods are offered and the default is fixed to
            // "DoCommand". In the multi kind, every CommandOutput-returning method is offered.
            var             docheck_unq = __is_single_command(t);
            IsSingleCommandKind = docheck_unq;

            var             all_meths = t.GetMethods();


            if (docheck_unq)
            {
                var         methods_as_enum = all_meths.Where(mi =>
                                                {
                                                    bool  the_name_checks_out   = mi.Name.ToLowerInvariant() == "docommand";
                                                    bool  the_signature_matches = (mi.ReturnType == typeof(CommandOutput) ) || (mi.ReturnType == typeof(Task<CommandOutput>));

                                                    return the_name_checks_out && the_signature_matches;
                                            });

                AvailableMethods    = methods_as_enum.ToList();
                DefaultFunctionName = "DoCommand";
            }
            else
            {
                var methods_as_enum = all_meths.Where(mi => (mi.ReturnType == typeof(CommandOutput) || mi.ReturnType == typeof(Task<CommandOutput>))
                    );
                AvailableMethods = methods_as_enum.ToList();


                // The default is the name of the first method marked DefaultMethodAttribute, in
                // GetMethods order. When none is marked, DefaultFunctionName stays unset.
                var probably_defaul_meth = all_meths.Where(mi => mi.GetCustomAttribute<DefaultMethodAttribute>() != null).ToArray();
                if (probably_defaul_meth.Length > 0)
                    DefaultFunctionName = probably_defaul_meth[0].Name;
            }

            // Built last because the help object reads AvailableMethods and IsSingleCommandKind,
            // both set above.
            HelpObject = _make_help_object();
        }

        /// <summary>
        /// Renders a usage line: the method name for the multi kind only, then each parameter as
        /// [name], then [...] when the last one is params. For example, Add(int a, params int[]
        /// rest) gives "Add [a] [rest] [...]". The final trailing space is removed.
        /// </summary>
        internal string _make_human_readable_func_call(MethodInfo mi)
        {
            var sb = new StringBuilder();

            if (!IsSingleCommandKind) sb.AppendFormat("{0} ", mi.Name);

            var @params = mi.GetParameters();
            foreach (var p in @params)
            {
                sb.AppendFormat("[{0}] ", p.Name);
            }
            if (@params.Length > 0 && @params[@params.Length - 1].GetCustomAttribute<ParamArrayAttribute>() != null)
            {
                sb.Append("[...] ");
            }

            if (sb.Length > 0) sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }

        private object  _make_help_object()
        {
            dynamic x = new System.Dynamic.ExpandoObject();
            
            {
                var orign_ids = new List<string>(OriginalIdentifiers);
                // Swaps the first two identifiers, so the second becomes the displayed Name and
                // the first becomes an alias. For example, foo, bar, baz gives Name "bar" and
                // aliases "foo [or] baz".
                if (orign_ids.Count > 1)
                {
                    var a = orign_ids[1];
                    var b = orign_ids[0];
                    orign_ids[0] = a;
                    orign_ids[1] = b;
                }

                x.Name = orign_ids[0];
                x.Aliases = orign_ids.Skip(1).ToList();
                if (x.Aliases.Count > 0)
                {
                    var a = new StringBuilder();
                    foreach (string n in x.Aliases) a.AppendFormat("{0} [or] ", n);
                    a.Remove(a.Length - 6, 6);
                    x.AliasesAsString = a.ToString();
                }
                else
                    x.AliasesAsString = string.Empty;

                var method_sigs = new List<string>();
                // Methods marked DeprecatedCommandAttribute are left out of the help signatures
                // but stay in AvailableMethods. Each entry is prefixed with the displayed name,
                // such as "bar Add [a] [rest] [...]".
                foreach(var m in AvailableMethods.Where(m => m.GetCustomAttribute<DeprecatedCommandAttribute>() == null))
                {
                    method_sigs.Add(string.Format("{0} {1}", orign_ids[0], _make_human_readable_func_call(m) ));
                }
                x.FunctionSigs = method_sigs;
            }

            return x;
        }

        /// <summary>
        /// True when the type passed the single-command test. This drops the method name from usage
        /// lines.
        /// </summary>
        public bool                                 IsSingleCommandKind { get; private set; }
        /// <summary>
        /// The methods the type offers as command entry points, filtered as chosen in the
        /// constructor.
        /// </summary>
        public IList<MethodInfo>                    AvailableMethods    { get; private set; }
        public string                               DefaultFunctionName { get; private set; }

        public override string ToString() { return OriginalMainIdentifier; }

        public object                   HelpObject  { get; private set; }
    }
}
