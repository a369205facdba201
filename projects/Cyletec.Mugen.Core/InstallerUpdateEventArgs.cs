using System;
namespace Cyletec.Mugen
{
	/**
	 * @class InstallerUpdateEventArgs
	 * @brief Event arguments specific to the installer update event
	 * 
	 * @see InstallerModel.Update
	 */
	public class InstallerUpdateEventArgs : EventArgs
	{
		/// <summary>
		/// Holds the release that is updating and its progress indicator for update event handlers.
		/// </summary>
		public InstallerUpdateEventArgs (IRelease package, ReleaseProgressIndicator updateIndicator)
		{
			this.Package = package;
			this.UpdateIndicator = updateIndicator;
		}
		public IRelease Package { get; private set; }
		public ReleaseProgressIndicator UpdateIndicator { get; private set; }
	}
}
