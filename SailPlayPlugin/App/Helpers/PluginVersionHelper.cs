/*
 * Asks the plugin update server for the newest version of a project and release channel. Any
 * failure yields null.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Awesome.Iiko.SailPlayClients.Extensions;
using RestSharp;
using Serilog;

namespace SailPlayPlugin.App.Helpers
{
	public static class PluginVersionHelper
	{
		public static string GetLastVersion(string uri, string projectName, string releaseType)
		{
			return GetLastVersion(new Uri(uri), projectName, releaseType);
		}

		/// <summary>
		/// Метод возвращает последнюю доступную версию плагина
		/// </summary>
		/// <param name="uri">Сервер плагинов ресторанов</param>
		public static string GetLastVersion(Uri uri, string projectName, string releaseType)
		{
			try
			{
				var client = new RestClient(uri);
				// For project "sp" and release type "stable", this requests
				// "sp/plugin/stable/version" relative to the server URI.
				var request = new RestRequest($"{projectName}/plugin/{releaseType}/version", Method.Get);
				var response = client.Execute(request, Log.Logger);

				// Any status other than 200, or no response at all, means no version is known.
				if (response?.StatusCode != HttpStatusCode.OK)
				{
					return null;
				}

				// Whitespace and braces are removed, so a body "{ 1.2.3 }" becomes "1.2.3".
				return Regex.Replace(response.Content, @"(([\s{}])*)", "");
			}
			catch (Exception e)
			{
				Log.Error(e, "An error occurred while getting the current version of the plugin: {ErrorMessage}", e.Message);
			}

			return null;
		}
	}
}
