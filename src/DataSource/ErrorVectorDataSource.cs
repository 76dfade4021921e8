/*
 * Supplies a base data source with a query for primal columns whose name starts with R and whose
 * status is LL or UL. It names the result table ErrorVector and, after the base load, keys that
 * table on five identifying columns.
 */
using System.Data;
using System.Windows.Forms;
using AspenPimsDataSource;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource 
{		
	public class ErrorVectorDataSource : AbstractPimsDataSrc
	{
		public ErrorVectorDataSource(AbsractDataObjectFactory dataObjectFactory, IDbConnection dbConnection) : base(dataObjectFactory, dbConnection)
		{

		}

		public override string GetSelectSQL()
		{
			string sql = "SELECT SolutionID, CaseID, PeriodID, NodeID, ColumnName, "; 
			sql = sql	+ "Status, MarginalValue " + "FROM PrPrimalColumn WHERE (ColumnName LIKE 'R%') AND ";
			sql = sql + "(Status = 'LL' OR Status = 'UL')";

			return sql;
		}

		public override string GetTableName()
		{
			return "ErrorVector";
		}

		public override void ReadData()
		{
			base.ReadData ();
			DataSet dataSet		= AbstractPimsDataSrc.GetDataSet();
			DataTable errVectorTable 	= dataSet.Tables[this.GetTableName()];
			DataColumn[] primaryKeys	= new DataColumn[5];
			primaryKeys[0]			= errVectorTable.Columns["SolutionID"];
			primaryKeys[1]			= errVectorTable.Columns["CaseID"]; 
			primaryKeys[2]			= errVectorTable.Columns["PeriodID"];
			primaryKeys[3]			= errVectorTable.Columns["NodeID"];  
			primaryKeys[4]			= errVectorTable.Columns["ColumnName"]; 
			// The key makes each solution, case, period, node and column name combination unique.
			// Rows that repeat a combination would make this assignment throw.
			errVectorTable.PrimaryKey	= primaryKeys;
		}
	}
}
