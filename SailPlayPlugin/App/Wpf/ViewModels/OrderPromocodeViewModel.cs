/*
 * Binds the promocode pop-up to an OrderPromocodeModel, passing through the code, the applied
 * state and the button text, and forwarding commands to the model.
 */
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Models;

namespace SailPlayPlugin.App.Wpf.ViewModels
{
    class OrderPromocodeViewModel : BaseViewModel
    {
        public new OrderPromocodeModel Model => base.Model as OrderPromocodeModel;

        public string Promocode
        {
            get => Model?.Promocode;
            set => Model.Promocode = value;
        }
        public bool IsPromoCodeApplied
        {
            get => Model?.IsPromoCodeApplied ?? default;
            set => Model.IsPromoCodeApplied = value;
        }
        public string PromocodeButtonText
        {
            get => Model?.PromocodeButtonText;
            set => Model.PromocodeButtonText = value;
        }

        /// <summary>
        /// Clearing and applying are enabled only while promocode text is present. Null or an empty
        /// string disables both, while whitespace alone still enables them.
        /// </summary>
        public RelayCommand ClearingInputCommand =>
            new RelayCommand(obj => { Model?.ClearingInput(); }, obj => !string.IsNullOrEmpty(Promocode));
        public RelayCommand ApplyPromocodeCommand =>
            new RelayCommand(obj => { Model?.ApplyPromocode(); }, obj => !string.IsNullOrEmpty(Promocode));
        public RelayCommand ShowPromocodeKeyboardCommand =>
            new RelayCommand(obj => { Model?.ShowPromocodeKeyboard(); });
        public RelayCommand BackCommand =>
            new RelayCommand(obj => { Model?.GoToBackPopUp(); });
        public RelayCommand ToOrderCommand =>
            new RelayCommand(obj => { Model?.ToOrder(); });

        public OrderPromocodeViewModel()
        {
            // An existing model is kept; a new one is created only when none is set.
            base.Model = base.Model ?? new OrderPromocodeModel();
        }
    }
}
