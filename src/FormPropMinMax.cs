/*
 * Shows one row per entry of the LP optimizer log scanner's PropMMView in a sortable, printable
 * list. Only rows whose result level is switched on in the inherited colorChoice are kept.
 * Refresh, which also runs on Load, first asks the scanner to build its data source and then load
 * data for the selected nodes, periods and cases, each step only when the scanner flags it as
 * invalid; after that it rebuilds the columns and rows. PopulateListView also fills columnTypeArr,
 * which the column-click handler passes to ListViewItemComparer, so sorting follows the layout of
 * the last refresh. Print draws the page header and prints the list below it.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Drawing;
using System.Drawing.Printing;
using System.ComponentModel;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
	/// <summary>
	/// Summary description for FormPropMinMax.
	/// </summary>
	public class FormPropMinMax : FormChild
	{
		private Belnelia.SupplyChain.PIMS.PimsDoctor.FlickerFreeListView lvwPropMM;
		private System.ComponentModel.IContainer components=null;

	    /// <summary>
	    /// Recomputed at each PopulateListView from the parent's model type and selected solution.
	    /// Each flag adds one optional column, so together they decide the header layout and the
	    /// size of columnTypeArr.
	    /// </summary>
	    private bool needModelName;
        private bool needPeriodTag;
        private bool needSolutionDateTime;

        /// <summary>
        /// One entry per column, giving the value type handed to the sorter: int for case and pass,
        /// string for the rest. Entries are written only while rows are added, so when no row
        /// passes the color filter the array exists but every entry is null.
        /// </summary>
        private Type[] columnTypeArr;

		public FormPropMinMax()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The list view is placed inside a ControlBorder that fills the form.
			ControlBorder cb = new ControlBorder(lvwPropMM, ControlBorder.BorderStyles.DEFAULT);
			Controls.Add(cb);
			cb.Dock = DockStyle.Fill;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null)
			{
				components.Dispose();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPropMinMax));
			this.lvwPropMM = new FlickerFreeListView();
			this.SuspendLayout();
			// 
			// lvwPropMM
			// 
            this.lvwPropMM.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.lvwPropMM, "lvwPropMM");
			this.lvwPropMM.DrawSortingIndicator = true;
			this.lvwPropMM.FullRowSelect = true;
			this.lvwPropMM.GridLines = true;
			this.lvwPropMM.HideSelection = false;
			this.lvwPropMM.Name = "lvwPropMM";
			this.lvwPropMM.UseCompatibleStateImageBehavior = false;
			this.lvwPropMM.View = System.Windows.Forms.View.Details;
			this.lvwPropMM.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvwPropMM_ColumnClick);
			// 
			// FormPropMinMax
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.lvwPropMM);
			this.Name = "FormPropMinMax";
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.FormPropMinMax_Load);
			this.ResumeLayout(false);

		}
        #endregion

        private void LoadData()
        {
            // Reloads only when the scanner exists and reports its loaded data as invalid;
            // otherwise the earlier load is reused. The selections come from the parent form, and
            // the first argument is passed as null.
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
            this.needModelName = Global.IsMultiPlantModel(MdiParent.ModelType);
            this.needPeriodTag = Global.IsMultiPeriodModel(MdiParent.ModelType);
            this.needSolutionDateTime = MdiParent.Selected_Solution == Constant.ALL;

            // Repainting waits until EndUpdate at the end. Sorting is reset so rows keep the
            // view's order until a column is clicked.
            lvwPropMM.BeginUpdate();
            lvwPropMM.Items.Clear();
            lvwPropMM.Columns.Clear();
            lvwPropMM.Sorting = System.Windows.Forms.SortOrder.None;

            ListViewItem lvwItem;
            KPILevel result;
            Color rowColor;
            ColumnHeader columnHeader;

            // Headers go in a fixed order: solution time, model, case, recursion pass, period,
            // property, stream, result, condition, with three of them optional. The cell-adding
            // code below must follow the same order, or values land under the wrong header.
            if (this.needSolutionDateTime)
            {
                columnHeader = new ColumnHeader();
                columnHeader.Text = global::PimsDoctor.Properties.Resources.SolutionDateTime;
                columnHeader.TextAlign = HorizontalAlignment.Right;
                lvwPropMM.Columns.Add(columnHeader);
            }
            if (this.needModelName)
            {
                columnHeader = new ColumnHeader();
                columnHeader.Text = global::PimsDoctor.Properties.Resources.Model;
                columnHeader.TextAlign = HorizontalAlignment.Left;
                lvwPropMM.Columns.Add(columnHeader);
            }
            columnHeader = new ColumnHeader();
            columnHeader.Text = global::PimsDoctor.Properties.Resources.CaseID;
            columnHeader.TextAlign = HorizontalAlignment.Right;
            lvwPropMM.Columns.Add(columnHeader);
            columnHeader = new ColumnHeader();
            columnHeader.Text = global::PimsDoctor.Properties.Resources.RecursionPass;
            columnHeader.TextAlign = HorizontalAlignment.Right;
            lvwPropMM.Columns.Add(columnHeader);
            if (this.needPeriodTag)
            {
                columnHeader = new ColumnHeader();
                columnHeader.Text = global::PimsDoctor.Properties.Resources.Period;
                columnHeader.TextAlign = HorizontalAlignment.Left;
                lvwPropMM.Columns.Add(columnHeader);
            }
            columnHeader = new ColumnHeader();
            columnHeader.Text = global::PimsDoctor.Properties.Resources.Property;
            columnHeader.TextAlign = HorizontalAlignment.Left;
            lvwPropMM.Columns.Add(columnHeader);
            columnHeader = new ColumnHeader();
            columnHeader.Text = global::PimsDoctor.Properties.Resources.Stream;
            columnHeader.TextAlign = HorizontalAlignment.Left;
            lvwPropMM.Columns.Add(columnHeader);
            columnHeader = new ColumnHeader();
            columnHeader.Text = global::PimsDoctor.Properties.Resources.Result;
            columnHeader.TextAlign = HorizontalAlignment.Center;
            lvwPropMM.Columns.Add(columnHeader);
            columnHeader = new ColumnHeader();
            columnHeader.Text = global::PimsDoctor.Properties.Resources.Condition;
            columnHeader.TextAlign = HorizontalAlignment.Left;
            lvwPropMM.Columns.Add(columnHeader);

            // Six fixed columns plus one per optional column. For example, a multi-plant,
            // single-period model with one solution selected gives 6 + 0 + 1 + 0 = 7 entries,
            // matching the headers just added.
            this.columnTypeArr = new Type[6 +
                (this.needSolutionDateTime ? 1 : 0) +
                (this.needModelName ? 1 : 0) +
                (this.needPeriodTag ? 1 : 0)];

            DataView view = null;
            if (MdiParent.LpOptimizerLogScanner != null)
            {
                view = MdiParent.LpOptimizerLogScanner.PropMMView;
            }
            if (view != null)
            {
                foreach (DataRowView drv in view)
                {
                    result = (KPILevel)drv["Result"];
                    // Any level other than Red or Yellow maps to green here, but the filter below
                    // lets only Green, Yellow and Red rows through.
                    rowColor = result == KPILevel.Red ? Color.Red :
                        result == KPILevel.Yellow ? Color.Yellow : Color.Green;

                    int i = 0;

                    // A row is added only when the flag for its level is set in colorChoice. For
                    // example, with only Red chosen, Yellow and Green rows are skipped.
                    if ((result == KPILevel.Green &&
                        (this.colorChoice & ColorChoice.Green) == ColorChoice.Green) ||
                        (result == KPILevel.Yellow &&
                        (this.colorChoice & ColorChoice.Yellow) == ColorChoice.Yellow) ||
                        (result == KPILevel.Red &&
                        (this.colorChoice & ColorChoice.Red) == ColorChoice.Red))
                    {
                        // The first cell becomes the item itself and later cells become subitems,
                        // so the item is created by whichever comes first: solution time, else
                        // model, else case.
                        lvwItem = null;

                        if (this.needSolutionDateTime)
                        {
                            lvwItem = lvwPropMM.Items.Add(MdiParent.Latest_Solution_DateTime);
                            columnTypeArr[i++] = typeof(string);
                            // With item style off, the Result subitem keeps its own colors instead
                            // of taking the item's.
                            lvwItem.UseItemStyleForSubItems = false;
                        }
                        if (this.needModelName)
                        {
                            if (lvwItem != null)
                            {
                                lvwItem.SubItems.Add(drv["ModelName"].ToString());
                            }
                            else
                            {
                                lvwItem = lvwPropMM.Items.Add(drv["ModelName"].ToString());
                                lvwItem.UseItemStyleForSubItems = false;
                            }
                            columnTypeArr[i++] = typeof(string);
                        }

                        if (lvwItem != null)
                        {
                            lvwItem.SubItems.Add(drv["CaseID"].ToString());
                        }
                        else
                        {
                            lvwItem = lvwPropMM.Items.Add(drv["CaseID"].ToString());
                            lvwItem.UseItemStyleForSubItems = false;
                        }
                        columnTypeArr[i++] = typeof(int);

                        lvwItem.SubItems.Add(drv["PassID"].ToString());
                        columnTypeArr[i++] = typeof(int);

                        if (this.needPeriodTag)
                        {
                            lvwItem.SubItems.Add(drv["PeriodTag"].ToString());
                            columnTypeArr[i++] = typeof(string);
                        }
                        lvwItem.SubItems.Add(drv["PropertyTag"].ToString());
                        columnTypeArr[i++] = typeof(string);
                        lvwItem.SubItems.Add(drv["StreamTag"].ToString());
                        columnTypeArr[i++] = typeof(string);
                        // The text is the level's integer value plus one, a dash and the level's
                        // name, so a text sort on this column orders rows by level rather than by
                        // name. Fore and back colors are both rowColor, so the cell shows as a
                        // solid block of the level's color.
                        lvwItem.SubItems.Add(((int)result + 1).ToString() + "-" +
                            result.ToString(),
                            rowColor, rowColor, lvwPropMM.Font);
                        columnTypeArr[i++] = typeof(string);
                        lvwItem.SubItems.Add(drv["Condition"].ToString());
                        columnTypeArr[i++] = typeof(string);
                    }
                }
            }

            FlickerFreeListView.AutoSizeListViewColumns(lvwPropMM);

            lvwPropMM.EndUpdate();
        }

        protected override void CreateDataSource()
        {
            // Builds the scanner's data source only when the scanner reports it invalid, so
            // repeated refreshes don't rebuild it.
            if (MdiParent.LpOptimizerLogScanner != null &&
                !MdiParent.LpOptimizerLogScanner.IsDataSourceValid)
            {
                MdiParent.LpOptimizerLogScanner.CreateDataSource();
            }
        }

        /// <summary>
        /// The scanner steps run before the list is rebuilt because PopulateListView reads
        /// PropMMView directly. When a subscriber is attached, the status reads loading during the
        /// work and ready afterwards.
        /// </summary>
        public override void Refresh()
        {
            if (subscriber != null)
            {
                subscriber.UpdateStatus(global::PimsDoctor.Properties.Resources.LoadingData);
            }

            CreateDataSource();
            LoadData();
            PopulateListView();

            if (subscriber != null)
            {
                subscriber.UpdateStatus(global::PimsDoctor.Properties.Resources.Ready);
            }
        }

        private void FormPropMinMax_Load(object sender, System.EventArgs e)
        {
            this.Refresh();
        }

        private void lvwPropMM_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
        {
            // Assigning a new sorter makes the ListView sort again. The comparer gets the column
            // types from the last refresh, the list's current direction and the clicked column.
            lvwPropMM.ListViewItemSorter = new ListViewItemComparer(this.columnTypeArr, lvwPropMM.SortDescending, e.Column);
        }

        protected override void Print(object sender, PrintPageEventArgs e)
        {
            // PrintHeader draws the title and returns the space left for the body. That space
            // becomes the margin bounds of a new event args, so the list prints below the header.
            Rectangle rcBounds = PrintHeader(this.Text, e, this);

            PrintPageEventArgs printPageArgs = new PrintPageEventArgs(e.Graphics,
                rcBounds, e.PageBounds, e.PageSettings);

            FlickerFreeListView.Print(sender, printPageArgs, lvwPropMM);
            // Copying HasMorePages back tells the print document whether to request another page
            // for the rest of the list.
            e.HasMorePages = printPageArgs.HasMorePages;
        }
    }
}
