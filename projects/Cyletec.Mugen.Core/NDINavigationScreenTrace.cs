/*
 * Describes one screen by name, plus two key-value maps of its data, one initial and one final,
 * and renders itself as indented JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    public class NDINavigationScreenTrace
    {
        [JsonProperty(Required = Required.Always)]
        public string ScreenName { get; set; }

        /// <summary>
        /// Both maps are created with the object and have only getters, so callers fill them in
        /// place and they are never null.
        /// </summary>
        private Dictionary<string, string> initialScreenData = new Dictionary<string, string>();
        [JsonProperty(Required = Required.Always)]
        public IDictionary<string, string> InitialScreenData
        {
            get
            {
                return this.initialScreenData;
            }
        }

        private Dictionary<string, string> finalScreenData = new Dictionary<string, string>();
        [JsonProperty(Required = Required.Always)]
        public IDictionary<string, string> FinalScreenData
        {
            get
            {
                return this.finalScreenData;
            }
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
