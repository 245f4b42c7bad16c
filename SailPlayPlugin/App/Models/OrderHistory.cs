using Awesome.Iiko.SailPlayClients.Base;
using Awesome.Iiko.SailPlayClients.Extensions;
using Awesome.Iiko.SailPlayClients.Models;
using Newtonsoft.Json;
using RestSharp;
using SailPlayPlugin.App.Extensions;

namespace SailPlayPlugin.App.Models
{
	/// <summary>
	/// История начислений и списаний баллов, начислений бонусов, возврата и дескриптор им
	/// </summary>
	public class OrderHistory
	{
		/// <summary>
		/// id записи БД
		/// </summary>
		public int Id { get; set; }

		/// <summary>
		/// Дата 
		/// </summary>
		public string Date { get; set; }

		/// <summary>
		/// Время
		/// </summary>
		public string Time { get; set; }

		/// <summary>
		/// Номер заказа
		/// </summary>
		public string OrderNum { get; set; }

		/// <summary>
		/// Описание, к примеру 'Спасибо за покупку! 52% оплачено бонусами 42,5 руб.'
		/// </summary>
		public string OrderPrice { get; set; }
	}
}
