/*
 * Code-behind for the SMS keyboard window. Generator builds the view, an SmsKeyboardModel for the
 * given phone, view manager and optional callback, and an empty view model, then returns the
 * window joined by MvvmFactory.CreateWindow.
 */
using System;
using System.Windows;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Models;
using Resto.Front.Api.UI;

namespace SailPlayPlugin.App.Wpf.Views
{
    /// <summary>
    /// Логика взаимодействия для SmsKeyboardView.xaml
    /// </summary>
    public partial class SmsKeyboardView
    {
        public SmsKeyboardView()
        {
            InitializeComponent();
            SailPlayPlugin.App.Helpers.CultureHelper.SetLanguageDictionary(this);
        }
        
        /// <summary>
        /// The onValueChange callback receives a bool and defaults to null, in which case the model
        /// gets no callback.
        /// </summary>
        public static Window Generator(string phone, IViewManager viewManager, Action<bool> onValueChange = null)
        {
            Window view = new SmsKeyboardView();
            BaseModel model = new SmsKeyboardModel(phone, viewManager, onValueChange);
            BaseViewModel viewModel = new ViewModels.SmsKeyboardViewModel();

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
