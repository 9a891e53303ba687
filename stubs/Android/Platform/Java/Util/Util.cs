// Stand-in: java.util as the app calls it: the default locale (from the process culture) and
// Arrays.CopyOfRange; java.util.concurrent's Executor.
using System.Globalization;

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        private Locale(CultureInfo culture)
        {
            Language = culture.TwoLetterISOLanguageName;
        }

        /// <summary>The device's language: the process's current culture; with none set (invariant), the
        /// emulator's default en-US.</summary>
        public static Locale Default => new(CultureInfo.CurrentCulture.Name.Length == 0 ? new CultureInfo("en-US") : CultureInfo.CurrentCulture);

        public string Language { get; }
    }

    public static class Arrays
    {
        /// <summary>Elements from..to-1; past the end the copy is padded with zeros, as Java does.</summary>
        public static byte[] CopyOfRange(byte[] original, int from, int to)
        {
            if (from < 0 || from > original.Length) throw new ArgumentOutOfRangeException(nameof(from));
            if (from > to) throw new Java.Lang.IllegalArgumentException($"{from} > {to}");
            var copy = new byte[to - from];
            Array.Copy(original, from, copy, 0, Math.Min(to, original.Length) - from);
            return copy;
        }
    }
}

namespace Java.Util.Concurrent
{
    public interface IExecutor : Android.Runtime.IJavaObject
    {
        void Execute(Java.Lang.IRunnable? command);
    }
}

namespace Java.Lang
{
    public interface IRunnable : Android.Runtime.IJavaObject
    {
        void Run();
    }
}
