/*
 * Takes error and trace messages tagged with their source name.
 */
namespace DalraRix.AudioServer.Client.Interfaces
{
    public interface ILogReceiver
    {
        void LogError(string source, string message);

        void LogTrace(string source, string message);
    }
}
