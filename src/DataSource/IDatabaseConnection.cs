using System.Data;
using AspenPimsDataSource;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor.DataSource
{
    /// <summary>
    /// Interface for DatabaseConnection instances, implements some Pims specific functionalities.  
    /// </summary>
    internal interface IDatabaseConnection 
    {
        /// <summary>
        /// the type specific database objects factory
        /// </summary>
        AbsractDataObjectFactory DataObjectFactory { set; }

        /// <summary>
        /// the type specific database connection
        /// </summary>
        IDbConnection Connection { set; }
    }
}
