using Newtonsoft.Json;
using SailPlayPlugin.App.Interfaces;
using System.Xml.Serialization;

namespace SailPlayPlugin.App.Models
{
	/// <summary>
	/// Конфигурация плагина
	/// </summary>
	public class PluginConfig : IPluginConfig
	{
		/// <summary>
		/// There is no initializer, so an XML file lacking this element leaves it null.
		/// </summary>
		[XmlElement]
		public string UpdateServer { get; set; }

		/// <summary>
		/// Сервер sail-play
		/// </summary>
		[XmlElement]
		public string SailPlayServer { get; set; }

		/// <summary>
		/// Ключ секции ресторана в sail-play
		/// </summary>
		[XmlElement]
		public int StoreDepartmentKey { get; set; }

		/// <summary>
		/// Id секции ресторана в sail-play
		/// </summary>
		[XmlElement]
		public int StoreDepartmentId { get; set; }

		/// <summary>
		/// Уникальный пин ресторана в sail-play
		/// </summary>
		[XmlElement]
		public int PinCode { get; set; }

		/// <summary>
		/// Включить расширенный лог
		/// </summary>
		[XmlElement]
		public bool IsEnabledExtendedLogging { get; set; } = true;

		/// <summary>
		/// Включить обращение к серверу SailPlay для отправки смс
		/// </summary>
		[XmlElement]
		public bool IsEnabledPhoneCheckinSmsVerefication { get; set; } = true;

		/// <summary>
		/// Включить списание бонусов во время оплаты
		/// </summary>
		[XmlElement]
		public bool EnabledBonusWriteOff { get; set; } = true;

		/// <summary>
		/// Включить ленту покупок в чеках
		/// </summary>
		[XmlElement]
		public bool EnabledChequeProcessor { get; set; } = true;

		/// <summary>
		/// Включить бонус в чеках
		/// </summary>
		[XmlElement]
		public bool EnabledMtsPremium { get; set; } = true;

		/// <summary>
		/// Each access builds a new instance, so callers can change it freely. These values differ
		/// from the property initializers. SMS verification and bonus write-off are off here, but
		/// they stay true when the XML omits their elements. Pin and department values remain 0
		/// until the file is edited.
		/// </summary>
		public static PluginConfig Default => new PluginConfig()
		{
			UpdateServer = "https://plugin.updates.example",
			IsEnabledExtendedLogging = true,
			IsEnabledPhoneCheckinSmsVerefication = false,
			EnabledBonusWriteOff = false,
			EnabledMtsPremium = true,
			EnabledChequeProcessor = true,

			SailPlayServer = "http://sailplay.ru",
			PinCode = 0,
			StoreDepartmentId = 0,
			StoreDepartmentKey = 0,
		};
	}
}
