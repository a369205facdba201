using System.Collections.Generic;
namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// This object provides object-related help information for properties in a filter object
    /// in a query source.
    /// 
    /// Whereas the IGenericQuerySource interface provides information about the entire object, this provides
    /// property-specific information.
    /// </summary>
    public sealed class mxFilterPropertyHelp
    {
        /// <summary>
        /// The name of the property.
        /// </summary>
        public string PropertyName
        {
            get; set;
        }

        /// <summary>
        /// The advice for this property.
        /// </summary>
        public string HelpAndSuggestions
        {
        get; set;
        }

        /// <summary>
        /// The list of only values allowed for this property. If the list is empty, this is silently ignored and
        /// the application continues running, but the administrator in this case should ensure that some
        /// kind of help is shown so that the user knows what to type into the value.
        /// </summary>
        public List<string> OnlyAllowedValues
        {
            get; set;
        }

        /// <summary>
        /// Defaults every property to a non-null value so help output can read them without null
        /// checks.
        /// </summary>
        public mxFilterPropertyHelp()
        {
            string dummy = string.Empty;
            PropertyName = dummy;
            HelpAndSuggestions = dummy;
            // An empty list means any value is accepted for this property.
            OnlyAllowedValues = new List<string>();
        }
    }
}
