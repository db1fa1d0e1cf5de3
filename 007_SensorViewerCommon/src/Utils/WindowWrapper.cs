/*
 * Presents a raw window handle as an IWin32Window, so it can be passed where Windows Forms expects
 * one. The handle is returned exactly as given.
 */
using System;
using System.Windows.Forms;

namespace SensorViewer.Common.Utils
{
    public class WindowWrapper : IWin32Window
    {
        readonly IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
