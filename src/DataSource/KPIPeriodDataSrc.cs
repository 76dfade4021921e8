/*
 * Reads periods with their day counts from PrPeriod and keys them on SolutionID, CaseID and
 * PeriodID.
 */
using System.Data;
using AspenPimsDataSource;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource
{
	/// <summary>
	/// Summary description for KPIPeriodDataSrc.
	/// </summary>
	public class KPIPeriodDataSrc : AbstractPimsDataSrc
	{
		public KPIPeriodDataSrc(AbsractDataObjectFactory dataObjectFactory, IDbConnection dbConnection):base(dataObjectFactory, dbConnection)
		{
		}
		
		public override string GetSelectSQL() 
		{			
			string sqlStr = "SELECT SolutionID, CaseID, PeriodID, Tag, Description, Days FROM PrPeriod";					  
			return sqlStr;
		}
		public override string GetTableName()
		{
			// The table is stored as PeriodInfo, not PrPeriod, so ReadData and any caller must
			// look it up under this name in the shared data set.
			return "PeriodInfo";
		}

		public override void ReadData()
		{
			base.ReadData();
			
			DataTable dt = AbstractPimsDataSrc.GetDataSet().Tables[GetTableName()];		
			DataColumn[] key = new DataColumn[3];
			
			key[0] = dt.Columns["SolutionID"];
			key[1] = dt.Columns["CaseID"];
			key[2] = dt.Columns["PeriodID"];
			
			dt.PrimaryKey = key;
		}
	}
}
