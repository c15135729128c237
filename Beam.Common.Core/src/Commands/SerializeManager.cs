/*
 * Converts packets to and from length-prefixed protobuf bytes with protobuf-net, under one shared
 * lock for every call into the library. Initialize raises the metadata timeout and prepares the
 * Packet serializer. TryDeserialize turns any failure into false with an optional log, while
 * Serialize lets exceptions through.
 */
using System;
using System.IO;
using Beam.Common.Core.Logs;
using ProtoBuf;
using ProtoBuf.Meta;

namespace Beam.Common.Core.Commands
{
    public class SerializeManager
    {
        private static readonly object SyncObj = new object();

        public static void Initialize()
        {
            // Only raises the timeout: 90000 ms is 90 seconds, and a larger configured value is
            // kept.
            var minimalSerializerMetadataTimeout = 90000;
            if (RuntimeTypeModel.Default.MetadataTimeoutMilliseconds < minimalSerializerMetadataTimeout)
            {
                RuntimeTypeModel.Default.MetadataTimeoutMilliseconds = minimalSerializerMetadataTimeout;
            }

            // Packet must be prepared before any sync packet (they derive via the non-contract
            // SynchronizationPacket); prepared first, those would fail every packet for the process.
            Serializer.PrepareSerializer<Packet>();
        }

        public static bool TryDeserialize(byte[] array, out Packet packet, ILogger logger = null)
        {
            packet = null;
            try
            {
                // Reads one Base128 length prefix and that many bytes, ignoring anything after the
                // first packet. A null array throws inside the try and gives false.
                using (var stream = new MemoryStream(array))
                {
                    lock (SyncObj)
                    {
                        packet = Serializer.DeserializeWithLengthPrefix<Packet>(stream, PrefixStyle.Base128);
                    }
                }

                // An empty array or a zero length prefix yields no packet, which is a failure too.
                return packet != null;
            }
            catch(TimeoutException timeoutException)
            {
                // A TimeoutException is logged as an error and any other exception as a warning.
                // Both return false, and nothing is logged without a logger.
                if (logger != null)
                {
                    logger.Error(timeoutException, "TryDeserialize failed with Timeout exception!");
                }
            }
            catch (Exception exception)
            {
                if (logger != null)
                {
                    logger.Warning(exception, "TryDeserialize failed");
                }
            }

            return false;
        }

        public static byte[] Serialize(Packet packet)
        {
            using (var stream = new MemoryStream())
            {
                lock (SyncObj)
                {
                    // The length prefix written before the body is what TryDeserialize uses to
                    // find the packet's end.
                    Serializer.SerializeWithLengthPrefix(stream, packet, PrefixStyle.Base128);
                }
                return stream.ToArray();
            }
        }
    }
}
