/*
 * Shows the error-distribution results held by the parent window's LpOptimizerLogScanner as a
 * colour-coded list, with a filter threshold the user can change. On load, Refresh runs
 * CreateDataSource, LoadData and PopulateListView in that order. Each scanner step runs only when
 * the scanner reports its data as no longer valid. PopulateListView rebuilds the columns to suit
 * the model type and solution selection, and records each column's value type in columnTypeArr,
 * which the column-click sorter reads. Applying a new filter stores it in the parent's settings
 * and repopulates the list without reloading data.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using PimsDoctor.Properties;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
	/// <summary>
	/// Summary description for FormErrorDistribution.
	/// </summary>
	public class FormErrorDistribution : FormChild
	{
		private Panel panel1;
		private GroupBox groupBox1;
		private Button button1;
		private TextBox textBox1;
		private Label label1;
		private FlickerFreeListView lvwErrDistrib;
		/// <summary>
		/// Set on each PopulateListView call, these decide whether the Model, Period and Solution
		/// Date columns appear. That decides both the header layout and the position of every cell
		/// in a row.
		/// </summary>
		private bool needModelName = false;
		private bool needPeriodTag = false;
		private bool needSolutionDateTime = false;
		/// <summary>
		/// Holds the value type of each displayed column, in column order, and is handed to
		/// ListViewItemComparer when a header is clicked. It must match the number and order of the
		/// columns PopulateListView adds.
		/// </summary>
		private Type[] columnTypeArr;
		private Panel panel2;
		private System.ComponentModel.Container components = null;

		public FormErrorDistribution()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			//
			// Add border to ListView
			//
			ControlBorder cb = new ControlBorder(lvwErrDistrib, ControlBorder.BorderStyles.Middle);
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormErrorDistribution));
			this.panel1 = new System.Windows.Forms.Panel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.button1 = new System.Windows.Forms.Button();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.lvwErrDistrib = new Belnelia.SupplyChain.PIMS.PimsDoctor.FlickerFreeListView();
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
			// lvwErrDistrib
			// 
			this.lvwErrDistrib.BackColor = System.Drawing.SystemColors.Window;
			this.lvwErrDistrib.BorderStyle = System.Windows.Forms.BorderStyle.None;
			resources.ApplyResources(this.lvwErrDistrib, "lvwErrDistrib");
			this.lvwErrDistrib.DrawSortingIndicator = true;
			this.lvwErrDistrib.FullRowSelect = true;
			this.lvwErrDistrib.GridLines = true;
			this.lvwErrDistrib.HideSelection = false;
			this.lvwErrDistrib.Name = "lvwErrDistrib";
			this.lvwErrDistrib.UseCompatibleStateImageBehavior = false;
			this.lvwErrDistrib.View = System.Windows.Forms.View.Details;
			this.lvwErrDistrib.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvwErrDistrib_ColumnClick);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.lvwErrDistrib);
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Name = "panel2";
			// 
			// FormErrorDistribution
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Name = "FormErrorDistribution";
			this.Load += new System.EventHandler(this.FormErrorDistribution_Load);
			this.panel1.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region ChildFrame methods

		/// <summary>
		/// Has the scanner build its data source only when it reports the current one invalid; with
		/// no scanner nothing happens.
		/// </summary>
		protected override void CreateDataSource()
		{
			if ((MdiParent.LpOptimizerLogScanner != null) && 
				(!MdiParent.LpOptimizerLogScanner.IsDataSourceValid))
			{
				MdiParent.LpOptimizerLogScanner.CreateDataSource();
			}
		}

		/// <summary>
		/// Loads scanner data for the parent's selected nodes, periods and cases, passing null as
		/// the first argument. It is skipped when the scanner reports its loaded data as still
		/// valid.
		/// </summary>
		private void LoadData()
		{
			if ((MdiParent.LpOptimizerLogScanner != null) && 
				(!MdiParent.LpOptimizerLogScanner.IsLoadDataValid))
			{
				Hashtable nodes = MdiParent.Selected_Nodes;
				Hashtable periods = MdiParent.Selected_Periods;
				Hashtable cases = MdiParent.Selected_Cases;
					
				MdiParent.LpOptimizerLogScanner.LoadData(null, nodes, periods, cases);
			}
		}

		/// <summary>
		/// Order matters: the data source must exist before data is loaded, and the list is built
		/// from the loaded data. Status messages are sent only when a subscriber is attached.
		/// </summary>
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

		/// <summary>
		/// Rebuilds columns and rows from scratch on every call, between BeginUpdate and EndUpdate,
		/// so the list repaints once at the end.
		/// </summary>
		private void PopulateListView()
		{
			needModelName = Global.IsMultiPlantModel(MdiParent.ModelType);
			needPeriodTag = Global.IsMultiPeriodModel(MdiParent.ModelType);
			// The Solution Date column appears only when the selected solution equals
			// Constant.ALL.
			needSolutionDateTime = MdiParent.Selected_Solution == Constant.ALL;

			lvwErrDistrib.BeginUpdate();
			lvwErrDistrib.Items.Clear();
			lvwErrDistrib.Columns.Clear();
			lvwErrDistrib.Sorting = SortOrder.None;
			if (needSolutionDateTime)
			{
				ColumnHeader ch = new ColumnHeader();
				ch.Text = Resources.SolutionDateTime;				//"Solution Date"
				ch.TextAlign = HorizontalAlignment.Right;
				lvwErrDistrib.Columns.Add(ch);
			}
			if (needModelName)
			{
				ColumnHeader ch = new ColumnHeader();
				ch.Text = Resources.Model;							//"Refinery";
				ch.TextAlign = HorizontalAlignment.Left;
				lvwErrDistrib.Columns.Add(ch);
			}
			{
				ColumnHeader ch = new ColumnHeader();
				ch.Text = Resources.CaseID;				//"Optimization Case"
				ch.TextAlign = HorizontalAlignment.Right;
				lvwErrDistrib.Columns.Add(ch);
			}
			{
				ColumnHeader ch = new ColumnHeader();
				ch.Text = Resources.RecursionPass;			//"Pass ID"
				ch.TextAlign = HorizontalAlignment.Right;
				lvwErrDistrib.Columns.Add(ch);
			}
			if (needPeriodTag)
			{
				ColumnHeader ch = new ColumnHeader();
				ch.Text = Resources.Period;							//"Period"
				ch.TextAlign = HorizontalAlignment.Left;
				lvwErrDistrib.Columns.Add(ch);
			}
			{
				ColumnHeader ch = new ColumnHeader();
				ch.Text = Resources.Property;							//"Property";
				ch.TextAlign = HorizontalAlignment.Left;
				lvwErrDistrib.Columns.Add(ch);
			}
			{
				ColumnHeader ch = new ColumnHeader();
				ch.Text = Resources.Stream;							//"Stream";
				ch.TextAlign = HorizontalAlignment.Left;
				lvwErrDistrib.Columns.Add(ch);
			}
			{
				ColumnHeader ch = new ColumnHeader();
				ch.Text = Resources.Result; //With AutoSize the name may not show completely, which causes confusion.
				ch.TextAlign = HorizontalAlignment.Center;
				lvwErrDistrib.Columns.Add(ch);
			}
			{	
				ColumnHeader ch = new ColumnHeader();
				ch.Text = Resources.Value;							//"Value"
				ch.TextAlign = HorizontalAlignment.Right;
				lvwErrDistrib.Columns.Add(ch);
			}

			// Six fixed columns plus one for each optional column. For example, a multi-plant,
			// multi-period model with all solutions selected gives 6 + 1 + 1 + 1 = 9 slots.
			columnTypeArr = new Type [6 + (needSolutionDateTime ? 1 : 0) + (needModelName ? 1 : 0) + (needPeriodTag ? 1 : 0)];

			// When the scanner flags no error-distribution warning, a single green placeholder row
			// is shown, provided green is among the chosen colours. Only its solution date and
			// Result cells are filled.
			if ((MdiParent.LpOptimizerLogScanner != null) && MdiParent.LpOptimizerLogScanner.NoErrDistribWarning)
			{
				KPILevel kpiLevel = KPILevel.Green;
				Color color = Color.Green;
				if ((this.colorChoice & ColorChoice.Green) == ColorChoice.Green) 
				{
					ListViewItem item = null;
					int nColumn = 0;

					// Whichever column comes first creates the item with Items.Add, and later
					// cells are appended as sub-items, hence the null checks.
					// UseItemStyleForSubItems is turned off so the Result cell can keep its own
					// colours.
					if (needSolutionDateTime)
					{
						item = lvwErrDistrib.Items.Add(MdiParent.Latest_Solution_DateTime);
						this.columnTypeArr[nColumn++] = typeof(string);
						item.UseItemStyleForSubItems = false;
					}
					if (needModelName)
					{
						if (item != null) 
						{
							item.SubItems.Add("");
						}
						else
						{
							item = lvwErrDistrib.Items.Add("");
							item.UseItemStyleForSubItems = false;
						}
						this.columnTypeArr[nColumn++] = typeof(string);
					}
					if (item != null) 
					{
						item.SubItems.Add("");
					}
					else
					{
						item = lvwErrDistrib.Items.Add("");
						item.UseItemStyleForSubItems = false;
					}
					this.columnTypeArr[nColumn++] = typeof(int);
					item.SubItems.Add("");
					this.columnTypeArr[nColumn++] = typeof(int);

					if (needPeriodTag)
					{
						item.SubItems.Add("");
						this.columnTypeArr[nColumn++] = typeof(string);
					}
					item.SubItems.Add("");
					this.columnTypeArr[nColumn++] = typeof(string);

					item.SubItems.Add("");
					this.columnTypeArr[nColumn++] = typeof(string);

					// Fore and back colour are the same, so the cell shows as a solid block of the
					// level's colour. The text is the level's numeric value plus one, then its
					// name. Each cell uses the list font.
					item.SubItems.Add(
						((int)kpiLevel + 1) .ToString() + "-" + kpiLevel .ToString(), 
						color, 
						color, 
						lvwErrDistrib.Font);
					this.columnTypeArr[nColumn++] = typeof(string);

					item.SubItems.Add("");
					this.columnTypeArr[nColumn++] = typeof(double);
				}
			}
			else if (MdiParent.LpOptimizerLogScanner != null)
			{
				DataView errDistribView = MdiParent.LpOptimizerLogScanner.ErrDistribView;
				if (errDistribView != null) 
				{
					foreach (DataRowView r in errDistribView) 
					{
						// Each row is Red when its Value exceeds the filter and Yellow otherwise,
						// so this branch never yields Green. With a filter of 2, a Value of 3.5 is
						// Red and 1.2 is Yellow. The cast needs the Value column to hold a boxed
						// float, or it throws InvalidCastException.
						KPILevel kpiLevel = ((float)r["Value"] > MdiParent.PimsDoctorSettings.ErrDistribFilter) ? 
							KPILevel.Red : KPILevel.Yellow;
						Color color = kpiLevel == KPILevel.Red ? Color.Red : kpiLevel == KPILevel.Yellow ? Color.Yellow : Color.Green;

						int nColumn = 0;
						// A row is added only if its level's colour is set in colorChoice; rows
						// filtered out here do not appear in the list at all.
						if (
							((int)kpiLevel == (int)KPILevel.Green && (this.colorChoice & ColorChoice.Green) == ColorChoice.Green) 
							|| ((kpiLevel==KPILevel.Yellow) && (this.colorChoice & ColorChoice.Yellow) == ColorChoice.Yellow)
							|| ((kpiLevel == KPILevel.Red) && (this.colorChoice & ColorChoice.Red) == ColorChoice.Red)
							)
						{
							ListViewItem item = null;
							if (needSolutionDateTime)
							{
								item = lvwErrDistrib.Items.Add(MdiParent.Latest_Solution_DateTime);
								this.columnTypeArr[nColumn++] = typeof(string);
								item.UseItemStyleForSubItems = false;
							}
							if (needModelName)
							{
								if (item != null) 
								{
									item.SubItems.Add(r["ModelName"] .ToString());
								}
								else
								{
									item = lvwErrDistrib.Items.Add(r["ModelName"] .ToString());
									item.UseItemStyleForSubItems = false;
								}
								this.columnTypeArr[nColumn++] = typeof(string);
							}
							// Case ID becomes the first cell when neither the solution date nor
							// the model name column is present.
							if (item != null) 
							{
								item.SubItems.Add(r["CaseID"] .ToString());
							}
							else
							{
								item = lvwErrDistrib.Items.Add(r["CaseID"] .ToString());
								item.UseItemStyleForSubItems = false;
							}
							this.columnTypeArr[nColumn++] = typeof(int);

							item.SubItems.Add(r["PassID"] .ToString());
							this.columnTypeArr[nColumn++] = typeof(int);

							if (needPeriodTag)
							{
								item.SubItems.Add(r["PeriodTag"] .ToString());
								this.columnTypeArr[nColumn++] = typeof(string);
							}
							item.SubItems.Add(r["PropertyTag"] .ToString());
							this.columnTypeArr[nColumn++] = typeof(string);

							item.SubItems.Add(r["StreamTag"] .ToString());
							this.columnTypeArr[nColumn++] = typeof(string);

							item.SubItems.Add(
								((int)kpiLevel + 1) .ToString() + "-" + kpiLevel .ToString(), 
								color, 
								color, 
								lvwErrDistrib.Font);
							this.columnTypeArr[nColumn++] = typeof(string);

							item.SubItems.Add(r["Value"] .ToString());
							this.columnTypeArr[nColumn++] = typeof(double);
						}
					}
				}
			}
		
			// Columns are sized after all rows are in, so the widths fit the content.
			FlickerFreeListView.AutoSizeListViewColumns(lvwErrDistrib);
			lvwErrDistrib.EndUpdate();
		}

		/// <summary>
		/// PrintHeader draws the title and returns the space left below it. The list is printed
		/// into that rectangle through new event args, and HasMorePages is copied back so printing
		/// continues onto further pages when the list needs them.
		/// </summary>
		protected override void Print(object sender, System.Drawing.Printing.PrintPageEventArgs e)
		{
			Rectangle rect = PrintHeader(this.Text, e, this);

			System.Drawing.Printing.PrintPageEventArgs ea =
				new System.Drawing.Printing.PrintPageEventArgs(
				e.Graphics, rect, e.PageBounds, e.PageSettings);

			FlickerFreeListView.Print(sender, ea, lvwErrDistrib);
			e.HasMorePages = ea.HasMorePages;
		}
		#endregion

		#region Event handling methods

		/// <summary>
		/// The text box is filled before its TextChanged handler is attached, so showing the stored
		/// filter does not enable the apply button.
		/// </summary>
		private void FormErrorDistribution_Load(object sender, System.EventArgs e)
		{
			this.Refresh();

			textBox1.Text = MdiParent.PimsDoctorSettings.ErrDistribFilter.ToString();
			textBox1.TextChanged += new EventHandler(textBox1_TextChanged);
		}

		private void lvwErrDistrib_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// Set the ListViewItemSorter property to a new ListViewItemComparer
			// object. Setting this property immediately sorts the 
			// ListView using the ListViewItemComparer object.
			lvwErrDistrib.ListViewItemSorter = new ListViewItemComparer(this.columnTypeArr, lvwErrDistrib.SortDescending, e.Column);
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			double errDistribFilter;
			try
			{
				errDistribFilter = Convert.ToDouble(textBox1.Text);
			}
			catch (Exception ex)
			{
				MessageBox.Show(Resources.TheValueIsNotRecognized + ": " + ex.Message); //"The value is not recognized");
				return;
			}

			if (errDistribFilter < 1)
			{
				MessageBox.Show(Resources.TheFilterHasToBeReenter); //"The filter has to be re-entered since it is not within the allowable range.");
				return;
			}

			MdiParent.PimsDoctorSettings.ErrDistribFilter = errDistribFilter;
			PopulateListView();
			button1.Enabled = false;
		}

		private void textBox1_TextChanged(object sender, EventArgs e)
		{
			button1.Enabled = true;
		}

		#endregion
	}
}
