/*
 * Tests of the plug-in running inside the host cover start and stop, where settings come from,
 * cafe-session log lines, scans of phones, cards, links and promocodes, the payment screen,
 * closing and storno of orders, cheque text and the version check. Each test builds its own Front
 * and mostly asserts on host state, host log entries, the server's request log or the guest record
 * read from the server. Paid prepares the common order (two dishes, a guest, a promocode and 100
 * points, on the payment screen). Views counts the windows shown.
 */
using System;
using System.IO;
using System.Linq;
using Awesome.Iiko.MtsClients.Enum;
using Awesome.Iiko.ViewSession;
using Ninject;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.InMemory;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Extensions.Order;
using SailPlayPlugin.App.Wpf.Models;
using Xunit;

namespace SailPlayPlugin.Tests
{
    public class JobTests
    {
        private static readonly Guid Cash = FrontHost.CashPaymentTypeId;

        [Fact]
        public void StartAndStop()
        {
            using var f = new Front();
            // Starting registers two payment systems, bonus first and discount second, plus a
            // single cheque processor. Stopping removes all of them.
            Assert.Equal(new[] { Consts.SailPlaySystemKey, Consts.SailPlayDiscountSystemKey }, f.Host.PaymentSystems.Select(p => p.PaymentSystemKey));
            Assert.Single(f.Host.ChequeTaskProcessors);
            var failure = new InvalidOperationException("fatal");
            Serilog.Log.Fatal(failure, "Fatal {Code}", 1);
            // A Serilog fatal event reaches the host log as level "ERROR" with the rendered
            // message and the same exception object.
            Assert.Contains(f.Host.LogEntries, e => e.Level == "ERROR" && e.Message == "Fatal 1" && e.Exception == failure);
            f.Stop();
            Assert.Empty(f.Host.PaymentSystems);
            Assert.Empty(f.Host.ChequeTaskProcessors);
            Assert.True(f.Logged("Plugin stopped."));
        }

        [Theory]
        [InlineData(null, null, false, "http://sailplay.ru", true)]
        [InlineData("config.json", "{\"SailPlayServer\":\"http://json\",\"EnabledChequeProcessor\":false}", false, "http://json", false)]
        [InlineData("base.sail_play_plugin_config.xml", "<PluginConfig><SailPlayServer>http://xml</SailPlayServer></PluginConfig>", false, "http://xml", true)]
        [InlineData("config.json", "{\"SailPlayServer\":\"http://json\",\"EnabledChequeProcessor\":false}", true, null, true)]
        public void Settings(string file, string text, bool inConfigs, string server, bool cheque)
        {
            var path = file == null ? null : Path.Combine(Front.PluginDir, file);
            if (path != null)
            {
                File.WriteAllText(path, text);
            }

            try
            {
                using var f = new Front(inConfigs);
                Assert.Equal(server ?? f.Url, PluginContext.Config.SailPlayServer);
                // The resolved server must also appear in the XML file inside the config folder,
                // including the rows where Front wrote no file itself.
                Assert.Contains($">{server ?? f.Url}<", File.ReadAllText(Path.Combine(f.Configs, "sail_play_plugin_config.xml")));
                Assert.Equal(cheque, f.Host.ChequeTaskProcessors.Any());
            }
            finally
            {
                if (path != null)
                {
                    // The plug-in folder is shared by all tests, so the file is removed even when
                    // an assertion fails.
                    File.Delete(path);
                }
            }
        }

        [Fact]
        public void SettingsChangedAfterCacheExpiry()
        {
            using var f = new Front();
            var path = Path.Combine(f.Configs, "sail_play_plugin_config.xml");
            File.WriteAllText(path, File.ReadAllText(path).Replace("Verefication>false<", "Verefication>true<"));
            // Editing the file alone has no effect until the cached config entry is removed. The
            // next scan then reads the file again and turns on SMS verification.
            PluginContext.AppCache.Remove(nameof(App.Models.PluginConfig));
            var id = f.NewOrder();
            f.Host.ScanBarcode(id, Front.Phone);
            Assert.True(f.Host.GetOrder(id).GetCheckinData().IsNeedSmsVerification);
        }

        [Theory]
        [InlineData(Consts.IikoUserPin, "Managed to get plugin account by pincode.")]
        [InlineData("0000", "Failed to get plugin account by pincode.")]
        public void CafeSessionOpening(string pin, string account)
        {
            // A wrong PIN only changes the account message. Both payment types are still found and
            // logged.
            using var f = new Front(pin: pin);
            f.Host.OpenCafeSession();
            Assert.True(f.Logged(account));
            Assert.True(f.Logged("Managed to get the SailPlay bonus payment type."));
            Assert.True(f.Logged("I managed to get the SailPlay discount payment type."));
            Assert.Contains(f.Host.LogEntries, e => e.Message.StartsWith("Payment types:") && e.Message.Contains("SailPlay discount"));
        }

        [Fact]
        public void OrderClosed()
        {
            using var f = new Front();
            // The order is Borscht 350 plus Pelmeni 420, which is 770. The payment screen takes
            // off a 77 discount, so 693 is the purchase price sent to the server, and 100 points
            // are debited.
            var id = Paid(f);
            f.Host.PayAndClose(id, Cash);
            // Resetting the points data after the order is closed must not lead to a second
            // purchase; the request log is checked for a single POST below.
            f.Host.GetOrder(id).SetPointsData(0);
            var row = f.Guest().History.Single(r => r.Action == "purchase");
            // The purchase number is the order number followed by the order id, separated by " /
            // ".
            Assert.Equal($"1 / {id}", row.OrderNum);
            Assert.Equal(693m, row.Price);
            Assert.Equal(100, row.DebitedPointsDelta);
            Assert.Equal(429, f.Guest().Points.Confirmed);
            var sent = f.ServerLog.Split('\n').Where(l => l.Contains("POST /purchases/new")).ToList();
            Assert.Single(sent);
            Assert.Contains("\"payment_type\":\"Cash\"", sent[0]);
        }

        [Fact]
        public void DeliveryOrderNotSent()
        {
            using var f = new Front();
            // A delivery order accepts the guest scan, but closing it sends no purchase.
            var id = f.Host.CreateDeliveryOrder().Id;
            f.Host.AddProduct(id, Front.Borscht, 1);
            Assert.True(f.Host.ScanBarcode(id, Front.Phone));
            f.Host.PayAndClose(id, Cash);
            Assert.DoesNotContain(f.Guest().History, r => r.Action == "purchase");
        }

        [Fact]
        public void Storno()
        {
            using var f = new Front();
            var id = f.NewOrder(Front.Borscht);
            f.Host.ScanBarcode(id, Front.Phone);
            f.Host.PayAndClose(id, Cash);
            // Closing the order for Borscht alone raises the confirmed balance from 500 to 517.
            // Storno brings it back to 500 and removes the purchase from the history.
            Assert.Equal(517, f.Guest().Points.Confirmed);
            f.Host.Storno(id);
            Assert.Equal(500, f.Guest().Points.Confirmed);
            Assert.DoesNotContain(f.Guest().History, r => r.Action == "purchase");
        }

        [Theory]
        [InlineData("1", PremiumStatus.Ok, null)]
        [InlineData("2", PremiumStatus.Activated, "true")]
        public void ScanMtsLink(string link, PremiumStatus status, string premium)
        {
            using var f = new Front();
            var id = f.NewOrder();
            // The link's last digit selects the server's answer. Ending in 1 leaves the premium
            // status Ok and no Premium attribute; ending in 2 gives Activated with Premium set to
            // "true".
            Assert.True(f.Host.ScanBarcode(id, "https://mts.example/bonus/aaaaaaaa-0000-4000-8000-00000000000" + link));
            Assert.Equal(status, f.Host.GetOrder(id).GetPremiumStatus());
            Assert.Equal(premium, f.Host.GetOrder(id).GetOrderAttributes().Premium);
        }

        [Theory]
        [InlineData(Front.Phone)]
        [InlineData("1000000001")]
        public void ScanGuest(string code)
        {
            using var f = new Front();
            var id = f.NewOrder();
            // A phone number and a card number both resolve to the same guest, with 500 points,
            // and the guest's name is set as the order's client.
            Assert.True(f.Host.ScanBarcode(id, code));
            var order = f.Host.GetOrder(id);
            Assert.Equal(Front.Phone, order.GetCheckinData().UserPhone);
            Assert.Equal(500, order.GetCheckinData().TotalPoints);
            Assert.Equal("Ivan", order.Client.Name);
        }

        [Theory]
        [InlineData("SALE10", true, "SALE10")]
        [InlineData("SALE 10", false, null)]
        public void ScanPromocode(string code, bool handled, string promocode)
        {
            using var f = new Front();
            var id = f.NewOrder();
            // A code with a space fails validation, so the scan is not handled and neither the
            // promocode nor the coupon is set. Neither code check-ins a guest.
            Assert.Equal(handled, f.Host.ScanBarcode(id, code));
            Assert.Equal(promocode, f.Host.GetOrder(id).GetPromocodeData());
            Assert.Equal(promocode, f.Host.GetOrder(id).IikoCard5Coupon);
            Assert.Null(f.Host.GetOrder(id).GetCheckinData());
        }

        [Fact]
        public void PaymentScreen()
        {
            using var f = new Front();
            var payments = f.Host.GetOrder(Paid(f)).Payments;
            Assert.Equal(77m, payments.Single(p => p.Type.Name == Consts.SailPlayDiscountSystemName).Sum);
            Assert.Equal(100m, payments.Single(p => p.Type.Name == Consts.SailPlaySystemName).Sum);
        }

        [Fact]
        public void OrderScreenClearsSailPlayPayments()
        {
            using var f = new Front();
            var id = Paid(f);
            f.Host.OpenOrderScreen(id);
            // Going back to the order screen removes both payments that the payment screen added
            // for the discount and the points.
            Assert.Empty(f.Host.GetOrder(id).Payments);
        }

        [Fact]
        public void GiftAddedOnPaymentScreenAndCleared()
        {
            using var f = new Front();
            var id = f.NewOrder(Front.Borscht);
            f.Host.ScanBarcode(id, "KOMPOTGIFT");
            f.Host.GoToPaymentScreen(id);
            var gift = f.Host.GetOrder(id).Items.OfType<IOrderProductItem>().Single(i => i.Product.Name == "Kompot");
            // The gift is added only when the payment screen opens, priced at 1 and marked as a
            // gift. Returning to the order screen removes it and leaves only the Borscht.
            Assert.Equal(1m, gift.Price);
            Assert.True(f.Host.GetOrder(id).PositionIsGift(gift.Id));
            f.Host.OpenOrderScreen(id);
            Assert.Single(f.Host.GetOrder(id).Items);
        }

        [Fact]
        public void ChequeLines()
        {
            using var f = new Front();
            var id = f.NewOrder(Front.Borscht);
            f.Host.ScanBarcode(id, Front.Phone);
            var cheque = f.Host.PayAndClose(id, Cash);
            Assert.Contains("Guest: Ivan Petrovich", cheque);
            // The cheque shows the balance as it stood when the guest was scanned, before this
            // purchase's points were added.
            Assert.Contains("Points balance: 500", cheque);
        }

        [Theory]
        [InlineData("1.4.12", true)]
        [InlineData("1.4.10", false)]
        public void VersionCheck(string latest, bool warned)
        {
            using var f = new Front(version: latest);
            Assert.True(Front.WaitFor(() => f.ServerLog.Contains("-> version " + latest)));
            // The negative row waits only 500 ms, because it expects no warning and would
            // otherwise wait the full 10 seconds.
            Assert.Equal(warned, Front.WaitFor(() => f.Logged($"new version of the plugin is available: \"{latest}\""), warned ? 10000 : 500));
        }

        [Fact]
        public void GuestProfileStaysOpenWithViewManager()
        {
            using var f = new Front();
            var views = new Views();
            // The binding makes the plug-in's window session resolve to the counter. Creating the
            // profile model must not ask it to show any window.
            PluginContext.Kernel.Bind<IViewSession>().ToMethod(_ => views);
            new GuestProfileModel(Front.Phone, f.NewOrder(), views, _ => { });
            Assert.Equal(0, views.Shown);
        }

        /// <summary>
        /// Common setup: both dishes, the guest's phone, the SALE10 promocode and 100 points to
        /// spend, left open on the payment screen so the plug-in has added its payments.
        /// </summary>
        internal static Guid Paid(Front f)
        {
            var id = f.NewOrder(Front.Borscht, Front.Pelmeni);
            f.Host.ScanBarcode(id, Front.Phone);
            f.Host.ScanBarcode(id, "SALE10");
            f.Host.GetOrder(id).SetPointsData(100);
            f.Host.GoToPaymentScreen(id);
            return id;
        }

        /// <summary>A window session and keyboard that only count the windows asked for.</summary>
        private sealed class Views : IViewSession, IViewManager
        {
            /// <summary>
            /// Incremented once for each ShowView call and read by the test. The other members do
            /// nothing: the keyboard returns null and every yes/no question gets no.
            /// </summary>
            public int Shown;

            public object CurrentView => null;

            public void ShowView(Func<object> generator) => Shown++;

            public void Close()
            {
            }

            public string ShowKeyboard(string title, string initialText, bool isMultiline, int maxLength, bool capitalize, bool isPassword) => null;

            public void ShowClosePopup(string title, string message)
            {
            }

            public bool ShowYesNoPopup(string title, string message) => false;
        }
    }
}
