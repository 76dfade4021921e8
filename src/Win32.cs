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
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		/// <summary>
		/// Laid out to match the native paint structure, with trailing reserved bytes as eight
		/// ints; passed by ref to BeginPaint and EndPaint.
		/// </summary>
		public struct PAINTSTRUCT
		{
			public IntPtr hdc;
			public int fErase;
			public RECT rcPaint;
			public int fRestore;
			public int fIncUpdate;
			public int reserved1;
			public int reserved2;
			public int reserved3;
			public int reserved4;
			public int reserved5;
			public int reserved6;
			public int reserved7;
			public int reserved8;
		}

		/// <summary>
		/// Header item format flags; they can be combined, so values must match the native header
		/// control.
		/// </summary>
		public enum HEADER_FORMAT
		{
			HDF_LEFT = 0,
			HDF_RIGHT = 1,
			HDF_CENTER = 2,
			HDF_JUSTIFYMASK = 3,
			HDF_RTLREADING = 4,
			HDF_OWNERDRAW = 32768,
			HDF_STRING = 16384,
			HDF_BITMAP = 8192,
			HDF_BITMAP_ON_RIGHT = 4096,
			HDF_IMAGE = 2048,
			HDF_SORTDOWN = 512,
			HDF_SORTUP = 1024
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
			HDI_WIDTH = 0x0001,
			HDI_HEIGHT = HDI_WIDTH,
			HDI_TEXT = 0x0002,
			HDI_FORMAT = 0x0004,
			HDI_LPARAM = 0x0008,
			HDI_BITMAP = 0x0010,
			HDI_IMAGE = 0x0020,
			HDI_DI_SETITEM = 0x0040,
			HDI_ORDER = 0x0080,
			HDI_FILTER = 0x0100
		}


		/// <summary>
		/// Sequential layout with automatic charset so the text field marshals as the platform
		/// string type for header item messages.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct HDITEM 
		{
			public int mask;
			public int cxy;
			public string pszText;   
			public IntPtr hbm;
			public int cchTextMax;
			public int fmt;
			public IntPtr lParam;
			public int iImage;
			public int iOrder;
			/// <summary>
			/// The type and filter fields come last, so header messages must send the whole struct
			/// with its current size.
			/// </summary>
			public uint type;
			public IntPtr pvFilter;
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
			ref HDITEM hdItem        // additional message info 2
			);

		[DllImport("Gdi32.dll", CharSet=CharSet.Auto)]
		public static extern IntPtr CreateCompatibleDC (
			IntPtr hDeviceContext    // handle of device context
			);

		[DllImport("User32.dll", CharSet=CharSet.Auto)]
		public static extern IntPtr BeginPaint(
			IntPtr hWindow, ref PAINTSTRUCT str);

		[DllImport("User32.dll", CharSet=CharSet.Auto)]
		public static extern bool EndPaint(
			IntPtr hWindow, ref PAINTSTRUCT str);

		[DllImport("User32.dll", SetLastError=true, CharSet=CharSet.Auto)]
		public static extern bool GetWindowRect(
			IntPtr h, ref RECT rect);
 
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
			ref RECT lprc,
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
