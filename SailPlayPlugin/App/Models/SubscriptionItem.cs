using Awesome.Iiko.SailPlayClients.Models;
using Newtonsoft.Json;
using System;

namespace SailPlayPlugin.App.Models
{
	/// <summary>
	/// Предложение для подписки
	/// </summary>
	public class SubscriptionItem
	{
		/// <summary>
		/// Название предложения
		/// </summary>
		[JsonProperty("name")]
		public string Name { get; set; }

		/// <summary>
		/// Описание предложения
		/// </summary>
		[JsonProperty("description")]
		public string Description { get; set; }

		/// <summary>
		/// Длительность (в днях)
		/// </summary>
		[JsonProperty("period")]
		public int Period { get; set; }

		/// <summary>
		/// Дата начала действия подписки
		/// </summary>
		[JsonProperty("start_time")]
		public DateTimeOffset StartTime { get; set; }

		/// <summary>
		/// Количество оставшихся дней до окончания срока действия подписки
		/// </summary>
		[JsonProperty("days_left")]
		public int DaysLeft { get; set; }

		/// <summary>
		/// Дата окончания действия подписки
		/// </summary>
		[JsonProperty("end_time")]
		public DateTimeOffset EndTime { get; set; }

		/// <summary>
		/// Create a subscription item
		/// </summary>
		/// <param name="action">The current action</param>
		/// <param name="tag">The tag used to mark the order</param>
		/// <returns>The new <see cref="SubscriptionItem"/></returns>
		public static SubscriptionItem Create(Awesome.Iiko.SailPlayClients.Models.MarketingAction action, UserTag tag)
		{
			// The "period" attribute must hold an integer, and int.Parse throws otherwise. The
			// start time comes from the tag's creation date, not from the action.
			return Create(
				action.Name,
				action.Description,
				int.Parse(action.Attributes["period"]),
				tag.CreateDate);
		}

		/// <summary>
		/// Create a subscription item
		/// </summary>
		/// <param name="name">The name of the action</param>
		/// <param name="description">The description of the action</param>
		/// <param name="period">The length of the period in days</param>
		/// <param name="startTime">The start time of the action</param>
		/// <returns>The new <see cref="SubscriptionItem"/></returns>
		public static SubscriptionItem Create(string name, string description, int period, DateTimeOffset startTime)
		{
			// The end is the start plus period days; for example, a start at day 0 with a period
			// of 30 gives an end at day 30.
			var endTime = startTime.AddDays(period);
			// TimeSpan.Days truncates toward zero. For example, 2 days 23 hours left gives 2, and
			// half a day past the end gives 0. The value is fixed at creation and does not update
			// afterwards.
			var daysLeft = (endTime - DateTimeOffset.Now).Days;
			return new SubscriptionItem
			{
				Name = name,
				Description = description,
				Period = period,
				StartTime = startTime,
				EndTime = endTime,
				DaysLeft = daysLeft,
			};
		}
	}
}
