/*
 * Keeps three name-keyed registries of query sources, storage targets and data transformers, where
 * each key is the lowercased name, so registration and lookup ignore case and the first
 * registration of a name wins. The QTSHelper extension methods check a user-supplied query or
 * target name against these registries and, on failure, append an ErrorTextAndHelp to the
 * CommandOutput listing acceptable names. GetRegisteredNames flattens the registries into plain
 * name lists inside an mxQueryInformation for display.
 */
using Cyletec.Mugen;
using System.Linq;
using System.Collections.Generic;
using Cyletec.DevInterface.CommandlineParser;
using Unity;

namespace Cyletec.DevInterface.CommandLineApp
{
  public sealed class mxFilterPropertyHelp
  {
    public string PropertyName { get; set; }
    public string HelpAndSuggestions { get; set; }

    // if this is not needed it needs to be empty not null
    // example: if the property is not an enumeration
    public List<string> OnlyAllowedValues { get; set; }
    
    /// <summary>
    /// Defaults every property to an empty value rather than null, so readers can test Count or
    /// Length without null checks.
    /// </summary>
    public mxFilterPropertyHelp()
    {
      var str = string.Empty;
      PropertyName = HelpAndSuggestions = str;
      OnlyAllowedValues = new List<string>();
    }
  }
  
  public sealed class mxQueryInformation
  {
    public List<string> UnfilterableQueries { get; set; }
    public List<string> FilterableQueries { get; set; }
    public List<string> StorageTargets { get; set; }

    /// <summary>
    /// Lists start empty so GetRegisteredNames can append to them directly.
    /// </summary>
    public mxQueryInformation()
    {
      UnfilterableQueries = new List<string>();
      FilterableQueries = new List<string>();
      StorageTargets = new List<string>();
    }
  }

  public static class QTSHelper
  {
    public static ErrorTextAndHelp etahNoResults(string name_query)
    {
      var error_text = string.Format(Mugen.Localization.Cmd2_Etah_NoResults_Error, name_query);
      var help_text = Mugen.Localization.Cmd2_Etah_NoResults_Help;
      return new ErrorTextAndHelp(ProblemSeverity.Error, error_text, help_text);
    }

    /// <summary>
    /// Returns true when the name is unknown, the reverse of a validity check; in that case the
    /// report's AdditionalInfo lists every registered QueryName, in lowercased key order, so the
    /// user sees the valid choices.
    /// </summary>
    public static bool IsQueryInvalid(this QueryHolder queryHolder, string query_id, CommandOutput rc)
    {
      if (queryHolder.GetQueryByName(query_id) == null)
      {
        var error_text = string.Format(Mugen.Localization.Cmd2_InvalidQuery_Error, query_id);
        var help_text = Mugen.Localization.Cmd2_InvalidQuery_Help;
        var etah = new ErrorTextAndHelp(ProblemSeverity.Error, error_text, help_text);
        foreach (var query in queryHolder.AllQueries)
        {
          etah.AdditionalInfo.Add(query.QueryName);
        }
        rc.Reports.Add(etah);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Requires that query_id already resolves, because a null from GetQueryByName throws here;
    /// call IsQueryInvalid first. Returns true to proceed; otherwise the report lists only the
    /// queries that do have a filter.
    /// </summary>
    public static bool CanProceedWithFilterInteraction(this QueryHolder queryHolder, string query_id, CommandOutput rc)
    {
      var has_filter = queryHolder.GetQueryByName(query_id).UserEditableFilter != null;
      if (!has_filter)
      {
        var error_text = string.Format(Mugen.Localization.Cmd2_NoFilter_Error, query_id);
        var help_text = Mugen.Localization.Cmd2_NoFilter_Help;
        var etah = new ErrorTextAndHelp(ProblemSeverity.Error, error_text, help_text);
        foreach (var query in queryHolder.AllQueries)
        {
          if (query.UserEditableFilter != null)
          {
            etah.AdditionalInfo.Add(query.QueryName);
          }
        }
        rc.Reports.Add(etah);
      }
      return has_filter;
    }

    /// <summary>
    /// Same pattern as IsQueryInvalid: true means unknown, and the report lists every TargetName.
    /// </summary>
    public static bool IsTargetInvalid(this QueryHolder queryHolder, string target_id, CommandOutput rc)
    {
      if (queryHolder.GetTargetByName(target_id) == null)
      {
        var error_text = string.Format(Mugen.Localization.Cmd2_InvalidTarget_Error, target_id);
        var help_text = Mugen.Localization.Cmd2_InvalidTarget_Help;
        var etah = new ErrorTextAndHelp(ProblemSeverity.Error, error_text, help_text);
        foreach (var tgt in queryHolder.AllTargets)
        {
          etah.AdditionalInfo.Add(tgt.TargetName);
        }
        rc.Reports.Add(etah);
        return true;
      }
      return false;
    }

    public static List<string> EmptyListOfStrings = new List<string>();
  }

  public class QueryHolder
  {
    /// <summary>
    /// Keys are lowercased names; SortedDictionary makes Values, and so every name list built from
    /// them, come out in key order.
    /// </summary>
    SortedDictionary<string, IGenericQuerySource> s_registered_queries;
    SortedDictionary<string, IGenericStorageTarget> s_registered_targets;
    SortedDictionary<string, IGenericStorageTarget> s_registered_transformers;
    readonly IUnityContainer _services;
    public QueryHolder(IUnityContainer services)
    {
      _services = services;
      s_registered_queries = new SortedDictionary<string, IGenericQuerySource>();
      s_registered_targets = new SortedDictionary<string, IGenericStorageTarget>();
      s_registered_transformers = new SortedDictionary<string, IGenericStorageTarget>();
    }

    /// <summary>
    /// Duplicates are ignored rather than replaced: adding "Users" and then "USERS" keeps the first
    /// provider.
    /// </summary>
    public void Add(IGenericQuerySource query_provider)
    {
      var dictKey = query_provider.QueryName.ToLowerInvariant();
      if (!s_registered_queries.ContainsKey(dictKey))
      {
        s_registered_queries.Add(dictKey, query_provider);
      }
    }

    public void Add(IGenericStorageTarget storage_target)
    {
      var dictKey = storage_target.TargetName.ToLowerInvariant();
      if (!s_registered_targets.ContainsKey(dictKey))
      {
        s_registered_targets.Add(dictKey, storage_target);
      }

      // A target that can also act as a query source is registered as a query too, under that
      // source's own QueryName, which need not equal TargetName.
      if (storage_target.SelfAsQuerySource != null)
      {
        Add(storage_target.SelfAsQuerySource);
      }
    }

    /// <summary>
    /// Returns a fresh list on each call, so changing it leaves the registry untouched.
    /// </summary>
    internal List<IGenericQuerySource> AllQueries
    {
      get
      {
        return s_registered_queries.Values.ToList();
      }
    }

    public IGenericQuerySource GetQueryByName(string name)
    {
      var target_dict = s_registered_queries;
      // Lowercasing mirrors Add and gives a case-insensitive lookup; a missing name yields null,
      // while a null name throws from ToLowerInvariant.
      name = name.ToLowerInvariant();
      if (target_dict.ContainsKey(name))
      {
        return target_dict[name];
      } else 
      {
        return null;
      }
    }
    
    public List<IGenericStorageTarget> AllTargets
    {
      get
      {
        return s_registered_targets.Values.ToList();
      }
    }

    public IGenericStorageTarget GetTargetByName(string name)
    {
      var target_dict = s_registered_targets;
      name = name.ToLowerInvariant();
      if (target_dict.ContainsKey(name.ToLowerInvariant()))
      {
        var rv = target_dict[name];
        return rv;
      } else 
      {
        return null;
      }
    }
    /// <summary>
    /// Transformers live in their own registry: GetTargetByName, AllTargets and GetRegisteredNames
    /// never see them, and no SelfAsQuerySource is registered.
    /// </summary>
    public void AddDataTransformer(IGenericStorageTarget storage_target)
    {
      var dictKey = storage_target.TargetName.ToLowerInvariant();
      if (!s_registered_transformers.ContainsKey(dictKey))
      {
        s_registered_transformers.Add(dictKey, storage_target);
      }
    }

    internal IGenericStorageTarget GetDataTransformerByName(string name)
    {
      var target_dict = s_registered_transformers;
      name = name.ToLowerInvariant();
      if (target_dict.ContainsKey(name.ToLowerInvariant()))
      {
        var rv = target_dict[name];
        return rv;
      } else 
      {
        return null;
      }
    }   
    /// <summary>
    /// Queries are split by whether UserEditableFilter is set; names keep their original casing but
    /// follow lowercased key order.
    /// </summary>
    public mxQueryInformation GetRegisteredNames()
    {
      var rv = new mxQueryInformation();
      var queries = s_registered_queries.Values.ToArray();
      var targets = s_registered_targets.Values.ToArray();
      foreach(var query in queries)
      {
        if (query.UserEditableFilter == null)
        {
          rv.UnfilterableQueries.Add(query.QueryName);
        }
        else
        {
          rv.FilterableQueries.Add(query.QueryName);
        }
      }
      foreach(var tgt in targets)
      {
        rv.StorageTargets.Add(tgt.TargetName);
      }
      return rv;
    }
  }
}
