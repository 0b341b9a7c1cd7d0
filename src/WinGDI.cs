using System;
using System.Runtime.InteropServices;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
  /// <summary>
  /// Summary description for WinGDI.
  /// </summary>
  internal sealed  class WinGDI
  {
      /// <summary>
      /// Raster operation codes for BitBlt's dwRop.
      /// </summary>
      public const int SRCCOPY = 0xCC0020;
      public const int SRCERASE = 0x440328;
      public const int SRCINVERT = 0x660046;
      public const int DSTINVERT = 0x550009;
      public const int SRCAND = 0x8800c6;
      public const int SRCPAINT = 0xee0086; 

      //Bit Functions..
      [DllImport("gdi32.dll")]
      public static extern bool BitBlt(IntPtr hdcDest, // handle to destination device context
        int nXDest,		    // x-coordinate of destination rectangle's upper-left corner
        int nYDest,         // y-coordinate of destination rectangle's upper-left corner
        int nWidth,         // width of destination rectangle
        int nHeight,        // height of destination rectangle
        IntPtr hdcSrc,      // handle to source device context
        int nXSrc,          // x-coordinate of source rectangle's upper-left corner
        int nYSrc,          // y-coordinate of source rectangle's upper-left corner
        int dwRop           // raster operation code
    );

      /// <summary>
      /// A DC from CreateDC must be freed with DeleteDC, not ReleaseDC, or it leaks a GDI handle.
      /// </summary>
      [DllImport("gdi32.dll" )]
      public static extern IntPtr CreateDC(
      string driverName,	    // pointer to driver name
      string deviceName,	    // pointer to device name
      string output,	        // pointer to port name
      IntPtr lpInitData     // pointer to initialization data
      );

      [DllImport("gdi32.dll" )]
      public static extern bool DeleteDC(
        IntPtr dc	    // handle to device context
      );  
  }
}
