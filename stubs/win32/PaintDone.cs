// Part of the Windows API stand-in (win32.c): a double-buffered control's WM_PAINT ends in
// EndPaint, which calls back here; the window is then painted by Mono's own paint, since the
// stand-in's memory drawing never reaches the screen.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Crownwood.Magic.Controls
{
	internal static class PaintDone
	{
		private const int WM_PAINT = 0x000F;

		private delegate void Callback(IntPtr window);

		// Kept here, so that the delegate lives as long as the library may call it.
		private static Callback callback;

		private static readonly MethodInfo monoPaint =
			typeof(Control).GetMethod("WmPaint", BindingFlags.Instance | BindingFlags.NonPublic);

		[DllImport("libpimswin32.so")]
		private static extern void SetPaintDone(Callback done);

		internal static void Register()
		{
			if (callback == null)
			{
				callback = Done;
				SetPaintDone(callback);
			}
		}

		private static void Done(IntPtr window)
		{
			Message message = Message.Create(window, WM_PAINT, IntPtr.Zero, IntPtr.Zero);
			Control control = Control.FromHandle(window);
			if (control != null)
			{
				monoPaint.Invoke(control, new object[] { message });
			}
			else
			{
				new NativeWindow().DefWndProc(ref message);
			}
		}
	}
}
