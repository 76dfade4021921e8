/*
 * Reads KPI definitions from PrKpi, including yellow and red thresholds and report order, and keys
 * the table on SolutionID, CaseID, NodeID and KpiID.
 */
using System.Data;
using AspenPimsDataSource;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource
{
	/// <summary>
	/// Summary description for KPIInfoDataSrc.
	/// </summary>
	/// 
	public class KPIInfoDataSrc : AbstractPimsDataSrc
	{
		public KPIInfoDataSrc(AbsractDataObjectFactory dataObjectFactory, IDbConnection dbConnection):base(dataObjectFactory, dbConnection)
		{
		}
		
		public override string GetSelectSQL() 
		{			
			string sqlStr = "SELECT SolutionID, CaseID, NodeID, KpiID, Tag, ReportTag, " +					
                      "Description, YellowValue, RedValue, ReportOrder FROM PrKpi";					  
			return sqlStr;
		}
		public override string GetTableName()
		{
			return "PrKpi";
		}

		public override void ReadData()
		{
			base.ReadData();
			
			DataTable dt = AbstractPimsDataSrc.GetDataSet().Tables[GetTableName()];		
			// This column order is the order KpiDataSourceCache.GetKpiValues uses for its four
			// Rows.Find values, so changing one means changing the other.
			DataColumn[] key = new DataColumn[4];
			
			key[0] = dt.Columns["SolutionID"];
			key[1] = dt.Columns["CaseID"];
			key[2] = dt.Columns["NodeID"];
			key[3] = dt.Columns["KpiID"];
			
			dt.PrimaryKey = key;
		}
	}
}
