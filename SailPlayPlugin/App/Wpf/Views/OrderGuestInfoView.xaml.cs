/*
 * Code-behind for the order guest info window. Generator builds the view, an OrderGuestInfoModel
 * for a required order id, and a view model. It also attaches a BarcodeScanner that reports scans
 * to the model, then has MvvmFactory.CreateWindow assemble the window.
 */
using System;
using System.Windows;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Helpers;
using SailPlayPlugin.App.Wpf.Models;
using Resto.Front.Api.UI;

namespace SailPlayPlugin.App.Wpf.Views
{
    /// <summary>
    /// Логика взаимодействия для OrderGuestInfoView.xaml
    /// </summary>
    public partial class OrderGuestInfoView
    {
        /// <summary>
        /// Only Generator assigns this, so a view built with the plain constructor has no scanner.
        /// </summary>
        public BarcodeScanner BarcodeScanner { get; private set; }

        public OrderGuestInfoView()
        {
            InitializeComponent();
            SailPlayPlugin.App.Helpers.CultureHelper.SetLanguageDictionary(this);
        }

        public static Window Generator(Guid orderId, IViewManager viewManager, Action<Exception> onError)
        {
            var view = new OrderGuestInfoView();
            // Typed with var so that OnBarcodeScanned, a member of the concrete model, is
            // reachable for the scanner callback.
            var model = new OrderGuestInfoModel(orderId, viewManager, onError);
            BaseViewModel viewModel = new ViewModels.OrderGuestInfoViewModel();

            view.BarcodeScanner = new BarcodeScanner(view, model.OnBarcodeScanned);

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
