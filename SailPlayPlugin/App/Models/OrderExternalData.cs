/*
 * Generic wrapper that serializes its payload under the JSON key "data".
 */
using Awesome.Iiko.SailPlayClients.Base;
using Newtonsoft.Json;

namespace SailPlayPlugin.App.Models
{
	public class OrderExternalData<T>
	{
		/// <summary>
		/// Дополнительные данные
		/// </summary>
		[JsonProperty("data")]
		public T Data { get; set; }
	}
}
