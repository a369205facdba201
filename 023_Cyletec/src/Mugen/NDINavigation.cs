using Newtonsoft.Json;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Provides methods and properties to track the flow a test suite takes through an application.
    /// </summary>
    public class NDINavigation
    {
        private static NDINavigation instance = null;
        private static object syncLock = new object();
        /// <summary>
        /// Only creation of the instance is locked. Callers adding to Flow from several threads
        /// must synchronise themselves.
        /// </summary>
        private List<NDINavigationScreenTrace> flow = new List<NDINavigationScreenTrace>();

        private NDINavigation()
        {
            this.flow = new List<NDINavigationScreenTrace>();
        }

        /// <summary>
        /// Represents the current instance of the <see cref="NDINavigation"/> class.
        /// </summary>
        [JsonIgnore]
        public static NDINavigation Instance
        {
            get
            {
                // lock is only needed to ensure the class is thread-safe at instantiation
                if (instance == null)
                {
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

        /// <summary>
        /// Gets the screens the have been visited by the testing suite.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public IList<NDINavigationScreenTrace> Flow
        {
            get { return flow; }
        }

        /// <summary>
        /// Returns a string containing the serialized model.
        /// </summary>
        /// <returns>The model serialized as indented JSON.</returns>
        public override string ToString ()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
