/*
 * Holds a loyalty guest's check-in snapshot (phone, origin id, confirmed points, names, SMS flag)
 * that is serialized with Newtonsoft.Json, and builds display lists from it by querying
 * PluginContext.UserClient with the stored phone. Tags, subscriptions, privileges, history,
 * product lists and personal actions each follow the same shape: one or two requests, a status
 * check, a LINQ query, and on any caught exception a log entry and an empty sequence.
 * GetPointsHistory and GetOrdersHistory both derive from GetHistory, which relies on
 * GetSailPlayUserData. TryGetOrCreateIikoGuestFromThis links the data to the front's client list
 * by searching for a client by phone and card number, and creates one through an edit session if
 * none matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Awesome.Iiko.SailPlayClients;
using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.Params;
using Awesome.Iiko.SailPlayClients.ResponceContent;
using Awesome.Iiko.SailPlayClients.Models;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Exceptions;
using Serilog;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Helpers;

namespace SailPlayPlugin.App.Models
{
    public class CheckinData
    {
        [JsonProperty("user_phone")]
        public string UserPhone { get; set; }
        
        [JsonProperty("origin_user_id")]
        public string OriginId { get; set; }
        
        [JsonProperty("is_need_sms_verification")]
        public bool IsNeedSmsVerification { get; set; }
        
        [JsonProperty("total_points")]
        public int TotalPoints { get; set; }
        
        [JsonProperty("last_name")]
        public string FirstName { get; set; }
        
        [JsonProperty("middle_name")]
        public string MiddleName { get; set; }

        /// <summary>
        /// Builds a snapshot from a loyalty user record; when Points is null the confirmed balance
        /// falls back to 0, so TotalPoints is never left unset.
        /// </summary>
        public static CheckinData Parse(UserData userData, bool isSms = false) =>
            new CheckinData
            {
                IsNeedSmsVerification = isSms,
                UserPhone = userData.Phone,
                OriginId = userData.OriginUserId,
                TotalPoints = userData.Points?.Confirmed ?? 0,
                FirstName = userData.FirstName,
                MiddleName = userData.MiddleName
            };
        
        /// <summary>
        /// Looks the user up by phone; returns null when the response itself is null, and callers
        /// such as GetHistory check Status on the result.
        /// </summary>
        public UserData GetSailPlayUserData() =>
            PluginContext.UserClient.GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, UserPhone), 1)?.Data;

        /// <summary>
        /// Only the request and the building of the query sit inside the try; the Where and Select
        /// run later, when the caller enumerates the result.
        /// </summary>
        public IEnumerable<string> GetTags()
        {
            try
            {
                var userTagsResponce = PluginContext.UserClient.GetUserTags(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, UserPhone)).Data;

                // Keeps only events of kind "flag" that are marked as both chain and campaign
                // events, and yields their names.
                if (userTagsResponce != null && userTagsResponce.Status == ResponceStatus.Ok)
                    return userTagsResponce.Events
                        .Where(item => item.Kind == "flag" && item.IsChainsEvent && item.IsCampaignsEvent)
                        .Select(item => item.Name);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get guest tags: {ErrorMessage}", e.Message);
            }

            return new List<string>().AsEnumerable();
        }

        /// <summary>
        /// A subscription needs two successful responses, marketing actions and user tags, for the
        /// same phone; if either fails, an empty sequence is returned.
        /// </summary>
        public IEnumerable<SubscriptionItem> GetSubscriptions()
        {
            try
            {
                var marketingActionsResponse = PluginContext.UserClient.GetMarketingActions(UserPhone)?.Data;
                var userTagResponse = PluginContext.UserClient.GetUserTags(UserPhone)?.Data;

                // Each ContainsKey check comes before the indexer that reads that key, so actions
                // without "type", "period" or "tag_name" are dropped instead of throwing on
                // lookup.
                if (marketingActionsResponse != null && marketingActionsResponse.Status == ResponceStatus.Ok &&
                    userTagResponse != null && userTagResponse.Status == ResponceStatus.Ok)
                    return marketingActionsResponse.MarketingActions
                        .Where(item => item.Attributes.ContainsKey("type"))
                        .Where(item => item.Attributes["type"].Equals("My Subscription", StringComparison.OrdinalIgnoreCase))
                        .Where(item => item.Attributes.ContainsKey("period"))
                        .Where(item => item.Attributes.ContainsKey("tag_name"))
                        .Join(
                            userTagResponse.Events,
                            action => action.Attributes["tag_name"],
                            tag => tag.Name,
                            SubscriptionItem.Create)
                        .Where(item => item.DaysLeft > 0);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get guest subscriptions: {ErrorMessage}", e.Message);
            }
            
            return new List<SubscriptionItem>().AsEnumerable();
        }

        /// <summary>
        /// Turns the user's action balances into privilege rows with a count and a localized unit.
        /// </summary>
        public IEnumerable<PrivilegeItem> GetPrivilege()
        {
            try
            {
                var actionsBalanceResponse = PluginContext.UserClient.GetUserActionsBalance(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, UserPhone)).Data;

                if (actionsBalanceResponse != null && actionsBalanceResponse.Status == ResponceStatus.Ok)
                    return actionsBalanceResponse.MarketingActionInfo
                        .Where(item =>
                        {
                            if (item.RemainingCount != null)
                                return item.RemainingDiscount == null && item.RemainingQuantity == null;
                            
                            if (item.RemainingDiscount != null)
                                return item.RemainingCount == null && item.RemainingQuantity == null;
                            
                            if (item.RemainingQuantity != null)
                                return item.RemainingCount == null && item.RemainingDiscount == null;

                            return false;
                        })
                        .Select(item =>
                        {
                            var privilegeItem = new PrivilegeItem {Description = item.Name};

                            // The filter above guarantees exactly one branch matches, so every
                            // item gets a Count and a unit: checks, currency or positions.
                            if (item.RemainingCount != null)
                            {
                                privilegeItem.Count = (int) item.RemainingCount.Value;
                                privilegeItem.CountPrefix = CultureHelper.GetCultureString("string_pcs_checks");
                            }
                            else if (item.RemainingDiscount != null)
                            {
                                privilegeItem.Count = (int) item.RemainingDiscount.Value;
                                privilegeItem.CountPrefix = CultureHelper.GetCultureString("string_currency");
                            }
                            else if (item.RemainingQuantity != null)
                            {
                                privilegeItem.Count = (int) item.RemainingQuantity.Value;
                                privilegeItem.CountPrefix = CultureHelper.GetCultureString("string_positions");
                            }
                            
                            return privilegeItem;
                        });
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get guest privileges: {ErrorMessage}", e.Message);
            }
            
            return new List<PrivilegeItem>().AsEnumerable();
        }
        
        /// <summary>
        /// Returns the raw history rows of the user record, or an empty sequence when the lookup
        /// fails or its status is not Ok.
        /// </summary>
        public IEnumerable<HistoryRow> GetHistory()
        {
            try
            {
                var userData = GetSailPlayUserData();
                
                if (userData != null && userData.Status == ResponceStatus.Ok)
                    return userData.History;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get guest history: {ErrorMessage}", e.Message);
            }
            
            return new List<HistoryRow>().AsEnumerable();
        }
        
        /// <summary>
        /// Builds a newest-first points ledger with a running balance, walking back from the
        /// current confirmed total.
        /// </summary>
        public IEnumerable<PointsHistory> GetPointsHistory()
        {
            try
            {
                var history = GetHistory();
                // Every row that spent points gets a second "purchase_debited" entry with the
                // spent amount negated; for example, a purchase earning 10 and spending 50 yields
                // one entry of +10 and one of -50.
                var debitedPurchases = history
                    .Where(item => item.DebitedPointsDelta > 0)
                    .Select(item =>
                        new PointsHistory
                        {
                            DateTime = item.ActionDate.DateTime,
                            OrderNum = PrettifyOrderNum(item.OrderNum),
                            Name = item.Name,
                            Action = "purchase_debited",
                            DeltaPoints = item.DebitedPointsDelta * -1 // Invert for UI
                        });
                var purchases = history
                    .Select(item =>
                        new PointsHistory
                        {
                            DateTime = item.ActionDate.DateTime,
                            OrderNum = PrettifyOrderNum(item.OrderNum),
                            Name = item.Name,
                            Action = item.Action,
                            DeltaPoints = item.PointsDelta
                        }
                    ).ToList();
                
                // Appending here enumerates the deferred debited query, so the list ends up
                // holding every earning row followed by the debited rows before sorting.
                purchases.AddRange(debitedPurchases);

                // The newest entry shows the current total, and each older entry shows the balance
                // after the newer deltas are removed: with 100 points, a newest delta of +20 and a
                // next of -30, the balances are 100, then 80.
                var currentPoints = (int?) TotalPoints;
                
                return purchases
                    .OrderByDescending(item => item.DateTime)
                    .Select((item, index) =>
                    {
                        // Id is the position in the date-sorted order, starting at 0.
                        item.Id = index;
                        // Both purchase kinds share the purchase title format filled with the
                        // prettified order number; unknown actions get an empty title.
                        item.Title = item.Action switch
                        {
                            "gift_purchase" => CultureHelper.GetCultureString("string_gift_purchase_history_title"),
                            "purchase_debited" => string.Format(CultureHelper.GetCultureString("string_purchase_history_title"), item.OrderNum),
                            "purchase" => string.Format(CultureHelper.GetCultureString("string_purchase_history_title"), item.OrderNum),
                            "extra" => CultureHelper.GetCultureString("string_extra_history_title"),
                            "registration" => CultureHelper.GetCultureString("string_registration_history_title"),
                            _ => string.Empty
                        };
                        // For extra, registration and unknown actions, the description falls back
                        // to the history row's own Name.
                        item.Description = item.Action switch
                        {
                            "gift_purchase" => CultureHelper.GetCultureString("string_gift_purchase_history_description"),
                            "purchase_debited" => CultureHelper.GetCultureString("string_purchase_debited_history_description"),
                            "purchase" => CultureHelper.GetCultureString("string_purchase_history_description"),
                            "extra" => item.Name,
                            "registration" => item.Name,
                            _ => item.Name
                        };
                        item.CurrentPointBalance = currentPoints;
                        // Subtracting after assignment makes the next, older entry show the
                        // balance as it was before this entry's delta.
                        currentPoints -= item.DeltaPoints;
                        return item;
                    });
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get guest history: {ErrorMessage}", e.Message);
            }
            
            return new List<PointsHistory>().AsEnumerable();
        }
        
        /// <summary>
        /// Lists only "purchase" rows, newest first, numbered from 1, with date and time as
        /// separate strings and the price with two decimals.
        /// </summary>
        public IEnumerable<OrderHistory> GetOrdersHistory()
        {
            try
            {
                return GetHistory()
                    .Where(item => item.Action == "purchase")
                    .OrderByDescending(item => item.ActionDate)
                    .Select((item, index) =>
                        new OrderHistory
                        {
                            Id = index + 1,
                            Date = item.ActionDate.ToString("dd.MM.yyyy"),
                            Time = item.ActionDate.ToString("HH:mm"),
                            OrderNum = PrettifyOrderNum(item.OrderNum),
                            OrderPrice = item.Price.ToString("F2")
                        });
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get guest history: {ErrorMessage}", e.Message);
            }
            
            return new List<OrderHistory>().AsEnumerable();
        }

        /// <summary>
        /// Favorite, recommended and bonus lists all go through GetProductListFromUserAttr and are
        /// capped at six products.
        /// </summary>
        public IEnumerable<Product> GetFavoriteProducts()
        {
            try
            {
                return GetProductListFromUserAttr(result => result.FavouriteDish).Take(6);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get list of guest's favorite dishes: {ErrorMessage}", e.Message);
            }
            
            return new List<Product>().AsEnumerable();
        }
        
        public IEnumerable<Product> GetRecommendationProducts()
        {
            try
            {
                return GetProductListFromUserAttr(result => result.RecommendedDish).Take(6);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get list of guest's recommended dishes: {ErrorMessage}", e.Message);
            }
            
            return new List<Product>().AsEnumerable();
        }
        
        public IEnumerable<Product> GetBonusProducts()
        {
            try
            {
                return GetProductListFromUserAttr(result => result.BonusDish).Take(6);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get list of guest gift dishes: {ErrorMessage}", e.Message);
            }
            
            return new List<Product>().AsEnumerable();
        }
        
        /// <summary>
        /// Returns up to three descriptions of active personal or coupon actions for the user.
        /// </summary>
        public IEnumerable<MarketingAction> GetPersonalActions()
        {
            try
            {
                var actionsResponse = PluginContext.UserClient.GetMarketingActions(UserPhone).Data;

                if (actionsResponse != null && actionsResponse.Status == ResponceStatus.Ok)
                    return actionsResponse.MarketingActions
                        .Where(item => item != null)
                        .Where(item => item.Status == 2)
                        .Where(item => !string.IsNullOrWhiteSpace(item.Name))
                        .Where(item =>
                            item.Attributes.Any(attribute => attribute.Key.Equals("type", StringComparison.OrdinalIgnoreCase)) &&
                            item.Attributes.Any(attribute => attribute.Value.Equals("coupon", StringComparison.OrdinalIgnoreCase)) ||
                            item.Attributes.Any(attribute => attribute.Key.Equals("Personal", StringComparison.OrdinalIgnoreCase)) &&
                            item.Attributes.Any(attribute => attribute.Value.Equals("1", StringComparison.OrdinalIgnoreCase)))
                        .Select(item => new MarketingAction {Description = item?.Name ?? CultureHelper.GetCultureString("string_no_description")})
                        .Take(3);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get list of guest's personal shares: {ErrorMessage}", e.Message);
            }

            return new List<MarketingAction>().AsEnumerable();
        }

        /// <summary>
        /// Returns null without searching when the first name or phone is blank; otherwise it finds
        /// or creates a matching client.
        /// </summary>
        public IClient TryGetOrCreateIikoGuestFromThis(IOperationService operationService)
        {
            IClient iikoGuest = null;
            
            try
            {
                if (string.IsNullOrWhiteSpace(FirstName))
                    return iikoGuest;
                
                if (string.IsNullOrWhiteSpace(UserPhone))
                    return iikoGuest;

                iikoGuest = CreateIikoGuestFromThis(operationService);
            }
            catch (EntityAlreadyInUseException)
            {
                PluginContext.Operations.TryEditCurrentOrder((arg) =>
                {
                    iikoGuest = CreateIikoGuestFromThis(arg.OperationService);
                });
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to link promo code as iikoCard coupon: {ErrorMessage}", e.Message);
            }

            return iikoGuest;
        }

        /// <summary>
        /// Keeps the part before the first " / " and prefixes "№": "123 / abc" becomes "№123". A
        /// null order number gives just "№", because the whole ?. chain yields null.
        /// </summary>
        private string PrettifyOrderNum(string orderNum)
        {
            try
            {
                return "№" + orderNum?.Split(new[] {" / "}, 2, StringSplitOptions.None)[0];
            }
            catch (Exception e)
            {
                Log.Warning("Failed to get order number: {ErrorMessage}", e.Message);
                // Prevent app from crashing
                return CultureHelper.GetCultureString("string_failed_to_get_order_number");
            }
        }

        /// <summary>
        /// Reads the user's attributes and takes the Value of the first entry in the list chosen by
        /// listGenerator, then maps its SKUs to products. Any missing step returns an empty
        /// sequence.
        /// </summary>
        private IEnumerable<Product> GetProductListFromUserAttr(Func<UserAttributesResult, List<UserAttributesResultValue>> listGenerator)
        {
            try
            {
                var userAttributeResponse = PluginContext.UserClient.GetUserAttributes(UserPhone)?.Data;

                if (userAttributeResponse == null || userAttributeResponse.Status != ResponceStatus.Ok)
                    return Enumerable.Empty<Product>();
                if (userAttributeResponse.Result == null)
                    return Enumerable.Empty<Product>();

                var list = listGenerator.Invoke(userAttributeResponse.Result);
                var product = list.FirstOrDefault();
                
                if (product == null)
                    return Enumerable.Empty<Product>();
                
                var value = product.Value;
                
                if (value == null)
                    return Enumerable.Empty<Product>();
                
                // Each SKU is parsed as a Guid and resolved through Product.Parse; a SKU that
                // fails either step becomes null and is filtered out, so one bad entry does not
                // drop the rest.
                return value.GetSkus()
                    .Select(item =>
                    {
                        try
                        {
                            return Product.Parse(Guid.Parse(item));
                        }
                        catch (Exception)
                        {
                            return null;
                        }
                    })
                    .Where(item => item != null);
            }
            catch (Exception)
            {
                return Enumerable.Empty<Product>();
            }
        }

        /// <summary>
        /// Searches clients by phone and takes the first whose CardNumber equals OriginId; it
        /// returns null when none matches or the search throws.
        /// </summary>
        private IClient TryFindIikoGuestFromThis()
        {
            try
            {
                return PluginContext.Operations.SearchClients(
                    PluginContext.Credentials,
                    UserPhone,
                    SearchType.ByPhone,
                    ClientFields.Phone)
                    .FirstOrDefault(item => item.CardNumber == OriginId);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get guest information: {ErrorMessage}", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Creates the client only when the search finds none, then searches again, so the result
        /// is whatever TryFindIikoGuestFromThis returns after any submit.
        /// </summary>
        private IClient CreateIikoGuestFromThis(IOperationService operationService)
        {
            // Test if guest doesn't exist
            if (TryFindIikoGuestFromThis() == null)
            {
                // Uses the passed operation service when given, for example the one from
                // TryEditCurrentOrder, and otherwise the plugin's global operations.
                var iikoTransaction = (operationService ?? PluginContext.Operations).CreateEditSession();
                // The new client gets a fresh Guid, the first name, the phone as its only and main
                // phone, OriginId, and the current local time.
                iikoTransaction.CreateClient(
                    Guid.NewGuid(),
                    FirstName,
                    new List<PhoneDto>
                    {
                        new PhoneDto
                        {
                            IsMain = true,
                            PhoneValue = UserPhone
                        }
                    },
                    OriginId,
                    DateTime.Now
                );
                // Submitting before the second search lets that search see the newly created
                // client.
                iikoTransaction.SubmitChanges(null);
            }
            
            return TryFindIikoGuestFromThis();
        }
    }
}
