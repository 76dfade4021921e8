using System.Collections;
using System.Data;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource
{
    /// <summary>
    /// Interface for PimsDataCache instances, implements some Pims specific functionalities.  
    /// </summary>
    internal interface IDataCache
    {
        /// <summary>
        /// Scan the database for error based on infeasibility file
        /// </summary>
        /// <param name="solutionID">Solution ID</param>
        /// <returns> the list of error</returns>
        string[][] ScanForError(int solutionID);

        /// <summary>
        /// Create data source (i.e. DataSet) for current application
        /// </summary>
        void CreateDataSource();

        /// <summary>
        /// Invalidate the data source
        /// </summary>
        void InvalidateDataSource();

        /// <summary>
        /// Load and filter PimsData
        /// </summary>
        /// <param name="selSolutions">Solution data</param>
        /// <param name="selNodes">Node data</param>
        /// <param name="selPeriods">Period data</param>
        /// <param name="selCases">Case data</param>
        void LoadData(
            Hashtable selSolutions,
            Hashtable selNodes,
            Hashtable selPeriods,
            Hashtable selCases);

        /// <summary>
        /// Invalidate the load data state
        /// </summary>
        void InvalidateLoadData();

        /// <summary>
        /// Property for the state of data source
        /// </summary>
        bool IsDataSourceValid { get; }

        /// <summary>
        /// Property for the state of loading data
        /// </summary>
        bool IsLoadDataValid { get; }
    }
}
