using Awesome.Iiko.SailPlayClients.Base;
using Awesome.Iiko.SailPlayClients.Extensions;
using Awesome.Iiko.SailPlayClients.Models;
using Newtonsoft.Json;
using RestSharp;
using SailPlayPlugin.App.Extensions;

namespace SailPlayPlugin.App.Models
{
	/// <summary>
	/// Действие
	/// </summary>
	public class MarketingAction
	{
		/// <summary>
		/// Описание
		/// </summary>
		public string Description { get; set; }
	}
}
