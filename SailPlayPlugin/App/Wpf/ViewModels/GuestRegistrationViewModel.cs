/*
 * Binds the guest registration popup, with its phone, SMS code, card number and resend countdown,
 * to a GuestRegistrationModel. Each property passes reads and writes through to the model, and
 * each command forwards to one model method. The can-execute predicates gate the buttons: clearing
 * needs a non-empty phone, going back needs an order id on the model, registration defers to the
 * model, and sending a code needs the countdown at zero and a valid phone.
 */
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Models;
using SailPlayPlugin.App.Validators;

namespace SailPlayPlugin.App.Wpf.ViewModels
{
    // ReSharper disable once InheritdocConsiderUsage
    // ReSharper disable once HollowTypeName
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class GuestRegistrationViewModel : BaseViewModel
    {
        public new GuestRegistrationModel Model => base.Model as GuestRegistrationModel;

        public int NumberSecondsBeforeSending
        {
            // A missing model reads as 0, which SendCodeButtonCommand treats as a finished
            // countdown.
            get => Model?.NumberSecondsBeforeSending ?? 0;
            set => Model.NumberSecondsBeforeSending = value;
        }

        public string Phone
        {
            get => Model?.Phone;
            set => Model.Phone = value;
        }

        public string Code
        {
            get => Model?.Code;
            set => Model.Code = value;
        }

        public string CardNumber
        {
            get => Model?.CardNumber;
            set => Model.CardNumber = value;
        }

        public string ResendButtonText
        {
            get => Model?.ResendButtonText;
            set => Model.ResendButtonText = value;
        }
        
        public GuestRegistrationViewModel()
        {
            // Keeps a model set during base construction and creates a fresh
            // GuestRegistrationModel only when there is none.
            base.Model = base.Model ?? new GuestRegistrationModel();
        }

        public RelayCommand CloseCommand => new RelayCommand(_ =>
        {
            Model?.ClosePopUp();
        });

        public RelayCommand ShowPhoneKeyboardCommand => new RelayCommand(_ =>
        {
            Model?.ShowPhoneKeyboard();
        });

        public RelayCommand ShowSmsCodeKeyboardCommand => new RelayCommand(_ =>
        {
            Model?.ShowSmsCodeKeyboard();
        });

        public RelayCommand ShowCardNumberKeyboardCommand => new RelayCommand(_ =>
        {
            Model?.ShowCardNumberKeyboard();
        });

        public RelayCommand ClearingInputCommand => new RelayCommand(_ =>
        {
            Model?.ClearingInput();
        }, _ =>
        {
            return !string.IsNullOrEmpty(Phone);
        });

        public RelayCommand BackCommand => new RelayCommand(_ =>
        {
            Model?.GoToBack();
        }, _ =>
        {
            // Back is available only when the model carries an order id. A popup opened through
            // Generator with a null orderId cannot go back.
            return Model?._orderId != null;
        });

        public RelayCommand RegButtonCommand => new RelayCommand(_ =>
        {
            Model?.Registration();
        }, _ =>
        {
            // Stays disabled when no model is attached.
            return Model?.CanRegistration() ?? false;
        });

        public RelayCommand SendCodeButtonCommand => new RelayCommand(_ =>
        {
            Model?.SendSmsCode();
        }, _ =>
        {
            // With the countdown at 30, the button stays disabled whatever the phone holds. At 0,
            // a new PhoneValidator checks the current Phone on each evaluation.
            return this.NumberSecondsBeforeSending == 0 && new PhoneValidator().Validate(this.Phone).IsValid;
        });
    }
}
