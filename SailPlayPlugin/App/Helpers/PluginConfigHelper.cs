using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Models;
using System.IO;
using System.Reflection;

namespace SailPlayPlugin.App.Helpers
{
	internal static class PluginConfigHelper
	{
		/// <summary>
		/// This is checked before the base XML, so the JSON file wins when both sit beside the
		/// assembly.
		/// </summary>
		private const string BaseOldConfigFileName = "config.json";
		private const string BaseConfigFileName = "base.sail_play_plugin_config.xml";
		private const string PluginConfigFileName = "sail_play_plugin_config.xml";

		/// <summary>
		/// Lookup order is the configs-directory XML, then legacy JSON next to the assembly, then
		/// base XML next to the assembly, then defaults. Any source other than the configs file is
		/// re-saved there as XML.
		/// </summary>
		public static PluginConfig Load()
		{
			string filePath = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), PluginConfigFileName);
			PluginConfig config = PluginConfig.Default;

			// Если файл настроек в папке конфигураций уже создан
			if (File.Exists(filePath))
				return File.ReadAllText(filePath).FromXml<PluginConfig>();

			// Предполагается, что конфигурационный файл хранится в исполняемой папке прокладки, но если он ранее
			// был создан через пользовательский интерфейс, то старый файл будет найден через слияние полного пути
			// к директории и имени файла конфигурации
			filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), BaseOldConfigFileName);

			// Если файл настроек был найден
			if (File.Exists(filePath))
			{
				// . Получаем этот файл и десерилизуем его
				config = File.ReadAllText(filePath).FromJson<PluginConfig>();

				// Сохраняем новый файл конфига по новому пути
				Save(config);
				return config;
			}

			// Предполагается, что конфигурационный файл хранится в исполняемой папке прокладки, но если он ранее
			// был создан через пользовательский интерфейс, то старый файл будет найден через слияние полного пути
			// к директории и имени файла конфигурации
			filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), BaseConfigFileName);

			// Если файл настроек ещё не был создан
			// предполагается, что файл находится в исполняемой папке прокладки
			if (File.Exists(filePath))
			{
				// . Получаем этот файл и десерилизуем его
				config = File.ReadAllText(filePath).FromXml<PluginConfig>();

				// Сохраняем новый файл конфига по новому пути
				Save(config);
				return config;
			}

			// No source was found, so defaults are persisted and the next call reads them from the
			// configs directory.
			Save(config);
			return config;
		}

		private static void Save(PluginConfig config) 
			=> File.WriteAllText(Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), PluginConfigFileName), config.ToXml());
	}
}
