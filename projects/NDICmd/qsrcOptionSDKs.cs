/*
 * Three query classes each pick a set of installer options from the active context of an installer
 * engine, drop any marked RecorderOnly, and pass the rest with the command output to the shared
 * _finish_query. Each gets the engine from the IApplication given to its constructor and calls
 * CreateInstallerEngine on every query. kName gives each query's key and WhatIsSearched its
 * description.
 */
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using Cyletec.Mugen.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using static Cyletec.NDI.Common.Constants;

namespace Cyletec.DevInterface.CommandLineApp
{
    internal sealed class qsrcOptionSDKs : AbstractOptionsQuery
    {
        private readonly IApplication _app;

        public qsrcOptionSDKs(IApplication app)
        {
            _app = app;
        }

        protected override string kName => "SW:All:SDKs";

        protected override string WhatIsSearched =>
          "This query finds the set of options that represent SDKs";

        protected override List<mxOption> _query(CommandOutput co)
        {
            // Only SDK options without the RecorderOnly flag pass; Where is deferred, so the
            // filter runs only when the sequence is enumerated.
            var recursiveOptions = _app.CreateInstallerEngine().ActiveContext.SDKOptions().Where(o => !o.RecorderOnly);
            return _finish_query(co, recursiveOptions);
        }
    }

    internal sealed class qsrcOptionToolsets : AbstractOptionsQuery
    {
        private readonly IApplication _app;

        public qsrcOptionToolsets(IApplication app)
        {
            _app = app;
        }

        protected override string kName => "SW:All:Toolsets";

        protected override string WhatIsSearched =>
          "This query finds the set of options that represent Toolsets.";

        protected override List<mxOption> _query(CommandOutput co)
        {
            // SdkOnlyOption is added after the filter, so it is included even if it is
            // RecorderOnly; Union drops duplicates, so it appears once if the toolset list already
            // holds it.
            var nonRecursiveOptions = _app.CreateInstallerEngine().ActiveContext.ToolsetOptions().Where(o => !o.RecorderOnly).Union(new List<IOption> { Option.SdkOnlyOption });
            return _finish_query(co, nonRecursiveOptions);
        }
    }

    internal sealed class qsrcOptionOccupations : AbstractOptionsQuery
    {
        private readonly IApplication _app;

        public qsrcOptionOccupations(IApplication app)
        {
            _app = app;
        }

        protected override string kName => "SW:All:Roles";

        protected override string WhatIsSearched =>
          "This query finds the set of options that represent development roles.";

        protected override List<mxOption> _query(CommandOutput co)
        {
            // Options come from every category whose Guid equals Categories.Bundle; SelectMany
            // keeps duplicates, so an option in two such categories appears twice.
            var recursiveOptions =
                _app.CreateInstallerEngine().ActiveContext
                .Categories.Where(c => c.Guid == Categories.Bundle)
                .SelectMany(c => c.Options).Where(o => !o.RecorderOnly);
            return _finish_query(co, recursiveOptions);
        }
    }
}
