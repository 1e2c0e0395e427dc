/*
 * Attached properties that remove a window's minimize box, maximize box or system menu by editing
 * its Win32 style bits. Changing a property on a Window adds a SourceInitialized handler. Once the
 * window handle exists, that handler reads the style, sets or clears the one bit for that
 * property, and writes the style back only if it changed. Each property defaults to true, so only
 * setting one to false has any effect, and it must be set before the window's source is
 * initialized.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VOCALOID5
{
    internal class WindowMenuBehavior
    {
        #region AttachedProperty
        /// <summary>
        /// The callback runs only on an actual change, so setting true (the default) never adds a
        /// handler.
        /// </summary>
        public static readonly DependencyProperty MinimizeBoxProperty =
            DependencyProperty.RegisterAttached("MinimizeBox", typeof(bool), typeof(WindowMenuBehavior),
                new UIPropertyMetadata(true, new PropertyChangedCallback(SourceInitialized)));

        /// <summary>
        /// Tells designers which types to offer this attached property on.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(WindowMenuBehavior))]
        public static bool GetMinimizeBox(DependencyObject obj)
        {
            return (bool)obj.GetValue(MinimizeBoxProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(WindowMenuBehavior))]
        public static void SetMinimizeBox(DependencyObject obj, bool value)
        {
            obj.SetValue(MinimizeBoxProperty, value);
        }

        public static readonly DependencyProperty MaximizeBoxProperty =
            DependencyProperty.RegisterAttached("MaximizeBox", typeof(bool), typeof(WindowMenuBehavior),
                new UIPropertyMetadata(true, new PropertyChangedCallback(SourceInitialized)));

        [AttachedPropertyBrowsableForType(typeof(WindowMenuBehavior))]
        public static bool GetMaximizeBox(DependencyObject obj)
        {
            return (bool)obj.GetValue(MaximizeBoxProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(WindowMenuBehavior))]
        public static void SetMaximizeBox(DependencyObject obj, bool value)
        {
            obj.SetValue(MaximizeBoxProperty, value);
        }

        public static readonly DependencyProperty ControlBoxProperty =
            DependencyProperty.RegisterAttached("ControlBox", typeof(bool), typeof(WindowMenuBehavior),
                new UIPropertyMetadata(true, new PropertyChangedCallback(SourceInitialized)));

        [AttachedPropertyBrowsableForType(typeof(WindowMenuBehavior))]
        public static bool GetControlBox(DependencyObject obj)
        {
            return (bool)obj.GetValue(ControlBoxProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(WindowMenuBehavior))]
        public static void SetControlBox(DependencyObject obj, bool value)
        {
            obj.SetValue(ControlBoxProperty, value);
        }
        #endregion

        #region P/Invoke

        /// <summary>
        /// Reads and writes the window's style through the named user32 entry points.
        /// </summary>
        [DllImport("user32", EntryPoint = "GetWindowLong")]
        private static extern uint GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32", EntryPoint = "SetWindowLong")]
        private static extern uint SetWindowLong(IntPtr hWnd, int nIndex, WindowStyleFlag dwLong);
        #endregion

        #region SourceInitialized
        // Flags for WindowStyle
        [Flags]
        public enum WindowStyleFlag : uint
        {
            /// <summary>
            /// Values match the Win32 WS_SYSMENU, WS_MINIMIZEBOX and WS_MAXIMIZEBOX style bits;
            /// WS_NONE is used when no bit applies.
            /// </summary>
            WS_NONE = 0x00000000,
            WS_SYSMENU = 0x00080000,
            WS_MINIMIZEBOX = 0x00020000,
            WS_MAXIMIZEBOX = 0x00010000,
        }

        /// <summary>
        /// Index passed to GetWindowLong and SetWindowLong to select the window style.
        /// </summary>
        const int GWL_STYLE = -16; // Index ofthe dwStyle. for SetWindowLong

        // SourceInitialized Callback of each DependencyProperty
        private static void SourceInitialized(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // Cease if not Window
            if (!(sender is Window senderWindow))
            {
                return;
            }

            // Reflect each DependencyProperty when SourceInitialized is raised
            senderWindow.SourceInitialized += (obj, e) =>
            {
                // Cease if not Window
                if (!(obj is Window instanceWindow))
                {
                    return;
                }

                // Get HWND
                IntPtr hWnd = new WindowInteropHelper(instanceWindow).Handle;

                // Get current WindowStyle
                WindowStyleFlag currentWindowStyle = (WindowStyleFlag)GetWindowLong(hWnd, GWL_STYLE);

                // Make new WindowStyle
                WindowStyleFlag newWindowStyle = MakeWindowStyle(instanceWindow, currentWindowStyle, args.Property.Name);

                // Set new WindowStyle if current and new are different
                if (currentWindowStyle != newWindowStyle)
                {
                    SetWindowLong(hWnd, GWL_STYLE, newWindowStyle);
                }
            };
        }

        // DependencyProperty에 따라 WindowStyle 반환
        private static WindowStyleFlag MakeWindowStyle
            (DependencyObject obj, WindowStyleFlag windowStyle, string propertyName)
        {
            // For an unknown property name, targetFlag stays WS_NONE and isSet stays false, so the
            // style is returned unchanged, since ANDing with ~0 keeps every bit.
            WindowStyleFlag targetFlag = WindowStyleFlag.WS_NONE;
            bool isSet = false;
            switch (propertyName)
            {
                case "MinimizeBox":
                    targetFlag = WindowStyleFlag.WS_MINIMIZEBOX;
                    isSet = (bool)obj.GetValue(MinimizeBoxProperty);
                    break;
                case "MaximizeBox":
                    targetFlag = WindowStyleFlag.WS_MAXIMIZEBOX;
                    isSet = (bool)obj.GetValue(MaximizeBoxProperty);
                    break;
                case "ControlBox":
                    targetFlag = WindowStyleFlag.WS_SYSMENU;
                    isSet = (bool)obj.GetValue(ControlBoxProperty);
                    break;
                default:
                    break;
            }

            // For example, ControlBox false on a style that has 0x00080000 set returns the style
            // with that bit cleared, while true returns it with the bit set.
            if (!isSet)
            {
                return windowStyle & ~targetFlag;
            }
            else
            {
                // The |= only changes the local parameter; the result is the style with the bit
                // set.
                return windowStyle |= targetFlag;
            }
        }
        #endregion
    }
}
