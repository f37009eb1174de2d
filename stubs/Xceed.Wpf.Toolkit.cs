// Stand-in for Extended.Wpf.Toolkit (Xceed), which is not served here: only the MessageBox.Show
// that MainWindow calls, handed on to the WPF message box.
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button)
        {
            return System.Windows.MessageBox.Show(messageText, caption, button);
        }
    }
}
