/*
 * Checks the state in which the window starts. TwoSolutions seeds an older and a newer solution of
 * one REF model; the newer one has cases Base and Hot, with SOB values of 0.0 and 7.5. The test
 * reads the solution, node and case controls, the red KPI report and the host calls.
 * LogWindowTests reuse the same data.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.Tests
{
	public class StartTests
	{
		// Two standard solutions; in the newest one, case 2 crosses its red level.
		public const string TwoSolutions = @"
INSERT INTO PrSolution VALUES (1, 1, '2026-01-05 08:00:00', 'old'), (2, 1, '2026-02-07 09:00:00', 'new');
INSERT INTO PrModel VALUES (1, 1, 'REF', 0, 'R', 'Refinery', 1), (2, 1, 'REF', 0, 'R', 'Refinery', 1);
INSERT INTO PrCase VALUES (1, 1, 'Old'), (2, 1, 'Base'), (2, 2, 'Hot');
INSERT INTO PrPeriod VALUES (1, 1, 1, '1', 'P1', 30), (2, 1, 1, '1', 'P1', 30), (2, 2, 1, '1', 'P1', 30);
INSERT INTO PrKpi VALUES (2, 1, 1, 3, 'SOB', 'SOB', 'Streams', 1, 5, 1), (2, 2, 1, 3, 'SOB', 'SOB', 'Streams', 1, 5, 1);
INSERT INTO PrKpiValue VALUES (2, 1, 1, 1, 3, 0.0), (2, 2, 1, 1, 3, 7.5);";

		[Fact]
		public void TheHostStartsTheWindowOnItsNewestSolution()
		{
			using (Window window = new Window(TwoSolutions))
			{
				window.Ui(() =>
				{
					ComboBox solutions = window.Find<ComboBox>("cboSolution");
					// Solutions follow "All solutions" newest first, and the newest, at index 1,
					// is selected.
					Assert.Equal(new[] { "All solutions", new DateTime(2026, 2, 7, 9, 0, 0).ToString(), new DateTime(2026, 1, 5, 8, 0, 0).ToString() },
						solutions.Items.Cast<object>().Select(item => item.ToString()));
					Assert.Equal(1, solutions.SelectedIndex);
					Assert.Equal(new[] { "All nodes", "REF" }, window.Find<ComboBox>("cboNode").Items.Cast<object>().Select(item => item.ToString()));

					TreeNodeCollection cases = window.Find<TreeView>("tvwCase").Nodes;
					Assert.Equal(new[] { "1 - Base", "2 - Hot" }, cases.Cast<TreeNode>().Select(node => node.Text));
					// Only case 2, which crosses its red level, starts checked.
					Assert.Equal(new[] { false, true }, cases.Cast<TreeNode>().Select(node => node.Checked));

					ListView report = window.Find<ListView>("lvwReport");
					Assert.Equal("2", report.Items.Cast<ListViewItem>().Single().Text);
					Assert.Equal("Streams out of balance", report.Columns[1].Text);
				});
				// The constructor waits for SetCurrentCase, which follows UIReady.
				Assert.Equal(new[] { "UIReady", "SetCurrentCase 1" }, window.HostCalls);
			}
		}
	}
}
