using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Cyletec.NDI.App.Utilities.Extensions
{
    /// <summary>
    /// XML helpers of the schema updater (016 NDISchemaUpdater): recorder files differ in element-name case.
    /// </summary>
    public static class XElementExtensions
    {
        public static IEnumerable<XElement> ElementsIgnoreCase(this XElement element, string localName)
        {
            return element.Elements().Where(e => string.Equals(e.Name.LocalName, localName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
