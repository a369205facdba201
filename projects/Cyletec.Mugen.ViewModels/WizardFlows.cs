/*
 * Keeps flows in the order they were added. The indexer returns the first flow with a matching
 * name or null, so a later flow with the same name is never found.
 */
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.Mugen
{
    public class WizardFlows
    {
        public IEnumerable<WizardFlow> All => _flows;

        public void AddFlow(WizardFlow flow)
        {
            _flows.Add(flow);
        }

        public WizardFlow this[string name] =>
            _flows.FirstOrDefault(f => f.Name == name);

        private readonly List<WizardFlow> _flows = new List<WizardFlow>();
    }
}
