/*
 * Marker attribute with no data; without AttributeUsage it fits any target.
 */
using System;

namespace Cyletec.Mugen
{
    public class TelemetryIgnoreAttribute : Attribute
    {
        public TelemetryIgnoreAttribute()
        {
        }
    }
}
