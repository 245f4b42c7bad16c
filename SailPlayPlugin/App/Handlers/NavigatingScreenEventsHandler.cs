/*
 * Handles two screen events. Before the payment screen opens for a non-delivery order with a
 * positive ResultSum, it may require SMS confirmation of the guest phone. It then runs the
 * retry-calculation prompt, adds gifts and adds the SailPlay discount, in that order. When the
 * order edit screen appears, it clears SailPlay payments and gifts from the current order and
 * shows one of two views. OperationCanceledException is rethrown through every layer so it reaches
 * the caller; other exceptions are logged and the screen change continues.
 * PluginContext.ViewSession is closed when either handler exits.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
using Serilog;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Extensions.Order;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Wpf.Views;
using System;
using System.Reactive.Disposables;

namespace SailPlayPlugin.App.Handlers
{
    public sealed class NavigatingScreenEventsHandler: IDisposable
    {
        private readonly CompositeDisposable _disposable;

        public NavigatingScreenEventsHandler()
        {
            _disposable = new CompositeDisposable()
            {
                PluginContext.Notifications.NavigatingToPaymentScreen.Subscribe(OnNavigatingToPaymentScreen),

                PluginContext.Notifications.ScreenChanged.Subscribe(OnScreenChanged),
            };
        }

        public void Dispose() => _disposable?.Dispose();

        private void OnNavigatingToPaymentScreen((IOrder Order, IPointOfSale PointOfSale, IOperationService OperationService, IViewManager ViewManager, INavigatingToPaymentScreenOperationContext OperationContext) arg)
        {
            try
            {
                OnNavigatingToPaymentScreen(arg.Order, arg.OperationService, arg.ViewManager);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so it reaches the front API; catching it here would let
                // the handler return normally.
                throw;
            }
            catch (Exception exception)
            {
                Log.Error(exception, "An error occurred while executing the transition to payment screen script: {ErrorMessage}", exception.Message);
            }
            finally
            {
                // Runs on every exit, including cancellation, so a view opened during the checks
                // never stays open.
                PluginContext.ViewSession.Close();
            }
        }

        private void OnNavigatingToPaymentScreen(IOrder order, IOperationService operationService, IViewManager viewManager)
        {
            try
            {
                // A zero or negative total, for example a fully discounted order, skips every
                // SailPlay step.
                if (order.ResultSum <= 0)
                {
                    return;
                }

                if (order is IDeliveryOrder)
                {
                    return;
                }

                Log.Information("Proceed to the payment screen.");

                try
                {

                    var checkinData = order.GetCheckinData();

                    if (checkinData is not null && checkinData.IsNeedSmsVerification)
                    {
                        // The flag changes only through the view's callback. It is read right
                        // after ShowView returns, so if no callback reported success by then, it
                        // stays false and payment is cancelled.
                        bool isSmsCorrect = false;

                        PluginContext.ViewSession.ShowView(() =>
                        {
                            return SmsKeyboardView.Generator(checkinData.UserPhone, viewManager, isCorrect => isSmsCorrect = isCorrect);
                        });

                        if(!isSmsCorrect)
                        {
                            // The user sees this message, then the exception cancels the move to
                            // payment.
                            operationService.AddErrorMessage("string_sms_code_was_not_confirmed_for_payment_you_need_to_confirm".GetCultureString());
                            throw new OperationCanceledException();
                        }
                    }
                    
                    // The calculation is checked before gifts and the discount are added, so both
                    // of those steps use its result.
                    viewManager.ShowRetryCalcIfError(operationService, order);
                    order.ProcessingAddingGiftsToOrder(operationService);
                    order.AddSailPlayDiscount(operationService);
                }
                catch (InvalidOperationException exception)
                {
                    // InvalidOperationException is logged only at Information level and lets
                    // navigation continue.
                    Log.Information(exception.Message);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    Log.Error(exception, exception.Message);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
            }
        }
        private void OnScreenChanged(IScreen screen)
        {
            try
            {
                if (screen is IOrderEditScreen orderEditScreen)
                {
                    try
                    {
                        // Clears SailPlay leftovers each time the order screen opens; an
                        // InvalidOperationException from the edit is ignored silently.
                        PluginContext.Operations.TryEditCurrentOrder(ClearOrder);
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    catch (Exception exception)
                    {
                        Log.Error(exception, exception.Message);
                    }

                    // Orders without check-in data get the action selector; orders with check-in
                    // data get the guest info view. Both views receive a null view manager.
                    if (orderEditScreen.Order.GetCheckinData() == null)
                    {
                        PluginContext.ViewSession.ShowView(() =>
                        {
                            return ActionSelectorView.Generator(orderEditScreen.Order.Id, null, ex => { });
                        });
                    }
                    else
                    {
                        PluginContext.ViewSession.ShowView(() =>
                        {
                            return OrderGuestInfoView.Generator(orderEditScreen.Order.Id, null, ex => { });
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "An error occurred while going to the order screen: {ErrorMessage}", exception.Message);
            }
            finally
            {
                PluginContext.ViewSession.Close();
            }
        }

        private void ClearOrder((IOrder Order, IOperationService OperationService, IViewManager ViewManager) arg)
        {
            // Uses the service provided by the edit callback both to create and to submit the
            // session.
            arg.OperationService.CreateEditSession().ClearSailPlayPrefers(arg.Order).SubmitChanges(arg.OperationService);
        }
    }
}
