using System;
using System.Reflection;
using System.Windows.Forms;

namespace Seagull.Framework.Utility
{
	/// <summary>
	/// Extensions of Windows Forms controls.
	/// </summary>
	public static class ControlExtensions
	{
		private const int WM_UPDATEUISTATE = 0x0128;
		private const int UIS_SET = 1;
		private const int UIS_CLEAR = 2;
		private const int UISF_HIDEACCEL = 0x2;

		private static readonly MethodInfo _wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);

		/// <summary>
		/// Shows (or hides) the underlined access keys of the control and its children, as when Alt is held.
		/// </summary>
		public static void MakeAcceleratorsVisible(this Control control, bool visible)
		{
			IntPtr wParam = (IntPtr)(((visible ? UIS_CLEAR : UIS_SET) & 0xFFFF) | (UISF_HIDEACCEL << 16));
			object[] args = { Message.Create(control.Handle, WM_UPDATEUISTATE, wParam, IntPtr.Zero) };
			_wndProc.Invoke(control, args);
			foreach (Control child in control.Controls)
				child.MakeAcceleratorsVisible(visible);
		}
	}
}
