/*
 * Takes the raw audio chunk bytes that the client delivers.
 */
namespace DalraRix.AudioServer.Client.Interfaces
{
    public interface IAudioReceiver
    {
        void Receive(byte[] chunk);
    }
}
