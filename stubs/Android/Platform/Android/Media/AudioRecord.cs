// Stand-in: Android.Media audio formats, the microphone (AudioRecord) and the speaker (AudioTrack).
// The microphone gives 8-bit PCM paced to its sample rate: silence, or the bytes of the file named by
// MICROPHONE_FILE (raw 8-bit PCM, looped). It needs the RECORD_AUDIO grant. The speaker keeps what it
// is given in DEVICE_DATA/speaker.pcm and prints `media: speaker received N bytes` at most once a second.
using System.Diagnostics;
using StandIn;

namespace Android.Media;

public sealed class AudioFormat : Java.Lang.Object
{
    private AudioFormat(Builder builder)
    {
        ChannelMask = builder.ChannelMaskValue;
        Encoding = builder.EncodingValue;
        SampleRate = builder.SampleRateValue;
    }

    public ChannelOut ChannelMask { get; }

    public Encoding Encoding { get; }

    public int SampleRate { get; }

    public sealed class Builder : Java.Lang.Object
    {
        internal ChannelOut ChannelMaskValue { get; private set; } = ChannelOut.Mono;

        internal Encoding EncodingValue { get; private set; } = Encoding.Pcm16bit;

        internal int SampleRateValue { get; private set; } = 44100;

        public Builder? SetChannelMask(ChannelOut channelMask)
        {
            ChannelMaskValue = channelMask;
            return this;
        }

        public Builder? SetEncoding(Encoding encoding)
        {
            EncodingValue = encoding;
            return this;
        }

        public Builder? SetSampleRate(int sampleRate)
        {
            SampleRateValue = sampleRate;
            return this;
        }

        public AudioFormat? Build() => new(this);
    }
}

public enum Encoding
{
    Pcm16bit = 2,
    Pcm8bit = 3,
}

[Flags]
public enum ChannelOut
{
    Mono = 4,
}

[Flags]
public enum ChannelIn
{
    Mono = 16,
}

public enum AudioSource
{
    VoiceCommunication = 7,
}

public enum State
{
    Uninitialized = 0,
    Initialized = 1,
}

public enum AudioTrackMode
{
    Stream = 1,
}

public enum WriteMode
{
    Blocking = 0,
}

public sealed class AudioRecord : Java.Lang.Object
{
    private const byte Silence = 0x80;
    private readonly int _bytesPerSecond;
    private readonly byte[] _input;
    private readonly Stopwatch _clock = new();
    private long _delivered;
    private int _position;
    private bool _recording;

    public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
    {
        // Pacing counts 2 bytes per sample for any encoding but Pcm8bit, yet the bytes delivered
        // are 8-bit samples either way, where Android fills 16-bit PCM for Pcm16bit.
        _bytesPerSecond = sampleRateInHz * (audioFormat == Encoding.Pcm8bit ? 1 : 2);
        State = Device.IsGranted(Manifest.Permission.RecordAudio) ? State.Initialized : State.Uninitialized;
        _input = Environment.GetEnvironmentVariable("MICROPHONE_FILE") is { Length: > 0 } file ? File.ReadAllBytes(file) : [];
    }

    public State State { get; private set; }

    public void StartRecording()
    {
        if (State != State.Initialized)
        {
            throw new Java.Lang.IllegalStateException("startRecording() called on an uninitialized AudioRecord.");
        }
        _recording = true;
        _delivered = 0;
        _clock.Restart();
        Device.Print("media", "microphone recording");
    }

    /// <summary>Reads what the microphone took in, waiting as long as it takes to record it; 0 when not recording.</summary>
    public async Task<int> ReadAsync(byte[] audioData, int offsetInBytes, int sizeInBytes)
    {
        if (!_recording)
        {
            return 0;
        }
        var due = TimeSpan.FromSeconds((double)(_delivered + sizeInBytes) / _bytesPerSecond) - _clock.Elapsed;
        if (due > TimeSpan.FromMilliseconds(1))
        {
            await Task.Delay(due).ConfigureAwait(false);
        }
        // Offset and size are not checked, so a range past the array throws
        // IndexOutOfRangeException, where Android returns an error code.
        for (var i = 0; i < sizeInBytes; i++)
        {
            audioData[offsetInBytes + i] = _input.Length == 0 ? Silence : _input[_position++ % _input.Length];
        }
        _delivered += sizeInBytes;
        return sizeInBytes;
    }

    public void Stop()
    {
        if (State != State.Initialized)
        {
            throw new Java.Lang.IllegalStateException("stop() called on an uninitialized AudioRecord.");
        }
        if (_recording)
        {
            _recording = false;
            Device.Print("media", "microphone stopped");
        }
    }

    public void Release()
    {
        _recording = false;
        State = State.Uninitialized;
    }

    protected override void Dispose(bool disposing)
    {
        Release();
        base.Dispose(disposing);
    }
}

public sealed class AudioTrack : Java.Lang.Object
{
    private static readonly object SpeakerLock = new();
    private readonly Stopwatch _sinceLine = new();
    private long _unreported;
    private bool _playing;

    /// <summary>
    /// All arguments are ignored; Android checks and applies the format, buffer size and session.
    /// </summary>
    public AudioTrack(AudioAttributes? attributes, AudioFormat? format, int bufferSizeInBytes, AudioTrackMode mode, int sessionId)
    {
    }

    public void Play()
    {
        _playing = true;
        _sinceLine.Restart();
    }

    /// <summary>Plays the bytes: kept in DEVICE_DATA/speaker.pcm; a line now and then tells how much arrived.</summary>
    public int Write(byte[] audioData, int offsetInBytes, int sizeInBytes, WriteMode writeMode)
    {
        // Writes before Play are dropped with 0, where Android accepts them in stream mode to
        // prefill its buffer; writeMode is ignored.
        if (!_playing)
        {
            return 0;
        }
        lock (SpeakerLock)
        {
            using (var speaker = new FileStream(Path.Combine(Device.DataDir, "speaker.pcm"), FileMode.Append))
            {
                speaker.Write(audioData, offsetInBytes, sizeInBytes);
            }
            _unreported += sizeInBytes;
            if (_sinceLine.Elapsed >= TimeSpan.FromSeconds(1))
            {
                Report();
            }
        }
        return sizeInBytes;
    }

    public void Stop()
    {
        lock (SpeakerLock)
        {
            _playing = false;
            Report();
        }
    }

    public void Release() => _playing = false;

    private void Report()
    {
        if (_unreported > 0)
        {
            Device.Print("media", $"speaker received {_unreported} bytes");
        }
        _unreported = 0;
        _sinceLine.Restart();
    }
}
