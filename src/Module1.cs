/*
 * Runs the managed side of a C++ module's startup and shutdown, and holds the native bindings and
 * window procedures of a Win32 GUI program. Initialize adds the module to domainCount and runs its
 * stages. Before a stage runs, a message is stored in a GC-rooted handle, so a failure can be
 * reported with that message after Cleanup has undone the count. RegisterUnloadHandler hooks
 * OnDomainUnload to domain unload and process exit; it drops the count and runs the exit callbacks
 * once, and the last instance also uninitializes. A reference-counted monitor lock guards the
 * setup of the encoded on-exit lists. The rest drives an about dialog, a progress bar with control
 * ID 7020, a tab control and a cursor on subclassed windows, and answers whether a class/race ID
 * pair is allowed.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;

[SuppressUnmanagedCodeSecurity]
internal partial class Module1
{
	/// <summary>
	/// Set to 1 by the first OnDomainUnload that passes its exchange; ResetIsUnloaded puts it back
	/// to 0 so unload handling can run again.
	/// </summary>
	[FixedAddressValueType]
	internal static int isUnloaded;

	/// <summary>
	/// Progress states like this one are only reset to their default here by the Reset methods;
	/// nothing else in this class reads them.
	/// </summary>
	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress.State vtablesState;

	[FixedAddressValueType]
	internal static bool isNativeInitialized;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress.State nativeState;

	/// <summary>
	/// Nonzero once initialization has finished; OnDomainUnload does nothing while it is 0, so a
	/// module that never finished loading is not unloaded by the events.
	/// </summary>
	[FixedAddressValueType]
	internal static int isInitialized;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress.State perProcessState;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress.State perAppDomainState;

	/// <summary>
	/// Capacity of the per-domain exit list in entries; _initatexit_app_domain sets it to 32.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	// void** rather than a pointer to delegate*<void>: Mono cannot compile code that names such a type.
	[FixedAddressValueType]
	internal unsafe static void** __onexitbegin_app_domain;

	/// <summary>
	/// Encoded pointer one past the last used entry of the per-domain exit list; it starts equal to
	/// __onexitbegin_app_domain, which means the list is empty.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void** __onexitend_app_domain;

	/// <summary>
	/// Holds the IntPtr form of the GCHandle to the lock object, or null when no lock exists;
	/// GetLockHandle turns it back into a handle.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* lockHandle;

	/// <summary>
	/// Number of callers that have set up the lock and not yet released it; the lock handle is
	/// freed when it drops back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int lockCount;

	/// <summary>
	/// These entry points are bound to exports of the program's own executable image rather than to
	/// a separate DLL.
	/// </summary>
	[DllImport("WoW DB Generator.exe", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto, ExactSpelling = true, PreserveSig = true, BestFitMapping = false)]
	public static extern uint _WinMainCRTStartup();

	[DllImport("WoW DB Generator.exe", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto, ExactSpelling = true, PreserveSig = true, BestFitMapping = false)]
	public unsafe static extern void* _getFiberPtrId();

	[DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern void _amsg_exit(int p0);

	[DllImport("WoW DB Generator.exe", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto, ExactSpelling = true, PreserveSig = true, BestFitMapping = false)]
	public static extern void __security_init_cookie();

	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall)]
	public static extern void Sleep(uint p0);

	/// <summary>Reports a failed stage with its message and what it threw.</summary>
	public static void ThrowModuleLoadException(string errorMessage, Exception innerException)
	{
		// Wraps the failure so the caller sees the stage message together with the original
		// exception as the inner one.
		throw new Exception(errorMessage, innerException);
	}

	[DllImport("MSVCR90.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern void ThrowModuleLoadException(string p0);

	[DllImport("mscoree.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern void kb();

	/// <summary>Reports a failure of Cleanup that came on top of the stage's own.</summary>
	public static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
	{
		// FindAll drops null entries, so when Cleanup caught a non-Exception throw only the
		// original failure is kept, and if that is null too the aggregate holds no inner
		// exceptions.
		throw new AggregateException("The C++ module failed to clean up after a failed load.\n", Array.FindAll(new Exception[] { innerException, nestedException }, e => e != null));
	}

	public static void RegisterModuleUninitializer(EventHandler handler)
	{
		// Registered for both events because DomainUnload is not raised for the default domain;
		// ProcessExit covers that case, and OnDomainUnload's exchange keeps a second raise from
		// doing the work twice.
		AppDomain.CurrentDomain.DomainUnload += handler;
		AppDomain.CurrentDomain.ProcessExit += handler;
	}

	[DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern void _cexit();

	[DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern void terminate();

	/// <summary>
	/// A pointer stored through _encode_pointer must be passed through _decode_pointer before it is
	/// used; _encoded_null gives the encoded form of null for comparisons.
	/// </summary>
	[DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern void* _encode_pointer(void* p0);

	[DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern void* _decode_pointer(void* p0);

	[DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern void* _encoded_null();

	[DllImport("MSVCR90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern void kf(std.p* p0);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern sbyte* kg(std.p* p0);

	[DllImport("MSVCR90.dll", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern void delete(void* p0);

	[DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern uint kh(sbyte* p0);

	[DllImport("MSVCR90.dll", CallingConvention = CallingConvention.Cdecl)]
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static extern bool ki(int* p0, int* p1);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static extern bool kj(std.ios_base* p0);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern int kk(std.ios_base* p0);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern int kl(std.ios_base* p0);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern int kl(std.ios_base* p0, int p1);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern void km(std.ba* p0);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern std.p* kn(std.p* p0);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern std.p* kn(std.p* p0, sbyte* p1);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern std.p* ko(std.p* p0, sbyte* p1);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern uint kp(std.p* p0);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern void kq(std.r* p0, int p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern std.s* kr(std.r* p0);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern std.q* ks(std.q* p0, int p1);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern std.q* lf(std.q* p0, int p1);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern std.q* kt(std.q* p0);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern std.ba* ku(std.ba* p0, int p1, int p2);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern std.p* kv(std.ba* p0, std.p* p1);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern int kw(std.s* p0, sbyte p1);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern void kx(std.s* p0);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern sbyte ky(std.r* p0);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern void kz(std.s* p0);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern std.q* la(std.r* p0);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern void lb(std.q* p0);

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.ThisCall)]
	public unsafe static extern int lc(std.s* p0, sbyte* p1, int p2);

	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int DeleteFileA(sbyte* p0);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int EndPaint(HWND__* p0, tagPAINTSTRUCT* p1);

	[DllImport("MSVCR90.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern int _close(int p0);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int DestroyWindow(HWND__* p0);

	[DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern void exit(int p0);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int GetMessageA(tagMSG* p0, HWND__* p1, uint p2, uint p3);

	[DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern int __CxxQueryExceptionSize();

	[DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int __CxxDetectRethrow(void* p0);

	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int CloseHandle(void* p0);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int GetWindowRect(HWND__* p0, tagRECT* p1);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern ushort RegisterClassExA(tagWNDCLASSEXA* p0);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public static extern void PostQuitMessage(int p0);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int SendDlgItemMessageA(HWND__* p0, int p1, uint p2, uint p3, int p4);

	[DllImport("COMDLG32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int GetSaveFileNameA(tagOFNA* p0);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int LoadStringA(HINSTANCE__* p0, uint p1, sbyte* p2, int p3);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern HICON__* LoadIconA(HINSTANCE__* p0, sbyte* p1);

	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern HINSTANCE__* LoadLibraryA(sbyte* p0);

	[DllImport("COMCTL32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int InitCommonControlsEx(tagINITCOMMONCONTROLSEX* p0);

	[DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int SendMessageA(HWND__* p0, uint p1, uint p2, int p3);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern HDC__* BeginPaint(HWND__* p0, tagPAINTSTRUCT* p1);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int TranslateMessage(tagMSG* p0);

	[DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int GetWindowTextA(HWND__* p0, sbyte* p1, int p2);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int SetWindowLongA(HWND__* p0, int p1, int p2);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int MessageBoxA(HWND__* p0, sbyte* p1, sbyte* p2, uint p3);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int GetWindowLongA(HWND__* p0, int p1);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern HWND__* CreateWindowExA(uint p0, sbyte* p1, sbyte* p2, uint p3, int p4, int p5, int p6, int p7, HWND__* p8, HMENU__* p9, HINSTANCE__* p10, void* p11);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int TranslateAcceleratorA(HWND__* p0, HACCEL__* p1, tagMSG* p2);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern uint SetClassLongA(HWND__* p0, int p1, int p2);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern HWND__* GetDlgItem(HWND__* p0, int p1);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int EndDialog(HWND__* p0, int p1);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int DefWindowProcA(HWND__* p0, uint p1, uint p2, int p3);

	[DllImport("MSVCR90.dll", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int atoi(sbyte* p0);

	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int WriteFile(void* p0, void* p1, uint p2, uint* p3, _OVERLAPPED* p4);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern HWND__* GetDesktopWindow();

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern HACCEL__* LoadAcceleratorsA(HINSTANCE__* p0, sbyte* p1);

	[DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int ShowWindow(HWND__* p0, int p1);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int DispatchMessageA(tagMSG* p0);

	[DllImport("MSVCR90.dll", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int _open(sbyte* p0, int p1, int p2);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int SetWindowTextA(HWND__* p0, sbyte* p1);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int UpdateWindow(HWND__* p0);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern HICON__* LoadCursorA(HINSTANCE__* p0, sbyte* p1);

	[DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool ld();

	[DllImport("MSVCP90.dll", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern std.q* le(std.q* p0, std.p* p1);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int SetDlgItemTextA(HWND__* p0, int p1, sbyte* p2);

	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern void* CreateFileA(sbyte* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4, uint p5, void* p6);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern HICON__* SetCursor(HICON__* p0);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int GetClassNameA(HWND__* p0, sbyte* p1, int p2);

	[DllImport("MSVCR90.dll", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int strcat_s(sbyte* p0, uint p1, sbyte* p2);

	[DllImport("GDI32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern uint SetTextColor(HDC__* p0, uint p1);

	[DllImport("GDI32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern HFONT__* CreateFontIndirectA(tagLOGFONTA* p0);

	[DllImport("MSVCR90.dll", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int _mbsnbicmp(byte* p0, byte* p1, uint p2);

	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall)]
	public static extern uint GetLastError();

	[DllImport("MSVCR90.dll", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int strcpy_s(sbyte* p0, uint p1, sbyte* p2);

	[DllImport("MSVCR90.dll", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern byte* _mbschr(byte* p0, uint p1);

	[DllImport("SHELL32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern HINSTANCE__* ShellExecuteA(HWND__* p0, sbyte* p1, sbyte* p2, sbyte* p3, sbyte* p4, int p5);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern uint GetDlgItemTextA(HWND__* p0, int p1, sbyte* p2, int p3);

	[DllImport("GDI32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int GetObjectA(void* p0, int p1, void* p2);

	[DllImport("MSVCR90.dll", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int _mbsicmp(byte* p0, byte* p1);

	[DllImport("GDI32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int TextOutA(HDC__* p0, int p1, int p2, sbyte* p3, int p4);

	[DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern int SetWindowPos(HWND__* p0, HWND__* p1, int p2, int p3, int p4, int p5, uint p6);

	[DllImport("GDI32.dll", CallingConvention = CallingConvention.StdCall)]
	public unsafe static extern void* GetStockObject(int p0);

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSafeForManagedCode()
	{
		// uint.MaxValue in the DllMain reason means no DllMain notification is in progress, so
		// managed code may run.
		if (__native_dllmain_reason == uint.MaxValue)
		{
			return true;
		}
		// A vcclrit reason other than uint.MaxValue also makes the call safe, whatever the DllMain
		// reason says.
		if (__native_vcclrit_reason != uint.MaxValue)
		{
			return true;
		}
		// Otherwise only reasons 1 (process attach) and 0 (process detach) are unsafe; a thread
		// attach or detach reason still returns true.
		return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
	}

	internal unsafe static int DoNothing(void* cookie)
	{
		// The cookie is ignored; the call keeps the method from being empty, and the result is
		// always 0.
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InitializationNeeded()
	{
		// True when per-process work exists and has not run, or when native work exists, has not
		// run, and the native startup state is still its default, that is, nothing has started it
		// yet.
		return (HasPerProcess() && !initializedPerProcess) || (HasNative() && !initializedNative && __native_startup_state == default(__enative_startup_state));
	}

	internal static void ResetIsInitialized()
	{
		isInitialized = 0;
	}

	internal static void ResetIsUnloaded()
	{
		isUnloaded = 0;
	}

	internal static void ResetIsNativeInitialized()
	{
		isNativeInitialized = false;
	}

	internal static void ResetPerProcessState()
	{
		perProcessState = default(CrtImplementationDetails.Progress.State);
	}

	internal static void ResetNativeState()
	{
		nativeState = default(CrtImplementationDetails.Progress.State);
	}

	internal static void ResetPerAppDomainState()
	{
		perAppDomainState = default(CrtImplementationDetails.Progress.State);
	}

	internal static void ResetVtablesState()
	{
		vtablesState = default(CrtImplementationDetails.Progress.State);
	}

	internal unsafe static void InitializeDefaultAppDomain(CrtImplementationDetails.LanguageSupport* t)
	{
		// The message is stored before the stage runs, so if InitializePerProcess throws,
		// Initialize's handler reports this message.
		GcRootSet((gcroot*)t, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		InitializePerProcess();
	}

	[DebuggerStepThrough]
	internal unsafe static void RegisterUnloadHandler(CrtImplementationDetails.LanguageSupport* t)
	{
		// Same pattern as the default-domain stage: the message names the step that was running
		// when a later exception surfaced.
		GcRootSet((gcroot*)t, "The C++ module failed to load during registration for the unload events.\n");
		RegisterModuleUninitializer(OnDomainUnload);
	}

	internal static void CallAppExitCallbacks()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs the exit callbacks first, then clears the flags. The C runtime is shut down, and its
	/// startup state reset, only when startedCRuntime marks that this module started it.
	/// </summary>
	internal static unsafe int UninitializeDefaultDomain(void* cookie)
	{
		_exit_callback();
		initializedPerProcess = false;
		if (startedCRuntime)
		{
			_cexit();
			// Putting the startup state back to default lets InitializationNeeded report native
			// work as needed again on a later load.
			__native_startup_state = default(__enative_startup_state);
			startedCRuntime = false;
		}
		initializedNative = false;
		return 0;
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	internal static void OnDomainUnload(object source, EventArgs arguments)
	{
		// Runs only once per domain even if raised twice, because the exchange lets only the first
		// caller through. It also runs only after Initialize has completed. The last module
		// instance to unload, when domainCount drops to 0, additionally runs UninitializeIfInitialized.
		if (isInitialized != 0 && Interlocked.Exchange(ref isUnloaded, 1) == 0)
		{
			// The decrement comes before the callbacks, so every instance runs its own domain
			// callbacks and only the one that takes the count to 0 runs the process-wide teardown.
			bool last = Interlocked.Decrement(ref domainCount) == 0;
			_app_exit_callback();
			if (last)
			{
				UninitializeIfInitialized();
			}
		}
	}

	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void Cleanup(CrtImplementationDetails.LanguageSupport* t, Exception innerException)
	{
		// Undoes the increment made in Initialize when initialization fails. Any exception thrown
		// during cleanup is reported together with the original failure through
		// ThrowNestedModuleLoadException rather than replacing it.
		try
		{
			bool last = Interlocked.Decrement(ref domainCount) == 0;
			CallAppExitCallbacks();
			if (last)
			{
				UninitializeIfInitialized();
			}
		}
		catch (Exception ex)
		{
			ThrowNestedModuleLoadException(innerException, ex);
		}
		catch
		{
			ThrowNestedModuleLoadException(innerException, null);
		}
	}

	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void Initialize(CrtImplementationDetails.LanguageSupport* t)
	{
		// flag records whether domainCount was incremented, so that Cleanup only decrements a count that
		// this call raised.
		bool flag = false;
		// The constrained region makes the runtime prepare the handler code ahead of time, so the
		// catch blocks can run even under resource pressure.
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// Stores the generic load message first; a stage that sets its own message replaces
			// it, so the report names the latest stage started.
			GcRootSet((gcroot*)t, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				// Done in a finally so a thread abort cannot land between the increment and
				// setting flag, which would leave Cleanup unsure whether to decrement.
				Interlocked.Increment(ref domainCount);
				flag = true;
			}
			InitializeStages(t);
		}
		catch (Exception ex)
		{
			if (flag)
			{
				Cleanup(t, ex);
			}
			// The message comes from the rooted handle, so it is whatever text was stored last
			// before the failure, not always the generic one.
			ThrowModuleLoadException(GcRootGet((gcroot*)t), ex);
		}
		catch
		{
			if (flag)
			{
				Cleanup(t, null);
			}
			ThrowModuleLoadException(GcRootGet((gcroot*)t), null);
		}
	}

	internal unsafe static CrtImplementationDetails.LanguageSupport* ConstructLanguageSupport(CrtImplementationDetails.LanguageSupport* t)
	{
		// A LanguageSupport must be constructed before Initialize or any GcRootSet uses it, since
		// those read the handle stored here; DestroyLanguageSupport frees it.
		GcRootCreate((gcroot*)t);
		return t;
	}

	internal unsafe static void DestroyLanguageSupport(CrtImplementationDetails.LanguageSupport* t)
	{
		GcRootFree((gcroot*)t);
	}

	[DebuggerStepThrough]
	internal unsafe static gcroot* GcRootCreate(gcroot* t)
	{
		// Allocates a normal handle with no target; GcRootSet fills in the message later. The
		// handle value is stored as a 32-bit int in the first bytes of t.
		IntPtr intPtr = GCHandle.ToIntPtr(GCHandle.Alloc(null));
		*(int*)t = (int)intPtr;
		return t;
	}

	[DebuggerStepThrough]
	internal unsafe static void GcRootFree(gcroot* t)
	{
		// Rebuilds the handle from the stored int and frees it, then zeroes the slot so the freed
		// value is not read again.
		IntPtr intPtr = new IntPtr(*(int*)t);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)t = 0;
	}

	[DebuggerStepThrough]
	internal unsafe static gcroot* GcRootSet(gcroot* t, string message)
	{
		IntPtr intPtr = new IntPtr(*(int*)t);
		GCHandle gCHandle = (GCHandle)intPtr;
		// Replaces the target instead of allocating a new handle, so every stage message reuses
		// one handle for the life of the LanguageSupport.
		gCHandle.Target = message;
		return t;
	}

	internal unsafe static string GcRootGet(gcroot* t)
	{
		IntPtr intPtr = new IntPtr(*(int*)t);
		GCHandle gCHandle = (GCHandle)intPtr;
		// The cast assumes the target is a string or null, which holds while only GcRootSet writes
		// it.
		return (string)gCHandle.Target;
	}

	[DebuggerStepThrough]
	internal unsafe static ValueType GetLockHandle()
	{
		// Returns the handle boxed as a ValueType, or null when no lock handle is stored, so
		// callers can test it against null.
		if (lockHandle != null)
		{
			IntPtr handle = new IntPtr(lockHandle);
			return GCHandle.FromIntPtr(handle);
		}
		return null;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockInitialized()
	{
		return GetLockObject() != null;
	}

	/// <summary>
	/// Reference counted. The first caller creates the lock object and resets the count, and every
	/// caller adds one. Each call must be matched by ReleaseLock, which releases the lock through
	/// FreeLockHandle when the count returns to 0.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void InitializeLock()
	{
		if (!IsLockInitialized())
		{
			object obj = new object();
			lockHandle = null;
			CreateLockHandle(obj);
			lockCount = 0;
		}
		// Every call counts, including the first, so after the first call lockCount is 1 and a
		// single ReleaseLock frees the lock.
		lockCount++;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool EnterLock()
	{
		bool result = false;
		if (IsLockInitialized())
		{
			// Returns false without locking when no lock exists; a caller that got true must call
			// ExitLock, since Monitor.Exit from a thread that does not own the lock throws.
			Monitor.Enter(GetLockObject());
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ExitLock()
	{
		bool result = false;
		if (IsLockInitialized())
		{
			Monitor.Exit(GetLockObject());
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool EnsureLock()
	{
		// Each call raises lockCount, so each successful EnsureLock needs its own ReleaseLock for
		// the lock to be freed.
		InitializeLock();
		return IsLockInitialized();
	}

	[DebuggerStepThrough]
	internal static void ReleaseLock()
	{
		// Frees the lock only when the last registered user releases it; earlier calls just lower
		// the count.
		lockCount--;
		if (lockCount == 0)
		{
			FreeLockHandle();
		}
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (EnsureLock())
		{
			// 128 bytes give room for 32 pointer-sized entries on a 32-bit process (128 / 4 = 32),
			// which matches the size stored below.
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			// The list start is kept encoded; begin equal to end marks an empty list, and the
			// result is 1 only if the lock could be set up.
			__onexitbegin_m = (void**)_encode_pointer(intPtr.ToPointer());
			__onexitend_m = __onexitbegin_m;
			__exit_list_size = 32u;
			result = 1;
		}
		return result;
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		if (EnsureLock())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			// Same layout as _initatexit_m, but this version returns 1 even when EnsureLock fails
			// and the list is not allocated.
			__onexitbegin_app_domain = (void**)_encode_pointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle ThisModuleHandle()
	{
		return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveMethod(delegate*<void*> methodToken)
	{
		// The pointer value is treated as a metadata token of this module and resolved to the
		// method's native entry point; the int cast keeps only its low 32 bits.
		IntPtr intPtr = ThisModuleHandle().ResolveMethodHandle((int)(void*)methodToken).GetFunctionPointer();
		return (delegate*<void*>)intPtr.ToPointer();
	}

	internal unsafe static int AboutDialog(HWND__* hDlg, uint message, uint wParam, int lParam)
	{
		switch (message)
		{
		// 43 is WM_DRAWITEM: the owner-drawn URL buttons are painted from the DRAWITEMSTRUCT
		// passed in lParam.
		case 43:
			DrawURLButton(hDlg, lParam);
			return 0;
		// 272 is WM_INITDIALOG; returning 1 lets the system set the default focus.
		case 272:
			InitURLButton(hDlg, 6001u, 0);
			InitURLButton(hDlg, 6002u, 0);
			return 1;
		// 273 is WM_COMMAND: the low word of wParam is the control ID and the high word the
		// notification code, which must be 0 (a button click). For example wParam 6002 reaches
		// ClickURLButton for control 6002, while 0x00010001 has a high word of 1 and falls through
		// to return 0.
		case 273:
			int num2 = (ushort)wParam;
			if ((ushort)(wParam >> 16) == 0 && num2 <= 6002)
			{
				if (num2 >= 6001)
				{
					return ClickURLButton(GetDlgItem(hDlg, num2));
				}
				// IDs 1 and 2 are IDOK and IDCANCEL; the dialog ends with that ID as its result.
				// IDs 3 to 6000 are not handled.
				if (num2 > 0 && num2 <= 2)
				{
					EndDialog(hDlg, num2);
					return 1;
				}
			}
			break;
		}
		return 0;
	}

	/// <summary>
	/// On 272 (WM_INITDIALOG) it sets icon resource 102 as the class icon (-34 is GCL_HICONSM). The
	/// change applies to every window of that class, not just this dialog. The dialog ends on any
	/// message it receives, with the low word of wParam as its result.
	/// </summary>
	internal unsafe static int SetGlobalIconProcess(HWND__* hDlg, uint message, uint wParam, int lParam)
	{
		if (message == 272)
		{
			SetClassLongA(hDlg, -34, (int)LoadIconA(hInst, (sbyte*)102));
		}
		EndDialog(hDlg, (ushort)wParam);
		return 1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool GenPassCheckLS(int classID, int raceID)
	{
		// Class 10 and race 9 are rejected with any partner, before the per-class lists are
		// checked.
		if (classID == 10 || raceID == 9)
		{
			return false;
		}
		// Each case lists the races refused for that class; any pair not listed, and any class
		// with no case such as 6, returns true. For example (3, 5) returns false and (3, 2)
		// returns true, while (1, 10) is the only refused pair for class 1.
		switch (classID)
		{
		case 1:
			return raceID != 10;
		case 2:
			switch (raceID)
			{
			case 2:
			case 4:
			case 5:
			case 6:
			case 7:
			case 8:
				return false;
			}
			break;
		case 3:
			switch (raceID)
			{
			case 1:
			case 5:
			case 7:
				return false;
			}
			break;
		case 4:
			if (raceID == 6 || raceID == 11)
			{
				return false;
			}
			break;
		case 5:
			switch (raceID)
			{
			case 2:
			case 6:
			case 7:
				return false;
			}
			break;
		case 7:
			switch (raceID)
			{
			case 1:
			case 3:
			case 4:
			case 5:
			case 7:
			case 10:
				return false;
			}
			break;
		case 8:
			switch (raceID)
			{
			case 2:
			case 3:
			case 4:
			case 6:
				return false;
			}
			break;
		case 9:
			switch (raceID)
			{
			case 3:
			case 4:
			case 6:
			case 8:
			case 11:
				return false;
			}
			break;
		case 11:
			switch (raceID)
			{
			case 1:
			case 2:
			case 3:
			case 5:
			case 7:
			case 8:
			case 10:
			case 11:
				return false;
			}
			break;
		}
		return true;
	}

	internal unsafe static void StatusBarProgress(int Maximal)
	{
		// The percentage is tick / Maximal * 100, truncated when sent: with Maximal 3 the first
		// call sends 33 and the second 66. On the call that reaches Maximal it sends 100 and
		// resets the tick to 0, so the next run starts over. With Maximal 0 the first call already
		// hits that branch, so the division result is never used.
		PercentageTick++;
		float num = (float)((double)(float)PercentageTick / (double)(float)Maximal * 100.0);
		if (PercentageTick >= Maximal)
		{
			num = 100f;
			PercentageTick = 0;
		}
		// 1026 is PBM_SETPOS on progress control 7020, whose range StatusBarInit sets to 0 to 100.
		SendDlgItemMessageA(hwndMain, 7020, 1026u, (uint)num, 0);
	}

	internal unsafe static void StatusBarInit()
	{
		// 1030 is PBM_SETRANGE32 with 0 as the minimum (wParam) and 100 as the maximum (lParam);
		// the position is then set to 0 and the shared tick cleared so StatusBarProgress starts
		// from zero.
		SendDlgItemMessageA(hwndMain, 7020, 1030u, 0u, 100);
		SendDlgItemMessageA(hwndMain, 7020, 1026u, 0u, 0);
		PercentageTick = 0;
	}

	internal unsafe static void ProgressbarAnimeStop()
	{
		// 1034 is PBM_SETMARQUEE; wParam 0 stops the animation before the style is changed.
		SendDlgItemMessageA(hwndMain, 7020, 1034u, 0u, 0);
		// -16 is GWL_STYLE; masking with -9 clears bit 8, PBS_MARQUEE, so the bar goes back to
		// showing a normal position.
		uint num = (uint)(GetWindowLongA(GetDlgItem(hwndMain, 7020), -16) & -9);
		SetWindowLongA(GetDlgItem(hwndMain, 7020), -16, (int)num);
	}

	/// <summary>
	/// Subclass procedure. On 32 (WM_SETCURSOR) it sets the custom cursor and returns without
	/// calling the previous procedure, so the default cursor does not replace it. All other
	/// messages go to the saved procedure oldButtonWndProc.
	/// </summary>
	internal unsafe static int CursorWndProc(HWND__* hwnd, uint msg, uint wParam, int lParam)
	{
		if (msg == 32)
		{
			SetCursor(hHandCursor);
			return 0;
		}
		return CallWindowProcA(oldButtonWndProc, hwnd, msg, wParam, lParam);
	}

	internal unsafe static void LoadDefaultFont()
	{
		// 17 is DEFAULT_GUI_FONT; a stock object is owned by the system and need not be deleted.
		hFont = (HFONT__*)GetStockObject(17);
	}

	internal unsafe static void TableChange()
	{
		// The page recorded in oldTabPage is handed to SetVis before that field is overwritten, so
		// the previous page is switched out first.
		SetVis(oldTabPage, 0);
		// 4875 is TCM_GETCURSEL, which returns the index of the selected tab, or -1 if none is
		// selected.
		int num = SendMessageA(hwndTab, 4875u, 0u, 0);
		SetVis(num, 5);
		oldTabPage = num;
		UpdateWindow(hwndTab);
	}
}
