/*
 * Takes non-audio packets, including statuses and the disconnect notice.
 */
using DalraRix.AudioServer.Core.Packets.Interfaces;

namespace DalraRix.AudioServer.Client.Interfaces
{
    public interface IEventReceiver
    {
        void Receive(IPacket packet);
    }
}
