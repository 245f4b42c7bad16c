/*
 * Stores and reads typed values on an order as JSON external data, each wrapped in an
 * OrderExternalData<T> and addressed by a string key. The other order extensions build their flags
 * and payloads on these two methods. Writes go through a one-off edit session on the given
 * operation service. If an editor has locked the order, the write is repeated once through
 * TryEditCurrentOrder; other failures are logged and rethrown.
 */
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using SailPlayPlugin.App.Models;
using Serilog;
using System;

namespace SailPlayPlugin.App.Extensions.Order
{
    public static class OrderExternalDataExtensions
    {
        public static IOrder SetExternalData<T>(this IOrder order, string key, T data, Resto.Front.Api.IOperationService operationService = null, bool retry = true)
        {
            // A null order is rejected before anything else, so callers get an exception rather
            // than a silent no-op.
            if (order is null)
            {
                throw new InvalidOperationException("Order not found in the system.");
            }

            OrderExternalData<T> externalData = null;

            try
            {
                operationService = operationService ?? PluginContext.Operations;

                order = order.GetCurrentVersion();

                externalData = new OrderExternalData<T>()
                {
                    Data = data
                };

                var jsonExternalData = externalData.ToJson(Newtonsoft.Json.Formatting.None);

                IEditSession editSession = operationService.CreateEditSession();

                editSession.AddOrderExternalData(key, jsonExternalData, true, order);

                editSession.SubmitChanges(operationService);

                Log.Information("Set external data to order {OrderNum}:{OrderId} key:{Key} data:{@Data}", order.Number, order.Id, key, externalData);

                return order;
            }
            catch (EntityAlreadyInUseException)
            {
                if (retry)
                {
                    PluginContext.Operations.TryEditCurrentOrder((arg) =>
                    {
                        // Passing retry as false means a second lock conflict is only logged
                        // instead of recursing again; the captured order is replaced by the
                        // result.
                        order = order.SetExternalData(key, data, arg.OperationService, false);
                    });
                }
                else
                {
                    Log.Information("{ExceptionName}. External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data}", 
                        nameof(EntityAlreadyInUseException), order.Number, order.Id, key, externalData);
                }

                return order;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data}: {ErrorMessage}", 
                    order.Number, order.Id, key, externalData, ex.Message);
                // Unlike the lock case, every other failure reaches the caller after logging.
                throw;
            }
        }

        public static T GetExternalData<T>(this IOrder order, string key)
        {
            // A missing key becomes an empty JSON object, which deserializes to a wrapper whose
            // Data keeps its default; callers such as GetPointsData then apply their own fallback
            // with ??.
            var externalData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, key) ?? "{}";

            return externalData.FromJson<OrderExternalData<T>>().Data;
        }
    }
}
