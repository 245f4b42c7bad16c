/*
 * Builds the PurchaseAttributes sent with an order to SailPlay from the order's payments, order
 * type, staff, check-in data and stored premium and timeout data. Each private helper catches its
 * own exceptions and falls back to null or a fixed label, so one failing attribute does not stop
 * the others.
 */
using System;
using System.Linq;

using Awesome.Iiko.SailPlayClients.Models;

using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

using Serilog;

namespace SailPlayPlugin.App.Extensions.Order
{
    public static class OrderSailPlayAttributesExtensions
    {
        public static PurchaseAttributes GetOrderAttributes(this IOrder order)
        {
            // A null order yields null attributes rather than an exception.
            if(order == null)
            {
                return null;
            }

            // When GetCheckinData returns null, BeforeTotalPoints is left null.
            var checkinPlugin = order.GetCheckinData();

            var attributes = new PurchaseAttributes
            {
                PaymentType = order.GetPaymentType(),
                DeliveryType = order.GetDeliveryType(),
                OpenDateTime = order.OpenTime,
                CloseDateTime = order.CloseTime,
                CashierId = order.Cashier?.Id,
                WaiterId = order.Waiter?.Id,
                BeforeTotalPoints = checkinPlugin?.TotalPoints,
                NotDiscount = order.GetNotDiscountValue(),
                Timeout = order.GetTimeoutValue(),
                Premium = order.GetPremiumValue()
            };

            return attributes;
        }

        private static string GetPremiumValue(this IOrder order)
        {
            try
            {
                var premiumStatus = order.GetPremiumStatus();
                // Only an Activated premium status gives "true"; every other status gives null.
                return (premiumStatus == Awesome.Iiko.MtsClients.Enum.PremiumStatus.Activated)
                    ? "true"
                    : null;
            }
            catch(Exception e)
            {
                Log.Error(e, "An error occurred while attempting to determine the value of the Premium attribute: {ErrorMessage}", e.Message);
            }

            return null;
        }

        private static string GetTimeoutValue(this IOrder order)
        {
            try
            {
                // The value is lower-cased, so data whose string is "True" becomes "true"; missing
                // data gives null.
                return order.GetTimeoutData()?.ToString().ToLower();
            }
            catch(Exception e)
            {
                Log.Error(e, "An error occurred while attempting to determine the value of the Timeout attribute: {ErrorMessage}", e.Message);
            }

            return null;
        }

        private static string GetNotDiscountValue(this IOrder order)
        {
            string notDiscount = null;

            try
            {
                // Orders with no payments give null, not "true".
                if(order.Payments.Any() == false)
                {
                    return null;
                }

                // NotDiscount is "true" only when there are payments and the SailPlay discount
                // points count is zero or less; otherwise it stays null.
                if(order.GetSailPlayDiscountPointsCount() <= 0)
                {
                    notDiscount = "true";
                }
            }
            catch(Exception e)
            {
                Log.Error(e, "An error occurred while attempting to determine the value of the NotDiscount attribute: {ErrorMessage}", e.Message);
            }

            return notDiscount;
        }

        private static string GetDeliveryType(this IOrder order)
        {
            // Non-delivery orders are reported as "Common"; a delivery order reports its service
            // type name, or "Delivery" when reading it throws, for example when OrderType is null.
            var deliveryOrder = order as IDeliveryOrder;

            if(deliveryOrder == null)
            {
                return "Common";
            }

            try
            {
                return deliveryOrder.OrderType.OrderServiceType.ToString();
            }
            catch(Exception)
            {
                return "Delivery";
            }
        }

        private static string GetPaymentType(this IOrder order)
        {
            try
            {
                var discountPaymentType = PluginContext.Operations.GetSailPlayDiscountPaymentType();
                var pointsPaymentType = PluginContext.Operations.GetSailPlayPaymentType();

                // SailPlay discount and points payments are excluded so only other payment methods
                // decide the type, reduced to their distinct payment kinds.
                var groupByPaymentKind = order.Payments
                    .Where(item => item.Type.Id != discountPaymentType.Id)
                    .Where(item => item.Type.Id != pointsPaymentType.Id)
                    .GroupBy(item => item.Type.Kind)
                    .Select(item => item.Key);

                var paymentKindsCount = groupByPaymentKind?.Count() ?? 0;

                // One kind returns its name, so two cash payments give the cash kind; cash plus
                // card gives "Combined"; no remaining payments, or any exception, give "None".
                if(paymentKindsCount == 1)
                {
                    var paymentKind = groupByPaymentKind.First();
                    return paymentKind.ToString();
                }
                
                if(paymentKindsCount > 1)
                {
                    return "Combined";
                }

                return "None";
            }
            catch(Exception)
            {
                return "None";
            }
        }
        
    }
}
