/*
 * Backs the guest-information screen for one order. It loads the guest's check-in data, contact
 * details, tags, preference products, personal actions, privileges, subscriptions, and paged order
 * and points histories. It also lets the user apply a promocode, write off points, add suggested
 * products or go back. The constructor does the main load on a background task and then queues the
 * secondary loads as a chain of continuations, so properties are filled from worker threads and
 * announced through OnPropertyChanged. Points and promocode state are kept in step with the order
 * through the order extension methods. Four Visibility properties act as tabs: making one visible
 * collapses the other three.
 */
using Awesome.Iiko.SailPlayClients.ResponceContent;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Extensions.Order;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Models;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Views;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using static SailPlayPlugin.App.Extensions.OperationServiceExtensions;
using static SailPlayPlugin.App.Extensions.Order.OrderCalcDataExtensions;
using static SailPlayPlugin.App.Extensions.Order.OrderPointsDataExtensions;
using static SailPlayPlugin.App.Extensions.Order.OrderProductsExtensions;
using static SailPlayPlugin.App.Extensions.Order.OrderPromocodesDataExtensions;
using static SailPlayPlugin.App.Extensions.Order.OrderCheckinDataExtensions;
using static SailPlayPlugin.App.Helpers.PromocodeHelper;

namespace SailPlayPlugin.App.Wpf.Models
{
    public class OrderGuestInfoModel : BaseModel
    {
        #region Internal Fields

        /// <summary>
        /// Passed on to the keyboard helper, the barcode helper and the action selector view; it
        /// stays null when the parameterless constructor is used.
        /// </summary>
        private IViewManager _viewManager;

        /// <summary>
        /// Never invoked in this class; it is only handed to ActionSelectorView.Generator when
        /// going back, so the next view receives the same error callback.
        /// </summary>
        private Action<Exception> _onError;

        private Visibility _guestInfoVisibility;

        /// <summary>
        /// Zero-based page number into _ordersHistoryList, with seven entries per page.
        /// </summary>
        private int _ordersHistoryIndexView = 0;

        private Visibility _ordersHistoryVisibility;

        /// <summary>
        /// Full order history, of which OrdersHistoryView holds only the current seven-entry page.
        /// </summary>
        private List<OrderHistory> _ordersHistoryList;

        private ObservableCollection<OrderHistory> _ordersHistoryView;

        private int _pointsHistoryIndexView = 0;

        private Visibility _pointsHistoryVisibility;

        private List<PointsHistory> _pointsHistoryList;

        private ObservableCollection<PointsHistory> _pointsHistoryView;

        private Visibility _privilegeVisibility;

        private ObservableCollection<PrivilegeItem> _privilegeItemCollection;

        private ObservableCollection<SubscriptionItem> _subscriptionItemCollection;

        #endregion Internal Fields

        #region Private Fields

        private string _phone;

        private string _name;

        private string _tags;

        private int _points;

        /// <summary>
        /// Upper limit for points write-off on this order, read from the marketing calculation in
        /// LoadPointsMax; it stays 0 when bonus write-off is disabled in the config.
        /// </summary>
        private int _pointsMax;

        private int _balance;

        private bool _isPointsActivated;

        private bool _isPromocodeActivated;

        private Visibility _enabledBonusWriteOff;

        /// <summary>
        /// Set when a Promocode value containing a newline arrives, so that the next Promocode
        /// assignment goes through the after-scan branch instead of being stored as typed.
        /// </summary>
        private bool _clear;

        private string _promocode = string.Empty;

        private string _promocodeTitle;

        private PromocodeStatus _promocodeStatus;

        private ObservableCollection<Product> _favoriteProductCollection;

        private ObservableCollection<Product> _recommendationProductCollection;

        private ObservableCollection<Product> _bonusProductCollection;

        private ObservableCollection<MarketingAction> _personalActionCollection;

        #endregion Private Fields

        #region Public Properties
        /// <summary>
        /// Guest data read from the order when the screen opens; every secondary load reads from
        /// it, and the product and action loads skip their work while it is null.
        /// </summary>
        public CheckinData CheckinData { get; private set; }

        public PromocodeStatus PromocodeStatus
        {
            get { return _promocodeStatus; }
            set
            {
                _promocodeStatus = value;
                OnPropertyChanged(nameof(PromocodeStatus));
            }
        }

        public string PromocodeTitle
        {
            get { return _promocodeTitle; }
            set
            {
                _promocodeTitle = value;
                OnPropertyChanged(nameof(PromocodeTitle));
            }
        }

        public ObservableCollection<Product> FavoriteProductCollection
        {
            get { return _favoriteProductCollection; }
            set
            {
                // The incoming collection is padded or trimmed to exactly three items.
                // GetValidCollection always returns a new instance, so the reference check passes
                // on every assignment and both notifications are raised each time.
                var newCollection = GetValidFavoriteProductCollection(value);
                if (newCollection != _favoriteProductCollection)
                {
                    _favoriteProductCollection = newCollection;
                    OnPropertyChanged(nameof(FavoriteProductCollection));
                    // Also raised under the name IsFavoriteProductCollectionEmpty, so bindings on
                    // that name re-read after the list changes.
                    OnPropertyChanged("IsFavoriteProductCollectionEmpty");
                }
            }
        }

        public ObservableCollection<Product> RecommendationProductCollection
        {
            get { return _recommendationProductCollection; }
            set
            {
                var newCollection = GetValidRecommendationProductCollection(value);
                if (newCollection != _recommendationProductCollection)
                {
                    _recommendationProductCollection = newCollection;
                    OnPropertyChanged(nameof(RecommendationProductCollection));
                    OnPropertyChanged("IsRecommendationProductCollectionEmpty");
                }
            }
        }

        public ObservableCollection<Product> BonusProductCollection
        {
            get { return _bonusProductCollection; }
            set
            {
                // Uses the same three-item normalisation as the recommendation list, padding with
                // products whose Name is null.
                var newCollection = GetValidRecommendationProductCollection(value);
                if (newCollection != _bonusProductCollection)
                {
                    _bonusProductCollection = newCollection;
                    OnPropertyChanged(nameof(BonusProductCollection));
                    OnPropertyChanged("IsBonusProductCollectionEmpty");
                }
            }
        }

        public ObservableCollection<MarketingAction> PersonalActionCollection
        {
            get { return _personalActionCollection; }
            set
            {
                // Personal actions are padded or trimmed to three, padding with MarketingAction
                // items whose Description is null.
                var newCollection = GetValidPersonalActionCollection(value);
                if (newCollection != _personalActionCollection)
                {
                    _personalActionCollection = newCollection;
                    OnPropertyChanged(nameof(PersonalActionCollection));
                    OnPropertyChanged("IsPersonalActionCollectionEmpty");
                }
            }
        }

        #endregion Public Properties

        #region History

        #region Orders

        public bool HasPreviousOrdersHistoryView
        {
            get
            {
                try
                {
                    // True once the view is past the first page.
                    return OrdersHistoryIndexView > 0;
                }
                catch (Exception ex)
                {
                    Log.Information(ex, ex.Message);
                    return false;
                }
            }
        }

        public bool HasNextOrdersHistoryView
        {
            get
            {
                try
                {
                    var allCount = _ordersHistoryList?.Count ?? 0;
                    // The last page index is (count - 1) / 7 with integer division. 15 entries
                    // give 14 / 7 = 2, so pages 0 to 2 exist. 0 entries give -1 / 7 = 0 in C#, so
                    // no next page is reported.
                    return OrdersHistoryIndexView < ((allCount - 1) / 7);
                }
                catch (Exception ex)
                {
                    Log.Information(ex, ex.Message);
                    return false;
                }
            }
        }

        #endregion Orders

        #region Points

        public bool HasPreviousPointsHistoryView
        {
            get
            {
                try
                {
                    return PointsHistoryIndexView > 0;
                }
                catch (Exception ex)
                {
                    Log.Information(ex, ex.Message);
                    return false;
                }
            }
        }

        public bool HasNextPointsHistoryView
        {
            get
            {
                try
                {
                    var allCount = _pointsHistoryList?.Count ?? 0;
                    // Same page arithmetic as the orders history: 8 entries give 7 / 7 = 1, so
                    // there is exactly one page after the first.
                    return PointsHistoryIndexView < ((allCount - 1) / 7);
                }
                catch (Exception ex)
                {
                    Log.Information(ex, ex.Message);
                    return false;
                }
            }
        }

        #endregion Points

        #endregion History

        #region Properties

        public string Phone
        {
            get { return _phone; }
            set
            {
                if (_phone != value)
                {
                    _phone = value;
                    OnPropertyChanged(nameof(Phone));
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string Tags
        {
            get { return _tags; }
            set
            {
                if (_tags != value)
                {
                    _tags = value;
                    OnPropertyChanged(nameof(Tags));
                }
            }
        }

        /// <summary>
        /// Handles three cases: a value arriving right after a scan, a value containing a newline
        /// (which triggers activation), and plain typing (which is stored as is).
        /// </summary>
        public string Promocode
        {
            get { return _promocode; }
            set
            {
                if (_clear)   //очищается после обработки штрихкода так как добавляется \n из-за непонятной проблемы
                {
                    // Deactivating also clears the promocode data stored on the order, through the
                    // IsPromocodeActivated setter.
                    IsPromocodeActivated = false;

                    // Trace: with _promocode "ABC" and an incoming "ABC1", the stored code becomes
                    // "1". When _promocode is empty, the incoming value is dropped and the code
                    // stays empty.
                    if (_promocode?.Length > 0)
                        _promocode = (value ?? "").Replace(_promocode, string.Empty);

                    _clear = false;
                }
                else if ((value ?? "").Contains("\n"))
                {
                    // The newline-bearing value itself is not stored, so PromocodeActivate, which
                    // runs on a background task, works with the code held before this assignment.
                    _clear = true;
                    PromocodeActivate();
                }
                else
                {
                    _promocode = value;
                }
                // Raised in all three cases, including when the value was not stored, so the bound
                // text is refreshed to the current _promocode.
                OnPropertyChanged(nameof(Promocode));
            }
        }

        public int Points
        {
            get { return _points; }
            set
            {
                if (_points != value)
                {
                    _points = value;
                    OnPropertyChanged(nameof(Points));
                }
                // Any assignment to Points, even of the same value, drops the activated state.
                // PointsActivate relies on this by capturing the flag before it assigns Points.
                IsPointsActivated = false;
            }
        }

        public int Balance
        {
            get { return _balance; }
            set
            {
                if (_balance != value)
                {
                    _balance = value;
                    OnPropertyChanged(nameof(Balance));
                }
            }
        }


        public bool IsPointsActivated
        {
            get { return _isPointsActivated; }
            set
            {
                if (_isPointsActivated != value)
                {
                    _isPointsActivated = value;
                    OnPropertyChanged(nameof(IsPointsActivated));
                }
            }
        }

        public bool IsPromocodeActivated
        {
            get { return _isPromocodeActivated; }
            set
            {
                if (_isPromocodeActivated != value)
                {
                    _isPromocodeActivated = value;
                    OnPropertyChanged(nameof(IsPromocodeActivated));
                }
                // Runs on every assignment, not only on change: assigning false always clears the
                // promocode data stored on the order, even when the flag was already false.
                var order = PluginContext.Operations.GetOrderById(OrderId);
                if (!_isPromocodeActivated)
                    order.ClearPromocodeData();
            }
        }

        public Visibility EnabledBonusWriteOff
        {
            get { return _enabledBonusWriteOff; }
            set
            {
                if (_enabledBonusWriteOff != value)
                {
                    _enabledBonusWriteOff = value;
                    OnPropertyChanged(nameof(EnabledBonusWriteOff));
                }
            }
        }

        public Visibility GuestInfoVisibility
        {
            get { return _guestInfoVisibility; }
            set
            {
                if (_guestInfoVisibility != value)
                {
                    _guestInfoVisibility = value;
                    OnPropertyChanged(nameof(GuestInfoVisibility));
                }

                // Keeps the tabs exclusive by collapsing the other three panels. Those setters
                // only cascade when set to Visible, so collapsing them does not loop back here.
                if (_guestInfoVisibility == Visibility.Visible)
                {
                    PointsHistoryVisibility = Visibility.Collapsed;
                    OrdersHistoryVisibility = Visibility.Collapsed;
                    PrivilegeVisibility = Visibility.Collapsed;
                }
            }
        }

        #endregion Properties

        #region History

        #region Orders

        public int OrdersHistoryIndexView
        {
            get { return _ordersHistoryIndexView; }
            private set
            {
                try
                {
                    if (_ordersHistoryIndexView != value)
                    {
                        _ordersHistoryIndexView = value;
                        OnPropertyChanged(nameof(OrdersHistoryIndexView));
                    }
                    // Page slice example: value 2 with 17 entries gives indexView 14 and count 3
                    // (17 - 14); value 1 with 17 entries gives count 7.
                    var indexView = value * 7;
                    var allCount = _ordersHistoryList?.Count ?? 0;
                    var count = allCount - indexView > 7
                        ? 7
                        : allCount - indexView;
                    // With no list, an empty page is shown. A negative page or one past the end
                    // makes GetRange throw; the exception is swallowed, OrdersHistoryView keeps
                    // its previous items, and the index stored above is kept.
                    var param = _ordersHistoryList?.GetRange(indexView, count) ?? Enumerable.Empty<OrderHistory>().ToList();
                    OrdersHistoryView = new ObservableCollection<OrderHistory>(param);
                }
                catch (ArgumentOutOfRangeException) { }
                catch (ArgumentException) { }
            }
        }

        public Visibility OrdersHistoryVisibility
        {
            get { return _ordersHistoryVisibility; }
            set
            {
                if (_ordersHistoryVisibility != value)
                {
                    _ordersHistoryVisibility = value;
                    OnPropertyChanged(nameof(OrdersHistoryVisibility));
                }

                // Same tab exclusivity as GuestInfoVisibility, collapsing the points, guest info
                // and privilege panels.
                if (_ordersHistoryVisibility == Visibility.Visible)
                {
                    PointsHistoryVisibility = Visibility.Collapsed;
                    GuestInfoVisibility = Visibility.Collapsed;
                    PrivilegeVisibility = Visibility.Collapsed;
                }
            }
        }

        public ObservableCollection<OrderHistory> OrdersHistoryView
        {
            get { return _ordersHistoryView; }
            private set
            {
                if (_ordersHistoryView != value)
                {
                    _ordersHistoryView = value;
                    OnPropertyChanged(nameof(OrdersHistoryView));
                }
            }
        }

        #endregion Orders

        #region Points

        public int PointsHistoryIndexView
        {
            get { return _pointsHistoryIndexView; }
            private set
            {
                try
                {
                    if (_pointsHistoryIndexView != value)
                    {
                        _pointsHistoryIndexView = value;
                        OnPropertyChanged(nameof(PointsHistoryIndexView));
                    }
                    // Same seven-per-page slicing and exception handling as
                    // OrdersHistoryIndexView, applied to _pointsHistoryList.
                    var indexView = value * 7;
                    var allCount = _pointsHistoryList?.Count ?? 0;
                    var count = allCount - indexView > 7
                        ? 7
                        : allCount - indexView;
                    var param = _pointsHistoryList?.GetRange(indexView, count) ?? Enumerable.Empty<PointsHistory>().ToList();
                    PointsHistoryView = new ObservableCollection<PointsHistory>(param);
                }
                catch (ArgumentOutOfRangeException) { }
                catch (ArgumentException) { }
            }
        }

        public Visibility PointsHistoryVisibility
        {
            get { return _pointsHistoryVisibility; }
            set
            {
                if (_pointsHistoryVisibility != value)
                {
                    _pointsHistoryVisibility = value;
                    OnPropertyChanged(nameof(PointsHistoryVisibility));
                }

                // Collapses the orders, guest info and privilege panels when the points history is
                // shown.
                if (_pointsHistoryVisibility == Visibility.Visible)
                {
                    OrdersHistoryVisibility = Visibility.Collapsed;
                    GuestInfoVisibility = Visibility.Collapsed;
                    PrivilegeVisibility = Visibility.Collapsed;
                }
            }
        }

        public ObservableCollection<PointsHistory> PointsHistoryView
        {
            get { return _pointsHistoryView; }
            private set
            {
                if (_pointsHistoryView != value)
                {
                    _pointsHistoryView = value;
                    OnPropertyChanged(nameof(PointsHistoryView));
                }
            }
        }

        #endregion Points

        #region Privilege

        public Visibility PrivilegeVisibility
        {
            get { return _privilegeVisibility; }
            set
            {
                if (_privilegeVisibility != value)
                {
                    _privilegeVisibility = value;
                    OnPropertyChanged(nameof(PrivilegeVisibility));
                }

                // Collapses the two history panels and the guest info panel when privileges are
                // shown.
                if (_privilegeVisibility == Visibility.Visible)
                {
                    PointsHistoryVisibility = Visibility.Collapsed;
                    OrdersHistoryVisibility = Visibility.Collapsed;
                    GuestInfoVisibility = Visibility.Collapsed;
                }
            }
        }

        public ObservableCollection<PrivilegeItem> PrivilegeItemCollection
        {
            get { return _privilegeItemCollection; }
            private set
            {
                if (_privilegeItemCollection != value)
                {
                    _privilegeItemCollection = value;
                    OnPropertyChanged(nameof(PrivilegeItemCollection));
                }
            }
        }

        #endregion

        #region Subscription

        public ObservableCollection<SubscriptionItem> SubscriptionItemCollection
        {
            get { return _subscriptionItemCollection; }
            private set
            {
                if (_subscriptionItemCollection != value)
                {
                    _subscriptionItemCollection = value;
                    OnPropertyChanged(nameof(SubscriptionItemCollection));
                }
            }
        }

        #endregion Subscription
        #endregion History

        #region Public Fields

        /// <summary>
        /// The order is looked up again through PluginContext.Operations on each action by this id,
        /// rather than being held as an object.
        /// </summary>
        public Guid OrderId { get; private set; }

        #endregion Public Fields

        #region Public Constructors

        /// <summary>
        /// Leaves OrderId as Guid.Empty and the view manager and error callback null, and loads no
        /// data.
        /// </summary>
        public OrderGuestInfoModel() { }

        public OrderGuestInfoModel(Guid orderId, IViewManager viewManager, Action<Exception> onError)
        {
            OrderId = orderId;
            _viewManager = viewManager;
            _onError = onError;
            // Shown before the background task starts and cleared in its finally block, whatever
            // the outcome of the primary load.
            SetLoadingMessage();
            Task.Run(() =>
            {
                try
                {
                    PromocodeTitle = CultureHelper.GetCultureString("string_promocode");

                    // Opens on the guest info tab, which collapses the history and privilege
                    // panels.
                    GuestInfoVisibility = Visibility.Visible;

                    SetLoadingMessage(CultureHelper.GetCultureString("string_get_guest_data"));

                    var order = PluginContext.Operations.GetOrderById(orderId);

                    // Must be set before LoadUserInfo and before the secondary loads, which all
                    // read CheckinData.
                    CheckinData = order.GetCheckinData();

                    LoadUserInfo();

                    // Restores the promocode stored on the order. A non-empty code counts as
                    // activated and is re-checked without a phone. An empty one sets the flag
                    // false, which clears the order's promocode data, and resets the status to
                    // Default.
                    Promocode = order.GetPromocodeData();
                    IsPromocodeActivated = !string.IsNullOrWhiteSpace(Promocode);
                    PromocodeStatus = IsPromocodeActivated ? CheckPromocode(Promocode) : PromocodeStatus.Default;

                    // Write-off always starts inactive. When it is enabled in the config, the
                    // maximum is loaded and Points is preset to it before the panel is shown.
                    IsPointsActivated = false;
                    if (PluginContext.Config.EnabledBonusWriteOff)
                    {
                        SetLoadingMessage(CultureHelper.GetCultureString("string_get_redeemed_points"));

                        LoadPointsMax();

                        EnabledBonusWriteOff = Visibility.Visible;
                    }
                    else
                    {
                        EnabledBonusWriteOff = Visibility.Collapsed;
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, e.Message);
                    // Any failure in the primary load returns to the action selector view.
                    GoToBack();
                }
                finally
                {
                    ClearLoadingMessage();
                }

                try
                {
                    // Runs after the primary load even when it failed. LoadUserTags is unwrapped
                    // by Task.Run. Each later delegate starts when the previous continuation task
                    // completes, which happens once that delegate has returned its Task, not
                    // necessarily once its loading work has ended. This catch only sees errors
                    // raised while building the chain; each load logs its own failures.
                    Task.Run(LoadUserTags)
                        .ContinueWith(LoadFavoriteProductCollection)
                        .ContinueWith(LoadRecommendationProductCollection)
                        .ContinueWith(LoadBonusProductCollection)
                        .ContinueWith(LoadPersonalActionCollection)
                        .ContinueWith(PrivilegeLoad)
                        .ContinueWith(SubscriptionsLoad)
                        .ContinueWith(LoadOrderHistory)
                        .ContinueWith(LoadPointsHistory);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Loading secondary data failed: {ErrorMessage}", e.Message);
                }
            });
        }

        #endregion Public Constructors

        #region Public Methods

        public void AddProduct(string productId)
        {
            SetLoadingMessage();
            Task.Run(() =>
            {
                try
                {
                    // An id that does not parse becomes Guid.Empty and is passed on as is; errors
                    // are only logged.
                    Guid.TryParse(productId, out Guid parsedProductId);
                    var order = PluginContext.Operations.GetOrderById(OrderId);
                    order.AddSailPlayPreferenceProduct(parsedProductId);
                }
                catch (Exception e)
                {
                    Log.Error(e, e.Message);
                }
                finally
                {
                    ClearLoadingMessage();
                }
            });
        }

        /// <summary>
        /// Returns true only when the id resolves to a product through TryGetProductById and that
        /// product is active; a missing product or any exception gives false.
        /// </summary>
        public bool CanAddProduct(string productId)
        {
          
            try
            {
                Guid.TryParse(productId, out Guid parsedProductId);
                var dish = PluginContext.Operations.TryGetProductById(parsedProductId);
                if (dish == null)
                {
                    return false;
                }
                return dish.IsActive;
            }
            catch(Exception)
            {
                return false;
            }
        }


        public void GoToBack()
        {
            try
            {
                // Replaces the current view with the action selector for the same order, passing
                // the view manager and error callback along.
                PluginContext.ViewSession.ShowView(() => ActionSelectorView.Generator(OrderId, _viewManager, _onError));
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        public void ToOrder()
        {
            // Invoke runs the close synchronously on the window's dispatcher thread, so this can
            // be called from a background task.
            ViewModel.Window.Dispatcher.Invoke(() =>
            {
                ViewModel.Window.Close();
            });
        }

        public void ShowPointsKeyboard()
        {
            try
            {
                // The keyboard is prefilled with the current points, and the result goes through
                // the Points setter, so entering a value also deactivates write-off. Non-numeric
                // input, including an empty string, gives 0.
                Points = int.Parse(KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window, CultureHelper.GetCultureString("string_enter_number_of_points_to_be_redeemed"), Points.ToString(), 6));
            }
            catch(FormatException)
            {
                Points = 0;
            }
            catch(Exception ex)
            {
                // Other failures, such as a number too large for int, are logged and also reset
                // Points to 0.
                Log.Error(ex, ex.Message);
                Points = 0;
            }
        }

        public void ShowPromocodeKeyboard()
        {
            try
            {
                // The keyboard result goes through the Promocode setter, so a value containing a
                // newline triggers activation instead of being stored.
                Promocode = KeyboardHelper.ShowKeyboard(_viewManager, ViewModel.Window, CultureHelper.GetCultureString("string_enter_promo_code"), Promocode, 12);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
        }

        public void PointsActivate()
        {
            SetLoadingMessage();
            Task.Run(() =>
            {
                try
                {
                    // Captured before Points is assigned, because the Points setter resets
                    // IsPointsActivated to false; the toggle below uses this captured value.
                    var isPointsActivated = IsPointsActivated;
                    if (isPointsActivated)//Деактивация списания бонусов
                    {
                        Points = 0;
                    }
                    else
                    {
                        // Example: with _pointsMax 150 and Points 200, an error naming 150 is
                        // shown and Points is lowered to 150 before activation.
                        if (Points > _pointsMax)
                        {
                            PluginContext.Operations.AddErrorMessage(string.Format(CultureHelper.GetCultureString("string_it_is_not_possible_to_write_off_more_points_for_order"), _pointsMax));
                            Points = _pointsMax;
                        }
                    }
                    IsPointsActivated = !isPointsActivated;
                    // The order receives 0 when write-off is deactivated, otherwise the possibly
                    // clamped amount.
                    PluginContext.Operations.GetOrderById(OrderId).SetPointsData(Points);
                }
                finally
                {
                    ClearLoadingMessage();
                }
            });
        }

        public void ClearPoints()
        {
            // Resets only the model's write-off state; unlike PointsActivate, it writes no points
            // data to the order.
            Points = 0;
            IsPointsActivated = false;
        }

        public void PromocodeActivate()
        {
            SetLoadingMessage();
            Task.Run(() =>
            {
                try
                {
                    var order = PluginContext.Operations.GetOrderById(OrderId);
                    if (!IsPromocodeActivated)//Активация промокода
                    {
                        // The check-in phone is passed only when it has content; a blank or
                        // missing phone becomes null.
                        var phone = order.GetCheckinData()?.UserPhone;
                        phone = string.IsNullOrWhiteSpace(phone) ? null : phone;

                        SetLoadingMessage(CultureHelper.GetCultureString("string_request_for_information_by_promo_code"));
                        PromocodeStatus = CheckPromocode(Promocode, phone);

                        // Any status other than Applied returns early, leaving the code unapplied
                        // and the flag unchanged; the finally block still clears the loading
                        // message.
                        if (PromocodeStatus == PromocodeStatus.Applied)
                        {
                            SetLoadingMessage(CultureHelper.GetCultureString("string_application_of_promo_code"));
                            order.SetPromocodeData(Promocode);
                            PromocodeTitle = CultureHelper.GetCultureString("string_promocode_applied");
                        }
                        else
                        {
                            return;
                        }
                    }
                    // Reached after a successful application, which turns the flag on, or when a
                    // code was already active, which turns it off and clears the order's promocode
                    // data through the setter.
                    IsPromocodeActivated = !IsPromocodeActivated;
                }
                catch (Exception e)
                {
                    Log.Error(e, e.Message);
                    // Any failure is reported to the user as a generic promo code error.
                    PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_promo_code_not_available_for_use"));
                }
                finally
                {
                    ClearLoadingMessage();
                }
            });
        }

        public void RemovePromocode()
        {
            // Deactivating first clears the order's promocode data. The empty assignment that
            // follows leaves the field empty whether or not _clear is set.
            if (IsPromocodeActivated)
            {
                IsPromocodeActivated = false;
            }
            Promocode = string.Empty;
        }

        public void GuestInfoSelect()
        {
            GuestInfoVisibility = Visibility.Visible;
        }

        public void UpOrdersHistoryIndexView()
        {
            // No bounds check here. The page setter swallows out-of-range pages, and
            // HasNextOrdersHistoryView and HasPreviousOrdersHistoryView report whether a step is
            // in range.
            OrdersHistoryIndexView++;
        }

        public void DownOrdersHistoryIndexView()
        {
            OrdersHistoryIndexView--;
        }

        public void OrdersHistorySelect()
        {
            OrdersHistoryVisibility = Visibility.Visible;
        }

        public void UpPointsHistoryIndexView()
        {
            // Same unchecked step as the orders history; HasNextPointsHistoryView and
            // HasPreviousPointsHistoryView report the valid range.
            PointsHistoryIndexView++;
        }

        public void DownPointsHistoryIndexView()
        {
            PointsHistoryIndexView--;
        }

        public void PointsHistorySelect()
        {
            PointsHistoryVisibility = Visibility.Visible;
        }

        public void PrivilegeSelect()
        {
            PrivilegeVisibility = Visibility.Visible;
        }

        #endregion Public Methods

        #region Private Methods

        private async Task PrivilegeLoad(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    // A one-item placeholder with the loading text is shown first and then
                    // replaced by the guest's privileges; the task parameter is the previous step
                    // of the chain and is not read.
                    PrivilegeItemCollection = new ObservableCollection<PrivilegeItem>(new List<PrivilegeItem>() { new PrivilegeItem() { Description = CultureHelper.GetCultureString("string_loading") } });
                    PrivilegeItemCollection = new ObservableCollection<PrivilegeItem>(CheckinData.GetPrivilege());
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to load privileges: {ErrorMessage}", e.Message);
                }
            });
        }

        private async Task SubscriptionsLoad(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    // Same placeholder-then-data pattern as PrivilegeLoad, for the guest's
                    // subscriptions.
                    SubscriptionItemCollection = new ObservableCollection<SubscriptionItem>(new List<SubscriptionItem>() { new SubscriptionItem() { Description = CultureHelper.GetCultureString("string_loading") } });
                    SubscriptionItemCollection = new ObservableCollection<SubscriptionItem>(CheckinData.GetSubscriptions());
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to load swubscriptions: {ErrorMessage}", e.Message);
                }
            });
        }

        private async Task LoadPointsHistory(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    // The placeholder list is shown as page 0 first. The real history then
                    // replaces it and page 0 is rebuilt, which also returns the view to the first
                    // page.
                    _pointsHistoryList = new List<PointsHistory>() { new PointsHistory() { Description = $"                        {CultureHelper.GetCultureString("string_loading")}" } };
                    PointsHistoryIndexView = 0;
                    _pointsHistoryList = CheckinData.GetPointsHistory().ToList();
                    PointsHistoryIndexView = 0;
                }
                catch(Exception e)
                {
                    Log.Error(e, "Failed to load bonus history: {ErrorMessage}", e.Message);
                }
            });
        }

        private async Task LoadOrderHistory(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    // Same placeholder-then-data sequence as the points history, with the loading
                    // text in OrderNum.
                    _ordersHistoryList = new List<OrderHistory>() { new OrderHistory() { OrderNum = CultureHelper.GetCultureString("string_loading") } };
                    OrdersHistoryIndexView = 0;
                    _ordersHistoryList = CheckinData.GetOrdersHistory().ToList();
                    OrdersHistoryIndexView = 0;
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to load operation history: {ErrorMessage}", e.Message);
                }
            });
        }

        private async Task LoadUserTags()
        {
            await Task.Run(() =>
            {
                try
                {
                    Tags = CultureHelper.GetCultureString("string_loading");
                    // Tags are shown one per line; on failure, the no-tags text replaces the
                    // loading text.
                    Tags = string.Join("\n", CheckinData.GetTags());
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to get user tags: {ErrorMessage}", e.Message);
                    Tags = CultureHelper.GetCultureString("string_no_tags");
                }
            });
        }

        private void LoadUserInfo()
        {
            try
            {
                // Any exception is logged, and the fields not yet assigned keep their earlier
                // values.
                Phone = CheckinData.UserPhone;
                // Joins first and middle name with a single space.
                Name = $"{CheckinData.FirstName} {CheckinData.MiddleName}";
                Balance = CheckinData.TotalPoints;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get user information: {ErrorMessage}", e.Message);
            }
        }

        private void LoadPointsMax()
        {
            // Any missing link in the calculation chain gives a maximum of 0.
            _pointsMax = PluginContext.Operations.GetOrderById(OrderId).MarketingActionCalc().GetMarketingActionCalcData()?.Cart?.TotalDiscountPointsMaxForUser ?? 0;
            // Points is reset to the maximum when it is above it or not positive. With a maximum
            // of 150, both 0 and 200 become 150, while 50 stays; this assignment also clears the
            // activated flag.
            if (Points > _pointsMax || Points <= 0)
                Points = _pointsMax;
        }

        #region PreferenceProducts

        private async Task LoadFavoriteProductCollection(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    // Skipped while CheckinData is null, leaving the collection unset.
                    if (CheckinData == null)
                    {
                        return;
                    }
                    FavoriteProductCollection = new ObservableCollection<Product>(CheckinData.GetFavoriteProducts());
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to get dish collection: {ErrorMessage}", e.Message);
                }
            });
        }

        private async Task LoadRecommendationProductCollection(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    if (CheckinData == null)
                    {
                        return;
                    }
                    RecommendationProductCollection = new ObservableCollection<Product>(CheckinData.GetRecommendationProducts());
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to get dish collection: {ErrorMessage}", e.Message);
                }
            });

        }

        private async Task LoadBonusProductCollection(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    if (CheckinData == null)
                    {
                        return;
                    }
                    BonusProductCollection = new ObservableCollection<Product>(CheckinData.GetBonusProducts());
                }
                catch(Exception e)
                {
                    Log.Error(e, "Failed to get dish collection: {ErrorMessage}", e.Message);
                }
            });

        }

        #endregion PreferenceProducts

        #region PersonalAction

        private async Task LoadPersonalActionCollection(Task task)
        {
            await Task.Run(() =>
            {
                try
                {
                    if (CheckinData == null)
                    {
                        return;
                    }
                    PersonalActionCollection = new ObservableCollection<MarketingAction>(CheckinData.GetPersonalActions());
                }catch(Exception e)
                {
                    Log.Error(e, "Failed to get dish collection: {ErrorMessage}", e.Message);
                }
            }); 
        }

        #endregion PersonalAction

        private ObservableCollection<Product> GetValidFavoriteProductCollection(ObservableCollection<Product> collection)
        {
            // Favorite and recommendation lists are both normalised to three products, padding
            // with products whose Name is null.
            return GetValidCollection(collection, 3, () => new Product { Name = null });
        }

        private ObservableCollection<Product> GetValidRecommendationProductCollection(ObservableCollection<Product> collection)
        {
            return GetValidCollection(collection, 3, () => new Product { Name = null });
        }


        private ObservableCollection<MarketingAction> GetValidPersonalActionCollection(ObservableCollection<MarketingAction> collection)
        {
            return GetValidCollection(collection, 3, () => new MarketingAction { Description = null });
        }

        /// <summary>
        /// Returns a new collection of exactly maxCount items. Shorter input is copied and padded
        /// with generated items; longer input is cut to its first maxCount. With maxCount 3: one
        /// item gives that item plus two generated ones, five items give the first three, and null
        /// gives three generated ones.
        /// </summary>
        private ObservableCollection<T> GetValidCollection<T>(ObservableCollection<T> collection, int maxCount, Func<T> emptyItemGenerator)
        {
            try
            {
                collection = collection ?? new ObservableCollection<T>();
                if (collection.Count < maxCount)
                {
                    var collectionWithEmptyItem = new ObservableCollection<T>(collection);
                    // The loop bound reads the original collection, whose count does not change
                    // while the copy grows; one input item gives 3 - 1 = 2 generated items.
                    for (var i = 0; i < maxCount - collection.Count; i++)
                    {
                        collectionWithEmptyItem.Add(emptyItemGenerator.Invoke());
                    }
                    return collectionWithEmptyItem;
                }
                return new ObservableCollection<T>(collection.Take(maxCount));
            }
            catch (Exception e)
            {
                Log.Error(e, "An error occurred while generating the correct collection for preferences: {Error Message}", e.Message);
                // On error, an empty collection is returned, so the three-item count does not hold
                // in that case.
                return new ObservableCollection<T>();
            }
        }

        //Обработка сканирования штрихкода вне поля для ввода
        public void OnBarcodeScanned(string value)
        {
            SetLoadingMessage();
            Task.Run(() =>
            {
                try
                {
                    // Hands the scanned value and the current order to BarcodeScannedHelper on a
                    // background task, with null as the third argument; failures are only logged.
                    BarcodeScannedHelper.OnBarcodeScanned(value, PluginContext.Operations.GetOrderById(OrderId), null, _viewManager);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Попытка обработать отсканированное значение завершилось ошибкой: {ErrorMessage}", ex.Message);
                }
                finally
                {
                    ClearLoadingMessage();
                }
            });
        }
        #endregion Private Methods
    }
}
