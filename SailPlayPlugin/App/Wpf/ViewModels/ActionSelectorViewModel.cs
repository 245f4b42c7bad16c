/*
 * Exposes the action selector's model to WPF bindings and turns each selector button into a
 * command that forwards to one navigation method on that model. Model is the base model cast to
 * ActionSelectorModel, so it is null when the base holds no model or a different model type.
 */
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Models;

namespace SailPlayPlugin.App.Wpf.ViewModels
{
    public class ActionSelectorViewModel : BaseViewModel
    {
        public new ActionSelectorModel Model => base.Model as ActionSelectorModel;

        /// <summary>
        /// True also when Model itself is null, because the null-conditional read then yields null.
        /// </summary>
        public bool IsEmptyViewManager => Model?.ViewManager == null;

        public bool EnabledMtsPremium => PluginContext.Config.EnabledMtsPremium;

        /// <summary>
        /// Every read of a command property builds a new RelayCommand, and none of these commands
        /// has a can-execute predicate.
        /// </summary>
        public RelayCommand GuestRegistrationCommand => new RelayCommand(_ =>
        {
            Model.GoToRegistrationPopUp();
        });

        public RelayCommand NewCardCommand => new RelayCommand(_ =>
        {
            Model.GoToNewCardPopUp();
        });

        public RelayCommand CheckinCommand => new RelayCommand(_ =>
        {
            Model.GoToCheckInPopUp();
        });

        public RelayCommand PromocodeCommand => new RelayCommand(_ =>
        {
            Model.GoToPromocodePopUp();
        });

        public RelayCommand MtsBonusCommand => new RelayCommand(_ =>
        {
            Model.GoToMtsBonusPopUp();
        });

        public RelayCommand ToOrderCommand => new RelayCommand(_ =>
        {
            Model.ToOrder();
        });
    }
}
