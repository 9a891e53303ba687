// Stand-in: Android.App.PendingIntent. It keeps its intent and what to do with it (start an activity
// or a service); equal requests (kind, request code, matching intent) give the same pending intent,
// as on Android. Send delivers it, with the fill-in intent's extras when it is mutable.
using Android.Content;
using StandIn;

namespace Android.App;

public sealed class PendingIntent : Java.Lang.Object
{
    private static readonly List<PendingIntent> Issued = [];

    private Intent _intent;

    private PendingIntent(Kind kind, int requestCode, Intent intent, PendingIntentFlags flags)
    {
        TargetKind = kind;
        RequestCode = requestCode;
        _intent = intent;
        Flags = flags;
    }

    internal enum Kind
    {
        Activity,
        Service,
    }

    internal Kind TargetKind { get; }

    internal int RequestCode { get; }

    internal PendingIntentFlags Flags { get; private set; }

    /// <summary>A copy of the intent it delivers.</summary>
    internal Intent Intent => new(_intent);

    public static PendingIntent? GetActivity(Context? context, int requestCode, Intent intent, PendingIntentFlags flags) =>
        Get(Kind.Activity, requestCode, intent, flags);

    public static PendingIntent? GetService(Context? context, int requestCode, Intent intent, PendingIntentFlags flags) =>
        Get(Kind.Service, requestCode, intent, flags);

    private static PendingIntent? Get(Kind kind, int requestCode, Intent intent, PendingIntentFlags flags)
    {
        lock (Issued)
        {
            var existing = Issued.FirstOrDefault(p => p.TargetKind == kind && p.RequestCode == requestCode && p._intent.FilterEquals(intent));
            if (existing is not null)
            {
                if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                {
                    existing._intent = new Intent(intent);
                    existing.Flags = flags;
                }
                return existing;
            }
            var created = new PendingIntent(kind, requestCode, new Intent(intent), flags);
            Issued.Add(created);
            return created;
        }
    }

    /// <summary>Delivers the intent; a mutable one takes the fill-in's action, data and extras where it lacks them.</summary>
    public void Send(Context? context, int code, Intent? intent)
    {
        var delivered = Intent;
        if (intent is not null && Flags.HasFlag(PendingIntentFlags.Mutable))
        {
            delivered.FillIn(intent);
        }
        switch (TargetKind)
        {
            case Kind.Activity:
                Os.StartActivity(delivered);
                break;
            default:
                Os.StartService(delivered);
                break;
        }
    }
}

[Flags]
public enum PendingIntentFlags
{
    UpdateCurrent = 0x08000000,
    Immutable = 0x04000000,
    Mutable = 0x02000000,
}
