/*
 * Attributes placed on command-name constant fields to declare each command's arguments.
 * kInternalParserCommands takes the number of ArgParam entries on a field as the minimum argument
 * count. It accepts more arguments only when AllowedToHaveAdditionalArgs is also present.
 */
using System;


namespace Cyletec.Zarf.v1
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class ArgParamAttribute : Attribute
    {
        /// <summary>
        /// Leaves Descr empty. Both constructors fix Type to string, so only setting the property
        /// afterwards changes it.
        /// </summary>
        public ArgParamAttribute(int order, string name, bool treatAsFilesystemEntry)
        {
            Order = order;
            Name = name;
            Descr = string.Empty;
            Type = typeof(string);
            TreatAsFilesystemEntry = treatAsFilesystemEntry;
        }

        public ArgParamAttribute(int order, string name, string descr, bool treatAsFilesystemEntry)
        {
            Order = order;
            Name = name;
            Descr = descr;
            Type = typeof(string);
            TreatAsFilesystemEntry = treatAsFilesystemEntry;
        }

        public int Order { get; set; }

        public string Name { get; set; }

        public string Descr { get; set; }

        public Type Type { get; set; }

        /// <summary>
        /// When true, IsArgOkay rejects a blank argument or one containing any character from
        /// Path.GetInvalidPathChars; when false, any non-blank text passes.
        /// </summary>
        public bool TreatAsFilesystemEntry { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class AllowedToHaveAdditionalArgsAttribute : Attribute
    {
        public AllowedToHaveAdditionalArgsAttribute()
        {

        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class MacroForMagicTempDirAttribute : Attribute
    {

        public MacroForMagicTempDirAttribute()
        {

        }
    }
}
