/*
 * Loads the plugin's localized string resources for the iiko terminal's UI culture. The resources
 * are cached by language code, so a new dictionary is built only when the culture changes.
 * GetCultureString and GetCultureUriPath read from that dictionary. SetLanguageDictionary copies
 * its strings into a window's string dictionaries.
 */
using System;
using System.Linq;
using System.Windows;
using SailPlayPlugin.App.Extensions;
using Serilog;

namespace SailPlayPlugin.App.Helpers
{
	/// <summary>
	/// Хелпер для поддержки локализации от iiko
	/// </summary>
	public static class CultureHelper
	{
		private const string CultureStringsResPathFormat = "/SailPlayPlugin;component/App/Wpf/Res/Strings/Strings.{0}.xaml";

		/// <summary>
		/// These two fields form a one-entry cache keyed by language code, and they are always
		/// replaced together.
		/// </summary>
		private static string _lastLangKey = string.Empty;
		private static ResourceDictionary _lastResourceDictionary;

		public static ResourceDictionary GetCultureResourceDictionary()
		{
			try
			{
				// Используем настройку UICulture терминала iiko для реализации мультиязычности
				var uiCulture = PluginContext.Operations.GetHostTerminalSettings()?.UICulture;

				// Получаем код языка
				string languageCode = uiCulture?.ToString();

				// Сравниваем ключ редко меняющейся настройки (настройка языка)
				if (_lastLangKey != languageCode)
				{
					// For culture ru-RU this resolves to ".../Strings/Strings.ru-RU.xaml" inside
					// the plugin assembly.
					var resDictionaryPath = new Uri(string.Format(CultureStringsResPathFormat, languageCode), UriKind.Relative);

					var resDictionary = new ResourceDictionary() { Source = resDictionaryPath };
					_lastResourceDictionary = resDictionary;
					_lastLangKey = languageCode;

					return resDictionary;
				}

				// The culture is unchanged, so the previously loaded dictionary is returned
				// without reloading.
				return _lastResourceDictionary;
			}
			catch (Exception)
			{
				// Возвращаем дефолтную английскую локализацию
				var resDictionaryPath = new Uri(string.Format(CultureStringsResPathFormat, "en-US"), UriKind.Relative);
				// The en-US fallback is built again on every failure and is never stored in the
				// cache.
				return new ResourceDictionary { Source = resDictionaryPath };
			}
		}

		public static string GetCultureUriPath()
		{
			ResourceDictionary resDictionary = GetCultureResourceDictionary();
			// LocalPath is the resource path of whichever dictionary was chosen, including the
			// en-US fallback.
			return resDictionary.Source.LocalPath;
		}

		public static string GetCultureString(string key)
		{
			// A missing key or a value that is not a string yields null, which callers then pass
			// on to string.Format.
			if (GetCultureResourceDictionary()[key] is string value)
			{
				return value;
			}

			return null;
		}

		/// <summary>
		/// Установить изменение языка интерфейса плагина
		/// </summary>
		/// <param name="window"></param>
		/// <exception cref="ArgumentNullException"></exception>
		public static void SetLanguageDictionary(Window window)
		{
			if (window == null) throw new ArgumentNullException(nameof(window));

			var lastDict = GetCultureResourceDictionary();
			// Only merged dictionaries whose source path contains "Strings." are updated, and
			// other resources are left alone.
			var stringDictionaries = window.Resources.MergedDictionaries
				?.Where(item => item.Source.OriginalString.Contains("Strings.")).ToList();

			foreach (var dict in stringDictionaries)
			{
				foreach (var key in lastDict.Keys)
				{
					string val = null;

					try
					{
						val = lastDict[key] as string;
						// Blank values are skipped, so the window keeps its current text for any
						// key that the new language leaves empty.
						if (!string.IsNullOrWhiteSpace(val))
							dict[key] = val;
					}
					catch (Exception exception)
					{
						Log.Error("Failed to set key {Key} to localized value {Value}: {ErrorMessage}"
							, key, val, exception.Message);
					}
				}
			}
		}
	}
}
