/*
 * Registers a guest by phone number, with or without a card number, after an SMS code check, and
 * then attaches that guest to an order. Bound properties hold the typed phone, SMS code and card
 * number, and the on-screen keyboard methods fill them in. SendSmsCode starts the SMS helper,
 * whose callback writes into NumberSecondsBeforeSending, and that setter rewrites the resend
 * button text. CanRegistration requires a valid phone and a code accepted by the helper.
 * Registration then runs RegisterGuest on a worker thread, which looks the phone up, chooses
 * create, create-with-card, card-merge or reject, and on success writes check-in data to the order
 * and opens the guest profile view.
 */
using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.Params;
using RestSharp;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Extensions.Order;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Models;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Views;
using SailPlayPlugin.App.Validators;

namespace SailPlayPlugin.App.Wpf.Models
{
    internal class GuestRegistrationModel : BaseModel
    {
        /// <summary>
        /// Expression-bodied, so the culture string is looked up again on each read rather than
        /// cached at type load.
        /// </summary>
        private static string SendSmsButtonDefaultText => CultureHelper.GetCultureString("string_send_sms_code");

        /// <summary>
        /// A null value means no order: GoToBack then closes the window, and RegisterGuest reports
        /// an error instead of attaching the guest.
        /// </summary>
        public readonly Guid? _orderId;
        private readonly IViewManager _viewManager;
        private readonly Action<Exception> _onError;
        /// <summary>
        /// Owns the SMS send, code check and countdown; it is created once in the constructor and
        /// released in Dispose.
        /// </summary>
        private readonly SailPlaySmsHelper _smsHelper;

        private int _numberSecondsBeforeSending;
        private string _phone;
        private string _code;
        private string _cardNumber;
        private string _resendButtonText;
        #region Data

        /// <summary>
        /// Any positive value shows the countdown, for example 30 formats "string_seconds" with 30,
        /// while zero or below restores the default send text; the helper's callback drives this
        /// value while a countdown runs.
        /// </summary>
        public int NumberSecondsBeforeSending
        {
            get => _numberSecondsBeforeSending;
            set
            {
                _numberSecondsBeforeSending = value;
                if (_numberSecondsBeforeSending > 0)
                {
                    ResendButtonText = string.Format(CultureHelper.GetCultureString("string_seconds"), _numberSecondsBeforeSending);
                }
                else
                {
                    ResendButtonText = SendSmsButtonDefaultText;
                }
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// A new phone makes any earlier code meaningless, so setting it resets the countdown to
        /// zero, which also restores the button text, and clears Code.
        /// </summary>
        public string Phone
        {
            get => _phone;
            set
            {
                _phone = value;
                NumberSecondsBeforeSending = 0;
                Code = string.Empty;
                OnPropertyChanged();
            }
        }
        public string Code
        {
            get => _code;
            set
            {
                _code = value;
                OnPropertyChanged();
            }
        }
        public string CardNumber
        {
            get => _cardNumber;
            set
            {
                _cardNumber = value;
                OnPropertyChanged();
            }
        }
        public string ResendButtonText
        {
            get => _resendButtonText;
            set
            {
                _resendButtonText = value;
                OnPropertyChanged();
            }
        }

        #endregion

        public GuestRegistrationModel() { }
        /// <summary>
        /// Fields are set directly to empty strings, but NumberSecondsBeforeSending and
        /// ResendButtonText go through their setters so the bindings are notified.
        /// </summary>
        public GuestRegistrationModel(Guid? orderId, IViewManager viewManager, Action<Exception> onError)
        {
            if (viewManager == null)
                PluginContext.ViewSession.ShowView(() => ActionSelectorView.Generator(orderId.Value, viewManager, onError));
            
            _orderId = orderId;
            _viewManager = viewManager;
            _onError = onError;

            NumberSecondsBeforeSending = 0;
            _phone = string.Empty;
            _code = string.Empty;
            _cardNumber = string.Empty;
            ResendButtonText = SendSmsButtonDefaultText;
            // Every value the helper passes to this callback goes through the
            // NumberSecondsBeforeSending setter, so the button text follows the countdown.
            _smsHelper = new SailPlaySmsHelper(secondsLeft => NumberSecondsBeforeSending = secondsLeft);
        }

        /// <summary>
        /// The callback receives an OperationCanceledException so the caller learns the dialog was
        /// dismissed; the finally block closes the view session even if that callback throws.
        /// </summary>
        public void ClosePopUp()
        {
            try
            {
                _onError?.Invoke(new OperationCanceledException());
            }
            finally
            {
                PluginContext.ViewSession.Close();
            }
        }

        public void ShowPhoneKeyboard()
        {
            try
            {
                // Plus signs are stripped from the current value before it is handed to the
                // keyboard as the starting text. Assigning through Phone also resets the code and
                // countdown.
                Phone = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window, CultureHelper.GetCultureString("string_enter_phone_number_title"), Phone.Replace("+", ""), 12);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }
        public void ShowSmsCodeKeyboard()
        {
            try
            {
                Code = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window, CultureHelper.GetCultureString("string_enter_code_from_sms"), Code, 4);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }
        public void ShowCardNumberKeyboard()
        {
            try
            {
                CardNumber = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window, CultureHelper.GetCultureString("string_enter_card_number_title"), CardNumber, 10);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }
        public void ClearingInput()
        {
            Phone = string.Empty;
        }
        /// <summary>
        /// With no order there is no action selector to return to, so the window itself is closed.
        /// </summary>
        public void GoToBack()
        {
            if (!_orderId.HasValue)
                ViewModel.Window.Close();
            else
                PluginContext.ViewSession.ShowView(() => ActionSelectorView.Generator(_orderId.Value, _viewManager, _onError));
        }
        /// <summary>
        /// The loading message is set at once on the calling thread. The slow server calls then run
        /// on the thread pool, and RegisterGuest clears the message in its finally block.
        /// </summary>
        public void Registration()
        {
            SetLoadingMessage();
            Task.Run(RegisterGuest);
        }
        /// <summary>
        /// The null-conditional call compared with true yields false when the helper is null, and
        /// any validator or helper exception also counts as not ready.
        /// </summary>
        public bool CanRegistration()
        {
            try
            {
                return (new PhoneValidator().Validate(Phone).IsValid && _smsHelper?.SmsCodeCheck(_code) == true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Sends to the phone currently stored, so a phone change after sending clears the code and
        /// needs a new send.
        /// </summary>
        public void SendSmsCode()
        {
            try
            {
                _smsHelper.SendAndGetSmsCode(_phone);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Releases the SMS helper only on an explicit dispose, then lets the base class finish.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _smsHelper?.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Each failure path posts a message through Operations and returns early, and the finally
        /// block clears the loading message on every path, including exceptions.
        /// </summary>
        private void RegisterGuest()
        {
            try
            {
                SetLoadingMessage(CultureHelper.GetCultureString("string_checking_existing_guests"));

                // The phone lookup decides the branch: a reply whose status is Ok means the guest
                // already exists.
                var response = PluginContext.UserClient.GetUserInfo(
                    new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, _phone));

                // A null reply and an unsuccessful HTTP response both stop with the same
                // failed-to-create message.
                if (response == null)
                {
                    PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_failed_to_create_guest_account"));
                    return;
                }

                if (!response.IsSuccessful)
                {
                    PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_failed_to_create_guest_account"));
                    return;
                }

                var userInfo = response.Data;

                // The two flags select one of four branches; for example, an unknown phone plus a
                // card number that fails validation leads to a plain phone registration.
                var isCreatedUser = userInfo?.Status == ResponceStatus.Ok;
                // A card number counts as missing whenever it fails validation, so an empty or
                // malformed entry is treated the same as no card.
                var isCardNumberMissing = new CardNumberValidator().Validate(CardNumber).IsValid is false;

                // Данный этап выполняется если отсутствует пользователь и не передается номер карты
                if (isCreatedUser is false && isCardNumberMissing)
                {
                    SetLoadingMessage(CultureHelper.GetCultureString("string_create_guest_by_phone_number"));

                    // Only the Status of the returned data is checked here; a null Data also fails
                    // through the null-conditional comparison.
                    userInfo = PluginContext.UserClient.CreateUser(
                        new Dictionary<UserIdParam, object>
                        {
                            {UserIdParam.Phone, _phone }
                        }).Data;

                    if (userInfo?.Status != ResponceStatus.Ok)
                    {
                        PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_failed_to_create_guest_account"));
                        return;
                    }

                    PluginContext.Operations.AddNotificationMessage(CultureHelper.GetCultureString("string_guest_registered_successfully"));
                }
                // Данный этап выполняется если отсутствует пользователь и передается номер карты
                else if (isCreatedUser is false && isCardNumberMissing is false)
                {
                    SetLoadingMessage(CultureHelper.GetCultureString("string_creating_guest_by_phone_number_with_attached_card"));

                    userInfo = PluginContext.UserClient.CreateUser(
                        new Dictionary<UserIdParam, object>
                        {
                            {UserIdParam.Phone, _phone },
                            {UserIdParam.CardNumber, _cardNumber },
                        }).Data;

                    if (userInfo?.Status == ResponceStatus.Ok)
                        PluginContext.Operations.AddNotificationMessage(CultureHelper.GetCultureString("string_guest_registered_successfully"));
                    else
                    {
                        PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_account_has_not_been_created"));
                        return;
                    }
                }
                // Данный этап выполняется если имеется пользователь и передается номер новой карты
                else if (isCreatedUser && isCardNumberMissing is false)
                {
                    SetLoadingMessage(CultureHelper.GetCultureString("string_linking_new_card_to_guest"));

                    // Данный этап необходим для создания карты
                    var createForCardResponce = PluginContext.UserClient.CreateUser(
                        new Dictionary<UserIdParam, object>
                        {
                            {UserIdParam.CardNumber, _cardNumber }
                        });

                    // Необходим для связывания карты с пользоватлем
                    if (createForCardResponce.Data?.Status != ResponceStatus.Ok)
                    {
                        PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_account_has_not_been_created"));
                        return;
                    }

                    // Связывание карты и пользователя
                    userInfo = PluginContext.UserClient.MergeUsers(
                        new KeyValuePair<FromUserParam, object>(FromUserParam.CardNumber, _cardNumber),
                        new KeyValuePair<ToUserParam, object>(ToUserParam.Phone, _phone))
                        .Data;

                    if (userInfo?.Status != ResponceStatus.Ok)
                    {
                        PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_failed_to_register_new_guest_card"));
                        return;
                    }

                    PluginContext.Operations.AddNotificationMessage(CultureHelper.GetCultureString("string_new_card_registered"));
                }
                else
                {
                    // An existing guest with no valid card has nothing to create or link, so the
                    // phone is reported as taken and logged.
                    var errorMessage = CultureHelper.GetCultureString("string_unable_to_create_an_account_because_number_is_already_taken");
                    Log.Error("Unable to create an account for {Phone} because the number is already taken.", _phone);
                    PluginContext.Operations.AddErrorMessage(string.Format(errorMessage, _phone));
                    return;
                }

                // Необходим для скачивания профиля пользователя и рендера окна
                if (_orderId != null)
                {
                    SetLoadingMessage(CultureHelper.GetCultureString("string_adding_guest_to_order"));

                    // Reached only after one of the three success branches, so userInfo holds the
                    // created or merged account when it is parsed into check-in data.
                    var order = PluginContext.Operations.GetOrderById(_orderId.Value);
                    order.SetCheckinData(CheckinData.Parse(userInfo, false));

                    PluginContext.ViewSession.ShowView(() => GuestProfileView.Generator(_phone, _orderId.Value, _viewManager, _onError));
                }
                else
                {
                    // Without an order the account may already exist on the server, yet an error
                    // message is still shown and no view is opened.
                    PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_account_has_not_been_created"));
                    Log.Error("The account has not been created. Order ID is empty.");
                }
            }
            catch (Exception ex)
            {
                // Any exception from the client calls or the order update is logged and shown as a
                // generic account-not-created error.
                Log.Error(ex, ex.Message);
                PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_account_has_not_been_created"));
            }
            finally
            {
                // Runs on every return path above, so the loading message never stays on screen
                // after the worker finishes.
                ClearLoadingMessage();
            }
        }
    }
}
