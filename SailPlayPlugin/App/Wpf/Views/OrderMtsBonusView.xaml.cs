/*
 * Code-behind for the order bonus window. The constructor loads the XAML tree and the language
 * dictionary. Generator creates an OrderMtsBonusModel for the given order, its view model and this
 * view, and attaches a barcode scanner before MvvmFactory returns the window.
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
    /// Логика взаимодействия для OrderMtsBonusView.xaml
    /// </summary>
    public partial class OrderMtsBonusView
    {
        public BarcodeScanner BarcodeScanner { get; private set; }

        public OrderMtsBonusView()
        {
            InitializeComponent();

            CultureHelper.SetLanguageDictionary(this);
        }

        /// <summary>
        /// Создает и кастомизирует представление.
        /// </summary>
        public static System.Windows.Window Generator(Guid orderGuid, IViewManager viewManager, Action<Exception> onError)
        {
            var view = new OrderMtsBonusView();

            var model = new OrderMtsBonusModel(orderGuid, viewManager, onError);
            var viewModel = new OrderMtsBonusViewModel();

            // The scanner is stored on the view and gets the model's OnBarcodeScanned as its
            // callback. It is set only here, so a view made by its constructor alone has none.
            view.BarcodeScanner = new BarcodeScanner(view, model.OnBarcodeScanned);

            return MvvmFactory.CreateWindow<OrderMtsBonusView>(model, viewModel, view);
        }
    }
}
