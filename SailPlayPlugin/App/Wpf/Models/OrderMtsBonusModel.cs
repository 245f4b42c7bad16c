/*
 * Window model for attaching a bonus link to an order. On creation it loads the order's premium
 * status in the background, and it reloads the status after each accepted scan. Scanned text is
 * checked against the bonus link rule and then passed with the order to the scan helper. Failures
 * are shown as front error messages. Each background step shows the loading indicator first and
 * clears it in finally, so the overlay closes even when the step throws.
 */
using System;
using System.Threading.Tasks;
using Awesome.Iiko.MtsClients.Enum;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Extensions.Order;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Validators;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Views;
using Serilog;

namespace SailPlayPlugin.App.Wpf.Models
{
    /// <summary>
    /// Бонус МТС Премиум для заказа
    /// </summary>
    public class OrderMtsBonusModel : BaseModel
    {
        private readonly Guid _orderId;
        private readonly IViewManager _viewManager;
        private readonly Action<Exception> _onError;

        private PremiumStatus _premiumStatus;

        /// <summary>
        /// Статус МТС Премиум заказа
        /// </summary>
        public PremiumStatus PremiumStatus
        {
            get => _premiumStatus;
            set
            {
                _premiumStatus = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Runs no loading and leaves the order id and callbacks at their defaults.
        /// </summary>
        public OrderMtsBonusModel() { }

        public OrderMtsBonusModel(Guid orderId, IViewManager viewManager, Action<Exception> onError)
        {
            _orderId = orderId;
            _viewManager = viewManager;
            _onError = onError;

            SetLoadingMessage();
            // The status is read off the UI thread; its change notification reaches the window
            // through the view model.
            Task.Run(() =>
            {
                try
                {
                    LoadPremiumStatus();
                }
                finally
                {
                    ClearLoadingMessage();
                }
            });
        }

        public void GoToBackPopUp()
        {
            // Goes back to the action selector for the same order with the same view manager and
            // error callback.
            PluginContext.ViewSession.ShowView(() => ActionSelectorView.Generator(_orderId, _viewManager, _onError));
        }

        public void ToOrder()
        {
            // The close goes through the window dispatcher because callers may run on a background
            // thread.
            ViewModel.Window.Dispatcher.Invoke(() => ViewModel.Window.Close());
        }

        public void OnBarcodeScanned(string value)
        {
            SetLoadingMessage();
            Task.Run(() =>
            {
                try
                {
                    // Line feeds are stripped before matching; the link must start with http or
                    // https and contain a GUID-shaped id.
                    value = value.Replace("\n", string.Empty);
                    if (!new BonusLinkValidator().Validate(value).IsValid)
                    {
                        PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_bonus_link_not_recognized"));
                        return;
                    }

                    // A false result means the link was not applied. The status is reloaded
                    // whether or not it was applied, but not after an unrecognised link.
                    if (!BarcodeScannedHelper.OnBonusLinkScanned(value, PluginContext.Operations.GetOrderById(_orderId), null, _viewManager))
                        PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_bonus_link_not_applied"));

                    LoadPremiumStatus();
                }
                catch (Exception e)
                {
                    Log.Error(e, "Попытка обработать отсканированное значение завершилось ошибкой: {ErrorMessage}", e.Message);
                }
                finally
                {
                    ClearLoadingMessage();
                }
            });
        }

        private void LoadPremiumStatus()
        {
            try
            {
                // Errors are only logged, so the previous status stays on screen.
                PremiumStatus = PluginContext.Operations.GetOrderById(_orderId).GetPremiumStatus();
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get the MTS Premium status of the order: {ErrorMessage}", e.Message);
            }
        }
    }
}
