/*
 * Opens a .NET Uri in whichever app handles ACTION_VIEW for it, after converting it to an Android
 * Uri through its absolute string.
 */
using Android.Content;
using Android.Net;
using PelriMex.native;

[assembly: Xamarin.Forms.Dependency(typeof(PelriMex.Droid.native.WebBrowserAndroid))]
namespace PelriMex.Droid.native
{
    class WebBrowserAndroid : IWebBrowser
    {
        public void Open(System.Uri uri)
        {
            var context = global::Android.App.Application.Context;
            var intent = new Intent(Intent.ActionView, Uri.Parse(uri.AbsoluteUri));
            // NewTask is required because the activity is started from the application context
            // rather than from an activity.
            intent.SetFlags(ActivityFlags.NewTask);
            context.StartActivity(intent);
        }
    }
}
