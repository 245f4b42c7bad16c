/*
 * Drives the action selector pop-up for one order. Each action shows a loading message, then on a
 * thread-pool task asks PluginContext.ViewSession to show another view built by that view's
 * Generator. Every target view gets the same order id, view manager and error callback. Barcode
 * scans are handled for the same order through BarcodeScannedHelper. Dispose drops the shared
 * manager and callback.
 */
using System;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Views;
using System.Threading.Tasks;
using Resto.Front.Api.UI;
using Serilog;

namespace SailPlayPlugin.App.Wpf.Models
{
    public class ActionSelectorModel : BaseModel
    {
        /// <summary>
        /// Identifies the order that every pop-up and barcode lookup works on; only the
        /// parameterised constructor sets it.
        /// </summary>
        Guid _orderId;
        Action<System.Exception> _onError;
        public IViewManager ViewManager { get; private set; }

        public ActionSelectorModel()
        {}

        /// <summary>
        /// The loading message is set here but cleared from a thread-pool task, so it may still be
        /// showing when the constructor returns.
        /// </summary>
        public ActionSelectorModel(Guid orderId, IViewManager viewManager, Action<System.Exception> onError)
        {
            ViewManager = viewManager;
            _orderId = orderId;
            _onError = onError;
            SetLoadingMessage();

            Task.Run(() =>
            {
                ClearLoadingMessage();
            });
        }

        public void GoToRegistrationPopUp()
        {
            SetLoadingMessage();
            
            Task.Run(() =>
            {
                // The view is created through a factory lambda on a background task. On failure
                // the error is logged and the loading message cleared, so the selector does not
                // stay in the loading state. The other GoTo methods follow the same pattern with a
                // different view.
                try
                {
                    PluginContext.ViewSession.ShowView(() => GuestRegistrationView.Generator(_orderId, ViewManager, _onError));
                }
                catch (Exception e)
                {
                    Log.Error(e, e.Message);
                    ClearLoadingMessage();
                }
            });
        }

        public void GoToNewCardPopUp()
        {
            SetLoadingMessage();
            
            Task.Run(() =>
            {
                try
                {
                    PluginContext.ViewSession.ShowView(() => NewCardView.Generator(_orderId, ViewManager, _onError));
                }
                catch (Exception e)
                {
                    Log.Error(e, e.Message);
                    ClearLoadingMessage();
                }
            });
        }

        public void GoToCheckInPopUp()
        {
            SetLoadingMessage();
            
            Task.Run(() =>
            {
                try
                {
                    PluginContext.ViewSession.ShowView(() => GuestCheckinView.Generator(_orderId, ViewManager, _onError));
                }
                catch (Exception e)
                {
                    Log.Error(e, e.Message);
                    ClearLoadingMessage();
                }
            });
        }

        public void GoToPromocodePopUp()
        {
            SetLoadingMessage();
            
            Task.Run(() =>
            {
                try
                {
                    PluginContext.ViewSession.ShowView(() => OrderPromocodeView.Generator(_orderId, ViewManager, _onError));
                }
                catch (Exception e)
                {
                    Log.Error(e, e.Message);
                    ClearLoadingMessage();
                }
            });
        }

        public void GoToMtsBonusPopUp()
        {
            SetLoadingMessage();
            
            Task.Run(() =>
            {
                try
                {
                    PluginContext.ViewSession.ShowView(() => OrderMtsBonusView.Generator(_orderId, ViewManager, _onError));
                }
                catch (Exception e)
                {
                    Log.Error(e, e.Message);
                    ClearLoadingMessage();
                }
            });
        }

        public void OnBarcodeScanned(string value)
        {
            SetLoadingMessage();

            Task.Run(() =>
            {
                try
                {
                    // The order is fetched by id when the scan arrives, and null is passed as the
                    // helper's third argument.
                    var order = PluginContext.Operations.GetOrderById(_orderId);
                    BarcodeScannedHelper.OnBarcodeScanned(value, order, null, ViewManager);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Попытка обработать отсканированное значение завершилось ошибкой: {ErrorMessage}",
                        e.Message);
                }
                finally
                {
                    // Cleared in finally, so the loading message goes away whether the scan
                    // succeeds or throws.
                    ClearLoadingMessage();
                }
            });
        }
        
        public void ToOrder()
        {
            // Closing goes through the window's Dispatcher because callers may run off the UI
            // thread, and a WPF window can only be closed on the thread that owns it.
            ViewModel.Window.Dispatcher.Invoke(() => ViewModel.Window.Close());
        }

        protected override void Dispose(bool disposing)
        {
            // Managed references are dropped only when disposing is true; base.Dispose runs on
            // both paths.
            if (disposing)
            {
                ViewManager = null;
                _onError = null;
            }
            
            base.Dispose(disposing);
        }
    }
}
