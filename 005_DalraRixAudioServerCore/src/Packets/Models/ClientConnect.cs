using DalraRix.AudioServer.Core.Packets.Interfaces;
using System.IO;

namespace DalraRix.AudioServer.Core.Packets.Models
{
    /// <summary>
    /// Another client of the channel, by the server's id for it and the name it joined with.
    /// </summary>
    public record ClientConnect(int Id, string Name) : IPacket
    {
        public void Write(BinaryWriter writer)
        {
            writer.Write(Id);
            writer.Write(Name);
        }
    }
}
