// Stand-in: Android.Widget layouts that the app's layout file may use (inflated as view groups).
using Android.Content;
using Android.Views;

namespace Android.Widget;

public class FrameLayout : ViewGroup
{
    public FrameLayout(Context? context) : base(context)
    {
    }
}

public class LinearLayout : ViewGroup
{
    public LinearLayout(Context? context) : base(context)
    {
    }
}
