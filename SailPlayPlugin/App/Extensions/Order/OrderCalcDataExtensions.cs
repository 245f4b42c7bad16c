/*
 * Sends an order's cart to the loyalty service for a marketing-action calculation and keeps the
 * answer on the order as external data under one fixed key. GetMarketingActionCalcData reads that
 * key back. The request combines the product lines, the checked-in guest's phone, the points data
 * and at most one promo code. Failures are logged, not thrown: null is stored and a timeout flag
 * is set, so callers detect failure by reading the stored data.
 */
using Awesome.Iiko.SailPlayClients.Models;
using Awesome.Iiko.SailPlayClients.Params;
using Awesome.Iiko.SailPlayClients.ResponceContent;
using Resto.Front.Api.Data.Orders;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SailPlayPlugin.App.Extensions.Order
{
    public static class OrderCalcDataExtensions
    {
        private const string MarketingActionCalcDataKey = "MarketingActionCalcData";

        /// <summary>
        /// Расчёт корзины заказа в SailPlay с гостем, баллами и промокодом; ответ хранится в заказе
        /// </summary>
        public static IOrder MarketingActionCalc(this IOrder order, Resto.Front.Api.IOperationService operationService = null)
        {
            order = order.GetCurrentVersion();

            CalcResponceContent calcData = null;

            try
            {
                var userPhone = order.GetCheckinData()?.UserPhone;
                var promocode = order.GetPromocodeData();

                // A blank phone sends no user id. A blank promo code sends an empty array rather
                // than an array holding an empty string.
                var response = PluginContext.PurchaseClient.MarketingActionsCalc(
                    order.Items.GetCart(),
                    string.IsNullOrWhiteSpace(userPhone) ? null : new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, userPhone),
                    order.GetPointsData(),
                    string.IsNullOrWhiteSpace(promocode) ? new string[0] : new[] { promocode });

                calcData = response?.Data;

                if (calcData is null)
                    Log.Warning("SailPlay did not answer the calculation of order {OrderNum}:{OrderId}: {ErrorMessage}", order.Number, order.Id, response?.ErrorMessage);
            }
            catch (Exception e)
            {
                Log.Error(e, "SailPlay calculation of order {OrderNum}:{OrderId} failed: {ErrorMessage}", order.Number, order.Id, e.Message);
            }

            // The timeout flag is true exactly when no data came back, whether from an exception
            // or an empty answer. The returned order is reused so that both writes chain.
            order = order.SetTimeoutData(calcData is null, operationService);

            // On failure null is passed here, which ShowRetryCalcIfError treats as not Ok.
            return order.SetExternalData(MarketingActionCalcDataKey, calcData, operationService);
        }

        public static CalcResponceContent GetMarketingActionCalcData(this IOrder order)
        {
            return order.GetExternalData<CalcResponceContent>(MarketingActionCalcDataKey);
        }

        /// <summary>
        /// Корзина SailPlay из блюд заказа
        /// </summary>
        public static List<CartPosition> GetCart(this IEnumerable<IOrderRootItem> items)
        {
            // Only product items are sent, and positions are numbered from 1 over those kept
            // items. Price is the line total: amount 2 at price 150 gives Price 300.
            return items
                .OfType<IOrderProductItem>()
                .Select((item, index) => new CartPosition
                {
                    Num = index + 1,
                    Sku = item.Product.Id.ToString(),
                    Quantity = item.Amount,
                    Price = item.Price * item.Amount
                })
                .ToList();
        }

        public static IEnumerable<CalcGift> GetGifts(this CalcResponceContent calcData)
        {
            // A null calculation or a null gift list yields an empty sequence, so callers can
            // enumerate it without checks.
            return calcData?.Gifts ?? Enumerable.Empty<CalcGift>();
        }
    }
}
