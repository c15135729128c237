namespace Beam.Common.Core.Connection.Handshake
{
    /// <summary>
    /// The handshake state
    /// </summary>
    public enum HandshakeState : byte
    {
        /// <summary>
        /// Zero, the default of the enum; no handshake step has taken place.
        /// </summary>
        None = 0,

        /// <summary>
        /// The connection request
        /// </summary>
        ConnectionRequest = 1,

        /// <summary>
        /// The connection granted
        /// </summary>
        ConnectionGranted = 2,

        /// <summary>
        /// The connection rejected
        /// </summary>
        ConnectionRejected = 3,

        /// <summary>
        /// The check disconnect
        /// </summary>
        DisconnectRequest = 4,

        /// <summary>
        /// The disconnect confirmed
        /// </summary>
        DisconnectConfirmed = 5,

        /// <summary>
        /// The terminate
        /// </summary>
        Terminate = 6,

        /// <summary>
        /// The agent has answered a connection request and waits for the client's reply.
        /// </summary>
        WaitForConnectionRequestResponse = 7
    }
}
