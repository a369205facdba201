/*
 * Turns a pin's launch type into a launcher by resolving the IPinLauncher registered in the Unity
 * container under that name.
 */
using Unity;
using Cyletec.NDI.Utilities;

namespace Cyletec.NDI.UI.Pinning
{
#pragma warning disable 1591 // don't require public type comments
  public class PinLauncherFactory : IPinLauncherFactory
  {
    private readonly IUnityContainer _unityContainer;

    public PinLauncherFactory(IUnityContainer unityContainer)
    {
      Argument.ValidateNotNull(() => unityContainer);

      _unityContainer = unityContainer;
    }

    public IPinLauncher GetLauncher(string launcherType)
    {
      // If no launcher is registered under this name, Unity's Resolve throws.
      return _unityContainer.Resolve<IPinLauncher>(launcherType);
    }
  }
#pragma warning restore 1591 // restore comment requirement
}
