/*
 * Maps tree node keys and KPI tags to display text and tests model type flags. TreeViewNode pairs
 * each fixed English key with a text read from the project resources. Global uses those texts:
 * GetKpiDescription turns a KPI tag from Constant into a node text, and the Is* methods test bits
 * of a NodeType value.
 */
using System.Windows.Forms;
using System.Resources;
using Belnelia.SupplyChain.PIMS.PimsDoctor;


namespace Belnelia.SupplyChain.PIMS.PimsDoctor 
{
	/// <summary>
	///  PIMS Constants
	/// </summary>	
	internal struct TreeViewNode
	{
		/// <summary>
		/// These keys are compile-time constants and stay the same in every language; the matching
		/// *_TEXT fields below carry the text shown to the user.
		/// </summary>
		public const	string	SOLUTION_EVALUATION				= "Solution evaluation";
		public const	string	SYSTEM_DEFINED					= "System defined";
		public const	string	PROPERTY_MINMAX					= "Properties at min/max";
		public const	string	PURCHASE_MINMAX					= "Purchase at min/max";
		public const	string	SALE_MINMAX						= "Sale at min/max";
		public const	string	CAPACITY_MINMAX					= "Capacity at min/max";
		public const	string	PROCLIM_MINMAX					= "Process Limit at min/max";
		public const	string	ERROR_DISTRIBUTION				= "Error distributions";
		public const	string	ERROR_VECTOR_AT_BOUND			= "Error vectors at bound";
		public const	string	MULTIPATH_DETECTION			  = "Multipath detection";
		public const	string	SOLUTION_STATUS					= "Solution status";
		public const	string	ACTIVE_PENALTY					= "Active penalties";
		public const	string	STREAM_OUT_OF_BALANCE			= "Streams out of balance";
		public const	string	UTILITY_OUT_OF_BALANCE			= "Utilities out of balance";
		public const	string	FIRST_PASS_INFEASIBILITY		= "First pass infeasibilities";
		public const	string	OTHER_PASS_INFEASIBILITY		= "Other pass infeasibilities";
		public const	string	XSLP							= "XSLP";
		public const	string	USER_DEFINED					= "User defined";
		public const	string	MARGINAL_VALUE_ANALYSIS			= "Marginal value analysis";
		public const	string	PDIST_TABLE						= "PDIST table";

		/// <summary>
		///  Node Text
		/// </summary>
		public static string	SOLUTION_EVALUATION_TEXT		= global::PimsDoctor.Properties.Resources.SolutionEvaluation;
		/// <summary>
		/// Static initializers read these values from the resources once, before TreeViewNode is
		/// first used. A later change of resource culture does not update them, and because they
		/// are not readonly, any code can overwrite them.
		/// </summary>
		public static string	SYSTEM_DEFINED_TEXT				= global::PimsDoctor.Properties.Resources.SystemDefined;
		public static string	PROPERTY_MINMAX_TEXT			= global::PimsDoctor.Properties.Resources.PropertiesMinMax;
		public static string	PURCHASE_MINMAX_TEXT			= global::PimsDoctor.Properties.Resources.PurchaseMinMax;
		public static string	SALE_MINMAX_TEXT				= global::PimsDoctor.Properties.Resources.SaleMiMmax;
		public static string	CAPACITY_MINMAX_TEXT			= global::PimsDoctor.Properties.Resources.CapacityMinMax;
		public static string	PROCLIM_MINMAX_TEXT				= global::PimsDoctor.Properties.Resources.ProcessLimitMinMax;
		public static string	ERROR_DISTRIBUTION_TEXT			= global::PimsDoctor.Properties.Resources.ErrorDistributions;
		public static string	ERROR_VECTOR_AT_BOUND_TEXT		= global::PimsDoctor.Properties.Resources.ErrorVectorsAtBound;
		public static string	MULTIPATH_DETECTION_TEXT	  = global::PimsDoctor.Properties.Resources.MultipathDetection;
		public static string	SOLUTION_STATUS_TEXT			= global::PimsDoctor.Properties.Resources.SolutionStatus;
		public static string	ACTIVE_PENALTY_TEXT			= global::PimsDoctor.Properties.Resources.ActivePenalties;
		public static string	STREAM_OUT_OF_BALANCE_TEXT		= global::PimsDoctor.Properties.Resources.StreamsOutOfBalance;
		public static string	UTILITY_OUT_OF_BALANCE_TEXT		= global::PimsDoctor.Properties.Resources.UtilitiesOutOfBalance;
		public static string	FIRST_PASS_INFEASIBILITY_TEXT	= global::PimsDoctor.Properties.Resources.FirstPassInfeasibilities;
		public static string	OTHER_PASS_INFEASIBILITY_TEXT	= global::PimsDoctor.Properties.Resources.OtherPassInfeasibilities;
		public static string	XSLP_TEXT						      = global::PimsDoctor.Properties.Resources.XSLP;
		public static string	USER_DEFINED_TEXT				    = global::PimsDoctor.Properties.Resources.UserDefined;
		public static string	MARGINAL_VALUE_ANALYSIS_TEXT	= global::PimsDoctor.Properties.Resources.MarginalValueAnalysis;
		public static string	PDIST_TABLE_TEXT				      = global::PimsDoctor.Properties.Resources.PDISTTable;
	}

	/// <summary>
	/// Stateless helpers over NodeType flags and KPI tags.
	/// </summary>
	public struct Global
	{
		public static bool IsMultiPeriodModel(NodeType modelType)
		{
				// After masking, the shift drops bit 0, so a match on bit 0 alone gives false;
				// only matches on higher bits of the mask count.
				return (((int)modelType & (int)NodeType.MultiPeriodModel) >> 1) != 0;
		}

		public static bool IsMultiPlantModel(NodeType modelType)
		{
				// The MultiPlantModel mask (5) keeps bits 0 and 2, then the shift drops bit 0,
				// leaving bit 2 at position 1: a value of 4 gives 4 >> 1 = 2, so true.
				return (((int)modelType & (int)NodeType.MultiPlantModel) >> 1) != 0;
		}

		public static bool IsModel(NodeType modelType)
		{
				// True when the value shares any bit with StandardModel, not only when it equals
				// it.
				return (modelType & NodeType.StandardModel) != 0;
		}

		public static string GetKpiDescription(string kpiTag)
		{
			// Matching is exact and case-sensitive. A null tag matches no case and falls through
			// to the user-defined text.
			switch (kpiTag)
			{
				case Constant.KPI_STATUS:
					return TreeViewNode.SOLUTION_STATUS_TEXT;
				case Constant.KPI_PENALTIES:
					return TreeViewNode.ACTIVE_PENALTY_TEXT;
				case Constant.KPI_SOB:
					return TreeViewNode.STREAM_OUT_OF_BALANCE_TEXT;
				case Constant.KPI_UOB:
					return TreeViewNode.UTILITY_OUT_OF_BALANCE_TEXT;
				case Constant.KPI_FPI:
					return TreeViewNode.FIRST_PASS_INFEASIBILITY_TEXT;
				case Constant.KPI_OPI:
					return TreeViewNode.OTHER_PASS_INFEASIBILITY_TEXT;
				case Constant.KPI_ERROR_VECTOR:
					return TreeViewNode.ERROR_VECTOR_AT_BOUND_TEXT;
				case Constant.KPI_PROP_MM:
					return TreeViewNode.PROPERTY_MINMAX_TEXT;
				case Constant.KPI_ERROR_DIST:
					return TreeViewNode.ERROR_DISTRIBUTION_TEXT;
				case Constant.KPI_XSLP:
					return TreeViewNode.XSLP_TEXT;
			}
			// Any tag outside the ten standard KPIs, such as a differently cased one, is treated
			// as user defined.
			return TreeViewNode.USER_DEFINED_TEXT;
		}
	}
}
