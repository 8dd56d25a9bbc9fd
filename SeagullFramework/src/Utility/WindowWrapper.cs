using System;
using System.Windows.Forms;

namespace Seagull.Framework.Utility
{
	/// <summary>
	/// Wraps the handle of a window (maybe of another program or thread) as an owner for forms and dialogs.
	/// </summary>
	public class WindowWrapper : IWin32Window
	{
		private readonly IntPtr _handle;

		public WindowWrapper(IntPtr handle)
		{
			_handle = handle;
		}

		public IntPtr Handle
		{
			get { return _handle; }
		}
	}
}
