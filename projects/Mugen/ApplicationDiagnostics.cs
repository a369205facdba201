/*
 * Reports the operating system version string as diagnostic information.
 */
using System;


namespace Cyletec.Mugen
{
	public class ApplicationDiagnostics : IDiagnostics
	{
		public string GetDiagnosticInformation()
		{
			return System.Environment.OSVersion.ToString();
		}
	}
}
