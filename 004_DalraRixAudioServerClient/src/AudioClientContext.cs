/*
 * Bundles the three receivers behind one object so AudioClient holds a single target. Audio bytes
 * go to the audio receiver, packets to the event receiver, and errors and traces to the log
 * receiver. It adds no buffering or filtering; each call is passed straight through.
 */
using DalraRix.AudioServer.Client.Interfaces;
using DalraRix.AudioServer.Core.Packets.Interfaces;

namespace DalraRix.AudioServer.Client
{
    public class AudioClientContext : IAudioReceiver, IEventReceiver, ILogReceiver
    {
        private readonly IAudioReceiver _audioReceiver;
        private readonly IEventReceiver _eventReceiver;
        private readonly ILogReceiver _logReceiver;

        public AudioClientContext(IAudioReceiver audioReceiver, IEventReceiver eventReceiver, ILogReceiver logReceiver)
        {
            _audioReceiver = audioReceiver;
            _eventReceiver = eventReceiver;
            _logReceiver = logReceiver;
        }

        public void Receive(byte[] chunk) => _audioReceiver.Receive(chunk);

        public void Receive(IPacket packet) => _eventReceiver.Receive(packet);

        public void LogError(string source, string message) => _logReceiver.LogError(source, message);

        public void LogTrace(string source, string message) => _logReceiver.LogTrace(source, message);
    }
}
