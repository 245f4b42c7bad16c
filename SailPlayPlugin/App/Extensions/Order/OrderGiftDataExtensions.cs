/*
 * Marks individual order positions as gifts with a per-position external data flag whose key
 * embeds the position's Guid after the PositionAsGift: prefix; a position that was never marked
 * reads as false.
 */
using Resto.Front.Api.Data.Orders;
using System;

namespace SailPlayPlugin.App.Extensions.Order
{
    public static class OrderGiftDataExtensions
    {
        private const string PositionAsGiftKey = "PositionAsGift:{0}";

        public static bool PositionIsGift(this IOrder order, Guid positionId)
        {
            return order.GetExternalData<bool?>(string.Format(PositionAsGiftKey, positionId)) ?? false;
        }

        public static IOrder SetPositionAsGift(this IOrder order, Guid positionId, Resto.Front.Api.IOperationService operationService = null)
        {
            return order.SetExternalData(string.Format(PositionAsGiftKey, positionId), true, operationService);
        }
    }
}
