/*
 * Holds compile-time constants naming the plugin, its release and its logging endpoints, which
 * EntryPoint reads for enrichment, tags and startup.
 */
namespace Plugin
{
	public static class Consts
	{
		/// <summary>
		/// Same number as the literal in EntryPoint's PluginLicenseModuleId attribute, so change
		/// both together.
		/// </summary>
		public const int PluginLicenseModuleId = 21016318;

		public const string SentryDsn = "https://00000000000000000000000000000000@sentry.example/0";

		public const string ElkUrl = "https://logs.example";

		public const string ReleaseVersion = "1.4.10";

		public const string ReleaseType = "dev";

		public const string ProjectName = "iiko-sailplay";

		public const string SourceName = "plugin";

		public const string PluginName = "SailPlayPlugin";
	}
}
