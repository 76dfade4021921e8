/*
 * Fixed values shared across the program: a marker meaning every entry, a negative marker for
 * unknown values, the column names used to read tables, and the tags that identify standard KPIs.
 */
using System;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor 
{
	/// <summary>
	///  PIMS Constants
	/// </summary>
	public struct Constant
	{
		/// <summary>
		/// tag to specify all entries: all solutions, nodes or periods
		/// </summary>
		public const	int		ALL						=-1;

		/// <summary>
		/// Unknown values
		/// </summary>
		private static Random	random	= new Random();
		/// <summary>
		/// Random.Next excludes its upper bound, so this lies between Int32.MinValue and -1000. It
		/// is drawn once when the type initializes and differs from one run to the next, so it
		/// holds only within one process.
		/// </summary>
		public static readonly int		UNKNOWN_VALUE	= random.Next(Int32.MinValue, -999);
				
		/// <summary>
		/// Name of the tables
		/// </summary>
		public const	string	COLUMNNAME_SOLUTIONID	= "SolutionID";
		public const	string	COLUMNNAME_SOLUTIONDATETIME = "DateTime";
			
		public const	string	COLUMNNAME_MODELID		= "ModelID";
		public const	string	COLUMNNAME_NODEID		= "NodeID";
		public const	string	COLUMNNAME_MODELNAME	= "ModelName";
		public const	string	COLUMNNAME_MODELTYPEID	= "ModelTypeID";
		public const	string	COLUMNNAME_DEPOTID		= "DepotID";
		
		public const	string	COLUMNNAME_DESCRIPTION	= "Description";

		public const	string	COLUMNNAME_CASEID		= "CaseID";
		
		public const	string	COLUMNNAME_PERIODID		= "PeriodID";
		/// <summary>
		/// Holds the same text as COLUMNNAME_KPITAG, so both name the same column.
		/// </summary>
		public const	string	COLUMNNAME_PERIODTAG	= "Tag";
		
		public const	string	COLUMNNAME_KPIID		= "KpiID";
		public const	string	COLUMNNAME_KPITAG		= "Tag";
		public const	string	COLUMNNAME_REPORTTAG	= "ReportTag";
		public const	string	COLUMNNAME_YELLOWVALUE	= "YellowValue";
		public const	string	COLUMNNAME_REDVALUE		= "RedValue";
		public const	string	COLUMNNAME_KPIVALUE		= "Value";
		public const	string	COLUMNNAME_REPORTORDER	= "ReportOrder";

		public const	string	COLUMNNAME_PASSES		= "Passes";

		public const	string	COLUMNNAME_STARTDATETIME= "StartDateTime";
		public const	string	COLUMNNAME_STOPDATETIME = "StopDateTime";

		/// <summary>
		/// stand KPIs
		/// </summary>
		public const	string	KPI_STATUS				= "STATUS";
		/// <summary>
		/// These tags are the case labels in Global.GetKpiDescription; a tag whose value no longer
		/// matches a label there gets the user-defined description.
		/// </summary>
		public const	string	KPI_PENALTIES			= "PENALTIES";
		public const	string	KPI_SOB					= "SOB";
		public const	string	KPI_UOB					= "UOB";
		public const	string	KPI_FPI					= "FPI";
		public const	string	KPI_OPI					= "OPI";
		public const	string	KPI_PROP_MM				= "PROPERTYATMINMAX";
		public const	string	KPI_ERROR_DIST			= "ERRORDISTRIBUTION";
		public const	string	KPI_ERROR_VECTOR		= "ERRORVECTORATBOUND";
		/// <summary>
		/// Unlike the other tags, this one's value differs from its constant's name.
		/// </summary>
		public const	string	KPI_XSLP				= "MAXINFEASIBILITY";
	}
}
