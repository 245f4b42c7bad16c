/*
 * Base for window models: it raises change notifications for its own state and for a loading
 * indicator. It also links back to the view model that relays those notifications to the window.
 * Loading is shown and hidden only through SetLoadingMessage and ClearLoadingMessage, because both
 * setters are private. Dispose drops all change subscribers; the window factory calls it when the
 * window closes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SailPlayPlugin.App.Wpf.Base
{
    /// <summary>
    /// Базовая модель окна
    /// </summary>
    public abstract class BaseModel : INotifyPropertyChanged, IDisposable
    {
        private bool _isLoading;
        private string _loadingMessage;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Модель представления, связанная с моделью
        /// </summary>
        public BaseViewModel ViewModel { get; internal set; }

        /// <summary>
        /// Идёт загрузка
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            private set
            {
                _isLoading = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Сообщение о загрузке
        /// </summary>
        public string LoadingMessage
        {
            get => _loadingMessage;
            private set
            {
                _loadingMessage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Показать загрузку с сообщением
        /// </summary>
        public void SetLoadingMessage(string message = null)
        {
            // Null becomes an empty string so bindings get text. The message is set before
            // IsLoading, so the overlay opens with its text already in place.
            LoadingMessage = message ?? string.Empty;
            IsLoading = true;
        }

        /// <summary>
        /// Скрыть загрузку
        /// </summary>
        public void ClearLoadingMessage()
        {
            // The indicator is hidden before the text is cleared, so the text does not visibly
            // blank while still shown.
            IsLoading = false;
            LoadingMessage = string.Empty;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing the event detaches the view model's handler, so later updates from
                // background tasks reach no one.
                PropertyChanged = null;
            }
        }
    }
}
