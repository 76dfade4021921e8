/*
 * Shows key performance indicator values for the selected solutions, nodes, periods and cases in a
 * list, one window per indicator picked by the window title. Refresh, also run on load, builds the
 * shared cache's data source once through a briefly opened connection, then loads values from that
 * cache and fills the list. Each value is rated green, yellow or red against its two thresholds,
 * and only levels enabled in colorChoice are shown. A per-column type array filled while building
 * rows drives column-click sorting, and double-clicking a streams out of balance row asks the
 * parent to open an infeasibility window.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using Belnelia.SupplyChain.DotNet.Util;
using PimsDoctor.Properties;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
	public class FormKpiLegacy : FormChild
	{
		/// <summary>
		/// One entry per visible column, sized 8, 9 or 10 in PopulateListView to match the optional
		/// model and period columns; entries stay null if no row is added.
		/// </summary>
		protected System.Type[]		columnTypeArr; //used in auto sorting
		protected ArrayList kpiValues;
		protected ArrayList reportOrders;
		protected bool needModelName;
		protected bool needPeriodTag;
		/// <summary>
		/// Starts at zero and is replaced by each OpenInfeasibilityWindowEvent call, so the next
		/// call passes back the handle the last one returned.
		/// </summary>
		uint infeasibilityWindowHandle;
		private System.Data.IDbConnection dbConnection;
		private AspenPimsDataSource.OleDbDataObjectFactory oleDbDataObjectFactory;

		#region Windows Controls

		protected FlickerFreeListView lvwKPIs;

		#endregion 

		public FormKpiLegacy()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The "F" format used for the value column takes its precision from this, so 3.14159
			// shows as "3.1416".
			numberFormat.NumberDecimalDigits = 4;

			// The list is passed to a ControlBorder with 1, and that border, not the list, is
			// docked to fill the form.
			ControlBorder controlBorder = new ControlBorder(lvwKPIs, 1);
			this.Controls.Add(controlBorder);
			controlBorder.Dock = System.Windows.Forms.DockStyle.Fill;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( FormKpiLegacy ) );
			this.lvwKPIs = new FlickerFreeListView();
			this.SuspendLayout();
			// 
			// lvwKPIs
			// 
			this.lvwKPIs.BackColor = System.Drawing.SystemColors.Window;
			this.lvwKPIs.BorderStyle = System.Windows.Forms.BorderStyle.None;
			resources.ApplyResources( this.lvwKPIs, "lvwKPIs" );
			this.lvwKPIs.DrawSortingIndicator = true;
			this.lvwKPIs.FullRowSelect = true;
			this.lvwKPIs.GridLines = true;
			this.lvwKPIs.HideSelection = false;
			this.lvwKPIs.Name = "lvwKPIs";
			this.lvwKPIs.UseCompatibleStateImageBehavior = false;
			this.lvwKPIs.View = System.Windows.Forms.View.Details;
			this.lvwKPIs.DoubleClick += new System.EventHandler( this.lvwKPIs_DoubleClick );
			this.lvwKPIs.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler( this.lvwKPIs_ColumnClick );
			// 
			// FormKpiLegacy
			// 
			resources.ApplyResources( this, "$this" );
			this.Controls.Add(this.lvwKPIs);
			this.Name = "FormKpiLegacy";
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler( this.FormKpiLegacy_Load );
			this.ResumeLayout( false );

		}
		#endregion

		/// <summary>
		/// Open database connection managed objects
		/// </summary>
		protected  bool OpenDatabaseConnection()
		{
			try
			{
				// Connection and factory come from the parent window on first use and are kept
				// afterwards.
				if (this.dbConnection == null)
				{
					this.dbConnection = this.MdiParent.DatabaseConnection;
				}
				if (this.oleDbDataObjectFactory == null)
				{
					this.oleDbDataObjectFactory = this.MdiParent.OleDbFactory;
				}	
				// Only a closed connection is opened, so a connection already open or connecting
				// is left as it is.
				if (this.dbConnection.State == System.Data.ConnectionState.Closed)
				{
					this.dbConnection.Open();
				}
				return true;
			}
			catch(Exception exc)
			{
				// Any failure is shown to the user and reported as false, which makes
				// CreateDataSource skip building the cache.
				MessageBox.Show( Resources.Error + ": " + exc.ToString() );
				return false;
			}
		}

		/// <summary>
		/// Close database connection managed objects
		/// </summary>
		protected void CloseDatabaseConnection()
		{
			if (this.dbConnection != null && this.dbConnection.State != System.Data.ConnectionState.Closed)
			{
				this.dbConnection.Close();
			}
		}

		private void LoadData()
		{
			string parameterName;
			// The cache is shared through the parent, so selections are reloaded only when it
			// reports its loaded data as no longer valid.
			if (!this.MdiParent.KpiCache.IsLoadDataValid)
			{
				Hashtable selected_Solutions = this.MdiParent.Selected_Solutions;
				Hashtable selected_Nodes = this.MdiParent.Selected_Nodes;
				Hashtable selected_Periods = this.MdiParent.Selected_Periods;
				Hashtable selected_Cases = this.MdiParent.Selected_Cases;
				this.MdiParent.KpiCache.LoadData(selected_Solutions, selected_Nodes, selected_Periods, selected_Cases);
			}

			// The window title chooses which indicator to fetch; a title matching none of these
			// asks the cache for the unknown-value name.
			switch(this.Text)
			{
				case "Solution status":
					parameterName = Constant.KPI_STATUS;
					break;
				case "Active penalties":
					parameterName = Constant.KPI_PENALTIES;
					break;
				case "Streams out of balance":
					parameterName = Constant.KPI_SOB;
					break;
				case "Utilities out of balance":
					parameterName = Constant.KPI_UOB;
					break;
				case "First pass infeasibilities":
					parameterName = Constant.KPI_FPI;
					break;
				case "Other pass infeasibilities":
					parameterName = Constant.KPI_OPI;
					break;
				default:
					parameterName = Constant.UNKNOWN_VALUE.ToString();
					break;
			}
			this.MdiParent.KpiCache.GetKpiValues( parameterName, out this.kpiValues, out this.reportOrders );
		}

		private void PopulateListView()
		{
			ListViewItem kpi;
			double triggerValue = 0;
			KPILevel mostSevereLevel;
			string condition;
			string triggerText;
			Color color = Color.Green;
			// Model type decides whether the model and period columns are added, giving 8 to 10
			// columns.
			needModelName = Global.IsMultiPlantModel(this.MdiParent.ModelType);
			needPeriodTag = Global.IsMultiPeriodModel(this.MdiParent.ModelType);


			//Sort the kpiValues array by report order value held in reportOrders array
			KPIValue[] kpiArray = new KPIValue[kpiValues.Count];
			string[] reportOrderArr = new string[kpiValues.Count];
			kpiValues.CopyTo(kpiArray);
			reportOrders.CopyTo(reportOrderArr);
			// Sorts the values by their report order strings, so "10" comes before "2".
			Array.Sort(reportOrderArr, kpiArray);

			lvwKPIs.BeginUpdate();
			lvwKPIs.Items.Clear();
			lvwKPIs.Columns.Clear();
			lvwKPIs.Sorting = SortOrder.None; //in case it had sorted earlier
			//Add columns
			ColumnHeader column;
			column = new ColumnHeader();
			column.Text = Resources.Parameter;
			column.TextAlign = HorizontalAlignment.Left;
			lvwKPIs.Columns.Add(column);
			column = new ColumnHeader();
			column.Text = Resources.Text;
			column.TextAlign = HorizontalAlignment.Left;
			lvwKPIs.Columns.Add(column);
			column = new ColumnHeader();
			column.Text = Resources.SolutionDateTime;
			column.TextAlign = HorizontalAlignment.Right;
			lvwKPIs.Columns.Add(column);
			if (needModelName)
			{
				column = new ColumnHeader();
				column.Text = Resources.Model;
				column.TextAlign = HorizontalAlignment.Left;
				lvwKPIs.Columns.Add(column);
			}
			column = new ColumnHeader();
			column.Text = Resources.CaseID;
			column.TextAlign = HorizontalAlignment.Right;
			lvwKPIs.Columns.Add(column);
			if (needPeriodTag)
			{
				column = new ColumnHeader();
				column.Text = Resources.Period;
				column.TextAlign = HorizontalAlignment.Left;
				lvwKPIs.Columns.Add(column);
			}
			column = new ColumnHeader();
			column.Text = Resources.Result;
			column.TextAlign = HorizontalAlignment.Center;
			lvwKPIs.Columns.Add(column);
			column = new ColumnHeader();
			column.Text = Resources.Value;
			column.TextAlign = HorizontalAlignment.Right;
			lvwKPIs.Columns.Add(column);
			column = new ColumnHeader();
			column.Text = Resources.Condition;
			column.TextAlign = HorizontalAlignment.Left;
			lvwKPIs.Columns.Add(column);
			column = new ColumnHeader();
			column.Text = Resources.TriggerValue;
			column.TextAlign = HorizontalAlignment.Right;
			lvwKPIs.Columns.Add(column);

			// Sizes must match the columns added above: 8 fixed plus one each for model and
			// period.
			if (needModelName && needPeriodTag)
				columnTypeArr = new System.Type[10];
			else if (needModelName || needPeriodTag)
				columnTypeArr = new System.Type[9]; 
			else
				columnTypeArr = new System.Type[8];
			
			//Show kpis based on user's choice of "KPI display option"
			foreach (KPIValue kpiVal in kpiArray)
			{
				triggerValue = 0;

				// When red is above yellow, higher values are worse: with yellow 5 and red 10, a
				// value of 7 is Above at Yellow with trigger 5, 12 is Red with trigger 10, and 3
				// is Green with no trigger.
				if (kpiVal.RedLevel > kpiVal.YellowLevel) //red value is larger than yellow (most of the kpi)
				{
					if (kpiVal.SolutionValue >= kpiVal.YellowLevel) //buggy part of pims is too strict on this
					{
						condition = "Above";
						if (kpiVal.SolutionValue >= kpiVal.RedLevel)
						{
							mostSevereLevel = KPILevel.Red;
							triggerValue = kpiVal.RedLevel;
						}
						else
						{
							mostSevereLevel = KPILevel.Yellow;
							triggerValue = kpiVal.YellowLevel;
						}
					}
					else
					{
						condition = "";
						mostSevereLevel = KPILevel.Green;
					}
				}
				else //yellow value is larger than red
				{
					// Reached when red is not above yellow; equal thresholds fit neither
					// direction, so that indicator is skipped and gets no row.
					if (!(kpiVal.YellowLevel > kpiVal.RedLevel))
						continue;

					// Lower values are worse here: with yellow 5 and red 2, a value of 1 is Below
					// at Red with trigger 2.
					if (kpiVal.SolutionValue <= kpiVal.YellowLevel) //buggy part of pims is too strict on this
					{
						condition = "Below";
						if (kpiVal.SolutionValue <= kpiVal.RedLevel)
						{
							mostSevereLevel = KPILevel.Red;
							triggerValue = kpiVal.RedLevel;
						}
						else
						{
							mostSevereLevel = KPILevel.Yellow;
							triggerValue = kpiVal.YellowLevel;
						}
					}
					else
					{
						condition = "";
						mostSevereLevel = KPILevel.Green;
					}
				}
				if (mostSevereLevel != KPILevel.Green)
				{
					triggerText = triggerValue.ToString();
				}
				else
				{
					triggerText = "";
				}

				color = Color.Green;
				if (mostSevereLevel == KPILevel.Yellow)
					color = Color.Yellow;
				else if (mostSevereLevel == KPILevel.Red)
					color = Color.Red;

				int index = 0;
				// colorChoice is a set of flags; a row is added only when the flag for its level
				// is set.
				if (mostSevereLevel == KPILevel.Green && ((ColorChoice)colorChoice & ColorChoice.Green) == ColorChoice.Green||
					mostSevereLevel == KPILevel.Yellow && ((ColorChoice)colorChoice & ColorChoice.Yellow) == ColorChoice.Yellow||
					mostSevereLevel == KPILevel.Red && ((ColorChoice)colorChoice & ColorChoice.Red) == ColorChoice.Red)
				{
					kpi = lvwKPIs.Items.Add(kpiVal.Name);
					// Types are rewritten for each added row in the same order as the columns, so
					// the array ends matching the column layout.
					columnTypeArr[index++] = typeof(string);
					kpi.UseItemStyleForSubItems = false;
					kpi.SubItems.Add(kpiVal.Description);
					columnTypeArr[index++] = typeof(string);
					kpi.SubItems.Add(kpiVal.SolutionDateTime);
					columnTypeArr[index++] = typeof(System.DateTime);
					if(needModelName)
					{
						kpi.SubItems.Add(kpiVal.ModelName);
						columnTypeArr[index++] = typeof(string);
					}
					kpi.SubItems.Add(kpiVal.CaseID.ToString());
					columnTypeArr[index++] = typeof(int);
					if(needPeriodTag)
					{
						kpi.SubItems.Add(kpiVal.PeriodTag);
						columnTypeArr[index++] = typeof(string);
					}
					// Result text is the level's numeric value plus one, a dash and the level
					// name, with colored foreground and background.
					kpi.SubItems.Add( ((int)mostSevereLevel + 1) + "-" + mostSevereLevel, color,color, lvwKPIs.Font  ); //just add richtext to make it looked good (not needed)
					columnTypeArr[index++] = typeof(string);
					kpi.SubItems.Add(kpiVal.SolutionValue.ToString("F", numberFormat));
					columnTypeArr[index++] = typeof(double);
					kpi.SubItems.Add(condition);
					columnTypeArr[index++] = typeof(string);
					kpi.SubItems.Add(triggerText);
					// Typed as double so sorting can compare numbers, though green rows hold empty
					// text here.
					columnTypeArr[index++] = typeof(double);
				}
			}

			FlickerFreeListView.AutoSizeListViewColumns(lvwKPIs);

			lvwKPIs.EndUpdate();
		}

		/// <summary>
		/// Refresh control
		/// </summary>
		public override void Refresh()
		{
			if (this.subscriber != null)
			{
				this.subscriber.UpdateStatus(Resources.LoadingData);
			}
			// Order matters: the data source must exist before LoadData reads the cache, and
			// PopulateListView uses what LoadData stored in kpiValues and reportOrders.
			this.CreateDataSource();
			this.LoadData();
			this.PopulateListView();
			if (this.subscriber != null)
			{
				this.subscriber.UpdateStatus(Resources.Ready);
			}
		}

		protected override void CreateDataSource() 
		{
			// Runtime optimization: Create local storage of datasource information only once.
			if (!this.MdiParent.KpiCache.IsDataSourceValid)
			{
				// Runtime optimization: Open Database Connection once then close.
				if (this.OpenDatabaseConnection())
				{
					// The cache receives the connection and factory only for this build, and the
					// connection is closed right after.
					this.MdiParent.KpiCache.DataObjectFactory = this.oleDbDataObjectFactory;
					this.MdiParent.KpiCache.Connection = this.dbConnection;
					this.MdiParent.KpiCache.CreateDataSource();
					this.CloseDatabaseConnection();
				}
			}
		}

		/// <summary>
		/// Override printing method to print the header and calls to print the child components
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected override void Print(object sender, PrintPageEventArgs e)
		{
			// The header is printed first and returns the area left for the list, which is printed
			// into that area.
			Rectangle r = PrintHeader(this.Text, e, this);
			PrintPageEventArgs ev = new PrintPageEventArgs(e.Graphics,
				r, e.PageBounds, e.PageSettings);
			FlickerFreeListView.Print(sender, ev, lvwKPIs);
			// Copies the list's paging result back so printing continues onto further pages.
			e.HasMorePages = ev.HasMorePages;
		}

		private void lvwKPIs_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// Assigning a new comparer triggers the sort, using the column types recorded when the
			// rows were built.
			lvwKPIs.ListViewItemSorter = new ListViewItemComparer(columnTypeArr, lvwKPIs.SortDescending, e.Column);
		}

		private void FormKpiLegacy_Load(object sender, System.EventArgs e)
		{
			this.Refresh();
		}

		private void lvwKPIs_DoubleClick(object sender, System.EventArgs e)
		{
			// Only the streams out of balance window responds, and only when a row is selected.
			if(this.Text == Resources.StreamsOutOfBalance && lvwKPIs.SelectedItems.Count>0)
				this.OpenInfeasibilityWindow();
		}

		private void OpenInfeasibilityWindow()
		{
			// Nothing happens when the parent has no handler attached.
			if(this.MdiParent.OpenInfeasibilityWindowEvent != null)
			{
				try
				{
					using (WaitCursor waitCursor = new WaitCursor())
					{
						if (this.subscriber != null)
						{
							this.subscriber.UpdateStatus(Resources.LoadingData);
						}
						// The stored handle goes in and the returned handle replaces it for the
						// next call.
						this.MdiParent.OpenInfeasibilityWindowEvent(this.infeasibilityWindowHandle, out this.infeasibilityWindowHandle);
						if (this.subscriber != null)
						{
							this.subscriber.UpdateStatus(Resources.Ready);
						}
					}
				}
				catch(Exception exc)
				{
					MessageBox.Show( Resources.Error + ": " + exc.ToString() );
				}
			}
		}
	}
}
