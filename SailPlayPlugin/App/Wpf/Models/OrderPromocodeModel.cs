/*
 * Window model for entering and applying a promo code to an order that has no guest. On creation
 * it loads any code already stored on the order and marks it applied if the code is not blank. The
 * keyboard edits the code, ApplyPromocode checks it with the promo code helper and stores it, and
 * ClearingInput removes a stored one. IsPromoCodeApplied drives the button text, and scans go to
 * the shared barcode helper. Background steps keep the loading indicator up until they end.
 */
using System;
using System.Threading.Tasks;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Extensions.Order;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Views;
using Serilog;

namespace SailPlayPlugin.App.Wpf.Models
{
    /// <summary>
    /// Промокод для заказа без гостя
    /// </summary>
    internal class OrderPromocodeModel : BaseModel
    {
        private readonly Guid _orderId;
        private readonly IViewManager _viewManager;
        private readonly Action<Exception> _onError;

        private string _promocode = string.Empty;
        private bool _isPromoCodeApplied;
        private string _promocodeButtonText;

        /// <summary>
        /// Промокод
        /// </summary>
        public string Promocode
        {
            get => _promocode;
            set
            {
                // Null is turned into an empty string, so the field always holds a string.
                _promocode = value ?? string.Empty;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Промокод применён к заказу
        /// </summary>
        public bool IsPromoCodeApplied
        {
            get => _isPromoCodeApplied;
            set
            {
                _isPromoCodeApplied = value;
                // Setting the flag also switches the button caption between the applied and apply
                // texts, keeping the two in step.
                PromocodeButtonText = CultureHelper.GetCultureString(value ? "string_promocode_applied" : "string_apply_promocode");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Текст кнопки применения
        /// </summary>
        public string PromocodeButtonText
        {
            get => _promocodeButtonText;
            set
            {
                _promocodeButtonText = value;
                OnPropertyChanged();
            }
        }

        public OrderPromocodeModel() { }

        public OrderPromocodeModel(Guid orderId, IViewManager viewManager, Action<Exception> onError)
        {
            _orderId = orderId;
            _viewManager = viewManager;
            _onError = onError;

            SetLoadingMessage();
            Task.Run(() =>
            {
                try
                {
                    // A missing code becomes an empty string through the setter, so the applied
                    // flag then comes out false.
                    Promocode = PluginContext.Operations.GetOrderById(_orderId).GetPromocodeData();
                    IsPromoCodeApplied = !string.IsNullOrWhiteSpace(Promocode);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to load the order promo code: {ErrorMessage}", e.Message);
                }
                finally
                {
                    ClearLoadingMessage();
                }
            });
        }

        public void ShowPromocodeKeyboard()
        {
            try
            {
                // Input is limited to 12 characters, matching the promo code length rule.
                var promocode = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window, CultureHelper.GetCultureString("string_enter_promo_code"), Promocode, 12);
                // Any change first clears the current code, removing it from the order if it was
                // applied. The check below keeps the old code when that removal threw and the flag
                // stayed set.
                if (promocode != Promocode)
                {
                    ClearingInput();
                    if (!IsPromoCodeApplied)
                        Promocode = promocode;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }

        public void ApplyPromocode()
        {
            SetLoadingMessage(CultureHelper.GetCultureString("string_request_for_information_by_promo_code"));
            Task.Run(() =>
            {
                try
                {
                    // Any status other than Applied stops here: nothing is stored and no error is
                    // added by this method.
                    if (PromocodeHelper.CheckPromocode(Promocode) != PromocodeHelper.PromocodeStatus.Applied)
                        return;

                    // The message changes for the second step while the overlay stays up.
                    SetLoadingMessage(CultureHelper.GetCultureString("string_application_of_promo_code"));
                    PluginContext.Operations.GetOrderById(_orderId).SetPromocodeData(Promocode);
                    IsPromoCodeApplied = true;
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to apply promo code {Promocode}: {ErrorMessage}", Promocode, e.Message);
                    // Errors from checking or storing show the cashier a generic unavailable
                    // message.
                    PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_promo_code_not_available_for_use"));
                }
                finally
                {
                    ClearLoadingMessage();
                }
            });
        }

        public void ClearingInput()
        {
            try
            {
                // The order is changed only when a code was applied; a typed but unapplied code is
                // just dropped locally.
                if (IsPromoCodeApplied)
                    PluginContext.Operations.GetOrderById(_orderId).ClearPromocodeData();

                // If removal throws, the flag and the code keep their values because the catch
                // skips these resets.
                IsPromoCodeApplied = false;
                Promocode = string.Empty;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to clear promo code: {ErrorMessage}", e.Message);
            }
        }

        public void GoToBackPopUp()
        {
            PluginContext.ViewSession.ShowView(() => ActionSelectorView.Generator(_orderId, _viewManager, _onError));
        }

        public void ToOrder()
        {
            ViewModel.Window.Dispatcher.Invoke(() => ViewModel.Window.Close());
        }

        public void OnBarcodeScanned(string value)
        {
            SetLoadingMessage();
            Task.Run(() =>
            {
                try
                {
                    // Scans go to the general handler rather than to the bonus link path, and the
                    // code field is not reloaded afterwards.
                    BarcodeScannedHelper.OnBarcodeScanned(value, PluginContext.Operations.GetOrderById(_orderId), null, _viewManager);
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
    }
}
