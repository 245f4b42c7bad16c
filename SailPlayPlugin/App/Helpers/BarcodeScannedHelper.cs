/*
 * Routes a scanned or typed code to the matching loyalty action on the current order: an MTS
 * premium bonus link, a guest phone or loyalty card check-in, or a promocode. OnBarcodeScanned
 * cleans the input and tests the validators in a fixed order, and the first one that matches
 * decides which handler runs. Each handler calls a client from PluginContext and saves its result
 * on the order through the order extension methods and the given operation service. If a plugin
 * view is open, the handler then swaps it for the matching guest or promocode screen.
 */
using Awesome.Iiko.MtsClients.Enum;
using Awesome.Iiko.MtsClients.Helpers;
using Awesome.Iiko.MtsClients.ResponceContent;
using Awesome.Iiko.SailPlayClients.Models;
using Awesome.Iiko.SailPlayClients.Params;
using Awesome.Iiko.SailPlayClients.ResponceContent;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using RestSharp;
using SailPlayPlugin.App.Extensions;
using SailPlayPlugin.App.Extensions.Order;
using SailPlayPlugin.App.Models;
using SailPlayPlugin.App.Validators;
using SailPlayPlugin.App.Wpf.Views;
using System;
using System.Collections.Generic;

namespace SailPlayPlugin.App.Helpers
{
	public static class BarcodeScannedHelper
	{
		/// <summary>
		/// Вызывается при сканировании штрих-кода
		/// </summary>
		/// <param name="barcode">Введённый штрих-код (или данные с карт)</param>
		/// <param name="order">Текущий заказ</param>
		/// <param name="os">Операции на модели данных</param>
		/// <param name="vm">Открытие диалогов</param>
		/// <returns>true - barcode обработан успешно</returns>
		public static bool OnBarcodeScanned(string barcode, IOrder order, IOperationService os, IViewManager vm)
		{
			// Scanners can append a line break after the code, and it would make every validator
			// reject the input.
			barcode = barcode.Replace("\n", "");

			var bonusLinkValidator = new BonusLinkValidator();
			var phoneValidator = new PhoneValidator();
			var cardNumberValidator = new CardNumberValidator();
			// The promocode check receives the phone of the guest already checked in, or null when
			// no guest is attached to the order.
			var promocodeValidator = new PromocodeValidator(order.GetCheckinData()?.UserPhone);

			// The validators are tried in order and the first match wins, so a string valid as
			// both a phone and a card number becomes a phone check-in. Whatever the chosen handler
			// returns is final, and there is no fall-through to the later checks.
			if (bonusLinkValidator.Validate(barcode).IsValid)
				return OnBonusLinkScanned(barcode, order, os, vm);

			if (phoneValidator.Validate(barcode).IsValid)
				return OnPhoneCheckInScanned(barcode, order, os, vm);

			if (cardNumberValidator.Validate(barcode).IsValid)
				return OnCardCheckInScanned(barcode, order, os, vm);

			if (promocodeValidator.Validate(barcode).IsValid)
				return OnPromocodeScanned(barcode, order, os, vm);

			// None of the validators accepted the input, so the scan is reported as not handled.
			return false;
		}

		/// <summary>
		/// Обработка ссылки МТС премиум
		/// </summary>
		public static bool OnBonusLinkScanned(string link, IOrder order, IOperationService os, IViewManager vm)
		{
			// With MTS premium turned off, a bonus link returns false and is not tried as any
			// other kind of code.
			if (!PluginContext.Config.EnabledMtsPremium)
				return false;

			// The link is reduced to its GUID, and only that GUID is sent to the premium service.
			var response = PluginContext.PremiumClient.GetPremiumStatus(BonusLinkHelper.GetGuidFromLink(link));
			if (response.IsSuccessful)
			{
				// A successful HTTP response with no body counts as Failed, so the order still
				// gets a definite status.
				var status = response.Data?.Status ?? PremiumStatus.Failed;
				if (status == PremiumStatus.Ok)
				{
					// Without a view manager there is no dialog to show, so the terminal
					// notification area is used instead.
					if (vm == null)
						PluginContext.Operations.AddNotificationMessage("МТС бонус применен");
					else
						vm.ShowClosePopup("", "МТС бонус применен");
				}
				else
				{
					if (vm == null)
						PluginContext.Operations.AddNotificationMessage("МТС бонус не применен");
					else
						vm.ShowClosePopup("", "МТС бонус не применен");
				}

				// The status is stored even when it is not Ok, and the method returns true because
				// the link was handled.
				order.SetPremiumStatus(status, os);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Обработка номера карты лояльности после сканирования
		/// </summary>
		/// <param name="barcode">Введённый штрих-код</param>
		/// <param name="order">Текущий заказ</param>
		/// <param name="os">Операции на модели данных</param>
		/// <param name="vm">Открытие диалогов</param>
		/// <returns>true - штрих-код обработан</returns>
		public static bool OnCardCheckInScanned(string barcode, IOrder order, IOperationService os, IViewManager vm)
		{
			// The card number is sent to the user service as the lookup key.
			var response = PluginContext.UserClient.GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.CardNumber, barcode));
			var userResponce = response.Data;
			// A missing body counts as a failure too. The error goes through the caller's
			// operation service, or PluginContext.Operations when none was passed.
			if (userResponce?.Status != Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Ok)
			{
				(os ?? PluginContext.Operations).AddErrorMessage(string.Format(CultureHelper.GetCultureString("string_failed_get_user_card_number_info"), barcode));
				return false;
			}

			// Сохраняем данные в заказ
			order.SetCheckinData(CheckinData.Parse(userResponce, PluginContext.Config.IsEnabledPhoneCheckinSmsVerefication), os);
			// The guest screen is refreshed only if a plugin view is already open, and no window
			// is opened here.
			if (PluginContext.ViewSession.CurrentView != null)
				PluginContext.ViewSession.ShowView(() => OrderGuestInfoView.Generator(order.Id, vm, null));

			return true;
		}

		/// <summary>
		/// Обработка номера телефона после сканирования
		/// </summary>
		/// <param name="barcode">Введённый штрих-код</param>
		/// <param name="order">Текущий заказ</param>
		/// <param name="os">Операции на модели данных</param>
		/// <param name="vm">Открытие диалогов</param>
		/// <returns>true - штрих-код обработан</returns>
		public static bool OnPhoneCheckInScanned(string barcode, IOrder order, IOperationService os, IViewManager vm)
		{
			// A leading plus is removed before lookup, so "+79001234567" is sent as "79001234567".
			barcode = barcode.Replace("+", "");

			var response = PluginContext.UserClient.GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, barcode));
			var userResponce = response.Data;

			if (userResponce?.Status != Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Ok)
			{
				(os ?? PluginContext.Operations).AddErrorMessage(string.Format(CultureHelper.GetCultureString("string_failed_get_user_phone_number_info"), barcode));
				return false;
			}

			// Сохраняем данные в заказ
			order.SetCheckinData(CheckinData.Parse(userResponce, PluginContext.Config.IsEnabledPhoneCheckinSmsVerefication), os);
			if (PluginContext.ViewSession.CurrentView != null)
				PluginContext.ViewSession.ShowView(() => OrderGuestInfoView.Generator(order.Id, vm, null));

			return true;
		}

		/// <summary>
		/// The promocode is saved on the order without being checked here, and the method always
		/// reports the scan as handled.
		/// </summary>
		public static bool OnPromocodeScanned(string barcode, IOrder order, IOperationService os, IViewManager vm)
		{
			// Сохраняем данные в заказ
			order.SetPromocodeData(barcode, os);

			if (PluginContext.ViewSession.CurrentView != null)
			{
				// With no guest checked in, the promocode screen is shown; otherwise the guest
				// info screen shows the promocode along with the guest.
				if (order.GetCheckinData() == null)
					PluginContext.ViewSession.ShowView(() => OrderPromocodeView.Generator(order.Id, vm, null));
				else
					PluginContext.ViewSession.ShowView(() => OrderGuestInfoView.Generator(order.Id, vm, null));
			}

			return true;
		}
	}
}
