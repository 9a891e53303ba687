namespace App.Core.Features.PushToTalk.Utilities;

/// <summary>
/// A growing byte buffer: one thread appends recorded audio while another takes it from the
/// front. After Dispose, Write and Read throw ObjectDisposedException.
/// </summary>
public sealed class ByteArrayBuilder : IDisposable
{
    private readonly object _syncRoot = new();
    private byte[] _data = new byte[1024];
    private int _length;
    private int _start;

    public bool IsDisposed { get; private set; }

    public int Length
    {
        get
        {
            lock (_syncRoot)
            {
                return _length;
            }
        }
    }

    public void Dispose()
    {
        lock (_syncRoot)
        {
            IsDisposed = true;
            _data = [];
            _length = 0;
            _start = 0;
        }
    }

    /// <summary>
    /// Takes the first count bytes; throws when fewer are held.
    /// </summary>
    public byte[] Read(int count)
    {
        lock (_syncRoot)
        {
            ObjectDisposedException.ThrowIf(IsDisposed, this);
            ArgumentOutOfRangeException.ThrowIfGreaterThan(count, _length);

            var bytes = _data.AsSpan(_start, count).ToArray();
            _start += count;
            _length -= count;
            return bytes;
        }
    }

    public void Write(byte[] bytes)
    {
        lock (_syncRoot)
        {
            ObjectDisposedException.ThrowIf(IsDisposed, this);

            // Moves the held bytes to the front, into a larger array when they would not fit.
            if (_start + _length + bytes.Length > _data.Length)
            {
                var data = _length + bytes.Length > _data.Length ? new byte[Math.Max(_data.Length * 2, _length + bytes.Length)] : _data;
                Array.Copy(_data, _start, data, 0, _length);
                _data = data;
                _start = 0;
            }

            bytes.CopyTo(_data, _start + _length);
            _length += bytes.Length;
        }
    }
}
