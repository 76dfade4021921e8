using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.Tests
{
	public class MenuTests
	{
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
		/// Real X input through xdotool, e.g. "key ctrl+a" or "mousemove 10 20 click 1".
		/// </summary>
		private static void Input(Window window, string command)
		{
			System.Diagnostics.Process.Start("xdotool", command).WaitForExit();
			Thread.Sleep(300);
			window.Ui(() => Application.DoEvents());
		}

		[Fact]
		public void CopyAndSelectAllWorkFromTheKeyboardOnTheActiveList()
		{
			using (Window window = Open())
			{
				Assert.False(Enabled(window, "&Edit", "Select &all"));
				FormChild child = window.Select("Streams out of balance");
				Assert.True(Enabled(window, "&Edit", "Select &all"));
				Assert.False(Enabled(window, "&Edit", "&Copy"));

				// A click on the first row gives the list the keyboard and selects that row.
				System.Drawing.Point firstRow = window.Ui(() =>
				{
					ListView list = window.List(child);
					return list.PointToScreen(list.Items[0].Bounds.Location + new System.Drawing.Size(5, 5));
				});
				Input(window, "mousemove " + firstRow.X + " " + firstRow.Y + " click 1");
				Assert.Equal(1, window.Ui(() => window.List(child).SelectedItems.Count));
				Input(window, "key ctrl+a");
				Assert.Equal(2, window.Ui(() => window.List(child).SelectedItems.Count));
				Assert.True(Enabled(window, "&Edit", "&Copy"));
				Input(window, "key ctrl+c");
				string[] lines = window.Ui(() => Clipboard.GetText()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
				Assert.Equal(window.Rows(child).Select(row => string.Join("\t", row)), lines);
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
				Func<string[]> list = () => window.Ui(() => window.MenuItem("&Window").DropDownItems.OfType<ToolStripMenuItem>()
					.Skip(4).Select(item => (item.Checked ? "* " : "") + item.Text).ToArray());
				Assert.Equal(new[] { "* &1 Streams out of balance", "&2 Solution status" }, list());

				window.Menu("&Window", "&2 Solution status");
				Assert.Same(status, window.Ui(() => window.Form.ActiveMdiChild));
				Assert.Equal(new[] { "* &1 Solution status", "&2 Streams out of balance" }, list());

				window.Menu("&Window", "Tile &vertically");
				Assert.Equal(window.Ui(() => status.Height), window.Ui(() => streams.Height));
				window.Ui(() => streams.Close());
				Assert.Equal(new[] { "* &1 Solution status" }, list());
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
				window.Select("Streams out of balance");
				window.Answer(() => window.Menu("&File", "Page set&up..."), "DialogForm", dialog => ((Button)dialog.AcceptButton).PerformClick());
				int pages = 0;
				window.Answer(() => window.Menu("&File", "Print pre&view..."), "PrintPreviewDialog", dialog =>
				{
					PrintPreviewControl preview = dialog.Controls.OfType<PrintPreviewControl>().Single();
					pages = preview.Rows * preview.Columns;
					dialog.Close();
				});
				Assert.Equal(1, pages);
				window.Answer(() => window.Menu("&File", "&Print..."), "DialogForm", dialog => ((Button)dialog.AcceptButton).PerformClick());
				for (int wait = 0; wait < 100 && !(File.Exists(printed) && new FileInfo(printed).Length > 0); wait++)
				{
					Thread.Sleep(100);
				}
				Assert.True(new FileInfo(printed).Length > 0);
			}
		}

		[Fact]
		public void FileCloseClosesTheWindow()
		{
			using (Window window = Open())
			{
				window.Menu("&File", "&Close");
				Thread.Sleep(500);
				Assert.True(window.Form.IsDisposed);
			}
		}

		[Fact]
		public void TheEmbeddedWindowTellsTheHostItsTitleAndHandleAndAsksItToClose()
		{
			using (Window window = Open(true))
			{
				Assert.Equal("SetTitle Solution Evaluation", window.HostCalls[0]);
				Assert.Equal("SetWindowHandle " + (uint)window.Ui(() => window.Form.Handle), window.HostCalls[1]);
				FormChild child = window.Select("Solution status");
				Assert.Equal("SetTitle Solution status - Solution Evaluation", window.HostCalls.Last(call => call.StartsWith("SetTitle")));
				window.Ui(() => child.Close());
				Assert.Equal("SetTitle Solution Evaluation", window.HostCalls.Last(call => call.StartsWith("SetTitle")));

				window.Menu("&File", "&Close");
				Assert.Equal("CloseMe", window.HostCalls.Last());
				Assert.False(window.Form.IsDisposed);

				// The host refreshes and closes the window from its own thread.
				int calls = window.HostCalls.Count;
				window.Doctor.RefreshUI();
				Thread.Sleep(500);
				Assert.Contains("UIReady", window.HostCalls.Skip(calls));
				window.Close();
				Assert.True(window.Form.IsDisposed);
			}
		}
	}
}
