/*
 * Code-behind for the guest registration window. Generator builds the view, a
 * GuestRegistrationModel holding the optional order id, view manager and error callback, and an
 * empty view model, then lets MvvmFactory.CreateWindow join the three into the window it returns.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Models;
using Resto.Front.Api.UI;

namespace SailPlayPlugin.App.Wpf.Views
{
    /// <summary>
    /// Логика взаимодействия для GuestRegistrationView.xaml
    /// </summary>
    public partial class GuestRegistrationView
    {
        public GuestRegistrationView()
        {
            InitializeComponent();
            SailPlayPlugin.App.Helpers.CultureHelper.SetLanguageDictionary(this);
        }
        
        public static Window Generator(Guid? orderId, IViewManager viewManager, Action<Exception> onError)
        {
            Window view = new GuestRegistrationView();
            BaseModel model = new GuestRegistrationModel(orderId, viewManager, onError);
            // The view model is created without a model, and the model reaches it only through
            // MvvmFactory.CreateWindow.
            BaseViewModel viewModel = new ViewModels.GuestRegistrationViewModel();

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
