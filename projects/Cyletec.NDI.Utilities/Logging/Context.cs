/*
 * Holds the ambient data attached to every log entry: application version, device, operation,
 * session and user sub-contexts and free-form properties. Combine layers a more specific Context
 * over a general one, delegating each sub-context to its own Combine and merging the property
 * dictionaries. EventSourceLogger passes the combined context as part of its event payload.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Linq;

namespace Cyletec.NDI.Utilities.Logging
{
    [EventData]
    public class Context
    {
        /// <summary>
        /// Every sub-context and the dictionary start non-null, so Combine on default-built
        /// instances can call into them without checks.
        /// </summary>
        public Context()
        {
            DeviceContext = new DeviceContext();
            Operation = new OperationContext();
            Properties = new ConcurrentDictionary<string, string>();
            Session = new SessionContext();
            User = new UserContext();
        }

        public string ApplicationVersion { get; set; }

        public DeviceContext DeviceContext { get; set; }

        public OperationContext Operation { get; set; }

        /// <summary>
        /// Custom business-specific properties to be included with every log message 
        /// that results from the operation. 
        /// Examples: storeId, serialNumber, transactionId, EC2-InstanceId
        /// </summary>
        public IDictionary<string, string> Properties { get; private set; }

        public SessionContext Session { get; set; }

        public UserContext User { get; set; }

        /// <summary>
        /// A non-null value in moreSpecific wins; otherwise this one's is kept. For Properties,
        /// keys of this that moreSpecific also has are dropped first, so this {a:1,b:2} with
        /// moreSpecific {b:3} gives {a:1,b:3} with no duplicate-key failure. Neither input is
        /// changed; a new Context is returned.
        /// </summary>
        public Context Combine(Context moreSpecific)
        {
            return new Context
            {
                ApplicationVersion = moreSpecific.ApplicationVersion != null ? moreSpecific.ApplicationVersion : this.ApplicationVersion,
                DeviceContext = this.DeviceContext.Combine(moreSpecific.DeviceContext),
                Operation = this.Operation.Combine(moreSpecific.Operation),
                Properties = new ConcurrentDictionary<string, string>(this.Properties.Where(kv => !moreSpecific.Properties.ContainsKey(kv.Key)).Concat(moreSpecific.Properties)),
                Session = this.Session.Combine(moreSpecific.Session),
                User = this.User.Combine(moreSpecific.User)
            };
        }
    }
}
