/*
 * An empty marker attribute that carries no data and defines no behaviour of its own.
 */
using System;

namespace Cyletec.Mugen
{
    public class TelemetryIgnoreAttribute : Attribute
    {
    }
}
