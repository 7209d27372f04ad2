/*
 * Outside the editor, gives the window that is active at Awake the tool-window extended style,
 * which keeps it off the Windows taskbar.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class HideTaskbarIcon : MonoBehaviour
{
    const int GWL_EXSTYLE = -20;
    const int WS_EX_TOOLWINDOW = 0x00000080;

    [DllImport("user32.dll")]
    static extern IntPtr GetActiveWindow();

    [DllImport("User32.dll")]
    public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    [DllImport("User32.dll")]
    public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    void Awake()
    {
        if (!Application.isEditor)
        {
            var handle = GetActiveWindow();
            // The OR keeps the window's existing extended style bits and adds only the tool-window
            // bit.
            SetWindowLong(handle, GWL_EXSTYLE, GetWindowLong(handle, GWL_EXSTYLE) | WS_EX_TOOLWINDOW);
        }
    }
}
