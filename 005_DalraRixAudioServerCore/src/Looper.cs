using System;
using System.Threading;

namespace DalraRix.AudioServer.Core
{
    /// <summary>
    /// Paces a polling loop: each tick waits a short interval, and cancellation wakes it at once.
    /// </summary>
    public class Looper
    {
        /// <summary>
        /// Shorter than one 16 ms audio chunk, so a pass keeps up with the stream.
        /// </summary>
        private static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(10);

        /// <summary>
        /// Returns false once the token is cancelled, before or during the wait.
        /// </summary>
        public bool Tick(CancellationToken token)
        {
            if (token.IsCancellationRequested)
                return false;

            return !token.WaitHandle.WaitOne(Interval);
        }
    }
}
