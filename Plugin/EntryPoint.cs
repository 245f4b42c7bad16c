/*
 * Starts and stops the plugin inside the iiko Front host. The constructor configures Serilog,
 * initializes the view session and runs the SailPlay plugin with a shared subscription stack.
 * Dispose stops the plugin, pops and disposes the subscriptions, shuts the view session down and
 * flushes the logger. Startup exceptions are written to the host log instead of being thrown.
 */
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
		/// <summary>
		/// Handed to Plugin.Run; Dispose pops it, so subscriptions are released in reverse of the
		/// order they were pushed.
		/// </summary>
		private readonly Stack<IDisposable> subscriptions;

		public EntryPoint()
		{
			subscriptions = new Stack<IDisposable>();
			try
			{
				// Runs first so Log.Logger is set before the view session and plugin start.
				InitializeComponents();
				ViewSession.Initialize();
				SailPlayPlugin.Plugin.Run(subscriptions, Consts.ProjectName, Consts.ReleaseType, Consts.ReleaseVersion);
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
			// Every event carries the four release properties. Sentry records Information and
			// above as breadcrumbs and sends Warning and above as events, while IikoSink also
			// forwards events to the host log.
			Log.Logger = new LoggerConfiguration().Enrich.WithProperty("ProjectName", Consts.ProjectName).Enrich.WithProperty("SourceName", Consts.SourceName)
				.Enrich.WithProperty("ReleaseVersion", Consts.ReleaseVersion)
				.Enrich.WithProperty("ReleaseType", Consts.ReleaseType)
				.WriteTo.Sentry(options =>
				{
					options.Dsn = Consts.SentryDsn;
					options.SendDefaultPii = true;
					options.StackTraceMode = StackTraceMode.Enhanced;
					options.MaxBreadcrumbs = 100;
					options.Environment = Consts.ReleaseType;
					options.Release = Consts.ReleaseVersion;
					options.MinimumBreadcrumbLevel = LogEventLevel.Information;
					options.MinimumEventLevel = LogEventLevel.Warning;
					options.DefaultTags.Add("ProjectName", Consts.ProjectName);
					options.DefaultTags.Add("SourceName", Consts.SourceName);
					options.DefaultTags.Add("ReleaseVersion", Consts.ReleaseVersion);
					options.DefaultTags.Add("ReleaseType", Consts.ReleaseType);
					AddIikoTags(options);
				})
				.WriteTo.IikoSink(null)
				.CreateLogger();
		}

		private static void AddIikoTags(SentrySerilogOptions options)
		{
			// Queries the host terminal and restaurant through the iiko API, so the host context
			// must be available when the logger is built.
			Resto.Front.Api.Data.Organization.ITerminal hostTerminal = PluginContext.Operations.GetHostTerminal();
			options.DefaultTags.Add("TerminalId", hostTerminal.Id.ToString());
			options.DefaultTags.Add("TerminalName", hostTerminal.Name);
			Resto.Front.Api.Data.Organization.IRestaurant hostRestaurant = PluginContext.Operations.GetHostRestaurant();
			options.DefaultTags.Add("RestaurantName", hostRestaurant.Name);
			options.DefaultTags.Add("DepartmentCode", hostRestaurant.DepartmentCode);
		}

		public void Dispose()
		{
			try
			{
				// Here and below, InvalidComObjectException is ignored and other exceptions are
				// logged, so one failing step does not stop the rest of shutdown.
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
				catch (Exception e)
				{
					PluginContext.Log.Error(e.Message, e);
				}
			}
			try
			{
				ViewSession.Shutdown();
			}
			catch (Exception e)
			{
				PluginContext.Log.Error(e.Message, e);
			}
			// Flushes Sentry and IikoSink before the final line, which goes straight to the host
			// log.
			Log.CloseAndFlush();
			PluginContext.Log.Info("Plugin stopped.");
		}
	}
}
