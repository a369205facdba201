/*
 * Keeps one shared record of screen traces in a list and renders it as indented JSON text. Callers
 * reach the single object through Instance and add traces to Flow, which returns the live list
 * rather than a copy.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    public class NDINavigation
    {
        private NDINavigation()
        {
            flow = new List<NDINavigationScreenTrace>();
        }

        private static NDINavigation instance = null;
        private static object syncLock = new object();
        [JsonIgnore]
        public static NDINavigation Instance
        {
            get
            {
                if (instance == null)
                {
                    // The second null check inside the lock stops two threads that both saw null
                    // from each building an object.
                    lock (syncLock)
                    {
                        if (instance == null)
                        {
                            instance = new NDINavigation();
                        }
                    }
                }
                return instance;
            }
        }

        private List<NDINavigationScreenTrace> flow = new List<NDINavigationScreenTrace>();
        [JsonProperty(Required = Required.Always)]
        public IList<NDINavigationScreenTrace> Flow
        {
            get
            {
                return flow;
            }
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

    }
}
