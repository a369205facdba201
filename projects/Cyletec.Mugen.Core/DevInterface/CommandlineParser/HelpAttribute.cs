/*
 * Attribute carrying a help string for a class, a method or a parameter.
 */
using System;

namespace Cyletec.DevInterface.CommandlineParser
{
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Parameter)]
  public class HelpAttribute : System.Attribute
  {
    public readonly string Info;
    public HelpAttribute(string info)
    {
      Info = info;
    } 
  }
}
