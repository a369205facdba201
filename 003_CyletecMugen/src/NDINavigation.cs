/*
 * Models navigation as JSON-serializable data. Each screen trace holds a name and two string
 * dictionaries, and one shared NDINavigation instance holds the ordered list of traces. ToString
 * on either type produces indented JSON through Newtonsoft.Json.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cyletec.Mugen
{
    public class NDINavigationScreenTrace
    {
        [JsonProperty(Required = Required.Always)]
        public string ScreenName { get; set; }

        /// <summary>
        /// Exposed only through a getter, so callers fill the dictionary through the returned
        /// reference, and the instance itself is never replaced.
        /// </summary>
        private Dictionary<string, string> initialScreenData = new Dictionary<string, string>();
        [JsonProperty(Required = Required.Always)]
        public IDictionary<string, string> InitialScreenData
        {
            get { return initialScreenData; }
        }
        
        private Dictionary<string, string> finalScreenData = new Dictionary<string, string>();
        [JsonProperty(Required = Required.Always)]
        public IDictionary<string, string> FinalScreenData
        {
            get { return finalScreenData; }
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }

    public class NDINavigation
    {
        private static NDINavigation instance = null;
        private static object syncLock = new object();

        private List<NDINavigationScreenTrace> flow = new List<NDINavigationScreenTrace>();
        [JsonProperty(Required = Required.Always)]
        public IList<NDINavigationScreenTrace> Flow
        {
            get { return flow; }
        }

        private NDINavigation()
        {
            flow = new List<NDINavigationScreenTrace>();
        }

        /// <summary>
        /// The static property is marked JsonIgnore and does not appear in the output of ToString.
        /// </summary>
        [JsonIgnore]
        public static NDINavigation Instance{
            get
            {
                // Creates the instance when the field is still null and otherwise returns the
                // existing one.
                if (instance == null)
                    lock(syncLock)
                        instance = new NDINavigation();
                return instance;
            }
        }

        public override string ToString()
        {
            // The output contains Flow, with each screen trace nested inside it along with its
            // name and both dictionaries.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
