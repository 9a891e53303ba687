// Stand-in: layout inflation. The layout id's name comes from the app's Resource class (its nested
// Layout class); the file Resources/layout/NAME.xml beside the app assembly gives the views, their ids
// (@+id/NAME -> Resource.Id.NAME) and sizes (match_parent, wrap_content, dp, px).
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using StandIn;

namespace Android.Views;

internal static class LayoutInflater
{
    private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

    public static View Inflate(int layoutResId)
    {
        var app = Os.InstalledApp;
        var name = ResourceName(app.Assembly, "Layout", layoutResId)
                   ?? throw new Content.Res.Resources.NotFoundException($"Resource ID #0x{layoutResId:x}");
        var root = XDocument.Load(Path.Combine(app.Folder, "Resources", "layout", name + ".xml")).Root!;
        return Create(root, app.Assembly);
    }

    private static View Create(XElement element, Assembly assembly)
    {
        // Only these tags get their own classes; any other becomes a bare View or ViewGroup, where
        // Android instantiates the named class or fails inflation.
        View view = element.Name.LocalName switch
        {
            "WebView" or "android.webkit.WebView" => new Webkit.WebView(Os.Application),
            "FrameLayout" => new Widget.FrameLayout(Os.Application),
            "LinearLayout" => new Widget.LinearLayout(Os.Application),
            _ when element.HasElements => new ViewGroup(Os.Application),
            _ => new View(Os.Application),
        };
        if ((string?)element.Attribute(AndroidNs + "id") is { } id)
        {
            view.Id = ResourceValue(assembly, "Id", id[(id.IndexOf('/') + 1)..]);
        }
        // A missing layout_width or layout_height becomes MatchParent, where Android throws.
        view.LayoutParameters = new ViewGroup.LayoutParams(
            Size((string?)element.Attribute(AndroidNs + "layout_width")),
            Size((string?)element.Attribute(AndroidNs + "layout_height")));
        if (view is ViewGroup group)
        {
            foreach (var child in element.Elements())
            {
                group.AddView(Create(child, assembly));
            }
        }
        return view;
    }

    /// <summary>
    /// Only dp, dip and px are read; units such as sp throw FormatException here, unlike Android.
    /// </summary>
    private static int Size(string? value)
    {
        var density = Util.DisplayMetrics.Screen().Density;
        return value switch
        {
            null or "match_parent" or "fill_parent" => ViewGroup.LayoutParams.MatchParent,
            "wrap_content" => ViewGroup.LayoutParams.WrapContent,
            _ when value.EndsWith("dp") || value.EndsWith("dip") =>
                (int)(float.Parse(value.TrimEnd('d', 'i', 'p'), CultureInfo.InvariantCulture) * density + 0.5f),
            _ => int.Parse(value.Replace("px", ""), CultureInfo.InvariantCulture),
        };
    }

    /// <summary>The app's Resource class (the one with a nested Layout class).</summary>
    private static Type ResourceClass(Assembly assembly) =>
        assembly.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Layout") is not null);

    private static string? ResourceName(Assembly assembly, string kind, int value) =>
        ResourceClass(assembly).GetNestedType(kind)?.GetFields(BindingFlags.Public | BindingFlags.Static)
            .FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null)! == value)?.Name;

    private static int ResourceValue(Assembly assembly, string kind, string name) =>
        (int)(ResourceClass(assembly).GetNestedType(kind)?.GetField(name)?.GetValue(null)
              ?? throw new Content.Res.Resources.NotFoundException($"{kind}.{name}"));
}
