/*
 * Code-behind for a window built from a phone number and an optional order id. Unlike the other
 * views it attaches no barcode scanner, so Generator only joins the model, the view model and the
 * view through MvvmFactory.
 */
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Models;
using SailPlayPlugin.App.Wpf.ViewModels;
using System;

namespace SailPlayPlugin.App.Wpf.Views
{
    /// <summary>
    /// Логика взаимодействия для GuestProfileView.xaml
    /// </summary>
    public partial class GuestProfileView
    {
        public GuestProfileView()
        {
            InitializeComponent();

            CultureHelper.SetLanguageDictionary(this);
        }

        /// <summary>
        /// orderId may be null, and it is passed to the model together with phone unchanged.
        /// </summary>
        public static System.Windows.Window Generator(string phone, Guid? orderId, IViewManager viewManager, Action<Exception> onError)
        {
            var view = new GuestProfileView();

            var model = new GuestProfileModel(phone, orderId, viewManager, onError);
            var viewModel = new GuestProfileViewModel();

            return MvvmFactory.CreateWindow<System.Windows.Window>(model, viewModel, view);
        }
    }
}
