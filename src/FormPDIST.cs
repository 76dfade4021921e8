/*
 * Shows each selected model's PDIST flag as a coloured result and a Yes/No cell, read from an XML
 * string held by the main window. Refresh fetches that XML only when it is empty. LoadData then
 * matches each Models/Model element to a selected node by its Name attribute and returns
 * name/PDIST string pairs. PopulateListView rebuilds the columns and rows from those pairs. A
 * Model column is added for multi-plant model types, and columnTypeArr, sized to the column count,
 * feeds the sorter on each column click.
 */
#region Using directives

using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Data;
using System.Xml;
using System.Collections;

using Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource;

using PimsDoctor.Properties;
#endregion

namespace Belnelia.SupplyChain.PIMS.PimsDoctor {
	/// <summary>
	/// This class is a derived class of FormChild for displaying PDIST
	/// check results.
	/// </summary>
	public class FormPDIST : FormChild {

		// This array holds the column start index and its type of each row
		System.Type[] columnTypeArr = null;

		public FormPDIST() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			ControlBorder cfb = new ControlBorder(lvwPDIST, 1);
			this.Controls.Add(cfb);
			cfb.Dock = DockStyle.Fill;
		}
		
		#region Windows Form Designer generated code

		FlickerFreeListView lvwPDIST;
		bool needModelName = false;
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
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPDIST));
			this.lvwPDIST = new FlickerFreeListView();
			this.SuspendLayout();
			// 
			// lvwPDIST
			// 
			this.lvwPDIST.BorderStyle = System.Windows.Forms.BorderStyle.None;
			resources.ApplyResources(this.lvwPDIST, "lvwPDIST");
			this.lvwPDIST.DrawSortingIndicator = true;
			this.lvwPDIST.FullRowSelect = true;
			this.lvwPDIST.GridLines = true;
			this.lvwPDIST.HideSelection = false;
			this.lvwPDIST.Name = "lvwPDIST";
			this.lvwPDIST.UseCompatibleStateImageBehavior = false;
			this.lvwPDIST.View = System.Windows.Forms.View.Details;
			this.lvwPDIST.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvwPDIST_ColumnClick);
			// 
			// FormPDIST
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.lvwPDIST);
			this.Name = "FormPDIST";
			this.Load += new System.EventHandler(this.FormPDIST_Load);
			this.ResumeLayout(false);
		}
		#endregion

		public override void Refresh() {
			if(subscriber != null) {
        subscriber.UpdateStatus(Resources.LoadingData);
			}

			CreateDataSource();
			ArrayList modelArray = LoadData();
			PopulateListView(modelArray);

			if(subscriber != null) {
        subscriber.UpdateStatus(Resources.Ready);
			}
		}

		protected override void CreateDataSource() {
			if(this.MdiParent.ModelPDISTXml == "") {
				this.MdiParent.GetPDIST();
			}
		}
		
		/// <summary>
		/// A node's Description is matched against the element's Name attribute. The inner break
		/// stops at the first match, so each XML element yields at most one pair, and pairs follow
		/// the order of the XML elements.
		/// </summary>
		private ArrayList LoadData() {
			ArrayList modelArray = new ArrayList();
			string[] lvItems;
			XmlDocument doc = new XmlDocument();

			// When MdiParent.Selected_Nodes == null, the array list is empty. The
			// caller won't populate the list view when the array list is empty.
			if(this.MdiParent.Selected_Nodes != null) {
				doc.LoadXml(this.MdiParent.ModelPDISTXml);
				
				XmlNodeList modelList = doc.SelectNodes("Models/Model");

				foreach(XmlNode modelNode in modelList) {
					foreach(Node modelInfo in 
						this.MdiParent.Selected_Nodes.Values) {
						// Name field in databse is actually used to store "Description"
						// attribute.
						if(modelInfo.Description == modelNode.Attributes["Name"].Value) {
							lvItems = new string[2];
							lvItems[0] = modelNode.Attributes["Name"].Value;
							// No matter it is model or case, the PDIST attribute is under "Model"
							// section. 
							lvItems[1] = modelNode.Attributes["PDIST"].Value;
							modelArray.Add(lvItems);
							break;
						}
					} // End of foreach slates
				} // End of foreach DSNs
			} // End of if selected nodes != null

			return modelArray;
		}

		private void PopulateListView(ArrayList modelArray) {
			KPILevel level = KPILevel.Red;
			Color color = Color.Red;

			// Recomputed on every populate from the current model type, so the columns follow a
			// change of model type.
			needModelName = Global.IsMultiPlantModel(MdiParent.ModelType);

			lvwPDIST.BeginUpdate();
			lvwPDIST.Items.Clear();
			// Columns are cleared and rebuilt each time. A null or empty pair list still gets its
			// headers, but no rows.
			lvwPDIST.Columns.Clear();
			lvwPDIST.Sorting = SortOrder.None;

			ColumnHeader colHeader;

			if(needModelName) {
				colHeader = new ColumnHeader();
				colHeader.Text = Resources.Model;
				colHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
				lvwPDIST.Columns.Add(colHeader);
			}

			colHeader = new ColumnHeader();
			colHeader.Text = Resources.Result;
			colHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
			lvwPDIST.Columns.Add(colHeader);

			colHeader = new ColumnHeader();
			colHeader.Text = Resources.Present;
			colHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
			lvwPDIST.Columns.Add(colHeader);


			// Start populating the list view items.
			if(needModelName) {
				// One String entry per column: Model (when shown), Result and Present.
				columnTypeArr = new Type[3];
			} else {
				columnTypeArr = new Type[2];
			}

			if(modelArray != null) {
				foreach(string[] item in modelArray) {
					// "true" gives Green and "false" gives Yellow. Any other text leaves level and
					// color as they were set for the previous pair, or Red for the first pair.
					if(item[1] == "true") {
						level = KPILevel.Green;
						color = Color.Green;
					} else if(item[1] == "false") {
						level = KPILevel.Yellow;
						color = Color.Yellow;
					}

					int index = 0;

					// A pair is listed only when the bit for its level is set in colorChoice.
					if(level == KPILevel.Green &&
						(colorChoice & ColorChoice.Green) == ColorChoice.Green ||
						(level == KPILevel.Yellow &&
						(colorChoice & ColorChoice.Yellow) == ColorChoice.Yellow ||
						level ==  KPILevel.Red &&
						(colorChoice & ColorChoice.Red) == ColorChoice.Red)) {
						ListViewItem lvi = null;

						if(needModelName) {
							lvi = lvwPDIST.Items.Add(item[0]);
							lvi.UseItemStyleForSubItems = false;
							columnTypeArr[index ++] = typeof(System.String);
						} 

						// Without a model column, the result text becomes the item's own text, so
						// its colours are set on the item itself. Because UseItemStyleForSubItems
						// is false, the Present cell keeps the default style.
						if(lvi == null) {
							lvi = lvwPDIST.Items.Add(((int)level + 1).ToString() +
                "-" + level.ToString());
							lvi.ForeColor = color;
							lvi.BackColor = color;
							lvi.Font = lvwPDIST.Font;
							lvi.UseItemStyleForSubItems = false;
						} else {
							lvi.SubItems.Add(((int)level + 1).ToString() +
								"-" + level.ToString(), color, color, lvwPDIST.Font);
						}

						columnTypeArr[index ++] = typeof(System.String);
						// Green shows "Yes" and every other level shows "No".
						lvi.SubItems.Add((level == KPILevel.Green) ? "Yes" : "No");
						columnTypeArr[index ++] = typeof(System.String);
					}
				}
			} 

			FlickerFreeListView.AutoSizeListViewColumns(lvwPDIST);
			lvwPDIST.EndUpdate();
		}

		private void FormPDIST_Load(object sender, System.EventArgs e) {
			Refresh();		
		}

		/// <summary>
		/// Each click installs a new comparer built from columnTypeArr, which re-sorts the list by
		/// that column.
		/// </summary>
		private void lvwPDIST_ColumnClick(object sender, ColumnClickEventArgs e) {
			lvwPDIST.ListViewItemSorter = new ListViewItemComparer(
				columnTypeArr, lvwPDIST.SortDescending, e.Column);
		}

		/// <summary>
		/// The title header is printed first, and the rest of the page is passed on as the list's
		/// bounds. HasMorePages is copied back so printing continues onto further pages.
		/// </summary>
		protected override void Print(object sender, PrintPageEventArgs e) {
			Rectangle headerRect = FormChild.PrintHeader(this.Text, e, this);
			PrintPageEventArgs newEvent = new PrintPageEventArgs(e.Graphics,
				headerRect, e.PageBounds, e.PageSettings);

			FlickerFreeListView.Print(sender, newEvent, lvwPDIST);
			e.HasMorePages = newEvent.HasMorePages;			
		}
	}
}
