using System;

namespace ObveLor.Core.Model.Acts
{
    /// <summary>
    /// A protocol that an act follows
    /// </summary>
    public class ActProtocol : Association<Act>
    {
        /// <summary>
        /// Gets or sets the protocol
        /// </summary>
        public Protocol Protocol { get; set; }

        /// <summary>
        /// Gets or sets the key of the protocol
        /// </summary>
        public Guid ProtocolKey { get; set; }

        /// <summary>
        /// Gets or sets the sequence
        /// </summary>
        public int Sequence { get; set; }

        /// <summary>
        /// Gets or sets the state data
        /// </summary>
        public byte[] StateData { get; set; }
    }
}
