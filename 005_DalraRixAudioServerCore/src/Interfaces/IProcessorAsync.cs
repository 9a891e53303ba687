using System.Threading.Tasks;

namespace DalraRix.AudioServer.Core.Interfaces
{
    /// <summary>
    /// An asynchronous loop that runs in the background.
    /// </summary>
    public interface IProcessorAsync
    {
        Task ProcessAsync();
    }
}
