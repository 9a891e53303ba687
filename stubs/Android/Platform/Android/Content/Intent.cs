// Stand-in: Android.Content.Intent (action, data, categories, flags, extras, target component), as the
// app builds intents and the device delivers them.
using Android.OS;

namespace Android.Content;

public class Intent : Java.Lang.Object, IParcelable
{
    public const string ActionMain = "android.intent.action.MAIN";
    public const string ActionView = "android.intent.action.VIEW";
    public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
    public const string ActionMyPackageReplaced = "android.intent.action.MY_PACKAGE_REPLACED";
    public const string CategoryDefault = "android.intent.category.DEFAULT";
    public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
    public const string CategoryLauncher = "android.intent.category.LAUNCHER";

    private readonly List<string> _categories = [];
    private Bundle? _extras;

    public Intent()
    {
    }

    public Intent(string? action)
    {
        Action = action;
    }

    public Intent(string? action, Net.Uri? uri)
    {
        Action = action;
        Data = uri;
    }

    /// <summary>An explicit intent for a component (activity, service, receiver) of the app.</summary>
    public Intent(Context packageContext, Type type)
    {
        // The class name is the managed type's full name, whereas Xamarin.Android uses the name of
        // the type's Java callable wrapper class.
        Component = new ComponentName(packageContext.PackageName ?? string.Empty, type.FullName ?? type.Name);
        ComponentType = type;
    }

    public Intent(Intent o)
    {
        Action = o.Action;
        Data = o.Data;
        Flags = o.Flags;
        Component = o.Component;
        ComponentType = o.ComponentType;
        _categories.AddRange(o._categories);
        _extras = o._extras is null ? null : new Bundle(o._extras);
    }

    public string? Action { get; set; }

    public Net.Uri? Data { get; private set; }

    public ActivityFlags Flags { get; set; }

    public ComponentName? Component { get; private set; }

    /// <summary>The managed type of the target component, for explicit intents.</summary>
    internal Type? ComponentType { get; private set; }

    public ICollection<string>? Categories => _categories.Count == 0 ? null : _categories.ToList();

    /// <summary>A copy of the extras, null when there are none.</summary>
    public Bundle? Extras => _extras is null ? null : new Bundle(_extras);

    public Intent SetAction(string? action)
    {
        Action = action;
        return this;
    }

    public Intent SetData(Net.Uri? data)
    {
        Data = data;
        return this;
    }

    public Intent SetFlags(ActivityFlags flags)
    {
        Flags = flags;
        return this;
    }

    public Intent AddFlags(ActivityFlags flags)
    {
        Flags |= flags;
        return this;
    }

    public Intent AddCategory(string category)
    {
        if (!_categories.Contains(category))
        {
            _categories.Add(category);
        }
        return this;
    }

    public Intent PutExtra(string? name, string? value)
    {
        (_extras ??= new Bundle()).PutString(name, value);
        return this;
    }

    public Intent PutExtra(string? name, IParcelable? value)
    {
        (_extras ??= new Bundle()).PutParcelable(name, value);
        return this;
    }

    public string? GetStringExtra(string? name) => _extras?.GetString(name);

    public Java.Lang.Object? GetParcelableExtra(string? name) => _extras?.GetParcelable(name) as Java.Lang.Object;

    /// <summary>Same action, data, component and categories (extras are not compared), as Android matches intents.</summary>
    public bool FilterEquals(Intent? other) =>
        other is not null
        && Action == other.Action
        && Data?.ToString() == other.Data?.ToString()
        && ComponentType == other.ComponentType
        && _categories.OrderBy(c => c).SequenceEqual(other._categories.OrderBy(c => c));

    /// <summary>Fills in what this intent lacks from <paramref name="other"/>, and adds its extras.</summary>
    internal void FillIn(Intent other)
    {
        // Only action, data and extras are filled in; Android's fillIn can also fill empty
        // categories, type, package and other fields.
        Action ??= other.Action;
        Data ??= other.Data;
        if (other._extras is not null)
        {
            (_extras ??= new Bundle()).PutAll(other._extras);
        }
    }

    /// <summary>
    /// Unlike Android's, this text leaves out categories and flags, and cmp shows only the class
    /// name rather than package and class.
    /// </summary>
    public override string ToString() =>
        $"Intent {{ act={Action}{(Data is null ? "" : " dat=" + Data)}{(Component is null ? "" : " cmp=" + Component.ClassName)} }}";
}

public sealed class ComponentName : Java.Lang.Object
{
    public ComponentName(string packageName, string className)
    {
        PackageName = packageName;
        ClassName = className;
    }

    public string PackageName { get; }

    public string ClassName { get; }
}

[Flags]
public enum ActivityFlags
{
    SingleTop = 0x20000000,
    NewTask = 0x10000000,
    ClearTop = 0x04000000,
    ClearTask = 0x00008000,
}

public class ActivityNotFoundException : Java.Lang.RuntimeException
{
    public ActivityNotFoundException()
    {
    }

    public ActivityNotFoundException(string? message) : base(message)
    {
    }
}
