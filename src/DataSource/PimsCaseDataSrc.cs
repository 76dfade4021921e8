/*
 * Reads each case's description from PrCase and keys the table on SolutionID and CaseID, so
 * Rows.Find can look up a case by both ids.
 */
using System.Data;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource
{
	/// <summary>
	/// Summary description for PimsCaseDataSrc.
	/// </summary>
	public class PimsCaseDataSrc : AspenPimsDataSource.AbstractPimsDataSrc
	{
		public PimsCaseDataSrc(AspenPimsDataSource.AbsractDataObjectFactory dataObjectFactory, IDbConnection dbConnection):base(dataObjectFactory, dbConnection)
		{
		}
		


		public override string GetSelectSQL() 
		{
			string sqlStr = "SELECT SolutionID, CaseID, Description FROM PrCase";
			return sqlStr;
		}
		
		public override string GetTableName()
		{
			return "PrCase";
		}

		public override void ReadData()
		{
			base.ReadData();

			DataTable dt = AspenPimsDataSource.AbstractPimsDataSrc.GetDataSet().Tables[GetTableName()];		
			DataColumn[] key = new DataColumn[2];

			key[0] = dt.Columns["SolutionID"];
			key[1] = dt.Columns["CaseID"];

			// Duplicate SolutionID and CaseID pairs in the loaded rows make this assignment throw.
			dt.PrimaryKey = key;

		}

		
	
	}
}
