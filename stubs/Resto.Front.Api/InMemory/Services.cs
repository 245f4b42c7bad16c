// Stand-in for iikoFront's implementation of the Front API services: operations, notifications, edit sessions, log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.Orders;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.InMemory
{
    internal sealed class HostOperationService : IOperationService
    {
        private readonly FrontHost _host;

        internal HostOperationService(FrontHost host)
        {
            _host = host;
        }

        public ICredentials AuthenticateByPin(string pin) => _host.AuthenticateByPin(pin);

        public ITerminal GetHostTerminal() => _host.HostTerminal;

        public IRestaurant GetHostRestaurant() => _host.HostRestaurant;

        public ITerminalSettings GetHostTerminalSettings() => _host.HostTerminalSettings;

        public IOrder GetOrderById(Guid orderId) => _host.GetOrder(orderId);

        public IReadOnlyList<IOrder> GetOrders() => _host.Orders;

        public string TryGetOrderExternalDataByKey(IOrder order, string key)
        {
            if (order is null)
            {
                throw new ArgumentNullException(nameof(order));
            }

            return _host.GetOrder(order.Id).ExternalData.TryGetValue(key, out var value) ? value : null;
        }

        public IReadOnlyList<IPaymentType> GetPaymentTypes() => _host.PaymentTypes;

        public IProduct GetProductById(Guid productId) => _host.FindProduct(productId) ?? throw new EntityNotFoundException($"Product {productId} not found.");

        public IProduct TryGetProductById(Guid productId) => _host.FindProduct(productId);

        public bool IsProductSellingRestricted(IProduct product)
        {
            if (product is null)
            {
                throw new ArgumentNullException(nameof(product));
            }

            return _host.IsProductRestricted(product.Id);
        }

        public IReadOnlyList<IClient> SearchClients(ICredentials credentials, string searchValue, SearchType searchType, ClientFields fields)
        {
            _host.CheckCredentials(credentials);
            var digits = FrontHost.Digits(searchValue);
            return _host.Clients
                .Where(client => digits.Length > 0 && client.Phones.Any(phone => FrontHost.Digits(phone.PhoneValue) == digits))
                .ToList<IClient>();
        }

        public void AddClientToOrder(ICredentials credentials, IOrder order, IClient client)
        {
            _host.CheckCredentials(credentials);
            var known = _host.Clients.FirstOrDefault(item => item.Id == client?.Id) ?? throw new EntityNotFoundException($"Client {client?.Id} not found.");
            _host.Submit(new Action<Transaction>[] { t => t.Draft(order).Client = known });
        }

        public void RemoveOrderClient(IOrder order)
        {
            _host.Submit(new Action<Transaction>[] { t => t.Draft(order).Client = null });
        }

        public IEditSession CreateEditSession() => new EditSession();

        public ISubmittedEntities SubmitChanges(ICredentials credentials, IEditSession editSession)
        {
            _host.CheckCredentials(credentials);
            if (!(editSession is EditSession session))
            {
                throw new ArgumentException("The edit session was not created by this host.", nameof(editSession));
            }

            var changes = session.TakeChanges();
            return _host.Submit(changes);
        }

        public void TryEditCurrentOrder(Action<(IOrder Order, IOperationService OperationService, IViewManager ViewManager)> editAction)
        {
            var order = _host.CurrentOrder ?? throw new InvalidOperationException("There is no order on the screen.");
            editAction((order, this, _host.ViewManager));
        }

        public IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder Order, IOperationService OperationService, IViewManager ViewManager)> callback)
        {
            if (callback is null)
            {
                throw new ArgumentNullException(nameof(callback));
            }

            // The button is only kept in a list until the registration is disposed; iikoFront
            // shows it on the order edit screen.
            return new Registration<OrderScreenButton>(_host.ButtonList, new OrderScreenButton(caption, callback), _host.Sync);
        }

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentsSilently)
        {
            if (paymentProcessor is null)
            {
                throw new ArgumentNullException(nameof(paymentProcessor));
            }

            return new Registration<IPaymentProcessor>(_host.PaymentSystemList, paymentProcessor, _host.Sync);
        }

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor)
        {
            if (chequeTaskProcessor is null)
            {
                throw new ArgumentNullException(nameof(chequeTaskProcessor));
            }

            return new Registration<IChequeTaskProcessor>(_host.ChequeProcessorList, chequeTaskProcessor, _host.Sync);
        }

        public void AddErrorMessage(string message) => _host.AddMessage(HostMessageKind.Error, message);

        public void AddNotificationMessage(string message) => _host.AddMessage(HostMessageKind.Notification, message);
    }

    internal sealed class OrderScreenButton
    {
        internal OrderScreenButton(string caption, Action<(IOrder Order, IOperationService OperationService, IViewManager ViewManager)> callback)
        {
            Caption = caption;
            Callback = callback;
        }

        internal string Caption { get; }

        internal Action<(IOrder Order, IOperationService OperationService, IViewManager ViewManager)> Callback { get; }
    }

    /// <summary>Queued changes; SubmitChanges applies them all or none.</summary>
    internal sealed class EditSession : IEditSession
    {
        private readonly List<Action<Transaction>> _changes = new List<Action<Transaction>>();

        public void AddOrderProductItem(decimal amount, IProduct product, IOrder order, IOrderGuestItem guest, IProductSize productSize, int course = OrderItemCourse.Automatic, decimal? price = null)
        {
            AddOrderProductItem(Guid.NewGuid(), amount, product, order, guest, productSize, course, price);
        }

        public void AddOrderProductItem(Guid itemId, decimal amount, IProduct product, IOrder order, IOrderGuestItem guest, IProductSize productSize, int course = OrderItemCourse.Automatic, decimal? price = null)
        {
            if (product is null)
            {
                throw new ArgumentNullException(nameof(product));
            }

            // guest, productSize and course are not used here, so the new item has no guest, size
            // or course, while iikoFront sets them on the item.
            _changes.Add(t => t.AddProduct(order, itemId, product.Id, amount, price));
        }

        public void DeleteOrderItem(IOrder order, IOrderRootItem item)
        {
            _changes.Add(t =>
            {
                var draft = t.Draft(order);
                if (draft.ItemList.RemoveAll(x => x.Id == item?.Id) == 0)
                {
                    throw new EntityNotFoundException($"Order item {item?.Id} not found.");
                }
            });
        }

        public void AddExternalPaymentItem(decimal sum, bool isProcessed, ExternalPaymentItemAdditionalData additionalData, ExternalPaymentItemAdditionalData secondaryAdditionalData, IPaymentType paymentType, IOrder order)
        {
            if (paymentType is null)
            {
                throw new ArgumentNullException(nameof(paymentType));
            }

            _changes.Add(t => t.Draft(order).PaymentList.Add(new PaymentItem(paymentType, sum, true, additionalData?.CustomData)));
        }

        public void DeleteExternalPaymentItem(IPaymentItem paymentItem, IOrder order)
        {
            _changes.Add(t =>
            {
                if (t.Draft(order).PaymentList.RemoveAll(x => x.Id == paymentItem?.Id && x.IsExternal) == 0)
                {
                    throw new EntityNotFoundException($"External payment {paymentItem?.Id} not found.");
                }
            });
        }

        public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order)
        {
            if (key is null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            _changes.Add(t => t.Draft(order).ExternalDataMap[key] = value);
        }

        public void ChangeOrderIikoCard5Coupon(string coupon, IOrder order)
        {
            _changes.Add(t => t.Draft(order).IikoCard5Coupon = coupon);
        }

        public void CreateClient(Guid id, string name, List<PhoneDto> phones, string cardNumber, DateTime dateCreated)
        {
            var client = new Client(id, name, phones, cardNumber, dateCreated);
            _changes.Add(t => t.NewClients.Add(client));
        }

        internal List<Action<Transaction>> TakeChanges()
        {
            var changes = _changes.ToList();
            _changes.Clear();
            return changes;
        }
    }

    /// <summary>Working copies of the orders an edit touches; the host commits them together.</summary>
    internal sealed class Transaction
    {
        private readonly FrontHost _host;

        internal Transaction(FrontHost host)
        {
            _host = host;
        }

        internal List<Order> Drafts { get; } = new List<Order>();

        internal List<Client> NewClients { get; } = new List<Client>();

        internal Order Draft(IOrder order)
        {
            if (order is null)
            {
                throw new ArgumentNullException(nameof(order));
            }

            var draft = Drafts.FirstOrDefault(item => item.Id == order.Id);
            if (draft is null)
            {
                draft = _host.GetOrder(order.Id).Copy();
                Drafts.Add(draft);
            }

            return draft;
        }

        internal void AddProduct(IOrder order, Guid itemId, Guid productId, decimal amount, decimal? price)
        {
            var product = _host.FindProduct(productId) ?? throw new EntityNotFoundException($"Product {productId} not found.");
            if (_host.IsProductRestricted(productId))
            {
                throw new ConstraintViolationException($"Product '{product.Name}' is on the stop list.");
            }

            if (amount <= 0)
            {
                throw new ConstraintViolationException("Amount must be positive.");
            }

            Draft(order).ItemList.Add(new OrderProductItem(itemId, product, amount, price ?? product.Price));
        }
    }

    internal sealed class HostSubject<T> : IObservable<T>
    {
        private readonly List<IObserver<T>> _observers = new List<IObserver<T>>();

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (observer is null)
            {
                throw new ArgumentNullException(nameof(observer));
            }

            return new Registration<IObserver<T>>(_observers, observer, _observers);
        }

        internal IObserver<T>[] Snapshot()
        {
            lock (_observers)
            {
                return _observers.ToArray();
            }
        }
    }

    internal sealed class HostHandlers<T, TResult> : IHandlerObservable<T, TResult>
    {
        private readonly List<Func<T, TResult>> _handlers = new List<Func<T, TResult>>();

        public IDisposable Subscribe(Func<T, TResult> handler)
        {
            if (handler is null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            return new Registration<Func<T, TResult>>(_handlers, handler, _handlers);
        }

        internal Func<T, TResult>[] Snapshot()
        {
            lock (_handlers)
            {
                return _handlers.ToArray();
            }
        }
    }

    internal sealed class HostNotificationService : INotificationService
    {
        internal readonly HostSubject<(IReceiptPrinter ReceiptPrinter, IViewManager ViewManager)> CafeSessionOpeningSubject = new HostSubject<(IReceiptPrinter, IViewManager)>();
        internal readonly HostSubject<(IReceiptPrinter ReceiptPrinter, IViewManager ViewManager)> CafeSessionClosingSubject = new HostSubject<(IReceiptPrinter, IViewManager)>();
        internal readonly HostSubject<(CultureInfo CurrentCulture, CultureInfo CurrentUICulture)> CurrentCultureChangedSubject = new HostSubject<(CultureInfo, CultureInfo)>();
        internal readonly HostSubject<(IOrder Order, IPointOfSale PointOfSale, IOperationService OperationService, IViewManager ViewManager, INavigatingToPaymentScreenOperationContext OperationContext)> NavigatingToPaymentScreenSubject =
            new HostSubject<(IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext)>();
        internal readonly HostSubject<IScreen> ScreenChangedSubject = new HostSubject<IScreen>();
        internal readonly HostSubject<EntityChangedEventArgs<IOrder>> OrderChangedSubject = new HostSubject<EntityChangedEventArgs<IOrder>>();
        internal readonly HostSubject<(IOrder Order, Guid UserId, IUser User)> OrderStornedSubject = new HostSubject<(IOrder, Guid, IUser)>();
        internal readonly HostHandlers<(string Barcode, IOrder Order, IOperationService OperationService, IViewManager ViewManager), bool> BarcodeScannedHandlers =
            new HostHandlers<(string, IOrder, IOperationService, IViewManager), bool>();

        public IObservable<(IReceiptPrinter ReceiptPrinter, IViewManager ViewManager)> CafeSessionOpening => CafeSessionOpeningSubject;

        public IObservable<(IReceiptPrinter ReceiptPrinter, IViewManager ViewManager)> CafeSessionClosing => CafeSessionClosingSubject;

        public IObservable<(CultureInfo CurrentCulture, CultureInfo CurrentUICulture)> CurrentCultureChanged => CurrentCultureChangedSubject;

        public IObservable<(IOrder Order, IPointOfSale PointOfSale, IOperationService OperationService, IViewManager ViewManager, INavigatingToPaymentScreenOperationContext OperationContext)> NavigatingToPaymentScreen => NavigatingToPaymentScreenSubject;

        public IObservable<IScreen> ScreenChanged => ScreenChangedSubject;

        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => OrderChangedSubject;

        public IObservable<(IOrder Order, Guid UserId, IUser User)> OrderStorned => OrderStornedSubject;

        public IHandlerObservable<(string Barcode, IOrder Order, IOperationService OperationService, IViewManager ViewManager), bool> OrderEditBarcodeScanned => BarcodeScannedHandlers;
    }

    internal sealed class HostLog : ILog
    {
        private readonly FrontHost _host;

        internal HostLog(FrontHost host)
        {
            _host = host;
        }

        public void Info(string message) => _host.WriteLog("INFO", message, null);

        public void Info(string message, Exception exception) => _host.WriteLog("INFO", message, exception);

        public void Warn(string message) => _host.WriteLog("WARN", message, null);

        public void Warn(string message, Exception exception) => _host.WriteLog("WARN", message, exception);

        public void Error(string message) => _host.WriteLog("ERROR", message, null);

        public void Error(string message, Exception exception) => _host.WriteLog("ERROR", message, exception);
    }

    internal sealed class HostIntegration : IPluginIntegrationService
    {
        private readonly string _configsDirectory;

        internal HostIntegration(string configsDirectory)
        {
            _configsDirectory = configsDirectory;
        }

        public string GetConfigsDirectoryPath() => _configsDirectory;
    }

    internal sealed class HostServices : IServiceProvider
    {
        private readonly object[] _services;

        internal HostServices(params object[] services)
        {
            _services = services;
        }

        public object GetService(Type serviceType) => _services.FirstOrDefault(serviceType.IsInstanceOfType);
    }
}
