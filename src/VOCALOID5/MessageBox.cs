/*
 * Wraps every System.Windows.MessageBox.Show overload and raises a static counter around each
 * blocking call, so IsShown reports whether one of these dialogs is currently open. The counter is
 * a depth, not a flag: a box opened while another is still showing raises it to 2. Overloads
 * without an owner window carry Obsolete with error set to true, so any call to them fails to
 * compile and callers must use the owner-taking versions.
 */
using System;
using System.Security;
using System.Windows;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// 独自メッセージボックスクラス
    /// </summary>
    /// <remarks>
    /// <para>Win32 APIのメッセージボックスを経由して表示するため</para>
    /// <para>ウィンドウのスタックが破壊（?）された状態を避ける</para>
    /// <para>（メッセージ表示後にウィンドウの操作ができなくなるのを避ける）。</para>
    /// </remarks>
    public class MessageBox
    {
        /// <summary>
        /// メッセージボックスの表示数
        /// </summary>
        [SecurityCritical]
        private static int Count = 0;

        /// <summary>
        /// メッセージボックスが現在表示中かどうか
        /// </summary>
        /// <remarks>
        /// 動作確認用
        /// </remarks>
        public static bool IsShown { get { return 0 < Count; } }

        /// <summary>
        /// With the second Obsolete argument set to true, a call to this overload is a compile
        /// error, not a warning.
        /// </summary>
        [Obsolete("use Show(Window, string)", true)]
        [SecurityCritical]
        public static MessageBoxResult Show(string messageBoxText)
        {
            // Count stays raised for the whole time the modal dialog blocks inside Show, and it is
            // lowered once Show returns a result.
            ++Count;
            MessageBoxResult res = System.Windows.MessageBox.Show(messageBoxText);
            --Count;
            return res;
        }

        [Obsolete("use Show(Window, string, string)", true)]
        [SecurityCritical]
        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            ++Count;
            MessageBoxResult res = System.Windows.MessageBox.Show(messageBoxText, caption);
            --Count;
            return res;
        }

        /// <summary>
        /// Owner-taking overload: passing the window makes the dialog modal to that owner instead
        /// of ownerless.
        /// </summary>
        [SecurityCritical]
        public static MessageBoxResult Show(Window owner, string messageBoxText)
        {
            ++Count;
            MessageBoxResult res = System.Windows.MessageBox.Show(owner, messageBoxText);
            --Count;
            return res;
        }

        [Obsolete("use Show(Window, string, string, MessageBoxButton)", true)]
        [SecurityCritical]
        public static MessageBoxResult Show(string messageBoxText, string caption,
            MessageBoxButton button)
        {
            ++Count;
            MessageBoxResult res = System.Windows.MessageBox.Show(messageBoxText, caption, button);
            --Count;
            return res;
        }

        [SecurityCritical]
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption)
        {
            ++Count;
            MessageBoxResult res = System.Windows.MessageBox.Show(owner, messageBoxText, caption);
            --Count;
            return res;
        }


        [Obsolete("use Show(Window, string, string, MessageBoxButton, MessageBoxImage)", true)]
        [SecurityCritical]
        public static MessageBoxResult Show(string messageBoxText, string caption,
            MessageBoxButton button, MessageBoxImage icon)
        {
            ++Count;
            MessageBoxResult res = System.Windows.MessageBox.Show(messageBoxText, caption, button, icon);
            --Count;
            return res;
        }

        [SecurityCritical]
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption,
            MessageBoxButton button)
        {
            // Same bracketing as the other overloads; only the button set is added to the
            // arguments passed through.
            ++Count;
            MessageBoxResult res = System.Windows.MessageBox.Show(owner, messageBoxText, caption, button);
            --Count;
            return res;
        }

        [Obsolete("use Show(Window, string, string, MessageBoxButton, MessageBoxImage, MessageBoxResult)", true)]
        [SecurityCritical]
        public static MessageBoxResult Show(string messageBoxText, string caption,
            MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            ++Count;
            MessageBoxResult res = System.Windows.MessageBox.Show(messageBoxText, caption, button, icon, defaultResult);
            --Count;
            return res;
        }


        [SecurityCritical]
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption,
            MessageBoxButton button, MessageBoxImage icon)
        {
            ++Count;
            MessageBoxResult res = System.Windows.MessageBox.Show(owner, messageBoxText, caption, button, icon);
            --Count;
            return res;
        }

        [Obsolete("use Show(Window, string, string, MessageBoxButton, MessageBoxImage, MessageBoxResult, MessageBoxOptions)", true)]
        [SecurityCritical]
        public static MessageBoxResult Show(string messageBoxText, string caption,
            MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult,
            MessageBoxOptions options)
        {
            ++Count;
            MessageBoxResult res = System.Windows.MessageBox.Show(messageBoxText,
                caption, button, icon,
                defaultResult, options);
            --Count;
            return res;
        }

        [SecurityCritical]
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption,
            MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            ++Count;
            MessageBoxResult res = System.Windows.MessageBox.Show(owner, messageBoxText, caption, button,
                icon, defaultResult);
            --Count;
            return res;
        }


        /// <summary>
        /// Full overload: the options value is passed through unchanged together with the owner,
        /// caption, buttons, icon and default result.
        /// </summary>
        [SecurityCritical]
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption,
            MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult,
            MessageBoxOptions options)
        {
            ++Count;
            MessageBoxResult res = System.Windows.MessageBox.Show(owner, messageBoxText, caption, button,
                icon, defaultResult, options);
            --Count;
            return res;
        }
    }
}
