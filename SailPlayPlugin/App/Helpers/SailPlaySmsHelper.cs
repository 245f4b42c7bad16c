/*
 * Sends an SMS confirmation code to a guest's phone and keeps the code for checking the guest's
 * entry. After a successful send, a background worker counts down for 30 seconds and reports each
 * remaining second to the callback. While that worker is busy, a new send is refused. Dispose
 * releases the worker.
 */
using Serilog;
using SailPlayPlugin.App.Extensions;
using System;
using System.ComponentModel;
using System.Threading;

namespace SailPlayPlugin.App.Helpers
{
	internal sealed class SailPlaySmsHelper : IDisposable
	{
		private readonly Action<int> _timerAction;

		private readonly BackgroundWorker _countdownBackgroundWorker;

		/// <summary>
		/// The seconds left until a resend is allowed; only the countdown worker changes it.
		/// </summary>
		private int _secondsBeforeSending;

		/// <summary>
		/// The code returned by the last successful send. It is empty until a send succeeds, and
		/// checks fail while it is empty.
		/// </summary>
		private string _code;

		public SailPlaySmsHelper(Action<int> timerAction)
		{
			_timerAction = timerAction;
			_countdownBackgroundWorker = new BackgroundWorker();
			_code = string.Empty;
		}

		private void CountdownAction(object sender, DoWorkEventArgs e)
		{
			try
			{
				// The resend wait is fixed at 30 seconds, and the callback receives 30, 29 and so
				// on down to 1.
				_secondsBeforeSending = 30;
				while (_secondsBeforeSending > 0 || e.Cancel)
				{
					_timerAction?.Invoke(_secondsBeforeSending);
					Thread.Sleep(TimeSpan.FromSeconds(1));
					_secondsBeforeSending--;
				}
			}
			catch (Exception exception)
			{
				Log.Error(exception, exception.Message);
			}
			finally
			{
				try
				{
					_timerAction?.Invoke(0);

				}
				catch (Exception exception)
				{
					Log.Error(exception, exception.Message);
				}

				// The handler is attached on each successful send and removed here at the end of
				// each run, so the next send attaches it exactly once.
				if (_countdownBackgroundWorker != null)
				{
					_countdownBackgroundWorker.DoWork -= CountdownAction;
				}
			}
		}

		/// <summary>
		///  Метод отправляет смс с одноразовым кодом для подтверждения номера телефона
		///  и запускает таймер для отправки кода повторно
		/// </summary>
		public void SendAndGetSmsCode(string phone)
		{
			try
			{
				// The worker stays busy for the whole countdown, which blocks a second SMS within
				// 30 seconds.
				if (_countdownBackgroundWorker?.IsBusy ?? false)
				{
					PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_sms_is_not_available_for_sending_at_moment"));
					return;
				}
				var response = PluginContext.SenderClient.SendSmsCode(phone);
				if (response.Data?.Status == Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Ok)
				{
					PluginContext.Operations.AddNotificationMessage(CultureHelper.GetCultureString("string_sms_code_sent"));
					// The code from the server replaces any earlier one, so only the latest SMS
					// can be confirmed.
					_code = response.Data.SmsCode;
					_countdownBackgroundWorker.DoWork += CountdownAction;
					_countdownBackgroundWorker.RunWorkerAsync();
				}
				else
				{
					PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_sms_code_was_not_sent"));
				}
			}
			catch (Exception e)
			{
				Log.Error(e, e.Message);
				PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_sms_code_was_not_sent"));
			}
		}

		/// <summary>
		///  Метод проверяет валиден ли код из смс
		/// </summary>
		/// <param name="code">Смс код для проверки</param>
		/// <returns></returns>
		public bool SmsCodeCheck(string code)
		{
			try
			{
				// Before any successful send there is nothing to compare against, so every entry
				// fails silently.
				if (string.IsNullOrWhiteSpace(_code))
				{
					return false;
				}
				// Input that is not exactly four characters returns false without a message, so
				// partial input produces no error.
				if (code?.Length == 4)
				{
					if (code == _code)
					{
						PluginContext.Operations.AddNotificationMessage(CultureHelper.GetCultureString("string_code_confirmed"));
						return true;
					}

					PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_invalid_sms_code"));
					return false;
				}
			}
			catch (Exception e)
			{
				Log.Error(e, e.Message);
			}
			return false;
		}

		/// <summary>
		/// Disposing the worker does not clear the stored code.
		/// </summary>
		public void Dispose()
		{
			_countdownBackgroundWorker?.Dispose();
		}
	}
}
