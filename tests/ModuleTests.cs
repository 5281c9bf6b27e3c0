/*
 * Tests the module's start-up and unload through Module1's shared statics. Initialize makes both
 * exit lists, Add puts entries on them the way atexit does, and OnDomainUnload runs the lists and
 * frees them. A separate test checks that the lock's holds are counted.
 */
using System;
using System.Collections.Generic;
using Xunit;

public unsafe class ModuleTests
{
	private static readonly List<string> calls = new List<string>();

	private static void ProcessEntry() => calls.Add("process");

	private static void FirstEntry() => calls.Add("first");

	private static void SecondEntry() => calls.Add("second");

	/// <summary>Adds an entry to an exit list as the C++ runtime's atexit does: encoded.</summary>
	private static void Add(ref void** end, delegate*<void> entry)
	{
		// The list's end is kept encoded, so it is decoded to find the free slot. The entry is
		// encoded because RunExitList decodes each entry before it calls it.
		void** slot = (void**)Module1._decode_pointer(end);
		*slot = Module1._encode_pointer((void*)entry);
		end = (void**)Module1._encode_pointer(slot + 1);
	}

	[Fact]
	public void ModuleStartsAndUnloadsRunningBothExitListsNewestFirst()
	{
		CrtImplementationDetails.LanguageSupport support;
		Module1.ConstructLanguageSupport(&support);
		Module1.Initialize(&support);
		Module1.DestroyLanguageSupport(&support);
		Assert.Equal(1, Module1.isInitialized);
		Assert.Equal(1, Module1.domainCount);
		// These sizes show that both lists were made; RunExitList skips any list whose size is 0.
		Assert.Equal(32u, Module1.__exit_list_size);
		Assert.Equal(32u, Module1.__exit_list_size_app_domain);
		Add(ref Module1.__onexitend_m, &ProcessEntry);
		Add(ref Module1.__onexitend_app_domain, &FirstEntry);
		Add(ref Module1.__onexitend_app_domain, &SecondEntry);

		Module1.OnDomainUnload(null, EventArgs.Empty);

		// The app-domain list runs first, newest entry first, and then the per-process list, which
		// gives second, first, process.
		Assert.Equal(new[] { "second", "first", "process" }, calls);
		Assert.Equal(0, Module1.domainCount);
		Assert.False(Module1.initializedPerProcess);
		Assert.Equal(0u, Module1.__exit_list_size);
		Assert.Equal(0u, Module1.__exit_list_size_app_domain);
		// Each list's run releases one hold on the lock, so together the two runs remove it.
		Assert.False(Module1.IsLockInitialized());
	}

	[Fact]
	public void LockLastsUntilItsLastRelease()
	{
		// Each EnsureLock adds a hold, and the lock stays until a ReleaseLock has matched every
		// hold.
		Assert.True(Module1.EnsureLock());
		Assert.True(Module1.EnsureLock());
		Module1.ReleaseLock();
		Assert.True(Module1.IsLockInitialized());
		Module1.ReleaseLock();
		Assert.False(Module1.IsLockInitialized());
	}

	[Fact]
	public void ClassRaceRule()
	{
		// The results hold whichever way round the arguments come: 2 and 1 gives true both ways,
		// and 1 and 10 gives false both ways.
		Assert.True(Module1.GenPassCheckLS(2, 1));
		Assert.False(Module1.GenPassCheckLS(2, 4));
		Assert.True(Module1.GenPassCheckLS(1, 2));
		Assert.False(Module1.GenPassCheckLS(1, 10));
		Assert.False(Module1.GenPassCheckLS(10, 1));
		Assert.False(Module1.GenPassCheckLS(3, 9));
		Assert.True(Module1.GenPassCheckLS(6, 11));
	}
}
