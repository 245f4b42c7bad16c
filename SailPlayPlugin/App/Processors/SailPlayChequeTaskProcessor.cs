/*
 * Registers a cheque task processor with the front API and, for each printed order, returns extra
 * lines about the checked-in loyalty guest. These are a header, the guest name, the points balance
 * and any privileges. Orders without check-in data get no extra lines. Every failure is logged and
 * swallowed. An error in the privilege part still keeps the lines already added.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using SailPlayPlugin.App.Extensions.Order;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SailPlayPlugin.App.Processors
{
    /// <summary>
    /// Печать данных гостя SailPlay на чеке.
    /// </summary>
    public sealed class SailPlayChequeTaskProcessor : MarshalByRefObject, IChequeTaskProcessor
    {
        /// <summary>
        /// Регистрация процессора.
        /// </summary>
        public static IDisposable Register()
        {
            // Stays null when registration throws, so callers must handle a null handle.
            IDisposable disposable = null;

            try
            {
                disposable = PluginContext.Operations.RegisterChequeTaskProcessor(new SailPlayChequeTaskProcessor());

                Log.Information("{ProcessorName} was registered.", nameof(SailPlayChequeTaskProcessor));
            }
            catch (LicenseRestrictionException exception)
            {
                Log.Error(exception, "{ProcessorName} was not registered.", nameof(SailPlayChequeTaskProcessor));
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
            }

            return disposable;
        }

        public IEnumerable<string> GetChequeLines(IOrder order)
        {
            var lines = new List<string>();

            try
            {
                var checkinData = order?.GetCheckinData();
                if (checkinData is null)
                    return lines;

                lines.Add("SailPlay");
                // TrimEnd drops the trailing space left when MiddleName is empty or null.
                lines.Add($"Guest: {checkinData.FirstName} {checkinData.MiddleName}".TrimEnd());
                lines.Add($"Points balance: {checkinData.TotalPoints}");

                try
                {
                    var privileges = checkinData.GetPrivilege().ToList();
                    // The heading is added only when at least one privilege exists.
                    if (privileges.Count > 0)
                        lines.Add("Privileges:");

                    // Each line is trimmed for the same reason, so a missing CountPrefix leaves no
                    // trailing space.
                    lines.AddRange(privileges.Select(item => $"{item.Description}: {item.Count} {item.CountPrefix}".TrimEnd()));
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to print guest privileges: {ErrorMessage}", e.Message);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to print guest loyalty data on the cheque: {ErrorMessage}", e.Message);
            }

            return lines;
        }

        /// <summary>
        /// Returning null gives this cross-domain remoting object an unlimited lease, so it stays
        /// reachable while registered.
        /// </summary>
        public override object InitializeLifetimeService() => null;
    }
}
