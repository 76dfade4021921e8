/*
 * Base for the purchase and capacity sources: it holds the multi-plant and multi-period flags that
 * shape the subclass SQL, the filtered view they publish in DataMMView, and builders that turn
 * selection Hashtables into DataView row filters. Node and period filters compare names and tags,
 * because the subclass queries return ModelName and the period tag instead of ids.
 */
using System;
using System.Collections;
using System.Data;


namespace Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource
{
	/// <summary>
	/// Summary description for PimsDataSrc.
	/// </summary>
	/// 
	public abstract class PimsDataSrc : AspenPimsDataSource.AbstractPimsDataSrc
	{
		public PimsDataSrc(AspenPimsDataSource.AbsractDataObjectFactory dataObjectFactory, IDbConnection dbConnection):base(dataObjectFactory, dbConnection)
	    {			
	    }
		
		public override void ReadData()
		{
			base.ReadData();			
		}
		


	     
		/// <summary>
		/// Set through SetModelType and read by GetSelectSQL and BuildFilter, so the query and the
		/// filter must see the same value.
		/// </summary>
		bool isMultiPlantModel;
		public bool IsMultiPlantModel
		{
			set{ isMultiPlantModel = value;    }
			get{ return isMultiPlantModel;    }
		}
		
		bool isMultiPeriodModel;
		public bool IsMultiPeriodModel
		{
			set{ isMultiPeriodModel = value;    }
			get{ return isMultiPeriodModel;    }
		}

		/// <summary>
		/// Null until LoadData builds it, after LoadData with no cases, and after
		/// InvalidateLoadData.
		/// </summary>
		DataView dataMMView;
		public DataView DataMMView
		{
			set{ dataMMView = value;    }
			get{ return dataMMView;    }
		}

		/// <summary>
		/// Invalidate DataMMView.
		/// </summary>
		public void InvalidateLoadData()
		{
			dataMMView = null;
		}

		/// <summary>
		/// Set flags for model type (IsMultiPlantModel and IsMultiPeriodModel).
		/// </summary>
		public void SetModelType(NodeType modelType)
		{
			IsMultiPlantModel = Global.IsMultiPlantModel(modelType);
			IsMultiPeriodModel = Global.IsMultiPeriodModel(modelType);

		}


		/// <summary>
		/// Build WHERE statement for case.
		/// </summary>
		public static string BuildCaseFilter(Hashtable selCases)
		{
			// Cases {1, 2} give CaseID=1 OR CaseID=2 in Hashtable order; a null table gives one
			// comparison with Constant.UNKNOWN_VALUE and an empty one gives an empty string.
			string strFilter="";

			if(selCases != null )
			{
				
				foreach(int caseID in selCases.Keys)
				{
					if(strFilter == "")
						strFilter = "CaseID=" + caseID.ToString();
					else
						strFilter = strFilter + " OR CaseID=" + caseID.ToString();
				}
			}
			else
				strFilter = "CaseID=" + Constant.UNKNOWN_VALUE.ToString();


			return strFilter ;
		}



		/// <summary>
		/// Build WHERE statement.
		/// </summary>
		/// <param name="selSolutions"></param>
		/// <param name="selNodes"></param>
		/// <param name="selPeriods"></param>
		/// <param name="selCases"></param>
		/// <returns>string</returns>
		public string BuildFilter(Hashtable selSolutions, Hashtable selNodes,Hashtable selPeriods, Hashtable selCases)
		{

			string strSol = "" ;
			string strMod = "" ;
			string strPerD = "" ;
			string strCase = "" ;
			string strFilter = "" ;

			// Unlike the other dimensions, a null solution table adds no solution restriction.
			if(selSolutions != null )
			{
				
				foreach(int solutionID in selSolutions.Keys)
				{
					if(strSol == "")
						 strSol = "SolutionID=" + solutionID.ToString();
					else
						strSol = strSol + " OR SolutionID=" + solutionID.ToString();
				}
			}


			strCase = BuildCaseFilter(selCases);
			
			// Node and period filters apply only when the query returned ModelName or the period
			// tag.
			if(IsMultiPlantModel)
			{
				strMod = BuildNodeFilter(selNodes);
			}
			if(IsMultiPeriodModel)
			{
				strPerD = BuildPeriodFilter(selPeriods);
			}

			// Example: solution {4}, case {2} and a multi-period model with period tag P1 give
			// (SolutionID=4) AND (CaseID=2) AND (PeriodID='P1').
			if(strSol != "")
				strFilter = "(" + strSol +")" ;

			if(strCase != "")
			{
				if(strFilter == "")
					strFilter = "(" + strCase +")" ;
				else
					strFilter = strFilter + " AND (" + strCase +")" ;
			}
			if(strMod != "")
			{
				if(strFilter == "")
					strFilter = "(" + strMod +")" ;
				else
					strFilter = strFilter + " AND (" + strMod +")" ;
			}
			if(strPerD != "")
			{
				if(strFilter == "")
					strFilter = "(" + strPerD +")" ;
				else
					strFilter = strFilter + " AND (" + strPerD +")" ;
			}

			return strFilter ;
		}
		
		/// <summary>
		/// Build WHERE statement for node.
		/// </summary>
		public static string BuildNodeFilter(Hashtable selNodes)
		{
			string strFilter="";

			if(selNodes != null )
			{
				foreach(int nodeID in selNodes.Keys)
				{
					// Each selected Node is matched by its Description against ModelName, so
					// plants sharing a description are not told apart.
					if(strFilter == "")
						strFilter = "ModelName='" + EscapeFilterValue(((Node)selNodes[nodeID]).Description) + "'";
					else
						strFilter = strFilter + " OR ModelName='" + EscapeFilterValue(((Node)selNodes[nodeID]).Description) + "'";
				}
			}
			else
				strFilter = "ModelName='" + Constant.UNKNOWN_VALUE.ToString() + "'";

			return strFilter ;
		}
		/// <summary>
		///  Build WHERE statement for period.
		/// </summary>
		public static string BuildPeriodFilter(Hashtable selPeriods)
		{
			string strFilter="";

			if(selPeriods != null )
			{
				
				foreach(int periodID in selPeriods.Keys)
				{
					// Values must be Period objects; their Tag is compared because PeriodID holds
					// the tag in the subclass queries.
					if(strFilter == "")
						strFilter = "PeriodID='" + EscapeFilterValue(((Period)selPeriods[periodID]).Tag) + "'";
					else
						strFilter = strFilter + " OR PeriodID='" + EscapeFilterValue(((Period)selPeriods[periodID]).Tag) + "'";
				}
			}
			else
				strFilter = "PeriodID='" + Constant.UNKNOWN_VALUE.ToString() + "'";


			return strFilter ;
		}

		/// <summary>
		/// Doubles single quotes for a filter literal, so Bay's becomes Bay''s; null becomes an
		/// empty string.
		/// </summary>
		private static string EscapeFilterValue(string value)
		{
			return (value == null) ? "" : value.Replace("'", "''");
		}

		
	}
}
