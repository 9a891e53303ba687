using DalraRix.AudioServer.Core.Packets.Interfaces;
using System.IO;

namespace DalraRix.AudioServer.Core.Packets.Models
{
    /// <summary>
    /// Another client starts (true) or stops (false) a run of audio chunks.
    /// </summary>
    public record ClientStatus(int Id, bool IsSending) : IPacket
    {
        public void Write(BinaryWriter writer)
        {
            writer.Write(Id);
            writer.Write(IsSending);
        }
    }
}
