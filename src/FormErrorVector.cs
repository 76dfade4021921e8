/*
 * Lists error-vector entries from the parent window's ErrorVectorCache, marking each Red, Yellow
 * or Green from its status and its marginal value compared with a user-set threshold. Refresh runs
 * CreateDataSource, LoadData and PopulateListView in order, and the cache steps run only when the
 * cache reports its data invalid. Building the data source borrows the parent's database
 * connection and OLE DB factory, opening the connection for that call and closing it afterwards.
 * PopulateListView rebuilds the columns for the model type and records each column's value type in
 * columnTypeArr for the column-click sorter.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using AspenPimsDataSource;
using PimsDoctor.Properties;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
	/// <summary>
	/// Summary description for FormErrorVector.
	/// </summary>
	public class FormErrorVector : FormChild
	{
		private bool needModelName = false;
		private bool needPeriodTag = false;
		private Type[] columnTypeArr;

		/// <summary>
		/// Taken from the parent on first use and reused afterwards; the connection is open only
		/// around the cache's CreateDataSource call.
		/// </summary>
		private IDbConnection dbConnection;
		private OleDbDataObjectFactory oleDbDataObjectFactory;

		private Panel panel1;
		private FlickerFreeListView lvwErrVector;
		private GroupBox groupBox1;
		private Button button1;
		private TextBox textBox1;
		private Label label1;
		private Panel panel2;
		private System.ComponentModel.Container components = null;

		public FormErrorVector()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			//
			// Add border to ListView
			//
			ControlBorder cb = new ControlBorder(lvwErrVector, ControlBorder.BorderStyles.Middle);
			this.panel2.Controls.Add(cb);
			cb.Dock = DockStyle.Fill;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormErrorVector));
			this.panel1 = new System.Windows.Forms.Panel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.button1 = new System.Windows.Forms.Button();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.lvwErrVector = new Belnelia.SupplyChain.PIMS.PimsDoctor.FlickerFreeListView();
			this.panel2 = new System.Windows.Forms.Panel();
			this.panel1.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.groupBox1);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this.button1);
			this.groupBox1.Controls.Add(this.textBox1);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// button1
			// 
			resources.ApplyResources(this.button1, "button1");
			this.button1.Name = "button1";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// textBox1
			// 
			resources.ApplyResources(this.textBox1, "textBox1");
			this.textBox1.Name = "textBox1";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// lvwErrVector
			// 
			this.lvwErrVector.BorderStyle = System.Windows.Forms.BorderStyle.None;
			resources.ApplyResources(this.lvwErrVector, "lvwErrVector");
			this.lvwErrVector.DrawSortingIndicator = true;
			this.lvwErrVector.FullRowSelect = true;
			this.lvwErrVector.GridLines = true;
			this.lvwErrVector.HideSelection = false;
			this.lvwErrVector.Name = "lvwErrVector";
			this.lvwErrVector.UseCompatibleStateImageBehavior = false;
			this.lvwErrVector.View = System.Windows.Forms.View.Details;
			this.lvwErrVector.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvwErrVector_ColumnClick);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.lvwErrVector);
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Name = "panel2";
			// 
			// FormErrorVector
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Name = "FormErrorVector";
			this.Load += new System.EventHandler(this.FormErrorVector_Load);
			this.panel1.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Filling the text box before hooking TextChanged keeps the initial value from enabling
		/// the apply button.
		/// </summary>
		private void FormErrorVector_Load(object sender, System.EventArgs e)
		{
			this.Refresh();

			textBox1.Text = MdiParent.PimsDoctorSettings.DjFilter.ToString();
			textBox1.TextChanged += new EventHandler(textBox1_TextChanged);
		}

		#region ChildFrame methods
		public override void Refresh()
		{
			if (subscriber != null)
				subscriber.UpdateStatus(Resources.LoadingData);
			CreateDataSource();
			LoadData();
			PopulateListView();
			if (subscriber != null)
				subscriber.UpdateStatus(Resources.Ready);
		}

		protected override void CreateDataSource()
		{
			// When the connection cannot be opened, the error has already been shown and the cache
			// is left untouched. The finally block closes the connection even if CreateDataSource
			// throws, and the exception still propagates to the caller.
			if (!MdiParent.ErrorVectorCache.IsDataSourceValid)
			{
				if (this.OpenDatabaseConnection())
				{
					// This is needed if the current model is changed.
					MdiParent.ErrorVectorCache.DataObjectFactory = this.oleDbDataObjectFactory;
					MdiParent.ErrorVectorCache.Connection = this.dbConnection;

					try
					{
						MdiParent.ErrorVectorCache.CreateDataSource();
					}
					finally
					{
						CloseDatabaseConnection();
					}
				}
			}
		}

		/// <summary>
		/// Returns false after showing the full exception text in a message box, for any failure in
		/// the block, including a connection that will not open. A connection that is already open
		/// is left as it is.
		/// </summary>
		private bool OpenDatabaseConnection()
		{
			try
			{
				if (this.dbConnection == null) 
				{
					this.dbConnection = this.MdiParent.DatabaseConnection;
				}
				if (this.oleDbDataObjectFactory == null)
				{
					this.oleDbDataObjectFactory = MdiParent.OleDbFactory;
				}
				if (this.dbConnection.State == ConnectionState.Closed)
				{
					this.dbConnection.Open();
				}
				return true;
			}
			catch (Exception e)
			{
				MessageBox.Show(Resources.Error + ": " + e.ToString());
				return false;
			}
		}

		private void CloseDatabaseConnection()
		{
			if (dbConnection != null && dbConnection.State != ConnectionState.Closed) 
			{
				dbConnection.Close();
			}
		}

		private void LoadData()
		{
			// All four selections from the parent, solutions included, are passed to the cache.
			if (!MdiParent.ErrorVectorCache.IsLoadDataValid)
			{
				Hashtable solutions = MdiParent.Selected_Solutions;
				Hashtable nodes = MdiParent.Selected_Nodes;
				Hashtable periods = MdiParent.Selected_Periods;
				Hashtable cases = MdiParent.Selected_Cases;
					
				MdiParent.ErrorVectorCache.LoadData(solutions, nodes, periods, cases);
			}
		}


		/// <summary>
		/// Rebuilds columns and rows on each call; the Solution Date column is always present in
		/// this list.
		/// </summary>
		private void PopulateListView()
		{
			needModelName = Global.IsMultiPlantModel(MdiParent.ModelType);
			needPeriodTag = Global.IsMultiPeriodModel(MdiParent.ModelType);

			lvwErrVector.BeginUpdate();
			lvwErrVector.Items.Clear();
			lvwErrVector.Columns.Clear();
			lvwErrVector.Sorting = SortOrder.None;
			{
				ColumnHeader ch = new ColumnHeader();
				ch.Text = Resources.SolutionDateTime; //"Solution Date";
				ch.TextAlign = HorizontalAlignment.Right;
				lvwErrVector.Columns.Add(ch);
			}
			if (needModelName)
			{
				ColumnHeader ch = new ColumnHeader();
				ch.Text = Resources.Model; //"Refinery";
				ch.TextAlign = HorizontalAlignment.Left;
				lvwErrVector.Columns.Add(ch);
			}
			{
				ColumnHeader ch = new ColumnHeader();
				ch.Text = Resources.CaseID;		//"Optimization Case";
				ch.TextAlign = HorizontalAlignment.Right;
				lvwErrVector.Columns.Add(ch);
			}
			if (needPeriodTag)
			{
				ColumnHeader ch = new ColumnHeader();
				ch.Text = Resources.Period;				//"Period";
				ch.TextAlign = HorizontalAlignment.Left;
				lvwErrVector.Columns.Add(ch);
			}
			{
				ColumnHeader ch = new ColumnHeader();
				ch.Text = Resources.ErrorVector;		//"Name";
				ch.TextAlign = HorizontalAlignment.Left;
				lvwErrVector.Columns.Add(ch);
			}
			{
				ColumnHeader ch = new ColumnHeader();
				ch.Text = Resources.DjValue;			//"Marginal Value";
				ch.TextAlign = HorizontalAlignment.Right;
				lvwErrVector.Columns.Add(ch);
			}
			// The color and degradation level is defined by the Status. 
			{
				ColumnHeader ch = new ColumnHeader();
				ch.Text = Resources.Result;
				ch.TextAlign = HorizontalAlignment.Center;
				lvwErrVector.Columns.Add(ch);
			}

			{
				ColumnHeader ch = new ColumnHeader();
				ch.Text = Resources.Condition;
				ch.TextAlign = HorizontalAlignment.Left;
				lvwErrVector.Columns.Add(ch);
			}

			// Six fixed columns plus one per optional column: 8 when both model name and period
			// tag are shown, 7 with one of them, 6 with neither.
			if (needModelName && needPeriodTag) 
			{
				columnTypeArr = new Type [8];
			}
			else if (needModelName || needPeriodTag) 
			{
				columnTypeArr = new Type [7];
			}
			else
			{
				columnTypeArr = new Type [6];
			}

			DataView errorVectorView = MdiParent.ErrorVectorCache.ErrorVectorView;
			if (errorVectorView != null) 
			{
				foreach (DataRowView r in errorVectorView) 
				{
					string status = r["Status"] .ToString();
					// Only statuses LL and UL can be Red or Yellow: Red when the absolute marginal
					// value exceeds DjFilter, otherwise Yellow. Any other status is Green. For
					// example, status UL with a value of -3.5 and a filter of 2 gives 3.5 > 2, so
					// Red. MarginalValue must hold a boxed double, or the cast throws.
					KPILevel kpiLevel = (status == "LL" || status == "UL") ? 
						((Math.Abs((double)r["MarginalValue"]) > MdiParent.PimsDoctorSettings.DjFilter) ? 
						KPILevel.Red : KPILevel.Yellow) : KPILevel.Green;
					Color color = kpiLevel == KPILevel.Red ? Color.Red :	kpiLevel == KPILevel.Yellow ? Color.Yellow : Color.Green;

					int nColumn = 0;
					if (((int)kpiLevel == (int)KPILevel.Green && (this.colorChoice & ColorChoice.Green) == ColorChoice.Green) 
						|| ((kpiLevel==KPILevel.Yellow) && (this.colorChoice & ColorChoice.Yellow) == ColorChoice.Yellow)
						|| ((kpiLevel == KPILevel.Red) && (this.colorChoice & ColorChoice.Red) == ColorChoice.Red)
						)
					{
						ListViewItem item = null;
						// The row's SolutionID, NodeID and PeriodID must be keys in the parent's
						// selection tables. Hashtable returns null for a missing key, and the
						// ToString call or member access would then throw NullReferenceException.
						// The date cell is shown as text but typed as DateTime in columnTypeArr
						// for sorting.
						item = lvwErrVector.Items.Add(MdiParent.Selected_Solutions[r["SolutionID"]].ToString());
						item.UseItemStyleForSubItems = false;
						this.columnTypeArr[nColumn++] = typeof(DateTime);

						if (needModelName)
						{
							item.SubItems.Add(((Node)MdiParent.Selected_Nodes[r["NodeID"]]).Description);
							this.columnTypeArr[nColumn++] = typeof(string);
						}

						item.SubItems.Add(r["CaseID"] .ToString());
						this.columnTypeArr[nColumn++] = typeof(Int32);

						if (needPeriodTag)
						{
							item.SubItems.Add(((Period)MdiParent.Selected_Periods[r["PeriodID"]]).Tag);
							this.columnTypeArr[nColumn++] = typeof(string);
						}

						item.SubItems.Add(r["ColumnName"] .ToString());
						this.columnTypeArr[nColumn++] = typeof(string);

						item.SubItems.Add(r["MarginalValue"] .ToString());
						this.columnTypeArr[nColumn++] = typeof(double);

						item.SubItems.Add(
							((int)kpiLevel + 1) .ToString() + "-" + kpiLevel .ToString(), 
							color, 
							color, 
							lvwErrVector.Font);
						this.columnTypeArr[nColumn++] = typeof(string);

						item.SubItems.Add(status);
						this.columnTypeArr[nColumn++] = typeof(System.String);
					}
				}
			}

			FlickerFreeListView.AutoSizeListViewColumns(lvwErrVector);
			lvwErrVector.EndUpdate();
		}
		#endregion


		#region Miscellaneous event handlers
		private void lvwErrVector_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// Set the ListViewItemSorter property to a new ListViewItemComparer
			// object. Setting this property immediately sorts the 
			// ListView using the ListViewItemComparer object.
			lvwErrVector.ListViewItemSorter = new ListViewItemComparer(this.columnTypeArr, lvwErrVector.SortDescending, e.Column);
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			double djFilter;
			try
			{
				 djFilter = Convert.ToDouble(textBox1.Text);
			}
			catch (Exception ex)
			{
				MessageBox.Show(Resources.TheValueIsNotRecognized + ": " + ex.Message); //"The value is not recognized");
				return;
			}

			if (djFilter < 0)
			{
				MessageBox.Show(Resources.PleaseEnterNonnegativeNumber); //"Please enter non-negative number");
				return;
			}

			MdiParent.PimsDoctorSettings.DjFilter = djFilter;
			PopulateListView();
			button1.Enabled = false;
		}
		#endregion

		/// <summary>
		/// Prints the list below the header, inside the rectangle PrintHeader returns. HasMorePages
		/// is passed back so the list can continue on later pages.
		/// </summary>
		protected override void Print(object sender, System.Drawing.Printing.PrintPageEventArgs e)
		{
			Rectangle rect = PrintHeader(this.Text, e, this);

			System.Drawing.Printing.PrintPageEventArgs ea =
				new System.Drawing.Printing.PrintPageEventArgs(
				e.Graphics, rect, e.PageBounds, e.PageSettings);

			FlickerFreeListView.Print(sender, ea, lvwErrVector);
			e.HasMorePages = ea.HasMorePages;
		}

		private void textBox1_TextChanged(object sender, EventArgs e)
		{
			button1.Enabled = true;
		}

	}
}
