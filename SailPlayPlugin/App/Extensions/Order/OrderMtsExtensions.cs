/*
 * Keeps an order's premium status as external data and offers SendToMts, which rejects a null
 * order and returns the same order.
 */
using Awesome.Iiko.MtsClients.Enum;
using Resto.Front.Api.Data.Orders;
using System;

namespace SailPlayPlugin.App.Extensions.Order
{
    public static class OrderMtsExtensions
    {
        private const string PremiumStatusKey = "PremiumStatusData";

        public static IOrder SetPremiumStatus(this IOrder order, PremiumStatus status, Resto.Front.Api.IOperationService operationService = null)
        {
            return order.SetExternalData(PremiumStatusKey, status, operationService);
        }
        public static PremiumStatus GetPremiumStatus(this IOrder order)
        {
            // The ?? 0 fallback yields enum value 0 both when the key is missing and when null was
            // stored.
            return order.GetExternalData<PremiumStatus?>(PremiumStatusKey) ?? 0;
        }

        public static IOrder SendToMts(this IOrder order)
        {
            if (order is null) throw new ArgumentNullException(nameof(order));

            order.IsSendedToSailPlay();

            return order;
        }
    }
}
