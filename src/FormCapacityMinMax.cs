/*
 * Lists capacity tags whose activity sits at a min or max bound, in a details list view. Refresh
 * runs on Load and is the entry point: it calls LoadData and then PopulateListView, and reports
 * status to an optional subscriber around the two calls. LoadData fills the parent window's
 * capacity data source, and PopulateListView rebuilds all columns and rows from that source's
 * DataMMView. PopulateListView also records a value type per column in columnTypeArr, which the
 * column-click handler passes to the sorter. In statistics mode, consecutive matching rows fold
 * into one line that shows a case percentage and an averaged marginal value.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Collections;
using PimsDoctor.Properties;
using System.ComponentModel;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
    /// <summary>
    /// Child window for the min/max capacity view; the list view lvwMM and colorChoice come from
    /// FormChild.
    /// </summary>
    public class FormCapacityMinMax : FormChild
    {
        private IContainer components;

        /// <summary>
        /// Column flags. PopulateListView sets the model, period and solution-date flags from the
        /// parent's model type only when the form is not a control form; otherwise they keep their
        /// current values.
        /// </summary>
        private bool needModelName = false;
        private bool needPeriodTag = false;
        private bool needSolutionDateTime = false;
        private bool needSolution = false;

        /// <summary>
        /// One entry per list column, filled after rows are added: string by default, with double
        /// or Int32 for the numeric columns so ListViewItemComparer can compare them as numbers.
        /// </summary>
        private Type[] columnTypeArr;

        /// <summary>
        /// Builds the designer controls, then wraps lvwMM in a one-pixel ControlBorder that fills
        /// the form.
        /// </summary>
        public FormCapacityMinMax()
        {
            InitializeComponent();

            // create a border around the listview
            ControlBorder border = new ControlBorder(this.lvwMM, 1);
            this.Controls.Add(border);
            border.Dock = System.Windows.Forms.DockStyle.Fill;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormCapacityMinMax));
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
            this.lvwMM.ColumnClick += new ColumnClickEventHandler(this.lvwMM_ColumnClick);
            // 
            // FormCapacityMinMax
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.lvwMM);
            this.Name = "Capacity at Min/Max";
            this.ShowInTaskbar = false;

            this.Load += new EventHandler(FormCapacityMinMax_Load);

            this.ResumeLayout(false);
        }

        /// <summary>
        /// Passes the parent's current selections and the statistics flag to the shared capacity
        /// data source. PopulateListView reads the result through DataMMView, so this call must
        /// come first.
        /// </summary>
        private void LoadData()
        {
            Hashtable selectedSolutions = MdiParent.Selected_Solutions;
            Hashtable selectedNodes = MdiParent.Selected_Nodes;
            Hashtable selectedPeriods = MdiParent.Selected_Periods;
            Hashtable selectedCases = MdiParent.Selected_Cases;
            NodeType modelType = MdiParent.ModelType;
            bool statsOnly = MdiParent.DisplayType == KPIDisplayType.Statistics; // issue 73

            MdiParent.pimsCapacityDataSrc.LoadData(modelType, statsOnly, selectedSolutions,
                selectedNodes, selectedPeriods, selectedCases);
        }

        private void PopulateListView()
        {
            ListViewItem item = null;

            // Column needs are derived from the parent only for a standalone window; a control
            // form uses the flags as already set.
            if (!IsControlForm)
            {
                this.needModelName = Global.IsMultiPlantModel(MdiParent.ModelType);
                this.needPeriodTag = Global.IsMultiPeriodModel(MdiParent.ModelType);
                // check if solutions from multiple solutions are selected
                this.needSolutionDateTime = MdiParent.Selected_Solution == Constant.ALL;

            }

            // When every solution is selected, the form closes itself and returns before the list
            // is touched.
            if (this.needSolutionDateTime)
            {
                this.Close();
                return;
            }

            KPILevel level;
            Color color;
            bool statsOnly = MdiParent.DisplayType == KPIDisplayType.Statistics;
            // True for the all-data display, or in statistics mode when the previous display was
            // all data. It decides whether rows with a zero marginal value are kept as White rows
            // or skipped.
            bool showAllData = MdiParent.DisplayType == KPIDisplayType.AllData ||
                (statsOnly && MdiParent.LastDisplayType == KPIDisplayType.AllData);

            lvwMM.BeginUpdate();
            lvwMM.Items.Clear();
            lvwMM.Columns.Clear();

            // Built-in sorting is off so rows appear in the order they are added, which follows
            // the DataView order that the row folding below depends on.
            lvwMM.Sorting = SortOrder.None; // issue 21

            ColumnHeader hdr;
            int colIndex = 0;
            if (this.needSolutionDateTime)
            {
                hdr = new ColumnHeader();
                hdr.Text = Resources.SolutionDateTime;
                hdr.TextAlign = HorizontalAlignment.Right;
                lvwMM.Columns.Add(hdr);
            }

            if (this.needModelName)
            {
                hdr = new ColumnHeader();
                hdr.Text = Resources.Model;
                hdr.TextAlign = HorizontalAlignment.Left;
                lvwMM.Columns.Add(hdr);
            }

            // This column holds a percentage in statistics mode and the case id otherwise. Its
            // position is later stored in caseidColumnIndex.
            hdr = new ColumnHeader();
            if (statsOnly)
            {
                hdr.Text = Resources.Percentage;
            }
            else
            {
                hdr.Text = Resources.CaseID;
            }
            hdr.TextAlign = HorizontalAlignment.Right;
            lvwMM.Columns.Add(hdr);

            if (needPeriodTag)
            {
                hdr = new ColumnHeader();
                hdr.Text = Resources.Period;
                hdr.TextAlign = HorizontalAlignment.Left;
                lvwMM.Columns.Add(hdr);
            }

            hdr = new ColumnHeader();
            hdr.Text = Resources.Capacity;
            hdr.TextAlign = HorizontalAlignment.Left;
            lvwMM.Columns.Add(hdr);

            hdr = new ColumnHeader();
            hdr.Text = Resources.Result;
            hdr.TextAlign = HorizontalAlignment.Left;
            lvwMM.Columns.Add(hdr);

            hdr = new ColumnHeader();
            hdr.Text = Resources.Activity;
            hdr.TextAlign = HorizontalAlignment.Right;
            lvwMM.Columns.Add(hdr);

            hdr = new ColumnHeader();
            hdr.Text = Resources.Min;
            hdr.TextAlign = HorizontalAlignment.Right;
            lvwMM.Columns.Add(hdr);

            hdr = new ColumnHeader();
            hdr.Text = Resources.Max;
            hdr.TextAlign = HorizontalAlignment.Right;
            lvwMM.Columns.Add(hdr);

            hdr = new ColumnHeader();
            hdr.Text = Resources.MarginalValue;
            hdr.TextAlign = HorizontalAlignment.Right;
            lvwMM.Columns.Add(hdr);

            hdr = new ColumnHeader();
            hdr.Text = Resources.Description;
            hdr.TextAlign = HorizontalAlignment.Left;
            lvwMM.Columns.Add(hdr);

            DataView view = MdiParent.pimsCapacityDataSrc.DataMMView;

            // With no data, the headers are still sized, and EndUpdate balances the earlier
            // BeginUpdate before returning.
            if (view == null || view.Count == 0) // added view count check
            {
                FlickerFreeListView.AutoSizeListViewColumns(lvwMM);
                lvwMM.EndUpdate();
                return;
            }

            // Populate the view grid with the selected tags with red and green as their results
            // If in statistics mode add every tag where there is a min and/or max
            // selected and fill in all of the columns
            string prevTag = string.Empty;
            string prevResult = string.Empty;
            string prevActivity = string.Empty;
            string period = string.Empty;
            string prevPeriod = string.Empty;
            string modelName = string.Empty;
            string prevModel = string.Empty;

            // Per-level counts of rows folded into the current item. Only the counter matching the
            // item's result is read.
            int caseidColumnIndex = 0;
            int redOccurCountStats = 0;
            int greenOccurCountStats = 0;
            int yellowOccurCountStats = 0;
            int whiteOccurCountStats = 0;

            int resultIndex = 0;
            int idxActivity = 0;
            int idxMin = 0;
            int idxMax = 0;
            int idxMV = 0;

            double mvTotal = 0.0;

            // As we loop through, keep track of what number equates to 100% in statistics mode
            // This number is the number of cases selected.
            int caseCount = 0;
            // determines if we update the current item or create a subsequent item
            bool updateItem;

            foreach (DataRowView rowView in view)
            {
                if (prevTag == rowView["Tag"].ToString()) // issue 152
                {
                    caseCount = MdiParent.Selected_Cases.Count; // issue 152
                }

                // set colors depending on bound and activity level.

                string mv = rowView["MarginalValue"].ToString();
                string activity = rowView["Activity"].ToString();
                string minValue = rowView["MinValue"].ToString();
                string maxValue = rowView["MaxValue"].ToString();

                // The level comes from string equality with the bounds, so "5" and "5.0" do not
                // match. Example: activity "5", min "5", max "10" gives Red and MIN. Equal to max
                // only gives Green and MAX. Equal to both, or to neither, stays Yellow and FIX.
                level = KPILevel.Yellow;

                if (activity == minValue) level = KPILevel.Red;
                if (activity == maxValue)
                {
                    if (level == KPILevel.Red)
                        level = KPILevel.Yellow;
                    else
                        level = KPILevel.Green;
                }

            string result = level == KPILevel.Yellow ? "FIX" : (level == KPILevel.Green) ? "MAX" : "MIN";

                // This is a text comparison with "0". Such rows are dropped unless showAllData is
                // set; when kept, they become White with an empty result.
                if (mv == "0") // matches MV == 0.0 
                {
                    if (!showAllData) continue;
                    level = KPILevel.White;
                    result = "";
                }

                // Folding happens only in statistics mode, when tag, result and activity match the
                // last created item, and also period and model when those columns are shown. The
                // prev values change only when a new item is created.
                updateItem = statsOnly && (prevTag == rowView["Tag"].ToString() &&
                    prevResult == result && prevActivity == activity);
                if (this.needPeriodTag)
                {
                    period = rowView["PeriodID"].ToString();
                    updateItem &= prevPeriod == period;
                }
                if (this.needModelName)
                {
                    modelName = rowView["ModelName"].ToString();
                    updateItem &= prevModel == modelName;
                }

                // Maps Red and Yellow to their own colors; every other level starts as Green, and
                // kept zero-marginal-value rows are then switched to White.
                color = (level == KPILevel.Red) ? Color.Red : (level == KPILevel.Yellow) ? Color.Yellow : Color.Green; // DV 707
                if (mv == "0" && showAllData)
                {
                    color = Color.White;
                }

                // The standalone window drops rows whose color is not enabled in colorChoice. A
                // White level, which only the all-data display keeps, is always listed.
                if (!IsControlForm)
                {
                    if (!(level == KPILevel.White || (level == KPILevel.Green && (this.colorChoice & ColorChoice.Green) == ColorChoice.Green) || (level == KPILevel.Yellow && (this.colorChoice & ColorChoice.Yellow) == ColorChoice.Yellow) || (level == KPILevel.Red && (this.colorChoice & ColorChoice.Red) == ColorChoice.Red)))
                    {
                        continue; // issue 120
                    }
                }

                // Since there is no statistics link between the cases with differing levels;
                // create separate lines per each level. If in statistics mode, there will be a
                // green, yellow and red level line for each MV line per case.

                if (updateItem)
                {
                    // update the percent values
                    double dblActivity = Double.Parse(mv); // DV909
                    // Folds this row into the current item. Example: the item starts as MIN with
                    // mvTotal 2.0 and red count 1. A matching row with mv 4.0 makes the count 2
                    // and mvTotal 6.0, so with 4 selected cases the case column shows 200/4 =
                    // 50.00 and the marginal value shows 6.0/2 = 3.0000.
                    mvTotal += dblActivity;
                    double caseidColumnValue = 0;

                    redOccurCountStats++;
                    greenOccurCountStats++;
                    yellowOccurCountStats++;
                    whiteOccurCountStats++;

                    if (result == "MIN")
                    {
                        caseidColumnValue = redOccurCountStats * 100;
                        dblActivity = mvTotal / redOccurCountStats;
                    }
                    else if (result == "MAX")
                    {
                        caseidColumnValue = greenOccurCountStats * 100;
                        dblActivity = mvTotal / greenOccurCountStats;
                    }
                    else if (result == "FIX")
                    {
                        caseidColumnValue = yellowOccurCountStats * 100;
                        dblActivity = mvTotal / yellowOccurCountStats;
                    }
                    else if (result == "")
                    {
                        caseidColumnValue = whiteOccurCountStats * 100;
                        dblActivity = mvTotal / whiteOccurCountStats;
                    }

                    caseCount = MdiParent.Selected_Cases.Count;
                    caseidColumnValue /= caseCount; // DV909
                    // item is the last created row, and caseidColumnIndex and idxMV are the
                    // positions recorded when it was built.
                    ListViewItem.ListViewSubItem colCase = item.SubItems[caseidColumnIndex];
                    colCase.Text = $"{caseidColumnValue:n}";

                    ListViewItem.ListViewSubItem colMV = item.SubItems[idxMV];
                    colMV.Text = $"{dblActivity:F4}";
                }
                else
                {
                    // Starts a new row. The first column's text creates the item and later values
                    // are added as subitems. UseItemStyleForSubItems is turned off so the result
                    // cell can keep its own color.
                    colIndex = 0;
                    item = null;

                    if (this.needSolutionDateTime)
                    {
                        item = lvwMM.Items.Add(MdiParent.Latest_Solution_DateTime);
                        item.UseItemStyleForSubItems = false;
                        colIndex++;
                    }

                    if (this.needModelName)
                    {
                        if (item != null)
                            item.SubItems.Add(rowView["ModelName"].ToString());
                        else
                        {
                            item = lvwMM.Items.Add(rowView["ModelName"].ToString());
                            item.UseItemStyleForSubItems = false;
                        }

                        colIndex++;
                        prevModel = modelName;
                    }

                    // check column header, not possibility of multiple solutions
                    if (this.needSolution)
                    {
                        if (item != null)
                            item.SubItems.Add(rowView["SolutionID"].ToString());
                        else
                        {
                            item = lvwMM.Items.Add(rowView["SolutionID"].ToString());
                            item.UseItemStyleForSubItems = false;
                        }

                        colIndex++;
                    }

                    string caseidColumnValue = rowView["CaseID"].ToString();
                    if (statsOnly) // issue 73
                    {
                        Hashtable selectedCases = MdiParent.Selected_Cases;
                        // A new row counts one case. For example, with 4 selected cases it shows
                        // 25.00.
                        double percent = 100.0 / selectedCases.Count; // issue 73
                        caseidColumnValue = $"{percent:n}";
                    }

                    if (item != null)
                        item.SubItems.Add(caseidColumnValue);
                    else
                    {
                        item = lvwMM.Items.Add(caseidColumnValue);
                        item.UseItemStyleForSubItems = false;
                    }

                    // Records the case column's position, then advances to the next column.
                    caseidColumnIndex = colIndex++;

                    // Resets the fold counters so that only the counter for this row's level
                    // starts at 1.
                    redOccurCountStats = (level == KPILevel.Red ? 1 : 0);
                    greenOccurCountStats = (level == KPILevel.Green ? 1 : 0);
                    yellowOccurCountStats = (level == KPILevel.Yellow ? 1 : 0);
                    whiteOccurCountStats = (level == KPILevel.White ? 1 : 0);

                    // The running marginal value total starts from this row, and folded rows add
                    // to it.
                    mvTotal = Double.Parse(mv);

                    if (needPeriodTag)
                    {
                        item.SubItems.Add(rowView["PeriodID"].ToString());
                        prevPeriod = period;
                        colIndex++;
                    }

                    item.SubItems.Add(rowView["Tag"].ToString());
                    prevTag = rowView["Tag"].ToString();
                    colIndex++;

                    // Fore and back color are both the level color, so the result cell shows as a
                    // solid block of that color. Each cell uses the list font.
                    item.SubItems.Add(result, color, color, lvwMM.Font);
                    prevResult = result;
                    colIndex++;

                    item.SubItems.Add(rowView["Activity"].ToString());
                    prevActivity = activity;
                    idxActivity = colIndex++;

                    item.SubItems.Add(rowView["MinValue"].ToString());
                    idxMin = colIndex++;

                    item.SubItems.Add(rowView["MaxValue"].ToString());
                    idxMax = colIndex++;

                    // The marginal value is shown with four decimals; folded rows later overwrite
                    // this cell with their average in the same format.
                    mv = double.Parse(mv).ToString("F4");
                    item.SubItems.Add(mv);
                    idxMV = colIndex++;

                    item.SubItems.Add(rowView["Description"].ToString());
                    colIndex++;
                }

            }

            // colIndex is non-zero only if at least one row was created; it then equals the column
            // count of the last row.
            if (colIndex > 0) // Check if any listview items are added
            {
                columnTypeArr = new Type[colIndex];

                for (int colCount = 0; colCount < columnTypeArr.Length; colCount++)
                {
                    columnTypeArr[colCount] = typeof(string);
                }

                // The case column sorts as a number: a double percentage in statistics mode, an
                // integer case id otherwise.
                if (statsOnly)
                {
                    columnTypeArr[caseidColumnIndex] = typeof(double);
                }
                else
                {
                    columnTypeArr[caseidColumnIndex] = typeof(Int32);
                }

                // Activity
                columnTypeArr[idxMin] = typeof(double);
                columnTypeArr[idxMax] = typeof(double);
                columnTypeArr[idxActivity] = typeof(double);
                columnTypeArr[idxMV] = typeof(double);
            }

            FlickerFreeListView.AutoSizeListViewColumns(lvwMM);
            lvwMM.EndUpdate();
        }

        /// <summary>
        /// Shows a loading status, reloads and repopulates the list, then shows ready; both status
        /// calls are skipped when no subscriber is set.
        /// </summary>
        public override void Refresh()
        {
            if (subscriber != null)
                subscriber.UpdateStatus(Resources.LoadingData);

            LoadData();
            PopulateListView();

            if (subscriber != null)
                subscriber.UpdateStatus(Resources.Ready);
        }

        private void FormCapacityMinMax_Load(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Each click assigns a new comparer for the clicked column, using the recorded column
        /// types and the list's SortDescending value; assigning the sorter makes the list re-sort.
        /// </summary>
        private void lvwMM_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            lvwMM.ListViewItemSorter = new ListViewItemComparer(this.columnTypeArr, lvwMM.SortDescending, e.Column);
        }

        /// <summary>
        /// PrintHeader draws the title and selection lines and returns the margin area below them.
        /// The list prints into that area, and HasMorePages is copied back so printing can continue
        /// on further pages.
        /// </summary>
        protected override void Print(object sender, PrintPageEventArgs e)
        {
            Rectangle rect = PrintHeader(this.Name, e, this);

            PrintPageEventArgs args
                = new PrintPageEventArgs(e.Graphics, rect, e.PageBounds, e.PageSettings);

            FlickerFreeListView.Print(sender, args, lvwMM);
            e.HasMorePages = args.HasMorePages;
        }
    }
}
