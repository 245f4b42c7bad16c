/*
 * Re-fetches an order by its id so that callers work with its latest revision.
 */
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using System;

namespace SailPlayPlugin.App.Extensions.Order
{
    public static class OrderExtensions
    {
        public static IOrder GetCurrentVersion(this IOrder order)
        {
            return PluginContext.Operations.GetOrderById(order?.Id ?? Guid.Empty);
        }
    }
}
