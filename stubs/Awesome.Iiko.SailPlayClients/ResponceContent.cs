// Stand-in for the maker's Awesome.Iiko.SailPlayClients library: the answers of the SailPlay server.
using System;
using System.Collections.Generic;
using Awesome.Iiko.SailPlayClients.Base;
using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.Models;

namespace Awesome.Iiko.SailPlayClients.ResponceContent
{
    public class UserData : BaseResponceContent
    {
        public string Phone { get; set; }

        /// <summary>The guest's card number.</summary>
        public string OriginUserId { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        public Gender Sex { get; set; }

        public DateTime? BirthDate { get; set; }

        public UserPoints Points { get; set; }

        /// <summary>Filled when asked with history = 1.</summary>
        public List<HistoryRow> History { get; set; } = new List<HistoryRow>();
    }

    public class UserTagsResponceContent : BaseResponceContent
    {
        public List<UserTag> Events { get; set; } = new List<UserTag>();
    }

    public class MarketingActionsResponceContent : BaseResponceContent
    {
        public List<MarketingAction> MarketingActions { get; set; } = new List<MarketingAction>();
    }

    public class ActionsBalanceResponceContent : BaseResponceContent
    {
        public List<MarketingActionInfo> MarketingActionInfo { get; set; } = new List<MarketingActionInfo>();
    }

    public class UserAttributesResponceContent : BaseResponceContent
    {
        public UserAttributesResult Result { get; set; }
    }

    public class SmsCodeResponceContent : BaseResponceContent
    {
        public string SmsCode { get; set; }
    }

    public class PromocodesResponceContent : BaseResponceContent
    {
        public List<Promocode> Promocodes { get; set; } = new List<Promocode>();
    }

    public class PurchaseResponceContent : BaseResponceContent
    {
        /// <summary>The history row the purchase made (or, on deletion, removed).</summary>
        public HistoryRow Purchase { get; set; }
    }

    public class CalcResponceContent : BaseResponceContent
    {
        public CalcCart Cart { get; set; }

        /// <summary>Products given by the applied promocode, to add at the given price.</summary>
        public List<CalcGift> Gifts { get; set; } = new List<CalcGift>();
    }
}
