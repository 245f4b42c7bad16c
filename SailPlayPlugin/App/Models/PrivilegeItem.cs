namespace SailPlayPlugin.App.Models
{
	/// <summary>
	/// Описание единицы привилегий для печати
	/// </summary>
	public class PrivilegeItem
	{
		/// <summary>
		/// Описание привилегии, например "за каждое 10ое посещение"
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Количество ушедших посещений до применения привилегии
		/// </summary>
		public string CountPrefix { get; set; }

		/// <summary>
		/// Количество необходимых посещений для  применения привилегии
		/// </summary>
		public int Count { get; set; } = 0;
	}
}
