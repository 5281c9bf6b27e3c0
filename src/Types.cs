// Types that Module1 names and the C++ runtime and windows.h declared: only what the code uses.

namespace CrtImplementationDetails
{
	internal static class Progress
	{
		internal enum State
		{
			NotStarted,
			Started,
			Finished
		}
	}

	/// <summary>
	/// Its first 4 bytes hold the GC-root handle that GcRootCreate, GcRootSet, GcRootGet and
	/// GcRootFree use through gcroot*.
	/// </summary>
	internal struct LanguageSupport
	{
		internal gcroot root;
	}

	internal class ThisModule
	{
	}
}

namespace std
{
	internal struct p
	{
	}

	internal struct ios_base
	{
	}

	internal struct ba
	{
	}

	internal struct r
	{
	}

	internal struct s
	{
	}

	internal struct q
	{
	}
}

/// <summary>The GC root: the handle of a GCHandle, kept as an int.</summary>
internal struct gcroot
{
	internal int handle;
}

internal enum __enative_startup_state
{
	__uninitialized,
	__initializing,
	__initialized
}

internal struct HWND__
{
	internal int unused;
}

internal struct HINSTANCE__
{
	internal int unused;
}

internal struct HICON__
{
	internal int unused;
}

internal struct HDC__
{
	internal int unused;
}

internal struct HMENU__
{
	internal int unused;
}

internal struct HACCEL__
{
	internal int unused;
}

internal struct HFONT__
{
	internal int unused;
}

/// <summary>
/// The window and dialog procedures' type. The program was written for 32-bit Windows: its
/// WPARAM and LPARAM are 32-bit, and so are the results.
/// </summary>
internal unsafe delegate int WNDPROC(HWND__* hWnd, uint message, uint wParam, int lParam);

/// <summary>
/// The structs below hold only the fields this code fills or reads, in windows.h's order; the
/// stand-in in stubs/win32.c declares the same layouts.
/// </summary>
internal struct tagMSG
{
	internal unsafe HWND__* hwnd;
	internal uint message;
	internal uint wParam;
	internal int lParam;
}

internal struct tagWNDCLASSEXA
{
	internal uint cbSize;
	internal unsafe void* lpfnWndProc;
	internal unsafe HINSTANCE__* hInstance;
	internal unsafe sbyte* lpszClassName;
}

internal struct tagINITCOMMONCONTROLSEX
{
	internal uint dwSize;
	internal uint dwICC;
}

internal struct tagTCITEMA
{
	internal uint mask;
	internal unsafe sbyte* pszText;
}

internal struct tagNMHDR
{
	internal unsafe HWND__* hwndFrom;
	internal uint code;
}

internal struct tagRECT
{
	internal int left;
	internal int top;
}

internal struct tagDRAWITEMSTRUCT
{
	internal unsafe HWND__* hwndItem;
	internal unsafe HDC__* hDC;
	internal tagRECT rcItem;
}

internal struct tagLOGFONTA
{
	internal byte lfUnderline;
}

internal struct tagPAINTSTRUCT
{
}

internal struct tagOFNA
{
}

internal struct _OVERLAPPED
{
}

internal struct _SECURITY_ATTRIBUTES
{
}

internal struct _EXCEPTION_POINTERS
{
}
