using System;
using System.Runtime.InteropServices;

/// <summary>
/// The C++ runtime's module support that Module1.cs calls but does not hold: its state, the stages
/// of Initialize, the exit lists' runs and the lock's handle. Main brings the module up as the C++
/// runtime does before user code.
/// </summary>
internal partial class Module1
{
	/// <summary>Count of the app domains in which the module is initialized.</summary>
	internal static int domainCount;

	internal static bool initializedPerProcess;

	internal static bool initializedNative;

	/// <summary>Set when this module started the C runtime, so that its unload shuts it down.</summary>
	internal static bool startedCRuntime;

	/// <summary>The per-process exit list's begin and end (both encoded) and size.</summary>
	internal unsafe static void** __onexitbegin_m;

	internal unsafe static void** __onexitend_m;

	internal static uint __exit_list_size;

	internal static uint __native_dllmain_reason = uint.MaxValue;

	internal static uint __native_vcclrit_reason = uint.MaxValue;

	internal static __enative_startup_state __native_startup_state;

	internal unsafe static int Main()
	{
		CrtImplementationDetails.LanguageSupport languageSupport;
		ConstructLanguageSupport(&languageSupport);
		try
		{
			Initialize(&languageSupport);
		}
		finally
		{
			DestroyLanguageSupport(&languageSupport);
		}
		return WinMain((HINSTANCE__*)Marshal.GetHINSTANCE(typeof(Module1).Module), null, null, 10);
	}

	internal unsafe static void InitializeStages(CrtImplementationDetails.LanguageSupport* t)
	{
		if (InitializationNeeded())
		{
			InitializeDefaultAppDomain(t);
		}
		GcRootSet((gcroot*)t, "The C++ module failed to load during appdomain initialization.\n");
		_initatexit_app_domain();
		isInitialized = 1;
		RegisterUnloadHandler(t);
	}

	internal static void InitializePerProcess()
	{
		_initatexit_m();
		initializedPerProcess = true;
	}

	/// <summary>The module has per-process initialization: its exit list.</summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasPerProcess()
	{
		return true;
	}

	/// <summary>This build has no native initializers.</summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasNative()
	{
		return false;
	}

	internal unsafe static void UninitializeIfInitialized()
	{
		if (initializedPerProcess || initializedNative)
		{
			UninitializeDefaultDomain(null);
		}
	}

	internal unsafe static void CreateLockHandle(object obj)
	{
		lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(obj)).ToPointer();
	}

	internal static object GetLockObject()
	{
		ValueType handle = GetLockHandle();
		return (handle == null) ? null : ((GCHandle)handle).Target;
	}

	internal unsafe static void FreeLockHandle()
	{
		((GCHandle)GetLockHandle()).Free();
		lockHandle = null;
	}

	internal unsafe static void _app_exit_callback()
	{
		RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain, ref __exit_list_size_app_domain);
	}

	internal unsafe static void _exit_callback()
	{
		RunExitList(ref __onexitbegin_m, ref __onexitend_m, ref __exit_list_size);
	}

	/// <summary>
	/// Calls the list's entries newest first, frees the list and releases the lock that EnsureLock
	/// took when the list was made. A list that was never made (size 0) is left alone.
	/// </summary>
	internal unsafe static void RunExitList(ref void** begin, ref void** end, ref uint size)
	{
		if (size == 0)
		{
			return;
		}
		void** first = (void**)_decode_pointer(begin);
		for (void** entry = (void**)_decode_pointer(end) - 1; entry >= first; entry--)
		{
			((delegate*<void>)_decode_pointer(*entry))();
		}
		Marshal.FreeHGlobal((IntPtr)first);
		begin = null;
		end = null;
		size = 0u;
		ReleaseLock();
	}
}
