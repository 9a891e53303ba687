using DalraRix.AudioServer.Core.Packets.Interfaces;
using System.IO;

namespace DalraRix.AudioServer.Core.Packets.Models
{
    /// <summary>
    /// Sent by the server to a client that has joined its channel.
    /// </summary>
    public record BasicConnect : IPacket
    {
        public void Write(BinaryWriter writer)
        {
        }
    }
}
