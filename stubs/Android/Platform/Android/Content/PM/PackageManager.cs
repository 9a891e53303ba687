// Stand-in: Android.Content.PM, the package manager's view of the installed app: its package and
// version from the manifest, and its signing certificate (derived from the app assembly's bytes, as
// the stand-in of the key the package is signed with).
using System.Security.Cryptography;
using StandIn;
using InfoFlags = Android.Content.PM.PackageInfoFlags;

namespace Android.Content.PM;

public class PackageManager : Java.Lang.Object
{
    internal static readonly PackageManager Instance = new();

    /// <summary>The installed app's package info; signing info only when asked for.</summary>
    public PackageInfo? GetPackageInfo(string packageName, InfoFlags flags)
    {
        var app = Os.InstalledApp;
        if (packageName != app.Package)
        {
            throw new NameNotFoundException(packageName);
        }
        return new PackageInfo(app, flags.HasFlag(InfoFlags.SigningCertificates));
    }

    public PackageInfo? GetPackageInfo(string packageName, PackageInfoFlags flags) => GetPackageInfo(packageName, (InfoFlags)flags.Value);

    public class NameNotFoundException : Util.AndroidException
    {
        public NameNotFoundException(string? name) : base(name)
        {
        }
    }

    /// <summary>The API 33 form of the flags.</summary>
    public sealed class PackageInfoFlags : Java.Lang.Object
    {
        private PackageInfoFlags(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public static PackageInfoFlags Of(long value) => new(value);
    }
}

[Flags]
public enum PackageInfoFlags
{
    SigningCertificates = 0x08000000,
}

public sealed class PackageInfo : Java.Lang.Object
{
    internal PackageInfo(InstalledApp app, bool withSigning)
    {
        PackageName = app.Package;
        VersionName = app.VersionName;
        SigningInfo = withSigning ? new SigningInfo(new Signature(Certificate(app))) : null;
    }

    public string? PackageName { get; }

    public string? VersionName { get; }

    public SigningInfo? SigningInfo { get; }

    /// <summary>The package's certificate: a digest of the app assembly's bytes.</summary>
    private static byte[] Certificate(InstalledApp app) => SHA256.HashData(File.ReadAllBytes(app.Assembly.Location));
}

public sealed class SigningInfo : Java.Lang.Object
{
    private readonly Signature[] _history;

    internal SigningInfo(params Signature[] history)
    {
        _history = history;
    }

    public Signature[]? GetSigningCertificateHistory() => _history.ToArray();
}

public sealed class Signature : Java.Lang.Object
{
    private readonly byte[] _bytes;

    public Signature(byte[] signature)
    {
        _bytes = signature.ToArray();
    }

    /// <summary>The certificate as lower-case hex characters, two per byte.</summary>
    public string? ToCharsString() => Convert.ToHexStringLower(_bytes);
}

public sealed class ApplicationInfo : Java.Lang.Object
{
    internal ApplicationInfo(InstalledApp app)
    {
        PackageName = app.Package;
        Flags = app.Debuggable ? ApplicationInfoFlags.Debuggable : 0;
    }

    public string? PackageName { get; }

    public ApplicationInfoFlags Flags { get; }
}

[Flags]
public enum ApplicationInfoFlags
{
    Debuggable = 0x2,
}

public enum LaunchMode
{
    SingleTask = 2,
}

public enum ScreenOrientation
{
    Portrait = 1,
}

[Flags]
public enum ForegroundService
{
    TypeDataSync = 0x1,
    TypeLocation = 0x8,
}
