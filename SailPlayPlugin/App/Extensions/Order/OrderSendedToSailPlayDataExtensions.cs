/*
 * Reads and writes one per-order external-data flag recording whether the order was already sent
 * to SailPlay as a purchase.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace SailPlayPlugin.App.Extensions.Order
{
    public static class OrderSendedToSailPlayDataExtensions
    {
        const string SendedToSailPlayKey = "SendedToSailPlayData";

        /// <summary>
        /// An order with no stored value reads as not sent.
        /// </summary>
        public static bool IsSendedToSailPlay(this IOrder order) =>
            order.GetExternalData<bool?>(SendedToSailPlayKey) ?? false;

        public static IOrder AsSendedToSailPlay(this IOrder order, IOperationService operationService = null) =>
            order.SetExternalData<bool>(SendedToSailPlayKey, true, operationService);

        public static IOrder AsUnsendedToSailPlay(this IOrder order, IOperationService operationService = null) =>
            order.SetExternalData<bool>(SendedToSailPlayKey, false, operationService);
    }
}
