/*
 * Holds KPI definitions and values: CreateDataSource reads PrKpi and PrKpiValue, LoadData takes
 * both tables and turns the selected solutions, cases, nodes and periods into one row filter, and
 * GetKpiValues applies that filter plus a per-tag KPI filter to build KPIValue objects with
 * thresholds, labels and sort keys. The factory and connection must be set first, and the three
 * calls must run in that order. ScanForError stands apart, querying the database for cases whose
 * values reach a red threshold.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using AspenPimsDataSource;
using Belnelia.SupplyChain.PIMS.PimsDoctor;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource
{
	/// <summary>
	/// Summary description for KpiDataSourceCache.
	/// </summary>
	public class KpiDataSourceCache : IDataCache,IDatabaseConnection
	{
		/// <summary>
		/// Created lazily by CreateDataSource or ScanForError and dropped by InvalidateDataSource.
		/// </summary>
		private KPIValueDataSrc kpiValueDataSrc;
		private KPIInfoDataSrc kpiInfoDataSrc;
		
		private DataView kpiValueView;
		private DataTable kpiValueTable;
		/// <summary>
		/// Set by LoadData and again by ScanForError; GetKpiIDFilter and the Rows.Find in
		/// GetKpiValues read it.
		/// </summary>
		private DataTable kpiInfoTable;

		private string dataSourceFilter = "";
		/// <summary>
		/// Selections stored by LoadData, keyed by int id; values are read as solution date text,
		/// Node and Period objects, and selCases values are never read.
		/// </summary>
		private Hashtable selSolutions;
		private Hashtable selNodes;
		private Hashtable selPeriods;
		private Hashtable selCases;

		private DataTable errorCaseTable;
		private AbsractDataObjectFactory dataObjectFactory;
		private IDbConnection dbConnection;
		

		/// <summary>
		/// Returns two parallel lists: kpiValues[i] is a KPIValue and reportOrders[i] is its
		/// fixed-width sort key; both stay empty when nothing matches.
		/// </summary>
		public void GetKpiValues(string tag, out ArrayList kpiValues, out ArrayList reportOrders)
		{
			
			kpiValues = new ArrayList();
			reportOrders = new ArrayList();			

			string kpiIdFilter = GetKpiIDFilter(tag);	
			string solutionDateTime = "";
			string modelName = "";
			string periodTag = "";
			
			// Rows must pass both filters at once, so a FALSE tag filter empties the view;
			// OriginalRows leaves out rows added after loading.
			kpiValueView = new DataView( kpiValueTable,(dataSourceFilter == "" ? "" : dataSourceFilter +" AND ") + "(" + kpiIdFilter + ")", "",DataViewRowState.OriginalRows);

			DataColumn colSolID = kpiValueTable.Columns["SolutionID"];
			DataColumn colCaseID = kpiValueTable.Columns["CaseID"];
			DataColumn colNodeID = kpiValueTable.Columns["NodeID"];
			DataColumn colPeriodID = kpiValueTable.Columns["PeriodID"];
			DataColumn colKpiID = kpiValueTable.Columns["KpiID"];

			DataColumn colReportTag = kpiInfoTable.Columns["ReportTag"];
			DataColumn colDescription = kpiInfoTable.Columns["Description"];
			DataColumn colYellowLevel = kpiInfoTable.Columns["YellowValue"];
			DataColumn colRedLevel = kpiInfoTable.Columns["RedValue"];
			
			DataColumn colVal = kpiValueTable.Columns["Value"];
			DataColumn colReportOrder = kpiInfoTable.Columns["ReportOrder"];

			// Reused for every Find; its order must match the primary key set in
			// KPIInfoDataSrc.ReadData.
			object[] key = new object[4];

			foreach(DataRowView drv in kpiValueView)
			{
				
				DataRow drKpiVal = drv.Row;

				// Rows with any null id or value are skipped; the casts below unbox, so the
				// columns must hold exactly int and double.
				if( ! (drKpiVal.IsNull(colSolID) ||
					 drKpiVal.IsNull(colCaseID) ||
					 drKpiVal.IsNull(colKpiID) ||
					 drKpiVal.IsNull(colPeriodID) ||
					 drKpiVal.IsNull(colNodeID) ||
					 drKpiVal.IsNull(colVal)
					) )
				{
					int solutionID = (int)drKpiVal[colSolID]; 
					int caseID = (int)drKpiVal[colCaseID]; 
					int nodeID =  (int)drKpiVal[colNodeID]; 
					
					// The filter was built from these same Hashtable keys, so each id that passes
					// it has an entry here, unless an empty selection left that dimension open.
					solutionDateTime = Convert.ToString(selSolutions[solutionID]);
					modelName  = ( (Node) selNodes[nodeID] ).Description;
					
					int periodID = (int)drKpiVal[colPeriodID]; 
					// An empty tag is used when the period has no entry in selPeriods.
					periodTag = (selPeriods[periodID] == null) ? "" : ((Period)selPeriods[periodID]).Tag;

					int kpiID = (int)drKpiVal[colKpiID];

					key[0] = solutionID;
					key[1] = caseID;
					key[2] = nodeID;
					key[3] = kpiID;
					// Find returns null when no definition exists for this solution, case, node
					// and KPI, and the value is then dropped, as it is when the definition lacks a
					// threshold or report tag.
					DataRow drKpiInfo = kpiInfoTable.Rows.Find( key );

					if(drKpiInfo!=null &&
                       ! (drKpiInfo.IsNull(colYellowLevel) ||
						drKpiInfo.IsNull(colRedLevel) ||
						drKpiInfo.IsNull(colReportTag)  )
					  )
					{	
						KPIValue kpiVal = new KPIValue(solutionID,caseID,nodeID,periodID, drKpiInfo[colReportTag].ToString(), (double)drKpiVal[colVal]);
						
						kpiVal.RedLevel = (double)drKpiInfo[colRedLevel];
						kpiVal.YellowLevel = (double)drKpiInfo[colYellowLevel];
						
						if(!drKpiInfo.IsNull(colDescription) )
                             kpiVal.Description = drKpiInfo[colDescription].ToString();

						// A missing report order becomes 9999, so those KPIs sort after any with a
						// smaller order.
						if(!drKpiInfo.IsNull(colReportOrder))
						{	kpiVal.ReportOrder = (short)drKpiInfo[colReportOrder];  }					
                        else {  kpiVal.ReportOrder = 9999; }

						kpiVal.SolutionDateTime = solutionDateTime;
						kpiVal.ModelName = modelName;
						kpiVal.PeriodTag = periodTag;

						// Example: ReportOrder 3, SolutionID 5, CaseID 2, NodeID 7, PeriodID 1
						// give 0000000003, 2147483642, 0000000002, 0000000007, 0000000001 joined
						// into one string; subtracting from int.MaxValue makes solution 5 sort
						// before solution 4.
						reportOrders.Add(EncodeNumber(kpiVal.ReportOrder) +
							             EncodeNumber(int.MaxValue - kpiVal.SolutionID) +							 
							             EncodeNumber(kpiVal.CaseID) +
							             EncodeNumber(kpiVal.NodeID) +
							             EncodeNumber(kpiVal.PeriodID));
                      
						kpiValues.Add(kpiVal);

					}						
					    
				}

			}



		}
        
		
		/// <summary>
		/// True once both sources exist; it does not show whether their last read succeeded.
		/// </summary>
		public bool IsDataSourceValid
		{
			get
			{
				return ((kpiValueDataSrc != null) && 
					(kpiInfoDataSrc != null)) ;
			}
		}

		/// <summary>
		/// kpiValueView is assigned only in GetKpiValues, so this stays false after LoadData until
		/// GetKpiValues has run.
		/// </summary>
		public bool IsLoadDataValid
		{
			get
			{
				return ((kpiValueView != null) && 
					(kpiValueTable != null)) ;
			}
		}


		public KPIValueDataSrc KpiValueDataSrc
		{			
			get
			{
				return kpiValueDataSrc;
			}
		}

		public DataTable KpiInfoTable
		{			
			get
			{
				return kpiInfoTable;
			}
		}

		
		/// <summary>
		/// Used when a source is next constructed; existing KPI sources keep the old factory and
		/// connection until InvalidateDataSource.
		/// </summary>
		public AbsractDataObjectFactory DataObjectFactory
		{			
			set
			{
				dataObjectFactory = value;
			}
		
		}

		public IDbConnection Connection
		{			
			set
			{
				dbConnection = value;
			}
		}

		public void InvalidateDataSource()
		{
			kpiInfoDataSrc = null;
			kpiValueDataSrc = null;
			
		}

		/// <summary>
		/// Keeps kpiInfoTable; LoadData must run again before GetKpiValues.
		/// </summary>
		public void InvalidateLoadData()
		{			
			 kpiValueView = null;
			 kpiValueTable = null;
		
		}

		/// <summary>
		/// Creates only missing sources, then reads definitions before values; an exception is
		/// shown in a message box and swallowed, so a failed definitions read skips the values read
		/// and the caller gets no signal.
		/// </summary>
		public void CreateDataSource()
		{
		   if(kpiInfoDataSrc == null)
				  kpiInfoDataSrc = new KPIInfoDataSrc( dataObjectFactory,  dbConnection);
			
		   if(kpiValueDataSrc == null)
				kpiValueDataSrc = new KPIValueDataSrc( dataObjectFactory,  dbConnection);
			
			try
			{	
				kpiInfoDataSrc.ReadData();
				kpiValueDataSrc.ReadData();
			}
			catch(Exception ex)
			{
				MessageBox.Show(global::PimsDoctor.Properties.Resources.Error +": " + ex.ToString());
				return ;
			}
			
		
		}


		/// <summary>
		/// Returns [CaseID, Tag] pairs for cases whose KPI value reaches its red level, ordered by
		/// report order then case, for one solution unless solutionID is Constant.ALL; it rereads
		/// definitions and replaces kpiInfoTable.
		/// </summary>
		public string[][] ScanForError(int solutionID)
		{
			string strQuery = "";
			string strFilter="";
			string strFilterErrorCase ="";
			double redLevel, yellowLevel;
			string nodeID, kpiID , solID, caseID ;
			string[][] errorCases = null ;

			ArrayList arrErrCase = new ArrayList();

			if(kpiInfoDataSrc == null)
				kpiInfoDataSrc = new KPIInfoDataSrc( dataObjectFactory,  dbConnection);
			
			kpiInfoDataSrc.ReadData();
			kpiInfoTable = kpiInfoDataSrc.GetDataTable();

			//build where statement for query			
			DataColumn colNodeID   = kpiInfoTable.Columns["NodeID"];
			DataColumn colKpiID   = kpiInfoTable.Columns["KpiID"];
			DataColumn colSolID   = kpiInfoTable.Columns["SolutionID"];
			DataColumn colCaseID   = kpiInfoTable.Columns["CaseID"];
			DataColumn colYellowLevel = kpiInfoTable.Columns["YellowValue"];
			DataColumn colRedLevel = kpiInfoTable.Columns["RedValue"];


			foreach(DataRow dr in kpiInfoTable.Rows)
			{
				if(!(dr.IsNull(colRedLevel) || dr.IsNull(colYellowLevel)))
				{
				solID = dr[colSolID].ToString();
				caseID = dr[colCaseID].ToString();
				nodeID = dr[colNodeID].ToString();
				kpiID = dr[colKpiID].ToString();
				redLevel = (double) dr[colRedLevel];
				yellowLevel = (double) dr[colYellowLevel];
				// Yellow below red means higher is worse, so yellow 80 and red 90 give
				// PrKpiValue.Value>=90; yellow above red flips this to Value<=red, and equal
				// levels add no condition.
				if( yellowLevel < redLevel)
				{					
					// InvariantCulture keeps a period as the decimal separator in the SQL whatever
					// the user's culture.
					arrErrCase.Add("PrKpi.SolutionID="+ solID + " AND PrKpi.CaseID=" + caseID + " AND PrKpi.NodeID="+ nodeID +
								" AND PrKpi.KpiID=" + kpiID +
								" AND PrKpiValue.Value>=" + redLevel.ToString(System.Globalization.CultureInfo.InvariantCulture));      
				}
				else if(yellowLevel > redLevel)
				{
					arrErrCase.Add("PrKpi.SolutionID="+ solID + " AND PrKpi.CaseID=" + caseID + " AND PrKpi.NodeID="+ nodeID +
						" AND PrKpi.KpiID=" + kpiID +
						" AND PrKpiValue.Value<=" + redLevel.ToString(System.Globalization.CultureInfo.InvariantCulture));      
				}
				}
			}

			if(solutionID != Constant.ALL)
			{				
				strFilter = "PrKpiValue.SolutionID=" + solutionID.ToString();              			      
			}
						
			foreach(string f in arrErrCase)
			{
				if (strFilterErrorCase == "")
					strFilterErrorCase = "(" + f + ")";
				else
					strFilterErrorCase = strFilterErrorCase + " OR (" + f + ")";
			}
			
			// The clause becomes WHERE (solution) AND ((cond1) OR (cond2) ...), or only the OR
			// group when all solutions are scanned.
			if(strFilter != "")
                strQuery = "WHERE (" + strFilter + ")" ;
			
			if(strFilterErrorCase != "")
			{
				if(strQuery == "")
                     strQuery = "WHERE (" + strFilterErrorCase + ")" ;
				else
				    strQuery = strQuery + " AND (" + strFilterErrorCase + ")" ;	  
			}
			// With no threshold conditions no case crosses a red level.
			else
				return new string[0][];

			
			// DISTINCT over CaseID, Tag and ReportOrder keeps one row per case and KPI even when
			// several nodes or periods cross the red level.
			string sql = "SELECT DISTINCT PrKpiValue.CaseID, PrKpi.Tag, PrKpi.ReportOrder FROM PrKpiValue INNER JOIN PrKpi ON (PrKpiValue.NodeID = PrKpi.NodeID AND PrKpiValue.KpiID = PrKpi.KpiID AND PrKpiValue.SolutionID = PrKpi.SolutionID AND PrKpiValue.CaseID = PrKpi.CaseID) " + strQuery +" ORDER BY PrKpi.ReportOrder, PrKpiValue.CaseID ASC";


	        KpiDataSource ds = new KpiDataSource( dataObjectFactory, dbConnection);

			ds.SQL = sql;
			ds.ReadData();
			errorCaseTable = ds.GetDataTable();

			if(errorCaseTable!=null)
			{
				errorCases = new string[errorCaseTable.Rows.Count][];
				for(int i=0; i<errorCaseTable.Rows.Count; i++)
				{
				  errorCases[i] = new string[2];
				  errorCases[i][0] = errorCaseTable.Rows[i]["CaseID"].ToString();
				  errorCases[i][1] = errorCaseTable.Rows[i]["Tag"].ToString();

				}
			}


			return errorCases;


		}

		/// <summary>
		/// Pads to the ten digits of int.MaxValue so non-negative values compare as strings like
		/// numbers; 42 becomes 0000000042.
		/// </summary>
		private string EncodeNumber(int number)
		{			
			return number.ToString().PadLeft(int.MaxValue.ToString().Length,'0');
		}

		//tag = KPI tag (e.g.Refinery Yield), or  Constant.UNKNOWN_VALUE (for Performance Data Sheet)
		private string GetKpiIDFilter(string tag)
		{
			//given list of tags (KPI name)
			//result = filter statement

			string filter = "" ;
			// Builds a filter of (NodeID AND KpiID) pairs from kpiInfoTable for each selected
			// node; a null selNodes yields no pair.
			if(tag == Constant.UNKNOWN_VALUE.ToString() && selNodes != null)
			{
			    //Performance Datasheet

				foreach(int nodeID in selNodes.Keys)
				{
					// For the performance sheet every KPI of the node is taken except those with
					// the five listed tags.
					DataView kpiView = new DataView( kpiInfoTable, 
						"NodeID=" + nodeID.ToString() + " AND Tag NOT IN ('STATUS', 'PENALTIES', 'SOB', 'UOB', 'FPI')", 
						"",DataViewRowState.CurrentRows);  
					foreach(DataRowView drv in kpiView)
					{						
						if(filter != "")
							filter += " OR ";
						filter += "(NodeID=" + nodeID.ToString() + 
						" AND KpiID=" + drv["KpiID"].ToString() + 
						")";
					}					
				}
			}
			else if(selNodes != null)
			{
				//for indvidual KPI
				string escapedTag = (tag == null) ? "" : tag.Replace("'", "''");
				// Quotes in the tag are doubled so the filter literal stays intact; a null tag
				// matches only an empty Tag.
				foreach(int nodeID in selNodes.Keys)
				{
					DataView kpiView = new DataView( kpiInfoTable, "NodeID=" + nodeID.ToString() + " AND Tag='" + escapedTag + "'", "",DataViewRowState.CurrentRows);  
					// Only the first matching KPI per node is used: a tag found as KpiID 12 at
					// node 3 and not at node 5 gives (NodeID=3 AND KpiID=12).
					if(kpiView.Count > 0)
					{
						if(filter != "")
							filter += " OR ";
						filter += "(NodeID=" + nodeID.ToString() + 
						" AND KpiID=" + kpiView[0]["KpiID"].ToString() + 
						")";
					}
				}
			}
			
				// FALSE makes the view in GetKpiValues match no row rather than every row.
				if(filter == "")
					return "FALSE";

				return filter;
			
		}


		/// <summary>
		/// Needs CreateDataSource first, since it takes both tables from the sources. Each
		/// dimension becomes an OR of its ids; a null selection becomes one comparison with
		/// Constant.UNKNOWN_VALUE, while an empty one adds no restriction.
		/// </summary>
		public void LoadData(Hashtable selSolutions, Hashtable selNodes, Hashtable selPeriods, Hashtable selCases)
		{				

			this.selSolutions = selSolutions;
			this.selNodes = selNodes;
			this.selPeriods = selPeriods;
			this.selCases = selCases;

			string solutionFilter = "";
			string pimsNodeFilter = "";
			string periodFilter = "";
			string caseFilter = "";

			dataSourceFilter = "";
			
			kpiInfoTable= kpiInfoDataSrc.GetDataTable();
            kpiValueTable = kpiValueDataSrc.GetDataTable();
			
			//build filter for solution
			if(selSolutions != null )
			{
				
				foreach(int solutionID in selSolutions.Keys)
				{
					if(solutionFilter == "")
						 solutionFilter = "SolutionID=" + solutionID.ToString();
					else
						solutionFilter = solutionFilter + " OR SolutionID=" + solutionID.ToString();
				}
			}
			else
				solutionFilter = "SolutionID=" + Constant.UNKNOWN_VALUE.ToString();

			//build filter for case
			if(selCases != null )
			{
				
				foreach(int caseID in selCases.Keys)
				{
					if(caseFilter == "")
						caseFilter = "CaseID=" + caseID.ToString();
					else
						caseFilter = caseFilter + " OR CaseID=" + caseID.ToString();
				}
			}
			else
				caseFilter = "CaseID=" + Constant.UNKNOWN_VALUE.ToString();

			//build filter for node
			if(selNodes != null )
			{
				foreach(int nodeID in selNodes.Keys)
				{
					if(pimsNodeFilter == "")
						pimsNodeFilter = "NodeID=" + nodeID.ToString();
					else
						pimsNodeFilter = pimsNodeFilter + " OR NodeID=" + nodeID.ToString();
				}
			}
			else
				pimsNodeFilter = "NodeID=" + Constant.UNKNOWN_VALUE.ToString();

			//build filter for period
			if(selPeriods != null )
			{
				
				foreach(int periodID in selPeriods.Keys)
				{
					if(periodFilter == "")
						periodFilter = "PeriodID=" + periodID.ToString();
					else
						periodFilter = periodFilter + " OR PeriodID=" + periodID.ToString();
				}
			}
			else
				periodFilter = "PeriodID=" + Constant.UNKNOWN_VALUE.ToString();


			// Example: solutions {4}, cases {1, 2} and empty node and period tables give
			// (SolutionID=4) AND (CaseID=1 OR CaseID=2), with ids in Hashtable order.
			if(solutionFilter != "")
				dataSourceFilter = "(" + solutionFilter +")" ;
			if(caseFilter != "")
			{
				if(dataSourceFilter == "")
					dataSourceFilter = "(" + caseFilter +")" ;
				else
					dataSourceFilter = dataSourceFilter + " AND (" + caseFilter +")" ;
			}
			
			if(pimsNodeFilter != "")
			{
				if(dataSourceFilter == "")
					dataSourceFilter = "(" + pimsNodeFilter +")" ;
				else
					dataSourceFilter = dataSourceFilter + " AND (" + pimsNodeFilter +")" ;
			}

			if(periodFilter != "")
			{
				if(dataSourceFilter == "")
					dataSourceFilter = "(" + periodFilter +")" ;
				else
					dataSourceFilter = dataSourceFilter + " AND (" + periodFilter +")" ;
			}
		}


	}
}
