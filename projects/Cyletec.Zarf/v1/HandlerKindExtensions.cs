/*
 * Tells whether a command handler kind also registers something with the dashboard.
 */
namespace Cyletec.Zarf.v1
{
    public static class HandlerKindExtensions
    {
        public static bool IsDashboardHandler(this Command.HandlerKind handlerKind)
        {
            switch (handlerKind)
            {
                case Command.HandlerKind.RegisterDashboardUpdateDevice:
                case Command.HandlerKind.RegisterDashboardInstallSoftware:
                case Command.HandlerKind.RegisterDashboardExternalCmd:
                case Command.HandlerKind.RegisterDashboardExternalPowershell2:
                case Command.HandlerKind.RegisterDashboardExternalExe:
                    return true;
                // Aliases such as RegisterInDashboardAs_PowerShell share values with the five
                // cases above, so they return true. Every other kind, InternalParser included,
                // returns false.
                default:
                    return false;
            }
        }
    }
}
