/*
 * Holds an error-vector data source and a filtered view over its table, narrowed by selected
 * solutions, cases, nodes and periods. Callers set the factory, connection and threshold, then
 * call CreateDataSource before LoadData, because LoadData reads the source's table. LoadData
 * builds one row filter and wraps the table in a view. It then adds a placeholder row for every
 * selected combination that has R columns but no error-vector row. ScanForError runs its own query
 * to list cases whose marginal values pass the threshold.
 */
using System.Collections;
using System.Data;
using System.Windows.Forms;
using AspenPimsDataSource;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource 
{
	public class ErrorVectorDataSourceCache : IDataCache, IDatabaseConnection
	{
		ErrorVectorDataSource errorVectorDataSrc;
		DataView errorVectorView;
		AbsractDataObjectFactory dataObjectFactory;
		IDbConnection dbConnection;

		/// <summary>
		/// Threshold on the absolute marginal value used by ScanForError; it stays 0 until DjFilter
		/// is set.
		/// </summary>
		double djFilter;
		/// <summary>
		/// Row filter from the latest LoadData, reused as a SQL WHERE fragment for the
		/// distinct-combination query.
		/// </summary>
		string dataSourceFilter = "";

        public double DjFilter
        {
            set{ djFilter = value;}
        }

        public bool IsDataSourceValid
        {
            get
            {
                return (errorVectorDataSrc != null);
            }
        }

        public bool IsLoadDataValid
        {
            get
            {
                return (errorVectorView != null);
            }
        }

		public ErrorVectorDataSource ErrorVectorDataSrc
		{
			get
			{
				return errorVectorDataSrc;
			}
		}

		public DataView ErrorVectorView
		{
			get
			{
				return errorVectorView;
			}
		}

        public AbsractDataObjectFactory DataObjectFactory
        {
            set{ dataObjectFactory = value;}
        }

		public IDbConnection Connection
		{
			set{ dbConnection = value;}
		}

        #region IDataCache Members

        public void InvalidateDataSource()
        {
			// Only drops the reference; the next CreateDataSource builds a new source.
			errorVectorDataSrc = null;
        }

        public void InvalidateLoadData()
        {
			errorVectorView = null;
        }

        public void CreateDataSource()
        {
			// An existing source is kept, but its data is reread on every call.
			if (errorVectorDataSrc == null)
			{
				errorVectorDataSrc = new ErrorVectorDataSource(dataObjectFactory, dbConnection);
			}
			errorVectorDataSrc.ReadData();
        }

        public string[][] ScanForError(int solutionID)
        {
			string[][] arrRet = null;

			// InvariantCulture keeps a dot as the decimal mark, so 0.5 is written as 0.5 and not
			// 0,5 under any locale.
			string strSql = "SELECT DISTINCT CaseID, MarginalValue FROM PrPrimalColumn WHERE (ColumnName LIKE 'R%') AND (Status = 'LL' OR Status = 'UL')" +
				"  AND ABS(MarginalValue) > " + djFilter.ToString(System.Globalization.CultureInfo.InvariantCulture);

			// Constant.ALL leaves out the solution test, so cases from every solution are scanned.
			if (solutionID != Constant.ALL)
				strSql = strSql + " AND SolutionID = " + solutionID.ToString();

			KpiDataSource kpiDataSrc = new KpiDataSource(dataObjectFactory, dbConnection);
			kpiDataSrc.SQL = strSql;
			kpiDataSrc.ReadData();
			DataTable rsltTbl = kpiDataSrc.GetDataTable();

			// The query returns one row per distinct pair of case and marginal value. A case with
			// two different marginal values therefore appears twice in the result.
			arrRet = new string[rsltTbl.Rows.Count][];
			for (int i = 0; i < rsltTbl.Rows.Count; i++)
			{
				arrRet[i] = new string[2];
				arrRet[i][0] = rsltTbl.Rows[i]["CaseID"].ToString();
				// The second entry tags each case with the error-vector KPI name.
				arrRet[i][1] = Constant.KPI_ERROR_VECTOR;
			}
			
			return arrRet;
        }


        public void LoadData(Hashtable selSolutions, Hashtable selNodes, Hashtable selPeriods, Hashtable selCases)
        {
			string solutionStr  = "";
			string nodeStr      = "";
			string periodStr    = "";
			string caseStr      = "";

			dataSourceFilter = "";          // Filter for the error view data set

			if (selSolutions != null)
			{
				// Each key is cast to int and adds an OR term. For example, keys 3 and 5 give
				// "SolutionID=3 OR SolutionID=5".
				foreach (int i in selSolutions.Keys)
				{
					if (solutionStr == "") 
						solutionStr = solutionStr + "SolutionID=" + i;
					else
						solutionStr = solutionStr + " OR SolutionID=" + i;
				}
			}
			else
			{
				// A null selection matches only rows whose ID equals Constant.UNKNOWN_VALUE; it
				// does not match all rows.
				solutionStr = "SolutionID=" + Constant.UNKNOWN_VALUE;
			}

			if (selCases != null)
			{
				foreach (int i in selCases.Keys)
				{
					if (caseStr == "") 
						caseStr = caseStr + "CaseID=" + i;
					else
						caseStr = caseStr + " OR CaseID=" + i;
				}
			}
			else
			{
				caseStr = "CaseID=" + Constant.UNKNOWN_VALUE;
			}

			if (selNodes != null)
			{
				foreach (int i in selNodes.Keys)
				{
					if (nodeStr == "") 
						nodeStr = nodeStr + "NodeID=" + i;
					else
						nodeStr = nodeStr + " OR NodeID=" + i;
				}
			}
			else
			{
				nodeStr = "NodeID=" + Constant.UNKNOWN_VALUE;
			}

			if (selPeriods != null)
			{
				foreach (int i in selPeriods.Keys)
				{
					if (periodStr == "") 
						periodStr = periodStr + "PeriodID=" + i;
					else
						periodStr = periodStr + " OR PeriodID=" + i;
				}
			}
			else
			{
				periodStr = "PeriodID=" + Constant.UNKNOWN_VALUE;
			}
	
			// An empty but non-null selection leaves its string empty, so that dimension is not
			// filtered at all. For example, solutions {1} and cases {2,4}, with nodes and periods
			// empty, give "(SolutionID=1) AND (CaseID=2 OR CaseID=4)".
			if (solutionStr != "" )
			{
				dataSourceFilter = "(" + solutionStr + ")";
			}

			if (caseStr != "" )
			{
				if (dataSourceFilter == "")
				{
					dataSourceFilter = "(" + caseStr + ")";
				}
				else
				{
					dataSourceFilter = dataSourceFilter + " AND (" + caseStr + ")";
				}
			}
			
			if (nodeStr != "")
			{
				if (dataSourceFilter == "")
				{
					dataSourceFilter = "(" + nodeStr + ")";
				}
				else
				{
					dataSourceFilter = dataSourceFilter +  " AND (" + nodeStr + ")";
				}
			}

			if (periodStr != "" )
			{
				if (dataSourceFilter == "")
				{
					dataSourceFilter = "(" + periodStr + ")";
				}
				else
				{
					dataSourceFilter = dataSourceFilter + " AND (" + periodStr + ")";
				}
			}
			
			DataTable errorVectorTable = errorVectorDataSrc.GetDataTable();
			// OriginalRows shows rows as last accepted, so rows added below stay out of the view
			// until AcceptChanges.
			errorVectorView  = new DataView(errorVectorTable, 
				dataSourceFilter, "", DataViewRowState.OriginalRows);


			KpiDataSource distinctCaseDataSrc = new KpiDataSource(dataObjectFactory, dbConnection);
			// The view filter also serves as the SQL condition here, which limits the combinations
			// to the selection. An empty filter leaves only the R column test.
			distinctCaseDataSrc.SQL = "SELECT DISTINCT SolutionID, CaseID, PeriodID, NodeID FROM PrPrimalColumn WHERE " + (dataSourceFilter == "" ? "" : dataSourceFilter + " AND ") + "(ColumnName LIKE 'R%')";
			distinctCaseDataSrc.ReadData();
			DataTable distinctCaseTable = distinctCaseDataSrc.GetDataTable();


			foreach (DataRow distinctCaseRow in distinctCaseTable.Rows)
			{
				bool caseExist = false;
				// This is a linear scan of the view for each combination, so the cost grows with
				// combinations times error rows.
				foreach (DataRowView errorVectorViewRow in errorVectorView)
				{  
					if (  (errorVectorViewRow["SolutionID"].ToString() == distinctCaseRow["SolutionID"].ToString())
						&& (errorVectorViewRow["CaseID"].ToString() == distinctCaseRow["CaseID"].ToString()) 
						&& (errorVectorViewRow["PeriodID"].ToString() == distinctCaseRow["PeriodID"].ToString()) 
						&& (errorVectorViewRow["NodeID"].ToString() == distinctCaseRow["NodeID"].ToString()) )
					{
						caseExist = true;
						break;
					}
				}
				if (caseExist == false)
				{
					// The placeholder follows the source query's column order, with an empty
					// column name and null status and marginal value.
					errorVectorTable.Rows.Add(new object[] { distinctCaseRow["SolutionID"], distinctCaseRow["CaseID"], distinctCaseRow["PeriodID"], 
															 distinctCaseRow["NodeID"], "", null, null} );
				}
			}
			// Commits the placeholders as unchanged rows, so the OriginalRows view now shows them.
			errorVectorTable.AcceptChanges();
        }

        #endregion
    }
}
