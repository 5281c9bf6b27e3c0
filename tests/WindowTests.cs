/*
 * Tests the windows in two ways. Run starts the built program as a separate Mono process, feeds it
 * input lines and matches what it prints. The progress-bar and AboutDialog tests call Module1
 * directly in this process. Run fails the test when the program exits with any code other than 0.
 */
using System.Diagnostics;
using Xunit;

public unsafe class WindowTests
{
	/// <summary>Runs Program.exe under Mono with the user's input lines and returns what it prints.</summary>
	private static string Run(string input)
	{
		var start = new ProcessStartInfo("mono", "\"" + typeof(Module1).Assembly.Location + "\"")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			UseShellExecute = false
		};
		using (Process process = Process.Start(start))
		{
			process.StandardInput.Write(input);
			// Closing input ends the program's input, so ReadToEnd can return; reading all output
			// before WaitForExit keeps a full pipe from blocking the program.
			process.StandardInput.Close();
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			Assert.Equal(0, process.ExitCode);
			return output;
		}
	}

	[Fact]
	public void TabShowsItsPageAndHidesThePageBefore()
	{
		string output = Run("tab 1\ntab 0\ntab 5\n");
		Assert.Contains("tab select 1\nhide Static 0 \"Page 1\"\nshow Static 0 \"Page 2\"\n", output);
		// The last line: tab 5, which does not exist, changes nothing.
		Assert.EndsWith("tab select 0\nhide Static 0 \"Page 2\"\nshow Static 0 \"Page 1\"\n", output);
	}

	[Fact]
	public void ProgressBarCountsPercentagesAndStopsItsMarquee()
	{
		Assert.Equal(1, Module1.InitInstance(null, 1));
		HWND__* bar = Module1.GetDlgItem(Module1.hwndMain, 7020);
		Module1.StatusBarInit();
		int[] positions = new int[5];
		for (int i = 0; i < positions.Length; i++)
		{
			// With a tick of 4, each call adds 100 / 4 = 25 percent; once the bar is at 100, the
			// next call starts over at 25.
			Module1.StatusBarProgress(4);
			// 1032 is PBM_GETPOS.
			positions[i] = Module1.SendMessageA(bar, 1032u, 0u, 0);
		}
		Assert.Equal(new[] { 25, 50, 75, 100, 25 }, positions);
		// A tick of 0 leaves the bar where it is, at 100.
		Module1.StatusBarProgress(0);
		Assert.Equal(100, Module1.SendMessageA(bar, 1032u, 0u, 0));

		// Bit 8 is set here so the assert can show that ProgressbarAnimeStop clears only that bit.
		int style = Module1.GetWindowLongA(bar, -16) | 8;
		Module1.SetWindowLongA(bar, -16, style);
		Module1.ProgressbarAnimeStop();
		Assert.Equal(style & ~8, Module1.GetWindowLongA(bar, -16));
	}

	[Fact]
	public void AboutBoxDrawsAndOpensItsLinks()
	{
		// Id 1 is not a link button, so hovering over it gives the arrow cursor and clicking it
		// ends the dialog with 1.
		string output = Run("command 104\nhover 6001\nclick 6001\nclick 6002\nhover 1\nclick 1\n");
		Assert.Contains("show #32770 103 \"About\" icon 102\n"
			+ "text \"https://example.org/\" color #0000ff underlined\n"
			+ "text \"https://example.org/help\" color #0000ff underlined\n"
			+ "cursor hand\nshell open \"https://example.org/\"\nshell open \"https://example.org/help\"\n"
			+ "cursor arrow\ndialog 103 ends with 1\n", output);
	}

	[Fact]
	public void AboutBoxClosesAsCancelAndLeavesOtherCommands()
	{
		Assert.Contains("dialog 103 ends with 2\n", Run("command 104\nclose\n"));
		// A notification (high word not 0) and an id above 6002 go to the default handling.
		Assert.Equal(0, Module1.AboutDialog(null, 273u, 0x10001u, 0));
		Assert.Equal(0, Module1.AboutDialog(null, 273u, 6003u, 0));
	}
}
