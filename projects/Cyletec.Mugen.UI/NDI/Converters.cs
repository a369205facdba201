using System.Windows.Data;
using Cyletec.Mugen.UI.Common.Converters;

namespace Cyletec.NDI.UI.vms
{
    /// <summary>
    /// Shared converter instances that views name with x:Static (021 MenuChangerConfigurationControl.xaml:
    /// Converters.BooleanInverterConverter).
    /// </summary>
    public static class Converters
    {
        /// <summary>True to false and back (022 BoolInversionConverter).</summary>
        public static readonly IValueConverter BooleanInverterConverter = new BoolInversionConverter();
    }
}
