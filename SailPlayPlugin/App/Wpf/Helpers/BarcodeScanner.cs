/*
 * Detects scanner input in a window by timing. Characters arriving within 100 ms of each other
 * build one code, and an Enter soon after the last character hands that code to the callback.
 * Preview events are hooked, so keystrokes are seen before focused controls get them.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace SailPlayPlugin.App.Wpf.Helpers
{
    /// <summary>
    /// Собирает быстрый ввод сканера в окне (символы подряд и Enter в конце) и передаёт код дальше
    /// </summary>
    public sealed class BarcodeScanner
    {
        /// <summary>
        /// Наибольшая пауза между символами сканера
        /// </summary>
        private static readonly TimeSpan MaxInterval = TimeSpan.FromMilliseconds(100);

        private readonly Action<string> _onScanned;
        private readonly StringBuilder _buffer = new StringBuilder();
        private DateTime _lastInputTime = DateTime.MinValue;

        public BarcodeScanner(Window window, Action<string> onScanned)
        {
            _onScanned = onScanned;

            window.PreviewTextInput += OnPreviewTextInput;
            window.PreviewKeyDown += OnPreviewKeyDown;
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var now = DateTime.Now;
            // A gap longer than the limit means slow typing, so the earlier characters are dropped
            // and a new code starts.
            if (now - _lastInputTime > MaxInterval)
                _buffer.Clear();

            _lastInputTime = now;
            _buffer.Append(e.Text.Replace("\r", string.Empty).Replace("\n", string.Empty));
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                return;

            // An Enter 300 ms after the last character yields an empty code, so manual Enter
            // presses pass through untouched.
            var barcode = DateTime.Now - _lastInputTime > MaxInterval ? string.Empty : _buffer.ToString();
            _buffer.Clear();

            // Single characters are ignored. Only a code of two or more characters marks the Enter
            // as handled.
            if (barcode.Length > 1)
            {
                e.Handled = true;
                _onScanned?.Invoke(barcode);
            }
        }
    }
}
