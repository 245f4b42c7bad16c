/*
 * Saves and reads a points count as order external data, reading 0 when nothing was saved;
 * AddSailPlayDiscount turns this value into a points payment.
 */
using Resto.Front.Api.Data.Orders;

namespace SailPlayPlugin.App.Extensions.Order
{
    public static class OrderPointsDataExtensions
    {
        private const string PointsDataKey = "PointsData";
        public static IOrder SetPointsData(this IOrder order,  int points, Resto.Front.Api.IOperationService operationService = null) 
        {
            return order.SetExternalData(PointsDataKey, points, operationService);
        }
        public static int GetPointsData(this IOrder order)
        {
            return order.GetExternalData<int?>(PointsDataKey) ?? 0;
        }
    }
}
