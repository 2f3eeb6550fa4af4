/*
 * Extension helpers that find the Window owning a WPF element and reach a window's native side.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Utils
{
    public static class WindowExtensions
    {
        /// <summary>
        /// Showing the window minimized and off the taskbar, then hiding it at once, makes WPF
        /// create the native window without leaving it visible. The saved taskbar and state
        /// settings are restored afterwards.
        /// </summary>
        public static void ShowInvisible(this Window window)
        {
            bool saveShowInTaskbar = window.ShowInTaskbar;
            WindowState saveWindowState = window.WindowState;
            window.ShowInTaskbar = false;
            window.WindowState = WindowState.Minimized;
            window.Show();
            window.Hide();
            window.ShowInTaskbar = saveShowInTaskbar;
            window.WindowState = saveWindowState;
        }

        /// <summary>
        /// The walk starts at the object's visual parent and stops at the first Window. If the
        /// object is not a DependencyObject or has no Window ancestor, action is not invoked.
        /// </summary>
        public static void ForWindowFromChild(this object childDependencyObject, Action<Window> action)
        {
            DependencyObject dependency = childDependencyObject as DependencyObject;
            while (dependency != null)
            {
                dependency = VisualTreeHelper.GetParent(dependency);
                if (dependency is Window window)
                {
                    action.Invoke(window);
                    return;
                }
            }
        }

        public static void ForWindowFromTemplate(this object templateFrameworkElement, Action<Window> action)
        {
            // The direct cast throws InvalidCastException for anything that is not a
            // FrameworkElement.
            if (((FrameworkElement)templateFrameworkElement).TemplatedParent is Window window)
            {
                action.Invoke(window);
            }
        }

        /// <summary>
        /// Returns IntPtr.Zero until the native window exists; ShowInvisible is one way to create
        /// it early.
        /// </summary>
        public static IntPtr GetWindowHandle(this Window window)
        {
            WindowInteropHelper helper = new WindowInteropHelper(window);
            return helper.Handle;
        }
    }
}
