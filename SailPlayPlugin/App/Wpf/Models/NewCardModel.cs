/*
 * Issues a new card to an existing guest found by phone, after an SMS code check. It shares the
 * bound phone, code and card fields, the keyboard methods and the SMS countdown with the guest
 * registration model. CanNewCardRegistration requires a valid SMS code, phone and card number
 * together. NewCardRegistration runs RegisterNewCard on a worker thread: it checks that the guest
 * exists, creates an account for the card alone, merges it into the phone account, refreshes the
 * guest for the order, and opens either the order guest view or the guest profile view.
 */
using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.Params;
using Resto.Front.Api.Data.Orders;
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
    internal class NewCardModel : BaseModel
    {
        private static string SendSmsButtonDefaultText => CultureHelper.GetCultureString("string_send_sms_code");

        /// <summary>
        /// A null value means no order: GoToBack closes the window, and RegisterNewCard skips the
        /// check-in update.
        /// </summary>
        public readonly Guid? _orderId;
        private readonly IViewManager _viewManager;
        private readonly Action<Exception> _onError;
        private readonly SailPlaySmsHelper _smsHelper;

        private int _numberSecondsBeforeSending;
        private string _phone;
        private string _code;
        private string _cardNumber;
        private string _resendButtonText;
        #region Data

        /// <summary>
        /// Positive values show the countdown text, for example 15 formats "string_seconds" with
        /// 15, and zero or below restores the default send text.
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
        /// Changing the phone clears the code and countdown, because a code sent to the old number
        /// no longer applies.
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

        public NewCardModel() { }
        public NewCardModel(Guid? orderId, IViewManager viewManager, Action<Exception> onError)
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
            // Each countdown value the helper reports lands in NumberSecondsBeforeSending, which
            // rewrites ResendButtonText.
            _smsHelper = new SailPlaySmsHelper(secondsLeft => NumberSecondsBeforeSending = secondsLeft);
        }

        /// <summary>
        /// Signals cancellation to the caller through the error callback, and always closes the
        /// view session afterwards.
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
                // Plus signs are removed before the current phone is passed to the keyboard as its
                // starting text.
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
        public void GoToBack()
        {
            if (!_orderId.HasValue)
                ViewModel.Window.Close();
            else
                PluginContext.ViewSession.ShowView(() => ActionSelectorView.Generator(_orderId.Value, _viewManager, _onError));
        }
        /// <summary>
        /// The loading message appears before the worker starts; RegisterNewCard clears it in its
        /// finally block.
        /// </summary>
        public void NewCardRegistration()
        {
            SetLoadingMessage();
            Task.Run(RegisterNewCard);
        }
        /// <summary>
        /// All three checks must pass: the helper accepts the code, and both the phone and the card
        /// number are valid. A null helper or any exception yields false.
        /// </summary>
        public bool CanNewCardRegistration()
        {
            try
            {
                return _smsHelper?.SmsCodeCheck(_code) == true 
                    && new PhoneValidator().Validate(Phone).IsValid 
                    && new CardNumberValidator().Validate(CardNumber).IsValid;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return false;
            }
        }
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

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _smsHelper?.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Unlike guest registration, a phone with no account is an error here, because a card can
        /// only be linked to an existing guest.
        /// </summary>
        private void RegisterNewCard()
        {
            try
            {
                SetLoadingMessage(CultureHelper.GetCultureString("string_checking_existing_guests"));

                var response = PluginContext.UserClient.GetUserInfo(
                    new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, _phone));

                if (response == null)
                {
                    PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_failed_to_register_new_guest_card"));
                    return;
                }

                if (!response.IsSuccessful)
                {
                    PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_failed_to_register_new_guest_card"));
                    return;
                }

                var userInfo = response.Data;

                // A reply without Ok status is reported as no account found for the typed phone.
                if (userInfo?.Status != ResponceStatus.Ok)
                {
                    PluginContext.Operations.AddErrorMessage(string.Format(CultureHelper.GetCultureString("string_account_not_found_for_number"), _phone));
                    return;
                }

                SetLoadingMessage(CultureHelper.GetCultureString("string_card_issuance"));

                // Данный этап необходим для создания карты
                var createForCardResponce = PluginContext.UserClient.CreateUser(
                    new Dictionary<UserIdParam, object>
                    {
                        {UserIdParam.CardNumber, _cardNumber }
                    });

                // Необходим для связывания карты с пользоватлем
                if (createForCardResponce.Data?.Status != ResponceStatus.Ok)
                {
                    // A failed card-only account is reported as the card number already being
                    // taken.
                    PluginContext.Operations.AddErrorMessage(string.Format(CultureHelper.GetCultureString("string_card_number_is_already_taken"), _cardNumber));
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

                // The card is now linked on the server, so later failures affect only the order
                // and view steps.
                PluginContext.Operations.AddNotificationMessage(CultureHelper.GetCultureString("string_new_card_registered"));

                // Необходим для скачивания профиля пользователя и рендера окна
                if (_orderId != null)
                {
                    var order = PluginContext.Operations.GetOrderById(_orderId.Value);
                    // The guest is fetched again after the merge, and this fresh userInfo is what
                    // the order's check-in data and the name check below use.
                    userInfo = PluginContext.UserClient.GetUserInfo(
                        new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, _phone)).Data;

                    if (userInfo?.Status != ResponceStatus.Ok)
                    {
                        PluginContext.Operations.AddErrorMessage(string.Format(CultureHelper.GetCultureString("string_failed_to_get_information_about_user_number"), _phone));
                        return;
                    }

                    order.SetCheckinData(CheckinData.Parse(userInfo, false));
                }

                // Short-circuiting means the names are read only when an order exists. The order
                // view opens only when first, last and middle names are all present; otherwise the
                // profile view opens, which may receive a null order id.
                if (_orderId != null
                    && !string.IsNullOrWhiteSpace(userInfo.FirstName)
                    && !string.IsNullOrWhiteSpace(userInfo.LastName)
                    && !string.IsNullOrWhiteSpace(userInfo.MiddleName))
                    PluginContext.ViewSession.ShowView(() => OrderGuestInfoView.Generator(_orderId.Value, _viewManager, _onError));
                else
                    PluginContext.ViewSession.ShowView(() => GuestProfileView.Generator(_phone, _orderId, _viewManager, _onError));
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                // The exception text is formatted into the message shown to the user, and the full
                // exception is logged.
                PluginContext.Operations.AddErrorMessage(string.Format(CultureHelper.GetCultureString("string_failed_to_issue_new_card"), ex.Message));
            }
            finally
            {
                // Clears the loading message on success, on early returns and after exceptions
                // alike.
                ClearLoadingMessage();
            }
        }
    }
}
