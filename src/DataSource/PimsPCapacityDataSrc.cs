using Belnelia.SupplyChain.PIMS.PimsDoctor;
using AspenPimsDataSource;
using System.Collections;
using System.Data;
using System.Diagnostics;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource
{
    /// <summary>
    /// Derive a PIMS Capacity specific data source class from general data mm source class.
    /// </summary>
    public class PimsPCapacityDataSrc : PimsDataSrc
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataObjectFactory">DB type specific factory to create data objects</param>
        /// <param name="dbConnection">DB type specific connection to DB</param>
        public PimsPCapacityDataSrc(AbsractDataObjectFactory dataObjectFactory, IDbConnection dbConnection)
            : base(dataObjectFactory, dbConnection) { }
        #endregion Constructors

        #region Protected Overridden Methods
        /// <summary>
        /// Gets SQL select statement for DataTable
        /// </summary>
        /// <returns>a SQL select statement</returns>
        public override string GetSelectSQL()
        {
            // The leading space keeps the optional columns apart from "CaseID," when they are
            // appended to the select list.
            string columns = " ";
            // Tables are joined by listing them comma-separated; each optional table adds its
            // trailing comma so GetTableName() can come last without one.
            string tables = "PrProcessCapacity, ";
            string dmTablesCond = " WHERE PrProcessCapacityLimit.SolutionID=PrProcessCapacity.SolutionID ";
            dmTablesCond += " AND PrProcessCapacityLimit.ProcessCapacityID=PrProcessCapacity.ProcessCapacityID";
            dmTablesCond += " AND PrProcessCapacityLimit.CaseID=PrProcessCapacity.CaseID";

            // Period and plant joins are added only for model types that carry those dimensions,
            // so single-period or single-plant models never reference PrPeriod or DM.
            if (IsMultiPeriodModel)
            {
                columns += "PrPeriod.Tag AS PeriodID, ";
                tables += "PrPeriod, ";
                dmTablesCond += " AND PrProcessCapacityLimit.PeriodID=PrPeriod.PeriodID";
                dmTablesCond += " AND PrProcessCapacityLimit.SolutionID=PrPeriod.SolutionID ";
                dmTablesCond += " AND PrProcessCapacityLimit.CaseID=PrPeriod.CaseID";
            }

            if (IsMultiPlantModel)
            {
                columns += "DM.ModelName, ";
                // DM merges depots and models into one SolutionID/ModelName/ModelID set, so a
                // limit row finds its name whether its ModelID is a depot or a model.
                tables += "( SELECT PrDepot.SolutionID, PrDepot.Description AS ModelName, PrDepot.DepotID AS ModelID FROM PrDepot UNION SELECT SolutionID, ModelName, ModelID FROM PrModel) DM, ";
                dmTablesCond += " AND PrProcessCapacityLimit.ModelID=DM.ModelID";
                dmTablesCond += " AND PrProcessCapacityLimit.SolutionID=DM.SolutionID ";

                // Also ties the capacity definition to the same model, so a capacity ID reused
                // across plants does not pair rows from different plants.
                dmTablesCond += " AND PrProcessCapacityLimit.SolutionID=PrProcessCapacity.SolutionID ";
                dmTablesCond += " AND PrProcessCapacityLimit.ModelID=PrProcessCapacity.ModelID";
            }

            // The optional columns follow CaseID, so PeriodID and ModelName appear only
            // when the matching flag is set; the view's sort below relies on those names.
            string sql = "SELECT PrProcessCapacityLimit.SolutionID, PrProcessCapacityLimit.CaseID, " + columns
                        + " PrProcessCapacityLimit.ModelID, PrProcessCapacityLimit.ProcessCapacityID, PrProcessCapacityLimit.Activity, PrProcessCapacityLimit.MarginalValue, PrProcessCapacityLimit.MinValue, PrProcessCapacityLimit.MaxValue, PrProcessCapacity.Tag, PrProcessCapacity.Description FROM "
                        + tables + GetTableName() + dmTablesCond;
            return sql;
        }

        /// <summary>
        /// Get table name for this specific PIMS data source
        /// </summary>
        /// <returns>specific Data Table name</returns>
        public override string GetTableName()
        {
            return "PrProcessCapacityLimit";
        }
        #endregion Protected Overriden Methods

        #region Public Methods
        /// <summary>
        /// Load required data for current PimsDataSrc
        /// </summary>
        /// <param name="modelType">sepcifies model type</param>
        /// <param name="showStatistics">a boolean to indicate whether the data is for statistics</param>
        /// <param name="selSolutions">a hashtable of solutions selected, 
        ///                             <key(solution),value(model count)>
        ///                             if null: all solutions, else the selected solutions
        /// </param>
        /// <param name="selNodes">a hashtable of select nodes, <key(modelid),value(node ref number)></param>
        /// <param name="selPeriods">a hashtable of select periods, <key(periodid),value(period ref number)></param>
        /// <param name="selCases">a hashtable of select cases, <key(caseid),value(case number)></param>
        public void LoadData(NodeType modelType, bool showStatistics, Hashtable selSolutions,
            Hashtable selNodes, Hashtable selPeriods, Hashtable selCases)
        {
            // set model type
            SetModelType(modelType);

            // With no case selected, the view is cleared and the database is not read at all.
            if (selCases == null || selCases.Count == 0)
            {
                DataMMView = null;
                return;
            }

            // Load and update the persistent data
            ReadData();

            // Create a DataMMView and set the group by column
            DataTable newTable = GetDataTable();
            if (newTable != null)
            {
                string strGroupBy = "";

                // The filter is built before the statistics branch because it is applied whether
                // or not rows are grouped.
                string filter = BuildFilter(selSolutions, selNodes, selPeriods, selCases);

                // An empty sort string leaves rows in table order; statistics need rows of one
                // capacity kept together.
                if (showStatistics)
                {
                    string strPrefix = " ";

                    if (IsMultiPeriodModel)
                    {
                        // Assignment rather than append is fine here because the prefix holds only
                        // a space at this point.
                        strPrefix = " PeriodID, ";
                    }

                    if (IsMultiPlantModel)
                    {
                        strPrefix += " ModelName, ";
                    }

                    // Example for a multi-period, multi-plant model: "ProcessCapacityID,
                    // PeriodID,  ModelName,  Activity ASC", which groups by capacity, then period
                    // and plant, with activity ascending inside each group.
                    strGroupBy = "ProcessCapacityID, " + strPrefix + " Activity ASC";
                }

                //update the dataview's GroupByExpression
                DataMMView = new DataView(newTable, filter, strGroupBy, DataViewRowState.CurrentRows);
            }
        }
        #endregion Public Methods
    }
}
