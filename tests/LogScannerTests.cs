/*
 * Tests of the warn log scanner and the LP optimizer log scanner on small log files written into a
 * temp folder. xUnit makes a new instance for each test, so every test gets its own folder, which
 * Dispose deletes with its contents. A scanner is built on the folder and log name, then
 * CreateDataSource comes before LoadData, and BuildIndex comes before ScanForError or LoadData on
 * the LP log.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource;
using Xunit;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.Tests
{
	public class LogScannerTests : IDisposable
	{
		private readonly string folder = Path.Combine(Path.GetTempPath(), "pimsdoctor-" + Guid.NewGuid().ToString("N"));

		public LogScannerTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		private void Write(string name, params string[] lines)
		{
			// Every line, the last one too, ends in CRLF.
			File.WriteAllText(Path.Combine(folder, name), string.Join("\r\n", lines) + "\r\n");
		}

		/// <summary>
		/// Maps each case ID to its own text, in the form that LoadData takes for cases.
		/// </summary>
		private static Hashtable Cases(params int[] ids)
		{
			Hashtable cases = new Hashtable();
			foreach (int id in ids)
			{
				cases.Add(id, id.ToString());
			}
			return cases;
		}

		[Fact]
		public void WarnScannerReadsOneFilePerCase()
		{
			// The warn name x.warn gets a two-digit case number, so cases 1 and 2 read x01.warn
			// and x02.warn. The fixed multi-path line makes case 1 Yellow with the stream in its
			// message, while case 2 has no such line and stays Green.
			Write("x01.warn", "Fixed Multi-Path STREAM01 & STREAM02 for Distribution ABC to DEF");
			Write("x02.warn", "nothing to say");
			WarnLogScanner scanner = new WarnLogScanner(folder, "x.warn", new[] { 1, 2 });

			scanner.CreateDataSource();
			scanner.LoadData(null, null, null, Cases(1, 2));

			DataView view = scanner.MultiPathView;
			Assert.Equal(2, view.Count);
			view.Sort = "CaseID";
			Assert.Equal((int)KPILevel.Yellow, view[0]["Result"]);
			Assert.Contains("STREAM01", (string)view[0]["Message"]);
			Assert.Equal((int)KPILevel.Green, view[1]["Result"]);
		}

		[Fact]
		public void LpScannerFlagsPropertiesInTheLastPassAndLargeDistributions()
		{
			// Case 1 runs two passes, and its property row at MAX in pass 2 counts as
			// PROPERTYATMINMAX. The distribution value 1.75 passes the filter of 1.5, but case 2's
			// 1.05 does not, so both errors belong to case 1.
			Write("lp.log",
				"BUILDING RECURSION DATA FOR PASS 1",
				"CHANGE TO ABC IN SUL LIMITED BY MIN PROPERTY VALUE",
				"RECURSION NO.  1   CASE:  1",
				"BUILDING RECURSION DATA FOR PASS 2",
				"CHANGE TO DEF IN SUL LIMITED BY MAX PROPERTY VALUE",
				"DISTRIBUTION XYZ TO UVW VALUE 1.75 EXCEEDS 1.00",
				"RECURSION NO.  2   CASE:  1",
				"BUILDING RECURSION DATA FOR PASS 1",
				"DISTRIBUTION XYZ TO UVW VALUE 1.05 EXCEEDS 1.00",
				"RECURSION NO.  1   CASE:  2");
			LpOptimizerLogScanner scanner = new LpOptimizerLogScanner(folder, "lp.log", NodeType.StandardModel, false);
			scanner.BuildIndex();
			scanner.ErrDistribFilter = 1.5;

			string[][] errors = scanner.ScanForError(1);

			Assert.Equal(2, errors.Length);
			Assert.Equal(new[] { "1", "PROPERTYATMINMAX" }, errors[0]);
			Assert.Equal(new[] { "1", "ERRORDISTRIBUTION" }, errors[1]);

			// The warning reads the log again, which the scan has let go.
			scanner.AddTargetType(LpOptimizerLogScanner.TargetType.ErrDistrib);
			Assert.False(scanner.NoErrDistribWarning);
		}

		[Fact]
		public void LpScannerOfAMultiPlantModelFiltersPropertiesByNodeAndPeriod()
		{
			// Only node 11, PLANT_A, is selected, so PLANT_B's RON row is left out. Period 2 of
			// PLANT_A has GSLBLD at MAX and shows Red, while period 1 has no such line and shows
			// Green with an empty property tag.
			Write("lp.log",
				"COMMENCE PROCESSING MODEL PLANT_A",
				"BUILDING RECURSION DATA FOR CASE 1",
				"CHANGE TO SUL IN GSLBLD PERIOD 2 LIMITED BY MAX PROPERTY VALUE",
				"RECURSION PASS:  1   CASE:  1   PERIOD  1",
				"RECURSION PASS:  1   CASE:  1   PERIOD  2",
				"COMMENCE PROCESSING MODEL PLANT_B",
				"BUILDING RECURSION DATA FOR CASE 1",
				"CHANGE TO RON IN GSLBLD PERIOD 1 LIMITED BY MIN PROPERTY VALUE",
				"RECURSION PASS:  1   CASE:  1   PERIOD  1");
			LpOptimizerLogScanner scanner = new LpOptimizerLogScanner(folder, "lp.log", NodeType.MultiPeriodPlantModel, false);
			scanner.AddTargetType(LpOptimizerLogScanner.TargetType.PropMM);
			scanner.BuildIndex();
			scanner.CreateDataSource();
			Hashtable plantA = new Hashtable { { 11, new Node { Description = "PLANT_A" } } };
			Hashtable periods = new Hashtable { { 1, new Period { Tag = "1" } }, { 2, new Period { Tag = "2" } } };

			scanner.LoadData(null, plantA, periods, Cases(1));

			DataView view = scanner.PropMMView;
			view.Sort = "PeriodTag";
			Assert.Equal(2, view.Count);
			Assert.Equal(new object[] { "PLANT_A", "1", "", (int)KPILevel.Green }, new[] { view[0]["ModelName"], view[0]["PeriodTag"], view[0]["PropertyTag"], view[0]["Result"] });
			Assert.Equal(new object[] { "PLANT_A", "2", "GSLBLD", (int)KPILevel.Red, "MAX" }, new[] { view[1]["ModelName"], view[1]["PeriodTag"], view[1]["PropertyTag"], view[1]["Result"], view[1]["Condition"] });

			// Restricting the periods to period 2 leaves only its row.
			scanner.LoadData(null, plantA, new Hashtable { { 2, new Period { Tag = "2" } } }, Cases(1));
			Assert.Equal(1, scanner.PropMMView.Count);
		}
	}
}
