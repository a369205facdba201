/*
 * Session identity and whether it is the first session, combined field by field like the other
 * sub-contexts.
 */
using System.Diagnostics.Tracing;


namespace Cyletec.NDI.Utilities.Logging
{
    [EventData]
    public class SessionContext
    {
        public string Id { get; set; }

        public bool? IsFirst { get; set; }

        /// <summary>
        /// A set IsFirst of false still overrides, since only null falls back to this instance's
        /// value.
        /// </summary>
        public SessionContext Combine(SessionContext moreSpecific)
        {
            return new SessionContext
            {
                Id = moreSpecific.Id != null ? moreSpecific.Id : this.Id,
                IsFirst = moreSpecific.IsFirst != null ? moreSpecific.IsFirst : this.IsFirst
            };
        }
    }
}
