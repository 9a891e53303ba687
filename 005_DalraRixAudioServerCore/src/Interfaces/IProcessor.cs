namespace DalraRix.AudioServer.Core.Interfaces
{
    /// <summary>
    /// A blocking loop that runs on its own background thread.
    /// </summary>
    public interface IProcessor
    {
        void Process();
    }
}
