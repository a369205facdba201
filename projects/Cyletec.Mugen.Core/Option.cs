using System;
using System.Diagnostics;
using Newtonsoft.Json;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Option names compare by exact string, so these constants must match the names in the loaded
    /// manifest character for character.
    /// </summary>
    [DebuggerDisplay("Option - {Name}")]
    public class Option : IOption
    {
        public const string DocumentsOptionName = "Documents";
        public const string DocumentsSdkOptionName = "Documents (Foundation)";
        public const string UnityOptionName = "Unity";

        public const string BezelOptionName = "Bezel Engine";

        public const string SystemUpdaterOptionName = "SystemUpdater";

        #region public members

        /// <summary>
        /// Shared sentinel with no Id, Category or Icon; its Id is the default Guid, so it compares
        /// equal by Id to any option whose Id was never set.
        /// </summary>
        public static readonly IOption SdkOnlyOption = new Option
        {
            Name = Localization.InstallerViewModel_SdkOnlyOption
        };
        #endregion

        #region IOption members

        /// <summary>
        /// A null Category shows as ":null" rather than throwing, so options that are not attached
        /// to a category can still be logged.
        /// </summary>
        public override string ToString()
        {
            if (Category is null)
                return Name + ":null";

            return Name + ":" + Category.Name;
        }

        public Guid Id
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// base64 string representing an icon.
        /// </summary>
        public string Icon
        {
            get;
            set;
        }

        //---------------------------------------------------------------------
        // The mime type needs to be communicated down
        // to the UI framework so it can decide to create the image correctly
        // in the menu's which it owns.
        //---------------------------------------------------------------------
        public string IconMimeType
        {
            get;
            set;
        }
        /// <summary>
        /// Flag to indicate if this option is eligible for installs, or it's only to be used by the recorder (virtualization) service.
        /// </summary>
        public bool RecorderOnly
        {
            get;
            internal set;
        }

        /// <summary>
        /// Category containing this option
        /// </summary>
        public ICategory Category { get; internal set; }

        /// <summary>
        /// Null until the option is placed in a Category; the cast assumes that category is the
        /// concrete Category type and fails for any other ICategory.
        /// </summary>
        internal MugenContextBase Manifest
        {
            get
            {
                return Category != null ? ((Category)Category).Manifest : null;
            }
        }

        /// <summary>
        /// Uniquely identifies this entity
        /// </summary>
        public Guid Guid
        {
            get
            {
                return Id;
            }
        }

        /// <summary>
        /// Gets the entity's name in the preferred locale
        /// </summary>
        /// <remarks>
        /// Add some convenience methods to satisfy the INamedEntity interface
        /// </remarks>
        /// <param name="locale"></param>
        /// <returns></returns>
        public string GetName(string locale)
        {
            return this.Name;
        }

        /// <summary>
        /// Gets the entity's description in the preferred locale
        /// </summary>
        /// <param name="locale"></param>
        /// <returns></returns>
        public string GetDescription(string locale)
        {
            return this.Description;
        }

        /// <summary>
        /// Returns the category
        /// </summary>
        /// <returns></returns>
        public Cyletec.NDI.Common.Models.ICategory GetCategory()
        {
            return this.Category;
        }

        /// <summary>
        /// Controls the ordering of options presented to the user.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Category and RecorderOnly are not copied, so the clone has a null Category and Manifest,
        /// and RecorderOnly is false until those are set again.
        /// </summary>
        public IOption Clone()
        {
            return new Option()
            {
                Id = this.Id,
                Name = this.Name,
                Description = this.Description,
                Icon = this.Icon,
                IconMimeType = this.IconMimeType,
                Order = this.Order,
            };
        }
        #endregion
    }
}
