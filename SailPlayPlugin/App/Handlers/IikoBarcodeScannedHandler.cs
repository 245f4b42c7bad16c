/*
 * Passes every barcode scanned on the order edit screen to BarcodeScannedHelper.OnBarcodeScanned
 * and returns the helper's bool to the notification. If the helper throws, the exception is logged
 * and the handler returns false.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;
using SailPlayPlugin.App.Helpers;
using System;
using System.Reactive.Disposables;
using System.Windows;

namespace SailPlayPlugin.App.Handlers
{
    public sealed class IikoBarcodeScannedHandler : IDisposable
    {
        private readonly IDisposable subscription;

        internal IikoBarcodeScannedHandler()
        {
            subscription = new CompositeDisposable
            {
                PluginContext.Notifications.OrderEditBarcodeScanned.Subscribe(OnOrderEditBarcodeScanned)
            };
        }

        public void Dispose()
        {
            subscription.Dispose();
            GC.SuppressFinalize(this);
        }

        private bool OnOrderEditBarcodeScanned((string Barcode, IOrder Order, IOperationService OperationService, IViewManager ViewManager) arg)
        {
            try
            {
                return BarcodeScannedHelper.OnBarcodeScanned(arg.Barcode, arg.Order, arg.OperationService, arg.ViewManager);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Barcode scanned operation failed.");
            }

            // Reached only after an exception, so the front API gets false rather than an error.
            return false;
        }
    }
}
