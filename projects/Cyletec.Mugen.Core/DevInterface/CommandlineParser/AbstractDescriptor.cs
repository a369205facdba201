using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Cyletec.DevInterface.CommandlineParser
{
  /// <summary>
  /// Holds the names under which a type is known, in their original form and in lowercase; the
  /// first name is the main one.
  /// </summary>
  public abstract class AbstractDescriptor
  {
    List<string> m_orig_identifiers;
    List<string> m_lower_identifiers;
    
    /// <summary>
    /// moved from Dispatcher.Codelet where this operation was performed twice
    /// this produces the a list of names for a class that are known by the Dispatcher.
    /// * class name is the first entry in the list (as always)
    /// * suffix attribute trimming has not type-removed...if present
    /// * OverrideName trimming has removed it... if present
    /// * aliases have been added to the returned list... if present
    /// 
    /// </summary>
    /// <returns>The identifiers.</returns>
    /// <param name="t">T.</param>
    /// <param name="traditional_suffix">Traditional suffix.</param>
    protected static List<string> __sort_out_identifiers(Type t, string traditional_suffix)
    {
      // OverrideName takes priority over suffix trimming; the two are never both applied.
      var name = t.Name;
      // There is exactly one official name for any class, unless
      // you use OverrideName

      var override_attr = t.GetCustomAttribute<OverrideNameAttribute>();

      if (override_attr != null)
      {
        name = override_attr.AlternateName;
      } else if (!string.IsNullOrWhiteSpace(traditional_suffix))
      {
        var index = name.LastIndexOf(traditional_suffix, StringComparison.InvariantCultureIgnoreCase);
        // Only a suffix after position 0 is removed, so a name that is nothing but the suffix is
        // kept whole. LastIndexOf finds the match anywhere, not only at the end.
        if (index > 0)
        {
          // delete suffix ex: LoggedFileSpecification -> Logged
          name = name.Remove(index, traditional_suffix.Length);
        }
      }

      var rv = new List<string>();
      rv.Add(name);

      // Aliases are anything else attached in Attributes
      var aliases = t.GetCustomAttributes<NameAliasAttribute>();
      foreach (var alias in aliases)
      {
        rv.Add(alias.AlternateName);
      }
      return rv;
    }

    /// <summary>
    /// Both lists keep the same order, so index 0 is the main name in each.
    /// </summary>
    protected void _set_identifiers(List<string> names)
    {
      m_orig_identifiers = names;
      m_lower_identifiers = new List<string>(names.Count);
      foreach(var id in names)
      {
        m_lower_identifiers.Add(id.ToLowerInvariant());
      }
    }
    public System.Type Type { get; protected set; }
    /// <summary>
    /// Throws until _set_identifiers has been called with at least one name.
    /// </summary>
    public string OriginalMainIdentifier { get {return m_orig_identifiers[0];} }
    public IList<string> OriginalIdentifiers {get{return m_orig_identifiers;}}
    public string LowercaseMainIdentifier { get {return m_lower_identifiers[0];} }
    public IList<string> LowercaseIdentifiers {get{return m_lower_identifiers;}}

  }
}
