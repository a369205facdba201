/*
 * Declares the login settings read from JSON input: a locale enum and a settings class whose
 * constructor fills in defaults, which stay in place when the JSON leaves a field out.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Cyletec.DevInterface.CommandLineApp
{
    #region ENUMS FOR READ JSON INPUT (SERIALIZATION)
    public enum Locale
    {
        en,
        ja,
    }
    #endregion

    #region FOR READ JSON INPUT (SERIALIZATION)
    public sealed class gsLoginSelector
    {
        public String ServerID { get; set; }
        /// <summary>
        /// With StringEnumConverter the locale is written and read by name ("en" or "ja") rather
        /// than by number.
        /// </summary>
        [JsonConverter( typeof( StringEnumConverter ) )]
        public Locale DataLocale { get; set; }
        public String UserName { get; set; }
        public String NonInteractivePassword { get; set; }

        public Boolean SavePassword { get; set; }

        public Int32 Retries { get; set; }

        /// <summary>
        /// Json.NET calls this constructor before assigning the properties present in the input, so
        /// ServerID, DataLocale and Retries (3) survive only when the JSON omits them.
        /// </summary>
        public gsLoginSelector()
        {
            this.ServerID = "Cyletec Developer Portal";
            this.DataLocale = Locale.en;
            this.Retries = 3;
        }
    }
    #endregion
}
