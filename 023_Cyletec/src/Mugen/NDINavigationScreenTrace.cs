using Newtonsoft.Json;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Provides information about a screen encountered by a testing suite.
    /// </summary>
    public class NDINavigationScreenTrace
    {
        /// <summary>
        /// Keys use the default ordinal, case-sensitive comparer, and Add throws on a duplicate
        /// key.
        /// </summary>
        private Dictionary<string, string> initialScreenData = new Dictionary<string, string>();
        private Dictionary<string, string> finalScreenData = new Dictionary<string, string>();

        /// <summary>
        /// Gets or sets the method name, or identifier for the screen encountered by a testing suite.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string ScreenName { get; set; }

        /// <summary>
        /// Gets a screen represented as <see cref="IDictionary{TKey,TValue}"/> where the key is a unique identifier and the value is an attribute of the screen and that text contained therein.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public IDictionary<string, string> InitialScreenData
        {
            get { return initialScreenData; }
        }

        /// <summary>
        /// Gets a screen represented as <see cref="IDictionary{TKey,TValue}"/> where the key is a unique identifier and the value is an attribute of the screen and that text contained therein.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public IDictionary<string, string> FinalScreenData
        {
            get { return finalScreenData; }
        }

        /// <summary>
        /// Returns a string containing the serialized model.
        /// </summary>
        /// <returns>The model serialized as indented JSON.</returns>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
