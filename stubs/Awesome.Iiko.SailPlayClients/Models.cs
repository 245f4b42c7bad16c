// Stand-in for the maker's Awesome.Iiko.SailPlayClients library: configuration and the models inside requests and answers.
using System;
using System.Collections.Generic;

namespace Awesome.Iiko.SailPlayClients.Models
{
    public class SailPlayConfig
    {
        public string Server { get; set; }

        public string PinCode { get; set; }

        public string StoreDepartmentId { get; set; }

        public string StoreDepartmentKey { get; set; }
    }

    /// <summary>A cart line sent for calculation or purchase; Price is the line total (unit price × quantity).</summary>
    public class CartPosition
    {
        public int Num { get; set; }

        public string Sku { get; set; }

        public decimal Quantity { get; set; }

        public decimal Price { get; set; }
    }

    public class PurchaseAttributes
    {
        public string PaymentType { get; set; }

        public string DeliveryType { get; set; }

        public DateTime? OpenDateTime { get; set; }

        public DateTime? CloseDateTime { get; set; }

        public Guid? CashierId { get; set; }

        public Guid? WaiterId { get; set; }

        public int? BeforeTotalPoints { get; set; }

        public string NotDiscount { get; set; }

        public string Timeout { get; set; }

        public string Premium { get; set; }
    }

    public class UserPoints
    {
        public int Confirmed { get; set; }
    }

    public class HistoryRow
    {
        public DateTimeOffset ActionDate { get; set; }

        /// <summary>"purchase", "registration", "extra", "gift_purchase".</summary>
        public string Action { get; set; }

        public string Name { get; set; }

        public string OrderNum { get; set; }

        public decimal Price { get; set; }

        /// <summary>Points earned.</summary>
        public int PointsDelta { get; set; }

        /// <summary>Points spent.</summary>
        public int DebitedPointsDelta { get; set; }
    }

    public class UserTag
    {
        public string Name { get; set; }

        public string Kind { get; set; }

        public bool IsChainsEvent { get; set; }

        public bool IsCampaignsEvent { get; set; }

        public DateTimeOffset CreateDate { get; set; }
    }

    public class MarketingAction
    {
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>2 is active.</summary>
        public int Status { get; set; }

        public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();
    }

    public class MarketingActionInfo
    {
        public string Name { get; set; }

        public decimal? RemainingCount { get; set; }

        public decimal? RemainingDiscount { get; set; }

        public decimal? RemainingQuantity { get; set; }
    }

    public class UserAttributesResult
    {
        public List<UserAttributesResultValue> FavouriteDish { get; set; } = new List<UserAttributesResultValue>();

        public List<UserAttributesResultValue> RecommendedDish { get; set; } = new List<UserAttributesResultValue>();

        public List<UserAttributesResultValue> BonusDish { get; set; } = new List<UserAttributesResultValue>();
    }

    /// <summary>Value holds product SKUs separated by commas (read with <c>GetSkus()</c>).</summary>
    public class UserAttributesResultValue
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    public class Promocode
    {
        public string Number { get; set; }

        public bool CanBeApplied { get; set; }
    }

    public class CalcCart
    {
        public List<CalcPosition> Positions { get; set; } = new List<CalcPosition>();

        public decimal TotalPrice { get; set; }

        /// <summary>The most points the guest may spend on this cart: the balance capped at the discounted total.</summary>
        public int TotalDiscountPointsMaxForUser { get; set; }

        /// <summary>The points asked for, capped at the maximum.</summary>
        public int TotalDiscountPoints { get; set; }
    }

    /// <summary>Price is the line total before discounts, NewPrice after the promocode discount (points are not in it).</summary>
    public class CalcPosition
    {
        public int Num { get; set; }

        public string Sku { get; set; }

        public decimal Quantity { get; set; }

        public decimal Price { get; set; }

        public decimal NewPrice { get; set; }
    }

    public class CalcGift
    {
        public Guid Sku { get; set; }

        public decimal Price { get; set; }
    }
}
