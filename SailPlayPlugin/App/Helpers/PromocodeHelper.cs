/*
 * Looks up a promocode with the SailPlay promocode client and classifies it as applied, not found
 * or not available. It posts a matching message to the terminal and returns the status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Awesome.Iiko.SailPlayClients.Params;
using RestSharp;
using SailPlayPlugin.App.Extensions;
using Serilog;

namespace SailPlayPlugin.App.Helpers
{
	public static class PromocodeHelper
	{
		/// <summary>
		/// CheckPromocode never returns Default.
		/// </summary>
		public enum PromocodeStatus
		{
			Applied,
			NotFound,
			NotAvailable,
			Default
		}
		
		public static PromocodeStatus CheckPromocode(string promocodeString, string phone = null)
		{
			// Ищем промокод, передавая телефон гостя
			var response = PluginContext.PromocodeClient.SearchPromocode(promocodeString,
				new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, phone));

			// A transport failure and an unsuccessful HTTP status are both reported to the user as
			// a code that was not found.
			if ((response == null) || (response.StatusCode != System.Net.HttpStatusCode.OK))
			{
				PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_promo_code_was_not_found"));
				return PromocodeStatus.NotFound;
			}

			var promocodes = response.Data;
			if ((promocodes == null) || (promocodes.Status != Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Ok))
			{
				PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_promo_code_was_not_found"));
				return PromocodeStatus.NotFound;
			}

			// The number is matched case-insensitively, because the search can return other codes
			// as well as the exact one.
			var searchedPromocode = promocodes.Promocodes.FirstOrDefault(item => item.Number.Equals(promocodeString, StringComparison.OrdinalIgnoreCase));
			// This not-found case is the only one that returns without showing any message.
			if (searchedPromocode == null)
				return PromocodeStatus.NotFound;

			// Проверяем, что промокод действителен
			if (searchedPromocode.CanBeApplied == false)
			{
				// The code exists but the service marks it as not usable, which is reported
				// separately from not found.
				PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_promo_code_not_available_for_use"));
				return PromocodeStatus.NotAvailable;
			}

			PluginContext.Operations.AddNotificationMessage(CultureHelper.GetCultureString("string_promo_code_has_been_successfully_applied"));
			return PromocodeStatus.Applied;
		}
	}
}
