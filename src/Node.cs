using System;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
    /// <summary>
    /// A model node
    /// </summary>
    public struct Node
    {
        /// <summary>
        /// A value type, so copies do not share changes to these fields.
        /// </summary>
        public string Description;
        public NodeType Type;
    }
}
