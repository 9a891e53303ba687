using DalraRix.AudioServer.Core.Packets.Interfaces;
using DalraRix.AudioServer.Core.Packets.Models;
using System;
using System.IO;

namespace DalraRix.AudioServer.Core.Packets
{
    /// <summary>
    /// One packet is one binary message: a type byte, then the packet's fields as its Write puts
    /// them (BinaryWriter: little-endian ints, one byte per bool, length-prefixed UTF-8 strings,
    /// an audio chunk's raw bytes to the end). A message is at most 129 bytes.
    /// </summary>
    public static class PacketConverter
    {
        public const int MaxLength = 129;

        private const byte BasicConnectType = 0x01;
        private const byte BasicAliveType = 0x02;
        private const byte BasicStatusType = 0x03;
        private const byte ClientConnectType = 0x10;
        private const byte ClientDisconnectType = 0x11;
        private const byte ClientStatusType = 0x12;
        private const byte AudioChunkType = 0x20;

        /// <summary>
        /// Writes the packet at the start of the buffer and returns the written part. Throws for a
        /// packet type the protocol does not carry or one longer than 129 bytes.
        /// </summary>
        public static ArraySegment<byte> Serialize(IPacket packet, byte[] buffer)
        {
            buffer[0] = packet switch
            {
                BasicConnect => BasicConnectType,
                BasicAlive => BasicAliveType,
                BasicStatus => BasicStatusType,
                ClientConnect => ClientConnectType,
                ClientDisconnect => ClientDisconnectType,
                ClientStatus => ClientStatusType,
                AudioChunk => AudioChunkType,
                _ => throw new NotSupportedException(packet.GetType().Name)
            };

            using var stream = new MemoryStream(buffer, 1, Math.Min(buffer.Length, MaxLength) - 1);
            using var writer = new BinaryWriter(stream);

            try
            {
                packet.Write(writer);
                writer.Flush();
            }
            catch (NotSupportedException)
            {
                throw new InvalidDataException($"{packet.GetType().Name} does not fit in {MaxLength} bytes");
            }

            return new ArraySegment<byte>(buffer, 0, 1 + (int)stream.Position);
        }

        /// <summary>
        /// Reads the message in the first count bytes; null for an unknown type or for data that
        /// does not hold exactly that packet's fields.
        /// </summary>
        public static IPacket? Deserialize(byte[] buffer, int count)
        {
            if (count < 1 || count > MaxLength)
                return null;

            using var reader = new BinaryReader(new MemoryStream(buffer, 1, count - 1));

            try
            {
                IPacket? packet = buffer[0] switch
                {
                    BasicConnectType => new BasicConnect(),
                    BasicAliveType => new BasicAlive(),
                    BasicStatusType => new BasicStatus(reader.ReadBoolean()),
                    ClientConnectType => new ClientConnect(reader.ReadInt32(), reader.ReadString()),
                    ClientDisconnectType => new ClientDisconnect(reader.ReadInt32()),
                    ClientStatusType => new ClientStatus(reader.ReadInt32(), reader.ReadBoolean()),
                    AudioChunkType => new AudioChunk(reader.ReadBytes(count - 1)),
                    _ => null
                };

                return reader.BaseStream.Position == count - 1 ? packet : null;
            }
            catch (Exception exception) when (exception is EndOfStreamException or FormatException)
            {
                return null;
            }
        }
    }
}
