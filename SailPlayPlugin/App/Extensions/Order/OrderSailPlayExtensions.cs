/*
 * Registers an order with SailPlay as a purchase and removes it, naming the purchase by a string
 * built from the order's number and id. SendToSailPlay returns early when the order's stored sent
 * flag is set, and sets the flag only on an Ok response, so a failed send can be retried by
 * calling it again. Errors from the remote calls are logged and swallowed; both methods return the
 * same order for chaining.
 */
using System;

using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.Params;

using Resto.Front.Api.Data.Orders;

using Serilog;

namespace SailPlayPlugin.App.Extensions.Order
{
    public static class OrderSailPlayExtensions
    {
        public static string GetSailPlayOrderNum(this IOrder order)
        {
            if(order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }

            // Order number 42 gives "42 / " followed by the order id; create and delete both use
            // this string, so changing it stops deletes from matching purchases created before.
            return $"{order.Number} / {order.Id}";
        }

        public static IOrder SendToSailPlay(this IOrder order)
        {
            if(order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }

            if(order.IsSendedToSailPlay())
            {
                return order;
            }

            try
            {
                var orderAttributes = order.GetOrderAttributes();

                var checkinData = order.GetCheckinData();

                // With check-in data the purchase is tied to the customer's phone and carries the
                // order's SailPlay points; without it no user is passed and points are 0. Both
                // branches send the promocode in a one-element array, the cart, an accrual divider
                // of 1 and the attributes above.
                var responce = checkinData != null
                    ? PluginContext.PurchaseClient.CreatePurchase
                    (
                        new()
                        {
                            {
                                CreatePurchaseParam.PurchaseID,
                                order.GetSailPlayOrderNum()
                            },
                            {
                                CreatePurchaseParam.Promocode,
                                new[] {order.GetPromocodeData()}
                            },
                            {
                                CreatePurchaseParam.Points,
                                order.GetSailPlayPointsCount()
                            },
                            {
                                CreatePurchaseParam.Purchases,
                                order.Items.GetCart()
                            },
                            {
                                CreatePurchaseParam.AccrualDivider,
                                1
                            },
                            {
                                CreatePurchaseParam.Attributes,
                                orderAttributes
                            }
                        },
                        new(UserIdParam.Phone, checkinData.UserPhone)
                    )
                    : PluginContext.PurchaseClient.CreatePurchase
                    (
                        new()
                        {
                            {
                                CreatePurchaseParam.PurchaseID,
                                order.GetSailPlayOrderNum()
                            },
                            {
                                CreatePurchaseParam.Promocode,
                                new[] {order.GetPromocodeData()}
                            },
                            {
                                CreatePurchaseParam.Points,
                                0
                            },
                            {
                                CreatePurchaseParam.Purchases,
                                order.Items.GetCart()
                            },
                            {
                                CreatePurchaseParam.AccrualDivider,
                                1
                            },
                            {
                                CreatePurchaseParam.Attributes,
                                orderAttributes
                            }
                        }
                    );

                // A null response or null data counts as not sent and leaves the flag unset.
                if(responce?.Data?.Status == ResponceStatus.Ok)
                {
                    order.AsSendedToSailPlay();
                }
            }
            catch(Exception e)
            {
                Log.Error(e, "An error occurred while creating order {OrderNum}:{OrderId} in SailPlay: {ErrorMessage}",
                    order.Number, order.Id, e.Message);
            }

            return order;
        }

        public static IOrder DeleteFromSailPlay(this IOrder order)
        {
            if(order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }

            try
            {
                // The sent flag is left as it is, so a later SendToSailPlay on this order returns
                // early unless AsUnsendedToSailPlay resets it.
                PluginContext.PurchaseClient.DeletePurchase(order.GetSailPlayOrderNum());
            }
            catch(Exception e)
            {
                Log.Error(e, "An error occurred while deleting order {OrderNum}:{OrderId} from SailPlay: {ErrorMessage}",
                    order.Number, order.Id, e.Message);
            }

            return order;
        }
    }
}
