using System.Threading;
using System.Threading.Tasks;

namespace DalraRix.AudioServer.Core
{
    /// <summary>
    /// One cancel signal shared by a client's loops, as a token for calls and as a task to wait on.
    /// </summary>
    public class Canceller
    {
        private readonly CancellationTokenSource _source;
        private readonly TaskCompletionSource _completion;

        public Canceller()
        {
            _source = new CancellationTokenSource();
            _completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            _source.Token.Register(() => _completion.TrySetResult());
        }

        public CancellationToken Token => _source.Token;

        /// <summary>
        /// Completes (without fault) once Cancel is called.
        /// </summary>
        public Task Task => _completion.Task;

        public void Cancel() => _source.Cancel();
    }
}
