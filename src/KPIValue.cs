/*
 * Carries one KPI result for a solution, case, node and period. The constructor fixes the
 * identifying values, the name and the number. Descriptive text, model and period labels,
 * thresholds and report order are filled later through setters.
 */
namespace Belnelia.SupplyChain.PIMS.PimsDoctor 
{
	public class KPIValue
	{
		protected double solutionValue;
		protected int solutionID;
		protected string solutionDateTime;
		protected int caseID;
		protected int nodeID;
		protected string modelName;
		protected int periodID;
		protected string periodTag;
		protected string name;
		protected string description;
		/// <summary>
		/// Both levels are stored exactly as given; nothing in this class compares them with the
		/// solution value.
		/// </summary>
		protected double yellowLevel;
		protected double redLevel;
		protected int reportOrder;

		/// <summary>
		/// Until their setters run, the text fields stay null, and the levels and report order stay
		/// 0.
		/// </summary>
		public KPIValue(int solutionID, int caseID, int nodeID, int periodID, string name, double solutionValue)
		{
			this.solutionID=solutionID;
			this.caseID=caseID;
			this.nodeID=nodeID;
			this.periodID=periodID;
			this.solutionValue=solutionValue;
			this.name=name;
		}

		public int SolutionID
		{
			get
			{
				return this.solutionID;
			}
		}

		public string SolutionDateTime
		{
			get
			{
				return this.solutionDateTime;
			}
			set
			{
				this.solutionDateTime=value;
			}
		}

		public int CaseID
		{
			get
			{
				return this.caseID;
			}
		}

		public int PeriodID
		{
			get
			{
				return this.periodID;
			}
		}

		public string PeriodTag
		{
			get
			{
				return this.periodTag;
			}
			set
			{
				this.periodTag=value;
			}
		}

		public double SolutionValue
		{
			get
			{
				return this.solutionValue;
			}
		}

		public int NodeID
		{
			get
			{
				return this.nodeID;
			}
		}

		public string ModelName
		{
			get
			{
				return this.modelName;
			}
			set
			{
				this.modelName=value;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
		}

		public string Description
		{
			get
			{
				return this.description;
			}
			set
			{
				this.description=value;
			}
		}

		public double YellowLevel
		{
			get
			{
				return this.yellowLevel;
			}
			set
			{
				this.yellowLevel=value;
			}
		}

		public double RedLevel
		{
			get
			{
				return this.redLevel;
			}
			set
			{
				this.redLevel=value;
			}
		}
		
		public int ReportOrder
		{
			get
			{
				return this.reportOrder;
			}
			set
			{
				this.reportOrder=value;
			}
		}
	}
}
