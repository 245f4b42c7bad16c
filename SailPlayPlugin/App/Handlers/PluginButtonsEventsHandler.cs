/*
 * Adds a loyalty program button to the order edit screen with a localized caption. When the
 * culture changes, it rebuilds the button and the culture subscription so the caption follows the
 * new culture. Pressing the button on a non-delivery order clears SailPlay payments and gifts,
 * then shows the action selector. The view is shown even if clearing fails, and the view session
 * is closed afterward.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Wpf.Views;
using System;
using System.Globalization;
using System.Reactive.Disposables;

namespace SailPlayPlugin.App.Handlers
{
    public sealed class PluginButtonsEventsHandler : IDisposable
    {
        private CompositeDisposable _disposable;

        public PluginButtonsEventsHandler() => SetUp();

        public void Dispose() => _disposable?.Dispose();

        private void OnCurrentCultureChanged((CultureInfo CurrentCulture, CultureInfo CurrentUICulture) obj)
        {
            try
            {
                // Disposing first removes the old button, so the re-created one does not appear
                // twice.
                _disposable?.Dispose();

                // SetUp subscribes to culture changes again, so later changes are also handled.
                SetUp();
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
            }
        }
        private void SetUp()
        {
            try
            {
                // If creating the subscriptions throws, _disposable is not assigned and the
                // exception is only logged.
                _disposable = new CompositeDisposable
                {
                    PluginContext.Notifications.CurrentCultureChanged.Subscribe(OnCurrentCultureChanged),
                    PluginContext.Operations.AddButtonToOrderEditScreen("string_loyalty_program".GetCultureString(), OnOrderScreenButton),
                };
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
            }
        }
        private void OnOrderScreenButton((IOrder Order, IOperationService OperationService, IViewManager ViewManager) arg)
        {
            try
            {
                if (arg.Order is IDeliveryOrder)
                {
                    return;
                }
                try
                {
                    // SubmitChanges gets no argument here, so the submit goes through
                    // PluginContext.Operations rather than arg.OperationService.
                    arg.OperationService.CreateEditSession().ClearSailPlayPrefers(arg.Order).SubmitChanges();
                }
                catch (InvalidOperationException)
                {
                    
                }
                catch (Exception exception)
                {
                    // Failures other than InvalidOperationException are logged at Information
                    // level and do not stop the view.
                    Log.Information(exception, exception.Message);
                }
                finally
                {
                    // The view is shown inside finally, so the selector opens whether clearing
                    // succeeded, was ignored or failed.
                    PluginContext.ViewSession.ShowView(() =>
                    {
                        return ActionSelectorView.Generator(arg.Order.Id, arg.ViewManager, ex => { });
                    });
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "An error occurred while processing a button click on the order editor screen: {ErrorMessage}", exception.Message);
            }
            finally
            {
                // Closes the view session after the handler finishes, even when showing the view
                // threw.
                PluginContext.ViewSession.Close();
            }
        }
    }
}
