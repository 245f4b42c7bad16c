// Stand-in for the maker's Awesome.Iiko.SailPlayClients library: the clients, calling the SailPlay server over HTTP.
using System.Collections.Generic;
using Awesome.Iiko.SailPlayClients.Base;
using Awesome.Iiko.SailPlayClients.Interfaces;
using Awesome.Iiko.SailPlayClients.Models;
using Awesome.Iiko.SailPlayClients.Params;
using Awesome.Iiko.SailPlayClients.ResponceContent;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Awesome.Iiko.SailPlayClients.Clients
{
    public class UserClient : BaseClient, IUserClient
    {
        public UserClient(SailPlayConfig config) : base(config)
        {
        }

        private static KeyValuePair<UserIdParam, object> ByPhone(string phone)
            => new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, phone);

        public RestResponse<UserData> GetUserInfo(KeyValuePair<UserIdParam, object> user, int history = 0)
            => Post<UserData>("users/info", new JObject { ["user"] = WireFormat.UserId(user), ["history"] = history });

        public RestResponse<UserData> CreateUser(Dictionary<UserIdParam, object> user)
            => Post<UserData>("users/add", new JObject { ["user"] = WireFormat.Keyed(user) });

        public RestResponse<UserData> UpdateUser(KeyValuePair<UserIdParam, object> user, Dictionary<UpdateUserParam, object> values)
            => Post<UserData>("users/update", new JObject { ["user"] = WireFormat.UserId(user), ["values"] = WireFormat.Keyed(values) });

        public RestResponse<UserData> MergeUsers(KeyValuePair<FromUserParam, object> from, KeyValuePair<ToUserParam, object> to)
            => Post<UserData>("users/merge", new JObject { ["from"] = WireFormat.Keyed(new[] { from }), ["to"] = WireFormat.Keyed(new[] { to }) });

        public RestResponse<UserTagsResponceContent> GetUserTags(KeyValuePair<UserIdParam, object> user)
            => Post<UserTagsResponceContent>("users/tags", new JObject { ["user"] = WireFormat.UserId(user) });

        public RestResponse<UserTagsResponceContent> GetUserTags(string phone)
            => GetUserTags(ByPhone(phone));

        public RestResponse<MarketingActionsResponceContent> GetMarketingActions(string phone)
            => Post<MarketingActionsResponceContent>("users/marketing-actions", new JObject { ["user"] = WireFormat.UserId(ByPhone(phone)) });

        public RestResponse<ActionsBalanceResponceContent> GetUserActionsBalance(KeyValuePair<UserIdParam, object> user)
            => Post<ActionsBalanceResponceContent>("users/actions-balance", new JObject { ["user"] = WireFormat.UserId(user) });

        public RestResponse<UserAttributesResponceContent> GetUserAttributes(string phone)
            => Post<UserAttributesResponceContent>("users/attributes", new JObject { ["user"] = WireFormat.UserId(ByPhone(phone)) });
    }

    public class SenderClient : BaseClient, ISenderClient
    {
        public SenderClient(SailPlayConfig config) : base(config)
        {
        }

        public RestResponse<SmsCodeResponceContent> SendSmsCode(string phone)
            => Post<SmsCodeResponceContent>("sms/send-code", new JObject { ["phone"] = phone });
    }

    public class PurchaseClient : BaseClient, IPurchaseClient
    {
        public PurchaseClient(SailPlayConfig config) : base(config)
        {
        }

        public RestResponse<CalcResponceContent> MarketingActionsCalc(List<CartPosition> cart, KeyValuePair<UserIdParam, object>? user, int points, string[] promocodes)
            => Post<CalcResponceContent>("purchases/calc", new JObject
            {
                ["cart"] = JToken.FromObject(cart ?? new List<CartPosition>(), WireFormat.Serializer),
                ["user"] = WireFormat.UserId(user),
                ["points"] = points,
                ["promocodes"] = new JArray(promocodes ?? new string[0])
            });

        public RestResponse<PurchaseResponceContent> CreatePurchase(Dictionary<CreatePurchaseParam, object> purchase, KeyValuePair<UserIdParam, object>? user = null)
            => Post<PurchaseResponceContent>("purchases/new", new JObject { ["purchase"] = WireFormat.Keyed(purchase), ["user"] = WireFormat.UserId(user) });

        public RestResponse<PurchaseResponceContent> DeletePurchase(string orderNum)
            => Post<PurchaseResponceContent>("purchases/delete", new JObject { ["order_num"] = orderNum });
    }

    public class PromocodeClient : BaseClient, IPromocodeClient
    {
        public PromocodeClient(SailPlayConfig config) : base(config)
        {
        }

        public RestResponse<PromocodesResponceContent> SearchPromocode(string promocode, KeyValuePair<UserIdParam, object> user)
            => Post<PromocodesResponceContent>("promocodes/search", new JObject { ["promocode"] = promocode, ["user"] = WireFormat.UserId(user) });
    }
}
