/*
 * Reads purchase results joined to stream tags, adding the period tag and a plant name when the
 * model type needs them, and publishes a filtered, optionally sorted view in DataMMView. LoadData
 * must set the model type before ReadData because GetSelectSQL reads both flags.
 */
using System.Collections;
using System.Data;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource
{
	/// <summary>
	/// Summary description for PimsBuyDataSrc.
	/// </summary>
	public class PimsBuyDataSrc : PimsDataSrc
	{
		public PimsBuyDataSrc(AspenPimsDataSource.AbsractDataObjectFactory dataObjectFactory, IDbConnection dbConnection):base(dataObjectFactory, dbConnection)
		{
		}


		public override string GetSelectSQL() 
		{
            string strColumns = " ";
			// Every table added ends with a comma, so appending GetTableName() closes the FROM
			// list.
			string strTables = "PrStream, ";
			string strWhere = " WHERE PrStream.SolutionID=PrPurchase.SolutionID";
            strWhere += " AND PrStream.CaseID=PrPurchase.CaseID";			
			strWhere += " AND PrStream.NodeID=PrPurchase.NodeID";
            strWhere += " AND PrStream.StreamID=PrPurchase.StreamID";		

			if(IsMultiPeriodModel)
			{
				// The period tag comes back under the name PeriodID, which is why
				// BuildPeriodFilter compares PeriodID with tags.
				strColumns += "PrPeriod.Tag AS PeriodID, ";
				strTables +=  "PrPeriod, ";
			    strWhere += " AND PrPurchase.PeriodID=PrPeriod.PeriodID " ;
                strWhere += " AND PrPurchase.SolutionID=PrPeriod.SolutionID " ;
                strWhere += " AND PrPurchase.CaseID=PrPeriod.CaseID" ;
			}

			if(IsMultiPlantModel)
			{				
				strColumns += "DM.ModelName, " ;
				// DM merges depots and models into one SolutionID, ModelName, ModelID list, so a
				// purchase node matches either.
				strTables += "( SELECT PrDepot.SolutionID, PrDepot.Description AS ModelName, PrDepot.DepotID AS ModelID FROM PrDepot UNION SELECT SolutionID, ModelName, ModelID FROM PrModel) DM, ";
				strWhere += " AND PrPurchase.NodeID=DM.ModelID";
				strWhere += " AND PrPurchase.SolutionID=DM.SolutionID " ;
			}

            string sqlStr = "SELECT PrPurchase.SolutionID, PrPurchase.CaseID, " + strColumns + " PrPurchase.StreamID, PrStream.Tag, PrPurchase.Activity, PrPurchase.MarginalValue, PrPurchase.MinValue, PrPurchase.MaxValue, PrPurchase.Description FROM " + strTables + GetTableName() + strWhere;
            
			return sqlStr;
		}

		public override string GetTableName()
		{
			return "PrPurchase";
		}


		public void LoadData( NodeType modelType , bool showStatistics, Hashtable selSolutions, Hashtable selNodes,Hashtable selPeriods, Hashtable selCases)
		{

			SetModelType(modelType);

	
			// No selected cases clears the view without querying.
			if(selCases == null || selCases.Count ==0 ) // to prevent loading all cases
			{                       
				DataMMView = null;
				return;
			}
			
            ReadData();
			
			DataTable purchaseTable = GetDataTable();

			if(purchaseTable!=null)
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

					// With statistics, a multi-period, multi-plant model sorts by StreamID,
					// PeriodID, ModelName, Activity ASC; without them the sort string stays empty
					// and table order is kept.
					strOrderBy =  "StreamID, " + strAdd + " Activity ASC";
				}
				DataMMView = new DataView( purchaseTable, strFilter, strOrderBy ,DataViewRowState.CurrentRows); 				
			}
		
	
		}
	}
}
