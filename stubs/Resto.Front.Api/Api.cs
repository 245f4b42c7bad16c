// Stand-in for the iiko Front API (Resto.Front.Api): the services, contracts and attributes the plug-in calls.
using System;
using System.Collections.Generic;
using System.Globalization;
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
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.Orders;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>What the host gives a plug-in; set by the host (here Resto.Front.Api.InMemory.FrontHost).</summary>
    public static class PluginContext
    {
        public static ILog Log { get; internal set; }

        public static IOperationService Operations { get; internal set; }

        public static INotificationService Notifications { get; internal set; }

        public static IPluginIntegrationService Integration { get; internal set; }

        public static IServiceProvider Services { get; internal set; }
    }

    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);

        void Info(string message, Exception exception);

        void Warn(string message);

        void Warn(string message, Exception exception);

        void Error(string message);

        void Error(string message, Exception exception);
    }

    public interface ILicensingService
    {
    }

    public interface IPluginIntegrationService
    {
        string GetConfigsDirectoryPath();
    }

    /// <summary>A notification whose subscribers answer (e.g. whether they handled a scanned barcode).</summary>
    public interface IHandlerObservable<T, TResult>
    {
        IDisposable Subscribe(Func<T, TResult> handler);
    }

    public interface INotificationService
    {
        IObservable<(IReceiptPrinter ReceiptPrinter, IViewManager ViewManager)> CafeSessionOpening { get; }

        IObservable<(IReceiptPrinter ReceiptPrinter, IViewManager ViewManager)> CafeSessionClosing { get; }

        IObservable<(CultureInfo CurrentCulture, CultureInfo CurrentUICulture)> CurrentCultureChanged { get; }

        IObservable<(IOrder Order, IPointOfSale PointOfSale, IOperationService OperationService, IViewManager ViewManager, INavigatingToPaymentScreenOperationContext OperationContext)> NavigatingToPaymentScreen { get; }

        IObservable<IScreen> ScreenChanged { get; }

        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }

        IObservable<(IOrder Order, Guid UserId, IUser User)> OrderStorned { get; }

        /// <summary>The handler returns true when it handled the barcode.</summary>
        IHandlerObservable<(string Barcode, IOrder Order, IOperationService OperationService, IViewManager ViewManager), bool> OrderEditBarcodeScanned { get; }
    }

    public interface IOperationService
    {
        ICredentials AuthenticateByPin(string pin);

        ITerminal GetHostTerminal();

        IRestaurant GetHostRestaurant();

        ITerminalSettings GetHostTerminalSettings();

        IOrder GetOrderById(Guid orderId);

        IReadOnlyList<IOrder> GetOrders();

        string TryGetOrderExternalDataByKey(IOrder order, string key);

        IReadOnlyList<IPaymentType> GetPaymentTypes();

        IProduct GetProductById(Guid productId);

        IProduct TryGetProductById(Guid productId);

        bool IsProductSellingRestricted(IProduct product);

        IReadOnlyList<IClient> SearchClients(ICredentials credentials, string searchValue, SearchType searchType, ClientFields fields);

        void AddClientToOrder(ICredentials credentials, IOrder order, IClient client);

        void RemoveOrderClient(IOrder order);

        IEditSession CreateEditSession();

        ISubmittedEntities SubmitChanges(ICredentials credentials, IEditSession editSession);

        /// <summary>Runs the action on the order currently on the order edit screen; throws InvalidOperationException when there is none.</summary>
        void TryEditCurrentOrder(Action<(IOrder Order, IOperationService OperationService, IViewManager ViewManager)> editAction);

        IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder Order, IOperationService OperationService, IViewManager ViewManager)> callback);

        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentsSilently);

        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor);

        void AddErrorMessage(string message);

        void AddNotificationMessage(string message);
    }

    /// <summary>A plug-in's payment system; the host calls these for payments of the types bound to PaymentSystemKey.</summary>
    public interface IPaymentProcessor
    {
        string PaymentSystemKey { get; }

        string PaymentSystemName { get; }

        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context);

        void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);

        void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);

        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager);
    }

    /// <summary>Called by the host when it prints an order's cheque: the returned lines are printed on it.</summary>
    public interface IChequeTaskProcessor
    {
        IEnumerable<string> GetChequeLines(IOrder order);
    }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.OperationContexts
{
    public interface INavigatingToPaymentScreenOperationContext
    {
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        /// <summary>Shows the on-screen keyboard; returns the text entered, or null when cancelled.</summary>
        string ShowKeyboard(string title, string initialText, bool isMultiline, int maxLength, bool capitalize, bool isPassword);

        void ShowClosePopup(string title, string message);

        bool ShowYesNoPopup(string title, string message);
    }

    public interface IReceiptPrinter
    {
    }
}

namespace Resto.Front.Api.Editors
{
    /// <summary>Queues changes; nothing happens until IOperationService.SubmitChanges.</summary>
    public interface IEditSession
    {
        void AddOrderProductItem(decimal amount, IProduct product, IOrder order, IOrderGuestItem guest, IProductSize productSize, int course = OrderItemCourse.Automatic, decimal? price = null);

        void AddOrderProductItem(Guid itemId, decimal amount, IProduct product, IOrder order, IOrderGuestItem guest, IProductSize productSize, int course = OrderItemCourse.Automatic, decimal? price = null);

        void DeleteOrderItem(IOrder order, IOrderRootItem item);

        void AddExternalPaymentItem(decimal sum, bool isProcessed, ExternalPaymentItemAdditionalData additionalData, ExternalPaymentItemAdditionalData secondaryAdditionalData, IPaymentType paymentType, IOrder order);

        void DeleteExternalPaymentItem(IPaymentItem paymentItem, IOrder order);

        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order);

        void ChangeOrderIikoCard5Coupon(string coupon, IOrder order);

        void CreateClient(Guid id, string name, List<PhoneDto> phones, string cardNumber, DateTime dateCreated);
    }
}

namespace Resto.Front.Api.Orders
{
    /// <summary>What SubmitChanges applied.</summary>
    public interface ISubmittedEntities
    {
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(string message) : base(message)
        {
        }
    }

    public class EntityAlreadyInUseException : Exception
    {
        public EntityAlreadyInUseException(string message) : base(message)
        {
        }
    }

    public class ConstraintViolationException : Exception
    {
        public ConstraintViolationException(string message) : base(message)
        {
        }
    }

    public class LicenseRestrictionException : Exception
    {
        public LicenseRestrictionException(string message) : base(message)
        {
        }
    }

    /// <summary>Thrown by a payment processor to refuse an operation; the message is shown to the cashier.</summary>
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message)
        {
        }
    }
}
