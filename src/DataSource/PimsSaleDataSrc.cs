using Belnelia.SupplyChain.PIMS.PimsDoctor;
using AspenPimsDataSource;
using System.Collections;
using System.Data;
using System.Diagnostics;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource
{
    /// <summary>
    /// Derive a PIMS Sale specific data source class from general data mm source class.
    /// </summary>
    public class PimsSaleDataSrc : PimsDataSrc
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataObjectFactory">DB type specific factory to create data objects</param>
        /// <param name="dbConnection">DB type specific connection to DB</param>
        public PimsSaleDataSrc(AbsractDataObjectFactory dataObjectFactory, IDbConnection dbConnection)
            : base(dataObjectFactory, dbConnection) { }
        #endregion Constructors

        #region Protected Overridden Methods
        /// <summary>
        /// Gets SQL select statement for DataTable
        /// </summary>
        /// <returns>a SQL select statement</returns>
        public override string GetSelectSQL()
        {
            string columns = " ";
            string tables = "PrStream, ";
            // Sales rows are joined to their stream on solution, case, node and stream, so a
            // StreamID alone never matches across cases or nodes.
            string dmTablesCond = " WHERE PrStream.SolutionID=PrSale.SolutionID";
            dmTablesCond += " AND PrStream.CaseID=PrSale.CaseID";
            dmTablesCond += " AND PrStream.NodeID=PrSale.NodeID";
            dmTablesCond += " AND PrStream.StreamID=PrSale.StreamID";
            // The period join is only added for multi-period models, so PeriodID exists as a
            // column only in that case.
            if (IsMultiPeriodModel)
            {
                columns += "PrPeriod.Tag AS PeriodID, ";
                tables += "PrPeriod, ";
                dmTablesCond += " AND PrSale.PeriodID=PrPeriod.PeriodID";
                dmTablesCond += " AND PrSale.SolutionID=PrPeriod.SolutionID ";
                dmTablesCond += " AND PrSale.CaseID=PrPeriod.CaseID";
            }

            if (IsMultiPlantModel)
            {
                columns += "DM.ModelName, ";
                // DM merges depots and models into one name set; a sale's NodeID may point at
                // either.
                tables += "( SELECT PrDepot.SolutionID, PrDepot.Description AS ModelName, PrDepot.DepotID AS ModelID FROM PrDepot UNION SELECT SolutionID, ModelName, ModelID FROM PrModel) DM, ";
                // Sales are keyed by NodeID rather than ModelID, so the plant name is matched on
                // NodeID.
                dmTablesCond += " AND PrSale.NodeID=DM.ModelID";
                dmTablesCond += " AND PrSale.SolutionID=DM.SolutionID ";
            }
            // PeriodID and ModelName are inserted after CaseID only when their joins are present,
            // matching the sort built in LoadData.
            string sql = "SELECT PrSale.SolutionID, PrSale.CaseID, " + columns
                        + " PrSale.StreamID, PrStream.Tag, PrSale.Activity, PrSale.MarginalValue, PrSale.MinValue, PrSale.MaxValue, PrSale.Description FROM "
                        + tables + GetTableName() + dmTablesCond;
            return sql;
        }

        /// <summary>
        /// Get table name for this specific PIMS data source
        /// </summary>
        /// <returns>specific Data Table name</returns>
        public override string GetTableName()
        {
            return "PrSale";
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

                string filter = BuildFilter(selSolutions, selNodes, selPeriods, selCases);

                // Without statistics the sort stays empty and rows keep table order.
                if (showStatistics)
                {
                    string strPrefix = " ";

                    if (IsMultiPeriodModel)
                    {
                        strPrefix = " PeriodID, ";
                    }

                    if (IsMultiPlantModel)
                    {
                        strPrefix += " ModelName, ";
                    }

                    // Example for a multi-plant model only: "StreamID,  ModelName,  Activity ASC",
                    // grouping sales per stream and plant with activity ascending.
                    strGroupBy = "StreamID, " + strPrefix + " Activity ASC";
                }

                //update the dataview's GroupByExpression
                DataMMView = new DataView(newTable, filter, strGroupBy, DataViewRowState.CurrentRows);
            }
        }
        #endregion Public Methods
    }
}
