/*
 * Flags an order as sent or not sent to MTS with a boolean external data value; an order that was
 * never flagged reads as not sent, while AsUnsendedToMts stores an explicit false.
 */
using Resto.Front.Api.Data.Orders;

namespace SailPlayPlugin.App.Extensions.Order
{
    public static class OrderSendedToMtsDataExtensions
    {
        private const string SendedToMtsKey = "SendedToMtsData";

        public static bool IsSendedToMts(this IOrder order)
        {
            return order.GetExternalData<bool?>(SendedToMtsKey) ?? false;
        }

        public static IOrder AsSendedToMts(this IOrder order, Resto.Front.Api.IOperationService operationService = null)
        {
            return order.SetExternalData(SendedToMtsKey, true, operationService);
        }

        public static IOrder AsUnsendedToMts(this IOrder order, Resto.Front.Api.IOperationService operationService = null)
        {
            return order.SetExternalData(SendedToMtsKey, false, operationService);
        }
    }
}
