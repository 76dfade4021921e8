/*
 * Draws a bordered control without flicker. On WM_PAINT, ControlBorder hands painting to a lazily
 * created DoubleBuffer. The buffer paints a memory bitmap with the background color and sends
 * WM_PRINTCLIENT back through ControlBorder.WndProc with the memory DC. The base paints into that
 * DC and the border rectangle is drawn on top, then the buffer copies the bitmap to the screen and
 * ends the paint. Resize and layout also force the first child to repaint at once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using Crownwood.Magic.Controls;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
	[ToolboxItem(false)]
	public class ControlBorder : BorderForControl
	{
		private Color					_borderColor=SystemColors.ControlDark;
		private DoubleBuffer	drawingDB = null;
		private const int			WM_ERASEBKGND = 0x0014;
		private const int			WM_PAINT = 0x0F;
		private const int			WM_PRINTCLIENT = 0x318;

		/// <summary>
		/// Border widths a child form can ask for.
		/// </summary>
		public enum BorderStyles
		{
			/// <summary>
			/// The numeric values are the border width in pixels passed to the base constructor.
			/// </summary>
			DEFAULT = 1,
			Middle = 2
		}

		public ControlBorder()
		{
		}

		public ControlBorder(Control control)	: base(control)
		{
		}

		public ControlBorder(Control control, int borderWidth)	: base(control, borderWidth)
		{
		}

		public ControlBorder(Control control, BorderStyles borderStyle)	: base(control, (int)borderStyle)
		{
		}

		/// <summary>
		/// Write-only. The new color appears at the next WM_PRINTCLIENT, and setting it does not
		/// trigger a repaint.
		/// </summary>
		public Color BorderColor
		{
			set
			{
				_borderColor=value;
			}
		}

		protected override void WndProc(ref Message message) 
		{
			switch(message.Msg)
			{
				// Returning without calling the base leaves the background unerased; the buffer
				// fills it with the background color instead.
				case WM_ERASEBKGND:	// WM_ERASEBKGND				
					return;
				case WM_PAINT:	// WM_PAINT		
					if (this.drawingDB == null)
					{
						// BackColor is read once, when the buffer is created, and the buffer
						// reuses that value on every later paint.
						this.drawingDB = new DoubleBuffer(this, new DoubleBuffer.WinProcCallback(WndProc), ColorTranslator.ToWin32(BackColor));
					}
					this.drawingDB.PaintControl();	
					return;
				case WM_PRINTCLIENT:	// WM_PRINTCLIENT
					// The base draws the control into the memory DC carried in WParam before the
					// border is drawn over it.
					base.WndProc(ref message);

					//Pass down, just in case...
					Graphics g = Graphics.FromHdc(message.WParam);
					Pen p = new Pen(_borderColor, (float)_borderWidth);
					// The rectangle is reduced by the border width so the pen stays inside the
					// control; with Width 100 and _borderWidth 2 it is 98 wide.
					g.DrawRectangle(p, new Rectangle(0, 0, Width-_borderWidth, Height-_borderWidth));
					p.Dispose();
					g.Dispose();
					return;
				default:
					base.WndProc(ref message);
					break;
			}
		}      

    protected override void OnResize(EventArgs e)
    {
      base.ResizeOnlyTheChild();
      UpdateChild();
      base.OnResize(e);
    }

    protected override void OnLayout(LayoutEventArgs e)
    {
      base.ResizeOnlyTheChild();
      UpdateChild();
      base.OnLayout(e);
    }

    protected void UpdateChild()
    {
      // Only the first child is updated, and only when at least one child exists.
      if(this.Controls.Count>=1)
      {
        this.Controls[0].Update();
      }
    }
  }

	public class DoubleBuffer : IDisposable
	{
		public delegate void WinProcCallback(ref Message message);

		const int WM_PRINT=0x0317;
		const int WM_PRINTCLIENT=0x318;

		const int PRF_CHECKVISIBLE=0x00000001;
		const int PRF_NONCLIENT=0x00000002;
		const int PRF_CLIENT=0x00000004;
		const int PRF_ERASEBKGND=0x00000008;
		const int PRF_CHILDREN=0x00000010;
		const int PRF_OWNED=0x00000020;

		WinProcCallback proc;
		Control control;
		int bkColor;
		IntPtr handle= IntPtr.Zero;

		IntPtr hBitmap=IntPtr.Zero;
		IntPtr hOldBitmap=IntPtr.Zero;
		int width, height;
		Win32.RECT rect;
		Win32.PAINTSTRUCT paintStruct;

		//Public construct
		public DoubleBuffer(Control control, WinProcCallback proc, int bkColor)
		{
			this.control=control;
			this.proc=proc;
			this.bkColor=bkColor;
		}

		public DoubleBuffer(IntPtr handle, WinProcCallback proc, int bkColor)
		{
			this.handle=handle;
			this.proc=proc;
			this.bkColor=bkColor;
		}

		/// <summary>
		/// Releases nothing. PaintControl frees the GDI objects it creates before it returns.
		/// </summary>
		public void Dispose()
		{
		}

		public void PaintControl()
		{
			paintStruct = new Win32.PAINTSTRUCT();
			rect=new Win32.RECT();

			//Start the drawing
			IntPtr hScreenDC;
			// The control is preferred over the raw handle. With neither set, the method returns
			// before BeginPaint, so nothing is painted and no EndPaint is owed.
			if(control!=null)
			{
				hScreenDC=Win32.BeginPaint(control.Handle, ref paintStruct);
				width=control.Width;
				height=control.Height;
			}
			else if(handle!=IntPtr.Zero)
			{
				hScreenDC=Win32.BeginPaint(handle, ref paintStruct);
				// GetWindowRect gives screen coordinates, so only the differences are used as the
				// size.
				Win32.GetWindowRect(handle, ref rect);
				width=rect.right-rect.left;
				height=rect.bottom-rect.top;
			}
			else
			{
				return;
			}
			
			//Create bitmap object in memory buffer
			IntPtr hDrawingDC=Win32.CreateCompatibleDC(hScreenDC);				

			// The rectangle is reset to the origin so the fill covers the whole bitmap.
			rect.left=0;
			rect.top=0;
			rect.right=width;
			rect.bottom=height;

			// A new bitmap at the current size is made on every paint, so the buffer follows
			// resizes.
			hBitmap=Win32.CreateCompatibleBitmap(hScreenDC, width, height);
			hOldBitmap=Win32.SelectObject(hDrawingDC, hBitmap);
			IntPtr hBrush = Win32.CreateSolidBrush(bkColor);
			Win32.FillRect(hDrawingDC, ref rect, hBrush);
			Win32.DeleteObject(hBrush);

			//Create message to pass to window on the WinProc
			//so she could paint on our buffer
			Message message = new Message();

			message.HWnd = (control!=null)?control.Handle:handle;
			message.Msg = WM_PRINTCLIENT;
			message.WParam = hDrawingDC;
			message.LParam = IntPtr.Zero;
			// This call runs synchronously and fills the memory DC before the copy below.
			proc(ref message);

			//Draw buffer to screen
			Win32.BitBlt(hScreenDC, 
				0, 
				0, 
				width, 
				height, 
				hDrawingDC,
				0, 
				0, 
				Win32.TernaryRasterOperations.SRCCOPY	);

			// The old bitmap is selected back first, because a bitmap still selected into a DC
			// cannot be deleted.
			Win32.SelectObject(hDrawingDC, hOldBitmap);
			Win32.DeleteObject(hBitmap);
			Win32.DeleteDC (hDrawingDC);

			hOldBitmap=IntPtr.Zero;
			hBitmap=IntPtr.Zero;

			// Pairs with BeginPaint above; it runs on every path that began painting.
			Win32.EndPaint((control!=null)?control.Handle:handle ,ref paintStruct);
		}

		public Win32.RECT PaintRect
		{
			get
			{
				// Gives the update area from the last BeginPaint; before the first paint, all its
				// fields are zero.
				return paintStruct.rcPaint;
			}
		}		
		
		public Color BackgroundColor
		{
			get
			{
				return ColorTranslator.FromWin32(bkColor);
			}
		}
	}
}
