/*
 * Wires a model, a view model and a window together in both directions. It then makes the view
 * model the window's data context and disposes the model when the window closes.
 */
using System.Windows;

namespace SailPlayPlugin.App.Wpf.Base
{
    /// <summary>
    /// Связывает модель, модель представления и окно
    /// </summary>
    public static class MvvmFactory
    {
        public static Window CreateWindow(BaseModel model, BaseViewModel viewModel, Window view)
            => CreateWindow<Window>(model, viewModel, view);

        public static T CreateWindow<T>(BaseModel model, BaseViewModel viewModel, T view) where T : Window
        {
            viewModel.Model = model;
            viewModel.Window = view;
            // The back link lets models reach their window through ViewModel.Window.
            model.ViewModel = viewModel;

            view.DataContext = viewModel;
            view.Closed += (sender, e) => model.Dispose();

            return view;
        }
    }
}
