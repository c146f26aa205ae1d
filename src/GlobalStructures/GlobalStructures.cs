using System;
using System.Runtime.InteropServices;

// Win32 base types that the Direct2D, DXGI and WIC interop declarations of this part (and WindowBase) share.
namespace GlobalStructures
{
	/// <summary>
	/// A COM result code, as the interop methods return it (PreserveSig). Negative values are failures.
	/// </summary>
	public enum HRESULT : int
	{
		S_OK = 0,
		S_FALSE = 1,
		E_NOTIMPL = unchecked((int)0x80004001),
		E_NOINTERFACE = unchecked((int)0x80004002),
		E_POINTER = unchecked((int)0x80004003),
		E_ABORT = unchecked((int)0x80004004),
		E_FAIL = unchecked((int)0x80004005),
		E_UNEXPECTED = unchecked((int)0x8000FFFF),
		E_ACCESSDENIED = unchecked((int)0x80070005),
		E_HANDLE = unchecked((int)0x80070006),
		E_OUTOFMEMORY = unchecked((int)0x8007000E),
		E_INVALIDARG = unchecked((int)0x80070057),
		DXGI_ERROR_NOT_FOUND = unchecked((int)0x887A0002),
		DXGI_ERROR_DEVICE_REMOVED = unchecked((int)0x887A0005),
		DXGI_ERROR_DEVICE_RESET = unchecked((int)0x887A0007),
		D2DERR_RECREATE_TARGET = unchecked((int)0x8899000C),
	}

	[StructLayout(LayoutKind.Explicit)]
	public struct LARGE_INTEGER
	{
		[FieldOffset(0)]
		public uint LowPart;
		[FieldOffset(4)]
		public int HighPart;
		[FieldOffset(0)]
		public long QuadPart;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;

		public RECT(int Left, int Top, int Right, int Bottom)
		{
			left = Left;
			top = Top;
			right = Right;
			bottom = Bottom;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct POINT
	{
		public int x;
		public int y;

		public POINT(int X, int Y)
		{
			x = X;
			y = Y;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct SIZE
	{
		public int cx;
		public int cy;

		public SIZE(int CX, int CY)
		{
			cx = CX;
			cy = CY;
		}
	}

	public static class GlobalTools
	{
		/// <summary>
		/// Releases a COM object held through a runtime callable wrapper and clears the reference; a null
		/// reference or a plain managed object is left alone.
		/// </summary>
		public static void SafeRelease<T>(ref T comObject) where T : class
		{
			T t = comObject;
			comObject = null;
			if (t != null && Marshal.IsComObject(t))
				Marshal.ReleaseComObject(t);
		}
	}
}
