// Stand-in: Android.Media's audio manager and attributes: the device's audio mode, speakerphone and
// stream volumes (kept in memory, as the device's audio state).
using Android.Content;

namespace Android.Media;

public sealed class AudioManager : Java.Lang.Object
{
    public const int AudioSessionIdGenerate = 0;

    internal static readonly AudioManager Instance = new();
    private static readonly Dictionary<Stream, int> MaxVolumes = new() { [Stream.VoiceCall] = 5, [Stream.Alarm] = 7 };
    private readonly Dictionary<Stream, int> _volumes = new() { [Stream.VoiceCall] = 4, [Stream.Alarm] = 6 };
    private AudioDeviceInfo? _communicationDevice;

    private AudioManager()
    {
    }

    public static AudioManager? FromContext(Context context) => context.GetSystemService(Context.AudioService) as AudioManager;

    public Mode Mode { get; set; } = Mode.Normal;

    public bool SpeakerphoneOn { get; set; }

    public IList<AudioDeviceInfo>? AvailableCommunicationDevices { get; } = [new AudioDeviceInfo(AudioDeviceType.BuiltinSpeaker)];

    /// <summary>
    /// Only VoiceCall and Alarm have a maximum here; any other stream throws KeyNotFoundException,
    /// where Android answers for every stream.
    /// </summary>
    public int GetStreamMaxVolume(Stream streamType) => MaxVolumes[streamType];

    /// <summary>
    /// The flags are ignored, so ShowUi shows nothing; the index is clamped to 0..max, so 9 on
    /// Alarm stores 7.
    /// </summary>
    public void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags)
    {
        lock (_volumes)
        {
            _volumes[streamType] = Math.Clamp(index, 0, MaxVolumes[streamType]);
        }
    }

    /// <summary>
    /// Accepts any device and always reports success, where on Android the request can fail and
    /// return false.
    /// </summary>
    public bool SetCommunicationDevice(AudioDeviceInfo device)
    {
        _communicationDevice = device;
        return true;
    }

    public void ClearCommunicationDevice() => _communicationDevice = null;
}

public sealed class AudioDeviceInfo : Java.Lang.Object
{
    internal AudioDeviceInfo(AudioDeviceType type)
    {
        Type = type;
    }

    public AudioDeviceType Type { get; }
}

public enum AudioDeviceType
{
    BuiltinSpeaker = 2,
}

public enum Mode
{
    Normal = 0,
    InCommunication = 3,
}

public enum Stream
{
    VoiceCall = 0,
    Alarm = 4,
}

[Flags]
public enum VolumeNotificationFlags
{
    ShowUi = 1,
}

public sealed class AudioAttributes : Java.Lang.Object
{
    private AudioAttributes(Builder builder)
    {
        ContentType = builder.ContentTypeValue;
        Usage = builder.UsageValue;
        LegacyStreamType = builder.LegacyStreamTypeValue;
    }

    public AudioContentType ContentType { get; }

    public AudioUsageKind Usage { get; }

    internal Stream? LegacyStreamType { get; }

    public sealed class Builder : Java.Lang.Object
    {
        internal AudioContentType ContentTypeValue { get; private set; }

        internal AudioUsageKind UsageValue { get; private set; }

        internal Stream? LegacyStreamTypeValue { get; private set; }

        public Builder? SetContentType(AudioContentType contentType)
        {
            ContentTypeValue = contentType;
            return this;
        }

        public Builder? SetUsage(AudioUsageKind usage)
        {
            UsageValue = usage;
            return this;
        }

        public Builder? SetLegacyStreamType(Stream streamType)
        {
            LegacyStreamTypeValue = streamType;
            return this;
        }

        public AudioAttributes? Build() => new(this);
    }
}

public enum AudioContentType
{
    Speech = 1,
    Sonification = 4,
}

public enum AudioUsageKind
{
    VoiceCommunication = 2,
    Alarm = 4,
}
