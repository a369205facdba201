namespace Cyletec.NDI.UI
{
    /// <summary>
    /// The shared icon service that the Wii U configure page (021 HardwareConfigurationControl.xaml) declares as a
    /// resource ("IconService"). Nothing in that view reads the resource, so the service has no members.
    /// </summary>
    public class CommonImageService
    {
    }
}
