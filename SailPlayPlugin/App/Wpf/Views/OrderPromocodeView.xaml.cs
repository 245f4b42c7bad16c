/*
 * Code-behind for the order promocode window. Generator creates the view, an OrderPromocodeModel
 * for the order, and a view model. It hooks a BarcodeScanner to the view that forwards scans to
 * the model's OnBarcodeScanned, then returns the window that MvvmFactory.CreateWindow wires up.
 */
using System;
using System.Windows;
using Resto.Front.Api.UI;
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Helpers;
using SailPlayPlugin.App.Wpf.Models;

namespace SailPlayPlugin.App.Wpf.Views
{
    /// <summary>
    /// Логика взаимодействия для OrderPromocodeView.xaml
    /// </summary>
    public partial class OrderPromocodeView
    {
        /// <summary>
        /// Set only inside Generator, so instances created directly keep a null scanner.
        /// </summary>
        public BarcodeScanner BarcodeScanner { get; private set; }

        public OrderPromocodeView()
        {
            InitializeComponent();
            SailPlayPlugin.App.Helpers.CultureHelper.SetLanguageDictionary(this);
        }

        public static Window Generator(Guid orderGuid, IViewManager viewManager, Action<Exception> onError)
        {
            var view = new OrderPromocodeView();
            var model = new OrderPromocodeModel(orderGuid, viewManager, onError);
            BaseViewModel viewModel = new ViewModels.OrderPromocodeViewModel();

            // The scanner is attached before CreateWindow, so the view already carries it when the
            // window is assembled.
            view.BarcodeScanner = new BarcodeScanner(view, model.OnBarcodeScanned);

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
