/*
 * Binds the guest-info screen of an order to an OrderGuestInfoModel: scalar, visibility and
 * collection properties forward to the model, and commands forward to its methods. Getters fall
 * back to defaults when no model is attached, such as Hidden for visibilities and a localized
 * title for the promocode. Section selection commands take their enabled state from the visibility
 * properties. History paging commands use the model's HasNext and HasPrevious flags.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Models;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Models;

namespace SailPlayPlugin.App.Wpf.ViewModels
{
    public class OrderGuestInfoViewModel : BaseViewModel
    {
        public OrderGuestInfoModel Model => base.Model as OrderGuestInfoModel;
        /// <summary>
        /// Guid.Empty is returned when no model is attached.
        /// </summary>
        public Guid OrderId => Model?.OrderId ?? Guid.Empty;
        public string Phone
        {
            get => Model?.Phone;
            set => Model.Phone = value;
        }
        public string Name
        {
            get => Model?.Name;
            set => Model.Name = value;
        }
        public string Tags
        {
            get => Model?.Tags;
            set => Model.Tags = value;
        }
        public string Promocode
        {
            get => Model?.Promocode;
            set => Model.Promocode = value;
        }
        public int Points
        {
            get => Model?.Points ?? default;
            set => Model.Points = value;
        }
        public int Balance
        {
            get => Model?.Balance ?? default;
            set => Model.Balance = value;
        }
        public bool IsPointsActivated
        {
            get => Model?.IsPointsActivated ?? default;
            set => Model.IsPointsActivated = value;
        }
        public bool IsPromocodeActivated
        {
            get => Model?.IsPromocodeActivated ?? default;
            set => Model.IsPromocodeActivated = value;
        }
        public Visibility EnabledBonusWriteOff
        {
            // The fallback is Hidden rather than Collapsed, so without a model the bonus write-off
            // area still keeps its layout space.
            get => Model?.EnabledBonusWriteOff ?? Visibility.Hidden;
            set => Model.EnabledBonusWriteOff = value;
        }
        public Visibility GuestInfoVisibility
        {
            get => Model?.GuestInfoVisibility ?? Visibility.Hidden;
            set => Model.GuestInfoVisibility = value;
        }
        public Visibility OrdersHistoryVisibility
        {
            get => Model?.OrdersHistoryVisibility ?? Visibility.Hidden;
            set => Model.OrdersHistoryVisibility = value;
        }
        public Visibility PointsHistoryVisibility
        {
            get => Model?.PointsHistoryVisibility ?? Visibility.Hidden;
            set => Model.PointsHistoryVisibility = value;
        }
        public Visibility PrivilegeVisibility
        {
            get => Model?.PrivilegeVisibility ?? Visibility.Hidden;
            set => Model.PrivilegeVisibility = value;
        }
        public PromocodeHelper.PromocodeStatus PromocodeStatus
        {
            get => Model?.PromocodeStatus ?? PromocodeHelper.PromocodeStatus.Default;
            set => Model.PromocodeStatus = value;
        }
        public string PromocodeTitle
        {
            // When there is no model or the model's title is null, the localized resource
            // string_promocode is shown instead.
            get => Model?.PromocodeTitle ?? CultureHelper.GetCultureString("string_promocode");
            set => Model.PromocodeTitle = value;
        }
        /// <summary>
        /// A null collection is treated the same as one with zero items, so both report empty.
        /// </summary>
        public bool IsFavoriteProductCollectionEmpty => FavoriteProductCollection == null || FavoriteProductCollection.Count <= 0;
        public bool IsBonusProductCollectionEmpty => BonusProductCollection == null || BonusProductCollection.Count <= 0;
        public bool IsRecommendationProductCollectionEmpty => RecommendationProductCollection == null || RecommendationProductCollection.Count <= 0;
        public bool IsPersonalActionCollectionEmpty => PersonalActionCollection == null || PersonalActionCollection.Count <= 0;

        public ObservableCollection<Product> FavoriteProductCollection
        {
            get => Model?.FavoriteProductCollection;
            set => Model.FavoriteProductCollection = value;
        }
        public ObservableCollection<Product> BonusProductCollection
        {
            get => Model?.BonusProductCollection;
            set => Model.BonusProductCollection = value;
        }
        public ObservableCollection<Product> RecommendationProductCollection
        {
            get => Model?.RecommendationProductCollection;
            set => Model.RecommendationProductCollection = value;
        }
        public ObservableCollection<MarketingAction> PersonalActionCollection
        {
            get => Model?.PersonalActionCollection;
            set => Model.PersonalActionCollection = value;
        }
        /// <summary>
        /// These history views and indexes are read-only here; the model owns paging over the
        /// histories.
        /// </summary>
        public ObservableCollection<OrderHistory> OrdersHistoryView => Model?.OrdersHistoryView;
        public ObservableCollection<PointsHistory> PointsHistoryView => Model?.PointsHistoryView;
        public ObservableCollection<PrivilegeItem> PrivilegeItemCollection => Model?.PrivilegeItemCollection;
        public ObservableCollection<SubscriptionItem> SubscriptionItemCollection => Model?.SubscriptionItemCollection;
        public int OrdersHistoryIndexView => Model?.OrdersHistoryIndexView ?? default;
        public int PointsHistoryIndexView => Model?.PointsHistoryIndexView ?? default;

        /// <summary>
        /// Unlike the other commands, this one reads Model without a null check, so a model must be
        /// attached whenever the binding reads the property. The string parameter goes to both
        /// AddProduct and CanAddProduct.
        /// </summary>
        public RelayCommand<string> AddProductCommand =>
            new RelayCommand<string>(Model.AddProduct, Model.CanAddProduct);

        /// <summary>
        /// Every command property returns a new RelayCommand on each read, so its can-execute
        /// delegate is re-created rather than cached.
        /// </summary>
        public RelayCommand BackCommand =>
            new RelayCommand(_ => { Model?.GoToBack(); });

        public RelayCommand ToOrderCommand =>
            new RelayCommand(_ => { Model?.ToOrder(); });

        public RelayCommand PointsKeyboardCommand =>
            new RelayCommand(_ => { Model?.ShowPointsKeyboard(); });

        public RelayCommand PromocodeKeyboardCommand =>
            new RelayCommand(_ => { Model?.ShowPromocodeKeyboard(); });

        public RelayCommand PointsActivateCommand =>
            new RelayCommand(_ => { Model?.PointsActivate(); });

        /// <summary>
        /// ClearPoints and RemovePromocode have no Command suffix but are bound the same way as the
        /// other commands.
        /// </summary>
        public RelayCommand ClearPoints => new RelayCommand(_ => { Model?.ClearPoints(); });

        public RelayCommand PromocodeActivateCommand =>
            new RelayCommand(_ => { Model?.PromocodeActivate(); });

        public RelayCommand RemovePromocode => new RelayCommand(_ => { Model?.RemovePromocode(); });

        /// <summary>
        /// Disabled while the guest-info section is visible, so the section already shown cannot be
        /// selected again. The orders, points and privilege select commands below follow the same
        /// rule with their own visibility.
        /// </summary>
        public RelayCommand GuestInfoSelectCommand =>
            new RelayCommand(_ => { Model?.GuestInfoSelect(); }, _ => GuestInfoVisibility != Visibility.Visible);

        /// <summary>
        /// Up is enabled only while the model reports a next orders-history page, and Down only
        /// while it reports a previous one. Both are disabled when no model is attached.
        /// </summary>
        public RelayCommand UpOrdersHistoryIndexViewCommand =>
            new RelayCommand(_ => { Model?.UpOrdersHistoryIndexView(); },
                _ => Model?.HasNextOrdersHistoryView ?? false);

        public RelayCommand DownOrdersHistoryIndexViewCommand =>
            new RelayCommand(_ => { Model?.DownOrdersHistoryIndexView(); },
                _ => Model?.HasPreviousOrdersHistoryView ?? false);

        public RelayCommand OrdersHistorySelectCommand =>
            new RelayCommand(_ => { Model?.OrdersHistorySelect(); },
                _ => OrdersHistoryVisibility != Visibility.Visible);

        /// <summary>
        /// Points-history paging works the same way with its own flags and index.
        /// </summary>
        public RelayCommand UpPointsHistoryIndexViewCommand =>
            new RelayCommand(_ => { Model?.UpPointsHistoryIndexView(); },
                _ => Model?.HasNextPointsHistoryView ?? false);

        public RelayCommand DownPointsHistoryIndexViewCommand =>
            new RelayCommand(_ => { Model?.DownPointsHistoryIndexView(); },
                _ => Model?.HasPreviousPointsHistoryView ?? false);

        public RelayCommand PointsHistorySelectCommand =>
            new RelayCommand(_ => { Model?.PointsHistorySelect(); },
                _ => PointsHistoryVisibility != Visibility.Visible);
        public RelayCommand PrivilegeSelectCommand =>
            new RelayCommand(_ => { Model?.PrivilegeSelect(); },
                _ => PrivilegeVisibility != Visibility.Visible);

        public OrderGuestInfoViewModel()
        {
            // Keeps a model already assigned and creates a new one only when none exists.
            base.Model = base.Model ?? new OrderGuestInfoModel();
        }
    }
}
