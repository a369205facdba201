using System;

namespace Cyletec.DevInterface.CommandlineParser
{

  /// <summary>
  /// Kept for existing users; allows only one alternate name per class.
  /// </summary>
  [Obsolete("Use NameAliasAttribute", error: false)]
  [AttributeUsage(AttributeTargets.Class)]
  public class CmdlineAlternateTypeNameAttribute : System.Attribute
  {
    public readonly string AlternateName;

    public CmdlineAlternateTypeNameAttribute(string alternate_name)
    {
      AlternateName = alternate_name;
    }
  }

  /// <summary>
  /// May be applied several times; each alias adds another name under which the class can be found.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public class NameAliasAttribute : System.Attribute
  {
    public readonly string AlternateName;

    public NameAliasAttribute(string alternate_name)
    {
      AlternateName = alternate_name;
    }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class MustBeParsedAsSwitchAttribute : System.Attribute
  {
    public MustBeParsedAsSwitchAttribute()
    { 
      // this is here just to show up in generated docs
      // as being publicly visible.
    }
  }

  /// <summary>
  /// Holds a system name given to a class that takes part only in a limited way.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class LimitedParticipationWithAttribute : System.Attribute
  {
    public string SystemName { get; set; }
    public LimitedParticipationWithAttribute(string system_name)
    {
      SystemName = system_name;
    }
  }

  /// <summary>
  /// Holds a system name given to a class that takes part fully.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class FullParticipationWithAttribute : System.Attribute
  {
    public string SystemName { get; set; }
    public FullParticipationWithAttribute(string system_name)
    {
      SystemName = system_name;
    }
  }
  
  /// <summary>
  /// OverrideName should be used when the name should be reported
  /// as something that is not otherwise seen in the code.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class OverrideNameAttribute : System.Attribute
  {
    public readonly string AlternateName;
    /// <summary>
    /// The class is reported under new_name in place of its own name.
    /// </summary>
    public OverrideNameAttribute(string new_name)
    {
      AlternateName = new_name;
    }
  }
}
