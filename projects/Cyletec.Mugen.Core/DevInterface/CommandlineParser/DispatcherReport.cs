using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using Cyletec.Zarf.v1;
using Cyletec.Mugen;

namespace Cyletec.DevInterface.CommandlineParser 
{
  /// <summary>
  /// One problem report with its severity, message, help text and an optional list of additional
  /// items such as valid choices.
  /// </summary>
  public class ErrorTextAndHelp
  {
    /// <summary>
    /// Help text defaults to the method, file, line and column that called this constructor.
    /// </summary>
    public ErrorTextAndHelp(ProblemSeverity sev, string report)
    {
      Severity = sev;
      ReportText = report;
      HelpText = GetDefaultHelpText();
      AdditionalInfo = new List<string>();
    }
    
    public ErrorTextAndHelp(ProblemSeverity sev, string report_text, string help_text)
    {
      Severity = sev;
      ReportText = report_text;
      HelpText = help_text;
      AdditionalInfo = new List<string>();
    }
    /// <summary>
    /// Joins the messages of the whole inner exception chain, one per line, using the error tree
    /// for Zarf exceptions. HelpText stays null here.
    /// </summary>
    public ErrorTextAndHelp(Exception ex, List<string> additionalInfo = null)
    {
      var x = ex;
      while(x != null)
      {
        if (x is ZarfExceptionEx)
        {
          var zex = x as ZarfExceptionEx;
          ReportText += zex.ErrorTree.ToString();
        }
        else
        {
          ReportText += x.Message;
        }
        x = x.InnerException;
        if (x != null)
        {
          ReportText += Environment.NewLine;
        }
      }
      Severity = ProblemSeverity.Error;
      if (additionalInfo !=null)
      {
        AdditionalInfo = additionalInfo;
      } else
      {
        AdditionalInfo = new List<string>();
      }
    }
    
    string GetDefaultHelpText()
    {
      // Skipping two frames (this method, the constructor) points at the constructor's caller;
      // file and line come back empty when no debug symbols are present.
      var tracer = new System.Diagnostics.StackTrace(2, true);
      var frame = tracer.GetFrame(0);
      string filename = System.IO.Path.GetFileName(frame.GetFileName());
      return string.Format(Mugen.Localization.Cmd2_CLP_ProblemSource,
                                     frame.GetMethod().Name,
                                     frame.GetFileLineNumber(),
                                     frame.GetFileColumnNumber(),
                                     filename);
    }

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public ProblemSeverity Severity {get; private set;}
    
    public string ReportText{get; private set;}
    public string HelpText {get; private set;}
    public string LabelForAdditionalInfo {get; set;}
    
    public List<string> AdditionalInfo {get; private set;}
    /// <summary>
    /// Leaves an empty list out of the JSON output.
    /// </summary>
    public bool ShouldSerializeAdditionalInfo()
    {
      return AdditionalInfo.Count > 0;
    }
  }
  [System.Diagnostics.DebuggerDisplay("{Command}: Reports[{Reports.Count}] rc[{ObjectResult}]")]
  public sealed class CommandOutput
  {
    class IPAddressConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(System.Net.IPAddress);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            System.Net.IPAddress ip = (System.Net.IPAddress)value;
            writer.WriteValue(ip.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jo = Newtonsoft.Json.Linq.JToken.Load(reader);
            return System.Net.IPAddress.Parse(jo.Value<string>());
        }
    }

    class IPEndPointConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType.Equals(typeof(System.Net.IPEndPoint));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            System.Net.IPEndPoint ip = (System.Net.IPEndPoint)value;

            writer.WriteStartObject();
            writer.WritePropertyName("Address");
            serializer.Serialize(writer, ip.Address);
            writer.WritePropertyName("Port");
            writer.WriteValue(ip.Port);
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jo = Newtonsoft.Json.Linq.JObject.Load(reader);
            var address = jo["Address"].ToObject<System.Net.IPAddress>(serializer);
            var port = jo["Port"].Value<int>();

            return new System.Net.IPEndPoint(address, port);
        }
    }
    
    /// <summary>
    /// Serialization errors are marked handled, so a member that fails is skipped instead of
    /// aborting the whole output.
    /// </summary>
    private static JsonSerializerSettings s_serializer_settings = new JsonSerializerSettings
        {
          ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
          Error = (serializer, err) => { err.ErrorContext.Handled = true; },
          MissingMemberHandling = MissingMemberHandling.Ignore
        };
    private object m_locked_in_time_version = null;
    private static JsonConverter ipAddressConverter = new IPAddressConverter();
    private static JsonConverter ipEndPointConverter = new IPEndPointConverter();
    private static bool jsonConvertersAdded = false;

    /// <summary>
    /// The converters are added on first read only; callers must use this property rather than the
    /// field, or IP values will not be converted.
    /// </summary>
    public static JsonSerializerSettings JsonSettings {
      get {
        if (jsonConvertersAdded == false)
        {
          CommandOutput.s_serializer_settings.Converters.Add(ipAddressConverter);
          CommandOutput.s_serializer_settings.Converters.Add(ipEndPointConverter);
          jsonConvertersAdded = true;
        }
        return CommandOutput.s_serializer_settings;
      }
    }

    [JsonProperty(Order=1)]
    public string Command { get; private set; }
    
    
		[JsonIgnore]
    public List<string> PrintedResults { get; private set; }
    
    [JsonProperty(Order=2)]
    public IDictionary<string,object> ParametersUsed { get; private set; }
    
    /// <summary>
    /// Holds arbitrary user data from the underlying Command. This data
    /// will be serialized into JSON (for CL Applications) or possibly
    /// to an object parameter if the Cmdline classes are used in a GUI
    /// </summary>
    /// <value>The result.</value>
    [JsonProperty(Order=3, PropertyName="Result")]
    public object ObjectResult
    {
      // Serializes and then deserializes the value, storing a JSON snapshot, so later changes to
      // the original object are not seen. The result is JSON tokens, not the original type.
      set {
        m_locked_in_time_version
          = JsonConvert.DeserializeObject
            (JsonConvert.SerializeObject(value, JsonSettings));
      }
      get {
        // With no result set, the printed text lines stand in for the result.
        return m_locked_in_time_version != null ? m_locked_in_time_version : (object)PrintedResults;
      }
    }
    
    /// <summary>
    /// Reports and their severities. When this list is empty
    /// no errors or warnings or help are present and the work
    /// is assumed to have completed successfully.
    /// </summary>
    /// <value>The reports.</value>
    [JsonProperty(Order=4, NullValueHandling=NullValueHandling.Ignore)]
    public List<ErrorTextAndHelp> Reports { get; private set; }
    
   [JsonProperty(Order=5, NullValueHandling=NullValueHandling.Ignore)]
    public string StdOut { get; set; }
    
    [JsonProperty(Order=6, NullValueHandling=NullValueHandling.Ignore)]
    public string StdErr { get; set; }
    
    
    /// <summary>
    /// this renders the Json printing smart enough to
    /// not output empty collections. This keeps the output easier to read
    /// </summary>
    /// <returns><c>true</c>, if reports was_written, <c>false</c> otherwise.</returns>
    public bool ShouldSerializeReports()
    {
      return Reports.Count > 0;
    }
    
    /// <summary>
    /// this renders the Json printing smart enough to
    /// not output empty collections. This keeps the output easier to read.
    /// </summary>
    /// <returns><c>true</c>, if parameters used was_written, <c>false</c> otherwise.</returns>
    public bool ShouldSerializeParametersUsed()
    {
      return ParametersUsed.Count > 0;
    }
    
        
    /// <summary>
    /// Initializes a new instance of the <see cref="Cyletec.DevInterface.CommandlineParser.CommandOutput"/> class.
    /// </summary>
    /// <param name="cmd_name">Cmd name.</param>
    public CommandOutput(string cmd_name)
    {
      Command = cmd_name;
      PrintedResults = new List<string>();
      Reports = new List<ErrorTextAndHelp>(); 
      ParametersUsed = new Dictionary<string, object>(); 
    }
  }
  
  
}
