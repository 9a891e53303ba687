/*
 * Platform contract that supplies a file path as a string.
 */
namespace App.Core.Features.Logging.Interfaces;

public interface IFileSystemProvider
{
    string GetFilePath();
}
