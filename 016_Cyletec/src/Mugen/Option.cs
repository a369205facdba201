/*
 * Holds one installer option's identity, display text, icon and order, plus a category and
 * recorder-only flag that only this assembly can set. The owning manifest is reached through the
 * category, and copies made by Clone carry the descriptive fields but start detached from any
 * category.
 */
using System;
using System.Diagnostics;

using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    [DebuggerDisplay("Option - {Name}")]
    public class Option : IOption
    {
        /// <summary>
        /// Shared instance with no category, so its Manifest is null.
        /// </summary>
        public static readonly IOption SdkOnlyOption = new Option { Name = Localization.InstallerViewModel_SdkOnlyOption };
        public const string DocumentsOptionName = "Documents";
        public const string DocumentsSdkOptionName = "Documents (Foundation)";
        public const string UnityOptionName = "Unity";

        /// <summary>
        /// For example, an option named Unity in a category named Tools yields "Unity:Tools".
        /// </summary>
        public override string ToString()
        {
            if (Category == null)
            {
                return Name + ":null";
            }
            return Name + ":" + Category.Name;
        }

        #region IOption

        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public string Icon { get; set; }
        public string IconMimeType { get; set; }

        public bool RecorderOnly { get; internal set; }

        public ICategory Category { get; internal set; }
        internal MugenContextBase Manifest
        {
            get
            {
                // The cast assumes the category is this assembly's Category type; any other
                // ICategory implementation throws InvalidCastException here.
                return Category != null ? ((Category)Category).Manifest : null;
            }
        }

        #region IEntity

        public Guid Guid
        {
            get { return Id; }
        }

        #region INamedEntity

        /// <summary>
        /// The locale argument is ignored, so every locale gets the same Name.
        /// </summary>
        public String GetName(String locale)
        {
            return Name;
        }

        #endregion
        #region INamedEntity

        public String GetDescription(String locale)
        {
            return Description;
        }

        #endregion

        #endregion

        #region IOption

        public Cyletec.NDI.Common.Models.ICategory GetCategory()
        {
            return Category;
        }

        #endregion

        #endregion

        public int Order { get; set; }

        /// <summary>
        /// Category and RecorderOnly are not copied, so the clone has a null Category and Manifest
        /// and RecorderOnly is false.
        /// </summary>
        public IOption Clone()
        {
            return new Option { Id = Id, Name = Name, Description = Description, Icon = Icon, IconMimeType = IconMimeType, Order = Order };
        }
    }
}
