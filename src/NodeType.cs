/*
 * MultiPeriodPlantModel 7 is MultiPeriodModel 3 OR MultiPlantModel 5; Depot 8 and Unknown 16 take
 * separate bits.
 */
namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
    /// <summary>
    /// Model node type
    /// </summary>
    public enum NodeType : int
    {
        Unknown = 16,
        StandardModel = 1,
        MultiPeriodModel = 3,
        MultiPlantModel = 5,
        MultiPeriodPlantModel = 7,
        Depot = 8,
    }
}
