// Stand-in for the maker's Awesome.Iiko.ViewSession library (not to be had): shows the plug-in's windows
// one at a time on a WPF dispatcher thread of its own. No WPF type is named in a signature, so the plug-in
// loads under Mono; there only Initialize/Shutdown run, and showing a window fails as WPF has no runtime.
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Awesome.Iiko.ViewSession.Enums;

namespace Awesome.Iiko.ViewSession
{
    public interface IViewSession
    {
        /// <summary>The window shown now, or null.</summary>
        object CurrentView { get; }

        /// <summary>Shows the generated window in place of the current one and, off the window thread, waits until the session has no window left.</summary>
        void ShowView(Func<object> generator);

        /// <summary>Closes the current window.</summary>
        void Close();
    }

    public class ViewSession : IViewSession
    {
        private static Thread _thread;
        private static Dispatcher _dispatcher;

        private readonly ProcessAttachingType _attachingType;
        private readonly ManualResetEventSlim _empty = new ManualResetEventSlim(true);

        public ViewSession(ProcessAttachingType attachingType)
        {
            _attachingType = attachingType;
        }

        public object CurrentView { get; private set; }

        /// <summary>Starts the dispatcher thread that the windows live on.</summary>
        public static void Initialize()
        {
            using (var started = new ManualResetEventSlim())
            {
                _thread = new Thread(() =>
                {
                    _dispatcher = Dispatcher.CurrentDispatcher;
                    started.Set();
                    Dispatcher.Run();
                });
                _thread.SetApartmentState(ApartmentState.STA);
                _thread.IsBackground = true;
                _thread.Start();
                started.Wait();
            }
        }

        /// <summary>Stops the dispatcher thread, closing what is left on it.</summary>
        public static void Shutdown()
        {
            _dispatcher?.BeginInvoke(DispatcherPriority.Normal, (Action)_dispatcher.InvokeShutdown);
            _thread?.Join();
            _dispatcher = null;
            _thread = null;
        }

        public void ShowView(Func<object> generator)
        {
            var dispatcher = _dispatcher ?? throw new InvalidOperationException("The view session is not initialized.");

            _empty.Reset();
            try
            {
                Run(dispatcher, () => Replace(generator()));
            }
            catch (Exception)
            {
                if (CurrentView == null)
                {
                    _empty.Set();
                }

                throw;
            }

            // Called from a window's own command (on the dispatcher thread) it just swaps the window.
            if (!dispatcher.CheckAccess())
            {
                _empty.Wait();
            }
        }

        public void Close()
        {
            if (_dispatcher != null && CurrentView != null)
            {
                Run(_dispatcher, CloseCurrent);
            }
        }

        /// <summary>Runs the action on the dispatcher thread and waits for it (the one call form Mono's WindowsBase implements).</summary>
        private static void Run(Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
                return;
            }

            Exception error = null;

            using (var done = new ManualResetEventSlim())
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                }));
                done.Wait();
            }

            if (error != null)
            {
                throw error;
            }
        }

        private void Replace(object view)
        {
            var window = (Window)view;
            var previous = CurrentView as Window;

            CurrentView = window;
            window.Topmost = _attachingType == ProcessAttachingType.Automatic;
            window.Closed += (sender, e) =>
            {
                if (ReferenceEquals(CurrentView, sender))
                {
                    CurrentView = null;
                    _empty.Set();
                }
            };
            previous?.Close();
            window.Show();
        }

        private void CloseCurrent()
        {
            (CurrentView as Window)?.Close();
            CurrentView = null;
            _empty.Set();
        }
    }
}

namespace Awesome.Iiko.ViewSession.Enums
{
    /// <summary>How the session's windows attach to the host's process.</summary>
    public enum ProcessAttachingType
    {
        /// <summary>Over the host's windows.</summary>
        Automatic
    }
}
