/*
 * Describes the user an entry belongs to, with account, authenticated id, id and user agent
 * strings.
 */
using System.Diagnostics.Tracing;

namespace Cyletec.NDI.Utilities.Logging
{
    [EventData]
    public class UserContext
    {
        public string AccountId { get; set; }

        public string AuthenticatedUserId { get; set; }

        public string Id { get; set; }

        public string UserAgent { get; set; }

        /// <summary>
        /// Builds a new instance; each non-null field of moreSpecific wins. Example: this {Id "u1",
        /// AccountId "a"} with moreSpecific {Id "u2"} gives {Id "u2", AccountId "a"}.
        /// </summary>
        public UserContext Combine(UserContext moreSpecific)
        {
            return new UserContext
            {
                Id = moreSpecific.Id != null ? moreSpecific.Id : this.Id,
                AccountId = moreSpecific.AccountId != null ? moreSpecific.AccountId : this.AccountId,
                AuthenticatedUserId = moreSpecific.AuthenticatedUserId != null ? moreSpecific.AuthenticatedUserId : this.AuthenticatedUserId,
                UserAgent = moreSpecific.UserAgent != null ? moreSpecific.UserAgent : this.UserAgent
            };
        }
    }
}
