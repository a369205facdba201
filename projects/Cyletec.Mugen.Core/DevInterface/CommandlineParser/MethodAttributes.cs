using System;

namespace Cyletec.DevInterface.CommandlineParser
{
  /// <summary>
  /// When provided the Dispatcher knows what method to 
  /// call if nothing else does (and there happens to be
  /// a method that is marked default)
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public class DefaultMethodAttribute : System.Attribute
  {
    /// <summary>
    /// Marker only; it carries no data.
    /// </summary>
    public DefaultMethodAttribute()
    { 
      // this is here just to show up in generated docs
      // as being publicly visible.
    }
  }

  /// <summary>
  /// Lets inheriting classes create a list of commands that
  /// are allowed to use the system. Not providing a CommandEngage
  /// means that no commands can be used by anyone.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public class AllowedToParticipateAttribute : System.Attribute
  {
    /// <summary>
    /// Marker only; it carries no data.
    /// </summary>
    public AllowedToParticipateAttribute()
    { 
      // this is here just to show up in generated docs
      // as being publicly visible.
    }
  }
   
  /// <summary>
  /// Flags a command as being deprecated. When present, the command
  /// still runs but a warning is printed, but nothing else changes.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public class DeprecatedCommandAttribute : System.Attribute
  {
    /// <summary>
    /// Marker only; it carries no data.
    /// </summary>
    public DeprecatedCommandAttribute()
    { 
      // this is here just to show up in generated docs
      // as being publicly visible.
    }
  }
}
