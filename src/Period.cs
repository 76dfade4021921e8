namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
    /// <summary>
    /// A model period
    /// </summary>
    public struct Period
    {
        /// <summary>
        /// A value type, so copies do not share changes to these fields.
        /// </summary>
        public string Description;
        public string Tag;
    }
}
