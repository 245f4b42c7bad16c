using Awesome.Iiko.MtsClients.Models;
using SailPlayPlugin.App.Extensions;
using System.IO;
using System.Reflection;

namespace SailPlayPlugin.App.Helpers
{
	internal static class MtsConfigHelper
	{
		private const string BaseConfigFileName = "base.mts_config.xml";
		private const string MtsConfigFileName = "mts_config.xml";

		/// <summary>
		/// Lookup order is the configs-directory file, then the base file next to the assembly,
		/// then defaults. A base file that is found is copied into the configs directory, so later
		/// calls stop at the first check.
		/// </summary>
		public static MtsConfig Load()
		{
			string filePath = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), MtsConfigFileName);
			var config = MtsConfig.Default;

			// Если файл настроек в папке конфигураций уже создан
			if (File.Exists(filePath))
			{
				return File.ReadAllText(filePath).FromXml<MtsConfig>();
			}

			// Предполагается, что конфигурационный файл хранится в исполняемой папке прокладки, но если он ранее
			// был создан через пользовательский интерфейс, то старый файл будет найден через слияние полного пути
			// к директории и имени файла конфигурации
			filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), BaseConfigFileName);

			// Если файл настроек был найден
			if (File.Exists(filePath))
			{
				//. Получаем этот файл и десерилизуем его
				config = File.ReadAllText(filePath).FromXml<MtsConfig>();

				// Сохраняем новый файл конфига по новому пути
				Save(config);
				return config;
			}

			// Neither file exists, so defaults are written out and the configs file exists from
			// here on.
			Save(config);
			return config;
		}

		private static void Save(MtsConfig config)
			=> File.WriteAllText(Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), MtsConfigFileName), config.ToXml());
	}
}
