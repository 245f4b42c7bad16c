/*
 * Backs the guest check-in popup for an order. The cashier enters either a phone number or a card
 * number, and the model looks the guest up through PluginContext.UserClient and attaches the
 * parsed result to the order. The constructor pre-fills one field from check-in data already on
 * the order, on a background task bracketed by SetLoadingMessage and ClearLoadingMessage. Entering
 * a value in one field locks the other, so only one identifier is active; a blank keyboard result
 * or ClearingInputs unlocks both. The navigation methods hand the same order id, view manager and
 * error callback to the next view.
 */
namespace SailPlayPlugin.App.Wpf.Models
{
    using Resto.Front.Api.UI;

    using Serilog;

    using Awesome.Iiko.SailPlayClients.Params;

    using SailPlayPlugin.App.Extensions.Order;
    using SailPlayPlugin.App.Helpers;
    using SailPlayPlugin.App.Models;
    using SailPlayPlugin.App.Wpf.Base;
    using SailPlayPlugin.App.Wpf.Views;

    using System;
    using System.Collections.Generic;

    internal class GuestCheckinModel : BaseModel
    {

        /// <summary>
        /// Order whose check-in data is read and written; set by the constructor and passed to both
        /// views this model opens.
        /// </summary>
        private Guid _orderId;

        private IViewManager _viewManager;

        /// <summary>
        /// Caller's callback; ClosePopUp passes it an OperationCanceledException, and it is handed
        /// unchanged to the next view.
        /// </summary>
        private Action<Exception> _onError;

        #region Public Fields

        /// <summary>
        /// Empty rather than null, so the Equals comparison in the setter works before the first
        /// assignment.
        /// </summary>
        private string _phone = string.Empty;

        /// <summary>
        /// Empty rather than null for the same Equals comparison in the CardNumber setter.
        /// </summary>
        private string _cardNumber = string.Empty;

        /// <summary>
        /// Both flags start enabled; setting Phone clears the card flag and setting CardNumber
        /// clears the phone flag.
        /// </summary>
        private bool _isPhoneEnabled = true;

        private bool _isCardNumberEnabled = true;

        /// <summary>
        /// Номер телефона
        /// </summary>
        public string Phone
        {
            get => _phone;
            set
            {
                // Normalizes the input: the plus is dropped and a leading 8 becomes 7, so
                // "+89161234567" becomes "89161234567" and then "79161234567". The value must not
                // be null, since Replace is called on it directly.
                var correctedValue = value.Replace("+", string.Empty);
                if (!string.IsNullOrWhiteSpace(correctedValue) && correctedValue[0] == '8')
                {
                    correctedValue = correctedValue.Remove(0, 1).Insert(0, "7");
                }

                // The comparison uses the normalized value, so input that differs from the stored
                // number only by a plus or a leading 8 raises no change notification.
                if (!_phone.Equals(correctedValue))
                {
                    _phone = correctedValue;
                    // Numbers starting with 79 that are longer than 11 characters are cut to 11,
                    // so "791612345678" is stored as "79161234567". The cut happens after the
                    // equality check and applies only to the stored value.
                    if (!string.IsNullOrWhiteSpace(correctedValue) && _phone.Length > 11 && _phone[0] == '7' && _phone[1] == '9')
                    {
                        _phone = _phone.Substring(0, 11);
                    }
                    // Any actual change locks the card field, even when the new phone is empty;
                    // the keyboard methods and ClearingInputs are what unlock it.
                    IsCardNumberEnabled = false;
                    OnPropertyChanged("Phone");
                }
            }
        }

        /// <summary>
        /// Номер скидочной карты
        /// </summary>
        public string CardNumber
        {
            get => _cardNumber;
            set
            {
                if (!_cardNumber.Equals(value))
                {
                    _cardNumber = value;
                    IsPhoneEnabled = false;
                    OnPropertyChanged("CardNumber");
                }
            }
        }

        /// <summary>
        /// Блокировка поля номер телефона
        /// </summary>
        public bool IsPhoneEnabled
        {
            get => _isPhoneEnabled;
            set
            {
                if (!_isPhoneEnabled.Equals(value))
                {
                    _isPhoneEnabled = value;
                    OnPropertyChanged("IsPhoneEnabled");
                }
            }
        }

        /// <summary>
        /// Блокировка поля номер карты
        /// </summary>
        public bool IsCardNumberEnabled
        {
            get => _isCardNumberEnabled;
            set
            {
                if (!_isCardNumberEnabled.Equals(value))
                {
                    _isCardNumberEnabled = value;
                    OnPropertyChanged("IsCardNumberEnabled");
                }
            }
        }

        #endregion

        /// <summary>
        /// This constructor sets no order and no view manager. As a result, the keyboard methods do
        /// nothing and no background load starts.
        /// </summary>
        public GuestCheckinModel()
        {

        }

        public GuestCheckinModel(Guid orderId, IViewManager viewManager, Action<Exception> onError)
        {
            _orderId = orderId;
            _viewManager = viewManager;
            _onError = onError;
            // The loading message is set on the calling thread before the task starts.
            // LoadCheckinData catches its own exceptions, so ClearLoadingMessage is reached after
            // it returns.
            SetLoadingMessage();
            System.Threading.Tasks.Task.Run(() =>
            {
                LoadCheckinData();
                ClearLoadingMessage();
            });
        }
        /// <summary>
        /// Pre-fills the input from check-in data stored on the order. A phone takes precedence;
        /// the origin id goes into CardNumber only when no phone is present. The values go through
        /// the property setters, so the opposite field is locked as if the cashier had typed them.
        /// </summary>
        public void LoadCheckinData()
        {
            Resto.Front.Api.Data.Orders.IOrder order = null;
            try
            {
                order = PluginContext.Operations.GetOrderById(_orderId);
                CheckinData checkinData = order.GetCheckinData();

                if (checkinData != null)
                {
                    if (!string.IsNullOrWhiteSpace(checkinData.UserPhone))
                    {
                        Phone = checkinData.UserPhone;
                    }
                    else if (!string.IsNullOrWhiteSpace(checkinData.OriginId))
                    {
                        CardNumber = checkinData.OriginId;
                    }
                }
            }
            catch (Exception exception)
            {
                // order stays null when GetOrderById throws, which is why the log call reads it
                // with null-conditionals.
                Log.Error(exception, "An error occurred while loading user data attached to order {OrderNum}:{OrderId}: {ErrorMessage}", order?.Number, order?.Id, exception.Message);
            }

        }
        public void ShowPhoneKeyboard()
        {
            try
            {
                if (_viewManager != null)
                {
                    // The current phone is offered for editing without a plus, and the Phone
                    // setter normalizes the returned text again.
                    Phone = KeyboardHelper.ShowKeyboard(
                        _viewManager,
                        ViewModel.Window,
                        CultureHelper.GetCultureString("string_enter_phone_number_title"),
                        Phone.Replace("+", string.Empty),
                        12);
                    // A blank result unlocks both fields, so the cashier can switch to the card
                    // number.
                    if (string.IsNullOrWhiteSpace(Phone))
                    {
                        IsPhoneEnabled = true;
                        IsCardNumberEnabled = true;
                    }
                }
                
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
            }
        }
        public void ShowCardNumberKeyboard()
        {
            try
            {
                if (_viewManager != null)
                {
                    // Unlike the phone, the card number is stored exactly as the keyboard returns
                    // it.
                    CardNumber = KeyboardHelper.ShowKeyboard(
                        _viewManager,
                        ViewModel.Window,
                        CultureHelper.GetCultureString("string_enter_card_number_title"),
                        CardNumber,
                        10);
                    if (string.IsNullOrWhiteSpace(CardNumber))
                    {
                        IsPhoneEnabled = true;
                        IsCardNumberEnabled = true;
                    }
                }
                
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
            }
        }
        /// <summary>
        /// The two setters run first because each one locks the other field. The flags are reset
        /// afterwards, so both fields end up enabled.
        /// </summary>
        public void ClearingInputs()
        {
            Phone = string.Empty;
            CardNumber = string.Empty;
            IsPhoneEnabled = true;
            IsCardNumberEnabled = true;
        }
        public void GoToBackPopUp()
        {
            // Returns to the action selector for the same order, with the same view manager and
            // error callback.
            PluginContext.ViewSession.ShowView(() => ActionSelectorView.Generator(_orderId, _viewManager, _onError));
        }
        public void ClosePopUp()
        {
            try
            {
                // Passes cancellation to the caller's callback. The finally block closes the view
                // session even if the callback throws.
                _onError?.Invoke(new OperationCanceledException());
                
            }
            finally
            {
                PluginContext.ViewSession.Close();
            }
        }
        /// <summary>
        /// Looks the guest up by phone, or by card number when no phone is set. The parsed result
        /// is stored on the order before the guest info view opens.
        /// </summary>
        public void GoToUserInfo()
        {
            SetLoadingMessage();

            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    var order = PluginContext.Operations.GetOrderById(_orderId);

                    // Replaces the default loading message, which was set before the task started,
                    // with a more specific one.
                    SetLoadingMessage(CultureHelper.GetCultureString("string_request_information_about_guest"));
                    if (!string.IsNullOrWhiteSpace(Phone))
                    {
                        var userInfoResponce = PluginContext.UserClient.GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, Phone));
                        if (userInfoResponce.Data == null || userInfoResponce.Data.Status != Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Ok)
                        {
                            PluginContext.Operations.AddErrorMessage(string.Format(CultureHelper.GetCultureString("string_failed_get_user_phone_number_info"), Phone));
                            // Returning still runs the finally block, so the loading message is
                            // cleared. No view is opened and the order is left unchanged.
                            return;
                        }

                        // Only the phone lookup passes the configured SMS verification flag to
                        // CheckinData.Parse; the card lookup passes false.
                        var checkinData = CheckinData.Parse(userInfoResponce.Data, PluginContext.Config.IsEnabledPhoneCheckinSmsVerefication);
                        order.SetCheckinData(checkinData);
                    }
                    else if (!string.IsNullOrWhiteSpace(CardNumber))
                    {
                        var userInfoResponce = PluginContext.UserClient.GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.CardNumber, CardNumber));
                        if (userInfoResponce.Data == null || userInfoResponce.Data.Status != Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Ok)
                        {
                            PluginContext.Operations.AddErrorMessage(string.Format(CultureHelper.GetCultureString("string_failed_get_user_card_number_info"), CardNumber));
                            return;
                        }

                        var checkinData = CheckinData.Parse(userInfoResponce.Data, false);
                        order.SetCheckinData(checkinData);
                    }
                    else
                    {
                        // Reached when both Phone and CardNumber are blank.
                        PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_you_must_enter_phone_or_card_number"));
                        return;
                    }

                    SetLoadingMessage(CultureHelper.GetCultureString("string_opening_information_about_guest"));
                    PluginContext.ViewSession.ShowView(() => OrderGuestInfoView.Generator(_orderId, _viewManager, _onError));
                }
                catch (Exception exception)
                {
                    Log.Error(exception, exception.Message);
                    // The error message names the phone if one is set, otherwise the card number.
                    PluginContext.Operations.AddErrorMessage(string.Format(CultureHelper.GetCultureString("string_failed_to_get_information_about_user_number"), string.IsNullOrWhiteSpace(Phone) ? CardNumber : Phone));
                }
                finally
                {
                    ClearLoadingMessage();
                }
            });

        }
        /// <summary>
        /// Handles a scanned value for this order on a background task. The order is fetched by id
        /// at scan time, and os is passed as null. Exceptions are only logged, and the finally
        /// block clears the loading message in every case.
        /// </summary>
        public void OnBarcodeScanned(string value)
        {
            SetLoadingMessage();
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    BarcodeScannedHelper.OnBarcodeScanned(value, PluginContext.Operations.GetOrderById(_orderId), os: null, _viewManager);
                }
                catch (Exception exception)
                {
                    Log.Error(exception
                        , "Попытка обработать отсканированное значение завершилось ошибкой: {ErrorMessage}", exception.Message);
                    return;
                }
                finally
                {
                    ClearLoadingMessage();
                }
            });
        }
    }
}
