namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
    /// <summary>
    /// Color combinations to display
    /// </summary>
    public enum ColorChoice : int
    {
        /// <summary>
        /// Values are bit flags: the combined members are sums of Green, Yellow and Red.
        /// </summary>
        Green = 1,
        Yellow = 2,
        Red = 4,
        GreenYellow = 3,
        GreenRed = 5,
        YellowRed = 6,
        AllColor = 7,
    }
}
