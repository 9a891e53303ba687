using DalraRix.AudioServer.Core.Packets.Interfaces;
using System.IO;

namespace DalraRix.AudioServer.Core.Packets.Models
{
    /// <summary>
    /// Another client has left the channel.
    /// </summary>
    public record ClientDisconnect(int Id) : IPacket
    {
        public void Write(BinaryWriter writer) => writer.Write(Id);
    }
}
