// Stand-in for Forms' Android activity: LoadApplication runs the app on this activity's text screen and maps
// the activity lifecycle to the app's (start, sleep, resume) as Forms does; back goes to Forms first.
using System;
using Android.App;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        /// <summary>
        /// Only stored in this stub and never read; Forms inflates its tab and toolbar layouts from
        /// these resource ids.
        /// </summary>
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        Application mApp;
        TextScreen mScreen;
        bool mStartSent, mStopped;

        protected override void OnCreate(Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

        public void LoadApplication(Application application)
        {
            mApp = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            mScreen = new TextScreen(this, application);
            Phone.SetScreen(this, mScreen);
            CheckForAppLink(Intent);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (mApp == null) return;
            if (!mStartSent) { mStartSent = true; mApp.SendStart(); }
            else if (mStopped) mApp.SendResume();
            mStopped = false;
            mScreen.WindowVisible(true);
        }

        protected override void OnResume()
        {
            base.OnResume();
            mScreen?.Attach();
        }

        protected override void OnStop()
        {
            base.OnStop();
            if (mApp == null) return;
            mStopped = true;
            mScreen.WindowVisible(false);
            mApp.SendSleep();
        }

        protected override void OnDestroy()
        {
            mScreen?.Detach();
            base.OnDestroy();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            CheckForAppLink(intent);
        }

        public override void OnBackPressed()
        {
            if (mScreen != null && mScreen.Back()) return;
            base.OnBackPressed();
        }

        void CheckForAppLink(Intent intent)
        {
            if (intent?.Action != Intent.ActionView || intent.Data == null || mApp == null) return;
            if (Uri.TryCreate(intent.Data.ToString(), UriKind.Absolute, out var link)) mApp.SendOnAppLinkRequestReceived(link);
        }
    }
}
