using Resto.Front.Api.UI;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace SailPlayPlugin.App.Helpers
{
	internal static class KeyboardHelper
	{
		/// <summary>
		/// Открыть клавиатуру
		/// </summary>
		/// <param name="viewManager"></param>
		/// <param name="window">Окно</param>
		/// <param name="title">Заголовок</param>
		/// <param name="initialText">Введенный текст</param>
		/// <param name="maxLength">Максимальная длина</param>
		/// <returns></returns>
		public static string ShowKeyboard(IViewManager viewManager, Window window, string title, string initialText, int maxLength = 1000)
		{
			// The window is minimized so it does not cover the on-screen keyboard. It is restored
			// in finally, even when the keyboard throws.
			try
			{
				// Сворачиваем window, чтобы не перекрывало клавиатуру
				window.Dispatcher.Invoke(() => window.WindowState = WindowState.Minimized);

				// Показываем клавиатуру
				string text = viewManager.ShowKeyboard(title, initialText, false, maxLength, false, false);
				// A null result keeps the text that was passed in.
				return text ?? initialText;
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				// Распахиваем плагин
				window.Dispatcher.Invoke(() => window.WindowState = WindowState.Normal);

				// Запускаем фоновую задачу, чтобы клавиатура могла закрыться
				Task.Run(() =>
				{
					// The window is restored a second time after 0.1 s from a background task,
					// which lets the keyboard close first.
					Thread.Sleep(TimeSpan.FromSeconds(0.1));
					window.Dispatcher.Invoke(() => window.WindowState = WindowState.Normal);
				});
			}
		}
	}
}
