using System.IO;

namespace DalraRix.AudioServer.Core.Packets.Interfaces
{
    /// <summary>
    /// A message of the audio protocol; Write puts its fields after the type byte.
    /// </summary>
    public interface IPacket
    {
        void Write(BinaryWriter writer);
    }
}
