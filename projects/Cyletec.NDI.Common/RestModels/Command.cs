/*
 * Command resource that extends AtomicEntity with instructions, a cancelable flag, an optional
 * system id, the exit codes it recognises and the ids of releases linked to it.
 */
using System.Collections.Generic;

namespace Cyletec.NDI.Common.RestModels
{
    public class Command : AtomicEntity, IResource
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Instructions { get; set; }
        public bool IsCancelable { get; set; }
        public int? SystemId { get; set; }
        public IList<ExitCode> ExitCodes { get; set; }
        public IList<int> ReleaseIds { get; set; }
        /// <summary>
        /// Built from Id on every read, so Id 7 yields "/commands/7".
        /// </summary>
        public string Href { get { return "/commands/" + Id.ToString(); } }
    }
}
