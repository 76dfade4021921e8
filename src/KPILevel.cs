/*
 * Plain ordinals 0 to 3, not ColorChoice's bit values 1, 2, 4.
 */
namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
    /// <summary>
    /// KPI level
    /// </summary>
    public enum KPILevel : int
    {
        Green = 0,
        Yellow = 1,
        Red = 2,
        White = 3,
    }
}
