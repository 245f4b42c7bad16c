/*
 * Adds products to an order for SailPlay: a single preference product chosen by id, and every gift
 * listed in the stored marketing calculation. Each addition uses its own edit session, submitted
 * immediately. Gifts go through AddOrderProductGiftItem, which also marks the new position as a
 * gift in external data so that PositionIsGift recognises it later. Failures are logged, and for
 * the preference product they are also shown to the user as a localized error message.
 */
using Awesome.Iiko.SailPlayClients.Models;
using Awesome.Iiko.SailPlayClients.ResponceContent;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Serilog;
using System;
using System.Linq;

namespace SailPlayPlugin.App.Extensions.Order
{
    public static class OrderProductsExtensions
    {
        public static IOrder AddSailPlayPreferenceProduct(this IOrder order, Guid productId, IOperationService operationService = null)
        {
            try
            {
                operationService = operationService ?? PluginContext.Operations;

                // The product is looked up through PluginContext.Operations even when another
                // operation service is passed in.
                IProduct product = PluginContext.Operations.GetProductById(productId);

                // The item goes to the order's first guest, or to no guest when FirstOrDefault
                // finds none.
                var orderGuest = order.Guests.AsEnumerable().FirstOrDefault();

                var editSession = operationService.CreateEditSession();

                editSession.AddOrderProductItem(1, product, order, orderGuest, null, course: Resto.Front.Api.Data.Orders.OrderItemCourse.Automatic, null);

                editSession.SubmitChanges(operationService);

                PluginContext.Operations.AddNotificationMessage(string.Format(Helpers.CultureHelper.GetCultureString("string_dish_been_added"), product?.Name));
            }
            catch (EntityNotFoundException entityNotFoundEx)
            {
                Log.Warning("When adding a gift item, no product was found with {ProductId}. Error: {ErrorMessage}", productId, entityNotFoundEx.Message);

                PluginContext.Operations.AddErrorMessage(Helpers.CultureHelper.GetCultureString("string_failed_to_add_position"));
            }
            catch (ConstraintViolationException constraintEx)
            {
                Log.Error(constraintEx, constraintEx.Message);

                PluginContext.Operations.AddErrorMessage(Helpers.CultureHelper.GetCultureString("string_failed_to_add_position"));
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);

                PluginContext.Operations.AddErrorMessage(Helpers.CultureHelper.GetCultureString("string_failed_to_add_position"));
            }

            // Re-reads the order from the full order list after both success and failure; Single
            // throws if no order, or more than one, has this id, which includes the case where
            // order is null.
            return PluginContext.Operations.GetOrders().Single((x) => x.Id == order?.Id);
        }
        public static IOrder ProcessingAddingGiftsToOrder(this IOrder order, Resto.Front.Api.IOperationService operationService = null)
        {
            try
            {
                CalcResponceContent calcContent = order.GetMarketingActionCalcData();

                // Returns the order untouched when there is no calculation or its status is not
                // Ok.
                if (calcContent is null)
                    return order;

                if (calcContent.Status != Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Ok)
                    return order;

                operationService = operationService ?? PluginContext.Operations;

                // Null gifts are skipped, and each gift is added as one unit at the price SailPlay
                // gives; order is reassigned after each gift, so the next one is added against the
                // returned order.
                calcContent.GetGifts().Where((item) => item is not null).ToList().ForEach((item) => 
                {
                    // A gift that cannot be found or added is logged and skipped, so the remaining
                    // gifts are still processed.
                    try
                    {
                        var gift = operationService.GetProductById(item.Sku);

                        order = order.AddOrderProductGiftItem(gift, 1, item.Price, operationService);
                    }
                    catch (EntityNotFoundException entityNotFoundEx)
                    {
                        Log.Warning("Product with id:{ProductId} not found: {ErrorMessage}", item.Sku, entityNotFoundEx.Message);
                    }
                    catch (Exception newEx)
                    {
                        Log.Error(newEx, "Product with id:{ProductId} could not be added: {ErrorMessage}", item.Sku, newEx.Message);
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }

            return order;
        }

        public static IOrder AddOrderProductGiftItem(this IOrder order, IProduct product, decimal amount, decimal? price = default, Resto.Front.Api.IOperationService operationService = null)
        {
            if (order is null) throw new ArgumentNullException(nameof(order));
            if (product is null) throw new ArgumentNullException(nameof(product));

            // A missing price becomes 0, so the gift is added free of charge.
            price = price ?? 0;
            operationService = operationService ?? PluginContext.Operations;

            // The position id is generated here rather than by the editor, so the same id can
            // later mark the position as a gift.
            var itemId = Guid.NewGuid();
            // The guest is taken from the order as passed in, before the order is re-read.
            var orderGuest = order.Guests.AsEnumerable().FirstOrDefault();

            order = order.GetCurrentVersion();

            var editSession = operationService.CreateEditSession();

            editSession.AddOrderProductItem(itemId, amount, product, order, orderGuest, null, Resto.Front.Api.Data.Orders.OrderItemCourse.Automatic, price);

            editSession.SubmitChanges(operationService);

            // The gift flag is written only after the item is submitted, as a separate external
            // data write.
            order.SetPositionAsGift(itemId, operationService);

            return order;
        }
    }
}
