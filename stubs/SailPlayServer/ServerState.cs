// Stand-in for the SailPlay, MTS Premium and plug-in update servers: the in-memory state, seeded from seed.json, and its rules.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Awesome.Iiko.MtsClients.Enum;
using Awesome.Iiko.MtsClients.ResponceContent;
using Awesome.Iiko.SailPlayClients.Base;
using Awesome.Iiko.SailPlayClients.Enums;
using Awesome.Iiko.SailPlayClients.Models;
using Awesome.Iiko.SailPlayClients.ResponceContent;
using Newtonsoft.Json.Linq;

namespace SailPlayServer
{
    public class Seed
    {
        public List<Guest> Guests { get; set; } = new List<Guest>();

        public List<MarketingAction> MarketingActions { get; set; } = new List<MarketingAction>();

        public List<PromocodeEntry> Promocodes { get; set; } = new List<PromocodeEntry>();

        public Dictionary<Guid, PremiumStatus> MtsLinks { get; set; } = new Dictionary<Guid, PremiumStatus>();

        /// <summary>project name → release type → latest version.</summary>
        public Dictionary<string, Dictionary<string, string>> Versions { get; set; } = new Dictionary<string, Dictionary<string, string>>();
    }

    public class Guest
    {
        public string Phone { get; set; }

        public string CardNumber { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        public Gender Sex { get; set; }

        public DateTime? BirthDate { get; set; }

        public int Points { get; set; }

        public List<SeedTag> Tags { get; set; } = new List<SeedTag>();

        public UserAttributesResult Attributes { get; set; } = new UserAttributesResult();

        public List<MarketingActionInfo> Privileges { get; set; } = new List<MarketingActionInfo>();

        public List<HistoryRow> History { get; set; } = new List<HistoryRow>();
    }

    /// <summary>A tag whose CreateDate may be given as days before the server's start.</summary>
    public class SeedTag : UserTag
    {
        public int? DaysAgo { get; set; }
    }

    public class PromocodeEntry
    {
        public string Number { get; set; }

        public decimal DiscountPercent { get; set; }

        public bool CanBeApplied { get; set; }

        public Guid? GiftSku { get; set; }

        public decimal GiftPrice { get; set; }
    }

    public class ServerState
    {
        private const decimal EarnedShare = 0.05m;

        private readonly object _lock = new object();
        private readonly Random _random = new Random();
        private readonly Seed _seed;
        private readonly Dictionary<string, Purchase> _purchases = new Dictionary<string, Purchase>();
        private readonly Dictionary<string, Func<JObject, BaseResponceContent>> _routes;

        private class Purchase
        {
            public Guest Guest;
            public HistoryRow Row;
        }

        public ServerState(Seed seed)
        {
            _seed = seed;
            foreach (var tag in _seed.Guests.SelectMany(guest => guest.Tags).Where(tag => tag.DaysAgo != null))
                tag.CreateDate = DateTimeOffset.Now.AddDays(-tag.DaysAgo.Value);

            _routes = new Dictionary<string, Func<JObject, BaseResponceContent>>
            {
                ["users/info"] = UserInfo,
                ["users/add"] = AddUser,
                ["users/update"] = UpdateUser,
                ["users/merge"] = MergeUsers,
                ["users/tags"] = body => WithGuest(body, guest => new UserTagsResponceContent { Events = guest.Tags.Cast<UserTag>().ToList() }),
                ["users/marketing-actions"] = body => WithGuest(body, guest => new MarketingActionsResponceContent { MarketingActions = _seed.MarketingActions }),
                ["users/actions-balance"] = body => WithGuest(body, guest => new ActionsBalanceResponceContent { MarketingActionInfo = guest.Privileges }),
                ["users/attributes"] = body => WithGuest(body, guest => new UserAttributesResponceContent { Result = guest.Attributes }),
                ["sms/send-code"] = SendSmsCode,
                ["promocodes/search"] = SearchPromocode,
                ["purchases/calc"] = Calc,
                ["purchases/new"] = NewPurchase,
                ["purchases/delete"] = DeletePurchase
            };
        }

        public bool Handles(string path) => _routes.ContainsKey(path);

        public BaseResponceContent Handle(string path, JObject body)
        {
            lock (_lock)
                return _routes[path](body);
        }

        public PremiumStatusResponceContent PremiumStatus(string link)
        {
            var guid = Guid.TryParse(link, out var parsed) ? parsed : Guid.Empty;
            lock (_lock)
                return new PremiumStatusResponceContent
                {
                    Link = guid,
                    Status = _seed.MtsLinks.TryGetValue(guid, out var status) ? status : Awesome.Iiko.MtsClients.Enum.PremiumStatus.Failed
                };
        }

        public string LatestVersion(string project, string releaseType)
            => _seed.Versions.TryGetValue(project, out var types) && types.TryGetValue(releaseType, out var version) ? version : null;

        private static T Error<T>(string message) where T : BaseResponceContent, new()
            => new T { Status = ResponceStatus.Error, Message = message };

        private static bool IsPhone(string phone) => phone != null && Regex.IsMatch(phone, @"^7\d{10}$");

        private static string Id(JToken user, string key)
        {
            var value = (user as JObject)?[key];
            return value == null || value.Type == JTokenType.Null || string.IsNullOrWhiteSpace((string)value) ? null : ((string)value).Trim().Replace("+", "");
        }

        private static bool HasId(JToken user) => Id(user, "phone") != null || Id(user, "card_number") != null;

        private Guest Find(JToken user)
        {
            var phone = Id(user, "phone");
            var card = Id(user, "card_number");
            if (phone != null)
                return _seed.Guests.FirstOrDefault(guest => guest.Phone == phone);
            if (card != null)
                return _seed.Guests.FirstOrDefault(guest => guest.CardNumber == card);
            return null;
        }

        private BaseResponceContent WithGuest(JObject body, Func<Guest, BaseResponceContent> answer)
        {
            var guest = Find(body["user"]);
            if (guest == null)
                return Error<BaseResponceContent>("user not found");
            var result = answer(guest);
            result.Status = ResponceStatus.Ok;
            return result;
        }

        private static UserData ToUserData(Guest guest, bool withHistory) => new UserData
        {
            Status = ResponceStatus.Ok,
            Phone = guest.Phone,
            OriginUserId = guest.CardNumber,
            FirstName = guest.FirstName,
            MiddleName = guest.MiddleName,
            LastName = guest.LastName,
            Sex = guest.Sex,
            BirthDate = guest.BirthDate,
            Points = new UserPoints { Confirmed = guest.Points },
            History = withHistory ? guest.History.OrderByDescending(row => row.ActionDate).ToList() : new List<HistoryRow>()
        };

        private BaseResponceContent UserInfo(JObject body)
        {
            var guest = Find(body["user"]);
            return guest == null ? Error<UserData>("user not found") : ToUserData(guest, (int?)body["history"] == 1);
        }

        private BaseResponceContent AddUser(JObject body)
        {
            var phone = Id(body["user"], "phone");
            var card = Id(body["user"], "card_number");
            if (phone == null && card == null)
                return Error<UserData>("phone or card_number required");
            if (phone != null && !IsPhone(phone))
                return Error<UserData>("invalid phone");
            if (phone != null && _seed.Guests.Any(guest => guest.Phone == phone))
                return Error<UserData>("phone already registered");
            if (card != null && _seed.Guests.Any(guest => guest.CardNumber == card))
                return Error<UserData>("card already registered");

            var created = new Guest { Phone = phone, CardNumber = card };
            created.History.Add(new HistoryRow { ActionDate = DateTimeOffset.Now, Action = "registration", Name = "Registration" });
            _seed.Guests.Add(created);
            return ToUserData(created, false);
        }

        private BaseResponceContent UpdateUser(JObject body)
        {
            var guest = Find(body["user"]);
            if (guest == null)
                return Error<UserData>("user not found");

            foreach (var value in (body["values"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                if (value.Value.Type == JTokenType.Null)
                    continue;
                switch (value.Name)
                {
                    case "first_name": guest.FirstName = (string)value.Value; break;
                    case "middle_name": guest.MiddleName = (string)value.Value; break;
                    case "last_name": guest.LastName = (string)value.Value; break;
                    case "birth_date": guest.BirthDate = DateTime.Parse((string)value.Value, System.Globalization.CultureInfo.InvariantCulture).Date; break;
                    case "gender": guest.Sex = (Gender)Enum.Parse(typeof(Gender), (string)value.Value, true); break;
                    default: return Error<UserData>($"unknown field {value.Name}");
                }
            }

            return ToUserData(guest, false);
        }

        private BaseResponceContent MergeUsers(JObject body)
        {
            var from = Find(body["from"]);
            var to = Find(body["to"]);
            if (from == null || to == null)
                return Error<UserData>("user not found");
            if (from == to)
                return Error<UserData>("cannot merge a user into itself");

            to.CardNumber = from.CardNumber ?? to.CardNumber;
            to.Phone = to.Phone ?? from.Phone;
            to.Points += from.Points;
            to.History.AddRange(from.History);
            to.Tags.AddRange(from.Tags);
            foreach (var purchase in _purchases.Values.Where(item => item.Guest == from))
                purchase.Guest = to;
            _seed.Guests.Remove(from);
            return ToUserData(to, false);
        }

        private BaseResponceContent SendSmsCode(JObject body)
        {
            var phone = ((string)body["phone"])?.Trim().Replace("+", "");
            if (!IsPhone(phone))
                return Error<SmsCodeResponceContent>("invalid phone");
            var code = _random.Next(0, 10000).ToString("D4");
            Program.Print($"  SMS to {phone}: code {code}");
            return new SmsCodeResponceContent { Status = ResponceStatus.Ok, SmsCode = code };
        }

        private PromocodeEntry FindPromocode(string number)
            => _seed.Promocodes.FirstOrDefault(item => string.Equals(item.Number, number?.Trim(), StringComparison.OrdinalIgnoreCase));

        private BaseResponceContent SearchPromocode(JObject body)
        {
            var promocode = FindPromocode((string)body["promocode"]);
            if (promocode == null)
                return Error<PromocodesResponceContent>("promocode not found");
            return new PromocodesResponceContent
            {
                Status = ResponceStatus.Ok,
                Promocodes = { new Promocode { Number = promocode.Number, CanBeApplied = promocode.CanBeApplied } }
            };
        }

        /// <summary>The first known applicable promocode discounts every position; unknown or refused ones are ignored.</summary>
        private CalcCart Price(JToken cartToken, JToken promocodes, out PromocodeEntry applied)
        {
            applied = (promocodes as JArray ?? new JArray())
                .Select(item => item.Type == JTokenType.Null ? null : FindPromocode((string)item))
                .FirstOrDefault(item => item != null && item.CanBeApplied);
            var percent = applied?.DiscountPercent ?? 0;

            var cart = new CalcCart();
            foreach (var position in cartToken?.ToObject<List<CartPosition>>(WireFormat.Serializer) ?? new List<CartPosition>())
            {
                cart.Positions.Add(new CalcPosition
                {
                    Num = position.Num,
                    Sku = position.Sku,
                    Quantity = position.Quantity,
                    Price = position.Price,
                    NewPrice = Math.Round(position.Price * (100 - percent) / 100, 2)
                });
            }

            cart.TotalPrice = cart.Positions.Sum(item => item.NewPrice);
            return cart;
        }

        private BaseResponceContent Calc(JObject body)
        {
            Guest guest = null;
            if (HasId(body["user"]) && (guest = Find(body["user"])) == null)
                return Error<CalcResponceContent>("user not found");

            var cart = Price(body["cart"], body["promocodes"], out var promocode);
            cart.TotalDiscountPointsMaxForUser = guest == null ? 0 : Math.Max(0, Math.Min(guest.Points, (int)Math.Floor(cart.TotalPrice)));
            cart.TotalDiscountPoints = Math.Max(0, Math.Min((int?)body["points"] ?? 0, cart.TotalDiscountPointsMaxForUser));

            var result = new CalcResponceContent { Status = ResponceStatus.Ok, Cart = cart };
            if (promocode?.GiftSku != null)
                result.Gifts.Add(new CalcGift { Sku = promocode.GiftSku.Value, Price = promocode.GiftPrice });
            return result;
        }

        private BaseResponceContent NewPurchase(JObject body)
        {
            var purchase = body["purchase"] as JObject ?? new JObject();
            var orderNum = (string)purchase["purchase_id"];
            if (string.IsNullOrWhiteSpace(orderNum))
                return Error<PurchaseResponceContent>("purchase_id required");
            if (_purchases.ContainsKey(orderNum))
                return Error<PurchaseResponceContent>("purchase already exists");

            Guest guest = null;
            if (HasId(body["user"]) && (guest = Find(body["user"])) == null)
                return Error<PurchaseResponceContent>("user not found");

            var cart = Price(purchase["purchases"], purchase["promocode"], out _);
            var points = (int?)purchase["points"] ?? 0;
            if (points < 0 || points > (guest?.Points ?? 0))
                return Error<PurchaseResponceContent>("not enough points");
            if (points > cart.TotalPrice)
                return Error<PurchaseResponceContent>("points exceed the purchase total");

            var divider = Math.Max(1, (int?)purchase["accrual_divider"] ?? 1);
            var earned = guest == null ? 0 : (int)Math.Floor((cart.TotalPrice - points) * EarnedShare / divider);
            var row = new HistoryRow
            {
                ActionDate = DateTimeOffset.Now,
                Action = "purchase",
                Name = "Purchase",
                OrderNum = orderNum,
                Price = cart.TotalPrice,
                PointsDelta = earned,
                DebitedPointsDelta = points
            };

            _purchases[orderNum] = new Purchase { Guest = guest, Row = row };
            if (guest != null)
            {
                guest.Points += earned - points;
                guest.History.Add(row);
                Program.Print($"  purchase {orderNum}: total {cart.TotalPrice}, spent {points}, earned {earned}, balance of {guest.Phone ?? guest.CardNumber} now {guest.Points}");
            }
            else
            {
                Program.Print($"  purchase {orderNum} without a guest: total {cart.TotalPrice}");
            }

            return new PurchaseResponceContent { Status = ResponceStatus.Ok, Purchase = row };
        }

        private BaseResponceContent DeletePurchase(JObject body)
        {
            var orderNum = (string)body["order_num"];
            if (orderNum == null || !_purchases.TryGetValue(orderNum, out var purchase))
                return Error<PurchaseResponceContent>("purchase not found");

            _purchases.Remove(orderNum);
            if (purchase.Guest != null)
            {
                purchase.Guest.Points += purchase.Row.DebitedPointsDelta - purchase.Row.PointsDelta;
                purchase.Guest.History.Remove(purchase.Row);
                Program.Print($"  purchase {orderNum} deleted, balance of {purchase.Guest.Phone ?? purchase.Guest.CardNumber} now {purchase.Guest.Points}");
            }

            return new PurchaseResponceContent { Status = ResponceStatus.Ok, Purchase = purchase.Row };
        }
    }
}
