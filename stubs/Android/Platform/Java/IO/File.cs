// Stand-in: java.io.File as the app reads it (the files dir's path).
namespace Java.IO;

public class File : Java.Lang.Object
{
    public File(string pathname)
    {
        Path = pathname;
    }

    public string Path { get; }

    public string AbsolutePath => System.IO.Path.GetFullPath(Path);
}
