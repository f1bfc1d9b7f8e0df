// Plain stand-in for WPF's MessageBox (PresentationFramework), for Mono, where WPF does not run.
// Only the members that the shared console path calls (CLProject, C3Project); the message goes to the console.
using System;

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK = 0
    }

    public enum MessageBoxImage
    {
        None = 0,
        Hand = 16
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1
    }

    public sealed class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK, MessageBoxImage.None);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            return Show(messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Console.WriteLine(caption.Length > 0 ? caption + ": " + messageBoxText : messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}
