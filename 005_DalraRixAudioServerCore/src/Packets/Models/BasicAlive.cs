using DalraRix.AudioServer.Core.Packets.Interfaces;
using System.IO;

namespace DalraRix.AudioServer.Core.Packets.Models
{
    /// <summary>
    /// Keeps the link alive; each side sends it every few seconds.
    /// </summary>
    public record BasicAlive : IPacket
    {
        public void Write(BinaryWriter writer)
        {
        }
    }
}
