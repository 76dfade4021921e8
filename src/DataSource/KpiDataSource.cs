/*
 * Runs whatever query the caller assigns through the write-only SQL property and stores the result
 * as the unkeyed table KpiAny; the property must be set before ReadData.
 */
using System.Data;
using AspenPimsDataSource;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource
{
	/// <summary>
	/// Summary description for KpiDataSource.
	/// </summary>
	public class KpiDataSource:AbstractPimsDataSrc
	{
		string sql ="";
		public KpiDataSource(AbsractDataObjectFactory dataObjectFactory, IDbConnection dbConnection):base(dataObjectFactory, dbConnection)
		{
			
		}

		public override string GetSelectSQL() 
		{
			return sql;				
		}

		public override string GetTableName()
		{
			return "KpiAny";
		}
		
		public override void ReadData()
		{
			base.ReadData();
			
		}		


		public string SQL
		{
			set{ sql = value;}
		}


	}
}
