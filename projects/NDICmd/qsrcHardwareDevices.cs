/*
 * Lists discovered hardware devices as mxDevKit rows and depends on the HW:Plugins query for the
 * platforms to search. Each query clears the shared hardware list and starts one discovery per
 * plugin. It waits for all of them up to the GS timeout, then reads every selectable device from
 * the HardwareState. Each device's public properties are copied by reflection: the Name and Type
 * values become Identifier and Platform, and the rest go into an ExpandoObject. The user-editable
 * filter object then narrows the rows by platform and identifier patterns.
 */
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Dynamic;
using System.Threading.Tasks;
using System.Reflection;

namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// Query Source that asks the plugin system about what devices
    /// are available and returns their names and properties.
    /// </summary>
    public sealed class qsrcHardwareDevices : ITypedQuerySource<mxDevKit>, IGenericQuerySource, IUserEditableFilter
    {
        #region Privates

        const string kName = "HW:Devices";
        /// <summary>
        /// This must equal the plugin query's registered name and the entry in m_queries_we_need,
        /// or the lookup in _query finds nothing.
        /// </summary>
        const string kQueryNameForPlugins = "HW:Plugins";

        readonly IGlobalAppState _globalAppState;
        readonly QueryHolder _queryHolder;
        readonly HardwareMonitor _hardwareMonitor;

        /// <summary>
        /// The filter object can be replaced through IUserEditableFilter.FilterObject; blank fields
        /// apply no filtering.
        /// </summary>
        mxDevKit m_filter = new mxDevKit();
        /// <summary>
        /// Each PropertyName matches a property of mxDevKit, the type held in m_filter.
        /// </summary>
        List<mxFilterPropertyHelp> m_filter_help = new List<mxFilterPropertyHelp>
        {
            new mxFilterPropertyHelp
            {
                PropertyName="Identifier",
                HelpAndSuggestions="This is the name or other unique identifer for a devkit. Any data sources not matching the filter will be removed during the query. If null, no identifier-based filtering occurs."
            },
            new mxFilterPropertyHelp
            {
                PropertyName="Platform",
                HelpAndSuggestions="This names the hardware platform to filter for. Any data sources not matching the filter will be removed during the query. If null, no platform-based filtering occurs."
            }
        };

        // this data structure ensures we tell the QTS about relying upon data from one or more other Queries.
        //    the IEnumerable<IGenericQuerySource> object passed to us at runtime during a Query will contain the
        //    queries that we rely upon to make our own results.
        List<string> m_queries_we_need = new List<string> { "HW:Plugins" };

        #endregion

        #region Constructor

        public qsrcHardwareDevices(IGlobalAppState globalAppState, QueryHolder queryHolder, HardwareMonitor hardwareMonitor)
        {
            _globalAppState = globalAppState;
            _queryHolder = queryHolder;
            _hardwareMonitor = hardwareMonitor;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs a fresh discovery on every call rather than caching, so each query costs up to one
        /// full timeout.
        /// </summary>
        private List<mxDevKit> _query(CommandOutput co)
        {
            var hwMon = _hardwareMonitor;
            var state = hwMon.HardwareState;
            var engine = hwMon.HardwareEngine;
            var query_results = new List<mxDevKit>();

            var discoverTasks = new List<Task>();

            // first get a list of the platform plugins we know about by listing their names here.
            var query = _queryHolder.GetQueryByName(kQueryNameForPlugins) as ITypedQuerySource<mxHardwarePlugin>;
            // Needs the plugin query to be registered under kQueryNameForPlugins as an
            // ITypedQuerySource of mxHardwarePlugin; otherwise the "as" cast leaves query null
            // here.
            var hwPlugins = query.Query(co);

            // kick off all discovery tasks in sequence

            state.ClearHardwareList();

            // The GS devkit lookup writes to this throwaway output, so its reports, printed lines
            // and return value are all discarded.
            Cyletec.DevInterface.CommandlineParser.CommandOutput aVoidedOutput = new Cyletec.DevInterface.CommandlineParser.CommandOutput("temp");
            _globalAppState.GetDevkitFromGS(aVoidedOutput, _hardwareMonitor);

            foreach (var oneplugin in hwPlugins)
            {
                var m = PluginMode.CmdLineEnabled;
                // Discovery is keyed by the plugin's Guid, with an empty identifier where
                // GetDevkitFromGS passes the GS identifier.
                var sel = new DeviceSelector(oneplugin.Guid, null, null, string.Empty); // create a new selector where ID = GUID
                var t = engine.DiscoverDevicesAsync(sel,m);
                discoverTasks.Add(t);
            }

            // wait for them to finish
            var allFinished = System.Threading.Tasks.Task.WaitAll(discoverTasks.ToArray(),new TimeSpan(0,0,_globalAppState.SecondsBeforeTimeout));

            // A timeout only adds a warning; the devices already in the hardware state are still
            // listed.
            if ( !allFinished)
            {
                var timeoutReport = new ErrorTextAndHelp(ProblemSeverity.Warning,"Timed out while searching for devices.","Try increasing GS.SecondsBeforeTimeout if you wish to give the search routine more time to complete.");
                co.Reports.Add(timeoutReport);
            }

            var tempResults = new List<DeviceFound>();
            // The list is copied before enumeration, so later changes to the hardware state don't
            // affect this loop.
            tempResults.AddRange(state.SelectableHardwareList.ToList());

            // With no devices, the empty list is returned before any filtering.
            if ( tempResults.Count == 0)
                return query_results;
 
            foreach ( var entry in tempResults)
            {
                object dev = entry.Device;

                // The runtime type is used, so properties declared on derived device classes are
                // included.
                var ty = dev.GetType();

                var debugList = new List<string>();
                var valueHolder = new ExpandoObject();
                var defaultName = string.Empty;
                var defaultType = string.Empty;

                List<string> propList = new List<string>();

                // If listing the properties fails, the whole device is skipped and gets no row.
                try
                {
                    propList = ty.GetProperties()
                                .Select(prop => prop.Name)
                                .ToList();
                }
                catch (Exception)
                {
                    continue; // try next.
                }

                foreach (var sP in propList)
                {
                    PropertyInfo pp;
                    try
                    {
                        pp = ty.GetProperty(sP);
                    }
                    catch (AmbiguousMatchException)
                    {
                        continue;
                    }

                    // GetProperty by name can return null, or throw when the name is ambiguous
                    // (for example a hidden base property), so those cases are skipped.
                    if (pp == default(PropertyInfo))
                        continue;

                    var v = pp.GetValue(dev);

                    // Null values are dropped; a device whose Name or Type is null keeps an empty
                    // Identifier or Platform.
                    if (v != null)
                    {
                        debugList.Add(v.ToString());

                        var strip = sP;

                        // The prefix match ignores case, so "ID_Name" and "id_Name" both become
                        // "Name", and "Version_Firmware" becomes "Firmware".
                        if (sP.StartsWith("ID_", StringComparison.InvariantCultureIgnoreCase))
                        {
                            strip = sP.Substring("ID_".Length);
                        }
                        else if (sP.StartsWith("Version_", StringComparison.InvariantCultureIgnoreCase))
                        {
                            strip = sP.Substring("Version_".Length);
                        }

                        // The match is case-sensitive after stripping. If both "Name" and
                        // "ID_Name" are set, the one read later overwrites defaultName.
                        if (strip.CompareTo("Name") == 0)
                        {
                            defaultName = v.ToString();
                        }
                        else if (strip.CompareTo("Type") == 0)
                        {
                            defaultType = v.ToString();
                        }
                        else
                        {
                            // ExpandoObject implements IDictionary<string, object>, so this cast
                            // always succeeds and gives key-based access to the dynamic members.
                            var d = valueHolder as IDictionary<string, object>;

                            // On a collision, such as "ID_Serial" and "Serial" both stripping to
                            // "Serial", the second is stored as "Serial#".
                            if (d.ContainsKey(strip))
                                strip = $"{strip}#";

                            d.Add(strip, v);
                        }
                    }
                }

                var mx = new mxDevKit();

                mx.Identifier = defaultName;
                mx.Platform = defaultType;
                mx.Properties = valueHolder;

                query_results.Add(mx);
            }

            // Strings used for debug reporting later on.
            var filtersApplied = string.Empty;

            // filter by type
            if (!string.IsNullOrWhiteSpace(m_filter.Platform))
            {
                // The platform filter runs before the identifier filter, so a row must match both
                // patterns to remain.
                filtersApplied += $"Platform = {m_filter.Platform} ";
                query_results = query_results
                                    .Where(k => NDICmdUtils.MatchPattern(k.Platform, m_filter.Platform))
                                    .ToList();
            }
            // filter by name
            if (!string.IsNullOrWhiteSpace(m_filter.Identifier))
            {
                filtersApplied += $"Identifier = {m_filter.Identifier} ";
                query_results = query_results
                                    .Where(k => NDICmdUtils.MatchPattern(k.Identifier, m_filter.Identifier))
                                    .ToList();
            }

            return query_results;
        }

        #endregion

        #region IGenericQuerySource Members

        DataOriginKind
        IGenericQuerySource.DataOrigin
        {
            get
            {
                // The query system is told these results are static data.
                return DataOriginKind._Static;
            }
        }

        string
        IGenericQuerySource.HelpAboutDataResults
        {
            get
            {
                return "This query finds the set of hardware devices that are compatible with Cyletec Dev Interface.";
            }
        }

        System.Collections.Generic.IReadOnlyList<string>
        IGenericQuerySource.OtherQuerySourcesReliedUpon
        {
            get
            {
                // Declares the HW:Plugins dependency that _query looks up through the QueryHolder.
                return this.m_queries_we_need;
            }
        }

        string
        IGenericQuerySource.QueryName
        {
            get
            {
                return kName;
            }
        }

        Type
        IGenericQuerySource.ReturnElementType
        {
            get
            {
                return typeof(mxDevKit);
            }
        }


        IUserEditableFilter
        IGenericQuerySource.UserEditableFilter
        {
            get
            {
                // This object is its own filter, so the fields edited are those of m_filter.
                return this;
            }
        }


        /// <summary>
        /// Both the untyped and typed entry points run the same _query.
        /// </summary>
        IList IGenericQuerySource.GenericQuery(CommandOutput co)
        {
            return _query(co);
        }

        #endregion

        #region ITypedQuerySource<T> Members

        System.Collections.Generic.IReadOnlyList<mxDevKit> ITypedQuerySource<mxDevKit>.Query(CommandOutput co)
        {
            return this._query(co);
        }

        #endregion

        #region IUserEditableFilter Explicit Members

        System.Collections.Generic.IReadOnlyList<mxFilterPropertyHelp>
        IUserEditableFilter.FilterPropertyHelp
        {
            get
            {
                return m_filter_help;
            }
        }

        object
        IUserEditableFilter.FilterObject
        {
            get
            {
                return m_filter;
            }
            set
            {
                // Any value that isn't an mxDevKit throws InvalidCastException here.
                m_filter = (mxDevKit)value;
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

        #endregion
    }
}
