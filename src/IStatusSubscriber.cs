namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
    /// <summary>
    /// Receives status updates
    /// </summary>
    public interface IStatusSubscriber
    {
        /// <summary>
        /// Receives a status text each time the status changes.
        /// </summary>
        void UpdateStatus(string status);
    }
}
