/*
 * Joins each solution in PrSolution to its PrModel row, giving the solution's date, description,
 * model and model type, and keys the result on SolutionID alone.
 */
using System;
using System.Data;
using AspenPimsDataSource;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource
{
	/// <summary>
	/// Summary description for KPISolutionModelDataSrc.
	/// </summary>
	public class KPISolutionModelDataSrc : AbstractPimsDataSrc
	{
		public KPISolutionModelDataSrc(AbsractDataObjectFactory dataObjectFactory, IDbConnection dbConnection):base(dataObjectFactory, dbConnection)
		{
		}
		
		public override string GetSelectSQL() 
		{			
			string sqlStr = "SELECT PrSolution.SolutionID, PrSolution.DateTime, PrSolution.Description,";
			sqlStr += " PrModel.ModelID, PrModel.ModelTypeID FROM PrSolution, PrModel WHERE";
			sqlStr += " PrSolution.SolutionID=PrModel.SolutionID AND PrSolution.ModelID=PrModel.ModelID";
			return sqlStr;
		}
		public override string GetTableName()
		{
			return "SolutionModel";
		}

		public override void ReadData()
		{
			base.ReadData();
			
			DataTable dt = AbstractPimsDataSrc.GetDataSet().Tables[GetTableName()];		
			// A single key column means the join may return at most one row per solution; a second
			// matching PrModel row makes setting the key throw.
			DataColumn[] key = new DataColumn[1];
			
			key[0] = dt.Columns["SolutionID"];

			dt.PrimaryKey = key;
		}
	}
}
