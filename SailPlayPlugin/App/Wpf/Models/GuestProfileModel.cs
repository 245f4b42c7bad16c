/*
 * Backs a profile editor for a loyalty guest identified by a phone number. The constructor fetches
 * the current profile through PluginContext.UserClient on a background task and fills the bindable
 * properties. The cashier then edits them through on-screen keyboard popups and gender buttons.
 * Save sends every field back in one UpdateUser call. When an order id was supplied, it stores the
 * parsed response as that order's check-in data and opens the guest info view; otherwise it closes
 * the session. The birth date is kept as eight digits in day-month-year order and is rearranged
 * only for validation and saving.
 */
namespace SailPlayPlugin.App.Wpf.Models
{
    using Resto.Front.Api.UI;

    using Serilog;

    using Awesome.Iiko.SailPlayClients.Enums;
    using Awesome.Iiko.SailPlayClients.Params;

    using SailPlayPlugin.App.Extensions.Order;
    using SailPlayPlugin.App.Wpf.Base;
    using SailPlayPlugin.App.Wpf.Views;
    using SailPlayPlugin.App.Models;
    using SailPlayPlugin.App.Helpers;

    using System;
    using System.Collections.Generic;


    internal class GuestProfileModel : BaseModel
    {
        /// <summary>
        /// Телефон пользователя
        /// </summary>
        private string _phone;


        /// <summary>
        /// Идентификатор заказа
        /// </summary>
        private Guid? _orderId;


        /// <summary>
        /// Менеджер отображений
        /// </summary>
        private IViewManager _viewManager;

        /// <summary>
        /// Обработчик ошибок
        /// </summary>
        private Action<Exception> _onError;

        #region Public Fields

        /// <summary>
        /// Stored as digits only in ddMMyyyy order, for example "25121990". CorrectBirthDate and
        /// IsValidDate read it by character position.
        /// </summary>
        private string _birthDate = string.Empty;

        /// <summary>
        /// Дата рождения пользователя
        /// </summary>
        public string BirthDate
        {
            get => _birthDate;
            set
            {
                if (_birthDate != value)
                {
                    _birthDate = value;
                    OnPropertyChanged("BirthDate");
                }
            }
        }

        /// <summary>
        /// Female is the starting value, and LoadUserInfo also maps a service value of None to
        /// Female.
        /// </summary>
        private Gender _gender = Gender.Female;

        /// <summary>
        /// Пол пользователя
        /// </summary>
        public Gender Gender
        {
            get => _gender;
            set
            {
                if (_gender != value)
                {
                    _gender = value;
                    OnPropertyChanged("Gender");
                }
            }
        }

        private string _firstName = string.Empty;

        /// <summary>
        /// Имя пользователя
        /// </summary>
        public string FirstName
        {
            get => _firstName;
            set
            {
                if (_firstName != value)
                {
                    _firstName = value;
                    OnPropertyChanged("FirstName");
                }
            }
        }

        private string _lastName = string.Empty;

        /// <summary>
        /// Фамилия пользователя
        /// </summary>
        public string LastName
        {
            get => _lastName;
            set
            {
                if (_lastName != value)
                {
                    _lastName = value;
                    OnPropertyChanged("LastName");
                }
            }
        }

        private string _middleName = string.Empty;

        /// <summary>
        /// Отчество пользователя
        /// </summary>
        public string MiddleName
        {
            get => _middleName;
            set
            {
                if (_middleName != value)
                {
                    _middleName = value;
                    OnPropertyChanged("MiddleName");
                }
            }
        }
        /// <summary>
        /// Корректная дата рождения
        /// </summary>
        public string CorrectBirthDate
        {
            // Rearranges the stored digits into year-month-day, so "25121990" gives "1990-12-25".
            // A blank value returns null, and Save sends that null as the birth date. Fewer than
            // eight characters throws IndexOutOfRangeException, and characters past the eighth are
            // ignored.
            get
            {
                if (string.IsNullOrWhiteSpace(_birthDate))
                    return null;

                var day = $"{_birthDate[0]}{_birthDate[1]}";
                var month = $"{_birthDate[2]}{_birthDate[3]}";
                var year = $"{_birthDate[4]}{_birthDate[5]}{_birthDate[6]}{_birthDate[7]}";

                return $"{year}-{month}-{day}";

            }
        }
        /// <summary>
        /// True only for a value of at most eight characters that parses as a date earlier than the
        /// current local time.
        /// </summary>
        public bool IsValidDate
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_birthDate))
                    return false;

                // Longer input is rejected here because CorrectBirthDate would silently drop the
                // extra characters.
                if (_birthDate.Length > 8)
                    return false;

                try
                {
                    // Short input fails inside CorrectBirthDate with IndexOutOfRangeException. An
                    // impossible date such as "31021990" (1990-02-31) fails parsing with
                    // FormatException. Both are caught below and count as invalid.
                    var date = DateTime.Parse(CorrectBirthDate);
                    var dateNow = DateTimeOffset.Now;

                    // A date at or after the current moment, such as one later this year, counts
                    // as invalid.
                    return date < dateNow.DateTime;
                }
                catch (IndexOutOfRangeException)
                {
                    return false;
                }
                catch (FormatException)
                {
                    return false;
                }
            }
        }

        #endregion

        public GuestProfileModel()
        {

        }

        /// <summary>
        /// Without a view manager, the action selector is shown first, and orderId must then have a
        /// value because .Value is read. The fields are assigned and the load starts in either
        /// case.
        /// </summary>
        public GuestProfileModel(string phone, Guid? orderId, IViewManager viewManager, Action<Exception> onError)
        {
            if (viewManager == null)
            {
                PluginContext.ViewSession.ShowView(() => ActionSelectorView.Generator(orderId.Value, viewManager, onError));
            }
            _phone = phone;
            _orderId = orderId;
            _viewManager = viewManager;
            _onError = onError;
            // The default loading message is set before the task starts and replaced inside it.
            // Any exception from the lookup is logged and reported with the phone number, and
            // finally clears the message.
            SetLoadingMessage();
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    SetLoadingMessage(CultureHelper.GetCultureString("string_getting_information_about_guest"));

                    LoadUserInfo();
                }
                catch (Exception exception)
                {
                    Log.Error(exception, exception.Message);
                    PluginContext.Operations.AddErrorMessage(string.Format(CultureHelper.GetCultureString("string_failed_to_get_information_about_user_number"), _phone));
                }
                finally
                {
                    ClearLoadingMessage();
                }
            });
        }

        #region Public  Methods

        /// <summary>
        /// Открыть всплывающее окно ввода даты рождения
        /// </summary>
        public void ShowBirthDateKeyboard()
        {
            try
            {
                var result = KeyboardHelper.ShowKeyboard(
                    _viewManager,
                    ViewModel.Window,
                    CultureHelper.GetCultureString("string_enter_guest_date_birth"),
                    BirthDate,
                    10);
                // Dots typed by the cashier are removed, so "25.12.1990" is stored as "25121990".
                result = result?.Replace(".", string.Empty);

                // A null keyboard result keeps the previous value, which is then validated the
                // same way as new input. An invalid date shows an error and empties the field.
                BirthDate = result ?? BirthDate;
                if (!IsValidDate)
                {
                    PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_invalid_date_entered"));
                    BirthDate = string.Empty;
                }
                

            }
            catch (Exception exception)
            {
                // Any exception from the keyboard or the validation is handled as an invalid date:
                // the error is shown and logged, and the field is cleared.
                PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_invalid_date_entered"));
                Log.Error(exception, exception.Message);
                BirthDate = string.Empty;
            }
        }
        /// <summary>
        /// Открыть всплывающее окно ввода имени
        /// </summary>
        public void ShowFirstNameKeyboard()
        {
            try
            {
                // The keyboard result replaces the first name as returned, with no validation; the
                // last and middle name methods work the same way.
                FirstName = KeyboardHelper.ShowKeyboard(
                    _viewManager,
                    ViewModel.Window,
                    CultureHelper.GetCultureString("string_enter_guest_name"),
                    FirstName,
                    25);
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
            }
        }

        /// <summary>
        /// Открыть всплывающее окно ввода фамилии
        /// </summary>
        public void ShowLastNameKeyboard()
        {
            try
            {
                LastName = KeyboardHelper.ShowKeyboard(
                    _viewManager,
                    ViewModel.Window,
                    CultureHelper.GetCultureString("string_enter_guest_last_name"),
                    LastName,
                    25);
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
            }
        }

        /// <summary>
        /// Открыть всплывающее окно ввода отчества
        /// </summary>
        public void ShowMiddleNameKeyboard()
        {
            try
            {
                MiddleName = KeyboardHelper.ShowKeyboard(
                    _viewManager,
                    ViewModel.Window,
                    CultureHelper.GetCultureString("string_enter_guest_middle_name"),
                    MiddleName,
                    25);
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);
            }
        }

        /// <summary>
        /// Выбор мужского пола
        /// </summary>
        public void MaleSelect()
        {
            Gender = Gender.Male;
        }

        /// <summary>
        /// Выбор женского пола
        /// </summary>
        public void FemaleSelect()
        {
            Gender = Gender.Female;
        }

        /// <summary>
        /// Закрыть всплывающее окно
        /// </summary>
        public void ClosePopUp()
        {
            // Passes cancellation to the caller's callback. The finally block closes the session
            // even if the callback throws.
            try
            {
                _onError?.Invoke(new OperationCanceledException());
            }
            finally
            {
                PluginContext.ViewSession.Close();
            }
        }

        /// <summary>
        /// Сохранить данные пользователя
        /// </summary>
        public void Save()
        {
            // Runs the update on a background task. The loading message is set first, and finally
            // clears it on every path.
            SetLoadingMessage();
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    SetLoadingMessage(CultureHelper.GetCultureString("string_saving_information_about_guest"));
                    // All five fields go in one call, keyed by the phone from construction.
                    // CorrectBirthDate is null when no birth date was entered, and Gender is sent
                    // as the enum value.
                    var userResponce = PluginContext.UserClient.UpdateUser(
                        new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, _phone),
                        new Dictionary<UpdateUserParam, object>
                        {
                            {
                                UpdateUserParam.BirthDate,
                                CorrectBirthDate
                            },
                            {
                                UpdateUserParam.LastName,
                                LastName
                            },
                            {
                                UpdateUserParam.FirstName,
                                FirstName
                            },
                            {
                                UpdateUserParam.MiddleName,
                                MiddleName
                            },
                            {
                                UpdateUserParam.Gender,
                                Gender
                            }
                        });

                    // A failed update shows an error and returns without writing anything to an
                    // order or changing the view.
                    if (userResponce?.Data == null || userResponce.Data.Status != Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Ok)
                    {
                        PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_failed_to_save_user_data"));
                        return;
                    }

                    // Without an order there is nothing to attach the profile to, so the session
                    // is closed.
                    if (!_orderId.HasValue)
                    {
                        PluginContext.ViewSession.Close();
                        return;
                    }

                    var order = PluginContext.Operations.GetOrderById(_orderId.Value);
                    // The update response is parsed with the SMS verification flag off and stored
                    // on the order before the guest info view opens for the same order.
                    var checkinData = CheckinData.Parse(userResponce.Data, false);

                    order.SetCheckinData(checkinData);
                    PluginContext.ViewSession.ShowView(() => OrderGuestInfoView.Generator(_orderId.Value, _viewManager, _onError));
                }
                catch (Exception exception)
                {
                    Log.Error(exception, exception.Message);
                    PluginContext.Operations.AddErrorMessage(CultureHelper.GetCultureString("string_failed_to_save_user_data"));
                }
                finally
                {
                    ClearLoadingMessage();
                }
            });
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Загрузка информции о пользователе
        /// </summary>
        private void LoadUserInfo()
        {
            // Looks the guest up by the phone given to the constructor. On a failed response it
            // shows an error and returns, leaving the properties at their defaults.
            var userResponce = PluginContext.UserClient.GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, _phone));

            if (userResponce.Data == null || userResponce.Data.Status != Awesome.Iiko.SailPlayClients.Enums.ResponceStatus.Ok)
            {
                PluginContext.Operations.AddErrorMessage(string.Format(CultureHelper.GetCultureString("string_failed_to_get_information_about_user_number"), _phone));
                return;
            }

            // The values go through the property setters so bound controls are notified; a gender
            // of None becomes Female.
            Gender = userResponce.Data.Sex == Gender.None ? Gender.Female : userResponce.Data.Sex;
            FirstName = userResponce.Data.FirstName;
            LastName = userResponce.Data.LastName;
            MiddleName = userResponce.Data.MiddleName;
            // Formatted as ddMMyyyy to match the positions CorrectBirthDate reads, so 25 December
            // 1990 becomes "25121990". A missing date becomes an empty string.
            BirthDate = userResponce.Data.BirthDate?.ToString("ddMMyyyy") ?? string.Empty;
        }

        #endregion
    }
}
