/*
 * View model base that re-raises every change of its model as its own change, so a window bound to
 * the view model sees model updates. Setting Model moves the subscription from the old model to
 * the new one and then announces that all properties changed.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace SailPlayPlugin.App.Wpf.Base
{
    /// <summary>
    /// Базовая модель представления: пересылает изменения модели в представление
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        private BaseModel _model;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Модель окна
        /// </summary>
        public BaseModel Model
        {
            get => _model;
            set
            {
                // Unsubscribing first stops a replaced model from still pushing changes here.
                if (_model != null)
                    _model.PropertyChanged -= OnModelPropertyChanged;

                _model = value;

                if (_model != null)
                    _model.PropertyChanged += OnModelPropertyChanged;

                // An empty property name tells WPF bindings that every property may have changed.
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Окно представления
        /// </summary>
        public Window Window { get; internal set; }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
            // Command availability is rechecked on the window's dispatcher because model changes
            // often come from background tasks.
            Window?.Dispatcher.BeginInvoke(new System.Action(CommandManager.InvalidateRequerySuggested));
        }
    }
}
