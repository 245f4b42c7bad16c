// Stand-in for the iiko Front API data types (Resto.Front.Api.Data.*) the plug-in reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.Data.Common
{
    public enum EntityEventType
    {
        Created,
        Change,
        Removed
    }

    public sealed class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity, EntityEventType eventType)
        {
            Entity = entity;
            EventType = eventType;
        }

        public T Entity { get; }

        public EntityEventType EventType { get; }
    }
}

namespace Resto.Front.Api.Data.Assortment
{
    public interface IProduct
    {
        Guid Id { get; }

        string Name { get; }

        decimal Price { get; }

        bool IsActive { get; }
    }

    public interface IProductSize
    {
        Guid Id { get; }
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public interface IClient
    {
        Guid Id { get; }

        string Name { get; }

        string CardNumber { get; }
    }

    public class PhoneDto
    {
        public string PhoneValue { get; set; }

        public bool IsMain { get; set; }
    }
}

namespace Resto.Front.Api.Data.Search
{
    public enum SearchType
    {
        ByPhone
    }

    [Flags]
    public enum ClientFields
    {
        None = 0,
        Phone = 1
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    public enum OrderServiceType
    {
        Common,
        DeliveryByCourier,
        DeliveryByClient
    }

    public static class OrderItemCourse
    {
        public const int Automatic = -1;
    }

    /// <summary>An immutable snapshot of an order; IOperationService.GetOrderById gives the current one.</summary>
    public interface IOrder
    {
        Guid Id { get; }

        int Number { get; }

        OrderStatus Status { get; }

        DateTime OpenTime { get; }

        DateTime? CloseTime { get; }

        IUser Cashier { get; }

        IUser Waiter { get; }

        decimal ResultSum { get; }

        IReadOnlyList<IOrderRootItem> Items { get; }

        IReadOnlyList<IOrderGuestItem> Guests { get; }

        IReadOnlyList<IPaymentItem> Payments { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
        IOrderType OrderType { get; }
    }

    public interface IOrderType
    {
        OrderServiceType OrderServiceType { get; }
    }

    public interface IOrderGuestItem
    {
        Guid Id { get; }
    }

    public interface IOrderRootItem
    {
        Guid Id { get; }
    }

    public interface IOrderProductItem : IOrderRootItem
    {
        IProduct Product { get; }

        decimal Amount { get; }

        decimal Price { get; }
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface ITerminal
    {
        Guid Id { get; }

        string Name { get; }
    }

    public interface IRestaurant
    {
        string Name { get; }

        string DepartmentCode { get; }
    }

    public interface ITerminalSettings
    {
        CultureInfo UICulture { get; }
    }

    public interface IPointOfSale
    {
        Guid Id { get; }

        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public enum PaymentTypeKind
    {
        Cash,
        Card,
        External
    }

    public interface IPaymentType
    {
        Guid Id { get; }

        string Name { get; }

        PaymentTypeKind Kind { get; }

        /// <summary>Key of the plug-in payment system this type is bound to (External kind), else null.</summary>
        string PaymentSystemKey { get; }

        bool IsCombinable { get; }

        bool IsEnabled { get; }

        bool IsHidden { get; }
    }

    public interface IPaymentItem
    {
        Guid Id { get; }

        IPaymentType Type { get; }

        decimal Sum { get; }

        bool IsExternal { get; }
    }

    public class ExternalPaymentItemAdditionalData
    {
        public string CustomData { get; set; }
    }

    public interface IPaymentDataContext
    {
        string GetCustomData();
    }
}

namespace Resto.Front.Api.Data.Screens
{
    public interface IScreen
    {
    }

    public interface IOrderEditScreen : IScreen
    {
        Data.Orders.IOrder Order { get; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }

    public interface IUser
    {
        Guid Id { get; }

        string Name { get; }
    }
}
