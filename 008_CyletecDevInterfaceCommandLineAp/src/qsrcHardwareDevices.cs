using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;

namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// This query locates all available hardware devices that are managed with NDI
    /// and available.
    /// </summary>
    sealed class qsrcHardwareDevices : ITypedQuerySource<mxDevKit>, IGenericQuerySource, IUserEditableFilter
    {
        /// <summary>
        /// The default filter has empty Platform and Identifier, so both filters are skipped until
        /// one is set.
        /// </summary>
        private mxDevKit m_filter = new mxDevKit();

        private List<mxFilterPropertyHelp> m_filter_help = new List<mxFilterPropertyHelp>()
        {
            new mxFilterPropertyHelp()
            {
                PropertyName="Identifier",
                HelpAndSuggestions="This is the name or other unique identifer for a devkit. Any data sources not matching the filter will be removed during the query. If null, no identifier-based filtering occurs."
            },

            new mxFilterPropertyHelp()
            {
                PropertyName="Platform",
                HelpAndSuggestions="This names the hardware platform to filter for. Any data sources not matching the filter will be removed during the query. If null, no platform-based filtering occurs."                
            },            
        };

        private const string kName = "HW:Devices";

        /// <summary>
        /// Must equal the name the plugins query registers under; it is both looked up at query
        /// time and declared as a dependency.
        /// </summary>
        private const string kQueryNameForPlugins = "HW:Plugins";

        private List<string> m_queries_we_need = new List<string>()
        {
            kQueryNameForPlugins
        };

        /// <summary>
        /// Runs discovery on every call: clears the known hardware, starts one discovery per
        /// plugin, waits up to the timeout, then flattens each device's properties into an
        /// mxDevKit.
        /// </summary>
        private List<mxDevKit> _query(CommandOutput co)
        {
            var mon = HardwareMonitor.Get();
            
            var hw_state_monitor = mon.HardwareState;
            var engine = mon.HardwareEngine;

            var ret = new List<mxDevKit>();
            var tasks = new List<Task>();            

            // The plugin list passes through that query's own name filter, so a name filter set
            // there also limits which platforms are searched here.
            var plugins = ((ITypedQuerySource<mxHardwarePlugin>)QueryHolder.GetQueryByName(kQueryNameForPlugins)).Query(co);
            // Clearing first keeps devices from an earlier run out of this result; the list is
            // refilled by the discovery started below.
            hw_state_monitor.ClearHardwareList();

            GSUtil.GetDevkitFromGS(new CommandOutput("temp"));
            foreach (mxHardwarePlugin plugin in plugins)
            {                
                // Every plugin is discovered with PluginMode.None; the selector narrows only by
                // plugin Guid.
                var discoveryOption = PluginMode.None;                
                var mc = new DeviceSelector(plugin.Guid, null, null, String.Empty);

#pragma warning disable 4014
                // The tasks are not awaited individually; they are all collected and waited on
                // together below.
                var tk = engine.DiscoverDevicesAsync(mc, discoveryOption);
#pragma warning restore 4014
                tasks.Add(tk);
            }

            // The wait is bounded by GS.SecondsBeforeTimeout; for example a value of 30 becomes a
            // 30-second TimeSpan. On timeout only a warning is added, and whatever has been found
            // so far is still returned.
            if (Task.WaitAll(tasks.ToArray(), new TimeSpan(0,0,GlobalAppState.GS.SecondsBeforeTimeout)) == false)
            {
                // This triggers if the operation times out. In this case a warning is printed that the timeout
                // expired, and the user should try a longer wait time.
                ErrorTextAndHelp msg = 
                    new ErrorTextAndHelp(ProblemSeverity.Warning,"Timed out while searching for devices.",
                    "Try increasing GS.SecondsBeforeTimeout if you wish to give the search routine more time to complete.");
                co.Reports.Add(msg);
            }
            
            var intermediate = new List<DeviceFound>();

            {
                // Snapshots the list so later changes by discovery still running do not affect the
                // loop below.
                intermediate.AddRange(hw_state_monitor.SelectableHardwareList.ToList());                
            }
            // It's possible for no devices to be discovered since they're not attached. In this case we return an empty list.
            if (intermediate.Count == 0)
            {
                return ret; 
            }

            foreach (DeviceFound df in intermediate)
            {
                var dev = df.Device;
                Type t = dev.GetType();

                List<string> values = new List<string>();
                List<string> props = new List<string>();                
                ExpandoObject value_obj = new ExpandoObject();
                string name = string.Empty;
                string plat = string.Empty;

                // Some plugins return interfaces from NDI that can pose specific issues. In one case,
                // the NNPlugin plugin returns an interface that does not support the GetProperties() method.
                // 
                // There are three possible solutions in this case:
                // (1) Make a front-end alteration that does not permit discovery of these devices.
                // (2) Make an upstream change inside their plugin to output a concrete object.
                // (3) Make another alteration that allows this.
                //
                // At present, (1) is in place, but (2) and (3) could be implemented to assist with that
                // in the future.
                try
                {
                    // Devices whose type cannot list its properties are dropped from the result
                    // rather than failing the whole query.
                    props = t.GetProperties().Select(prop => prop.Name).ToList();
                }
                catch
                {
                    continue;
                }
                foreach (string s in props)
                {
                    // Looking up by name can return null, or throw for ambiguous names (for example
                    // a hidden base property); both cases are skipped.
                    PropertyInfo pi;
                    try
                    {
                        pi = t.GetProperty(s);
                    }
                    catch (AmbiguousMatchException)
                    {
                        continue;
                    }


                    if (pi == null)
                    {
                        continue;
                    }

                    var ob = pi.GetValue(dev);
                    // Null-valued properties are left out entirely, so they never show up in
                    // Properties.
                    if (ob == null)
                    {
                        continue;
                    }
                    
                    values.Add(ob.ToString());

                    string output_name = s;

                    // Prefix removal is case-insensitive; for example ID_Name becomes Name and
                    // Version_Type becomes Type, which then fill Identifier and Platform.
                    if (s.StartsWith("ID_", StringComparison.InvariantCultureIgnoreCase))
                    {
                        output_name = s.Substring("ID_".Length);
                    }
                    else if (s.StartsWith("Version_", StringComparison.InvariantCultureIgnoreCase))
                    {
                        output_name = s.Substring("Version_".Length);
                    }                    
                    // Ordinal match after prefix removal; Name and Type go to the typed fields and
                    // are not copied into Properties.
                    if (output_name.CompareTo("Name") == 0)
                    {
                        name = ((dynamic)ob).ToString();
                    }
                    else
                        if (output_name.CompareTo("Type") == 0)
                        {
                            plat = ((dynamic)ob).ToString();
                        }
                        else
                        {
                            var xs = value_obj as IDictionary<String, Object>;
                            // Only one # is appended, so a third property with the same stripped
                            // name would make Add throw ArgumentException.
                            if (xs.ContainsKey(output_name))
                            {
                                // If a duplicate property exists with another connection type, rename
                                // it by simply appending a unique character (or set of characters), in this case #.
                                //
                                // We only test this case because different connection/platform types can usually not exist over the
                                // exactly same set of interfaces (unless there are limitations around the interface). Otherwise
                                // we'd have this problem frequently (USB and Serial devices on WUP devkits, for instance, have
                                // the same properties but are separate entities, etc.)
                                output_name = String.Format("{0}#", output_name);
                            }
                            xs.Add(output_name, ob);
                        }
                }

                mxDevKit p = new mxDevKit();
                p.Identifier = name;
                p.Platform = plat;
                p.Properties = value_obj;
                ret.Add(p);
            }

            /******apply filters******/
            string filter_text = string.Empty;
            // Filters apply after all devices are built, so the timeout and property reflection
            // cost the same whether or not a filter is set.
            if (!string.IsNullOrWhiteSpace(m_filter.Platform)) 
            {
                filter_text += string.Format("Platform = {0} ", m_filter.Platform);
                ret = ret.Where(k => NDICmdUtils.MatchPattern(k.Platform, m_filter.Platform)).ToList();
            }

            // Platform and Identifier filters combine, so a device must match both when both are
            // set.
            if (!string.IsNullOrWhiteSpace(m_filter.Identifier))
            {
                filter_text += string.Format("Identifier = {0} ", m_filter.Identifier);
                ret = ret.Where(k => NDICmdUtils.MatchPattern(k.Identifier, m_filter.Identifier)).ToList();
            }            
            /*************************/
            return ret;
        }
        

        DataOriginKind
            IGenericQuerySource.DataOrigin
        {
            get { return DataOriginKind.DynamicallyDiscovered; }
        }

        string
            IGenericQuerySource.HelpAboutDataResults
        {
            get { return "This query finds the set of hardware devices that are compatible with Cyletec Dev Interface."; }
        }

        IReadOnlyList<string>
            IGenericQuerySource.OtherQuerySourcesReliedUpon
        {
            // Tells the query framework that the plugins query must be available for this one to
            // run.
            get { return this.m_queries_we_need; }
        }

        string
            IGenericQuerySource.QueryName
        {
            get { return kName; }
        }

        Type
            IGenericQuerySource.ReturnElementType
        {
            get { return typeof(mxDevKit); }
        }

        IUserEditableFilter
            IGenericQuerySource.UserEditableFilter
        {
            get
            {
                return this;
            }
        }

        System.Collections.IList
            IGenericQuerySource.GenericQuery(CommandOutput co)
        {
            return _query(co);
        }

        IReadOnlyList<mxDevKit>
            ITypedQuerySource<mxDevKit>.Query(CommandOutput co)
        {
            return _query(co);
        }

        IReadOnlyList<mxFilterPropertyHelp>
            IUserEditableFilter.FilterPropertyHelp
        {
            get
            {
                return this.m_filter_help;
            }
        }

        object
            IUserEditableFilter.FilterObject
        {
            get
            {
                return this.m_filter;
            }
            set
            {
                // The cast throws InvalidCastException for any object other than mxDevKit.
                this.m_filter = (mxDevKit)value;
            }
        }

        IGenericQuerySource
            IUserEditableFilter.Owner
        {
            get
            {
                return this;
            }
        }
    }
}
