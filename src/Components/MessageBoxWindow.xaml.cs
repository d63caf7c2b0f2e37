using System.Windows;

namespace MessageBoxDemo.Components
{
    /// <summary>
    /// The box MessageBoxHelper shows: title, message, OK and, for OKCancel, Cancel. Shown as a
    /// dialog, so Cancel (IsCancel, or Esc) closes it with Result left at Cancel.
    /// </summary>
    public partial class MessageBoxWindow : Window
    {
        public enum ButtonType
        {
            OK,
            OKCancel
        }

        /// <summary>
        /// What the box reports when it closes. Closing it without a button counts as its last
        /// button, as with the system message box: OK for an OK box, Cancel for an OKCancel box.
        /// </summary>
        public MessageBoxResult Result { get; private set; }

        public MessageBoxWindow(string message, string title, ButtonType buttons)
        {
            InitializeComponent();
            Title = title;
            Txt_Message.Text = message;
            if (buttons == ButtonType.OK)
            {
                Btn_Cancel.Visibility = Visibility.Collapsed;
                Result = MessageBoxResult.OK;
            }
            else
            {
                Result = MessageBoxResult.Cancel;
            }
        }

        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.OK;
            Close();
        }
    }
}
