using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// The program's start, its main window with the tab pages and the progress bar, and the About
/// box's link buttons: the parts that Module1.cs calls but does not hold.
/// </summary>
internal partial class Module1
{
	internal unsafe static HINSTANCE__* hInst;

	internal unsafe static HWND__* hwndMain;

	internal unsafe static HWND__* hwndTab;

	/// <summary>The page windows, one for each tab.</summary>
	internal unsafe static HWND__*[] hwndPage = new HWND__*[2];

	internal static int oldTabPage;

	internal static int PercentageTick;

	internal unsafe static HFONT__* hFont;

	/// <summary>The link buttons' procedure before CursorWndProc took their messages.</summary>
	internal unsafe static void* oldButtonWndProc;

	/// <summary>The hand cursor shown over the link buttons.</summary>
	internal unsafe static HICON__* hHandCursor;

	/// <summary>Windows keeps these procedures for the whole run, so they must not be collected.</summary>
	internal unsafe static readonly WNDPROC mainWndProc = WndProc;

	internal unsafe static readonly WNDPROC cursorWndProc = CursorWndProc;

	private static readonly Dictionary<string, IntPtr> literals = new Dictionary<string, IntPtr>();

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int SendMessageA(HWND__* p0, uint p1, uint p2, void* p3);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int CallWindowProcA(void* p0, HWND__* p1, uint p2, uint p3, int p4);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int DialogBoxParamA(HINSTANCE__* p0, sbyte* p1, HWND__* p2, WNDPROC p3, int p4);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern void* SetWindowLongPtrA(HWND__* p0, int p1, void* p2);

	[DllImport("GDI32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern void* SelectObject(HDC__* p0, void* p1);

	/// <summary>
	/// A string literal as the A functions take it. Like the literals of a C++ source, each lives
	/// for the whole run.
	/// </summary>
	internal unsafe static sbyte* Ansi(string text)
	{
		if (!literals.TryGetValue(text, out IntPtr copy))
		{
			copy = Marshal.StringToHGlobalAnsi(text);
			literals[text] = copy;
		}
		return (sbyte*)copy;
	}

	internal unsafe static int WinMain(HINSTANCE__* hInstance, HINSTANCE__* hPrevInstance, sbyte* lpCmdLine, int nCmdShow)
	{
		hInst = hInstance;
		tagINITCOMMONCONTROLSEX icc;
		icc.dwSize = (uint)sizeof(tagINITCOMMONCONTROLSEX);
		// 0x08 | 0x20 is ICC_TAB_CLASSES | ICC_PROGRESS_CLASS.
		icc.dwICC = 0x28u;
		InitCommonControlsEx(&icc);
		LoadDefaultFont();
		// Dialog 101 ends at once: it is there for SetGlobalIconProcess to give every dialog icon 102.
		DialogBoxParamA(hInstance, (sbyte*)101, null, SetGlobalIconProcess, 0);
		if (InitInstance(hInstance, nCmdShow) == 0)
		{
			return 0;
		}
		tagMSG msg;
		while (GetMessageA(&msg, null, 0u, 0u) != 0)
		{
			TranslateMessage(&msg);
			DispatchMessageA(&msg);
		}
		return (int)msg.wParam;
	}

	/// <summary>
	/// Registers the main window's class and makes the windows: the main window, its tab control
	/// with one page window for each tab (the first shown), and progress bar 7020.
	/// </summary>
	internal unsafe static int InitInstance(HINSTANCE__* hInstance, int nCmdShow)
	{
		tagWNDCLASSEXA wcex;
		wcex.cbSize = (uint)sizeof(tagWNDCLASSEXA);
		wcex.lpfnWndProc = Marshal.GetFunctionPointerForDelegate(mainWndProc).ToPointer();
		wcex.hInstance = hInstance;
		wcex.lpszClassName = Ansi("MainWindow");
		RegisterClassExA(&wcex);
		// 0x00CF0000 is WS_OVERLAPPEDWINDOW; 0x40000000 is WS_CHILD and 0x10000000 WS_VISIBLE.
		hwndMain = CreateWindowExA(0u, Ansi("MainWindow"), Ansi("Main window"), 0xCF0000u, 100, 100, 480, 320, null, null, hInstance, null);
		if (hwndMain == null)
		{
			return 0;
		}
		hwndTab = CreateWindowExA(0u, Ansi("SysTabControl32"), null, 0x50000000u, 5, 5, 460, 250, hwndMain, null, hInstance, null);
		for (int i = 0; i < 2; i++)
		{
			tagTCITEMA item;
			// 1 is TCIF_TEXT; 4871 is TCM_INSERTITEMA.
			item.mask = 1u;
			item.pszText = Ansi("Page " + (i + 1));
			SendMessageA(hwndTab, 4871u, (uint)i, &item);
			hwndPage[i] = CreateWindowExA(0u, Ansi("Static"), item.pszText, (i == 0) ? 0x50000000u : 0x40000000u, 10, 30, 450, 220, hwndMain, null, hInstance, null);
		}
		CreateWindowExA(0u, Ansi("msctls_progress32"), null, 0x50000000u, 5, 260, 460, 20, hwndMain, (HMENU__*)7020, hInstance, null);
		ShowWindow(hwndMain, nCmdShow);
		UpdateWindow(hwndMain);
		return 1;
	}

	internal unsafe static int WndProc(HWND__* hWnd, uint message, uint wParam, int lParam)
	{
		switch (message)
		{
		case 2:
			// WM_DESTROY
			PostQuitMessage(0);
			return 0;
		case 78:
			// WM_NOTIFY; -551 is TCN_SELCHANGE.
			tagNMHDR* nmhdr = (tagNMHDR*)lParam;
			if (nmhdr->hwndFrom == hwndTab && nmhdr->code == unchecked((uint)(-551)))
			{
				TableChange();
				return 0;
			}
			break;
		case 273:
			// WM_COMMAND 104 opens the About box, dialog 103.
			if ((ushort)wParam == 104)
			{
				DialogBoxParamA(hInst, (sbyte*)103, hWnd, AboutDialog, 0);
				return 0;
			}
			break;
		}
		return DefWindowProcA(hWnd, message, wParam, lParam);
	}

	internal unsafe static void SetVis(int page, int nCmdShow)
	{
		ShowWindow(hwndPage[page], nCmdShow);
	}

	/// <summary>
	/// Makes the button owner-drawn (11 is BS_OWNERDRAW, in the low 4 bits of GWL_STYLE, -16) so
	/// that DrawURLButton draws it, and gives its messages to CursorWndProc (-4 is GWL_WNDPROC).
	/// </summary>
	internal unsafe static void InitURLButton(HWND__* hDlg, uint id, int reserved)
	{
		HWND__* button = GetDlgItem(hDlg, (int)id);
		SetWindowLongA(button, -16, (GetWindowLongA(button, -16) & -16) | 11);
		oldButtonWndProc = SetWindowLongPtrA(button, -4, Marshal.GetFunctionPointerForDelegate(cursorWndProc).ToPointer());
		if (hHandCursor == null)
		{
			// 32649 is IDC_HAND.
			hHandCursor = LoadCursorA(null, (sbyte*)32649);
		}
	}

	/// <summary>
	/// Draws the link button of WM_DRAWITEM's DRAWITEMSTRUCT (lParam): its own text, blue and in
	/// an underlined copy of hFont.
	/// </summary>
	internal unsafe static void DrawURLButton(HWND__* hDlg, int lParam)
	{
		tagDRAWITEMSTRUCT* item = (tagDRAWITEMSTRUCT*)lParam;
		sbyte* text = stackalloc sbyte[260];
		int length = GetWindowTextA(item->hwndItem, text, 260);
		tagLOGFONTA logFont;
		GetObjectA(hFont, sizeof(tagLOGFONTA), &logFont);
		logFont.lfUnderline = 1;
		SelectObject(item->hDC, CreateFontIndirectA(&logFont));
		// 0x00FF0000 is RGB(0, 0, 255).
		SetTextColor(item->hDC, 0xFF0000u);
		TextOutA(item->hDC, item->rcItem.left, item->rcItem.top, text, length);
	}

	/// <summary>Opens the link that is the button's text; 1 tells the dialog manager it is handled.</summary>
	internal unsafe static int ClickURLButton(HWND__* hButton)
	{
		sbyte* text = stackalloc sbyte[260];
		GetWindowTextA(hButton, text, 260);
		// 1 is SW_SHOWNORMAL.
		ShellExecuteA(null, Ansi("open"), text, null, null, 1);
		return 1;
	}
}
