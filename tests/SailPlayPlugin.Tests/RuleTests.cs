/*
 * Tests of the plug-in's rules, run on its validators and order extensions without the payment
 * screen. Validators checks phones, card numbers, bonus links and promocodes through one table.
 * PaymentAttributes maps the payments added to an order to its payment-type attributes.
 * OrdersHistory checks how stored purchases become history rows. CalcErrorOffersRetry checks the
 * retry prompt and the timeout flags when the server cannot be reached.
 */
using System.Collections.Generic;
using System.Linq;
using Awesome.Iiko.SailPlayClients.Models;
using Awesome.Iiko.SailPlayClients.Params;
using FluentValidation;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Extensions.Order;
using SailPlayPlugin.App.Models;
using SailPlayPlugin.App.Validators;
using Xunit;

namespace SailPlayPlugin.Tests
{
    public class RuleTests
    {
        [Theory]
        [InlineData("phone", "79161234567", true)]
        [InlineData("phone", "+79161234567", true)]
        [InlineData("phone", "89161234567", false)]
        [InlineData("card", "1000000001", true)]
        [InlineData("card", "10000000011", false)]
        [InlineData("link", "https://mts.example/bonus/aaaaaaaa-0000-4000-8000-000000000001", true)]
        [InlineData("link", "aaaaaaaa-0000-4000-8000-000000000001", false)]
        [InlineData("link", "https://mts.example/bonus/", false)]
        [InlineData("promocode", "SALE10", true)]
        [InlineData("promocode", "ABCDEFGHIJKLM", false)]
        [InlineData("promocode", "SALE 10", false)]
        [InlineData("promocode", "79161234567", false)]
        [InlineData("promocode", "1000000001", false)]
        [InlineData("promocode", "375291234567", true)]
        [InlineData("promocode", "375291234567", false, "375291234567")]
        public void Validators(string kind, string code, bool valid, string userPhone = null)
        {
            IValidator<string> validator = kind switch
            {
                "phone" => new PhoneValidator(),
                "card" => new CardNumberValidator(),
                "link" => new BonusLinkValidator(),
                _ => new PromocodeValidator(userPhone)
            };
            Assert.Equal(valid, validator.Validate(code).IsValid);
        }

        [Theory]
        [InlineData("None", null)]
        [InlineData("Cash", "true", "Cash")]
        [InlineData("Combined", "true", "Cash", "Card")]
        [InlineData("Card", null, "Card", Consts.SailPlayDiscountSystemName, Consts.SailPlaySystemName)]
        public void PaymentAttributes(string kind, string notDiscount, params string[] paid)
        {
            using var f = new Front();
            var id = f.NewOrder(Front.Borscht);
            var session = PluginContext.Operations.CreateEditSession();
            foreach (var name in paid)
            {
                session.AddExternalPaymentItem(10, false, null, null, f.Host.PaymentTypes.Single(t => t.Name == name), f.Host.GetOrder(id));
            }

            session.SubmitChanges();
            var attributes = f.Host.GetOrder(id).GetOrderAttributes();
            Assert.Equal(kind, attributes.PaymentType);
            Assert.Equal(notDiscount, attributes.NotDiscount);
        }

        [Fact]
        public void OrdersHistory()
        {
            using var f = new Front();
            var guest = new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, Front.Phone);
            foreach (var (num, price) in new[] { ("7 / a", 350m), ("8 / b", 420m) })
            {
                // Purchases are created through the plug-in's own client, with no order involved,
                // so only the history mapping is under test.
                PluginContext.PurchaseClient.CreatePurchase(new Dictionary<CreatePurchaseParam, object>
                {
                    [CreatePurchaseParam.PurchaseID] = num,
                    [CreatePurchaseParam.Purchases] = new List<CartPosition> { new CartPosition { Num = 1, Sku = "s", Quantity = 1, Price = price } }
                }, guest);
            }

            var history = new CheckinData { UserPhone = Front.Phone }.GetOrdersHistory().ToList();
            // Newest comes first, ids follow list position, and only the part before " / " follows
            // "№". The price uses F2 in the current culture.
            Assert.Equal(new[] { "№8", "№7" }, history.Select(h => h.OrderNum));
            Assert.Equal(new[] { 1, 2 }, history.Select(h => h.Id));
            Assert.Equal(new[] { 420m.ToString("F2"), 350m.ToString("F2") }, history.Select(h => h.OrderPrice));
        }

        [Fact]
        public void CalcErrorOffersRetry()
        {
            using var f = new Front();
            var id = f.NewOrder(Front.Borscht);
            f.Host.ScanBarcode(id, "SALE10");
            f.StopServer();
            var asked = 0;
            // Answers yes to the first two retry prompts and no to the third, so the calculation
            // is tried three times before it gives up.
            f.Host.YesNoAnswer = (title, message) => ++asked < 3;
            f.Host.GoToPaymentScreen(id);
            Assert.Equal(3, asked);
            var order = f.Host.GetOrder(id);
            // After giving up the order is flagged as timed out, the Timeout attribute is "true",
            // and no loyalty payments are added.
            Assert.True(order.GetTimeoutData());
            Assert.Equal("true", order.GetOrderAttributes().Timeout);
            Assert.Empty(order.Payments);
        }
    }
}
