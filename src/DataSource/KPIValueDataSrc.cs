/*
 * Reads KPI values from PrKpiValue, one per solution, case, node, period and KPI, and keys the
 * table on those five columns.
 */
using System.Data;
using AspenPimsDataSource;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource
{
	/// <summary>
	/// Summary description for KPIValueDataSrc.
	/// </summary>
	public class KPIValueDataSrc : AbstractPimsDataSrc
	{
		public KPIValueDataSrc(AbsractDataObjectFactory dataObjectFactory, IDbConnection dbConnection):base(dataObjectFactory, dbConnection)
		{
		}
		
		public override string GetSelectSQL() 
		{			
			string sqlStr = "SELECT SolutionID, CaseID, NodeID, PeriodID, KpiID, Value FROM PrKpiValue";					  
			return sqlStr;
		}
		public override string GetTableName()
		{
			return "PrKpiValue";
		}

		public override void ReadData()
		{
			base.ReadData();
			
			DataTable dt = AbstractPimsDataSrc.GetDataSet().Tables[GetTableName()];		
			// PeriodID is the one key column the PrKpi definition key lacks, so one definition row
			// can match many value rows.
			DataColumn[] key = new DataColumn[5];
			
			key[0] = dt.Columns["SolutionID"];
			key[1] = dt.Columns["CaseID"];
			key[2] = dt.Columns["NodeID"];
			key[3] = dt.Columns["PeriodID"];
			key[4] = dt.Columns["KpiID"];
			
			dt.PrimaryKey = key;
		}
	}
}
