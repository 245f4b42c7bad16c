/*
 * Looks up the plugin's two payment types and runs a calculate-and-retry loop for an order. Each
 * payment type is found by payment system key first and, only if no key matches, by display name,
 * both ignoring case. The retry loop recalculates the order and reads back the stored result. Each
 * time that result is missing or not Ok, it asks the cashier whether to try again.
 */
using System;
using System.Linq;
using Awesome.Iiko.SailPlayClients.Enums;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Extensions.Order;
using Serilog;

namespace SailPlayPlugin.App.Extensions
{
    public static class OperationServiceExtensions
    {
        /// <summary>
        /// Тип оплаты баллами SailPlay
        /// </summary>
        public static IPaymentType GetSailPlayPaymentType(this IOperationService operationService)
        {
            return operationService.GetPaymentType(Consts.SailPlaySystemKey, Consts.SailPlaySystemName);
        }

        /// <summary>
        /// Тип оплаты скидкой SailPlay
        /// </summary>
        public static IPaymentType GetSailPlayDiscountPaymentType(this IOperationService operationService)
        {
            return operationService.GetPaymentType(Consts.SailPlayDiscountSystemKey, Consts.SailPlayDiscountSystemName);
        }

        /// <summary>
        /// Расчёт заказа в SailPlay; при ошибке предлагает кассиру повторить, пока он соглашается
        /// </summary>
        public static void ShowRetryCalcIfError(this IViewManager viewManager, IOperationService operationService, IOrder order)
        {
            while (true)
            {
                // The result is read back from the order returned by MarketingActionCalc, which is
                // where the calculation stores it.
                var calcData = order.MarketingActionCalc(operationService).GetMarketingActionCalcData();
                if (calcData?.Status == ResponceStatus.Ok)
                    return;

                Log.Warning("SailPlay calculation of order {OrderNum}:{OrderId} failed.", order.Number, order.Id);

                // A null view manager ends the loop after the first failure, so callers without a
                // UI get exactly one attempt.
                if (viewManager == null || !viewManager.ShowYesNoPopup("SailPlay", "SailPlay did not calculate the order. Retry?"))
                    return;
            }
        }

        private static IPaymentType GetPaymentType(this IOperationService operationService, string paymentSystemKey, string name)
        {
            // The payment type list is fetched twice. Null comes back when neither the key nor the
            // name matches any type.
            return operationService.GetPaymentTypes()
                .FirstOrDefault(item => string.Equals(item.PaymentSystemKey, paymentSystemKey, StringComparison.OrdinalIgnoreCase))
                ?? operationService.GetPaymentTypes()
                .FirstOrDefault(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
