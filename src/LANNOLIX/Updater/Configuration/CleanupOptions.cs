namespace LANNOLIX.Updater.Configuration
{
	/// <summary>
	/// Stored by Newtonsoft.Json as numbers by default, so reordering these members changes what
	/// saved configs mean.
	/// </summary>
	public enum CleanupOptions
	{
		/// <summary>No cleanup should occur</summary>
		None,
		/// <summary>Only delete writeable files</summary>
		DeleteWriteable,
		/// <summary>Delete all files</summary>
		DeleteAll
	}
}
