/*
 * Logs diagnostics when a cafe session opens or closes, through subscriptions that last as long as
 * the handler. On opening, it checks in turn that credentials, the SailPlay bonus payment type and
 * the SailPlay discount payment type are available, then logs every payment type. Each check has
 * its own try, so one failure does not skip the checks after it. Closing only writes a log line.
 * Dispose ends both subscriptions together.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.UI;
using Serilog;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Helpers;
using System;
using System.Linq;
using System.Reactive.Disposables;

namespace SailPlayPlugin.App.Handlers
{
    public sealed class CafeSessionEventsHandler : IDisposable
    {
        private readonly CompositeDisposable _disposable;

        public CafeSessionEventsHandler()
        {
            _disposable = new CompositeDisposable()
            {
                PluginContext.Notifications.CafeSessionClosing.Subscribe(OnCafeSessionClosing),
                PluginContext.Notifications.CafeSessionOpening.Subscribe(OnCafeSessionOpening)
            };
        }

        public void Dispose() => _disposable?.Dispose();

        /// <summary>
        /// The outer catch keeps an exception from reaching the notification source.
        /// </summary>
        private void OnCafeSessionOpening((IReceiptPrinter ReceiptPrinter, IViewManager ViewManager) obj)
        {
            try
            {
                OnCafeSessionOpening();
            }
            catch (Exception exception)
            {
                Log.Error(exception, "An error occurred while processing the shift open event: {ErrorMessage}", exception.Message);
            }
        }

        private void OnCafeSessionOpening()
        {
            Log.Information("Cafe Session Opening.");

            try
            {
                // Missing credentials are only logged as an error; nothing is retried or blocked.
                if (PluginContext.Credentials is null)
                {
                    Log.Error("Failed to get plugin account by pincode.");
                }
                else
                {
                    Log.Information("Managed to get plugin account by pincode.");
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to get plugin account by pincode.");
            }

            try
            {
                if (PluginContext.Operations.GetSailPlayPaymentType() is null)
                {
                    Log.Error("Failed to get SailPlay bonus payment type.");
                }
                else
                {
                    Log.Information("Managed to get the SailPlay bonus payment type.");
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to get SailPlay bonus payment type.");
            }

            try
            {
                if (PluginContext.Operations.GetSailPlayDiscountPaymentType() is null)
                {
                    Log.Error("Failed to get discount payment type SailPlay.");
                }
                else
                {
                    Log.Information("I managed to get the SailPlay discount payment type.");
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to get discount payment type SailPlay.");
            }

            try
            {
                // Only four fields of each payment type are kept, so the log entry stays small and
                // holds no full entity.
                var paymentTypes = PluginContext.Operations.GetPaymentTypes().Select(item => new
                {
                    item.Name,
                    item.IsCombinable,
                    item.IsEnabled,
                    item.IsHidden
                });

                // Serilog receives the sequence and enumerates it when it writes the entry.
                Log.Information("Payment types: {PaymentTypes}", paymentTypes);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to get payment types.");
            }
        }

        private void OnCafeSessionClosing((IReceiptPrinter ReceiptPrinter, IViewManager ViewManager) obj)
        {
            try
            {
                OnCafeSessionClosing();
            }
            catch (Exception exception)
            {
                Log.Error(exception, "An error occurred while handling the shift close event: {ErrorMessage}", exception.Message);
            }
        }

        /// <summary>
        /// Closing currently does no more than write this log line.
        /// </summary>
        private void OnCafeSessionClosing()
        {
            Log.Information("Cafe Session Closing.");
        }
    }
}
