/*
 * Payment system registered with the front API under the discount key and name from Consts.
 * Register hands a new instance to the operation service and returns the disposable registration,
 * or null if anything throws. CollectData lets a payment through only when the payment data
 * context carries non-blank custom data, and refuses the others with a localized message. Every
 * other callback is empty or returns a fixed answer. As a MarshalByRefObject, its remoting lease
 * never expires.
 */
using Serilog;
using System;

namespace Processors.SailPlay
{
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Organization;
    using Resto.Front.Api.Data.Payments;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.Exceptions;
    using Resto.Front.Api.UI;
    using SailPlayPlugin;
    using SailPlayPlugin.App.Helpers;

    /// <summary>
    /// Процессор бонусных карт SailPlay.
    /// </summary>
    public sealed class SailPlayDiscountPaymentProcessor : MarshalByRefObject, IPaymentProcessor
    {
        public string PaymentSystemKey => Consts.SailPlayDiscountSystemKey;

        public string PaymentSystemName => Consts.SailPlayDiscountSystemName;

        /// <summary>
        /// Регистрация системы.
        /// </summary>
        public static IDisposable Register()
        {
            // This stays null if registration throws, so callers get null rather than an
            // exception.
            IDisposable disposable = null;

            try
            {
                disposable = SailPlayPlugin.PluginContext.Operations.RegisterPaymentSystem(new SailPlayDiscountPaymentProcessor(), false);

                Log.Information("{ProcessorName} was registered.", nameof(SailPlayDiscountPaymentProcessor));
            }
            catch (LicenseRestrictionException exception)
            {
                // A license restriction is logged with the processor name, and the method still
                // returns null.
                Log.Error(exception, "{ProcessorName} was not registered.", nameof(SailPlayDiscountPaymentProcessor));
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
            }

            return disposable;
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                var data = context.GetCustomData();
                // Null data and whitespace-only data such as "   " are both treated as missing.
                if (string.IsNullOrWhiteSpace(data))
                {
                    throw new PaymentActionFailedException(CultureHelper.GetCultureString("string_payment_type_is_not_available_for_manual_input"));
                }
            }
            catch (PaymentActionFailedException)
            {
                // The refusal is rethrown so the front sees the failure. Any other exception is
                // only logged, and CollectData then returns normally.
                throw;
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
            }
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        { }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Returns false for every order and payment item without looking at them.
            return false;
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        { }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        { }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        { }

        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            // Reports silent payment as possible for any sum, order and type, while PaySilently
            // below does nothing.
            return true;
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        { }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        { }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        { }

        /// <summary>
        /// Returning null gives the object an infinite remoting lease, so its proxy in the host is
        /// not dropped after the default lease time.
        /// </summary>
        public override object InitializeLifetimeService() => null;
    }
}
