/*
 * Progress view model for one device that builds a status label from the version being applied to
 * it.
 */
using System;
using System.IO;
using System.NDI.Use.SDKAccess;
using System.Windows.Threading;
using Cyletec.Common.Extensions;
using Cyletec.NDI.Infrastructure;
using Cyletec.NDI.Modules.Hardware;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.UI.Localized.Resources;
using Cyletec.NDI.UI.vms;
using Cyletec.Mugen.Properties;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Services.Interfaces;
using Cyletec.NDI.Utilities.Extensions;
using NDIFlash = Cyletec.NDI.Utilities;
namespace Cyletec.Mugen
{
    public class WiiUUpdateProgressViewModel : ProgressViewModelBase<WiiUDevice>
    {
        #region Constructors
        public WiiUUpdateProgressViewModel(HardwareState hardwareState, DeviceFound deviceFound): base(hardwareState, deviceFound)
		{ 
        }


		/// <summary>
		/// Matches exact runtime types, so a subclass of these versions falls through to the empty
		/// string. MionVersion gives "Bridge " plus its Version, and CafeVersion gives "SDK " plus
		/// its Version. WiiUMenuVersion gives "Menu Changer " plus GetNameWithoutExtension of a
		/// FileInfo built from its wumad path.
		/// </summary>
		protected override string GetStatusText(DevicePotentialVersion version)
		{
            if( version.version.GetType() == typeof(MionVersion))
            {
                return "Bridge " + ((MionVersion)version.version).Version;
            }
            if(version.version.GetType() == typeof(WiiUMenuVersion))
            {
                FileInfo info = new FileInfo(((WiiUMenuVersion)(version.version)).wumad);
                return "Menu Changer " + info.GetNameWithoutExtension();
            }
            if(version.version.GetType() == typeof(CafeVersion))
            {
                return "SDK " + ((CafeVersion)(version.version)).Version;
            }
            return string.Empty;
		}
	}
	#endregion
}
