/*
 * Holds back drawing of the content view until the page asks to hide the splash. Configure
 * registers a pre-draw listener that cancels each draw while _isHidden is false; once
 * HideSplashScreen sets the flag, the listener removes itself and lets drawing proceed.
 */
using Android.Views;
using Object = Java.Lang.Object;

namespace App.Platform.Android.Utilities.Shell.Services;

internal sealed class SplashService : Object, ViewTreeObserver.IOnPreDrawListener
{
    private View? _content;
    private bool _isHidden;

    public bool OnPreDraw()
    {
        if (!_isHidden)
        {
            return false;
        }
        
        _content?.ViewTreeObserver?.RemoveOnPreDrawListener(this);
        return true;
    }

    public void Configure(View content)
    {
        _content = content;
        _content.ViewTreeObserver?.AddOnPreDrawListener(this);
    }
    
    public void HideSplashScreen()
    {
        _isHidden = true;
    }
}
