// Stand-in: Android.Media.MediaPlayer: plays a raw resource of the app (android.resource://PACKAGE/raw/NAME,
// a file Resources/raw/NAME.* beside the app assembly) on the device's speaker: prints `media: playing raw/NAME`,
// and `media: stopped raw/NAME` when stopped while playing.
using Android.Content;
using StandIn;

namespace Android.Media;

public class MediaPlayer : Java.Lang.Object
{
    private string? _source;
    private bool _prepared;
    private bool _playing;
    private bool _released;

    public void SetAudioAttributes(AudioAttributes? attributes)
    {
    }

    /// <summary>Sets the sound; only the app's own raw resources can be opened.</summary>
    public void SetDataSource(Context context, Net.Uri uri)
    {
        if (uri.Scheme != "android.resource" || uri.Host != Os.InstalledApp.Package?.ToLowerInvariant()
            || uri.Path?.Split('/', StringSplitOptions.RemoveEmptyEntries) is not ["raw", var name]
            || !Directory.Exists(Path.Combine(Os.InstalledApp.Folder, "Resources", "raw"))
            || Directory.GetFiles(Path.Combine(Os.InstalledApp.Folder, "Resources", "raw"), name + ".*").Length == 0)
        {
            throw new Java.IO.IOException($"setDataSource failed: {uri}");
        }
        _source = "raw/" + name;
    }

    public void Prepare()
    {
        if (_source is null || _released)
        {
            throw new Java.Lang.IllegalStateException("prepare called in an invalid state");
        }
        _prepared = true;
    }

    public void Start()
    {
        if (!_prepared || _released)
        {
            throw new Java.Lang.IllegalStateException("start called in an invalid state");
        }
        _playing = true;
        Device.Print("media", $"playing {_source}");
    }

    public void Stop()
    {
        if (_playing)
        {
            _playing = false;
            Device.Print("media", $"stopped {_source}");
        }
        _prepared = false;
    }

    public void Release()
    {
        _playing = false;
        _released = true;
    }
}
