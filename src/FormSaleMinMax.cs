/*
 * Lists sales from pimsSaleDataSrc.DataMMView and marks each one MIN, MAX or FIX by comparing its
 * activity text with its minimum and maximum texts. Refresh, also run on Load, has the data source
 * load for the selected solutions, nodes, periods and cases, then rebuilds the list. In the
 * statistics display, adjacent rows that agree on stream, sale type, activity and, where shown,
 * period and model are merged into one item. That item's case column becomes a percentage of the
 * selected cases and its marginal value becomes their average. Column types gathered while filling
 * feed the sorter, and Print puts the list under a header.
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
    /// Summary description for FormSaleMinMax.
    /// </summary>
    public partial class FormSaleMinMax : FormChild
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Read from the parent at each population unless IsControlForm is set; in that case the
        /// values already held are kept.
        /// </summary>
        private bool needModelName;
        private bool needPeriodTag;
        private bool needSolutionDateTime;
        /// <summary>
        /// When set, each new item gets a SolutionID cell ahead of the case cell.
        /// </summary>
        private bool needSolution;

        /// <summary>
        /// Rebuilt after the rows are added. Every column is string except case (double in
        /// statistics, int otherwise) and activity, min, max and marginal value, which are double.
        /// </summary>
        private Type[] columnTypeArr;

        public FormSaleMinMax()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // The list view is placed inside a ControlBorder that fills the form.
            ControlBorder cb = new ControlBorder(lvwMM, ControlBorder.BorderStyles.DEFAULT);
            Controls.Add(cb);
            cb.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSaleMinMax));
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
            // FormSaleMinMax
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.lvwMM);
            this.Name = "Sale at Min/Max";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.FormSaleMinMax_Load);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Unlike the scanner-backed forms, this reloads on every call without a validity check. It
        /// passes the model type and whether the statistics display is active, along with the four
        /// selections.
        /// </summary>
        private void LoadData()
        {
            Hashtable selSolutionsTable = MdiParent.Selected_Solutions;
            Hashtable selNodesTable = MdiParent.Selected_Nodes;
            Hashtable selPeriodsTable = MdiParent.Selected_Periods;
            Hashtable selCasesTable = MdiParent.Selected_Cases;

            NodeType modelType = MdiParent.ModelType;
            bool statsView = MdiParent.DisplayType == KPIDisplayType.Statistics;

            MdiParent.pimsSaleDataSrc.LoadData(modelType, statsView,
                selSolutionsTable, selNodesTable, selPeriodsTable, selCasesTable);
        }

        private void PopulateListView()
        {
            ListViewItem lvwItem = null;

            // A control form keeps its existing flags instead of reading them from the parent.
            if (!this.IsControlForm)
            {
                this.needModelName = Global.IsMultiPlantModel(MdiParent.ModelType);
                this.needPeriodTag = Global.IsMultiPeriodModel(MdiParent.ModelType);
                this.needSolutionDateTime = MdiParent.Selected_Solution == Constant.ALL;
            }

            // With all solutions selected, the form closes instead of building the list.
            if (this.needSolutionDateTime)
            {
                this.Close();
            }
            else
            {
                KPILevel result;
                Color rowColor;
                bool statsView = MdiParent.DisplayType == KPIDisplayType.Statistics;
                // allData holds for the all-data display, and also for statistics when
                // LastDisplayType was all-data. It decides whether rows with a zero marginal value
                // are kept.
                bool allData = MdiParent.DisplayType == KPIDisplayType.AllData ||
                (statsView && MdiParent.LastDisplayType == KPIDisplayType.AllData);

                lvwMM.BeginUpdate();
                lvwMM.Items.Clear();
                lvwMM.Columns.Clear();
                lvwMM.Sorting = System.Windows.Forms.SortOrder.None;

                ColumnHeader columnHeader;

                if (this.needSolutionDateTime)
                {
                    columnHeader = new ColumnHeader();
                    columnHeader.Text = global::PimsDoctor.Properties.Resources.SolutionDateTime;
                    columnHeader.TextAlign = HorizontalAlignment.Right;
                    lvwMM.Columns.Add(columnHeader);
                }
                if (this.needModelName)
                {
                    columnHeader = new ColumnHeader();
                    columnHeader.Text = global::PimsDoctor.Properties.Resources.Model;
                    columnHeader.TextAlign = HorizontalAlignment.Left;
                    lvwMM.Columns.Add(columnHeader);
                }
                columnHeader = new ColumnHeader();
                // In statistics this column holds a share of the selected cases instead of a case
                // ID.
                if (statsView)
                {
                    columnHeader.Text = global::PimsDoctor.Properties.Resources.Percentage;
                }
                else
                {
                    columnHeader.Text = global::PimsDoctor.Properties.Resources.CaseID;
                }
                columnHeader.TextAlign = HorizontalAlignment.Right;
                lvwMM.Columns.Add(columnHeader);
                if (this.needPeriodTag)
                {
                    columnHeader = new ColumnHeader();
                    columnHeader.Text = global::PimsDoctor.Properties.Resources.Period;
                    columnHeader.TextAlign = HorizontalAlignment.Left;
                    lvwMM.Columns.Add(columnHeader);
                }
                columnHeader = new ColumnHeader();
                columnHeader.Text = global::PimsDoctor.Properties.Resources.Sale;
                columnHeader.TextAlign = HorizontalAlignment.Left;
                lvwMM.Columns.Add(columnHeader);
                columnHeader = new ColumnHeader();
                columnHeader.Text = global::PimsDoctor.Properties.Resources.Result;
                columnHeader.TextAlign = HorizontalAlignment.Left;
                lvwMM.Columns.Add(columnHeader);
                columnHeader = new ColumnHeader();
                columnHeader.Text = global::PimsDoctor.Properties.Resources.Activity;
                columnHeader.TextAlign = HorizontalAlignment.Right;
                lvwMM.Columns.Add(columnHeader);
                columnHeader = new ColumnHeader();
                columnHeader.Text = global::PimsDoctor.Properties.Resources.Min;
                columnHeader.TextAlign = HorizontalAlignment.Right;
                lvwMM.Columns.Add(columnHeader);
                columnHeader = new ColumnHeader();
                columnHeader.Text = global::PimsDoctor.Properties.Resources.Max;
                columnHeader.TextAlign = HorizontalAlignment.Right;
                lvwMM.Columns.Add(columnHeader);
                columnHeader = new ColumnHeader();
                columnHeader.Text = global::PimsDoctor.Properties.Resources.MarginalValue;
                columnHeader.TextAlign = HorizontalAlignment.Right;
                lvwMM.Columns.Add(columnHeader);
                columnHeader = new ColumnHeader();
                columnHeader.Text = global::PimsDoctor.Properties.Resources.Description;
                columnHeader.TextAlign = HorizontalAlignment.Left;
                lvwMM.Columns.Add(columnHeader);

                DataView view = MdiParent.pimsSaleDataSrc.DataMMView;
                // A missing or empty view leaves only the headers, and columnTypeArr is not
                // rebuilt.
                if (view != null && view.Count > 0)
                {
                    // The last* values describe the item most recently added. Each following row
                    // is compared with them to decide whether it merges into that item.
                    string lastStreamID = string.Empty;
                    string lastSaleType = string.Empty;
                    string lastActivity = string.Empty;
                    string periodID = string.Empty;
                    string lastPeriodID = string.Empty;
                    string modelName = string.Empty;
                    string lastModelName = string.Empty;
                    string saleType = string.Empty;
                    // The *ColumnNum values record where the case, activity, min, max and marginal
                    // cells sit, so merged rows can overwrite them and the column types can be set
                    // afterwards. The four counters count merged rows per sale type.
                    int activityColumnNum = 0;
                    int minCount = 0;
                    int maxCount = 0;
                    int fixCount = 0;
                    int caseColumnNum = 0;
                    int minColumnNum = 0;
                    int maxColumnNum = 0;
                    int marginalColumnNum = 0;
                    int emptyCount = 0;
                    int caseCount = 0;
                    double marginalSum = 0;
                    int columnCount = 0;
                    bool caseWrap = false;

                    foreach (DataRowView drv in view)
                    {
                        if (lastStreamID == drv["StreamID"].ToString())
                        {
                            caseCount = MdiParent.Selected_Cases.Count;
                        }

                        string marginalValue = drv["MarginalValue"].ToString();
                        string activity = drv["Activity"].ToString();
                        string minValue = drv["MinValue"].ToString();
                        string maxValue = drv["MaxValue"].ToString();

                        // The comparison is on raw text, not numbers. Activity equal to min gives
                        // Red (MIN), equal to max gives Green (MAX), equal to both gives Yellow
                        // (FIX), and equal to neither stays Yellow (FIX). For example, activity
                        // "5" with min "5" and max "10" is MIN; with min and max both "5" it is
                        // FIX.
                        result = KPILevel.Yellow;
                        if (activity == minValue)
                        {
                            result = KPILevel.Red;
                        }
                        if (activity == maxValue)
                        {
                            if (result == KPILevel.Red)
                            {
                                result = KPILevel.Yellow;
                            }
                            else
                            {
                                result = KPILevel.Green;
                            }
                        }
                        saleType = result == KPILevel.Yellow ? "FIX" :
                            result == KPILevel.Green ? "MAX" : "MIN";

                        // Only marginal text exactly equal to "0" matches; text such as "0.0" does
                        // not. Such a row is dropped unless allData holds, in which case it is
                        // kept as White with an empty sale type.
                        if (marginalValue == "0")
                        {
                            if (!allData)
                            {
                                continue;
                            }
                            result = KPILevel.White;
                            saleType = "";
                        }

                        // Merging happens only in statistics and only with the item just added, so
                        // rows of one group must be adjacent in the view's order. The same group
                        // split by another row yields two items.
                        caseWrap = statsView &&
                            lastStreamID == drv["StreamID"].ToString() &&
                            lastSaleType == saleType &&
                            lastActivity == activity;

                        // Period and model take part in the match only when their columns are
                        // shown.
                        if (this.needPeriodTag)
                        {
                            periodID = drv["PeriodID"].ToString();
                            caseWrap = caseWrap && lastPeriodID == periodID;
                        }
                        if (this.needModelName)
                        {
                            modelName = drv["ModelName"].ToString();
                            caseWrap = caseWrap && lastModelName == modelName;
                        }

                        // White falls through to green here, and the next check repaints it white.
                        // A White row always has allData set, because the others were dropped
                        // above.
                        rowColor = result == KPILevel.Red ? Color.Red :
                            result == KPILevel.Yellow ? Color.Yellow : Color.Green;

                        if (marginalValue == "0" & allData)
                        {
                            rowColor = Color.White;
                        }

                        // White rows, which only the all-data display keeps, always pass.
                        if (!this.IsControlForm)
                        {
                            // Rows dropped here leave the last* values untouched, so rows on
                            // either side of them can still merge. A control form skips this
                            // filter and shows every level.
                            if (result == KPILevel.White ||
                                (result == KPILevel.Green &&
                                (this.colorChoice & ColorChoice.Green) == ColorChoice.Green) ||
                                (result == KPILevel.Yellow &&
                                (this.colorChoice & ColorChoice.Yellow) == ColorChoice.Yellow) ||
                                (result == KPILevel.Red &&
                                (this.colorChoice & ColorChoice.Red) == ColorChoice.Red))
                            {
                            }
                            else
                            {
                                continue;
                            }
                        }

                        // A merged row overwrites the case and marginal cells of the previous item
                        // instead of adding one. All four counters step up, but only the one for
                        // the shared sale type started at 1, so it equals the rows merged so far.
                        // Example with 4 selected cases and three MIN rows with marginal values 1,
                        // 2 and 3: the first row shows 25.00; the second shows 200 / 4 = 50.00
                        // with marginal 3 / 2 = 1.5000; the third shows 75.00 with 6 / 3 = 2.0000.
                        if (caseWrap)
                        {
                            // Double.Parse reads text in the current culture and throws on text it
                            // cannot read, which ends the population.
                            double dValue = Double.Parse(marginalValue);
                            marginalSum += dValue;
                            double newValue = 0.0;
                            minCount++;
                            maxCount++;
                            fixCount++;
                            emptyCount++;
                            if (saleType == "MIN")
                            {
                                newValue = minCount * 100.0;
                                dValue = marginalSum / minCount;
                            }
                            else if (saleType == "MAX")
                            {
                                newValue = maxCount * 100.0;
                                dValue = marginalSum / maxCount;
                            }
                            else if (saleType == "FIX")
                            {
                                newValue = fixCount * 100.0;
                                dValue = marginalSum / fixCount;
                            }
                            else if (saleType == "")
                            {
                                newValue = emptyCount * 100.0;
                                dValue = marginalSum / emptyCount;
                            }
                            caseCount = MdiParent.Selected_Cases.Count;
                            newValue /= caseCount;
                            ListViewItem.ListViewSubItem subItem = lvwItem.SubItems[caseColumnNum];
                            subItem.Text = String.Format("{0:n}", newValue);
                            ListViewItem.ListViewSubItem marginalSubItem = lvwItem.SubItems[marginalColumnNum];
                            marginalSubItem.Text = String.Format("{0:F4}", dValue);
                        }
                        else
                        {
                            // A new item starts here. columnCount counts cells as they are added,
                            // so each *ColumnNum gets the index of its own cell.
                            columnCount = 0;
                            // The first cell present becomes the item and later ones become
                            // subitems, so the item is created by solution time, model, solution
                            // or case, whichever comes first.
                            lvwItem = null;
                            if (this.needSolutionDateTime)
                            {
                                lvwItem = lvwMM.Items.Add(MdiParent.Latest_Solution_DateTime);
                                lvwItem.UseItemStyleForSubItems = false;
                                columnCount++;
                            }
                            if (this.needModelName)
                            {
                                if (lvwItem != null)
                                {
                                    lvwItem.SubItems.Add(drv["ModelName"].ToString());
                                }
                                else
                                {
                                    lvwItem = lvwMM.Items.Add(drv["ModelName"].ToString());
                                    lvwItem.UseItemStyleForSubItems = false;
                                }
                                // lastModelName, like lastPeriodID, changes only when an item is
                                // created, so merged rows are always compared with the values of
                                // the item they join.
                                lastModelName = modelName;
                                columnCount++;
                            }
                            if (this.needSolution)
                            {
                                if (lvwItem != null)
                                {
                                    lvwItem.SubItems.Add(drv["SolutionID"].ToString());
                                }
                                else
                                {
                                    lvwItem = lvwMM.Items.Add(drv["SolutionID"].ToString());
                                    lvwItem.UseItemStyleForSubItems = false;
                                }
                                columnCount++;
                            }
                            string caseID = drv["CaseID"].ToString();
                            // In statistics one row stands for one case out of all selected, e.g.
                            // 100 / 4 cases = 25.00; merging later raises this figure.
                            if (statsView)
                            {
                                Hashtable selCasesTable = MdiParent.Selected_Cases;
                                double percent = 100.0 / selCasesTable.Count;
                                caseID = String.Format("{0:n}", percent);
                            }
                            if (lvwItem != null)
                            {
                                lvwItem.SubItems.Add(caseID);
                            }
                            else
                            {
                                lvwItem = lvwMM.Items.Add(caseID);
                                lvwItem.UseItemStyleForSubItems = false;
                            }
                            // caseColumnNum takes the index before columnCount advances past it.
                            caseColumnNum = columnCount++;
                            // Only the counter for this row's level starts at 1; the others start
                            // at 0. The sum starts at this row's marginal value.
                            minCount = result == KPILevel.Red ? 1 : 0;
                            maxCount = result == KPILevel.Green ? 1 : 0;
                            fixCount = result == KPILevel.Yellow ? 1 : 0;
                            emptyCount = result == KPILevel.White ? 1 : 0;
                            marginalSum = Double.Parse(marginalValue);
                            if (this.needPeriodTag)
                            {
                                lvwItem.SubItems.Add(drv["PeriodID"].ToString());
                                columnCount++;
                                lastPeriodID = periodID;
                            }
                            lvwItem.SubItems.Add(drv["Tag"].ToString());
                            lastStreamID = drv["StreamID"].ToString();
                            columnCount++;
                            // The sale type is drawn with fore and back color both set to
                            // rowColor, so it appears as a colored block. Item style was turned
                            // off earlier so these colors hold.
                            lvwItem.SubItems.Add(saleType, rowColor, rowColor, lvwMM.Font);
                            lastSaleType = saleType;
                            columnCount++;
                            // The cell shows four decimals, but lastActivity keeps the raw text
                            // that later rows are compared against.
                            string formattedValue = string.Format("{0:F4}", Double.Parse(drv["Activity"].ToString()));
                            lvwItem.SubItems.Add(formattedValue);
                            lastActivity = activity;
                            activityColumnNum = columnCount++;
                            formattedValue = string.Format("{0:F4}", Double.Parse(drv["MinValue"].ToString()));
                            lvwItem.SubItems.Add(formattedValue);
                            minColumnNum = columnCount++;
                            lvwItem.SubItems.Add(drv["MaxValue"].ToString());
                            maxColumnNum = columnCount++;
                            // marginalSum was already parsed from the original text; only the
                            // displayed text is reformatted to four decimals.
                            marginalValue = string.Format("{0:F4}", Double.Parse(marginalValue));
                            lvwItem.SubItems.Add(marginalValue);
                            marginalColumnNum = columnCount++;
                            lvwItem.SubItems.Add(drv["Description"].ToString());
                            columnCount++;
                        }
                    }

                    // columnCount is the cell count of the last item created. It stays 0 when no
                    // row was shown, and then columnTypeArr keeps its earlier value.
                    if (columnCount > 0)
                    {
                        this.columnTypeArr = new Type[columnCount];
                        for (int j = 0; j < this.columnTypeArr.Length; j++)
                        {
                            columnTypeArr[j] = typeof(string);
                        }
                        // Percentages are fractional, so in statistics the case column sorts as
                        // double; case IDs sort as int.
                        if (statsView)
                        {
                            columnTypeArr[caseColumnNum] = typeof(double);
                        }
                        else
                        {
                            columnTypeArr[caseColumnNum] = typeof(int);
                        }

                        columnTypeArr[minColumnNum] = typeof(double);
                        columnTypeArr[maxColumnNum] = typeof(double);
                        columnTypeArr[activityColumnNum] = typeof(double);
                        columnTypeArr[marginalColumnNum] = typeof(double);
                    }
                }

                // Columns are sized after all rows and merges, so the widths fit the final text.
                FlickerFreeListView.AutoSizeListViewColumns(lvwMM);

                lvwMM.EndUpdate();
            }
        }

        /// <summary>
        /// Loading always comes before population. When PopulateListView closes the form, the Ready
        /// status is still posted afterwards.
        /// </summary>
        public override void Refresh()
        {
            if (subscriber != null)
            {
                subscriber.UpdateStatus(global::PimsDoctor.Properties.Resources.LoadingData);
            }

            LoadData();
            PopulateListView();

            if (subscriber != null)
            {
                subscriber.UpdateStatus(global::PimsDoctor.Properties.Resources.Ready);
            }
        }

        private void FormSaleMinMax_Load(object sender, System.EventArgs e)
        {
            this.Refresh();
        }

        private void lvwMM_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
        {
            // Assigning a new sorter makes the ListView sort again by the clicked column, using
            // the types from the last population and the list's current direction.
            lvwMM.ListViewItemSorter = new ListViewItemComparer(this.columnTypeArr, lvwMM.SortDescending, e.Column);
        }

        protected override void Print(object sender, PrintPageEventArgs e)
        {
            // This form uses its Name as the header title; the designer sets Name to a display
            // string. The other forms use Text instead.
            Rectangle r1 = PrintHeader(this.Name, e, this);

            PrintPageEventArgs e1 = new PrintPageEventArgs(e.Graphics,
                r1, e.PageBounds, e.PageSettings);

            FlickerFreeListView.Print(sender, e1, lvwMM);
            // Copying HasMorePages back lets the print document ask for further pages.
            e.HasMorePages = e1.HasMorePages;
        }
    }
}
