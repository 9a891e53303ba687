using DalraRix.AudioServer.Core.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace DalraRix.AudioServer.Core.Extensions
{
    public static class ProcessorExtensions
    {
        /// <summary>
        /// Runs Process on a dedicated background thread, since it blocks until its loop ends.
        /// </summary>
        public static Task StartBackgroundProcessor(this IProcessor processor)
        {
            return Task.Factory.StartNew(processor.Process, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Runs ProcessAsync on the thread pool; a token already cancelled keeps it from starting.
        /// </summary>
        public static Task StartBackgroundProcessor(this IProcessorAsync processor, CancellationToken token)
        {
            return Task.Run(processor.ProcessAsync, token);
        }
    }
}
