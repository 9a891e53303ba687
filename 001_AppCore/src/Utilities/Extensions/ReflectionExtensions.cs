/*
 * Sets an auto-property, even a get-only one, by writing its backing field named
 * <Name>k__BackingField; with no such field on the runtime type, nothing changes.
 */
using System.Linq;
using System.Reflection;

namespace App.Core.Utilities.Extensions;

public static class ReflectionExtensions
{
    public static T WithAutoProperty<T>(this T source, string propertyName, object value)
    {
        var backingField = source.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).FirstOrDefault(x => x.Name == $"<{propertyName}>k__BackingField");
        if (backingField != null)
        {
            backingField.SetValue(source, value);
        }

        return source;
    }
}
