// Stand-in: Android.App notifications. The manager keeps the app's channels (persisted in the
// device's storage, as the system keeps them across starts) and the notifications it shows; each
// shown one prints `notification ID [CHANNEL]: TEXT` and stays until cancelled, so that a tap can send
// its content intent.
using Android.Content;
using Android.Media;
using StandIn;

namespace Android.App;

public sealed class Notification : Java.Lang.Object
{
    public const string CategoryService = "service";

    private Notification(Builder builder)
    {
        ChannelId = builder.ChannelId;
        ContentIntent = builder.ContentIntentValue;
        ContentText = builder.ContentTextValue;
        Category = builder.CategoryValue;
        SmallIcon = builder.SmallIconValue;
        AutoCancel = builder.AutoCancelValue;
        Ongoing = builder.OngoingValue;
    }

    public string? ChannelId { get; }

    public PendingIntent? ContentIntent { get; }

    public string? Category { get; }

    internal string? ContentText { get; }

    internal int SmallIcon { get; }

    internal bool AutoCancel { get; }

    internal bool Ongoing { get; }

    public sealed class Builder : Java.Lang.Object
    {
        public Builder(Context context, string channelId)
        {
            ChannelId = channelId;
        }

        internal string ChannelId { get; }

        internal PendingIntent? ContentIntentValue { get; private set; }

        internal string? ContentTextValue { get; private set; }

        internal string? CategoryValue { get; private set; }

        internal int SmallIconValue { get; private set; }

        internal bool AutoCancelValue { get; private set; }

        internal bool OngoingValue { get; private set; }

        public Builder SetAutoCancel(bool autoCancel)
        {
            AutoCancelValue = autoCancel;
            return this;
        }

        public Builder SetCategory(string? category)
        {
            CategoryValue = category;
            return this;
        }

        public Builder SetContentIntent(PendingIntent? intent)
        {
            ContentIntentValue = intent;
            return this;
        }

        public Builder SetContentText(string? text)
        {
            ContentTextValue = text;
            return this;
        }

        public Builder SetOngoing(bool ongoing)
        {
            OngoingValue = ongoing;
            return this;
        }

        public Builder SetSmallIcon(int icon)
        {
            SmallIconValue = icon;
            return this;
        }

        public Notification Build() => new(this);
    }
}

public sealed class NotificationChannel : Java.Lang.Object
{
    public NotificationChannel(string? id, string? name, NotificationImportance importance)
    {
        Id = id;
        Name = name;
        Importance = importance;
    }

    public string? Id { get; }

    public string? Name { get; set; }

    public NotificationImportance Importance { get; set; }

    public NotificationVisibility LockscreenVisibility { get; set; }

    internal bool Vibration { get; private set; }

    internal bool ShowBadge { get; private set; } = true;

    internal Net.Uri? Sound { get; private set; }

    public void EnableVibration(bool vibration) => Vibration = vibration;

    public void SetShowBadge(bool showBadge) => ShowBadge = showBadge;

    /// <summary>
    /// The audio attributes are ignored in this stub and only the sound URI is kept, whereas
    /// Android stores both on the channel.
    /// </summary>
    public void SetSound(Net.Uri? sound, AudioAttributes? audioAttributes) => Sound = sound;
}

public enum NotificationImportance
{
    None = 0,
    Default = 3,
    High = 4,
    Max = 5,
}

public enum NotificationVisibility
{
    Public = 1,
}

public sealed class NotificationManager : Java.Lang.Object
{
    internal static readonly NotificationManager Instance = new();

    private readonly object _lock = new();
    private readonly Dictionary<int, Shown> _shown = new();
    private List<NotificationChannel>? _channels;

    private NotificationManager()
    {
    }

    public static NotificationManager? FromContext(Context? context) =>
        context?.GetSystemService(Context.NotificationService) as NotificationManager;

    public IList<NotificationChannel> NotificationChannels
    {
        get
        {
            lock (_lock)
            {
                return Channels.ToList();
            }
        }
    }

    /// <summary>The app's channels as the system keeps them: read once from the device's storage.</summary>
    private List<NotificationChannel> Channels => _channels ??= Device.ReadLines("channels")
        .Select(line => line.Split('\t'))
        .Select(parts => new NotificationChannel(parts[0], parts[2], Enum.Parse<NotificationImportance>(parts[1])))
        .ToList();

    /// <summary>The user's switch for the app's notifications.</summary>
    public bool AreNotificationsEnabled() => Device.Is("notifications");

    /// <summary>Creates a channel; an existing one keeps its importance (the user's), only its name changes.</summary>
    public void CreateNotificationChannel(NotificationChannel channel)
    {
        lock (_lock)
        {
            var existing = Channels.FirstOrDefault(c => c.Id == channel.Id);
            if (existing is null)
            {
                Channels.Add(channel);
            }
            else
            {
                // Only the name is copied; Android also updates the description, and it lowers the
                // importance when the new one is lower and the user has not changed the channel.
                existing.Name = channel.Name;
            }
            SaveChannels();
        }
    }

    /// <summary>
    /// The channel is removed for good here, so creating it again takes the new importance; Android
    /// instead restores a deleted channel with all its former settings when one with the same id is
    /// created.
    /// </summary>
    public void DeleteNotificationChannel(string? channelId)
    {
        lock (_lock)
        {
            Channels.RemoveAll(c => c.Id == channelId);
            SaveChannels();
        }
    }

    public void Notify(int id, Notification? notification)
    {
        if (notification is not null)
        {
            Post(id, notification, foreground: null);
        }
    }

    public void Cancel(int id)
    {
        lock (_lock)
        {
            _shown.Remove(id);
        }
    }

    /// <summary>Removes the app's notifications, except those of running foreground services.</summary>
    public void CancelAll()
    {
        lock (_lock)
        {
            foreach (var id in _shown.Where(s => s.Value.Foreground is null || !Os.IsRunning(s.Value.Foreground)).Select(s => s.Key).ToList())
            {
                _shown.Remove(id);
            }
        }
    }

    /// <summary>Shows a notification when the app's notifications are on and its channel exists and is not blocked.</summary>
    internal void Post(int id, Notification notification, Type? foreground)
    {
        lock (_lock)
        {
            var channel = Channels.FirstOrDefault(c => c.Id == notification.ChannelId);
            if (!AreNotificationsEnabled() || channel is null || channel.Importance == NotificationImportance.None)
            {
                return;
            }
            _shown[id] = new Shown(notification, foreground);
            Device.Print($"notification {id} [{notification.ChannelId}]", notification.ContentText ?? string.Empty);
        }
    }

    /// <summary>The user taps a shown notification: its content intent is sent; auto-cancel ones go away.</summary>
    internal bool Tap(int id)
    {
        Notification notification;
        lock (_lock)
        {
            if (!_shown.TryGetValue(id, out var shown))
            {
                return false;
            }
            notification = shown.Notification;
            if (notification.AutoCancel)
            {
                _shown.Remove(id);
            }
        }
        notification.ContentIntent?.Send(Os.Application, 0, null);
        return true;
    }

    private void SaveChannels() =>
        Device.WriteLines("channels", Channels.Select(c => $"{c.Id}\t{c.Importance}\t{c.Name}"));

    private sealed record Shown(Notification Notification, Type? Foreground);
}
