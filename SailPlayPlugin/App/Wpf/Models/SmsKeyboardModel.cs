/*
 * Window model that confirms a guest phone with an SMS code. Sending goes through an SMS helper
 * that reports the seconds left until a resend is allowed. Each report updates the resend button:
 * it shows the countdown while the value is positive and the send caption at zero. The cashier
 * types a four-digit code, Ok has the helper check it and passes the result to the callback, and
 * the window closes on success or cancel. Disposing the model, which happens when the window
 * closes, also disposes the helper.
 */
using System;
using System.Windows;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Wpf.Base;
using Serilog;

namespace SailPlayPlugin.App.Wpf.Models
{
    /// <summary>
    /// Подтверждение телефона гостя кодом из смс
    /// </summary>
    internal class SmsKeyboardModel : BaseModel
    {
        /// <summary>
        /// A property rather than a cached field, so the caption is looked up in the current
        /// culture each time.
        /// </summary>
        private static string SendSmsButtonDefaultText => CultureHelper.GetCultureString("string_send_sms_code");

        private readonly string _phone;
        private readonly IViewManager _viewManager;
        private readonly Action<bool> _onValueChange;
        private readonly SailPlaySmsHelper _smsHelper;

        private int _numberSecondsBeforeSending;
        private string _resendButtonText;
        private string _code = string.Empty;
        private WindowState _windowState = WindowState.Normal;

        public int NumberSecondsBeforeSending
        {
            get => _numberSecondsBeforeSending;
            set
            {
                _numberSecondsBeforeSending = value;
                // With 30 seconds left, the countdown format string gets 30; at 0 or below, the
                // send caption is shown.
                ResendButtonText = _numberSecondsBeforeSending > 0
                    ? string.Format(CultureHelper.GetCultureString("string_seconds"), _numberSecondsBeforeSending)
                    : SendSmsButtonDefaultText;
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
        public string Code
        {
            get => _code;
            set
            {
                _code = value;
                OnPropertyChanged();
            }
        }
        public WindowState WindowState
        {
            get => _windowState;
            set
            {
                _windowState = value;
                OnPropertyChanged();
            }
        }

        public SmsKeyboardModel() { }

        public SmsKeyboardModel(string phone, IViewManager viewManager, Action<bool> onValueChange)
        {
            _phone = phone;
            _viewManager = viewManager;
            _onValueChange = onValueChange;

            // Setting zero through the property fills the button with the send caption before any
            // countdown starts.
            NumberSecondsBeforeSending = 0;
            // Each countdown report from the helper goes through the property, so the button text
            // follows it.
            _smsHelper = new SailPlaySmsHelper(secondsLeft => NumberSecondsBeforeSending = secondsLeft);
        }

        public void SendSmsCode()
        {
            try
            {
                _smsHelper.SendAndGetSmsCode(_phone);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }

        public void ShowSmsCodeKeyboard()
        {
            try
            {
                // Keyboard input is limited to 4 characters, the length CanOk requires.
                Code = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window, CultureHelper.GetCultureString("string_enter_code_from_sms"), Code, 4);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Three digits keep Ok disabled, and a null Code also gives false.
        /// </summary>
        public bool CanOk() => Code?.Length == 4;

        public void Ok()
        {
            // A missing helper counts as a wrong code. A wrong code reports false and leaves the
            // window open for another try.
            var isCorrect = _smsHelper?.SmsCodeCheck(Code) == true;
            _onValueChange?.Invoke(isCorrect);

            if (isCorrect)
                Close();
        }

        public void Cancel()
        {
            // Cancel reports false before closing, so the caller always gets an answer.
            _onValueChange?.Invoke(false);
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            // The helper is disposed before the base class clears change subscribers.
            if (disposing)
                _smsHelper?.Dispose();

            base.Dispose(disposing);
        }

        private void Close()
        {
            // Dispatcher.Invoke lets Ok and Cancel close the window from any thread.
            ViewModel.Window.Dispatcher.Invoke(() => ViewModel.Window.Close());
        }
    }
}
