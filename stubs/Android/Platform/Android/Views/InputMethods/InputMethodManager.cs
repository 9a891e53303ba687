// Stand-in: Android.Views.InputMethods: the soft keyboard. The device's `keyboard PX` sets its height;
// the window of the activity in front then lays out its content that much shorter.
namespace Android.Views.InputMethods;

public sealed class InputMethodManager : Java.Lang.Object
{
    /// <summary>The shown keyboard's height in pixels; 0 when hidden.</summary>
    internal static int KeyboardHeight { get; set; }
}
