using SailPlayPlugin.App.Helpers;
using System;

namespace SailPlayPlugin.App.Models
{
	/// <summary>
	/// История начислений и списаний очков по карте лояльности
	/// </summary>
	public class PointsHistory
	{
		/// <summary>
		/// id записи БД
		/// </summary>
		public int Id { get; set; }

		/// <summary>
		/// Дата 
		/// </summary>
		public DateTime? DateTime { get; set; }

		/// <summary>
		/// Имя покупателя
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Действие
		/// </summary>
		public string Action { get; set; }

		/// <summary>
		/// Номер заказа
		/// </summary>
		public string OrderNum { get; set; }

		/// <summary>
		/// Сумма начисленных или списанных бонусов
		/// </summary>
		public int? DeltaPoints { get; set; }
		/// <summary>
		/// A null delta gives an empty string. Otherwise the value is substituted into the
		/// localized "string_delta_points" format.
		/// </summary>
		public string DeltaPointsString => DeltaPoints != null ? 
			string.Format(CultureHelper.GetCultureString("string_delta_points"), DeltaPoints) : string.Empty;

		/// <summary>
		/// Заголовок, например "100 баллов погашено за заказ бонусами", либо "100 баллов начислено за покупку (спасибо!)"
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// Описание, например "Всего начислено: 3013 $"
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Текущий остаток бонусов
		/// </summary>
		public int? CurrentPointBalance { get; set; }
		/// <summary>
		/// The balance reuses the same "string_delta_points" format as the delta, so both render
		/// with one pattern. A null balance gives an empty string.
		/// </summary>
		public string CurrentPointBalanceString => CurrentPointBalance != null ? 
			string.Format(CultureHelper.GetCultureString("string_delta_points"), CurrentPointBalance) : string.Empty;
	}
}
