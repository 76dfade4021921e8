using System;
using System.Runtime.InteropServices;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
	/// <summary>
	/// General purpose stuffs
	/// </summary>
	public class Win32
	{
		/// <summary>
		/// Field order matches the native rectangle layout: left, top, right, bottom.
		/// </summary>
		public struct BLOCK
		{
			public int _left;
			public int _top;
			public int _right;
			public int _bottom;
		}

		/// <summary>
		/// Laid out to match the native paint structure, with trailing reserved bytes as eight
		/// ints; passed by ref to BeginPaint and EndPaint.
		/// </summary>
		public struct MAINPAINT
		{
			public IntPtr mp_hdc;
			public int mp_fErase;
			public BLOCK mp_rcPaint;
			public int mp_fRestore;
			public int mp_fIncUpdate;
			public int _r1;
			public int _r2;
			public int _r3;
			public int _r4;
			public int _r5;
			public int _r6;
			public int _r7;
			public int _r8;
		}

		/// <summary>
		/// Header item format flags; they can be combined, so values must match the native header
		/// control.
		/// </summary>
		public enum HEADER_FORMAT
		{
			HF_LEFT = 0,
			HF_RIGHT = 1,
			HF_CENTER = 2,
			HF_JUSTIFYMASK = 3,
			HF_RTLREADING = 4,
			HF_OWNERDRAW = 32768,
			HF_STRING = 16384,
			HF_BITMAP = 8192,
			HF_BITMAP_ON_RIGHT = 4096,
			HF_IMAGE = 2048,
			HF_SORTDOWN = 512,
			HF_SORTUP = 1024
		}

		public enum TernaryRasterOperations
		{
			SRCCOPY = 0x00CC0020, /* dest = source*/
			SRCPAINT = 0x00EE0086, /* dest = source OR dest*/
			SRCAND = 0x008800C6, /* dest = source AND dest*/
			SRCINVERT = 0x00660046, /* dest = source XOR dest*/
			SRCERASE = 0x00440328, /* dest = source AND (NOT dest )*/
			NOTSRCCOPY = 0x00330008, /* dest = (NOT source)*/
			NOTSRCERASE = 0x001100A6, /* dest = (NOT src) AND (NOT dest) */
			MERGECOPY = 0x00C000CA, /* dest = (source AND pattern)*/
			MERGEPAINT = 0x00BB0226, /* dest = (NOT source) OR dest*/
			PATCOPY = 0x00F00021, /* dest = pattern*/
			PATPAINT = 0x00FB0A09, /* dest = DPSnoo*/
			PATINVERT = 0x005A0049, /* dest = pattern XOR dest*/
			DSTINVERT = 0x00550009, /* dest = (NOT dest)*/
			BLACKNESS = 0x00000042, /* dest = BLACK*/
			WHITENESS = 0x00FF0062 /* dest = WHITE*/
		}

		/// <summary>
		/// Header control message IDs are offsets from the base message number.
		/// </summary>
		public enum HM
		{
			HDM_FIRST = 0x1200,
			HDM_SETIMAGELIST = (HDM_FIRST + 8),
			HDM_GETIMAGELIST = (HDM_FIRST + 9),
			HDM_GETITEM = (HDM_FIRST + 11),
			HDM_SETITEM = (HDM_FIRST + 12)
		}

		/// <summary>
		/// The list view message that returns the handle of its header control.
		/// </summary>
		public enum LM
		{
			LVM_FIRST = 0x1000,
			LVM_GETHEADER = (LVM_FIRST + 31)
		}

		public enum HEADER_ITEM
		{
			HI_WIDTH = 0x0001,
			HI_HEIGHT = HI_WIDTH,
			HI_TEXT = 0x0002,
			HI_FORMAT = 0x0004,
			HI_LPARAM = 0x0008,
			HI_BITMAP = 0x0010,
			HI_IMAGE = 0x0020,
			HI_DI_SETITEM = 0x0040,
			HI_ORDER = 0x0080,
			HI_FILTER = 0x0100
		}


		/// <summary>
		/// Sequential layout with automatic charset so the text field marshals as the platform
		/// string type for header item messages.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct ITEM_HD 
		{
			public int hdi_mask;
			public int hdi_cxy;
			public string hdi_pszText;   
			public IntPtr hdi_hbm;
			public int hdi_cchTextMax;
			public int hdi_fmt;
			public IntPtr hdi_lParam;
			public int hdi_iImage;
			public int hdi_iOrder;
			/// <summary>
			/// The type and filter fields come last, so header messages must send the whole struct
			/// with its current size.
			/// </summary>
			public uint hdi_type;
			public IntPtr hdi_pvFilter;
		}   

		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct DLLVERSIONINFO
		{
			/// <summary>
			/// Must be set to the struct size before the call or the version query fails.
			/// </summary>
			public int cbSize;
			public int dwMajorVersion;
			public int dwMinorVersion;
			public int dwBuildNumber;
			public int dwPlatformID;
		}
		/// <summary>
		/// Cached tri-state: -1 not yet checked, 0 no, 1 version 6 or later.
		/// </summary>
		private static int isCommonControlVersion6 = -1;

		#region Unmanaged code
		[DllImport("User32.dll", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern IntPtr SendMessage (
			IntPtr hWindow,    // handle of the destination window        
			Int32 message,        // message to send        
			IntPtr wParameter,    // additional message info 1        
			IntPtr lParameter    // additional message info 2
			);

		[DllImport("User32.dll", CharSet=CharSet.Auto)]
		public static extern int SendMessage (
			IntPtr hWindow,    // handle of the destination window        
			Int32 message,        // message to send        
			int wParameter,    // additional message info 1        
			ref ITEM_HD hdItem        // additional message info 2
			);

		[DllImport("Gdi32.dll", CharSet=CharSet.Auto)]
		public static extern IntPtr CreateCompatibleDC (
			IntPtr hDeviceContext    // handle of device context
			);

		[DllImport("User32.dll", CharSet=CharSet.Auto)]
		public static extern IntPtr BeginPaint(
			IntPtr hWindow, ref MAINPAINT str);

		[DllImport("User32.dll", CharSet=CharSet.Auto)]
		public static extern bool EndPaint(
			IntPtr hWindow, ref MAINPAINT str);

		[DllImport("User32.dll", SetLastError=true, CharSet=CharSet.Auto)]
		public static extern bool GetWindowRect(
			IntPtr h, ref BLOCK rect);
 
		[DllImport("gdi32.dll",SetLastError=true, ExactSpelling=true)]
		public static extern int DeleteDC(IntPtr hdc);

		[DllImport("gdi32.dll",ExactSpelling=true)]
		public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

		[DllImport("gdi32.dll",SetLastError=true, ExactSpelling=true)]
		public static extern int DeleteObject(IntPtr hObject);

		[DllImport("gdi32.dll",SetLastError=true, ExactSpelling=true)]
		public static extern IntPtr CreateCompatibleBitmap(
			IntPtr hObject,
			int width, 
			int height
			);

		[DllImport("gdi32.dll",SetLastError=true, ExactSpelling=true)]
		public static extern int BitBlt (
			IntPtr hObject,    // handle to destination device context
			int nXDest,       // x-coord of destination upper-left corner
			int nYDest,       // y-coord of destination upper-left corner
			int nWidth,       // width of destination rectangle
			int nHeight,      // height of destination rectangle
			IntPtr hObjSource,   // handle to source device context
			int nXSrc,        // x-coordinate of source upper-left corner
			int nYSrc,        // y-coordinate of source upper-left corner
			TernaryRasterOperations dwRop     // raster operation code
			);

		[DllImport("user32.dll",SetLastError=true, ExactSpelling=true)]
		public static extern int FillRect(
			IntPtr hDC, 
			ref BLOCK lprc,
			IntPtr brush);

		[DllImport("gdi32.dll",SetLastError=true, ExactSpelling=true)]
		public static extern IntPtr CreateSolidBrush(
			int crColor);


		[DllImport("Comctl32.dll", CharSet=CharSet.Auto)]
		private static extern int DllGetVersion(ref DLLVERSIONINFO s);

		/// <summary>
		/// Checks once and caches; any failure, including a missing export, counts as not version
		/// 6.
		/// </summary>
		public static bool IsCommCtrlVersion6()
		{
			if (isCommonControlVersion6 == -1)
			{
				try
				{
					DLLVERSIONINFO s = new DLLVERSIONINFO();
					s.cbSize = Marshal.SizeOf(typeof(DLLVERSIONINFO));
					
					int ret = DllGetVersion(ref s);

					if (s.dwMajorVersion >= 6)
					{
						isCommonControlVersion6 = 1;
					} 
					else
					{
						isCommonControlVersion6 = 0;
					}
				}
				catch (Exception)
				{
					isCommonControlVersion6 = 0;
				}
			}
			return (isCommonControlVersion6 == 1);
		}
	

		#endregion Unmanaged code
	}
}
