using System;
using System.Linq;
using System.Windows;
using WelleTia;

namespace MessageBoxDemo.Components
{
    /// <summary>
    /// Shows a MessageBoxWindow as a dialog of the main window; when it closes, the callback (which
    /// may be null) gets its result. Call it on the UI thread.
    /// </summary>
    public static class MessageBoxHelper
    {
        static MessageBoxHelper()
        {
            // Posted when the mouse goes away, perhaps off the UI thread: every open box closes.
            CZNotification.Add("MESSAGEBOXCLOSE", obj =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    foreach (MessageBoxWindow box in Application.Current.Windows.OfType<MessageBoxWindow>().ToList())
                    {
                        box.Close();
                    }
                });
            });
        }

        public static void Info(string message, string title, Action<MessageBoxResult> callback, MessageBoxWindow.ButtonType buttons = MessageBoxWindow.ButtonType.OK)
        {
            Show(message, title, callback, buttons);
        }

        public static void Ask(string message, string title, Action<MessageBoxResult> callback, MessageBoxWindow.ButtonType buttons = MessageBoxWindow.ButtonType.OK)
        {
            Show(message, title, callback, buttons);
        }

        public static void Warning(string message, string title, Action<MessageBoxResult> callback, MessageBoxWindow.ButtonType buttons = MessageBoxWindow.ButtonType.OK)
        {
            Show(message, title, callback, buttons);
        }

        private static void Show(string message, string title, Action<MessageBoxResult> callback, MessageBoxWindow.ButtonType buttons)
        {
            MessageBoxWindow box = new MessageBoxWindow(message, title, buttons);
            box.Owner = Application.Current.MainWindow;
            box.ShowDialog();
            callback?.Invoke(box.Result);
        }
    }
}
