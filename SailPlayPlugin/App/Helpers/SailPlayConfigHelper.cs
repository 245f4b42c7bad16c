/*
 * Turns the plugin configuration into the SailPlay client's configuration. The numeric PIN and
 * department values are passed as decimal strings.
 */
using Awesome.Iiko.SailPlayClients.Models;
using SailPlayPlugin.App.Interfaces;

namespace SailPlayPlugin.App.Helpers
{
	internal static class SailPlayConfigHelper
	{
		public static SailPlayConfig ToSailPlayConfig(this IPluginConfig config)
		{
			return new SailPlayConfig
			{
				PinCode = config.PinCode.ToString(),
				Server = config.SailPlayServer,
				StoreDepartmentId = config.StoreDepartmentId.ToString(),
				StoreDepartmentKey = config.StoreDepartmentKey.ToString()
			};
		}
	}
}
