/*
 * Carries each step of the connection handshake as one packet type, with State saying which step
 * it is. The static factories build each step with the fields that step fills in, and the Is*
 * properties read State back on the receiving side. Only the seven ProtoMember properties are
 * sent, after the Packet base fields.
 */
using Beam.Common.Core.Connection.Handshake;
using ProtoBuf;
using System;
using System.ComponentModel;
using Beam.Common.Core.Utilities;

namespace Beam.Common.Core.Commands.Handshake
{
    [ProtoContract]
    public class HandshakeCommand : Packet
    {
        static HandshakeCommand()
        {
            Serializer.PrepareSerializer<HandshakeCommand>();
        }

        public HandshakeCommand()
        {
            this.State = HandshakeState.None;
        }

        /// <summary>
        /// Every factory uses this constructor. Because keyId defaults to an empty string, a
        /// factory that does not set AppKeyId leaves it empty rather than null.
        /// </summary>
        private HandshakeCommand(HandshakeState state, string keyId = "")
        {
            this.State = state;
            this.AppKeyId = keyId;
        }

        /// <summary>
        /// protobuf-net leaves a State equal to this default off the wire. The parameterless
        /// constructor's None then gives the same value on reading.
        /// </summary>
        [DefaultValue(HandshakeState.None)]
        [ProtoMember(1)]
        public HandshakeState State { get; private set; }

        /// <summary>
        /// The enum name shows in the text, for example "Handshake command: 'ConnectionGranted'".
        /// </summary>
        public override string PacketName => $"Handshake command: '{this.State}'";

        public override int PacketType => (int)PacketTypeId.HandshakeCommand;

        /// <summary>
        /// These flags are derived from State and are not serialized.
        /// </summary>
        public bool IsConnectionRequest => this.State == HandshakeState.ConnectionRequest;
        public bool IsConnectionGranted => this.State == HandshakeState.ConnectionGranted;
        public bool IsConnectionRejected => this.State == HandshakeState.ConnectionRejected;
        public bool IsDisconnectRequest => this.State == HandshakeState.DisconnectRequest;
        public bool IsDisconnectConfirmed => this.State == HandshakeState.DisconnectConfirmed;

        [ProtoMember(2)]
        public string CurrentVersion { get; set; }

        [ProtoMember(3)]
        public string RequiredVersion { get; set; }

        [ProtoMember(4)]
        public string AppKeyId { get; set; }

        [ProtoMember(5)]
        public string AppName { get; set; }

        [ProtoMember(6)]
        public int ProtocolVersion { get; set; }

        [ProtoMember(7)]
        public bool PermissionsGranted { get; set; }

        /// <summary>
        /// Versions travel as Version.ToString text, so new Version(2, 1) becomes "2.1", and a null
        /// version throws. PermissionsGranted is always true, and ProtocolVersion is 1 unless
        /// given.
        /// </summary>
        public static HandshakeCommand ConnectionRequest(Version local, Version required, string appKeyId, string appName, int protocolVersion = 1)
        {
            return new HandshakeCommand(HandshakeState.ConnectionRequest, string.Empty)
            {
                CurrentVersion = local.ToString(),
                RequiredVersion = required.ToString(),
                AppKeyId = string.Empty,
                AppName = appName,
                ProtocolVersion = protocolVersion,
                PermissionsGranted = true
            };
        }

        /// <summary>
        /// Both version strings stay null and PermissionsGranted stays false.
        /// </summary>
        public static HandshakeCommand ConnectionGranted(string appKeyId, string appName)
        {
            return new HandshakeCommand(HandshakeState.ConnectionGranted)
            {
                AppKeyId = appKeyId,
                AppName = appName
            };
        }

        /// <summary>
        /// AppKeyId is empty from the private constructor, and AppName stays null.
        /// </summary>
        public static HandshakeCommand ConnectionRejected(Version local, Version required, bool permissionsGranted)
        {
            return new HandshakeCommand(HandshakeState.ConnectionRejected)
            {
                CurrentVersion = local.ToString(),
                RequiredVersion = required.ToString(),
                PermissionsGranted = permissionsGranted
            };
        }

        /// <summary>
        /// Only State is set here and in DisconnectRequest, so AppKeyId is empty and the other
        /// strings are null.
        /// </summary>
        public static HandshakeCommand DisconnectConfirmed()
        {
            return new HandshakeCommand(HandshakeState.DisconnectConfirmed);
        }

        public static HandshakeCommand DisconnectRequest()
        {
            return new HandshakeCommand(HandshakeState.DisconnectRequest);
        }
    }
}
