using System.Reflection;

#region Version Information

[assembly: AssemblyFileVersion("2.5.4.0")]
[assembly: AssemblyVersion("2.5.4.0")]

#endregion
