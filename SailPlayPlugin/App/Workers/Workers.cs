using Serilog;
using SailPlayPlugin.App.Helpers;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace SailPlayPlugin.App.Workers
{
    /// <summary>
    /// Фоновые задачи плагина.
    /// </summary>
    public static class Workers
    {
        /// <summary>
        /// Период проверки новой версии плагина.
        /// </summary>
        private static readonly TimeSpan VersionCheckPeriod = TimeSpan.FromHours(1);

        /// <summary>
        /// Запускает фоновые задачи и добавляет их подписки в стек.
        /// </summary>
        public static void Initialize(Stack<IDisposable> subscriptions)
        {
            // TimeSpan.Zero runs the first check at once, then hourly. Disposing the pushed
            // subscription stops the timer.
            subscriptions.Push(Observable.Timer(TimeSpan.Zero, VersionCheckPeriod).Subscribe(_ => CheckVersion()));
        }

        /// <summary>
        /// Пишет в лог, если вышла версия новее текущей.
        /// </summary>
        private static void CheckVersion()
        {
            // Everything is caught so a failed request cannot escape onto the timer thread and
            // stop later checks.
            try
            {
                var lastVersion = PluginVersionHelper.GetLastVersion(PluginContext.Config.UpdateServer, Plugin.ProjectName, Plugin.ReleaseType);

                // Compares as Version, so "1.10" is newer than "1.9". If either string fails to
                // parse, nothing is logged.
                if (Version.TryParse(lastVersion, out var last) && Version.TryParse(Plugin.ReleaseVersion, out var current) && last > current)
                {
                    Log.Warning("A new version of the plugin is available: {LastVersion} (current {CurrentVersion}).", lastVersion, Plugin.ReleaseVersion);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to check the plugin version: {ErrorMessage}", e.Message);
            }
        }
    }
}
