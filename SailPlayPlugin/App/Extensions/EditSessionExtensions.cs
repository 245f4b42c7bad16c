/*
 * Extension methods that stage changes to an order in an edit session, then submit that session.
 * ClearSailPlayPrefers deletes the order's external payments whose type id matches either SailPlay
 * payment type. It then passes the same session to ClearingGiftsFromOrder, which deletes product
 * items that match a gift from the order's marketing calculation data. Both methods return the
 * session, so a caller can chain SubmitChanges last. Nothing reaches the order until SubmitChanges
 * runs.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Orders;
using Resto.Front.Api.UI;
using Serilog;
using SailPlayPlugin.App.Extensions.Order;
using System;
using System.Linq;

namespace SailPlayPlugin.App.Extensions
{
    public static class EditSessionExtensions
    {
        public static ISubmittedEntities SubmitChanges(this IEditSession editSession, IOperationService operationService = null)
        {
            // With no service given, the submit goes through PluginContext.Operations, which may
            // differ from the service that created the session.
            operationService ??= PluginContext.Operations;

            return operationService.SubmitChanges(PluginContext.Credentials, editSession);
        }
        public static IEditSession ClearingGiftsFromOrder(this IEditSession editSession, IOrder order)
        {
            var calcData = order.GetMarketingActionCalcData();

            // Without calculation data, or with a status other than Ok, no gift is known, so the
            // session comes back unchanged.
            if (calcData is null)
            {
                return editSession;
            }

            if (calcData.Status != Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Ok)
            {
                return editSession;
            }

            calcData.GetGifts().Where(item => item is not null).ToList().ForEach(item =>
            {
                // Each gift has its own try, so if a lookup or deletion fails for one gift, the
                // error is logged and the remaining gifts are still processed.
                try
                {
                    // An item is deleted only when its product id equals the gift's Sku, its
                    // amount is exactly 1 and its price equals the gift price. For example, the
                    // gift product at amount 2, or at a different price, stays in the order.
                    order.Items.ToList().ForEach(orderRootItem =>
                    {
                        if (orderRootItem is IOrderProductItem orderProductItem)
                        {
                            if (orderProductItem.Product.Id != item.Sku)
                            {
                                return;
                            }

                            if (orderProductItem.Amount != 1)
                            {
                                return;
                            }

                            if (orderProductItem.Price != item.Price)
                            {
                                return;
                            }

                            editSession.DeleteOrderItem(order, orderRootItem);
                        }
                    });
                }
                catch (EntityNotFoundException notEx)
                {
                    Log.Warning("Product with id:{ProductId} not found: {ErrorMessage}", item.Sku, notEx.Message);
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Product with id:{ProductId} could not be retrieved: {ErrorMessage}", item.Sku, exception.Message);
                }
            });

            return editSession;
        }
        public static IEditSession ClearSailPlayPrefers(this IEditSession editSession, IOrder order)
        {
            // If a lookup returns null, its id is null and matches no payment, so only payments of
            // the other type are removed.
            var discountPaymentType = PluginContext.Operations.GetSailPlayDiscountPaymentType()?.Id;
            var paymentType = PluginContext.Operations.GetSailPlayPaymentType()?.Id;

            order.Payments.ToList().ForEach(item =>
            {
                // Only external payments are examined; other payments stay even if their type id
                // matches.
                if (item.IsExternal)
                {

                    if (discountPaymentType == item.Type.Id || paymentType == item.Type.Id)
                    {
                        editSession.DeleteExternalPaymentItem(item, order);
                    }
                }
            });

            // Gifts are cleared after the payments, in the same session, so one SubmitChanges
            // applies both.
            return editSession.ClearingGiftsFromOrder(order);
        }
    }
}
