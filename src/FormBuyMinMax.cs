/*
 * Shows purchase rows from the parent window's buy data source in a details list view, marking
 * each row by whether its activity sits at its min, its max or both. Loading the form calls
 * Refresh, which first has the data source load from the parent's current solution, node, period
 * and case selections, then rebuilds the columns and rows from the resulting view. In statistics
 * display, adjacent matching rows merge into one line showing the share of selected cases and the
 * average marginal value. Column types recorded during filling drive sorting when a header is
 * clicked, and Print draws the list below a page header.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;


namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
	public class FormBuyMinMax : FormChild
	{
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// These flags decide which optional columns PopulateListView adds. Outside a control form
		/// they are recomputed from the parent's model type and solution choice on each fill;
		/// otherwise they keep their previous values.
		/// </summary>
		private bool		needModelName;
		private bool		needPeriodTag;
		private bool		needSolutionDateTime;
		private bool		needSolution;
		/// <summary>
		/// Holds one entry per list column, giving the type the sorter compares that column as. It
		/// is rebuilt at the end of each fill that lists at least one line, and otherwise left as
		/// it was.
		/// </summary>
		private Type []		columnTypeArr = null;

		public FormBuyMinMax()
		{
			// The list itself is borderless, so a ControlBorder drawing a single-line border
			// around it is added and docked to fill the form.
			InitializeComponent();
			ControlBorder ctlBorder = 
				new ControlBorder(lvwMM, (int)BorderStyle.FixedSingle);
			this.Controls.Add(ctlBorder);
			ctlBorder.Dock = DockStyle.Fill;
		}

		protected override void Dispose( bool disposing )
		{
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
			base.Dispose( disposing );
		}

		/// <summary>
		/// Hooks the column-click and Load handlers. The form Name set here is also the title Print
		/// passes to the page header.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager _resources = 
				new System.ComponentModel.ComponentResourceManager(typeof(FormBuyMinMax));
			this.SuspendLayout();
			// 
			// lvwMM
			// 
			this.lvwMM.BorderStyle =  BorderStyle.None ;
			_resources.ApplyResources(this.lvwMM, "lvwMM");
			this.lvwMM.FullRowSelect = true;
			this.lvwMM.GridLines = true;
			this.lvwMM.MultiSelect = true;
			this.lvwMM.View = System.Windows.Forms.View.Details;
			this.lvwMM.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(lvwMM_ColumnClick);
			_resources.ApplyResources(this, "$this");
			
			this.Controls.Add(this.lvwMM);
			this.Name = "Purchase at Min/Max";
			ShowInTaskbar = false;
			Load += new System.EventHandler(this.FormBuyMinMax_Load);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Fills the parent's buy data source from the parent's current selections.
		/// PopulateListView reads that source's min/max view afterwards, so this must run first.
		/// </summary>
		private void LoadData()
		{
			Hashtable solutionHash = MdiParent.Selected_Solutions;
			Hashtable nodeHash = MdiParent.Selected_Nodes;
			Hashtable periodHash = MdiParent.Selected_Periods;
			Hashtable caseHash = MdiParent.Selected_Cases;
			NodeType nodeType = MdiParent.ModelType;
			bool statsChoice = (MdiParent.DisplayType == KPIDisplayType.Statistics);
			MdiParent.pimsBuyDataSrc.LoadData(
				nodeType, statsChoice, solutionHash, nodeHash, periodHash, caseHash);
		}

		private void PopulateListView()
		{
			ListViewItem lvwItem = null;
			if (!IsControlForm)
			{
				needModelName = Global.IsMultiPlantModel(MdiParent.ModelType);
				needPeriodTag = Global.IsMultiPeriodModel(MdiParent.ModelType);
				needSolutionDateTime = (MdiParent.Selected_Solution == Constant.ALL);
			}
			// When all solutions are selected, the form closes instead of listing rows.
			if (needSolutionDateTime)
			{
				Close();
				return;
			}

			KPILevel kpiLevel;
			Color clrKPI;

			bool statsChoice = (MdiParent.DisplayType == KPIDisplayType.Statistics);
			// Rows with a zero marginal value are kept only for the all-data display, or for
			// statistics reached from all-data; otherwise they are skipped below.
			bool doShowEmpty = (MdiParent.DisplayType == KPIDisplayType.AllData)
				|| (statsChoice && MdiParent.LastDisplayType == KPIDisplayType.AllData);

			lvwMM.BeginUpdate(); // data changed so disable painting the control
			lvwMM.Items.Clear();
			// Columns are rebuilt on every fill because the optional columns depend on the model
			// type and the display.
			lvwMM.Columns.Clear();
			lvwMM.Sorting = SortOrder.None;
			ColumnHeader lvwColumn;
			// add the columns we need for current model
			if (needSolutionDateTime)
			{
				lvwColumn = new ColumnHeader();
				lvwColumn.Text = global::PimsDoctor.Properties.Resources.SolutionDateTime;
				lvwColumn.TextAlign = HorizontalAlignment.Right;
				lvwMM.Columns.Add(lvwColumn);
			}
			if (needModelName)
			{
				lvwColumn = new ColumnHeader();
				lvwColumn.Text = global::PimsDoctor.Properties.Resources.Model;
				lvwColumn.TextAlign = HorizontalAlignment.Left;
				lvwMM.Columns.Add(lvwColumn);
			}
			// The third column holds the case ID, or, in statistics, the share of selected cases
			// the line stands for.
			lvwColumn = new ColumnHeader();
			if (statsChoice)
			{
				lvwColumn.Text = global::PimsDoctor.Properties.Resources.Percentage;
			}
			else
			{
				lvwColumn.Text = global::PimsDoctor.Properties.Resources.CaseID;
			}
			lvwColumn.TextAlign = HorizontalAlignment.Right;
			lvwMM.Columns.Add(lvwColumn);
			if (needPeriodTag)
			{
				lvwColumn = new ColumnHeader();
				lvwColumn.Text = global::PimsDoctor.Properties.Resources.Period;
				lvwColumn.TextAlign = HorizontalAlignment.Left;
				lvwMM.Columns.Add(lvwColumn);
			}
			lvwColumn = new ColumnHeader();
			lvwColumn.Text = global::PimsDoctor.Properties.Resources.Purchase;
			lvwColumn.TextAlign = HorizontalAlignment.Left;
			lvwMM.Columns.Add(lvwColumn);
			
			lvwColumn = new ColumnHeader();
			lvwColumn.Text = global::PimsDoctor.Properties.Resources.Result;
			lvwColumn.TextAlign = HorizontalAlignment.Left;
			lvwMM.Columns.Add(lvwColumn);
			
			lvwColumn = new ColumnHeader();
			lvwColumn.Text = global::PimsDoctor.Properties.Resources.Activity;
			lvwColumn.TextAlign = HorizontalAlignment.Right;
			lvwMM.Columns.Add(lvwColumn);

			lvwColumn = new ColumnHeader();
			lvwColumn.Text = global::PimsDoctor.Properties.Resources.Min;
			lvwColumn.TextAlign = HorizontalAlignment.Right;
			lvwMM.Columns.Add(lvwColumn);
			
			lvwColumn = new ColumnHeader();
			lvwColumn.Text = global::PimsDoctor.Properties.Resources.Max;
			lvwColumn.TextAlign = HorizontalAlignment.Right;
			lvwMM.Columns.Add(lvwColumn);

			lvwColumn = new ColumnHeader();
			lvwColumn.Text = global::PimsDoctor.Properties.Resources.MarginalValue;
			lvwColumn.TextAlign = HorizontalAlignment.Right;
			lvwMM.Columns.Add(lvwColumn);
			
			lvwColumn = new ColumnHeader();
			lvwColumn.Text = global::PimsDoctor.Properties.Resources.Description;
			lvwColumn.TextAlign = HorizontalAlignment.Left;
			lvwMM.Columns.Add(lvwColumn);
		
			DataView MMView = MdiParent.pimsBuyDataSrc.DataMMView;
			if (MMView != null && MMView.Count > 0)
			{
				string streamID		= string.Empty;
				string lastResultChoice	= string.Empty;
				string activity		= string.Empty;
				string periodID		= string.Empty;
				string oldPeriodID	= string.Empty;
				string modelName	= string.Empty;
				string oldModelName	= string.Empty;

				int	activityColumnNum	= 0;
				int caseColumnNum	= 0;
				int	minColumnNum	= 0;
				int	maxColumnNum	= 0;
				int	valueColumnNum	= 0;

				int minCount		= 0;
				int maxCount		= 0;
				int	fixCount		= 0;
				int	emptyCount		= 0;
				double marginalSum	= 0;

				int columnCount		= 0;
				int caseCount		= 0;
				bool sameGroup = false;
				// Rows are taken in view order, and merging compares each row only with the last
				// line added, so only adjacent matching rows merge.
				foreach (DataRowView tmpSolnRowView in MMView)
				{
					if (streamID == tmpSolnRowView["StreamID"].ToString())
					{
						caseCount = MdiParent.Selected_Cases.Count;
					}
					string marginalValue = tmpSolnRowView["MarginalValue"].ToString();
					string activityValue = tmpSolnRowView["Activity"].ToString();
					string minValue  = tmpSolnRowView["MinValue"].ToString();
					string maxValue  = tmpSolnRowView["MaxValue"].ToString();
					// Values are compared as text, so "5" and "5.0" are not equal. For example,
					// activity 5 with min 0 and max 5 gives Green and "MAX"; activity 5 with min
					// and max both 5 goes Red, then back to Yellow and "FIX"; activity 3 with min
					// 0 and max 5 stays Yellow, also "FIX".
					kpiLevel = KPILevel.Yellow;
					// if activity equal min, status should be red anywhere
					if (activityValue == minValue)
					{
						kpiLevel = KPILevel.Red;
					}
					// if activity equal max, status should be yellow or green
					if (activityValue == maxValue)
					{
						if (kpiLevel == KPILevel.Red)
						{
							kpiLevel = KPILevel.Yellow;
						}
						else
						{
							kpiLevel = KPILevel.Green;
						}
					}

					string resultChoice;
					switch (kpiLevel)
					{
						case KPILevel.Yellow:
							resultChoice = "FIX";
							break;
						case KPILevel.Green:
							resultChoice = "MAX";
							break;
						default:
							resultChoice = "MIN";
							break;
					} // end switch
					// A marginal value whose text is exactly "0" either drops the row or shows it
					// as White with an empty result, depending on doShowEmpty.
					if (marginalValue == "0")
					{
						if (!doShowEmpty) continue;
						kpiLevel = KPILevel.White;
						resultChoice = "";
					}

					if (!IsControlForm)
					{
						// White, which only the all-data display keeps, is always listed.
						if (!(kpiLevel == KPILevel.White ||
							kpiLevel == KPILevel.Green && (colorChoice & ColorChoice.Green) == ColorChoice.Green ||
							kpiLevel == KPILevel.Yellow && (colorChoice & ColorChoice.Yellow) == ColorChoice.Yellow ||
							kpiLevel == KPILevel.Red && (colorChoice & ColorChoice.Red) == ColorChoice.Red))
						{
							continue;
						}
					}

					// Merging happens only in statistics. The row must match the last listed
					// line's stream, result and activity, and also its period and model when those
					// columns exist.
					sameGroup = (statsChoice)
						&& streamID == tmpSolnRowView["StreamID"].ToString()
						&& lastResultChoice == resultChoice
						&& activity == activityValue;

					if (needPeriodTag)
					{
						periodID = tmpSolnRowView["PeriodID"].ToString();
						sameGroup = sameGroup && oldPeriodID == periodID;
					}

					if(needModelName)
					{
						modelName = tmpSolnRowView["ModelName"].ToString();
						sameGroup = sameGroup && oldModelName == modelName;
					}

					clrKPI = (kpiLevel == KPILevel.Red)? System.Drawing.Color.Red: 
						(kpiLevel == KPILevel.Yellow)? System.Drawing.Color.Yellow:System.Drawing.Color.Green;
					if (marginalValue == "0" && doShowEmpty)
					{
						clrKPI = System.Drawing.Color.White;
					}

					// Merged rows update the last line in place through the recorded column
					// indexes. All four counters rise, but only the one matching the result is
					// read, and that one started at 1 for the line's first row. Example with 4
					// selected cases: a second MIN row with marginal values 1.5 then 2.5 gives
					// minCount 2, so 2 × 100 / 4 = 50.00 percent and an average of 4 / 2 = 2.0000.
					if (sameGroup)
					{
						// update percentages and average values
						double value = double.Parse( marginalValue );
						marginalSum += value;
						double casePercent = 0;

						emptyCount++;
						maxCount++;
						minCount++;
						fixCount++;

						if(resultChoice == "MIN")
						{
							casePercent = minCount  * 100.0;
							value = marginalSum / minCount;
						}
						else if(resultChoice == "MAX")
						{
							casePercent = maxCount  * 100.0;
							value = marginalSum/maxCount;
						}
						else if(resultChoice == "FIX")
						{
							casePercent = fixCount  * 100.0;
							value = marginalSum/fixCount;
						}
						else if(resultChoice == "")
						{
							casePercent = emptyCount  * 100.0;
							value = marginalSum/emptyCount;
						}

						caseCount = MdiParent.Selected_Cases.Count;
						casePercent = casePercent/caseCount ;

						// update ListView
						ListViewItem.ListViewSubItem subItem = lvwItem.SubItems[caseColumnNum];
						subItem.Text = string.Format ("{0:n}", casePercent );

						ListViewItem.ListViewSubItem valueSubItem = lvwItem.SubItems[valueColumnNum];
						valueSubItem.Text = string.Format ("{0:F4}", value );
					}
					else
					{
						// This starts a new line. columnCount counts subitems as they are added,
						// so each column's index can be recorded for later merges and for the
						// sorter.
						columnCount = 0;
						lvwItem = null;
						if (needSolutionDateTime)
						{
							lvwItem = lvwMM.Items.Add(MdiParent.Latest_Solution_DateTime);
							// Turning off item style for subitems lets the result cell keep its
							// own colors.
							lvwItem.UseItemStyleForSubItems = false;
							columnCount++;
						}
						if (needModelName)
						{
							if (lvwItem != null)
							{
								lvwItem.SubItems.Add( tmpSolnRowView["ModelName"].ToString());
							}
							else
							{
								lvwItem = lvwMM.Items.Add( tmpSolnRowView["ModelName"].ToString());
								lvwItem.UseItemStyleForSubItems = false;
							}
							oldModelName = modelName;
							columnCount++;
						}
						if (needSolution)
						{
							if (lvwItem != null)
							{
								lvwItem.SubItems.Add(tmpSolnRowView["SolutionID"].ToString());
							}
							else
							{
								lvwItem = lvwMM.Items.Add(tmpSolnRowView["SolutionID"].ToString());
								lvwItem.UseItemStyleForSubItems = false;
							}
							columnCount++;
						}
						string caseID = tmpSolnRowView["CaseID"].ToString();
						if (statsChoice)
						{
							Hashtable caseHash = MdiParent.Selected_Cases;
							// Each row stands for one case, so in statistics a single row shows
							// 100 / case count; for example, 4 selected cases gives 25.00.
							double percentage = 100.0 / caseHash.Count;
							caseID = string.Format ("{0:n}", percentage );
						}
						if (lvwItem != null)
						{
							lvwItem.SubItems.Add(caseID);
						}
						else
						{
							lvwItem = lvwMM.Items.Add( caseID );
							lvwItem.UseItemStyleForSubItems = false;
						}
						caseColumnNum = columnCount++;

						// Seeds the counters and the running sum for later merges; only the
						// counter for this row's level starts at 1.
						minCount = (kpiLevel == KPILevel.Red)? 1:0;
						maxCount = (kpiLevel == KPILevel.Green)? 1:0;
						fixCount = (kpiLevel == KPILevel.Yellow)? 1:0;
						emptyCount = (kpiLevel == KPILevel.White)? 1:0;
						marginalSum = double.Parse( marginalValue );
						if (needPeriodTag)
						{
							lvwItem.SubItems.Add(tmpSolnRowView["PeriodID"].ToString());
							oldPeriodID	= periodID;
							columnCount++;
						}

						lvwItem.SubItems.Add(tmpSolnRowView["Tag"].ToString());
						streamID	= tmpSolnRowView["StreamID"].ToString();
						columnCount++;

						// Back and fore color are both the level color, so the result cell shows
						// as a solid color block.
						lvwItem.SubItems.Add( resultChoice, clrKPI, clrKPI, lvwMM.Font);
						lastResultChoice	= resultChoice;
						columnCount++;

						lvwItem.SubItems.Add(tmpSolnRowView["Activity"].ToString());
						activity= activityValue;
						activityColumnNum = columnCount++;

						lvwItem.SubItems.Add(tmpSolnRowView["MinValue"].ToString());
						minColumnNum = columnCount++;

						lvwItem.SubItems.Add(tmpSolnRowView["MaxValue"].ToString());
						maxColumnNum = columnCount++;

						// Stores the marginal value with four decimals, the same format a later
						// merge writes.
						marginalValue = String.Format("{0:F4}", Double.Parse(marginalValue));
						lvwItem.SubItems.Add(marginalValue);
						valueColumnNum = columnCount++;

						lvwItem.SubItems.Add(tmpSolnRowView["Description"].ToString());
						columnCount++;
					}
				} // end of foreach
			
				// Every line shares one layout, so the last line's column count sizes the type
				// array. The case column sorts as a number: double for percentages, int for case
				// IDs.
				if (columnCount > 0)
				{
					columnTypeArr = new Type[columnCount];
					for (int ii = 0; ii < columnTypeArr.Length; ii++)
					{
						columnTypeArr[ii] = typeof(string);
					}
					if (statsChoice)
					{
						columnTypeArr[caseColumnNum] = typeof(double);
					}
					else
					{
						columnTypeArr[caseColumnNum] = typeof(int);
					}
					columnTypeArr[maxColumnNum] = typeof(double);
					columnTypeArr[minColumnNum] = typeof(double);
					columnTypeArr[activityColumnNum] = typeof(double);
					columnTypeArr[valueColumnNum] = typeof(double);
				}
			}
			// set width of columns to fit the text
			FlickerFreeListView.AutoSizeListViewColumns(lvwMM);
			lvwMM.EndUpdate();
		} 

		/// <summary>
		/// Overrides the control's repaint to reload data and rebuild the list, posting status text
		/// when a subscriber is attached.
		/// </summary>
		public override void Refresh()
		{
			if (subscriber != null) subscriber.UpdateStatus("Loading data...");
			LoadData();
			PopulateListView();
			if (subscriber != null) subscriber.UpdateStatus( "Ready");
		}

		private void FormBuyMinMax_Load(object sender, System.EventArgs e)
		{
			Refresh();

		}

		private void lvwMM_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// Setting the sorter makes the list view sort at once by the clicked column, using
			// that column's recorded type.
			this.lvwMM.ListViewItemSorter = new ListViewItemComparer(this.columnTypeArr,	this.lvwMM.SortDescending, e.Column);
		}
		
		protected override void Print(Object sender, PrintPageEventArgs e)
		{
			// PrintHeader draws the form name and returns the area left below it, and the list
			// prints into that area. HasMorePages is copied back so printing continues onto
			// further pages.
			Rectangle bounds = FormChild.PrintHeader(Name, e, this);
			PrintPageEventArgs printPageArgs = new PrintPageEventArgs(
				e.Graphics, bounds, e.PageBounds, e.PageSettings);
			FlickerFreeListView.Print(sender, printPageArgs, lvwMM);
			e.HasMorePages = printPageArgs.HasMorePages;
		}
	}
}
