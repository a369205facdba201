/*
 * Command handlers that move the global application state between JSON files, the console and the
 * running application. LoadGS deserializes a file into a new state, installs it on IApplication.GS
 * and starts a session. SetGS edits the injected state in place through dotted property paths,
 * then does the same install and session start. EchoGS and SaveGS only serialize the injected
 * state, blanking Login.NonInteractivePassword for the duration and restoring it afterwards. Each
 * DoCommand builds a CommandOutput named after its class and records the problems it catches as
 * ErrorTextAndHelp reports.
 */
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using Cyletec.NDI.Infrastructure.IoC;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace Cyletec.DevInterface.CommandLineApp
{
  [FullParticipationWith("CommandLineParser")]
  public sealed class LoadGS
  {
    private readonly IApplication _appServices;
    public LoadGS(IApplication appServices)
    {
      _appServices = appServices;
    }
    /// <summary>
    /// Reads and deserializes the file, installs the result as the application's state, then starts
    /// a session. Only a missing file becomes a report and ends the command early; any other
    /// exception from reading or parsing leaves this method.
    /// </summary>
    public async Task<CommandOutput> DoCommand(string json_filename)
    {
      var rc = new CommandOutput(nameof(LoadGS));
      ((IDictionary<string, object>)rc.ParametersUsed).Add("json_filename", json_filename);

    #region WRITE_COMMAND_IMPLEMENTATION_BELOW_HERE

      try
      {
        var jsonString = File.ReadAllText(json_filename);
        // The state is created through an IoC aware converter, so it is plugged in here.
        var jsonConverters = new JsonConverter[]
        {
          new JsonSerializerCreateConverter<TheGS>(_appServices.Services)
        };
        var theGS = JsonConvert.DeserializeObject<TheGS> (jsonString, jsonConverters);
        // Assigned before the session starts so that the session uses the freshly loaded state.
        _appServices.GS = theGS;
        rc.ObjectResult = theGS;
      }
      catch(FileNotFoundException fnfex)
      {
        var rt = fnfex.Message;
        var rt2 = Localization.Cmd2_GS_FileNotFound_Help;
        var reportFileNotFound = new ErrorTextAndHelp(ProblemSeverity.Failure, rt, rt2);
        rc.Reports.Add(reportFileNotFound);
        return rc;
      }

      // A session failure is only reported; the loaded message below is still printed because the
      // new state is already installed.
      try
      {
        await _appServices.StartSessionAsync();
      }
      catch(Exception ex)
      {
        rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Failure, ex.Message));
      }

      rc.PrintedResults.Add(string.Format(Localization.Cmd2_GS_FileLoaded_Ok, json_filename));

    #endregion

      return rc;
    }
  }

  [FullParticipationWith("CommandLineParser")]
  public sealed class EchoGS
  {
    private readonly IGlobalAppState _gs;
    public EchoGS(IGlobalAppState gs)
    {
      _gs = gs;
    }

    /// <summary>
    /// Prints the current state as JSON and also returns the live object itself as ObjectResult.
    /// </summary>
    public CommandOutput DoCommand()
    {
      var rc = new CommandOutput(nameof(EchoGS));

    #region WRITE_COMMAND_IMPLEMENTATION_BELOW_HERE

      var gs = _gs;
      rc.ObjectResult = gs;

      // This serializes the state with the non-interactive password blanked, then puts it back.
      var saveNIPassword = gs.Login.NonInteractivePassword;
      gs.Login.NonInteractivePassword = string.Empty;
      string echoedState;
      // The finally puts the password back even if serialization throws, so the shared state is
      // never left with a blank password.
      try
      {
        echoedState = JsonConvert.SerializeObject(gs, Output.JsonIndentSetting, CommandOutput.JsonSettings);
      }
      finally
      {
        gs.Login.NonInteractivePassword = saveNIPassword;
      }
      rc.PrintedResults.Add(echoedState);

    #endregion

      return rc;
    }
  }

  [FullParticipationWith("CommandLineParser")]
  public sealed class SaveGS
  {
    private readonly IGlobalAppState _gs;
    public SaveGS(IGlobalAppState gs)
    {
      _gs = gs;
    }

    /// <summary>
    /// Writes the state as indented UTF-8 JSON, overwriting the file. Any exception from
    /// serializing or writing becomes a failure report and skips the success line.
    /// </summary>
    public CommandOutput DoCommand(string json_filename)
    {
      var rc = new CommandOutput(nameof(SaveGS));
      ((IDictionary<string, object>)rc.ParametersUsed).Add("filename", json_filename);

    #region WRITE_COMMAND_IMPLEMENTATION_BELOW_HERE

      try
      {
        var gs = _gs;
        var saveNIPassword = gs.Login.NonInteractivePassword;
        // The password reaches the file only when Login.SavePassword is true; otherwise it is
        // blanked for this write alone.
        if (!gs.Login.SavePassword)
        {
          gs.Login.NonInteractivePassword = string.Empty;
        }
        // NOTE - we do not assign TheGS _gs object as return because it can contain a lot of JSON.
        // (in other words, it does not matter if stuff gets written into the JSON file, it's only
        // going to the JSON file and can be scraped into something interpretable later)
        try
        {
          var stateJson = JsonConvert.SerializeObject(gs, Formatting.Indented, CommandOutput.JsonSettings);

          File.WriteAllText(json_filename, stateJson, Encoding.UTF8);
        }
        finally
        {
          // restore, in case the GS gets fed to other commands in the same session like chaining.
          gs.Login.NonInteractivePassword = saveNIPassword;
        }
      }
      catch(Exception ex)
      {
        var rt = ex.Message;
        var rt2 = Localization.Cmd2_GS_FileSaveException_Help;
        var reportFileSaveError = new ErrorTextAndHelp(ProblemSeverity.Failure, rt, rt2);
        rc.Reports.Add(reportFileSaveError);
        return rc;
      }

      rc.PrintedResults.Add(string.Format(Localization.Cmd2_GS_FileSaved_Ok, json_filename));

    #endregion

      return rc;
    }
  }

  [FullParticipationWith("CommandLineParser")]
  public sealed class SetGS
  {
    private readonly IGlobalAppState _gs;
    private readonly IApplication _appServices;
    public SetGS(IGlobalAppState gs, IApplication appServices)
    {
      _gs = gs;
      _appServices = appServices;
    }

    /// <summary>
    /// Replaces every character with an asterisk when the path is exactly
    /// "Login.NonInteractivePassword", compared case-sensitively, so "abc" shows as "***". Any
    /// other path returns the value unchanged.
    /// </summary>
    private string ObfuscateForDisplay(string propertyPath, string value)
    {
      if(propertyPath == "Login.NonInteractivePassword")
      {
        return new string(value.Select(c => '*').ToArray());
      }
      return value;
    }

    /// <summary>
    /// Takes alternating path and value arguments, such as "Login.NonInteractivePassword" "abc",
    /// and writes each value into the matching property of the shared state. It then reinstalls the
    /// state and starts a session.
    /// </summary>
    public async Task<CommandOutput> DoCommand(params string[] args)
    {
      var rc = new CommandOutput(nameof(SetGS));
      var argCount = args?.Length ?? -1;
      for(int i = 0; i < argCount; ++i)
      {
        string key = $"arg{i}";
        // Each argument is masked by looking at the one before it, so the value that follows a
        // password path is starred. arg0 has no predecessor and is never masked.
        string value = ObfuscateForDisplay((i > 0 ? args[i - 1] : string.Empty), args[i]);
        ((IDictionary<string, object>)rc.ParametersUsed).Add(key, value);
      }
      // A null array gives -1 and fails here. Any odd count also fails; for example, 3 has its low
      // bit set and is rejected, so only 2, 4, 6 and so on are accepted.
      if(argCount < 2 || (argCount & 0x01) == 1)
      {
        var rt = Localization.Cmd2_SetGS_Pair_Error;
        var rt2 = Localization.Cmd2_SetGS_Pair_Help;
        var report = new ErrorTextAndHelp(ProblemSeverity.Failure, rt, rt2);
        rc.Reports.Add(report);
        return rc;
      }

      var expando = new ExpandoObject();

      // Pairs are applied in order. If a later pair fails, the method returns with the earlier
      // pairs already written into _gs and without starting a session.
      for(int i = 0; i < argCount; i += 2)
      {
        var property = args[i];
        var value = args[i + 1];
        ((IDictionary<string, object>)expando).Add(property, value);
        var verbose = string.Format(Localization.Cmd2_SetGS_TryingToSet, property, ObfuscateForDisplay(property, value));
        rc.PrintedResults.Add(verbose);

        // "Login.NonInteractivePassword" splits into the queue ["Login"] and actualProp
        // "NonInteractivePassword". A path without dots leaves the queue empty, so the property is
        // set on _gs itself.
        var propPathAsList = property.Split('.').ToList();
        int lastIndex = propPathAsList.Count - 1;
        var actualProp = propPathAsList[lastIndex];
        propPathAsList.RemoveAt(lastIndex);
        var propPath = new Queue<string>(propPathAsList);

        object workType = _gs;
        // Matching ignores case, so "login.noninteractivepassword" resolves to the same public
        // instance properties.
        var flags = BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public;

        // Walks down from the state root through each intermediate property, replacing workType
        // with that property's current value.
        while(propPath.Count > 0)
        {
          var type = workType.GetType();
          var workProp = propPath.Dequeue();
          var propInfo = type.GetProperty(workProp, flags);
          if(propInfo == null)
          {
            var rt = string.Format(Localization.Cmd2_SetGS_BadPropName_Error, workProp, property);
            var rt2 = Localization.Cmd2_SetGS_BadPropName_Help;
            var report = new ErrorTextAndHelp(ProblemSeverity.Failure, rt, rt2);
            rc.Reports.Add(report);
            return rc;
          }
          workType = propInfo.GetValue(workType);
        }

        // at this point we're off pretty small property path + value. workType should point to the object with that property...
        var pi = workType.GetType().GetProperty(actualProp, flags);
        if(pi == null)
        {
          var rt = string.Format(Localization.Cmd2_SetGS_BadPropName_Error, actualProp, property);
          var rt2 = Localization.Cmd2_SetGS_BadPropName_Help;
          var report = new ErrorTextAndHelp(ProblemSeverity.Failure, rt, rt2);
          rc.Reports.Add(report);
          return rc;
        }
        var t = pi.PropertyType;
        object setValue;
        // Non-enum values go through Convert.ChangeType, so "42" becomes an int for an int
        // property. Enums are parsed by name, ignoring case.
        if(!t.IsEnum)
        {
          setValue = Convert.ChangeType(value, t);
        }
        else
        {
          try
          {
            setValue = Enum.Parse(t, value, true);
          }
          catch
          {
            var rt = string.Format(Localization.Cmd2_SetGS_CantCoerce_Error, actualProp, property);
            var rt2 = Localization.Cmd2_SetGS_CantCoerce_Help;
            var report = new ErrorTextAndHelp(ProblemSeverity.Failure, rt, rt2);
            // Lists the enum's valid names so the report shows which values would have been
            // accepted.
            report.AdditionalInfo.AddRange(Enum.GetNames(t));
            rc.Reports.Add(report);
            return rc;
          }
        }
        pi.SetValue(workType, setValue);
      }

      // Reassigns the edited state to the application before starting the session, the same order
      // LoadGS uses.
      _appServices.GS = _gs;

      try
      {
        await _appServices.StartSessionAsync();
      }
      catch(Exception ex)
      {
        rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Failure, ex.Message));
      }

      // The result holds the pairs as given, keyed by path, rather than the updated state.
      rc.ObjectResult = expando;
      return rc;
    }
  }

  public class GlobalStateException : Exception
  {
    public GlobalStateException(string message) : base(message)
    {
    }
  }
}
