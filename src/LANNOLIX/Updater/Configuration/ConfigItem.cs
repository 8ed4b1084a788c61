/*
 * Base for JSON-configured items; with opt-in serialization only the five JsonProperty fields are
 * read or written, and the cleanup option defaults to None.
 */
using Newtonsoft.Json;

namespace LANNOLIX.Updater.Configuration
{
	[JsonObject(MemberSerialization.OptIn)]
	public abstract class ConfigItem
	{
		[JsonProperty("destination")]
		public string Destination;

		[JsonProperty("viewRights")]
		public bool ViewRights;

		[JsonProperty("crashIfFailed")]
		public bool CrashIfFailed;

		[JsonProperty("force")]
		public bool Force;

		[JsonProperty("cleanupOption")]
		public CleanupOptions CleanupOption = CleanupOptions.None;
	}
}
