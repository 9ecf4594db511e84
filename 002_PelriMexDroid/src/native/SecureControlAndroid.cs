/*
 * Blocks or allows screenshots and screen recording of MainActivity's window with the Secure flag,
 * and remembers the last value passed.
 */
using Android.App;
using Android.Views;

using PelriMex.native;

[assembly: Xamarin.Forms.Dependency(typeof(PelriMex.Droid.native.SecureControlAndroid))]
namespace PelriMex.Droid.native
{
    public class SecureControlAndroid : ISecureControl
    {
        /// <summary>
        /// True means capture is allowed, because the field stores the enabled argument as it was
        /// passed.
        /// </summary>
        protected bool mIsSecure;

        public void SetCaptureEnabled(bool enabled)
        {
            if (enabled)
            {
                ((Activity)MainActivity.Self).Window.ClearFlags(WindowManagerFlags.Secure);
            }
            else
            {
                ((Activity)MainActivity.Self).Window.AddFlags(WindowManagerFlags.Secure);
            }
            this.mIsSecure = enabled;
        }

        public bool? GetCaptureEnabled()
        {
            // Before any call to SetCaptureEnabled, this returns false.
            return mIsSecure;
        }

        public bool? IsCapture()
        {
            // Null means this platform does not report whether capture is happening.
            return null;
        }
    }
}
