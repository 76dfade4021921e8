/*
 * Tests the main window's menu bar and keyboard handling on the DatabaseWindowTests.Kpis data with
 * cases 1 and 2 applied. The SetTitle, SetWindowHandle and CloseMe events are recorded in
 * HostCalls, and the window can be embedded in a host frame. Some tests send real X input through
 * xdotool and count print jobs with lpstat. These need a display and a print queue whose output
 * the test expects at /tmp/printed.ps. Preview and Answer find WinForms dialogs by type name and
 * read private fields through reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.Tests
{
	public class MenuTests
	{
		/// <summary>
		/// When frame is true, the doctor is shown inside a host Form run on its own thread.
		/// </summary>
		private static Window Open(bool frame = false)
		{
			Window window = new Window(DatabaseWindowTests.Kpis, (w, d) =>
			{
				d.SetTitle += delegate(ref string title) { w.HostCalls.Add("SetTitle " + title); };
				d.SetWindowHandle += delegate(uint handle) { w.HostCalls.Add("SetWindowHandle " + handle); };
				d.CloseMe += delegate { w.HostCalls.Add("CloseMe"); };
			}, frame);
			window.UseCases(1, 2);
			return window;
		}

		private static bool Enabled(Window window, params string[] path)
		{
			return window.Ui(() => window.MenuItem(path).Enabled);
		}

		/// <summary>
		/// Real X input through xdotool, e.g. "key ctrl+a" or "mousemove 10 20 click 1", then waits
		/// until its effect holds on the window's thread.
		/// </summary>
		private static void Input(Window window, string command, Func<bool> effect)
		{
			// The tool has exited before the window has handled the input, so the effect is polled
			// on the window's thread. Until gives up silently after ten seconds, which is why
			// callers assert again afterwards.
			System.Diagnostics.Process.Start("xdotool", command).WaitForExit();
			Window.Until(() => window.Ui(effect));
		}

		/// <summary>
		/// The jobs the printer's queue has had.
		/// </summary>
		private static int PrintJobs()
		{
			// "-W all" lists both completed and pending jobs, so a finished print still counts.
			// The result is the number of non-empty output lines.
			System.Diagnostics.Process lpstat = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("lpstat", "-W all -o")
				{ RedirectStandardOutput = true, UseShellExecute = false });
			string jobs = lpstat.StandardOutput.ReadToEnd();
			lpstat.WaitForExit();
			return jobs.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Length;
		}

		/// <summary>
		/// File > Print preview: checks that the preview made one page from the window's document,
		/// and closes it.
		/// </summary>
		private static void Preview(Window window, FormChild child)
		{
			PrintPreviewDialog preview = null;
			// The answer only captures the dialog and leaves it open for the checks below.
			window.Answer(() => window.Menu("&File", "Print pre&view..."), "PrintPreviewDialog", dialog => preview = (PrintPreviewDialog)dialog);
			// The private page list is filled once the preview has rendered, so the test polls
			// until it is non-empty.
			Func<Array> pages = () => (Array)typeof(PrintPreviewControl).GetField("page_infos", BindingFlags.Instance | BindingFlags.NonPublic)
				.GetValue(preview.PrintPreviewControl);
			Window.Until(() => window.Ui(() => pages() != null && pages().Length > 0));
			// The preview must show the child window's own printDocument, not a copy.
			Assert.Same(typeof(FormChild).GetField("printDocument", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(child),
				window.Ui(() => preview.PrintPreviewControl.Document));
			Assert.Equal(1, window.Ui(() => pages() == null ? 0 : pages().Length));
			window.Ui(() => preview.Close());
		}

		[Fact]
		public void CopyAndSelectAllWorkFromTheKeyboardOnTheActiveList()
		{
			using (Window window = Open())
			{
				// Select all needs an active list window, and Copy stays disabled until rows are
				// selected.
				Assert.False(Enabled(window, "&Edit", "Select &all"));
				FormChild child = window.Select("Streams out of balance");
				Assert.True(Enabled(window, "&Edit", "Select &all"));
				Assert.False(Enabled(window, "&Edit", "&Copy"));

				// A click on the first row gives the list the keyboard and selects that row.
				ListView list = window.List(child);
				// An offset of 5 pixels lands inside the first row's bounds, converted to screen
				// coordinates for xdotool.
				System.Drawing.Point firstRow = window.Ui(() => list.PointToScreen(list.Items[0].Bounds.Location + new System.Drawing.Size(5, 5)));
				Input(window, "mousemove " + firstRow.X + " " + firstRow.Y + " click 1", () => list.SelectedItems.Count == 1);
				Assert.Equal(1, window.Ui(() => list.SelectedItems.Count));
				Input(window, "key ctrl+a", () => list.SelectedItems.Count == 2);
				Assert.Equal(2, window.Ui(() => list.SelectedItems.Count));
				Assert.True(Enabled(window, "&Edit", "&Copy"));
				// The clipboard is expected to hold one CRLF-ended line per row, with cells
				// separated by tabs.
				string[] rows = window.Rows(child).Select(row => string.Join("\t", row)).ToArray();
				Func<string[]> lines = () => Clipboard.GetText().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
				Input(window, "key ctrl+c", () => lines().SequenceEqual(rows));
				Assert.Equal(rows, window.Ui(lines));
			}
		}

		[Fact]
		public void ViewMenuShowsAndHidesThePanesAndFollowsAPaneClosedFromItsTitle()
		{
			using (Window window = Open())
			{
				Func<string, bool> shown = name => window.Ui(() => window.Find<Control>(name).Visible);
				window.Menu("&View", "&Diagnostic tree");
				Assert.False(shown("tvwDiagnostic"));
				Assert.False(window.Ui(() => window.MenuItem("&View", "&Diagnostic tree").Checked));
				window.Menu("&View", "&Diagnostic tree");
				Assert.True(shown("tvwDiagnostic"));

				// The close button in the title of the report pane.
				window.Ui(() => window.Find<Control>("lvwReport").Parent.Parent.Controls.OfType<Label>().Single().Controls.OfType<Button>().Single().PerformClick());
				Assert.False(shown("lvwReport"));
				Assert.False(window.Ui(() => window.MenuItem("&View", "Red &KPI report").Checked));
				window.Menu("&View", "Red &KPI report");
				Assert.True(shown("lvwReport"));
				Assert.True(window.Ui(() => window.MenuItem("&View", "Red &KPI report").Checked));
			}
		}

		[Fact]
		public void WindowMenuListsTheOpenWindowsAndBringsOneToTheFront()
		{
			using (Window window = Open())
			{
				FormChild status = window.Select("Solution status");
				FormChild streams = window.Select("Streams out of balance");
				// Skips the first four menu items, which are commands, to leave the window list,
				// and marks the checked entry with "* ".
				Func<string[]> list = () => window.Ui(() => window.MenuItem("&Window").DropDownItems.OfType<ToolStripMenuItem>()
					.Skip(4).Select(item => (item.Checked ? "* " : "") + item.Text).ToArray());
				Assert.Equal(new[] { "* &1 Streams out of balance", "&2 Solution status" }, list());

				// The active window moves to "&1" and the list is renumbered.
				window.Menu("&Window", "&2 Solution status");
				Assert.Same(status, window.Ui(() => window.Form.ActiveMdiChild));
				Assert.Equal(new[] { "* &1 Solution status", "&2 Streams out of balance" }, list());

				window.Menu("&Window", "Tile &vertically");
				Assert.Equal(window.Ui(() => status.Height), window.Ui(() => streams.Height));
				window.Ui(() => streams.Close());
				Assert.Equal(new[] { "* &1 Solution status" }, list());
				// Once no window is open, both the window list and Print are empty or disabled.
				window.Menu("&Window", "Close &all");
				Assert.Empty(window.Ui(() => window.Form.MdiChildren));
				Assert.Empty(list());
				Assert.False(Enabled(window, "&File", "&Print..."));
			}
		}

		[Fact]
		public void PrintPreviewAndPageSetupOfTheActiveWindow()
		{
			string printed = "/tmp/printed.ps";
			File.Delete(printed);
			using (Window window = Open())
			{
				Assert.False(Enabled(window, "&File", "&Print..."));
				FormChild child = window.Select("Streams out of balance");
				window.Answer(() => window.Menu("&File", "Page set&up..."), "DialogForm", dialog => ((Button)dialog.AcceptButton).PerformClick());
				// Job count before the preview, to show that previewing prints nothing.
				int jobs = PrintJobs();
				Preview(window, child);
				Assert.Equal(jobs, PrintJobs());

				// Accepting the print dialog must add exactly one job and a non-empty output file.
				window.Answer(() => window.Menu("&File", "&Print..."), "DialogForm", dialog => ((Button)dialog.AcceptButton).PerformClick());
				Window.Until(() => PrintJobs() > jobs && File.Exists(printed) && new FileInfo(printed).Length > 0);
				Assert.Equal(jobs + 1, PrintJobs());
				Assert.True(new FileInfo(printed).Length > 0);

				// A preview after a print again goes to the screen, not to the printer.
				Preview(window, child);
				Assert.Equal(jobs + 1, PrintJobs());
			}
		}

		[Fact]
		public void FileCloseClosesTheWindow()
		{
			using (Window window = Open())
			{
				// In a plain start, File > Close disposes the window.
				window.Menu("&File", "&Close");
				Window.Until(() => window.Form.IsDisposed);
				Assert.True(window.Form.IsDisposed);
			}
		}

		[Fact]
		public void TheEmbeddedWindowTellsTheHostItsTitleAndHandleAndAsksItToClose()
		{
			using (Window window = Open(true))
			{
				Assert.Equal("SetTitle Solution Evaluation", window.HostCalls[0]);
				// The embedded window first sends its base title, then its handle.
				Assert.Equal("SetWindowHandle " + (uint)window.Ui(() => window.Form.Handle), window.HostCalls[1]);
				FormChild child = window.Select("Solution status");
				// An active child prefixes its text to the title, and closing it restores the base
				// title.
				Assert.Equal("SetTitle Solution status - Solution Evaluation", window.HostCalls.Last(call => call.StartsWith("SetTitle")));
				window.Ui(() => child.Close());
				Assert.Equal("SetTitle Solution Evaluation", window.HostCalls.Last(call => call.StartsWith("SetTitle")));

				// Inside a frame, File > Close only raises CloseMe and leaves the window to the
				// host.
				window.Menu("&File", "&Close");
				Assert.Equal("CloseMe", window.HostCalls.Last());
				Assert.False(window.Form.IsDisposed);

				// The host refreshes and closes the window from its own thread.
				int calls = window.HostCalls.Count;
				// Called from the test thread, as the host would call it; the refresh ends by
				// raising UIReady.
				window.Doctor.RefreshUI();
				Window.Until(() => window.Ui(() => window.HostCalls.Skip(calls).Contains("UIReady")));
				Assert.Contains("UIReady", window.HostCalls.Skip(calls));
				window.Close();
				Assert.True(window.Form.IsDisposed);
			}
			// A host that sets no title still gets the window.
			using (Window window = new Window(DatabaseWindowTests.Kpis, null, true))
			{
				// With no SetTitle handler the window still loads and raises UIReady.
				Assert.Contains("UIReady", window.HostCalls);
			}
		}
	}
}
