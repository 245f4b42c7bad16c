// Stand-in for the maker's Awesome.Iiko.SailPlayClients library: the clients' interfaces as the plug-in calls them.
using System.Collections.Generic;
using Awesome.Iiko.SailPlayClients.Models;
using Awesome.Iiko.SailPlayClients.Params;
using Awesome.Iiko.SailPlayClients.ResponceContent;
using RestSharp;

namespace Awesome.Iiko.SailPlayClients.Interfaces
{
    public interface IUserClient
    {
        /// <summary>history = 1 fills <see cref="UserData.History"/>.</summary>
        RestResponse<UserData> GetUserInfo(KeyValuePair<UserIdParam, object> user, int history = 0);

        RestResponse<UserData> CreateUser(Dictionary<UserIdParam, object> user);

        RestResponse<UserData> UpdateUser(KeyValuePair<UserIdParam, object> user, Dictionary<UpdateUserParam, object> values);

        /// <summary>Moves the "from" guest's card, points and history to the "to" guest and removes the "from" guest.</summary>
        RestResponse<UserData> MergeUsers(KeyValuePair<FromUserParam, object> from, KeyValuePair<ToUserParam, object> to);

        RestResponse<UserTagsResponceContent> GetUserTags(KeyValuePair<UserIdParam, object> user);

        RestResponse<UserTagsResponceContent> GetUserTags(string phone);

        RestResponse<MarketingActionsResponceContent> GetMarketingActions(string phone);

        RestResponse<ActionsBalanceResponceContent> GetUserActionsBalance(KeyValuePair<UserIdParam, object> user);

        RestResponse<UserAttributesResponceContent> GetUserAttributes(string phone);
    }

    public interface ISenderClient
    {
        RestResponse<SmsCodeResponceContent> SendSmsCode(string phone);
    }

    public interface IPurchaseClient
    {
        RestResponse<CalcResponceContent> MarketingActionsCalc(List<CartPosition> cart, KeyValuePair<UserIdParam, object>? user, int points, string[] promocodes);

        RestResponse<PurchaseResponceContent> CreatePurchase(Dictionary<CreatePurchaseParam, object> purchase, KeyValuePair<UserIdParam, object>? user = null);

        RestResponse<PurchaseResponceContent> DeletePurchase(string orderNum);
    }

    public interface IPromocodeClient
    {
        RestResponse<PromocodesResponceContent> SearchPromocode(string promocode, KeyValuePair<UserIdParam, object> user);
    }
}
