/*
 * Switches MainActivity's window between immersive full screen and normal display, lets the decor
 * fit system windows on Android 11 and later, and sets the requested orientation to free rotation
 * or portrait.
 */
using Android.Content.PM;
using Android.OS;
using Android.Views;

using PelriMex.native;

[assembly: Xamarin.Forms.Dependency(typeof(PelriMex.Droid.native.FullscreenAndroid))]
namespace PelriMex.Droid.native
{
    public class FullscreenAndroid : IFullscreen
    {
        public void Fullscreen(bool isFullscreen)
        {
            var activity = (global::Android.App.Activity)MainActivity.Self;
            if (isFullscreen)
            {
                // ForceNotFullscreen overrides Fullscreen, so it is cleared before Fullscreen is
                // added.
                activity.Window.ClearFlags(WindowManagerFlags.ForceNotFullscreen);
                activity.Window.AddFlags(WindowManagerFlags.Fullscreen);
                activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
                // The Layout flags let content draw under the bars, Fullscreen and HideNavigation
                // hide the bars, and ImmersiveSticky shows them only briefly after a swipe before
                // hiding them again.
                var visibility = (int)(SystemUiFlags.LayoutStable | SystemUiFlags.LayoutHideNavigation | SystemUiFlags.LayoutFullscreen | SystemUiFlags.Fullscreen | SystemUiFlags.ImmersiveSticky | SystemUiFlags.HideNavigation);
                activity.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)visibility;
            }
            else
            {
                // The Fullscreen bit is removed both by rewriting the layout attributes and by
                // ClearFlags, and then ForceNotFullscreen pins the status bar on.
                WindowManagerLayoutParams attrs = activity.Window.Attributes;
                attrs.Flags &= ~WindowManagerFlags.Fullscreen;
                activity.Window.Attributes = attrs;
                activity.Window.ClearFlags(WindowManagerFlags.Fullscreen);
                activity.Window.AddFlags(WindowManagerFlags.ForceNotFullscreen);
                // Zero clears every system UI visibility flag set in the full-screen branch.
                activity.Window.DecorView.SystemUiVisibility = 0;
            }
        }

        public void SetDecorFitsSystemWindows(bool fitsSystemWindows)
        {
            // Window.SetDecorFitsSystemWindows exists only from API 30 (R), so on older versions
            // this call does nothing.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                var activity = (global::Android.App.Activity)MainActivity.Self;
                activity.Window.SetDecorFitsSystemWindows(fitsSystemWindows);
            }
        }

        public void Landscape()
        {
            //RequestOrientation値は下記を参照
            //https://learn.microsoft.com/ja-jp/dotnet/api/android.content.pm.screenorientation?view=xamarin-android-sdk-13#fields
            ((global::Android.App.Activity)MainActivity.Self).RequestedOrientation = global::Android.Content.PM.ScreenOrientation.FullUser;
        }

        /// <summary>
        /// Portrait locks the activity upright, undoing the free rotation that Landscape allows.
        /// </summary>
        public void Portrait()
        {
            ((global::Android.App.Activity)MainActivity.Self).RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;
        }

    }
}
