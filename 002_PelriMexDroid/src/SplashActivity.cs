/*
 * Launcher activity that shows the splash theme while a background task waits about one second and
 * then starts MainActivity. NoHistory keeps the splash screen off the back stack, so pressing Back
 * from MainActivity does not return to it.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using static Android.Provider.Settings;

using PelriMex.util;

namespace PelriMex.Droid
{
    [Activity(Theme= "@style/MyTheme.Splash",
        Icon = "@mipmap/icon",
        RoundIcon = "@mipmap/icon_round",
        MainLauncher = true,
        Exported = true,
        NoHistory = true,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenSize)]
    public class SplashActivity : Activity
    {
        static readonly string TAG = "X:" + typeof(SplashActivity).Name;

        /// <summary>
        /// This is the overload that takes a PersistableBundle; it only writes a log line after the
        /// base call.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            base.OnCreate(savedInstanceState, persistentState);
            ALog.Info($"SplashActivity.OnCreate<><><><><><><><><><><><><><><><>");

        }

        protected override void OnResume()
        {
            base.OnResume();
            // The work runs on a thread-pool task, not the UI thread. Each call to OnResume queues
            // one more run.
            Task startupWork = new Task(() => { SimulateStartup(); });
            startupWork.Start();
        }

        async void SimulateStartup()
        {
            ALog.Info($"Performing some startup work that takes a bit of time.");
            // The one-second delay is what holds the splash theme on screen before the hand-off.
            await Task.Delay(1000);
            Log.Debug(TAG, "Startup work is finished - starting MainActivity.");
            // The intent is built from the application context, but StartActivity is called on
            // this activity.
            var intent = new Android.Content.Intent(Android.App.Application.Context, typeof(MainActivity));
            StartActivity(intent);
        }
    }
}
