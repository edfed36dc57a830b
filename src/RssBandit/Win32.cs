using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RssBandit
{
	internal class Win32
	{
		[DllImport("user32.dll")]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

		/// <summary>
		/// Activates the form that holds the window. Written in managed code because Mono has no
		/// user32 SetForegroundWindow.
		/// </summary>
		public static bool SetForegroundWindow(IntPtr hWnd)
		{
			Control c = Control.FromHandle(hWnd);
			Form form = c == null ? null : c.FindForm();
			if (form == null) return false;
			form.Activate();
			return true;
		}
	}
}
