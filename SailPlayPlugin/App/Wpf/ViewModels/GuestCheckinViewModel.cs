/*
 * Exposes a GuestCheckinModel to the check-in view: properties pass through to the model, and each
 * command forwards to a model method. Getters tolerate a missing model, but setters dereference it
 * directly.
 */
using SailPlayPlugin.App.Validators;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Models;

namespace SailPlayPlugin.App.Wpf.ViewModels
{
    class GuestCheckinViewModel : BaseViewModel
    {
        public GuestCheckinModel Model => base.Model as GuestCheckinModel;

        public string Phone
        {
            get => Model?.Phone;
            set => Model.Phone = value;
        }
        public string CardNumber
        {
            get => Model?.CardNumber;
            set => Model.CardNumber = value;
        }
        public bool IsPhoneEnabled
        {
            get => Model?.IsPhoneEnabled ?? default;
            set => Model.IsPhoneEnabled = value;
        }
        public bool IsCardNumberEnabled
        {
            get => Model?.IsCardNumberEnabled ?? default;
            set => Model.IsCardNumberEnabled = value;
        }

        /// <summary>
        /// Each command property builds a new RelayCommand every time it is read.
        /// </summary>
        public RelayCommand ShowPhoneKeyboardCommand =>
            new RelayCommand(_ => { Model?.ShowPhoneKeyboard(); });
        public RelayCommand ShowCardNumberKeyboardCommand =>
            new RelayCommand(_ => { Model?.ShowCardNumberKeyboard(); });
        public RelayCommand ClosePopUpCommand =>
            new RelayCommand(_ => { Model?.ClosePopUp(); });
        public RelayCommand ClearingInputCommand =>
            new RelayCommand(_ => { Model?.ClearingInputs(); });
        public RelayCommand GoToBackPopUpCommand =>
            new RelayCommand(_ => { Model?.GoToBackPopUp(); });
        /// <summary>
        /// Enabled when the phone passes PhoneValidator or any non-blank card number is entered.
        /// For example, an empty phone with card number 1234 still enables it.
        /// </summary>
        public RelayCommand GoToUserInfoCommand =>
            new RelayCommand(_ => { Model?.GoToUserInfo(); }, _ => new PhoneValidator().Validate(Phone).IsValid || !string.IsNullOrWhiteSpace(CardNumber));

        public GuestCheckinViewModel()
        {
            // Keeps a model that is already set and creates a fresh one only when none exists.
            base.Model = base.Model ?? new GuestCheckinModel();
        }
    }
}
