// Stand-in for iikoFront's own data behind the Front API: the plain in-memory entities the host keeps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.Orders;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.InMemory
{
    public sealed class Product : IProduct
    {
        public Product(Guid id, string name, decimal price, bool isActive = true)
        {
            Id = id;
            Name = name;
            Price = price;
            IsActive = isActive;
        }

        public Guid Id { get; }

        public string Name { get; }

        public decimal Price { get; }

        public bool IsActive { get; }
    }

    public sealed class PaymentType : IPaymentType
    {
        public PaymentType(Guid id, string name, PaymentTypeKind kind, string paymentSystemKey = null)
        {
            Id = id;
            Name = name;
            Kind = kind;
            PaymentSystemKey = paymentSystemKey;
        }

        public Guid Id { get; }

        public string Name { get; }

        public PaymentTypeKind Kind { get; }

        public string PaymentSystemKey { get; }

        public bool IsCombinable { get; set; } = true;

        public bool IsEnabled { get; set; } = true;

        public bool IsHidden { get; set; }
    }

    public sealed class Client : IClient
    {
        internal Client(Guid id, string name, IEnumerable<PhoneDto> phones, string cardNumber, DateTime dateCreated)
        {
            Id = id;
            Name = name;
            Phones = (phones ?? Enumerable.Empty<PhoneDto>()).Select(p => new PhoneDto { PhoneValue = p.PhoneValue, IsMain = p.IsMain }).ToList();
            CardNumber = cardNumber;
            DateCreated = dateCreated;
        }

        public Guid Id { get; }

        public string Name { get; }

        public string CardNumber { get; }

        public IReadOnlyList<PhoneDto> Phones { get; }

        public DateTime DateCreated { get; }
    }

    /// <summary>An order snapshot: the host replaces it with a new one on every change.</summary>
    public class Order : IOrder
    {
        private List<IOrderRootItem> _items = new List<IOrderRootItem>();
        private List<IOrderGuestItem> _guests = new List<IOrderGuestItem>();
        private List<IPaymentItem> _payments = new List<IPaymentItem>();
        private Dictionary<string, string> _externalData = new Dictionary<string, string>();

        internal Order(int number, IUser cashier)
        {
            Id = Guid.NewGuid();
            Number = number;
            Cashier = cashier;
            Waiter = cashier;
            OpenTime = DateTime.Now;
            _guests.Add(new OrderGuestItem(Guid.NewGuid()));
        }

        public Guid Id { get; }

        public int Number { get; }

        public OrderStatus Status { get; internal set; }

        public DateTime OpenTime { get; }

        public DateTime? CloseTime { get; internal set; }

        public IUser Cashier { get; }

        public IUser Waiter { get; }

        /// <summary>
        /// This stub's total is just Amount times Price summed over the product items, with no
        /// discounts, surcharges or other order-level adjustments, whereas iikoFront's result sum
        /// takes discounts and surcharges into account.
        /// </summary>
        public decimal ResultSum => _items.OfType<IOrderProductItem>().Sum(item => item.Amount * item.Price);

        public IReadOnlyList<IOrderRootItem> Items => _items;

        public IReadOnlyList<IOrderGuestItem> Guests => _guests;

        public IReadOnlyList<IPaymentItem> Payments => _payments;

        public IClient Client { get; internal set; }

        public string IikoCard5Coupon { get; internal set; }

        public IReadOnlyDictionary<string, string> ExternalData => _externalData;

        internal List<IOrderRootItem> ItemList => _items;

        internal List<IPaymentItem> PaymentList => _payments;

        internal Dictionary<string, string> ExternalDataMap => _externalData;

        internal Order Copy()
        {
            var copy = (Order)MemberwiseClone();
            copy._items = new List<IOrderRootItem>(_items);
            copy._guests = new List<IOrderGuestItem>(_guests);
            copy._payments = new List<IPaymentItem>(_payments);
            copy._externalData = new Dictionary<string, string>(_externalData);
            return copy;
        }
    }

    public sealed class DeliveryOrder : Order, IDeliveryOrder
    {
        internal DeliveryOrder(int number, IUser cashier, OrderServiceType serviceType) : base(number, cashier)
        {
            OrderType = new OrderType(serviceType);
        }

        public IOrderType OrderType { get; }
    }

    public sealed class OrderProductItem : IOrderProductItem
    {
        internal OrderProductItem(Guid id, IProduct product, decimal amount, decimal price)
        {
            Id = id;
            Product = product;
            Amount = amount;
            Price = price;
        }

        public Guid Id { get; }

        public IProduct Product { get; }

        public decimal Amount { get; }

        public decimal Price { get; }
    }

    public sealed class PaymentItem : IPaymentItem
    {
        internal PaymentItem(IPaymentType type, decimal sum, bool isExternal, string customData)
        {
            Id = Guid.NewGuid();
            Type = type;
            Sum = sum;
            IsExternal = isExternal;
            CustomData = customData;
        }

        public Guid Id { get; }

        public IPaymentType Type { get; }

        public decimal Sum { get; }

        public bool IsExternal { get; }

        public string CustomData { get; }
    }

    public enum HostMessageKind
    {
        Error,
        Notification,
        Popup
    }

    public sealed class HostMessage
    {
        internal HostMessage(HostMessageKind kind, string text)
        {
            Kind = kind;
            Text = text;
        }

        public HostMessageKind Kind { get; }

        public string Text { get; }

        public override string ToString() => $"[{Kind}] {Text}";
    }

    public sealed class HostLogEntry
    {
        internal HostLogEntry(string level, string message, Exception exception)
        {
            Level = level;
            Message = message;
            Exception = exception;
        }

        public string Level { get; }

        public string Message { get; }

        public Exception Exception { get; }

        public override string ToString() => Exception is null ? $"[{Level}] {Message}" : $"[{Level}] {Message} | {Exception.GetType().Name}: {Exception.Message}";
    }

    internal sealed class OrderGuestItem : IOrderGuestItem
    {
        internal OrderGuestItem(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }
    }

    internal sealed class OrderType : IOrderType
    {
        internal OrderType(OrderServiceType serviceType)
        {
            OrderServiceType = serviceType;
        }

        public OrderServiceType OrderServiceType { get; }
    }

    internal sealed class User : IUser
    {
        internal User(string name)
        {
            Id = Guid.NewGuid();
            Name = name;
        }

        public Guid Id { get; }

        public string Name { get; }
    }

    internal sealed class Credentials : ICredentials
    {
        internal Credentials(FrontHost host, IUser user)
        {
            Host = host;
            User = user;
        }

        internal FrontHost Host { get; }

        internal IUser User { get; }
    }

    internal sealed class Terminal : ITerminal
    {
        public Guid Id { get; } = Guid.NewGuid();

        public string Name { get; set; }
    }

    internal sealed class Restaurant : IRestaurant
    {
        public string Name { get; set; }

        public string DepartmentCode { get; set; }
    }

    internal sealed class TerminalSettings : ITerminalSettings
    {
        public CultureInfo UICulture { get; set; }
    }

    internal sealed class PointOfSale : IPointOfSale
    {
        public Guid Id { get; } = Guid.NewGuid();

        public string Name { get; set; }
    }

    internal sealed class ReceiptPrinter : IReceiptPrinter
    {
    }

    internal sealed class OrderEditScreen : IOrderEditScreen
    {
        internal OrderEditScreen(IOrder order)
        {
            Order = order;
        }

        public IOrder Order { get; }
    }

    internal sealed class NavigatingToPaymentScreenContext : INavigatingToPaymentScreenOperationContext
    {
    }

    internal sealed class PaymentDataContext : IPaymentDataContext
    {
        private readonly string _customData;

        internal PaymentDataContext(string customData)
        {
            _customData = customData;
        }

        public string GetCustomData() => _customData;
    }

    internal sealed class SubmittedEntities : ISubmittedEntities
    {
        internal SubmittedEntities(IReadOnlyList<IOrder> orders)
        {
            Orders = orders;
        }

        internal IReadOnlyList<IOrder> Orders { get; }
    }

    /// <summary>Removes an entry from a host list when disposed.</summary>
    internal sealed class Registration<T> : IDisposable
    {
        private readonly List<T> _list;
        private readonly T _item;
        private readonly object _sync;

        internal Registration(List<T> list, T item, object sync)
        {
            _list = list;
            _item = item;
            _sync = sync;
            lock (_sync)
            {
                _list.Add(item);
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _list.Remove(_item);
            }
        }
    }

    internal sealed class HostViewManager : IViewManager
    {
        private readonly FrontHost _host;

        internal HostViewManager(FrontHost host)
        {
            _host = host;
        }

        /// <summary>
        /// No keyboard is shown. The text comes from the host's KeyboardAnswer delegate and is cut
        /// to maxLength. When no delegate is set, it returns null, as if the cashier cancelled.
        /// isMultiline, capitalize and isPassword are ignored. iikoFront instead shows an on-screen
        /// keyboard and waits for the cashier to type.
        /// </summary>
        public string ShowKeyboard(string title, string initialText, bool isMultiline, int maxLength, bool capitalize, bool isPassword)
        {
            var text = _host.KeyboardAnswer?.Invoke(title, initialText);
            return text is null || text.Length <= maxLength ? text : text.Substring(0, maxLength);
        }

        /// <summary>
        /// Nothing appears on screen, as it would in iikoFront. The text is only recorded as a
        /// Popup host message, prefixed with the title when one is given.
        /// </summary>
        public void ShowClosePopup(string title, string message)
        {
            _host.AddMessage(HostMessageKind.Popup, string.IsNullOrEmpty(title) ? message : $"{title}: {message}");
        }

        /// <summary>
        /// The question is recorded the same way as a close popup. The answer comes from the host's
        /// YesNoAnswer delegate, and is false when no delegate is set. iikoFront instead waits for
        /// the cashier to press Yes or No.
        /// </summary>
        public bool ShowYesNoPopup(string title, string message)
        {
            _host.AddMessage(HostMessageKind.Popup, string.IsNullOrEmpty(title) ? message : $"{title}: {message}");
            return _host.YesNoAnswer?.Invoke(title, message) ?? false;
        }
    }
}
