/*
 * Loads depot rows (solution, depot, tag, description) from PrDepot into the shared data set and
 * keys that table on SolutionID and DepotID, so a depot can be found with Rows.Find.
 */
using System.Data;
using AspenPimsDataSource;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource
{
	/// <summary>
	/// Summary description for KPIDepotDataSrc.
	/// </summary>
	public class KPIDepotDataSrc : AbstractPimsDataSrc
	{
		public KPIDepotDataSrc(AbsractDataObjectFactory dataObjectFactory, IDbConnection dbConnection):base(dataObjectFactory, dbConnection)
		{
		}
		
		public override string GetSelectSQL() 
		{			
			string sqlStr = "SELECT SolutionID, DepotID, Tag, Description FROM PrDepot";					  
			return sqlStr;
		}
		public override string GetTableName()
		{
			return "PrDepot";
		}

		public override void ReadData()
		{
			base.ReadData();
			
			DataTable dt = AbstractPimsDataSrc.GetDataSet().Tables[GetTableName()];		
			DataColumn[] key = new DataColumn[2];
			
			key[0] = dt.Columns["SolutionID"];
			key[1] = dt.Columns["DepotID"];
			
			// Setting the key throws if two loaded rows share a SolutionID and DepotID pair.
			dt.PrimaryKey = key;
		}		
	}
}
