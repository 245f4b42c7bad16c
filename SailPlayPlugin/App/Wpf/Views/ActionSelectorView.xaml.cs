/*
 * Code-behind for a WPF window. The constructor builds the XAML tree and applies the language
 * dictionary. The static Generator builds a model for the given order, a view model and this view,
 * then lets MvvmFactory turn them into a window. The view is created before the scanner because
 * the scanner takes the view, with the model's OnBarcodeScanned as its callback.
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
    /// Логика взаимодействия для ActionSelectorView.xaml
    /// </summary>
    public partial class ActionSelectorView
    {
        /// <summary>
        /// Only Generator sets this, so a view built by the plain constructor alone has it as null.
        /// </summary>
        public BarcodeScanner BarcodeScanner { get; private set; }

        public ActionSelectorView()
        {
            InitializeComponent();

            CultureHelper.SetLanguageDictionary(this);
        }

        /// <summary>
        /// Создает и кастомизирует представление.
        /// </summary>
        public static System.Windows.Window Generator(Guid orderId, IViewManager viewManager, Action<Exception> onError)
        {
            var view = new ActionSelectorView();

            var model = new ActionSelectorModel(orderId, viewManager, onError);
            var viewModel = new ActionSelectorViewModel();

            view.BarcodeScanner = new BarcodeScanner(view, model.OnBarcodeScanned);

            return MvvmFactory.CreateWindow<ActionSelectorView>(model, viewModel, view);
        }
    }
}
