/*
 * Prism pub-sub event that signals application exit and carries a list of strings.
 */
using System.Collections.Generic;
using Prism.Events;

namespace Cyletec.NDI.Infrastructure.Events {
	public class ApplicationExitingEvent : PubSubEvent<List<string>> { }
}
