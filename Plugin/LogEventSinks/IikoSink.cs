/*
 * Renders each Serilog event and writes it to the iiko Front host log, mapping the six Serilog
 * levels onto Error, Warn and Info.
 */
using System;
using Resto.Front.Api;
using Serilog.Core;
using Serilog.Events;

namespace Plugin.LogEventSinks
{
	public class IikoSink : ILogEventSink
	{
		private readonly IFormatProvider _formatProvider;

		public IikoSink(IFormatProvider formatProvider)
		{
			_formatProvider = formatProvider;
		}

		public void Emit(LogEvent logEvent)
		{
			string message = logEvent.RenderMessage(_formatProvider);
			// Error and Fatal become Error, with the exception attached when there is one. Warning
			// alone becomes Warn, and Verbose, Debug and Information become Info.
			if (logEvent.Level >= LogEventLevel.Error && logEvent.Exception != null)
			{
				PluginContext.Log.Error(message, logEvent.Exception);
			}
			else if (logEvent.Level >= LogEventLevel.Error)
			{
				PluginContext.Log.Error(message);
			}
			else if (logEvent.Level <= LogEventLevel.Information)
			{
				PluginContext.Log.Info(message);
			}
			else
			{
				PluginContext.Log.Warn(message);
			}
		}
	}
}
