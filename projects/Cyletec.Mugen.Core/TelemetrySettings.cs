using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Serializable Telemetry settings. Only stores the Key and enable/disable properties. 
    /// Other values, such as required keys are set in <see cref="TelemetryConfiguration"/>
    /// </summary>
    public class TelemetrySettings
    {
        /// <summary>
        /// Application Insights Telemetry key of the user
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public Guid Key { get; set; }

        /// <summary>
        /// Guards server side Telemetry transmission
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public bool Server { get; set; }

        /// <summary>
        /// Guards client side Telemetry transmission
        /// </summary>
        [JsonProperty(Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool Client { get; set; }

        /// <summary>
        /// Retrieves the Settings from a file in JSON format
        /// </summary>
        /// <param name="fileName">Filename to read from</param>
        /// <returns>Settings, or null if file couldn't be read</returns>
        public static TelemetrySettings DeserializeFromFile(string fileName)
        {
            // A missing file or an empty name returns null before any read is attempted.
            if (String.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return null;
            }

            try
            {
                // Malformed JSON, or JSON lacking Key or Server, raises a Json.NET exception,
                // which these catch blocks do not handle, so it reaches the caller.
                return TelemetrySettings.Deserialize(File.ReadAllText(fileName, Encoding.UTF8));
            }
            catch (ArgumentException)
            { }
            catch (IOException)
            { }

            return null;
        }

        /// <summary>
        /// Retrieves the settings from a JSON string
        /// </summary>
        /// <param name="json">String to deserialize</param>
        /// <returns>Settings, or null if string couldn't be deserialized</returns>
        public static TelemetrySettings Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<TelemetrySettings>(json);
        }

        #region object overrides

        public override int GetHashCode()
        {
            return this.Key.GetHashCode() ^ (this.Server ? 1 : 0) ^ (this.Client ? 2 : 0);
        }

        public override string ToString()
        {
            // Writes compact JSON in the same shape that Deserialize reads back.
            return JsonConvert.SerializeObject(this, Formatting.None);
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var other = obj as TelemetrySettings;
            if (other == null)
            {
                return false;
            }

            // Two settings are equal only when all three stored values match.
            return this.Key == other.Key &&
                   this.Server == other.Server &&
                   this.Client == other.Client;
        }

        public static bool operator ==(TelemetrySettings a, TelemetrySettings b)
        {
            // Two nulls count as equal here, and the same instance skips the field comparison.
            if (Object.ReferenceEquals(a, b))
            {
                return true;
            }

            // The casts to object make these null checks use reference comparison, so they do not
            // call this operator again and recurse.
            if ((object)a == null || (object)b == null)
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(TelemetrySettings a, TelemetrySettings b)
        {
            return !(a == b);
        }

        #endregion

    }
}
