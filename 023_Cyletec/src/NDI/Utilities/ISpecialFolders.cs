namespace Cyletec.NDI.Utilities
{
	/// <summary>
	/// Interface for retreiving Special Folder paths.
	/// </summary>
	public interface ISpecialFolders
	{
		/// <summary>
		/// User Local Application Data Path.
		/// </summary>
		string LocalApplicationData { get; }
	}
}
