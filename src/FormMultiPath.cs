/*
 * Shows the multi-path check results held by the main window's warning-log scanner as a sortable,
 * printable list. Refresh works in order: it makes sure the scanner has a data source, loads data
 * for the selected nodes, periods and cases when none is loaded, and then rebuilds the list from
 * the scanner's MultiPathView. Rows are filtered by the inherited colorChoice flags. columnTypeArr
 * is filled while the list is populated and is handed to the sorter on each column click.
 */
#region Using directives

using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Data;
using System.Collections;

using Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource;

using PimsDoctor.Properties;
#endregion

namespace Belnelia.SupplyChain.PIMS.PimsDoctor {
	/// <summary>
	/// This class is a derived class of FormChild for displaying multi-path check
  /// result.
	/// </summary>
	public class FormMultiPath : FormChild {
		private System.Type[] columnTypeArr = null;

		public FormMultiPath() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			ControlBorder cfb = new ControlBorder(lvwMultiPath, 1);
			this.Controls.Add(cfb);
			cfb.Dock = DockStyle.Fill;
		}
		
		#region Windows Form Designer generated code

		FlickerFreeListView lvwMultiPath;
		private System.Windows.Forms.ColumnHeader columnHeader0;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		System.ComponentModel.Container components;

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
		/// this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMultiPath));
			this.lvwMultiPath = new FlickerFreeListView();
			this.columnHeader0 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// lvwMultiPath
			// 
			this.lvwMultiPath.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.lvwMultiPath.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																										this.columnHeader0,
																										this.columnHeader1,
																										this.columnHeader2});
			resources.ApplyResources(this.lvwMultiPath, "lvwMultiPath");
			this.lvwMultiPath.DrawSortingIndicator = true;
			this.lvwMultiPath.FullRowSelect = true;
			this.lvwMultiPath.GridLines = true;
			this.lvwMultiPath.HideSelection = false;
			this.lvwMultiPath.Name = "lvwMultiPath";
			this.lvwMultiPath.UseCompatibleStateImageBehavior = false;
			this.lvwMultiPath.View = System.Windows.Forms.View.Details;
			this.lvwMultiPath.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvwMultiPath_ColumnClick);
			// 
			// columnHeader0
			// 
			resources.ApplyResources(this.columnHeader0, "columnHeader0");
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// columnHeader2
			// 
			resources.ApplyResources(this.columnHeader2, "columnHeader2");
			// 
			// FormMultiPath
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.lvwMultiPath);
			this.Name = "FormMultiPath";
			this.Load += new System.EventHandler(this.FormMultiPath_Load);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Status text is sent only when a subscriber is attached. The three steps must run in this
		/// order because each one uses what the previous step prepared on the scanner.
		/// </summary>
		public override void Refresh() {
			if(subscriber != null) {
        subscriber.UpdateStatus(Resources.LoadingData);
			}

			CreateDataSource();
			LoadData();
			PopulateListView();

			if(subscriber != null) {
        subscriber.UpdateStatus(Resources.Ready);
			}
		}
	
		protected override void CreateDataSource() {
			// The data source is created only when the scanner reports it invalid, so later
			// refreshes reuse it.
			if(!this.MdiParent.WarnLogScanner.IsDataSourceValid) {
				this.MdiParent.WarnLogScanner.CreateDataSource();
			}
		}

		private void LoadData() {
			try {
				// Data already loaded is not reloaded here. An exception while loading is shown,
				// and the list shows whatever MultiPathView already holds, or nothing when it is
				// null.
				if(!this.MdiParent.WarnLogScanner.IsLoadDataValid) {
					// Not being controlled
					Hashtable htNodes = this.MdiParent.Selected_Nodes;
					Hashtable htPeriods = this.MdiParent.Selected_Periods;
					Hashtable htCases = this.MdiParent.Selected_Cases;

					this.MdiParent.WarnLogScanner.LoadData(null, htNodes,
						htPeriods, htCases);
				}
			} catch(Exception e) {
				// The message shows the full exception text, and Refresh still goes on to populate
				// from whatever view the scanner holds.
				MessageBox.Show(Resources.Error + ": " + e.ToString());
			}
		}

		private void PopulateListView() {
			DataView dv = this.MdiParent.WarnLogScanner.MultiPathView;
			ListViewItem lvi;
			KPILevel resultLevel;
			Color color;

			lvwMultiPath.BeginUpdate();
			lvwMultiPath.Items.Clear();
			lvwMultiPath.Sorting = SortOrder.None;

			// Holds one String entry for each of the three columns: CaseID, Message and Result. An
			// entry is set only inside the loop, so it stays null when no row passes the colour
			// filter.
			columnTypeArr = new Type[3];

			if(dv != null) {
				foreach(DataRowView drv in dv) {
					resultLevel = (KPILevel) drv["Result"];

					// Any level other than Red or Yellow is drawn green.
					color = (resultLevel == KPILevel.Red) ? Color.Red :
						(resultLevel == KPILevel.Yellow) ? Color.Yellow : Color.Green;

					int index = 0;

					// A row is listed only when the bit for its level is set in colorChoice. For
					// example, with only Red chosen, Yellow and Green rows are skipped.
					if(resultLevel == KPILevel.Green &&
						(colorChoice & ColorChoice.Green) == ColorChoice.Green ||
						(resultLevel == KPILevel.Yellow &&
						(colorChoice & ColorChoice.Yellow) == ColorChoice.Yellow ||
						resultLevel ==  KPILevel.Red &&
						(colorChoice & ColorChoice.Red) == ColorChoice.Red)) {
						lvi = null;
						lvi = lvwMultiPath.Items.Add(drv["CaseID"].ToString());	
						columnTypeArr[index ++] = typeof(System.String);

						// Without this, the colours set on the result cell would be ignored in
						// favour of the item's own style.
						lvi.UseItemStyleForSubItems = false;

						lvi.SubItems.Add(drv["Message"].ToString());	
						columnTypeArr[index ++] = typeof(System.String);

						// Shows the level's numeric value plus one, a dash and its name, with text
						// and background in the same colour.
						lvi.SubItems.Add(((int)resultLevel + 1).ToString() +
              "-" + resultLevel.ToString(),
							color, color, lvwMultiPath.Font);	
						columnTypeArr[index ++] = typeof(System.String);
					}
				}
			}

			FlickerFreeListView.AutoSizeListViewColumns(lvwMultiPath);
			lvwMultiPath.EndUpdate();
		}

		protected override void Print(object sender, PrintPageEventArgs e) {
			Rectangle headerRect = FormChild.PrintHeader(this.Text, e, this);
			PrintPageEventArgs newEvent = new PrintPageEventArgs(e.Graphics,
				headerRect, e.PageBounds, e.PageSettings);

			FlickerFreeListView.Print(sender, newEvent, lvwMultiPath);
			e.HasMorePages = newEvent.HasMorePages;			
		}

		private void lvwMultiPath_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Assigning a new sorter re-sorts the list by the clicked column, using the types
			// recorded during population.
			lvwMultiPath.ListViewItemSorter = new ListViewItemComparer(
				columnTypeArr, lvwMultiPath.SortDescending, e.Column);
		}

		private void FormMultiPath_Load(object sender, System.EventArgs e) {
			Refresh();		
		}


	}
}
