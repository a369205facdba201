using System;
namespace Cyletec.DevInterface.CommandlineParser 
{

  /// <summary>
  /// SwitchHelp is attached to a Type declaration for the Class
  /// level where a switch is shared between multiple commands.
  /// Apply this switch to a Type and that object will be used
  /// as the switch target when the switch is encountered.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class SwitchHelpAttribute : System.Attribute
  {
    /// <summary>
    /// Help text shown for the switch when it is enabled and when it is disabled.
    /// </summary>
    public readonly string EnabledBehavior;
    public readonly string DisabledBehavior;
    
    public SwitchHelpAttribute(string enabled_behavior, string disabled_behavior)
    {
      EnabledBehavior = enabled_behavior;
      DisabledBehavior = disabled_behavior;
    }
  }
}
