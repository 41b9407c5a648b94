using System;
using System.Runtime.InteropServices;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    /// <summary>
    /// Win32 helpers for posting keystrokes to a window.
    /// </summary>
    public static class WindowsHelper
    {

        #region Private Fields

        /// <summary>
        /// Standard Win32 message and virtual-key values for key down, key up and Escape.
        /// </summary>
        internal const int WM_KEYDOWN = 0x0100;
        internal const int WM_KEYUP = 0x0101;
        internal const int VK_ESCAPE = 0x1B;

        #endregion

        #region Private Methods

        /// <summary>
        /// Post a message into a designated window's message queue.
        /// </summary>
        /// <param name="hWnd">Window handle</param>
        /// <param name="msg">Message</param>
        /// <param name="wParam">WParam value</param>
        /// <param name="lParam">LParam value</param>
        /// <returns>
        /// <para>
        /// If the function succeeds, the return value is nonzero.
        /// </para>
        /// <para>
        /// If the function fails, the return value is zero. To get 
        /// extended error information, call GetLastError.
        /// </para>
        /// </returns>
        [DllImport("User32.dll", EntryPoint = "PostMessage")]
        internal static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Dismisses the original Revit cancel dialog mimicking Escape key pressed.
        /// </summary>
        /// <param name="hwnd"></param>
        public static void SendEscapeKey(System.IntPtr hwnd)
        {
            // A zero handle is ignored so that nothing is posted to an invalid window.
            if (hwnd == IntPtr.Zero) return;

            // Posting a key down followed by a key up imitates a full Escape press. PostMessage
            // results are ignored.
            PostMessage(hwnd, WM_KEYDOWN, (IntPtr)VK_ESCAPE, IntPtr.Zero);
            PostMessage(hwnd, WM_KEYUP, (IntPtr)VK_ESCAPE, IntPtr.Zero);

        }

        #endregion
    }
}
