/*
 * Hosts the Xamarin.Forms application on Android and bridges platform events into it. OnCreate
 * initializes the libraries, records the screen size in device-independent units, loads App and
 * creates the notification channel that AFirebaseService posts to. Links arriving through the
 * intent filters are sent to the Forms app as MSG_LINK messages from OnResume. When the activity
 * stops while a PlayMoviePage is playing, playback is handed to PlayService as a bound foreground
 * service. OnResume then takes the position back through PlayServiceConnection and stops the
 * service. Storage permission requests are awaited through a TaskCompletionSource that
 * OnRequestPermissionsResult completes.
 */
using Android;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Google.Android.Material.Snackbar;
using LibVLCSharp.Forms.Shared;
using System;
using System.Threading.Tasks;
using PelriMex.data;
using PelriMex.page;
using PelriMex.util;
using ZXing.Net.Mobile.Android;
using PackageManager = Android.Content.PM.PackageManager;
using ZXing.Net.Mobile.Forms.Android;
using Firebase;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android.AppLinks;
using Android.App;
using Android.Content;
using Firebase.Messaging;
using Android.Gms.Extensions;
using FFImageLoading.Forms.Platform;

namespace PelriMex.Droid
{
    // ConfigurationChanges keeps the activity alive across rotation, size and UI mode changes, so
    // the Forms app and any playing page are not recreated. Each intent filter routes a custom
    // scheme or an https path prefix to this activity as ACTION_VIEW. The https filters ask for
    // verification so matching links can open here without a chooser.
    [Activity(Label = "Dear Music Variation"
            , Icon = "@mipmap/icon"
            , RoundIcon = "@mipmap/icon_round"
            , Theme = "@style/MainTheme"
            , MainLauncher = false
            , Exported = true
            , ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
              AutoVerify = true,
              Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
              DataScheme = "valdevel"),
     IntentFilter(new[] { Android.Content.Intent.ActionView },
              AutoVerify = true,
              Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
              DataScheme = "dmv"),
     IntentFilter(new[] { Android.Content.Intent.ActionView },
              AutoVerify = true,
              Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
              DataScheme = "https",
              DataHost = "app.deeplink.example",
              DataPathPrefix = "/deeplink/"),
     IntentFilter(new[] { Android.Content.Intent.ActionView },
              AutoVerify = true,
              Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
              DataScheme = "https",
              DataHost = "app.player.example",
              DataPathPrefix = "/dp/"),
     IntentFilter(new[] { Android.Content.Intent.ActionView },
              AutoVerify = true,
              Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
              DataScheme = "https",
              DataHost = "stg.player.example",
              DataPathPrefix = "/dp/")]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        // Tag for the Android.Util.Log calls; it evaluates to "X:MainActivity".
        private readonly static string TAG = "X:" + typeof(MainActivity).Name;
        // Holds the most recently constructed activity; OnStop uses it as the Context for the
        // PlayService intent.
        private static MainActivity c_self = null;
        // Shared with AFirebaseService, whose API 26+ notifications must name a channel;
        // CreateNotificationChannel registers this id.
        internal readonly static string CHANNEL_ID = "my_notification_channel";
        // AFirebaseService uses this value both as the notification id and as the PendingIntent
        // request code.
        internal readonly static int NOTIFICATION_ID = 100;
        // Set in OnStop when background playback begins and cleared in OnResume after the service
        // is stopped. Null means this instance has not started a service.
        private Intent? mIntentPlayService = null;
        // The binding to PlayService made in OnStop. OnResume reads the playback index and time
        // through it before unbinding.
        private PlayServiceConnection? mConnection = null;

        // パーミッション要求コード
        // アプリケーション内で固有させる
        protected const int REQUEST_CODE = 13;
        // パーミッションの結果を通知するためのタスク情報
        protected TaskCompletionSource<bool> mPermissionTask;

        // Returns the instance last assigned in the constructor, or null before any MainActivity
        // has been created.
        public static MainActivity Self { get { return c_self; } }


        // Each instance constructed becomes Self, so it never points at a destroyed earlier one.
        public MainActivity()
        {
            c_self = this;
        }

        // Order matters here. The tab and toolbar layouts must be set before base.OnCreate,
        // Forms.Init must run before App is constructed, and the renderers must be initialized
        // before LoadApplication builds pages that use them.
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            Rg.Plugins.Popup.Popup.Init(this);

            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            FirebaseApp.InitializeApp(this);
            AndroidAppLinks.Init(this);

            // 各種初期化
            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            LibVLCSharpFormsRenderer.Init();
            CachedImageRenderer.Init(true);

            // 端末の画面サイズ
            int width = Resources.DisplayMetrics.WidthPixels;
            int height = Resources.DisplayMetrics.HeightPixels;
            float density = Resources.DisplayMetrics.Density;

            var app = new App();
            // Converts pixels to density-independent units for App. For example, 1080 px at
            // density 2.75 gives (1080 − 0.5) / 2.75 ≈ 392.5.
            App.Self.ScreenWidth = (width - 0.5f) / density;
            App.Self.ScreenHeight = (height - 0.5f) / density;
            LoadApplication(app);

            /* Google Play Service */
            IsPlayServicesAvailable();

            /* FCM */
            CreateNotificationChannel();
        }

        // This runs on every start, so while the notification permission is still denied on API
        // 33+, a request is issued each time the activity becomes visible.
        protected override void OnStart()
        {
            base.OnStart();

            /* FCM */
            // アプリカラの通知を受けるためにPermissionをリクエストする
            if ((int)Build.VERSION.SdkInt >= 33)
            {
                string[] permissions = { Android.Manifest.Permission.PostNotifications };
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.PostNotifications) != Permission.Granted)
                {
                    // The result arrives under request code 1230. That matches neither branch in
                    // OnRequestPermissionsResult, so it only reaches the Essentials handler and
                    // the base class.
                    RequestPermissions(permissions, 1230);
                }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            #region //////////// Universal Link対応

            // Intent is either the launching intent or the one OnNewIntent stored. Clearing its
            // data after sending keeps a later resume, such as returning from another app, from
            // delivering the same link again.
            var intent = Intent;
            if (intent != null && intent.Data != null)
            {
                Android.Util.Log.Debug(TAG, @"OnResume NewIntent<><><><><><><><><><><><><><><><><><><><><><><><><><><><>" + intent.Data.ToString());

                Xamarin.Forms.MessagingCenter.Send<Xamarin.Forms.Application, string>(Xamarin.Forms.Application.Current, @"MSG_LINK", intent.Data.ToString());
                intent.SetData(null);
            }

            #endregion

            // Returning to the foreground ends background playback. The page first takes the
            // service's current item and position, then the binding and the service are released.
            try
            {
                // foreground serviceによる動画再生処理の終了
                if (App.Self.CurrentPage is PlayMoviePage page 
                 && page.IsPlaying)
                {
                    // 再生時間などを取得
                    int? ci = this.mConnection?.GetCurrentIndex();
                    // Both values are null when no connection exists. After a disconnect, the
                    // connection returns the values it cached at that moment.
                    long? t = this.mConnection?.GetTime();
                    if (ci != null)
                    {
                        page.CurrentIndex = (int)ci;
                    }
                    if (t != null)
                    {
                        page.Time = (long)t;
                    }
                }

                if (this.mConnection != null)
                {
                    UnbindService(this.mConnection);
                    this.mConnection = null;
                }

                if (this.mIntentPlayService != null)
                {
                    StopService(this.mIntentPlayService);
                    this.mIntentPlayService = null;
                }
                else
                {
                    // This branch runs when no service intent was recorded, for example in a new
                    // activity instance after an earlier one started playback. An explicit
                    // PlayService intent still stops any running instance, and stopping one that
                    // is not running does nothing.
                    StopService(new Intent(this, typeof(PlayService)));
                }
            }
            catch (System.Exception e)
            {
                ALog.Error(@"BackgroundPlay error. " + e.Message);
            }
        }

        // Background playback is handed over only on API 26+, where StartForegroundService exists;
        // on older versions nothing is started.
        protected override void OnStop()
        {
            base.OnStop();
            try
            {
                // Backgroundで動画再生しているならそのまま継続するようにする
                if (App.Self.CurrentPage is PlayMoviePage page
                 && page.IsPlaying
                 && (int)Build.VERSION.SdkInt >= 26)
                {
                    this.mIntentPlayService = new Intent(MainActivity.Self, typeof(PlayService));
                    this.mIntentPlayService.SetAction(PlayService.ACTION_PLAY_START);
                    // These extra keys must match what PlayService.OnStartCommand reads: title,
                    // currentIndex, time and playlist, with the playlist sent as JSON of the
                    // page's list.
                    this.mIntentPlayService!.PutExtra(@"title", page.Title);
                    this.mIntentPlayService!.PutExtra("currentIndex", page.CurrentIndex);
                    this.mIntentPlayService!.PutExtra("time", page.Time);
                    this.mIntentPlayService!.PutExtra(@"playlist", AJson.JsonSerialize(page.Playlist));
                    // ACTION_PLAY_START makes the service begin playing at the given index and
                    // time and post its foreground notification.
                    StartForegroundService(this.mIntentPlayService);

                    this.mConnection = new PlayServiceConnection(this);
                    // The AutoCreate binding lets OnResume query the service's index and time
                    // through mConnection, and it keeps the service alive while bound.
                    BindService(this.mIntentPlayService, this.mConnection, Bind.AutoCreate);
                }
                else
                {
                    ALog.Info(@"background play is off.");
                }
            }
            catch (System.Exception e)
            {
                ALog.Error(@"バックグラウンド再生失敗しました。" + e.Message);
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // OnResume reads the link from Intent, so the new intent replaces the old one.
            Intent = intent;
            if (intent.Data != null)
            {
                Android.Util.Log.Debug(TAG, "OnNewIntent NewIntent<><><><><><><><><><><><><><><><><><><><><><><><><><><><>" + intent.Data.ToString());
            }
        }

        /// <summary>
        /// 各種Permission確認
        /// </summary>
        public async Task<bool> CheckAppPermissions()
        {
            // Each call creates a fresh task. When a request is sent, the returned Task completes
            // only when OnRequestPermissionsResult receives REQUEST_CODE; after a rationale, that
            // happens only once the user taps OK and answers.
            mPermissionTask = new TaskCompletionSource<bool>();

            Permission writeResult = ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage);
            Permission readResult = ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReadExternalStorage);

            if (writeResult != Permission.Granted || readResult != Permission.Granted)
            {
                bool bWrite = ActivityCompat.ShouldShowRequestPermissionRationale(this, Manifest.Permission.WriteExternalStorage);
                bool bRead = ActivityCompat.ShouldShowRequestPermissionRationale(this, Manifest.Permission.ReadExternalStorage);
                // ShouldShowRequestPermissionRationale is true after an earlier denial. In that
                // case the request is sent only from the OK action of the indefinite snackbar.
                if (bWrite || bRead)
                {
                    /*
                     * Explain to the user why we need permission.
                     */
                    Snackbar.Make(FindViewById(Android.Resource.Id.Content),
                                  @"各種設定やコンテンツファイルの保存に必要な権限となります。",
                                  Snackbar.LengthIndefinite)
                            .SetAction("OK", (View obj) =>
                            {
                                ActivityCompat.RequestPermissions(this, new String[] { Manifest.Permission.WriteExternalStorage
                                                                                     , Manifest.Permission.ReadExternalStorage }, REQUEST_CODE);
                            })
                            .Show();
                }
                else
                {
                    /* 
                     * パーミッションのリクエスト 
                     */
                    ActivityCompat.RequestPermissions(this, new String[] { Manifest.Permission.WriteExternalStorage
                                                                         , Manifest.Permission.ReadExternalStorage }, REQUEST_CODE);
                }
            }
            else
            {
                // Both permissions are already granted, so the task completes at once and the
                // await returns true without showing anything.
                mPermissionTask.SetResult(true);
            }
            return await mPermissionTask.Task;
        }

        // Essentials receives every result first so that its own permission requests complete.
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (requestCode == REQUEST_CODE)
            {
                // すべての権限リクエストが許可されているかを確認する
                bool bWriteResult = (grantResults.Length == 2 && grantResults[0] == Permission.Granted);
                bool bReadResult = (grantResults.Length == 2 && grantResults[1] == Permission.Granted);
                // Each flag requires exactly two results in request order, write at index 0 and
                // read at index 1. An empty array, which Android returns for an interrupted
                // request, makes both flags false.
                if (bWriteResult && bReadResult)
                {
                    ALog.Info(@"Location permission has now been granted.");
                    mPermissionTask.SetResult(true);
                }
                else
                {
                    ALog.Info(@"Location permission was NOT granted.");
                    mPermissionTask.SetResult(false);
                }
                // Results for REQUEST_CODE return here without reaching the base handler.
                return;
            }
            else if (permissions.Length == 1 && permissions[0] == Manifest.Permission.Camera && grantResults.Length == 1)
            {
                // The scanner's handler takes a denial as well as a grant, so its request completes.
                PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        // Returns false when Play Services is missing or unusable. A user-resolvable problem is
        // only logged, while an unresolvable one also finishes the activity.
        public bool IsPlayServicesAvailable()
        {
            int resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != Android.Gms.Common.ConnectionResult.Success)
            {
                if (Android.Gms.Common.GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    ALog.Warning(Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorString(resultCode));
                }
                else
                {
                    ALog.Error(@"This device is not supported");
                    Finish();
                }
                return false;
            }
            else
            {
                ALog.Info(@"Google Play Services is available.");
                return true;
            }
        }

        private void CreateNotificationChannel()
        {
            // Notification channels exist from API 26; older versions post notifications without
            // one.
            if ((int)Build.VERSION.SdkInt < 26)
            {
                return;
            }

            // Creating a channel whose id already exists does not reset its importance, so
            // repeating this on every OnCreate leaves the user's channel settings in place.
            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            var channelNameJava = new Java.Lang.String(@"FCM Notifications");
            var channel = new NotificationChannel(CHANNEL_ID, channelNameJava, NotificationImportance.Default)
            {
                Description = @"Firebase Cloud Messages appear in this channel"
            };

            if (notificationManager != null)
            {
                notificationManager.CreateNotificationChannel(channel);
            }
        }
    }
}
