/*
 * Attaches a loyalty check-in to an order in two ways: as the order's client through the operation
 * service, and as serialized external data under a fixed key that GetCheckinData reads back.
 * Client linking runs first and its failures are absorbed, so the external data is written even
 * when linking fails. If the order is locked by an open editor, linking is retried once inside
 * TryEditCurrentOrder with that editor's operation service.
 */
using Resto.Front.Api.Data.Common;
using SailPlayPlugin.App.Models;
using System;

namespace SailPlayPlugin.App.Extensions.Order
{
    public static class OrderCheckinDataExtensions
    {
        private const string CheckinDataKey = "CheckinData";

        /// <summary>
        /// A null checkinData, as passed by ClearCheckinData, removes the order's client and stores
        /// null under the key.
        /// </summary>
        public static Resto.Front.Api.Data.Orders.IOrder SetCheckinData(this Resto.Front.Api.Data.Orders.IOrder order, CheckinData checkinData, Resto.Front.Api.IOperationService operationService = null)
        {
            try
            {
                operationService = operationService ?? PluginContext.Operations;

                // The order is re-read before editing so the client change applies to its latest
                // revision, not the caller's snapshot.
                order = order.GetCurrentVersion();

                var targetCheckin = checkinData?.TryGetOrCreateIikoGuestFromThis(operationService);

                if (targetCheckin is null)
                {
                    operationService.RemoveOrderClient(order);
                }
                else
                {
                    operationService.AddClientToOrder(PluginContext.Credentials, order, targetCheckin);
                }
            }
            catch (Resto.Front.Api.Exceptions.EntityAlreadyInUseException)
            {
                // Repeats the same remove-or-add step through the service of the order currently
                // being edited, re-reading the order inside the callback.
                PluginContext.Operations.TryEditCurrentOrder((arg) =>
                {
                    order = order.GetCurrentVersion();

                    var targetCheckin = checkinData?.TryGetOrCreateIikoGuestFromThis(arg.OperationService);

                    if (targetCheckin is null)
                    {
                        arg.OperationService.RemoveOrderClient(order);
                    }
                    else
                    {
                        arg.OperationService.AddClientToOrder(PluginContext.Credentials, order, targetCheckin);
                    }
                });
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Failed to link promo code as iikoCard coupon: {ErrorMessage}", ex.Message);
            }

            // Reached after success and after any caught failure; the returned order is whatever
            // SetExternalData returns.
            return order.SetExternalData(CheckinDataKey, checkinData, operationService);
        }

        public static Resto.Front.Api.Data.Orders.IOrder ClearCheckinData(this Resto.Front.Api.Data.Orders.IOrder order, Resto.Front.Api.IOperationService operationService = null)
        {
            return order.SetCheckinData(null, operationService);
        }

        public static CheckinData GetCheckinData(this Resto.Front.Api.Data.Orders.IOrder order)
        {
            return order.GetExternalData<CheckinData>(CheckinDataKey);
        }
    }
}
