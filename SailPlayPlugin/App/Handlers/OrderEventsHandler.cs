/*
 * Reacts to order events. When an order change has event type Change and the order status is
 * Closed, a non-delivery order is sent to SailPlay and then to Mts. A storned non-delivery order
 * is deleted from SailPlay. A separate no-op subscription to OrderChanged exists only to receive
 * that stream's errors. On such an error, all subscriptions are disposed and SetUp creates them
 * again.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Serilog;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Extensions.Order;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace SailPlayPlugin.App.Handlers
{
    public sealed class OrderEventsHandler : IDisposable
    {
        private CompositeDisposable _disposable;

        public OrderEventsHandler() => SetUp();

        public void Dispose() => _disposable?.Dispose();

        private void SetUp()
        {
            // All three subscriptions sit in one CompositeDisposable, so an error on the first can
            // dispose and rebuild all of them together.
            _disposable = new CompositeDisposable()
            {
                PluginContext.Notifications.OrderChanged.Select(e => e.Entity).Subscribe(order => { /* Do nothing */ }, OnOrderChangedError),

                // Operation with orders

                PluginContext.Notifications.OrderChanged.Where(e => e.EventType is EntityEventType.Change).Where(e => e.Entity.Status is OrderStatus.Closed).Subscribe(PayAndCloseOrder),

                PluginContext.Notifications.OrderStorned.Subscribe(DeleteOrderFromSailPlay),
            };
        }
        private void PayAndCloseOrder(EntityChangedEventArgs<IOrder> args)
        {
            try
            {
                // SendToMts runs only if SendToSailPlay returned without throwing; otherwise the
                // catch logs the error and Mts is skipped.
                if (args.Entity is not IDeliveryOrder)
                {
                    args.Entity.SendToSailPlay();
                    args.Entity.SendToMts();
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Event {EventName} failed with error: {ErrorMessage}", nameof(PayAndCloseOrder), exception.Message);
            }
        }
        private void DeleteOrderFromSailPlay((IOrder Order, Guid UserId, IUser User) arg)
        {
            try
            {
                if (arg.Order is not IDeliveryOrder)
                {
                    DeleteOrderFromSailPlay(arg.Order);
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Event {EventName} failed with error: {ErrorMessage}", nameof(DeleteOrderFromSailPlay), exception.Message);
            }
        }
        private void DeleteOrderFromSailPlay(IOrder order)
        {
            order.DeleteFromSailPlay();
        }

        /// <summary>
        /// The current subscriptions, including the one that reported the error, are disposed
        /// before SetUp replaces _disposable with a new set.
        /// </summary>
        private void OnOrderChangedError(Exception exception)
        {
            Log.Error(exception, exception?.Message);

            _disposable?.Dispose();

            SetUp();
        }
    }
}
