namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
    /// <summary>
    /// Kind of KPI data to display
    /// </summary>
    public enum KPIDisplayType : int
    {
        /// <summary>
        /// Values are sequential; persisted or exchanged integers depend on them.
        /// </summary>
        KpiData = 0,
        AllData = 1,
        Statistics = 2,
    }
}
