/*
 * Shows the infeasibility KPI results of the selected solutions in a list view, one row per
 * result, with the result cell coloured green, yellow or red against each value's thresholds.
 * Loading runs Refresh, then CreateDataSource, then LoadData, then PopulateListView. That path
 * prepares the parent's shared KPI cache through a connection borrowed from the parent, fetches
 * the values for the pass chosen at construction, and builds the rows. PopulateListView also
 * records a type per column, which a column click hands to the item comparer for sorting.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Resources;
using System.Windows.Forms;
using AspenPimsDataSource;
using PimsDoctor.Properties;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
  public class FormInfeasibility : FormChild
  {
    /// <summary>
    /// Taken lazily from the parent form and opened only for the length of CreateDataSource.
    /// </summary>
    IDbConnection dbConnection;
    OleDbDataObjectFactory oleDbDataObjectFactory;
    FlickerFreeListView lvwInfeas;
    /// <summary>
    /// One entry per visible column, rewritten for each added row; entries stay null when no row
    /// passes the colour filter.
    /// </summary>
    Type[] columnTypeArr;
    /// <summary>
    /// Parallel to reportOrders; both are filled together by GetKpiValues and must line up index
    /// for index.
    /// </summary>
    ArrayList kpiValues;
    ArrayList reportOrders;
    bool needModelName;
    bool needPeriodTag;
    bool bFirstPass = true;
    Panel panel1;
    private System.ComponentModel.Container components = null;

    /// <summary>
    /// Wraps the list view in a one-pixel ControlBorder that fills the panel; the flag chooses
    /// which KPI tag LoadData requests.
    /// </summary>
    public FormInfeasibility(bool bFirstPass)
    {
      InitializeComponent();
      ControlBorder controlBorder;
      controlBorder = new ControlBorder(lvwInfeas, 1);
      panel1.Controls.Add(controlBorder);  
      controlBorder.Dock = DockStyle.Fill;

      this.bFirstPass = bFirstPass;
      return;
    }


    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();          
        }    
      }
      base.Dispose(disposing);
    }
   
    private void InitializeComponent()
    {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormInfeasibility));
			this.lvwInfeas = new FlickerFreeListView();
			this.panel1 = new Panel();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// lvwInfeas
			// 
			this.lvwInfeas.BorderStyle = BorderStyle.None;
      resources.ApplyResources(this.lvwInfeas, "lvwInfeas");
			this.lvwInfeas.DrawSortingIndicator = true;
			this.lvwInfeas.FullRowSelect = true;
      this.lvwInfeas.GridLines = true;
			this.lvwInfeas.HideSelection = false;
			this.lvwInfeas.Name = "lvwInfeas";
			this.lvwInfeas.UseCompatibleStateImageBehavior = false;
			this.lvwInfeas.View = System.Windows.Forms.View.Details;
			this.lvwInfeas.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvwInfeas_ColumnClick);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.lvwInfeas);
      resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// FormInfeasibility
			// 
      resources.ApplyResources(this, "$this");
			this.Controls.Add(this.panel1);
			this.Name = "FormInfeasibility";
			this.Load += new System.EventHandler(this.FormInfeasibility_Load);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
    }

    #region Methods

    /// <summary>
    /// Reuses the parent's connection and factory once they are fetched, and opens the connection
    /// only when its state is Closed. Any exception is shown in a message box and reported as
    /// false, so callers skip the cache setup instead of failing.
    /// </summary>
    bool OpenDatabaseConnection()
    {
      try
      {
        if (dbConnection == null)
        {
          dbConnection = MdiParent.DatabaseConnection;
        }
        if (oleDbDataObjectFactory == null)
        {
          oleDbDataObjectFactory = MdiParent.OleDbFactory;
        }
        if (dbConnection.State == ConnectionState.Closed)
        {
          dbConnection.Open();
        }
        return(true);
      }
      catch (Exception e)
      {
        MessageBox.Show(Resources.Error + ": " + e.ToString());
        return false;
      }
    }

    void CloseDatabaseConnection()
    {
      if (dbConnection != null)
      {
        if (dbConnection.State != ConnectionState.Closed)
        {
          dbConnection.Close();
        }
      }
      return;
    }
    
    /// <summary>
    /// Status text brackets the three steps. LoadData still runs if CreateDataSource could not open
    /// the connection.
    /// </summary>
    public override void Refresh()
    {
      if (subscriber != null)
      {
        subscriber.UpdateStatus(Resources.LoadingData);
      }
      CreateDataSource();
      LoadData();
      PopulateListView();
      if (subscriber != null)
      {
        subscriber.UpdateStatus(Resources.Ready);
      }
    }

    /// <summary>
    /// Does nothing when the shared cache already holds a valid data source, so several child forms
    /// can refresh without rebuilding it.
    /// </summary>
    protected override void CreateDataSource()
    {
      if (!(MdiParent.KpiCache.IsDataSourceValid))
      {
        if (OpenDatabaseConnection() == true)
        {
          MdiParent.KpiCache.DataObjectFactory = oleDbDataObjectFactory;
          MdiParent.KpiCache.Connection = dbConnection;
          MdiParent.KpiCache.CreateDataSource();
          CloseDatabaseConnection();
        }
      }
    }

    /// <summary>
    /// The header is printed first and returns the area left over. The list view prints into that
    /// area, and its HasMorePages is copied back so the print job continues across pages.
    /// </summary>
    override protected void Print(object sender, PrintPageEventArgs e)
    {
      // Print the header
      Rectangle rcBounds;
      PrintPageEventArgs printPageArgs;

      rcBounds = FormChild.PrintHeader(this.Text, e, this);
      printPageArgs = new PrintPageEventArgs(e.Graphics, rcBounds, e.PageBounds, e.PageSettings);
      FlickerFreeListView.Print(sender, printPageArgs, lvwInfeas);
      e.HasMorePages = printPageArgs.HasMorePages;
      return;
    }

    void LoadData()
    {
      Hashtable solutions;
      Hashtable selectedNodes;
      Hashtable selectedPeriods;
      Hashtable selectedCases;
      string kpiTag;

      // The cache is reloaded from the parent's current selections only when its loaded data is
      // marked invalid.
      if (!(MdiParent.KpiCache.IsLoadDataValid))
      {
        solutions = MdiParent.Selected_Solutions;
        selectedNodes = MdiParent.Selected_Nodes;
        selectedPeriods = MdiParent.Selected_Periods;
        selectedCases = MdiParent.Selected_Cases;
        MdiParent.KpiCache.LoadData(solutions, selectedNodes, selectedPeriods, selectedCases);
      }
      // The first-pass tag is the default; a form built with false asks for the other tag.
      kpiTag = Constant.KPI_FPI;
      if (bFirstPass == false)
      {
        kpiTag = Constant.KPI_OPI;
      }
      MdiParent.KpiCache.GetKpiValues(kpiTag, out kpiValues, out reportOrders);
    }
        
    void PopulateListView()
    {
      ListViewItem infeasibilityItem;
      Color color;
      double limitValue;
      KPILevel levelFlag;
      Color backColor;
      
      color = Color.Green;

      needModelName = Global.IsMultiPlantModel(MdiParent.ModelType);
      needPeriodTag = Global.IsMultiPeriodModel(MdiParent.ModelType);

      KPIValue[] kpiValueArr;
      string[] reportOrderArr;
      // reportOrders must have no more entries than kpiValues, or CopyTo throws.
      kpiValueArr = new KPIValue[kpiValues.Count];
      reportOrderArr = new string[kpiValues.Count];

      kpiValues.CopyTo(kpiValueArr);
      reportOrders.CopyTo(reportOrderArr);
      // Sorts the report-order strings and moves each KPI value with its key, so rows appear in
      // report order.
      Array.Sort(reportOrderArr, kpiValueArr);
      ColumnHeader columnHeader;

      lvwInfeas.BeginUpdate();
      lvwInfeas.Items.Clear();
      lvwInfeas.Columns.Clear();
      // Sorting is switched off so items keep the order in which they are added.
      lvwInfeas.Sorting = SortOrder.None;

      // Add ColumnHeaders:
      columnHeader = new System.Windows.Forms.ColumnHeader();
      columnHeader.Text = Resources.SolutionDateTime;
      columnHeader.TextAlign = HorizontalAlignment.Right;
      lvwInfeas.Columns.Add(columnHeader);
      if (this.needModelName)
      {
        columnHeader = new System.Windows.Forms.ColumnHeader();
        columnHeader.Text = Resources.Model;
        columnHeader.TextAlign = HorizontalAlignment.Left;
        lvwInfeas.Columns.Add(columnHeader);
      }
      columnHeader = new System.Windows.Forms.ColumnHeader();
      columnHeader.Text = Resources.CaseID;
      columnHeader.TextAlign = HorizontalAlignment.Right;
      lvwInfeas.Columns.Add(columnHeader);
      if (this.needPeriodTag)
      {
        columnHeader = new System.Windows.Forms.ColumnHeader();
        columnHeader.Text = Resources.Period;
        columnHeader.TextAlign = HorizontalAlignment.Left;
        lvwInfeas.Columns.Add(columnHeader);
      }
      columnHeader = new System.Windows.Forms.ColumnHeader();
      columnHeader.Text = Resources.Result;
      columnHeader.TextAlign = HorizontalAlignment.Center;
      lvwInfeas.Columns.Add(columnHeader);

      // Sizes the type array to the column count: three fixed columns plus one each for model and
      // period.
      if ((this.needModelName) && (this.needPeriodTag))
      {
        columnTypeArr = new Type[5];
      }
      else if ((this.needModelName) || (this.needPeriodTag))
      {
        columnTypeArr = new Type[4];
      }
      else
      {
        columnTypeArr = new Type[3];
      }

      foreach (KPIValue kpiValue in kpiValueArr)
      {
        // Equal red and yellow levels mean no direction can be decided, so that row is skipped
        // entirely.
        limitValue = 0;
        if (kpiValue.SolutionValue == Constant.UNKNOWN_VALUE)
        {
          levelFlag = KPILevel.Green;
        }
        else if (kpiValue.RedLevel > kpiValue.YellowLevel)
        {
          // When red is above yellow, higher is worse. With yellow 5 and red 10, a value of 7 is
          // Yellow and a value of 12 is Red.
          if (kpiValue.SolutionValue >= kpiValue.YellowLevel)
          {
            if (kpiValue.SolutionValue >= kpiValue.RedLevel)
            {
              levelFlag = KPILevel.Red;
              limitValue = kpiValue.RedLevel;
            }
            else
            {
              levelFlag = KPILevel.Yellow;
              limitValue = kpiValue.YellowLevel;
            }
          }
          else
          {
            levelFlag = KPILevel.Green;
          }
        }
        else if (kpiValue.YellowLevel > kpiValue.RedLevel)
        {
          // When yellow is above red, lower is worse. With yellow 5 and red 2, a value of 1 is Red
          // and a value of 3 is Yellow.
          if (kpiValue.SolutionValue <= kpiValue.YellowLevel)
          {      
            if (kpiValue.SolutionValue <= kpiValue.RedLevel)
            {
              levelFlag = KPILevel.Red;
              limitValue = kpiValue.RedLevel;
            }
            else
            {
              levelFlag = KPILevel.Yellow;
              limitValue = kpiValue.YellowLevel;
            }
          }
          else
          {
            levelFlag = KPILevel.Green;
          }                        
        }
        else
        {
          continue;
        }

        color = Color.Green;
        if (levelFlag == KPILevel.Yellow)
        {
          color = Color.Yellow;
        }
        else if (levelFlag == KPILevel.Red)
        {
          color = Color.Red;
        }

        int j = 0;

        // Adds a row only when the bit for its level is set in colorChoice, so hidden levels
        // produce no row.
        if ((levelFlag == KPILevel.Green && ((colorChoice & ColorChoice.Green) == ColorChoice.Green)) ||
            (levelFlag == KPILevel.Yellow && ((colorChoice & ColorChoice.Yellow) == ColorChoice.Yellow)) ||
            (levelFlag == KPILevel.Red && ((colorChoice & ColorChoice.Red) == ColorChoice.Red)))
        {
          infeasibilityItem = lvwInfeas.Items.Add(kpiValue.SolutionDateTime);
          columnTypeArr[j++] = typeof(DateTime);
          // Needed so the coloured result cell keeps its own colours instead of the row's style.
          infeasibilityItem.UseItemStyleForSubItems = false;

          if (this.needModelName)
          {
            infeasibilityItem.SubItems.Add(kpiValue.ModelName);
            columnTypeArr[j++] = typeof(string);
          }
          infeasibilityItem.SubItems.Add(kpiValue.CaseID.ToString());
          columnTypeArr[j++] = typeof(int);
          if (this.needPeriodTag)
          {
            infeasibilityItem.SubItems.Add(kpiValue.PeriodTag);
            columnTypeArr[j++] = typeof(string);
          }
          backColor = color;
          // The result text is the level's numeric value plus one, a hyphen and the level name.
          // Text and background both take the level colour.
          infeasibilityItem.SubItems.Add(((int)levelFlag + 1).ToString() + "-" + levelFlag.ToString(),
            color, backColor, lvwInfeas.Font);											
          columnTypeArr[j++] = typeof(string);
        }
      }
      // Columns are sized after all rows exist so widths fit the content; EndUpdate then repaints
      // once.
      FlickerFreeListView.AutoSizeListViewColumns(lvwInfeas);
      lvwInfeas.EndUpdate();
    }
    #endregion

    #region Events

    void FormInfeasibility_Load(object sender, EventArgs e)
    {
      Refresh();
    }

    /// <summary>
    /// Assigning a new comparer makes the list view re-sort at once, comparing the clicked column
    /// by the type recorded for it.
    /// </summary>
    void lvwInfeas_ColumnClick(object sender, ColumnClickEventArgs e)
    {
      lvwInfeas.ListViewItemSorter = new ListViewItemComparer(columnTypeArr, lvwInfeas.SortDescending, e.Column);
    }
    #endregion

  }
}
