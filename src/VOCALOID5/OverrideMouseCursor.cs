/*
 * Swaps the WPF override cursor for the life of an instance, meant for a using block. The
 * constructor saves the current Mouse.OverrideCursor and installs the given cursor. Dispose
 * restores the saved cursor.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// 時間のかかるIOをする際にマウスカーソルを待機カーソルにするためのクラス
    /// </summary>
    /// <remarks>
    /// 参考：http://wpf.codeplex.com/discussions/450999
    /// </remarks>
    public class OverrideMouseCursor : IDisposable
    {
        /// <summary>
        /// カーソルが待機中か
        /// </summary>
        public static bool IsWaiting { get; private set; }

        /// <summary>
        /// 前のマウスカーソル
        /// </summary>
        private Cursor _previousCursor;

        #region Constructors

        public OverrideMouseCursor(Cursor cursor)
        {
            IsWaiting = true;
            _previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = cursor;
        }

        #endregion

        #region IDisposable members

        public void Dispose()
        {
            // Invoking an empty action at ApplicationIdle priority blocks until queued
            // higher-priority dispatcher work, such as layout and rendering, has run. The wait
            // cursor therefore stays up until then. This step is skipped when there is no current
            // Application.
            Application.Current?
                .Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new Action(() => { }));

            Mouse.OverrideCursor = _previousCursor;
            // IsWaiting is static and shared: disposing an inner, nested instance clears it even
            // while an outer instance is still active.
            IsWaiting = false;
        }

        #endregion
    }
}
