/*
 * Reads capacity-limit results for capacities with ReportFlag = 1, with tag and description,
 * adding the period tag and plant name as the model type needs, and exposes a filtered, optionally
 * sorted view in DataMMView. SetModelType in LoadData must come before ReadData because the query
 * depends on both flags.
 */
using System.Collections;
using System.Data;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource
{
	/// <summary>
	/// Summary description for PimsCapacityDataSrc.
	/// </summary>
	public class PimsCapacityDataSrc : PimsDataSrc
	{
		
		
		public PimsCapacityDataSrc(AspenPimsDataSource.AbsractDataObjectFactory dataObjectFactory, IDbConnection dbConnection):base(dataObjectFactory, dbConnection)
		{			
		}


		public override string GetSelectSQL() 
		{
			
			string strColumns = " ";
			string strTables = "PrCapacity, ";
			string strWhere = " WHERE PrCapacityLimit.SolutionID=PrCapacity.SolutionID ";
            strWhere += " AND PrCapacityLimit.CaseID=PrCapacity.CaseID";
			strWhere += " AND PrCapacityLimit.CapacityID=PrCapacity.CapacityID";
			strWhere += " AND PrCapacity.ReportFlag = 1" ;

			if(IsMultiPeriodModel)
			{
				// PeriodID holds the period tag here, matching BuildPeriodFilter.
				strColumns += "PrPeriod.Tag AS PeriodID, ";
				strTables +=  "PrPeriod, ";
				strWhere += " AND PrCapacityLimit.PeriodID=PrPeriod.PeriodID";
				strWhere += " AND PrCapacityLimit.SolutionID=PrPeriod.SolutionID " ;
                strWhere += " AND PrCapacityLimit.CaseID=PrPeriod.CaseID" ;
			}
			if(IsMultiPlantModel)
			{				
				strColumns += "DM.ModelName, " ;
				strTables += "( SELECT PrDepot.SolutionID, PrDepot.Description AS ModelName, PrDepot.DepotID AS ModelID FROM PrDepot UNION SELECT SolutionID, ModelName, ModelID FROM PrModel) DM, ";
				// Only multi-plant queries tie the limit's ModelID to PrCapacity.ModelID and to
				// DM, which unions depots and models so either can supply ModelName.
				strWhere += " AND PrCapacityLimit.ModelID=DM.ModelID";
				strWhere += " AND PrCapacityLimit.SolutionID=DM.SolutionID "  ;
                strWhere += " AND PrCapacityLimit.SolutionID=PrCapacity.SolutionID " ;
                strWhere += " AND PrCapacityLimit.ModelID=PrCapacity.ModelID";
			}
            
            string sqlStr = "SELECT PrCapacityLimit.SolutionID, PrCapacityLimit.CaseID, " + strColumns + " PrCapacityLimit.ModelID, PrCapacityLimit.CapacityID, PrCapacityLimit.Activity, PrCapacityLimit.MarginalValue, PrCapacityLimit.MinValue, PrCapacityLimit.MaxValue, PrCapacity.Tag, PrCapacity.Description FROM " + strTables + GetTableName() + strWhere;
            return sqlStr;			
		}

		public override string GetTableName()
		{
			return "PrCapacityLimit";
		}

		

		public void LoadData( NodeType modelType , bool showStatistics, Hashtable selSolutions, Hashtable selNodes,Hashtable selPeriods, Hashtable selCases)
		{

			SetModelType(modelType);
			

			// A null or empty case selection clears DataMMView and skips the query.
			if(selCases == null || selCases.Count ==0 ) // to prevent loading all cases
			{                       
				DataMMView = null;
				return;
			}
			
			
			ReadData();
			DataTable capTable = GetDataTable();

			if(capTable!=null)
			{	
				string strOrderBy = "";				
				string strFilter = BuildFilter(selSolutions, selNodes, selPeriods, selCases);
					
				if(showStatistics)
				{
					string strAdd = " ";

					if(IsMultiPeriodModel)
					{				
						strAdd =  " PeriodID, ";
					}

					if(IsMultiPlantModel)
					{
						strAdd +=  " ModelName, " ;
					}


				
					// Statistics sort by capacity, then period and plant when present, then
					// activity; a single-period, single-plant model gives CapacityID, Activity
					// ASC.
					strOrderBy =  "CapacityID, " + strAdd + " Activity ASC";
				}
					// BuildFilter restricts nodes and periods only for multi-plant and
					// multi-period models.
					DataMMView = new DataView( capTable, strFilter, strOrderBy ,DataViewRowState.CurrentRows); 				
			}

			
		}		
	}
}
