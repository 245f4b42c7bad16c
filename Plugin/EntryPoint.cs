using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Awesome.Iiko.ViewSession;
using Plugin.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Sentry;
using Sentry.Serilog;
using Serilog;
using Serilog.Events;

namespace Plugin
{
	[PluginLicenseModuleId(21016318)]
	public sealed class EntryPoint : IFrontPlugin
	{
		private readonly Stack<IDisposable> subscriptions;

		public EntryPoint()
		{
			subscriptions = new Stack<IDisposable>();
			try
			{
				InitializeComponents();
				ViewSession.Initialize();
				SailPlayPlugin.Plugin.Run(subscriptions, "iiko-sailplay", "dev", "1.4.10");
			}
			catch (Exception e)
			{
				PluginContext.Log.Error(e.Message, e);
			}
		}

		private void InitializeComponents()
		{
			InitializeLogger();
			SailPlayPlugin.PluginContext.Initialize();
		}

		private static void InitializeLogger()
		{
			Log.Logger = new LoggerConfiguration().Enrich.WithProperty("ProjectName", "iiko-sailplay").Enrich.WithProperty("SourceName", "plugin")
				.Enrich.WithProperty("ReleaseVersion", "1.4.10")
				.Enrich.WithProperty("ReleaseType", "dev")
				.WriteTo.Sentry(delegate(SentrySerilogOptions item)
				{
					item.Dsn = "https://00000000000000000000000000000000@sentry.example/0";
					item.SendDefaultPii = true;
					item.StackTraceMode = StackTraceMode.Enhanced;
					item.MaxBreadcrumbs = 100;
					item.Environment = "dev";
					item.Release = "1.4.10";
					item.MinimumBreadcrumbLevel = LogEventLevel.Information;
					item.MinimumEventLevel = LogEventLevel.Warning;
					item.DefaultTags.Add("ProjectName", "iiko-sailplay");
					item.DefaultTags.Add("SourceName", "plugin");
					item.DefaultTags.Add("ReleaseVersion", "1.4.10");
					item.DefaultTags.Add("ReleaseType", "dev");
					AddIikoTags(item);
				})
				.WriteTo.IikoSink(null)
				.CreateLogger();
		}

		private static void AddIikoTags(SentrySerilogOptions item)
		{
			Resto.Front.Api.Data.Organization.ITerminal hostTerminal = PluginContext.Operations.GetHostTerminal();
			item.DefaultTags.Add("TerminalId", hostTerminal.Id.ToString());
			item.DefaultTags.Add("TerminalName", hostTerminal.Name);
			Resto.Front.Api.Data.Organization.IRestaurant hostRestaurant = PluginContext.Operations.GetHostRestaurant();
			item.DefaultTags.Add("RestaurantName", hostRestaurant.Name);
			item.DefaultTags.Add("DepartmentCode", hostRestaurant.DepartmentCode);
		}

		public void Dispose()
		{
			try
			{
				SailPlayPlugin.Plugin.Stop();
			}
			catch (InvalidComObjectException)
			{
			}
			catch (Exception e)
			{
				PluginContext.Log.Error(e.Message, e);
			}
			while (subscriptions.Any())
			{
				try
				{
					subscriptions.Pop().Dispose();
				}
				catch (InvalidComObjectException)
				{
				}
				catch (Exception e2)
				{
					PluginContext.Log.Error(e2.Message, e2);
				}
			}
			try
			{
				ViewSession.Shutdown();
			}
			catch (Exception e3)
			{
				PluginContext.Log.Error(e3.Message, e3);
			}
			Log.CloseAndFlush();
			PluginContext.Log.Info("Plugin stopped.");
		}
	}
}
