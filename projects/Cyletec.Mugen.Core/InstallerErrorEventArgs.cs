using System;

namespace Cyletec.Mugen
{
	/**
	 * @class InstallerErrorEventArgs
	 * @brief Event argument for an installation error event.
	 * 
	 * @see InstallerModel.Update, InstallerModel.Install
	 */
	public class InstallerErrorEventArgs : EventArgs
	{
		/// <summary>
		/// Carries the release that failed along with the exception and a message for the user;
		/// both may be null.
		/// </summary>
		public InstallerErrorEventArgs(IRelease package, Exception exception, string errorMessage)
		{
			this.Package = package;
			this.ErrorMessage = errorMessage;
			this.Exception = exception;
		}
		public IRelease Package { get; private set; }
		public string ErrorMessage { get; private set; }
		public Exception Exception { get; private set; }
	}
}
