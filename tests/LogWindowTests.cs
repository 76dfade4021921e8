/*
 * Tests the diagnostic nodes that read the model folder's log and warn files. Each test opens a
 * Window on the two-solution database of StartTests with cases 1 and 2 applied. Before the window
 * shows, a set-up action writes lp.log and the per-case warn files, or switches the doctor to
 * XSLP. The test then selects a tree node and compares the child window's rows cell by cell, with
 * colours read as cell texts such as "3-Red". Some tests also check greyed-out nodes, message
 * boxes, the settings file written on close and the calls made to host events.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.Tests
{
	public class LogWindowTests
	{
		// The log of the newest solution of StartTests (a standard model, cases 1 and 2): case 1
		// has a property at its maximum in its first pass and one at its minimum in its last, with
		// an error distribution of 1.5; case 2 has none in its only pass, and a distribution of 1.05.
		private static void WriteLogs(Window window, PimsDoctor doctor)
		{
			// Each "BUILDING RECURSION DATA" line starts a pass and each "RECURSION NO." line ends
			// one. The MAX line therefore falls in case 1's pass 1 and the MIN line in its pass 2,
			// which the tests expect as pass numbers 1 and 2.
			window.Write("lp.log",
				"BUILDING RECURSION DATA FOR CASE 1",
				"CHANGE TO SUL IN GSLBLD LIMITED BY MAX PROPERTY VALUE",
				"RECURSION NO.  1   CASE:  1",
				"BUILDING RECURSION DATA FOR CASE 1",
				"CHANGE TO RON IN GSLBLD LIMITED BY MIN PROPERTY VALUE",
				"DISTRIBUTION NAP TO REFFEED VALUE 1.5 EXCEEDS 1.00",
				"RECURSION NO.  2   CASE:  1",
				"BUILDING RECURSION DATA FOR CASE 2",
				"DISTRIBUTION DSL TO HDSFEED VALUE 1.05 EXCEEDS 1.00",
				"RECURSION NO.  1   CASE:  2");
			// The doctor's WarnLog is x.warn, and the multipath test expects case 1's message from
			// x01.warn and an empty message for case 2 from x02.warn.
			window.Write("x01.warn", "Fixed Multi-Path STREAM01 & STREAM02 for Distribution ABC to DEF");
			window.Write("x02.warn", "no multi-path");
		}

		// An XSLP run: case 1 reports a maximum infeasibility in both its iterations, case 2 none.
		private static void WriteXslpRun(Window window, PimsDoctor doctor)
		{
			// Both cases point at the same XSLP_Control.log section under the model path. Case 1
			// has iterations 0 and 1, each after a maximum-infeasibility line. Case 2 has one
			// iteration and no such line.
			string section = "Log File: " + Path.Combine(window.ModelPath, "XSLP_Control.log");
			window.Write("lp.log",
				"COMMENCE PROCESSING CASE 1", section,
				"Infeasibility is 2.5E-3", "Maximum infeasibility in equation RBAL1",
				"   0   1.2345E+004   1.0000E+000   3.0000E-003   1.0000E+000   3",
				"Infeasibility is 1.5E-3", "Maximum infeasibility in equation RBAL2",
				"   1   1.2345E+004   1.0000E+000   3.0000E-003   1.0000E+000   2",
				"COMMENCE PROCESSING CASE 2", section,
				"   0   1.2345E+004   1.0000E+000   3.0000E-003   1.0000E+000   0");
			// With both flags set, the XSLP test expects the XSLP node enabled and the
			// error-distribution and multipath nodes disabled.
			doctor.UseXNLP = true;
			doctor.UseXSLP = true;
		}

		/// <summary>
		/// A node counts as disabled when its text is gray. Single throws if no node at any level
		/// of the tree, or more than one, has this text.
		/// </summary>
		private static bool Disabled(Window window, string node)
		{
			return window.Ui(() => Window.AllNodes(window.Find<TreeView>("tvwDiagnostic").Nodes).Single(n => n.Text == node).ForeColor == System.Drawing.Color.Gray);
		}

		private static Window Open(Action<Window, PimsDoctor> setUp)
		{
			// The set-up runs before the window shows. The window starts with only case 2 checked,
			// so checking both cases enables Apply and reloads.
			Window window = new Window(StartTests.TwoSolutions, setUp);
			window.UseCases(1, 2);
			return window;
		}

		[Fact]
		public void PropertiesAtMinMaxAreRedInTheLastPassYellowBeforeAndGreenWithout()
		{
			using (Window window = Open(WriteLogs))
			{
				string[][] rows = window.Rows(window.Select("Properties at min/max"));
				// Case 1's pass 1 is not its last pass, so its MAX row is yellow. The MIN row of
				// pass 2 is red. Case 2 has no limited property and gets one green row with empty
				// cells.
				Assert.Equal(new[] { "1", "1", "GSLBLD", "SUL", "2-Yellow", "MAX" }, rows[0]);
				Assert.Equal(new[] { "1", "2", "GSLBLD", "RON", "3-Red", "MIN" }, rows[1]);
				Assert.Equal(new[] { "2", "1", "", "", "1-Green", "" }, rows[2]);
			}
		}

		[Fact]
		public void ErrorDistributionFilterColoursRowsAndIsSavedInTheSettings()
		{
			using (Window window = Open(WriteLogs))
			{
				FormChild child = window.Select("Error distributions");
				// Both distributions, 1.5 and 1.05, are red under the filter the window starts
				// with.
				Assert.Equal(new[] { "3-Red", "3-Red" }, Window.Column(window.Rows(child), 4));
				// Built as an Action so the same steps can run through Ui, or through MessageOf,
				// which runs them asynchronously and closes the message box they raise.
				Func<string, Action> apply = text => () =>
				{
					child.Controls.Find("textBox1", true).Single().Text = text;
					((Button)child.Controls.Find("button1", true).Single()).PerformClick();
				};
				// With filter 1.2, the 1.5 row stays red and the 1.05 row turns yellow.
				window.Ui(apply("1.2"));
				Assert.Equal(new[] { "3-Red", "2-Yellow" }, Window.Column(window.Rows(child), 4));
				Assert.Equal("The filter has to be re-entered since it is not within the allowable range.", window.MessageOf(apply("0.5")));
				Assert.StartsWith("The value is not recognized: ", window.MessageOf(apply("x")));

				// The settings are written on close and keep 1.2, the last accepted value, not the
				// rejected 0.5 or "x".
				window.Close();
				Assert.Contains("<ErrDistribFilter>1.2</ErrDistribFilter>", window.Settings);
			}
		}

		[Fact]
		public void XslpListsMaximumInfeasibilitiesOfAnXslpRunForTheNewestSolution()
		{
			using (Window window = Open(WriteXslpRun))
			{
				string[][] rows = window.Rows(window.Select("XSLP"));
				// Case 1 gives rows for iterations 0 and 1; case 2 gives one row with an empty
				// iteration.
				Assert.Equal(new[] { "1", "1", "2" }, Window.Column(rows, 0));
				Assert.Equal(new[] { "0", "1", "" }, Window.Column(rows, 1));
				// As with properties, case 1's earlier iteration is yellow, its last is red, and
				// case 2 is green.
				Assert.Equal(new[] { "2-Yellow", "3-Red", "1-Green" }, rows.Select(row => row.Last()));
				Assert.True(Disabled(window, "Error distributions"));
				Assert.True(Disabled(window, "Multipath detection"));

				// Index 2 is the older solution, listed after "All solutions" and the newest.
				window.Ui(() => window.Find<ComboBox>("cboSolution").SelectedIndex = 2);
				Assert.True(Disabled(window, "XSLP"));
			}
			using (Window window = Open(WriteLogs))
			{
				// Without the XSLP flags the XSLP node is disabled. For the older solution, the
				// log-based nodes are disabled as well.
				Assert.True(Disabled(window, "XSLP"));
				window.Ui(() => window.Find<ComboBox>("cboSolution").SelectedIndex = 2);
				Assert.True(Disabled(window, "Properties at min/max"));
				Assert.True(Disabled(window, "Error distributions"));
			}
		}

		[Fact]
		public void MultipathDetectionReadsTheWarnFileOfEachCase()
		{
			using (Window window = Open(WriteLogs))
			{
				string[][] rows = window.Rows(window.Select("Multipath detection"));
				Assert.Equal(new[] { "1", "Fixed Multi-Path STREAM01 & STREAM02 for Distribution ABC to DEF", "2-Yellow" }, rows[0]);
				Assert.Equal(new[] { "2", "", "1-Green" }, rows[1]);
			}
		}

		[Fact]
		public void MissingLogFilesGiveOneWarningEach()
		{
			// Only lp.log is renamed to a missing file. The constructor closes the one warning box
			// raised while loading and keeps its text in Messages.
			using (Window window = Open((w, d) => d.LpOptimizerLog = "missing.log"))
			{
				Assert.Equal(new[] { "Cannot load data because file 'missing.log' does not exist in the model directory." }, window.Messages);
				Assert.Empty(window.Rows(window.Select("Properties at min/max")));
				// The missing warn file is reported only when its node is selected.
				Assert.Equal("Cannot load data because file 'x.warn' does not exist in the model directory.",
					window.MessageOf(() => window.Select("Multipath detection")));
			}
		}

		[Fact]
		public void PdistTableAsksTheHostAgainOnApply()
		{
			using (Window window = Open(null))
			{
				// Only the REF entry matters, as the database holds just a REF model; PDIST false
				// shows as a yellow "No".
				window.PdistXml = "<Models><Model Name=\"REF\" PDIST=\"false\"/><Model Name=\"OTHER\" PDIST=\"true\"/></Models>";
				FormChild child = window.Select("PDIST table");
				Assert.Equal(new[] { new[] { "2-Yellow", "No" } }, window.Rows(child));
				window.PdistXml = "<Models><Model Name=\"REF\" PDIST=\"true\"/></Models>";
				// Changing the cases makes Apply reload, which asks the host for the PDIST XML
				// again, so the expected count is two calls.
				window.UseCases(1);
				Assert.Equal(new[] { new[] { "1-Green", "Yes" } }, window.Rows(child));
				Assert.Equal(2, window.HostCalls.Count(call => call == "GetPDIST"));
			}
		}

		[Fact]
		public void HostWindowsGetBackTheHandleTheyGaveBefore()
		{
			using (Window window = Open(null))
			{
				// The host stub returns the old handle plus 7. The first open passes 0 and gets 7,
				// and the second passes back 7.
				window.Select("Marginal value analysis");
				window.Select("Marginal value analysis");

				FormChild child = window.Select("Streams out of balance");
				window.Ui(() =>
				{
					ListView list = Window.AllListViews(child).First();
					list.Items[1].Selected = true;
					// OnDoubleClick is protected, so it is invoked through reflection. Each call
					// passes the infeasibility window's last handle, first 0 and then 5.
					typeof(Control).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { EventArgs.Empty });
					typeof(Control).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { EventArgs.Empty });
				});
				Assert.Equal(new[] { "OpenSolutionStatusWindow 0", "OpenSolutionStatusWindow 7", "OpenInfeasibilityWindow 0", "OpenInfeasibilityWindow 5" },
					window.HostCalls.Where(call => call.StartsWith("Open")));
			}
		}

		[Fact]
		public void SettingsAreReadOnFirstUseAndWrittenWhenTheWindowCloses()
		{
			// The settings file is written before the window shows, so the first child window
			// opened reads DjFilter 5 and the maximized state.
			using (Window window = new Window(StartTests.TwoSolutions, (w, d) => w.Write("PimsDoctorSettings.xml",
				"<?xml version=\"1.0\"?>", "<PimsDoctorSettings><DjFilter>5</DjFilter><MdiChildMaximized>true</MdiChildMaximized></PimsDoctorSettings>")))
			{
				FormChild child = window.Select("Error vectors at bound");
				Assert.Equal(FormWindowState.Maximized, window.Ui(() => child.WindowState));
				Assert.Equal("5", window.Ui(() => child.Controls.Find("textBox1", true).Single().Text));
				// Restoring the child changes the state that Close writes back, while the DjFilter
				// value is written unchanged.
				window.Ui(() => child.WindowState = FormWindowState.Normal);
				window.Close();
				Assert.Contains("<MdiChildMaximized>false</MdiChildMaximized>", window.Settings);
				Assert.Contains("<DjFilter>5</DjFilter>", window.Settings);
			}
		}

		[Fact]
		public void ApplyClosesAWindowWhoseNodeBecameDisabled()
		{
			using (Window window = Open(WriteLogs))
			{
				FormChild child = window.Select("Properties at min/max");
				// Ticking the statistics box enables Apply. The test expects the open window of
				// the node disabled by that change to be disposed.
				window.Ui(() => window.Find<CheckBox>("cboxShowStatistics").Checked = true);
				window.Apply();
				Assert.True(window.Ui(() => child.IsDisposed));
			}
		}
	}
}
