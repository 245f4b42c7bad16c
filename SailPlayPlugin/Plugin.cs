/*
 * Starts and stops the plugin. Run records the project and release strings, then pushes its
 * registrations onto the caller's stack of disposables in a fixed order: payment processors, event
 * handlers, the optional cheque task processor, and last the background workers, which receive the
 * same stack. Stop only writes a log line.
 */
using Serilog;
using System;
using System.Collections.Generic;

namespace SailPlayPlugin
{
    using Processors.SailPlay;
    using SailPlayPlugin.App.Handlers;
    using SailPlayPlugin.App.Processors;
    using SailPlayPlugin.App.Workers;

    /// <summary>
    /// Реализует плагин.
    /// </summary>
    public static class Plugin
    {
        #region StaticFields

        public static string ProjectName { get; private set; }
        public static string ReleaseType { get; private set; }
        public static string ReleaseVersion { get; private set; }

        #endregion

        #region StaticMethods

        /// <summary>
        /// Запускает плагин: регистрирует процессоры оплат,
        /// обработчики событий и фоновые задачи.
        /// </summary>
        public static void Run(Stack<IDisposable> subscriptions, string projectName, string releaseType, string releaseVersion)
        {
            Log.Information("Starting...");

            // These are set before any registration, so the processors and handlers created below
            // can already read them.
            ProjectName = projectName;
            ReleaseType = releaseType;
            ReleaseVersion = releaseVersion;

            // Регистрируем процессоры оплат.
            subscriptions.Push(SailPlayPaymentProcessor.Register());
            // Register returns null when registration throws, and that null is pushed onto the
            // stack as it is.
            subscriptions.Push(SailPlayDiscountPaymentProcessor.Register());

            // Регистрируем обработчики событий.
            subscriptions.Push(new OrderEventsHandler());
            subscriptions.Push(new CafeSessionEventsHandler());
            subscriptions.Push(new NavigatingScreenEventsHandler());
            subscriptions.Push(new PluginButtonsEventsHandler());
            subscriptions.Push(new IikoBarcodeScannedHandler());

            // Регистрируем обработчик задач чеков.
            if (PluginContext.Config.EnabledChequeProcessor)
            {
                // The config flag is read only once, here. Changing it later neither adds nor
                // removes this processor until Run is called again.
                subscriptions.Push(SailPlayChequeTaskProcessor.Register());
            }

            // Регистрируем фоновые задачи.
            Workers.Initialize(subscriptions);
        }

        /// <summary>
        /// Вызывается перед выгрузкой плагина. 
        /// </summary>
        public static void Stop()
        {
            Log.Information("Stoping...");
        }

        #endregion
    }
}
