/*
 * Shows the LP optimizer log scanner's XSLP view as a list with case, iteration, message and
 * result columns, keeping only rows whose level is chosen in the inherited colorChoice. Refresh,
 * also run on Load, has the scanner rebuild its data source and reload for the selected nodes,
 * periods and cases, each only when flagged invalid, then rebuilds the list. Column clicks sort
 * using the fixed column types, and Print places the list under the page header.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Drawing.Printing;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
	/// <summary>
	/// Summary description for FormXSLP.
	/// </summary>
	public class FormXSLP : FormChild
	{
		/// <summary>
		/// Four entries: int for case and iteration, string for message and result. They are filled
		/// only as rows are added, so they stay null when no row is shown.
		/// </summary>
		private Type[] columnTypeArr;
		private Belnelia.SupplyChain.PIMS.PimsDoctor.FlickerFreeListView lvwXSLP;
		private System.ComponentModel.Container components = null;

		public FormXSLP()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			ControlBorder cb = new ControlBorder(lvwXSLP, ControlBorder.BorderStyles.DEFAULT);
			Controls.Add(cb);
			cb.Dock = DockStyle.Fill;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormXSLP));
			this.lvwXSLP = new FlickerFreeListView();
			this.SuspendLayout();
			// 
			// lvwXSLP
			// 
            this.lvwXSLP.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.lvwXSLP, "lvwXSLP");
			this.lvwXSLP.DrawSortingIndicator = true;
			this.lvwXSLP.FullRowSelect = true;
			this.lvwXSLP.GridLines = true;
			this.lvwXSLP.HideSelection = false;
			this.lvwXSLP.Name = "lvwXSLP";
			this.lvwXSLP.UseCompatibleStateImageBehavior = false;
			this.lvwXSLP.View = System.Windows.Forms.View.Details;
			this.lvwXSLP.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvwXSLP_ColumnClick);
			// 
			// FormXSLP
			// 
            resources.ApplyResources(this, "$this");
			this.Controls.Add(this.lvwXSLP);
			this.Name = "FormXSLP";
            this.Load += new System.EventHandler(this.FormXSLP_Load);
			this.ResumeLayout(false);
		}
		#endregion

		public override void Refresh()
		{
			if (subscriber != null)
			{
				subscriber.UpdateStatus("Loading data...");
			}

			// PopulateListView reads XSLPView straight after the two scanner steps, each of which
			// runs only when its validity flag is false.
			CreateDataSource();
			LoadData();
			PopulateListView();

			if (subscriber != null)
			{
				subscriber.UpdateStatus("Ready");
			}
		}

		protected override void CreateDataSource()
		{
			if (MdiParent.LpOptimizerLogScanner != null &&
				!MdiParent.LpOptimizerLogScanner.IsDataSourceValid)
			{
				MdiParent.LpOptimizerLogScanner.CreateDataSource();
			}
		}

		private void LoadData()
		{
			if (MdiParent.LpOptimizerLogScanner != null &&
				!MdiParent.LpOptimizerLogScanner.IsLoadDataValid)
			{
				Hashtable selNodesTable = MdiParent.Selected_Nodes;
				Hashtable selPeriodsTable = MdiParent.Selected_Periods;
				Hashtable selCasesTable = MdiParent.Selected_Cases;

				MdiParent.LpOptimizerLogScanner.LoadData(null,
					selNodesTable, selPeriodsTable, selCasesTable);
			}
		}

		private void PopulateListView()
		{

			lvwXSLP.BeginUpdate();
			lvwXSLP.Items.Clear();
			lvwXSLP.Columns.Clear();
			lvwXSLP.Sorting = System.Windows.Forms.SortOrder.None;

			ListViewItem lvwItem;
			KPILevel result;
			Color rowColor;
			ColumnHeader columnHeader;

			columnHeader = new ColumnHeader();
			columnHeader.Text = "Case";
			columnHeader.TextAlign = HorizontalAlignment.Right;
			lvwXSLP.Columns.Add(columnHeader);
			columnHeader = new ColumnHeader();
			columnHeader.Text = "Iteration";
			columnHeader.TextAlign = HorizontalAlignment.Right;
			lvwXSLP.Columns.Add(columnHeader);
			columnHeader = new ColumnHeader();
			columnHeader.Text = "Message";
			columnHeader.TextAlign = HorizontalAlignment.Left;
			lvwXSLP.Columns.Add(columnHeader);
			columnHeader = new ColumnHeader();
			columnHeader.Text = "Result";
			columnHeader.TextAlign = HorizontalAlignment.Center;
			lvwXSLP.Columns.Add(columnHeader);

			this.columnTypeArr = new Type[4];

			DataView view = null;
			if (MdiParent.LpOptimizerLogScanner != null)
			{
				view = MdiParent.LpOptimizerLogScanner.XSLPView;
			}

			if (view != null)
			{
				foreach (DataRowView drv in view)
				{
					result = (KPILevel)drv["Result"];
					rowColor = result == KPILevel.Red ? Color.Red :
						result == KPILevel.Yellow ? Color.Yellow : Color.Green;

					int i = 0;

					// Only Green, Yellow and Red rows whose flag is set in colorChoice are added.
					if ((result == KPILevel.Green &&
						(this.colorChoice & ColorChoice.Green) == ColorChoice.Green) ||
						(result == KPILevel.Yellow &&
						(this.colorChoice & ColorChoice.Yellow) == ColorChoice.Yellow) ||
						(result == KPILevel.Red &&
						(this.colorChoice & ColorChoice.Red) == ColorChoice.Red))
					{
						lvwItem = null;

						// The case ID is always the first cell, so it creates the item. Turning
						// off item style keeps the Result cell's own colors.
						lvwItem = lvwXSLP.Items.Add(drv["CaseID"].ToString());
                        columnTypeArr[i++] = typeof(int);
						lvwItem.UseItemStyleForSubItems = false;
						lvwItem.SubItems.Add(drv["Iteration"].ToString());
                        columnTypeArr[i++] = typeof(int);
						lvwItem.SubItems.Add(drv["Message"].ToString());
						columnTypeArr[i++] = typeof(string);
						// The level number plus one, a dash and the level name, drawn in the level
						// color on a background of the same color.
						lvwItem.SubItems.Add(((int)result + 1).ToString() + "-" + result.ToString(),
                            rowColor, rowColor, lvwXSLP.Font);
						columnTypeArr[i++] = typeof(string);
					}
				}
			}

            FlickerFreeListView.AutoSizeListViewColumns(lvwXSLP);

			lvwXSLP.EndUpdate();
		}

		protected override void Print(object sender, PrintPageEventArgs e)
		{
			Rectangle rcBounds = PrintHeader(this.Text, e, this);

			// The space left under the header becomes the margin bounds, so the list prints below
			// it; HasMorePages is then copied back for paging.
			PrintPageEventArgs printPageArgs = new PrintPageEventArgs(e.Graphics,
				rcBounds, e.PageBounds, e.PageSettings);

			FlickerFreeListView.Print(sender, printPageArgs, lvwXSLP);
			e.HasMorePages = printPageArgs.HasMorePages;
		}

        private void FormXSLP_Load(object sender, System.EventArgs e)
        {
            this.Refresh();
        }

		private void lvwXSLP_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// Assigning a new sorter makes the ListView sort again by the clicked column in its
			// current direction.
			lvwXSLP.ListViewItemSorter = new ListViewItemComparer(this.columnTypeArr, lvwXSLP.SortDescending, e.Column);
		}
	}
}
