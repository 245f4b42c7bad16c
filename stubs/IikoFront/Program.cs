// Stand-in for the iikoFront POS program: sets up the in-memory host, loads the plug-in's EntryPoint
// (as iikoFront does once its own licence check has passed) and takes a cashier's typed commands.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Awesome.Iiko.MtsClients.Models;
using Resto.Front.Api.InMemory;
using PluginConfig = SailPlayPlugin.App.Models.PluginConfig;

namespace IikoFront
{
    public static class Program
    {
        private const string Help = @"Commands:
  open | close                  open / close the cafe session
  menu                          list the dishes
  new | delivery                new order / new delivery order (becomes the current one)
  order N                       make order N the current one and open its order screen
  add DISH [AMOUNT]             add a dish (number from the menu or name) to the current order
  scan CODE                     scan a barcode on the order screen (phone, card, promocode, MTS link)
  loyalty                       press the ""Loyalty program"" button
  screen                        open the order screen of the current order
  pay                           go to the payment screen
  close-order [cash|card]       pay the rest and close the current order, printing the cheque
  storno N                      storno order N
  manual pay|discount           enter a SailPlay payment by hand
  show [N]                      show the current order (or order N)
  culture NAME                  change the UI culture, e.g. ru-RU
  quit                          stop the plug-in and exit";

        public static int Main(string[] args)
        {
            var server = args.Length > 0 ? args[0].TrimEnd('/') : "http://127.0.0.1:5099";
            var configs = Path.GetFullPath(args.Length > 1 ? args[1] : "configs");

            Directory.CreateDirectory(configs);
            WriteSettings(configs, server);

            var host = new FrontHost(configs, SailPlayPlugin.Consts.IikoUserPin, new[]
            {
                new Product(new Guid("11111111-1111-1111-1111-111111111111"), "Borscht", 350),
                new Product(new Guid("22222222-2222-2222-2222-222222222222"), "Pelmeni", 420),
                new Product(new Guid("33333333-3333-3333-3333-333333333333"), "Kompot", 120),
                new Product(new Guid("44444444-4444-4444-4444-444444444444"), "Blini", 250)
            });
            host.MessageAdded += message => Console.WriteLine($"  >> {message}");
            host.YesNoAnswer = (title, message) =>
            {
                Console.Write("  answer y/n: ");
                return Console.ReadLine()?.Trim().StartsWith("y", StringComparison.OrdinalIgnoreCase) == true;
            };
            host.LogWritten += entry =>
            {
                Console.WriteLine($"  log {entry}");
                if (entry.Exception is TypeLoadException || $"{entry.Exception}".Contains("PresentationFramework"))
                {
                    Console.WriteLine("  !! that step needs WPF (a window or its strings), which has no runtime on this machine");
                }
            };

            Console.WriteLine($"iikoFront stand-in. Settings in {configs} point at {server}. Loading the plug-in...");
            var plugin = new Plugin.EntryPoint();
            Console.WriteLine(Help);

            string line;
            while (Prompt() && (line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                if (words[0] == "quit")
                {
                    break;
                }

                try
                {
                    Run(host, words[0], words.Length > 1 ? words[1].Trim() : string.Empty);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"  !! {e.GetType().Name}: {e.Message}");
                }
            }

            plugin.Dispose();
            return 0;
        }

        private static bool Prompt()
        {
            Console.Write("> ");
            return true;
        }

        private static void Run(FrontHost host, string command, string argument)
        {
            switch (command)
            {
                case "open":
                    host.OpenCafeSession();
                    break;
                case "close":
                    host.CloseCafeSession();
                    break;
                case "menu":
                    for (var i = 0; i < host.Products.Count; i++)
                    {
                        Console.WriteLine($"  {i + 1}. {host.Products[i].Name} {host.Products[i].Price}");
                    }
                    break;
                case "new":
                case "delivery":
                    var order = command == "new" ? host.CreateOrder() : host.CreateDeliveryOrder();
                    Console.WriteLine($"  order {order.Number} is current");
                    break;
                case "order":
                    host.OpenOrderScreen(FindOrder(host, argument).Id);
                    break;
                case "add":
                    var parts = argument.Split(' ');
                    var product = int.TryParse(parts[0], out var index)
                        ? host.Products[index - 1]
                        : host.Products.First(item => item.Name.Equals(parts[0], StringComparison.OrdinalIgnoreCase));
                    var amount = parts.Length > 1 ? decimal.Parse(parts[1], CultureInfo.InvariantCulture) : 1;
                    Show(host.AddProduct(Current(host), product.Id, amount));
                    break;
                case "scan":
                    Console.WriteLine(host.ScanBarcode(Current(host), argument) ? "  scanned code handled" : "  scanned code not handled");
                    break;
                case "loyalty":
                    if (!host.PressButton("Loyalty program"))
                    {
                        Console.WriteLine(host.ButtonCaptions.Count == 0
                            ? "  the plug-in added no button: its caption comes from the WPF strings, which have no runtime here"
                            : $"  no such button; buttons: {string.Join(", ", host.ButtonCaptions)}");
                    }
                    break;
                case "screen":
                    host.OpenOrderScreen(Current(host));
                    break;
                case "pay":
                    host.GoToPaymentScreen(Current(host));
                    Show(host.GetOrder(Current(host)));
                    break;
                case "close-order":
                    var id = Current(host);
                    Console.WriteLine(host.PayAndClose(id, argument == "card" ? FrontHost.CardPaymentTypeId : FrontHost.CashPaymentTypeId));
                    break;
                case "storno":
                    host.Storno(FindOrder(host, argument).Id);
                    break;
                case "manual":
                    var key = argument == "discount" ? SailPlayPlugin.Consts.SailPlayDiscountSystemKey : SailPlayPlugin.Consts.SailPlaySystemKey;
                    Console.WriteLine($"  {host.EnterPaymentManually(Current(host), key) ?? "accepted"}");
                    break;
                case "show":
                    Show(argument.Length > 0 ? FindOrder(host, argument) : host.GetOrder(Current(host)));
                    break;
                case "culture":
                    host.ChangeCulture(new CultureInfo(argument));
                    break;
                default:
                    Console.WriteLine(Help);
                    break;
            }
        }

        private static Guid Current(FrontHost host) =>
            host.CurrentOrderId ?? throw new InvalidOperationException("No order is on screen: type new or order N.");

        private static Order FindOrder(FrontHost host, string number) =>
            host.Orders.First(item => item.Number == int.Parse(number));

        private static void Show(Order order)
        {
            Console.WriteLine($"  order {order.Number} ({order.Status}), total {order.ResultSum}, guest {order.Client?.Name ?? "-"}, coupon {order.IikoCard5Coupon ?? "-"}");
            foreach (var item in order.Items.OfType<OrderProductItem>())
            {
                Console.WriteLine($"    {item.Product.Name} x{item.Amount} {item.Price}");
            }
            foreach (var payment in order.Payments)
            {
                Console.WriteLine($"    paid {payment.Sum} by {payment.Type.Name}");
            }
            foreach (var data in order.ExternalData)
            {
                Console.WriteLine($"    data {data.Key} = {data.Value}");
            }
        }

        private static void WriteSettings(string configs, string server)
        {
            var config = PluginConfig.Default;
            config.SailPlayServer = server;
            config.UpdateServer = server;
            Save(Path.Combine(configs, "sail_play_plugin_config.xml"), config);
            Save(Path.Combine(configs, "mts_config.xml"), new MtsConfig { Server = server });
        }

        private static void Save<T>(string path, T value)
        {
            using (var writer = new StreamWriter(path))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
            }
        }
    }
}
