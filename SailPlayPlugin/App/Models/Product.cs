using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Assortment;
using SailPlayPlugin.App.Helpers;
using Serilog;
using System;

namespace SailPlayPlugin.App.Models
{
	/// <summary>
	/// Блюдо
	/// </summary>
	public class Product
	{
		/// <summary>
		/// Уникальный идентификатор блюда
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// Название блюда
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Цена блюда
		/// </summary>
		public decimal Price { get; set; }

		/// <summary>
		/// Префикс
		/// </summary>
		public string Prefix { get; set; }

		/// <summary>
		/// Returns null when the product is not found or any call throws. The exception is logged,
		/// not rethrown. A product with restricted selling gets the localized stop-list prefix; any
		/// other product gets an empty prefix, never null.
		/// </summary>
		public static Product Parse(Guid productId)
		{
			try
			{
				// Получаем товар
				IProduct product = PluginContext.Operations.TryGetProductById(productId);
				if (product != null)
				{
					// Префикс для товара из стоп-листа
					var prefix = string.Empty;

					// Проверяем, находится ли товар в стоп-листе
					if (PluginContext.Operations.IsProductSellingRestricted(product))
						prefix = CultureHelper.GetCultureString("string_stop_list");

					return new Product
					{
						// Преобразуем Guid в строку
						Id = product.Id.ToString(),
						Name = product.Name,
						Price = product.Price,
						Prefix = prefix
					};
				}
			}
			catch (Exception e)
			{
				Log.Error(e, e.Message);
			}

			return null;
		}
	}
}
