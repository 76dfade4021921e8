/*
 * Reads only the PrModel rows with ReportFlag=1 and keys the in-memory PrModel table on SolutionID
 * and ModelID.
 */
using System.Data;
using AspenPimsDataSource;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource
{
	/// <summary>
	/// Summary description for KPIModelDataSrc.
	/// </summary>
	public class KPIModelDataSrc : AbstractPimsDataSrc
	{
		public KPIModelDataSrc(AbsractDataObjectFactory dataObjectFactory, IDbConnection dbConnection):base(dataObjectFactory, dbConnection)
		{
		}
		
		public override string GetSelectSQL() 
		{			
			string sqlStr = "SELECT SolutionID, ModelID, ModelName, ModelTypeID, Tag, Description";
			// Models whose ReportFlag is anything but 1, null included, never reach the table, so
			// a key lookup finds nothing for them.
			sqlStr +=" FROM PrModel WHERE ReportFlag=1";

			return sqlStr;
		}
		public override string GetTableName()
		{
			return "PrModel";
		}

		public override void ReadData()
		{
			base.ReadData();
			
			DataTable dt = AbstractPimsDataSrc.GetDataSet().Tables[GetTableName()];		
			DataColumn[] key = new DataColumn[2];
			
			key[0] = dt.Columns["SolutionID"];
			key[1] = dt.Columns["ModelID"];
			
			dt.PrimaryKey = key;
		}
	}
}
