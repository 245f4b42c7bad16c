/*
 * Binds the SMS code keyboard to a SmsKeyboardModel. The countdown, resend text, entered code and
 * window state pass through, and commands forward to the model.
 */
using System.Windows;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Models;

namespace SailPlayPlugin.App.Wpf.ViewModels
{
    class SmsKeyboardViewModel : BaseViewModel
    {
        public SmsKeyboardModel Model => base.Model as SmsKeyboardModel;

        public int NumberSecondsBeforeSending
        {
            get => Model?.NumberSecondsBeforeSending ?? default;
            set => Model.NumberSecondsBeforeSending = value;
        }
        public string ResendButtonText
        {
            get => Model?.ResendButtonText;
            set => Model.ResendButtonText = value;
        }
        public string Code
        {
            get => Model?.Code;
            set => Model.Code = value;
        }
        public WindowState WindowState
        {
            get => Model?.WindowState ?? default;
            set => Model.WindowState = value;
        }

        /// <summary>
        /// Resending is allowed only when the countdown is zero. With no model the count reads 0,
        /// so the button is enabled but does nothing.
        /// </summary>
        public RelayCommand SendCodeButtonCommand =>
            new RelayCommand(_ => { Model?.SendSmsCode(); }, _ => NumberSecondsBeforeSending == 0);
        public RelayCommand ShowSmsCodeKeyboardCommand =>
            new RelayCommand(_ => { Model?.ShowSmsCodeKeyboard(); });
        public RelayCommand CancelCommand =>
            new RelayCommand(_ => { Model?.Cancel(); });
        /// <summary>
        /// OK depends on the model's CanOk and stays disabled when no model is attached.
        /// </summary>
        public RelayCommand OkCommand =>
            new RelayCommand(_ => { Model?.Ok(); }, _ => Model?.CanOk() ?? default);

        public SmsKeyboardViewModel()
        {
            base.Model = base.Model ?? new SmsKeyboardModel();
        }
    }
}
