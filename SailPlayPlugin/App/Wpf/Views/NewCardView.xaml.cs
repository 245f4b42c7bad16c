/*
 * Code-behind for the new-card window. Generator creates the view, a NewCardModel carrying the
 * optional order id, view manager and error callback, and a bare view model, then returns the
 * window MvvmFactory.CreateWindow assembles from them.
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
    /// Логика взаимодействия для NewCardView.xaml
    /// </summary>
    public partial class NewCardView
    {
        public NewCardView()
        {
            InitializeComponent();
            SailPlayPlugin.App.Helpers.CultureHelper.SetLanguageDictionary(this);
        }
        
        public static Window Generator(Guid? orderId, IViewManager viewManager, Action<Exception> onError)
        {
            Window view = new NewCardView();
            // A null orderId is passed through unchanged, which leaves the back command disabled.
            BaseModel model = new NewCardModel(orderId, viewManager, onError);
            BaseViewModel viewModel = new ViewModels.NewCardViewModel();

            return MvvmFactory.CreateWindow(model, viewModel, view);
        }
    }
}
