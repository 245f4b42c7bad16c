/*
 * Stores a nullable timeout flag as order external data and reads it back, returning null both
 * when nothing was saved and when null was stored.
 */
using Resto.Front.Api.Data.Orders;

namespace SailPlayPlugin.App.Extensions.Order
{
    public static class OrderTimeoutDataExtensions
    {
        private const string TimeoutDataKey = "TimeoutData";

        public static IOrder SetTimeoutData(this IOrder order, bool? value, Resto.Front.Api.IOperationService operationService = null)
        {
            return order.SetExternalData(TimeoutDataKey, value, operationService);
        }
        public static bool? GetTimeoutData(this IOrder order)
        {
            return order.GetExternalData<bool?>(TimeoutDataKey);
        }
    }
}
