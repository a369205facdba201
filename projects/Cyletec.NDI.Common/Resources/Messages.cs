// Added: the strongly-typed resource class of Cyletec.NDI.Common.Resources was not in 009; only the
// keys its callers read (009 SimpleXmlManifestPublisher). The texts are in Messages.resx beside it.
namespace Cyletec.NDI.Common.Resources
{
    internal static class Messages
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Cyletec.NDI.Common.Resources.Messages", typeof(Messages).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>Looks up a localized string similar to A locale is required..</summary>
        internal static string LocaleMissing => ResourceManager.GetString("LocaleMissing", Culture);

        /// <summary>Looks up a localized string similar to Locale '{0}' was not found..</summary>
        internal static string LocaleNotFound => ResourceManager.GetString("LocaleNotFound", Culture);
    }
}
