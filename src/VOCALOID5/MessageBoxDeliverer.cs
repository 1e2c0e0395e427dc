/*
 * Static helpers that show owner-bound dialogs through the counting MessageBox wrapper. Each one
 * uses the application's window title as the caption, and they differ only in the button set and
 * icon they pass.
 */
using System.Windows;
using Ralleria.VOCALOID.VOCALOID5.Properties;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// 案内、確認、警告のダイアログをオーナーと共に表示する
    /// </summary>
    internal static class MessageBoxDeliverer
    {
        public static MessageBoxResult GeneralInformation(Window owner, string message)
        {
            return MessageBox.Show(owner, message, Resources.Window_Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static MessageBoxResult GeneralOKQuestion(Window owner, string message)
        {
            // Returns OK or Cancel. Closing the dialog without a choice normally reports Cancel.
            return MessageBox.Show(owner, message, Resources.Window_Title, MessageBoxButton.OKCancel, MessageBoxImage.Question);
        }

        public static MessageBoxResult GeneralYesNoQuestion(Window owner, string message)
        {
            return MessageBox.Show(owner, message, Resources.Window_Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        public static MessageBoxResult GeneralYesNoCancelQuestion(Window owner, string message)
        {
            // Three-way question: the result can be Yes, No or Cancel, and callers treat Cancel
            // separately from No.
            return MessageBox.Show(owner, message, Resources.Window_Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        }

        public static MessageBoxResult GeneralWarning(Window owner, string message)
        {
            return MessageBox.Show(owner, message, Resources.Window_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static MessageBoxResult GeneralError(Window owner, string message)
        {
            return MessageBox.Show(owner, message, Resources.Window_Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
