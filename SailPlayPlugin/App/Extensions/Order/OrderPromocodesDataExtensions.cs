/*
 * Attaches a promo code to an order both as its iikoCard coupon and as external data under a fixed
 * key, which GetPromocodeData reads back. Coupon updates go through a one-off edit session. When
 * an editor has locked the order, the update is retried once through TryEditCurrentOrder; other
 * failures are only logged.
 */
using Resto.Front.Api.Data.Orders;
using System;

namespace SailPlayPlugin.App.Extensions.Order
{
    public static class OrderPromocodesDataExtensions
    {
        private const string PromocodesDataKey = "PromocodesData";

        public static IOrder SetPromocodeData(this IOrder order, string promocode, Resto.Front.Api.IOperationService operationService = null)
        {
            try
            {
                // Empty or whitespace codes, including the empty string from ClearPromocodeData,
                // leave the coupon unchanged but are still stored below.
                if (string.IsNullOrWhiteSpace(promocode))
                {
                    Serilog.Log.Information("Empty promo code was not added as an IikoCard coupon");
                }
                else
                {
                    operationService = operationService ?? PluginContext.Operations;

                    order = order.GetCurrentVersion();

                    var editSession = operationService.CreateEditSession();

                    editSession.ChangeOrderIikoCard5Coupon(promocode, order);

                    editSession.SubmitChanges(operationService);
                }
            }
            catch (Resto.Front.Api.Exceptions.EntityAlreadyInUseException)
            {
                // The retry re-reads the order and applies the coupon with the service of the
                // order currently being edited.
                PluginContext.Operations.TryEditCurrentOrder((arg) =>
                {
                    order = order.GetCurrentVersion();

                    var editSession = arg.OperationService.CreateEditSession();

                    editSession.ChangeOrderIikoCard5Coupon(promocode, order);

                    editSession.SubmitChanges(arg.OperationService);
                });
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Failed to link promo code as iikoCard coupon: {ErrorMessage}", ex.Message);
            }

            // Runs whether or not the coupon was applied, so the stored code can differ from the
            // order's coupon.
            return order.SetExternalData(PromocodesDataKey, promocode, operationService);
        }

        public static IOrder ClearPromocodeData(this IOrder order, Resto.Front.Api.IOperationService operationService = null)
        {
            return order.SetPromocodeData(string.Empty, operationService);
        }

        public static string GetPromocodeData(this IOrder order)
        {
            return order.GetExternalData<string>(PromocodesDataKey);
        }
    }
}
