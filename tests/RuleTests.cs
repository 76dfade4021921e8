/*
 * Tests helpers that need no window. They cover the filter strings of data sources, model-type and
 * KPI-description lookups in Global, page-by-page printing of a FlickerFreeListView, and
 * ListViewItemComparer ordering. Hashtables stand for the selections: their keys become the IDs in
 * the filters.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource;
using Xunit;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.Tests
{
	public class RuleTests
	{
		/// <summary>
		/// Built with both base arguments null; only its filter building is used.
		/// </summary>
		private class SaleSource : PimsSaleDataSrc
		{
			public SaleSource() : base(null, null) { }
		}

		/// <summary>
		/// Takes alternating keys and values. An odd count throws IndexOutOfRangeException at the
		/// last key, and a repeated key makes Hashtable.Add throw.
		/// </summary>
		private static Hashtable Table(params object[] pairs)
		{
			Hashtable table = new Hashtable();
			for (int i = 0; i < pairs.Length; i += 2)
			{
				table.Add(pairs[i], pairs[i + 1]);
			}
			return table;
		}

		[Fact]
		public void BuildFilterAddsNodeAndPeriodPartsByModelType()
		{
			SaleSource source = new SaleSource();
			Hashtable nodes = Table(7, new Node { Description = "O'HARE" });
			Hashtable periods = Table(2, new Period { Tag = "2" });

			source.SetModelType(NodeType.StandardModel);
			// A standard model filters only by solution and case.
			Assert.Equal("(SolutionID=3) AND (CaseID=5)",
				source.BuildFilter(Table(3, "s"), nodes, periods, Table(5, "c")));

			source.SetModelType(NodeType.MultiPeriodPlantModel);
			// A multi-period plant model adds the node's Description and the period's Tag,
			// doubling the quote in O'HARE.
			Assert.Equal("(SolutionID=3) AND (CaseID=5) AND (ModelName='O''HARE') AND (PeriodID='2')",
				source.BuildFilter(Table(3, "s"), nodes, periods, Table(5, "c")));
		}

		[Fact]
		public void FiltersJoinSeveralKeysWithOrAndMatchNothingWithoutSelection()
		{
			// Hashtable order is not fixed, so only the parts and the OR are checked.
			string filter = PimsDataSrc.BuildCaseFilter(Table(1, "a", 2, "b"));
			Assert.Contains("CaseID=1", filter);
			Assert.Contains(" OR ", filter);
			Assert.Contains("CaseID=2", filter);

			// With no selection each filter compares with UNKNOWN_VALUE, so no row matches.
			Assert.Equal("CaseID=" + Constant.UNKNOWN_VALUE, PimsDataSrc.BuildCaseFilter(null));
			Assert.Equal("ModelName='" + Constant.UNKNOWN_VALUE + "'", PimsDataSrc.BuildNodeFilter(null));
			Assert.Equal("PeriodID='" + Constant.UNKNOWN_VALUE + "'", PimsDataSrc.BuildPeriodFilter(null));
		}

		[Fact]
		public void ModelTypesAndKpiDescriptions()
		{
			Assert.False(Global.IsMultiPeriodModel(NodeType.StandardModel));
			Assert.True(Global.IsMultiPeriodModel(NodeType.MultiPeriodModel));
			Assert.False(Global.IsMultiPeriodModel(NodeType.MultiPlantModel));
			Assert.True(Global.IsMultiPlantModel(NodeType.MultiPlantModel));
			Assert.False(Global.IsMultiPlantModel(NodeType.MultiPeriodModel));
			Assert.True(Global.IsMultiPlantModel(NodeType.MultiPeriodPlantModel));
			Assert.False(Global.IsModel(NodeType.Depot));

			Assert.Equal("Streams out of balance", Global.GetKpiDescription("SOB"));
			// The lookup is case-sensitive, and unknown or null codes give "User defined".
			Assert.Equal("User defined", Global.GetKpiDescription("sob"));
			Assert.Equal("User defined", Global.GetKpiDescription(null));
		}

		[Fact]
		public void PrintedListsTakeShortRowsAndEndAfterARowTallerThanAPage()
		{
			using (FlickerFreeListView list = new FlickerFreeListView())
			using (Bitmap bitmap = new Bitmap(200, 200))
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				list.Columns.Add("Case", 50);
				list.Columns.Add("Message", 50);
				list.Items.Add("1");
				// One hundred words in a 50-pixel column wrap far beyond the 100-pixel page
				// margin.
				list.Items.Add(new ListViewItem(new[] { "2", string.Join(" ", Enumerable.Repeat("word", 100)) }));
				PrintPageEventArgs page;
				int pages = 0;
				do
				{
					// Fresh arguments for each page, as a print run gives. The loop stops at 10 so
					// that a list which never ends fails instead of hanging.
					page = new PrintPageEventArgs(graphics, new Rectangle(0, 0, 200, 100), new Rectangle(0, 0, 200, 200), null);
					FlickerFreeListView.Print(null, page, list);
					pages++;
				}
				while (page.HasMorePages && pages < 10);
				Assert.Equal(2, pages);
			}
		}

		[Fact]
		public void ComparerOrdersByColumnTypeAndDirection()
		{
			ListViewItem nine = new ListViewItem(new[] { "b", "9", "" });
			ListViewItem ten = new ListViewItem(new[] { "a", "10", "1.5" });
			Type[] types = { typeof(string), typeof(int), typeof(double) };

			// Column 1 is int, so 9 sorts before 10, although "9" would follow "10" as text.
			Assert.True(new ListViewItemComparer(types, false, 1).Compare(nine, ten) < 0);
			Assert.True(new ListViewItemComparer(types, true, 1).Compare(nine, ten) > 0);
			// The per-column array sets column 1 to descending.
			Assert.True(new ListViewItemComparer(types, new[] { false, true, false }, 1).Compare(nine, ten) > 0);
			Assert.True(new ListViewItemComparer(types, false, 0).Compare(nine, ten) > 0);
			// An empty number sorts below every value.
			Assert.True(new ListViewItemComparer(types, false, 2).Compare(nine, ten) < 0);
			// Without types the text is compared ascending.
			Assert.True(new ListViewItemComparer(null, true, 1).Compare(nine, ten) > 0);
		}
	}
}
