/*
 * Shows a short or long Android toast using the application context, so no activity reference is
 * needed.
 */
using Android.Widget;
using PelriMex.native;

[assembly: Xamarin.Forms.Dependency(typeof(PelriMex.Droid.native.ToastAndroid))]
namespace PelriMex.Droid.native
{
    public class ToastAndroid : IToast
    {

        public void Show(string message, bool isLong = false)
        {
            Toast.MakeText(Android.App.Application.Context, message, isLong? ToastLength.Long : ToastLength.Short).Show();
        }
    }
}
