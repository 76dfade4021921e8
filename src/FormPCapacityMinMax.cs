#region Using directives

using System;
using System.Drawing;
using System.Collections;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Data;

using PimsDoctor.Properties;
#endregion

namespace Belnelia.SupplyChain.PIMS.PimsDoctor {
	/// <summary>
	/// This class is a derived class of FormChild for displaying process min/max
  /// data.
	/// </summary>
	public partial class FormPCapacityMinMax : FormChild {
		System.ComponentModel.IContainer components;
		bool needModelName = false;
		bool needPeriodTag = false;
		bool needSolutionDateTime = false;
		bool needSolution = false;

		private System.Type[] columnTypeArr = null;
	
		public FormPCapacityMinMax() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			ControlBorder cfb = new ControlBorder(lvwMM, 1);
			this.Controls.Add(cfb);
			cfb.Dock = DockStyle.Fill;
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPCapacityMinMax));
			this.SuspendLayout();
			// 
			// lvwMM
			// 
			this.lvwMM.BorderStyle = System.Windows.Forms.BorderStyle.None;
			resources.ApplyResources(this.lvwMM, "lvwMM");
			this.lvwMM.FullRowSelect = true;
			this.lvwMM.GridLines = true;
			this.lvwMM.MultiSelect = true;
			this.lvwMM.View = System.Windows.Forms.View.Details;
			this.lvwMM.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvwMM_ColumnClick);
			// 
			// FormPCapacityMinMax
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.lvwMM);
			this.Name = "Process Limit at Min/Max";
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.FormPCapacityMinMax_Load);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The statistics flag is passed to the data source along with the selected solutions,
		/// nodes, periods and cases.
		/// </summary>
		private void LoadData() {
			Hashtable htSolns = this.MdiParent.Selected_Solutions;
			Hashtable htNodes = this.MdiParent.Selected_Nodes;
			Hashtable htPeriods = this.MdiParent.Selected_Periods;
			Hashtable htCases = this.MdiParent.Selected_Cases;
			NodeType currModel = this.MdiParent.ModelType;
			bool bStatistics = this.MdiParent.DisplayType == KPIDisplayType.Statistics;

			this.MdiParent.pimsPCapacityDataSrc.LoadData(
				currModel, bStatistics, htSolns, htNodes, htPeriods, htCases);
		}

		/// <summary>
		/// Rebuilds columns and rows on each call. In statistics mode, consecutive rows with the
		/// same tag, result and activity (and the same period and model when those columns are
		/// shown) fold into one item.
		/// </summary>
		private void PopulateListView() {
			ListViewItem lvi = null;
			KPILevel level;
			Color color;

			// This is a quick hack around a tricky problem. The control form uses
			// FormPCapacity to determine whether pCapacity min/max warning should
			// be shown in the Result tree. Since FormPCapacityMinMax is going
			// to be created anyway from Result tree (private void trvResult_AfterSelect
			// (object sender, TreeViewEventArgs e)) and the same data are used,
			// the checks are skipped for the control form since they would lead
			// to the exact same results.
			if(!this.IsControlForm) {
				needModelName = Global.IsMultiPlantModel(MdiParent.ModelType);
				needPeriodTag = Global.IsMultiPeriodModel(MdiParent.ModelType);
				needSolutionDateTime = (MdiParent.Selected_Solution == Constant.ALL);
			}

			DataView dv = MdiParent.pimsPCapacityDataSrc.DataMMView;

			// An empty view clears the list and returns.
			if(dv == null || dv.Count == 0) {
				this.MdiParent.DisablePCapacityNote();
				lvwMM.Items.Clear();
				lvwMM.Columns.Clear();
				return;
			} else {
				// With data present and no single solution selected (-1), the form closes instead
				// of listing.
				if(needSolutionDateTime) {
					this.Close();
					return;
				}
			}

			bool bStatistics = (MdiParent.DisplayType == KPIDisplayType.Statistics);
			// Statistics mode still counts as all data when the previous display type was all
			// data.
			bool bAllData = (MdiParent.DisplayType == KPIDisplayType.AllData ||
				(bStatistics && MdiParent.LastDisplayType == KPIDisplayType.AllData));

			// Start assembling listview items
			lvwMM.BeginUpdate();
			lvwMM.Items.Clear();
			// The column set depends on model type and display mode; this order must match the
			// order sub-items are added below.
			lvwMM.Columns.Clear();
			lvwMM.Sorting = SortOrder.None;

			ColumnHeader colHeader;

			if(needSolutionDateTime) {
				colHeader = new ColumnHeader();
				colHeader.Text = Resources.SolutionDateTime;
				colHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
				lvwMM.Columns.Add(colHeader);
			}

			if(needModelName) {
				colHeader = new ColumnHeader();
				colHeader.Text = Resources.Model;
				colHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
				lvwMM.Columns.Add(colHeader);
			}

			colHeader = new ColumnHeader(); 
			if(bStatistics) {
				// In statistics mode this column holds the percentage of selected cases instead of
				// a case ID.
				colHeader.Text = Resources.Percentage;
			} else {
				colHeader.Text = Resources.CaseID;
			}
			colHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			lvwMM.Columns.Add(colHeader);

			if(needPeriodTag) {
				colHeader = new ColumnHeader();
				colHeader.Text = Resources.Period;
				colHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
				lvwMM.Columns.Add(colHeader);
			}

			colHeader = new ColumnHeader();
			colHeader.Text = Resources.ProcessCapacity;
			colHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
			lvwMM.Columns.Add(colHeader);

			colHeader = new ColumnHeader();
			colHeader.Text = Resources.Result;
			colHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
			lvwMM.Columns.Add(colHeader);

			colHeader = new ColumnHeader();
			colHeader.Text = Resources.Activity;
			colHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			lvwMM.Columns.Add(colHeader);

			colHeader = new ColumnHeader();
			colHeader.Text = Resources.Min;
			colHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			lvwMM.Columns.Add(colHeader);

			colHeader = new ColumnHeader();
			colHeader.Text = Resources.Max;
			colHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			lvwMM.Columns.Add(colHeader);

			colHeader = new ColumnHeader();
			colHeader.Text = Resources.MarginalValue;
			colHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			lvwMM.Columns.Add(colHeader);

			colHeader = new ColumnHeader();
      colHeader.Text = Resources.Description;
			colHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
			lvwMM.Columns.Add(colHeader);

			if(dv != null && dv.Count != 0) {
				string prevTag = string.Empty;
				string prevResult = string.Empty;
				string prevActivity = string.Empty;
				string periodID = string.Empty, prevPeriodID = string.Empty;
				string modelName = string.Empty, prevModelName = string.Empty;
				string marginalValue;
				string result;

				int caseIDPos = 0;
				int actLimitPos = 0;
				int minLimitPos = 0;
				int maxLimitPos = 0;
				int marginalValuePos = 0;
				int numAtMin = 0, numAtMax = 0, numAtFix = 0, numAtNone = 0;

				int numCases = 0;
				double marginalSum = 0.0;
				int itemIndex = 0;

				bool doStatsLine = false;

				foreach(DataRowView drv in dv) {
					// To calculate the case percent for each tag/result pair,
					// we can't calculate the case percent before reaching this
					// tag/result pair yet, or we may have imcompleted case. It
					// is possible if certain model has no data for this tag, or
					// for certain period, or for certain unit.
					// The num of cases approach is only good for non multi-period
					// models. For multi-period models, the num of case is 
					// different for different pairs.
					if(prevTag == drv["Tag"].ToString()) {
						numCases = MdiParent.Selected_Cases.Count;
					}

					marginalValue = drv["MarginalValue"].ToString();
					string activity = drv["Activity"].ToString();
					string minLimit = drv["MinValue"].ToString();
					string maxLimit = drv["MaxValue"].ToString();

					// Limits are compared as text. Equal to min only gives Red/MIN, to max only
					// Green/MAX, to both Yellow/FIX; a value equal to neither stays Yellow/FIX.
					level = KPILevel.Yellow;
					if(activity == minLimit) {
						level = KPILevel.Red;
					}

					if(activity == maxLimit) {
						level = (level == KPILevel.Red) ? KPILevel.Yellow : KPILevel.Green;
					}

					switch(level) {
					case KPILevel.Yellow:
						result = "FIX";
						break;
					case KPILevel.Green:
						result = "MAX";
						break;
					default:
						// level == KPILevel.Red
						result = "MIN";
						break;
					}

					// Only the exact text "0" counts as a zero marginal value; such rows are
					// dropped unless all data is shown.
					if(marginalValue == "0") {
						if(bAllData) {
							// For the "all data lines" option, we also want to show
							// those process limits with 0.0 shadow price value.
							// So I distinguish them as an independent result type apart
							// from yellow and red.
							level = KPILevel.White;
							result = "";
						} else {
							continue;
						}
					} 

					// The control form lists every level regardless of colorChoice, and so does the
					// all-data display for its white rows.
					if(!IsControlForm && level != KPILevel.White &&
						!((level == KPILevel.Green &&
						(colorChoice & ColorChoice.Green) == ColorChoice.Green) ||
						(level == KPILevel.Yellow &&
						(colorChoice & ColorChoice.Yellow) == ColorChoice.Yellow) ||
						(level == KPILevel.Red &&
						(colorChoice & ColorChoice.Red) == ColorChoice.Red))) {
						continue;
					}
			
					// A continuation needs statistics mode and must directly follow a listed row
					// with the same tag, result and activity.
					doStatsLine = (bStatistics && prevTag == drv["Tag"].ToString() && 
						prevResult == result && prevActivity == activity);

					if(needPeriodTag) {
						periodID = drv["PeriodID"].ToString();
						doStatsLine &= (prevPeriodID == periodID);
					}

					if(needModelName) {
						modelName = drv["ModelName"].ToString();
						doStatsLine &= (prevModelName == modelName);
					}

					color = (level == KPILevel.Red) ? Color.Red :
						(level == KPILevel.Yellow) ? Color.Yellow : Color.Green;

					// Special for display to show this attribute once
					// caculating the statistics lines.
					if(marginalValue == "0" && bAllData) {
						color = Color.White;
					}

					// Example: with 4 selected cases, three consecutive MIN rows with marginal
					// values 2, 4 and 6 leave one item showing 75.00 percent and an average
					// marginal of 4.0000.
					if(doStatsLine) {
						// MarginalValue must parse as a double in the current culture, or this
						// throws.
						double marginal = double.Parse(marginalValue);

						marginalSum += marginal;

						double percent = 0.0;

						numAtMin ++;
						numAtMax ++;
						numAtFix ++;
						numAtNone ++;

						if(result == "MIN") {
							percent = numAtMin * 100.00;
							marginal = marginalSum / numAtMin;
						} else if(result == "MAX") {
							percent = numAtMax * 100.00;
							marginal = marginalSum / numAtMax;
						} else if(result == "FIX") {
							percent = numAtFix * 100.00;
							marginal = marginalSum / numAtFix;
						} else if(result == "") {
							percent = numAtNone * 100.00;
							marginal = marginalSum / numAtNone;
						}

						numCases = MdiParent.Selected_Cases.Count;

						percent /= numCases;							

						// lvi is the item built for the first row of the run; caseIDPos and
						// marginalValuePos were recorded then.
						ListViewItem.ListViewSubItem lvsi = lvi.SubItems[caseIDPos];
						lvsi.Text = String.Format("{0:n}", percent);

						lvsi = lvi.SubItems[marginalValuePos];
						lvsi.Text = String.Format("{0:F4}", marginal);
					} else {
						// itemIndex works to keep the record of position of
            // sub items, so that later I can update the sub item text
						// string for calculating of the data.
						itemIndex = 0;
						lvi = null;

						// Solution date/time: 
						if(needSolutionDateTime) {
							lvi = lvwMM.Items.Add(MdiParent.Latest_Solution_DateTime);
							lvi.UseItemStyleForSubItems = false;
							itemIndex ++;
						}

						if(needModelName) {
							if(lvi != null) {
								lvi.SubItems.Add(drv["ModelName"].ToString());
							} else {
								lvi = lvwMM.Items.Add(drv["ModelName"].ToString());
								lvi.UseItemStyleForSubItems = false;
							}

							itemIndex ++;
							prevModelName = modelName;
						}

						if(needSolution) {
							if(lvi != null) {
								lvi.SubItems.Add(drv["SolutionID"].ToString());
							} else {
								lvi = lvwMM.Items.Add(drv["SolutionID"].ToString());
								lvi.UseItemStyleForSubItems = false;
							}

							itemIndex ++;
						}

						// Case ID: 
						string caseID = drv["CaseID"].ToString();

						if(bStatistics) {
							Hashtable htCases = MdiParent.Selected_Cases;
							// Each new item starts as one case: with 4 selected cases it shows
							// 25.00.
							double percent = 100.0 / htCases.Count;

							caseID = String.Format("{0:n}", percent);
						}

						if(lvi != null) {
							lvi.SubItems.Add(caseID);
						} else {
							lvi = lvwMM.Items.Add(caseID);
							lvi.UseItemStyleForSubItems = false;
						}
						// Recorded so continuation rows can rewrite this cell and so sort types
						// can be assigned after the loop.
						caseIDPos = itemIndex;

						itemIndex ++;

						// Initializations for subsequent calculation of the stats
						// lines for the pairs of data.
						numAtMin = (level == KPILevel.Red) ? 1 : 0;
						numAtMax = (level == KPILevel.Green) ? 1 : 0;
						numAtFix = (level == KPILevel.Yellow) ? 1 : 0;
						numAtNone = (level == KPILevel.White) ? 1 : 0;
						marginalSum = double.Parse(marginalValue);

						// Period ID: 
						if(needPeriodTag) {
							lvi.SubItems.Add(drv["PeriodID"].ToString());
							prevPeriodID = periodID;
							itemIndex ++;
						}

						// Tag: 
						lvi.SubItems.Add(drv["Tag"].ToString());
						prevTag = drv["Tag"].ToString();
						itemIndex ++;

						// KPI: 
						lvi.SubItems.Add(result, color, color, lvwMM.Font);
						prevResult = result;
						itemIndex ++;

						// Activity: 
						lvi.SubItems.Add(drv["Activity"].ToString());
						prevActivity = activity;
						actLimitPos = itemIndex;
						itemIndex = itemIndex + 1;

						// Min Limit: 
						lvi.SubItems.Add(drv["MinValue"].ToString());
						minLimitPos = itemIndex;
						itemIndex = itemIndex + 1;

						// Max Limit: 
						lvi.SubItems.Add(drv["MaxValue"].ToString());
						maxLimitPos = itemIndex;
						itemIndex = itemIndex + 1;

						// Marginal Value: 
						marginalValue = String.Format("{0:F4}", 
							double.Parse(marginalValue));
						lvi.SubItems.Add(marginalValue);
						marginalValuePos = itemIndex;
						itemIndex = itemIndex + 1;

						// Description: 
						lvi.SubItems.Add(drv["Description"].ToString());
						itemIndex = itemIndex + 1;
					}
				} // End of for each drv

				// Types come from the positions of the last item built. The case column sorts as
				// double in statistics mode and int otherwise; activity, limits and marginal value
				// sort as double. With no listed row, the previous types are kept.
				if(itemIndex > 0) {
					columnTypeArr = new Type[itemIndex];

					for(int i = 0; i < columnTypeArr.Length; i ++) {
						columnTypeArr[i] = typeof(string);
					}

					if(bStatistics) {
						columnTypeArr[caseIDPos] = typeof(double);
          } else {
						columnTypeArr[caseIDPos] = typeof(int);
					}

					columnTypeArr[actLimitPos] = typeof(double);
					columnTypeArr[maxLimitPos] = typeof(double);
					columnTypeArr[minLimitPos] = typeof(double);
					columnTypeArr[marginalValuePos] = typeof(double);
				}
			} 
			
			FlickerFreeListView.AutoSizeListViewColumns(lvwMM);
			lvwMM.EndUpdate();
		}

		public override void Refresh() {
			if(subscriber != null) {
        subscriber.UpdateStatus(Resources.LoadingData);
			}

			LoadData();
			PopulateListView();

			if(subscriber != null) {
        subscriber.UpdateStatus(Resources.Ready);
			}
		}

		private void FormPCapacityMinMax_Load(object sender, System.EventArgs e) {
			Refresh();		
		}

		private void lvwMM_ColumnClick(object sender, ColumnClickEventArgs e)	{
			lvwMM.ListViewItemSorter = new ListViewItemComparer(columnTypeArr,
				lvwMM.SortDescending, e.Column);
		}

		protected override void Print(object sender, PrintPageEventArgs e) {
			// The header uses the form's Name, set in InitializeComponent, not its Text.
			Rectangle headerRect = FormChild.PrintHeader(this.Name, e, this);
			PrintPageEventArgs newEvent = new PrintPageEventArgs(e.Graphics,
				headerRect, e.PageBounds, e.PageSettings);

			FlickerFreeListView.Print(sender, newEvent, lvwMM);
			// Copying HasMorePages back lets printing continue on further pages.
			e.HasMorePages = newEvent.HasMorePages;			
		}
	}
}
