/*
 * Reads and writes SailPlay payments on an order. The two count methods sum the payments whose
 * type matches the SailPlay points or SailPlay discount payment type. AddSailPlayDiscount takes
 * the stored marketing calculation and derives a cash discount from its cart. It also takes a
 * points amount from the order's PointsData and queues both as external payments in one edit
 * session, which is submitted once. Errors are logged rather than thrown, so callers get an order
 * back, or null when the order cannot be re-read.
 */
using Awesome.Iiko.SailPlayClients.ResponceContent;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Editors;
using Serilog;
using SailPlayPlugin.App.Helpers;
using System;
using System.Linq;

namespace SailPlayPlugin.App.Extensions.Order
{
    public static class OrderPaymentsExtensions
    {
        /// <summary>
        /// Returns 0 when the order cannot be re-read or no SailPlay payment type is found.
        /// </summary>
        public static int GetSailPlayPointsCount(this IOrder order)
        {
            order = order?.GetCurrentVersion();

            if (order is null)
                return 0;

            var sailplayPaymentType = PluginContext.Operations.GetSailPlayPaymentType();

            if (sailplayPaymentType is null)
                return 0;

            // The cast truncates the decimal sum, so payments of 10.5 and 2.2 give 12.
            return (int)order.Payments.Where((item) => item.Type.Id == sailplayPaymentType.Id).Sum((item) => item.Sum);
        }

        public static decimal GetSailPlayDiscountPointsCount(this IOrder order)
        {
            order = order?.GetCurrentVersion();

            if (order is null)
                return 0;

            var paymentType = PluginContext.Operations.GetSailPlayDiscountPaymentType();

            if (paymentType is null)
                return 0;

            // Matches payments the same way as GetSailPlayPointsCount, but keeps the decimal sum
            // without truncation.
            return order.Payments.Where((item) => item.Type.Id == paymentType.Id).Sum((item) => item.Sum);
        }

        public static IOrder AddSailPlayDiscount(this IOrder order, Resto.Front.Api.IOperationService operationService = null)
        {
            order = order?.GetCurrentVersion();

            if (order is null)
                return order;

            try
            {
                CalcResponceContent calcContent = order.GetMarketingActionCalcData();

                operationService = operationService ?? PluginContext.Operations;

                // Nothing is added unless a calculation exists with status Ok and has a cart with
                // positions.
                if (calcContent is not null && calcContent.Status == Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Ok)
                {
                    if (calcContent.Cart is null)
                    {
                        return order;
                    }

                    if (calcContent.Cart.Positions is null)
                    {
                        return order;
                    }

                    decimal oldPrice = calcContent.Cart.Positions.Sum((i) => i.Price);
                    decimal newPrice = calcContent.Cart.Positions.Sum((i) => i.NewPrice);
                    // The discount is the gap between the cart's original and recalculated totals;
                    // for example, positions priced 300 and 200 with new prices 270 and 180 give
                    // 500 - 450 = 50.
                    decimal discount = oldPrice - newPrice ;
                    // Points come from the value saved with SetPointsData, not from the
                    // calculation, and are 0 when none was saved.
                    int points = order.GetPointsData();

                    Log.Information("Old SailPlay cart price: {OldPrice}", oldPrice);
                    Log.Information("New cart price from SailPlay: {NewPrice}", newPrice);
                    Log.Information("Sum of points for substitution in receipt: {Points}", points);
                    Log.Information("Estimated discount amount for substitution in receipt: {Discount}", discount);

                    IEditSession editSession = operationService.CreateEditSession();

                    // Both payments share the session, and each helper skips its payment when the
                    // amount is not positive, so a cart with no discount still gets its points.
                    order = order.AddPoints(points, editSession).AddDiscount(discount, editSession);

                    try
                    {
                        editSession.SubmitChanges(operationService);
                    }
                    catch (InvalidOperationException ex)
                    {
                        // A submit rejected with InvalidOperationException is only logged at
                        // information level, and the order is returned as it was read before the
                        // submit.
                        Log.Information(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }

            return order;
        }

        /// <summary>
        /// Queues the discount as an external payment of the SailPlay discount payment type, tagged
        /// with a fresh Guid as custom data; any error while queuing is logged and swallowed so the
        /// points payment in the same session can still be submitted.
        /// </summary>
        private static IOrder AddDiscount(this IOrder order, decimal discount, IEditSession editSession)
        {
            if (discount > 0)
            {
                try
                {
                    IPaymentType paymentType = PluginContext.Operations.GetSailPlayDiscountPaymentType();

                    editSession.AddExternalPaymentItem(discount, false, new ExternalPaymentItemAdditionalData() { CustomData = Guid.NewGuid().ToString() }, null, paymentType, order);

                    Log.Information("A discount was added to the order in the amount of: {Discount}", discount);

                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to add discount: {ErrorMessage}", ex.Message);
                }

            }

            return order;
        }

        /// <summary>
        /// Does the same for points as AddDiscount does for the discount, but uses the SailPlay
        /// points payment type; the int points value arrives here widened to decimal.
        /// </summary>
        private static IOrder AddPoints(this IOrder order, decimal points, IEditSession editSession)
        {
            if (points > 0)
            {
                try
                {
                    IPaymentType paymentType = PluginContext.Operations.GetSailPlayPaymentType();

                    editSession.AddExternalPaymentItem(points, false, new ExternalPaymentItemAdditionalData() { CustomData = Guid.NewGuid().ToString() }, null, paymentType, order);

                    Log.Information("A bonus type has been added to the order in the amount of: {Points}", points);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to add bonus points: {ErrorMessage}", ex.Message);
                }
                
            }

            return order;
        }
    }
}
