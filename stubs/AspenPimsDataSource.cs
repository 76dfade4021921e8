// Stand-in for the maker's AspenPimsDataSource data-access library, which no registry serves.
// Written from its callers in src/DataSource: a data source runs its SELECT on the results
// database and keeps the result in one DataSet shared by all data sources. The results database
// here is an SQLite file, opened with Mono.Data.Sqlite.
using System.Data;
using Mono.Data.Sqlite;

namespace AspenPimsDataSource
{
	/// <summary>
	/// Stand-in: base type of the factories that make database objects.
	/// </summary>
	public abstract class AbsractDataObjectFactory
	{
	}

	/// <summary>
	/// Stand-in: makes the connection to the results database from the host's connection string
	/// (e.g. "Data Source=results.db").
	/// </summary>
	public class OleDbDataObjectFactory : AbsractDataObjectFactory
	{
		public IDbConnection CreateDbConnection(string connectionString)
		{
			return new SqliteConnection(connectionString);
		}
	}

	/// <summary>
	/// Stand-in: a data source whose SELECT result is kept in the shared DataSet under its table
	/// name, replacing an earlier table of that name.
	/// </summary>
	public abstract class AbstractPimsDataSrc
	{
		private static readonly DataSet dataSet = new DataSet();
		private readonly IDbConnection dbConnection;

		protected AbstractPimsDataSrc(AbsractDataObjectFactory dataObjectFactory, IDbConnection dbConnection)
		{
			this.dbConnection = dbConnection;
		}

		public abstract string GetSelectSQL();

		public abstract string GetTableName();

		protected static DataSet GetDataSet()
		{
			return dataSet;
		}

		public DataTable GetDataTable()
		{
			return dataSet.Tables[GetTableName()];
		}

		public virtual void ReadData()
		{
			bool wasClosed = dbConnection.State == ConnectionState.Closed;
			if (wasClosed)
			{
				dbConnection.Open();
			}
			try
			{
				DataTable table = new DataTable(GetTableName());
				using (IDbCommand command = dbConnection.CreateCommand())
				{
					command.CommandText = GetSelectSQL();
					using (IDataReader reader = command.ExecuteReader())
					{
						table.Load(reader);
					}
				}
				lock (dataSet)
				{
					if (dataSet.Tables.Contains(table.TableName))
					{
						dataSet.Tables.Remove(table.TableName);
					}
					dataSet.Tables.Add(table);
				}
			}
			finally
			{
				if (wasClosed)
				{
					dbConnection.Close();
				}
			}
		}
	}
}
