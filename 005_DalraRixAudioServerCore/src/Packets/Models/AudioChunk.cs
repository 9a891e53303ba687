using DalraRix.AudioServer.Core.Packets.Interfaces;
using System.IO;

namespace DalraRix.AudioServer.Core.Packets.Models
{
    /// <summary>
    /// Raw audio; its length is the rest of the message (up to 128 bytes).
    /// </summary>
    public record AudioChunk(byte[] Buffer) : IPacket
    {
        public void Write(BinaryWriter writer) => writer.Write(Buffer);
    }
}
