/*
 * Tests of the doctor's database window, run on SQLite results built from layered SQL constants
 * that start from StartTests.TwoSolutions and add a third case, min/max rows, KPIs and error
 * vectors. Each test opens a Window over its data, picks a solution or cases, applies, opens a
 * child from the tree and then checks the rows, colours, messages or host calls that come back.
 * Changes to the filters only reach the open children after Apply. The min/max tests also use the
 * KPIDisplayType switch and the statistics box, and the error vector test ends by checking the
 * saved settings.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.Tests
{
	public class DatabaseWindowTests
	{
		// The newest solution of StartTests with a third case, and min/max rows of node 1 in it:
		// LPG at its minimum in cases 1 and 2 (marginal values 2.5 and 3.5) and with no marginal
		// value in case 3; GSL at its maximum in case 1 and fixed in case 2.
		public const string MinMax = StartTests.TwoSolutions + @"
INSERT INTO PrCase VALUES (2, 3, 'Cold');
INSERT INTO PrPeriod VALUES (2, 3, 1, '1', 'P1', 30);
INSERT INTO PrStream VALUES (2, 1, 1, 1, 'LPG'), (2, 2, 1, 1, 'LPG'), (2, 3, 1, 1, 'LPG'), (2, 1, 1, 2, 'GSL'), (2, 2, 1, 2, 'GSL');
INSERT INTO PrSale VALUES (2, 1, 1, 1, 1, 40, 2.5, 40, 100, 'LPG sales'), (2, 2, 1, 1, 1, 40, 3.5, 40, 100, 'LPG sales'),
  (2, 3, 1, 1, 1, 40, 0, 40, 100, 'LPG sales'), (2, 1, 1, 1, 2, 100, 1.5, 10, 100, 'GSL sales'), (2, 2, 1, 1, 2, 55, 1.25, 55, 55, 'GSL sales');
INSERT INTO PrPurchase SELECT * FROM PrSale;
INSERT INTO PrCapacity VALUES (2, 1, 1, 1, 'LPG', 'Unit', 1), (2, 2, 1, 1, 'LPG', 'Unit', 1), (2, 3, 1, 1, 'LPG', 'Unit', 1),
  (2, 1, 1, 2, 'GSL', 'Unit', 1), (2, 2, 1, 2, 'GSL', 'Unit', 1);
INSERT INTO PrCapacityLimit SELECT SolutionID, CaseID, NodeID, PeriodID, StreamID, Activity, MarginalValue, MinValue, MaxValue FROM PrSale;
INSERT INTO PrProcessCapacity SELECT SolutionID, CaseID, ModelID, CapacityID, Tag, Description FROM PrCapacity;
INSERT INTO PrProcessCapacityLimit SELECT * FROM PrCapacityLimit;";

		// FPI and OPI of node 1, and error vectors: RBAL at its upper bound in case 2 (DJ 2.5), RQUA at
		// its lower bound in case 1 (DJ -0.4), a column that is no error vector, and case 3 with
		// none at bound.
		public const string Kpis = MinMax + @"
INSERT INTO PrKpi VALUES (2, 1, 1, 5, 'FPI', 'FPI', 'First pass', 1, 10, 2), (2, 2, 1, 5, 'FPI', 'FPI', 'First pass', 1, 10, 2),
  (2, 1, 1, 6, 'OPI', 'OPI', 'Other pass', 1, 10, 3), (2, 2, 1, 6, 'OPI', 'OPI', 'Other pass', 1, 10, 3);
INSERT INTO PrKpiValue VALUES (2, 1, 1, 1, 5, 2.0), (2, 2, 1, 1, 5, 0.5), (2, 1, 1, 1, 6, 11.0), (2, 2, 1, 1, 6, 0.25);
INSERT INTO PrPrimalColumn VALUES (2, 2, 1, 1, 'RBAL', 'UL', 2.5), (2, 1, 1, 1, 'RQUA', 'LL', -0.4), (2, 1, 1, 1, 'XCOL', 'UL', 9),
  (2, 3, 1, 1, 'RFREE', 'BS', 0);";

		/// <summary>
		/// Index 0 of cboSolution is all solutions, so the case tree lists the cases of every
		/// solution and the period panel shows. Apply then reports a case to the host twice, which
		/// the count of SetCurrentCase calls pins.
		/// </summary>
		[Fact]
		public void AllSolutionsRefillTheFilterAndApplyCallsTheHost()
		{
			using (Window window = new Window(MinMax))
			{
				window.Ui(() =>
				{
					window.Find<ComboBox>("cboSolution").SelectedIndex = 0;
					Assert.Equal(new[] { "1 - Old", "2 - Hot", "3 - Cold" },
						window.Find<TreeView>("tvwCase").Nodes.Cast<TreeNode>().Select(node => node.Text));
					Assert.True(window.Find<Panel>("pnlPeriod").Visible);
					Assert.Equal(new[] { "All periods", "1-P1" }, window.Find<ComboBox>("cboPeriod").Items.Cast<object>().Select(item => item.ToString()));
				});
				window.Apply();
				Assert.Equal(2, window.HostCalls.Count(call => call.StartsWith("SetCurrentCase")));
			}
		}

		[Fact]
		public void CheckingCasesRebuildsThePeriodList()
		{
			using (Window window = new Window(MinMax))
			{
				// With no case checked the period list is empty. Checking case 3 adds "All
				// periods" and one entry built from the PrPeriod row of that case, whose tag '1'
				// and name 'P1' give "1-P1".
				window.CheckCases();
				Assert.Equal(0, window.Ui(() => window.Find<ComboBox>("cboPeriod").Items.Count));
				window.CheckCases(3);
				Assert.Equal(new[] { "All periods", "1-P1" },
					window.Ui(() => window.Find<ComboBox>("cboPeriod").Items.Cast<object>().Select(item => item.ToString()).ToArray()));
				// A standard model has no period filter to show.
				Assert.False(window.Ui(() => window.Find<Panel>("pnlPeriod").Visible));
			}
		}

		[Theory]
		[InlineData("Sale at min/max")]
		[InlineData("Purchase at min/max")]
		[InlineData("Capacity at min/max")]
		[InlineData("Process Limit at min/max")]
		public void MinMaxWindowsShowOneRowPerCaseAndMergeThemWithStatistics(string node)
		{
			using (Window window = new Window(MinMax))
			{
				// Cases 1 and 2 give the MIN rows of LPG (marginal values 2.5 and 3.5, so Red) and
				// the MAX and FIX rows of GSL, where case 2 has min = max = 55 and shows Yellow.
				// Case 3's LPG row has marginal value 0, so it stays out until AllData is set.
				window.UseCases(1, 2, 3);
				FormChild child = window.Select(node);
				string[][] rows = window.Rows(child);
				Assert.Equal(new[] { "1", "2", "1", "2" }, Window.Column(rows, 0));
				Assert.Equal(new[] { "MIN", "MIN", "MAX", "FIX" }, Window.Column(rows, 2));
				Assert.Equal(new[] { "Red", "Red", "Green", "Yellow" }, window.Colours(child, 2));
				// All data adds the limit without a marginal value as a white row.
				window.Ui(() => { window.Form.DisplayType = KPIDisplayType.AllData; child.Refresh(); });
				Assert.Equal(new[] { "Red", "Red", "White", "Green", "Yellow" }, window.Colours(child, 2));

				// With statistics the four case rows merge into three. LPG sits at MIN in 2 of the
				// 3 selected cases, which gives 66.67, and 3.0000 matches the mean of its marginal
				// values 2.5 and 3.5.
				window.Ui(() => window.Find<CheckBox>("cboxShowStatistics").Checked = true);
				window.Apply();
				rows = window.Rows(child);
				Assert.Equal(new[] { "66.67", "LPG", "MIN" }, rows[0].Take(3));
				Assert.Equal("3.0000", rows[0][6]);
				Assert.Equal(3, rows.Length);
			}
		}

		[Fact]
		public void MinMaxWindowsAreRefusedForAllSolutions()
		{
			// Min/max windows need one solution, so choosing all solutions makes the tree
			// selection end in a message and no MDI child opens.
			using (Window window = new Window(MinMax))
			{
				window.Ui(() => window.Find<ComboBox>("cboSolution").SelectedIndex = 0);
				window.Apply();
				Assert.Equal("Please select a solution first, then press the Apply button.",
					window.MessageOf(() => window.Select("Sale at min/max")));
				Assert.Empty(window.Ui(() => window.Form.MdiChildren));
			}
		}

		[Fact]
		public void KpiWindowsListTheLevelValueAndTriggerInReportOrder()
		{
			// A KPI row holds tag, description, solution time, case, level, value, direction and
			// trigger. Case 2 reaches Red with 7.5000, above its trigger of 5.
			using (Window window = new Window(Kpis))
			{
				window.UseCases(1, 2);
				string[][] rows = window.Rows(window.Select("Streams out of balance"));
				Assert.Equal(new[] { "SOB", "Streams", new DateTime(2026, 2, 7, 9, 0, 0).ToString(), "1", "1-Green", "0.0000", "", "" }, rows[0]);
				Assert.Equal(new[] { "2", "3-Red", "7.5000", "Above", "5" }, rows[1].Skip(3));
			}
		}

		[Fact]
		public void UserKpisWithLowerWorseAreBelowTheirLevelAndEqualLevelsAreNeverShown()
		{
			// MARGIN has levels 1000 and 500, falling as it gets worse: 800 is below 1000 and
			// shows Yellow, 400 is below 500 and shows Red. FLAT has two equal levels of 5, and no
			// row for it appears.
			using (Window window = new Window(Kpis + @"
INSERT INTO PrKpi VALUES (2, 1, 1, 7, 'MARGIN', 'MRG', 'Margin', 1000, 500, 4), (2, 2, 1, 7, 'MARGIN', 'MRG', 'Margin', 1000, 500, 4),
  (2, 1, 1, 8, 'FLAT', 'FLT', 'Flat', 5, 5, 5);
INSERT INTO PrKpiValue VALUES (2, 1, 1, 1, 7, 800), (2, 2, 1, 1, 7, 400), (2, 1, 1, 1, 8, 9);"))
			{
				window.UseCases(1, 2);
				// The user defined rows; the OPI rows that the cache lists here too are left aside.
				string[][] rows = window.Rows(window.Select("User defined")).Where(row => row[0] != "OPI").ToArray();
				Assert.Equal(new[] { "MRG", "MRG" }, Window.Column(rows, 0));
				Assert.Equal(new[] { "1", "2-Yellow", "800.0000", "Below", "1000" }, rows[0].Skip(3));
				Assert.Equal(new[] { "2", "3-Red", "400.0000", "Below", "500" }, rows[1].Skip(3));
			}
		}

		[Fact]
		public void FirstAndOtherPassWindowsShowTheirOwnKpi()
		{
			// FPI has levels 1 and 10: case 1's 2.0 lies between them and shows Yellow, case 2's
			// 0.5 stays under 1 and shows Green. OPI's 11.0 passes 10 and shows Red.
			using (Window window = new Window(Kpis))
			{
				window.UseCases(1, 2);
				Assert.Equal(new[] { "2-Yellow", "1-Green" }, Window.Column(window.Rows(window.Select("First pass infeasibilities")), 2));
				Assert.Equal(new[] { "3-Red", "1-Green" }, Window.Column(window.Rows(window.Select("Other pass infeasibilities")), 2));
			}
		}

		[Fact]
		public void CachesReadEmptySelectionsAsOpenAndScanFractionalLevelsInAnyCulture()
		{
			// With a node but no case, period or solution given, the KPI cache still returns two
			// FPI values, both with an empty solution time and period. With no node it returns
			// none. The error vector cache, given nothing, lists three rows of the four primal
			// columns.
			using (Window window = new Window(Kpis + @"
INSERT INTO PrKpi VALUES (2, 1, 1, 9, 'FRACTION', 'FRC', 'Fraction', 0.5, 2.5, 6);
INSERT INTO PrKpiValue VALUES (2, 1, 1, 1, 9, 3.0);"))
			{
				window.Ui(() =>
				{
					Hashtable none = new Hashtable();
					window.Form.KpiCache.CreateDataSource();
					window.Form.KpiCache.LoadData(none, new Hashtable { { 1, new Node { Description = "REF" } } }, none, none);
					ArrayList values, orders;
					window.Form.KpiCache.GetKpiValues("FPI", out values, out orders);
					Assert.Equal(new[] { "", "" }, values.Cast<KPIValue>().Select(value => value.SolutionDateTime + value.PeriodTag));
					window.Form.KpiCache.LoadData(none, none, none, none);
					window.Form.KpiCache.GetKpiValues("FPI", out values, out orders);
					Assert.Empty(values);

					window.Form.ErrorVectorCache.CreateDataSource();
					window.Form.ErrorVectorCache.LoadData(none, none, none, none);
					Assert.Equal(3, window.Form.ErrorVectorCache.ErrorVectorView.Count);

					// Under de-DE the comma is the decimal sign, yet the FRACTION levels 0.5 and
					// 2.5 must still parse, so that the value 3.0 is found above them.
					CultureInfo culture = Thread.CurrentThread.CurrentCulture;
					Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
					try
					{
						Assert.Contains(new[] { "1", "FRACTION" }, window.Form.KpiCache.ScanForError(2));
					}
					finally
					{
						Thread.CurrentThread.CurrentCulture = culture;
					}
				});
			}
		}

		[Fact]
		public void ErrorVectorFilterColoursRowsAndIsSavedInTheSettings()
		{
			// Case 3 has no error vector at bound and shows an empty vector name with Green. RBAL
			// (DJ 2.5) and RQUA (DJ -0.4) are both Red before filtering.
			using (Window window = new Window(Kpis))
			{
				window.UseCases(1, 2, 3);
				FormChild child = window.Select("Error vectors at bound");
				Assert.Equal(new[] { "RBAL", "RQUA", "" }, Window.Column(window.Rows(child), 2));
				Assert.Equal(new[] { "3-Red", "3-Red", "1-Green" }, Window.Column(window.Rows(child), 4));

				// A DJ filter of 1 lowers RQUA to Yellow, since the size of its DJ, 0.4, is under
				// 1, while RBAL's 2.5 stays Red.
				window.Ui(() => child.Controls.Find("textBox1", true).Single().Text = "1");
				window.Ui(() => ((Button)child.Controls.Find("button1", true).Single()).PerformClick());
				Assert.Equal(new[] { "3-Red", "2-Yellow", "1-Green" }, Window.Column(window.Rows(child), 4));

				// Negative and unreadable filters are turned down with a message each.
				window.Ui(() => child.Controls.Find("textBox1", true).Single().Text = "-1");
				Assert.Equal("Please enter a non-negative number.",
					window.MessageOf(() => ((Button)child.Controls.Find("button1", true).Single()).PerformClick()));
				window.Ui(() => child.Controls.Find("textBox1", true).Single().Text = "x");
				Assert.StartsWith("The value is not recognized: ",
					window.MessageOf(() => ((Button)child.Controls.Find("button1", true).Single()).PerformClick()));

				// Closing the window writes the filter of 1 into the settings XML.
				window.Close();
				Assert.Contains("<DjFilter>1</DjFilter>", window.Settings);
			}
		}

		[Fact]
		public void MessageMenuHidesAndShowsTheRowsOfALevel()
		{
			using (Window window = new Window(Kpis))
			{
				window.UseCases(1, 2);
				FormChild child = window.Select("Streams out of balance");
				// Each level item of the Message menu toggles its rows: hiding Red leaves the
				// Green row, hiding Green too leaves none, and showing Red again brings back only
				// the Red row.
				window.Menu("&View", "&Message", "&Red");
				Assert.Equal(new[] { "1-Green" }, Window.Column(window.Rows(child), 4));
				window.Menu("&View", "&Message", "&Green");
				Assert.Empty(window.Rows(child));
				window.Menu("&View", "&Message", "&Red");
				Assert.Equal(new[] { "3-Red" }, Window.Column(window.Rows(child), 4));
			}
		}

		[Fact]
		public void ColumnClicksSortByTheColumnTypeAndThenReverse()
		{
			using (Window window = new Window(Kpis))
			{
				window.UseCases(1, 2);
				FormChild child = window.Select("Streams out of balance");
				// The first click on the value column sorts it as numbers in rising order, and the
				// second click on the same column reverses that order.
				window.ClickColumn(window.List(child), 5);
				Assert.Equal(new[] { "0.0000", "7.5000" }, Window.Column(window.Rows(child), 5));
				window.ClickColumn(window.List(child), 5);
				Assert.Equal(new[] { "7.5000", "0.0000" }, Window.Column(window.Rows(child), 5));
			}
		}
	}
}
