/*
 * Code-behind for the guest check-in window, built the same way as the action selector. The
 * constructor loads the XAML and the language dictionary. Generator joins a GuestCheckinModel for
 * the order, its view model and this view through MvvmFactory.
 */
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Helpers;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Helpers;
using SailPlayPlugin.App.Wpf.Models;
using SailPlayPlugin.App.Wpf.ViewModels;
using System;

namespace SailPlayPlugin.App.Wpf.Views
{
    /// <summary>
    /// Логика взаимодействия для GuestCheckinView.xaml
    /// </summary>
    public partial class GuestCheckinView
    {
        public BarcodeScanner BarcodeScanner { get; private set; }

        public GuestCheckinView()
        {
            InitializeComponent();

            CultureHelper.SetLanguageDictionary(this);
        }

        public static System.Windows.Window Generator(Guid orderId, IViewManager viewManager, Action<Exception> onError)
        {
            var view = new GuestCheckinView();

            var model = new GuestCheckinModel(orderId, viewManager, onError);
            var viewModel = new GuestCheckinViewModel();

            // The model has to exist first, because its OnBarcodeScanned method is handed to the
            // scanner as the callback.
            view.BarcodeScanner = new BarcodeScanner(view, model.OnBarcodeScanned);

            return MvvmFactory.CreateWindow<GuestCheckinView>(model, viewModel, view);
        }
    }
}
