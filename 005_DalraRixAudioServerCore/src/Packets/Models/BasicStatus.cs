using DalraRix.AudioServer.Core.Packets.Interfaces;
using System.IO;

namespace DalraRix.AudioServer.Core.Packets.Models
{
    /// <summary>
    /// Whether the sender's outgoing queue is backed up.
    /// </summary>
    public record BasicStatus(bool IsDegraded) : IPacket
    {
        public void Write(BinaryWriter writer) => writer.Write(IsDegraded);
    }
}
