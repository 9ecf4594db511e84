/*
 * Plays a playlist with LibVLC in a foreground media-playback service while MainActivity is in the
 * background. OnCreate builds the LibVLC instance and player. An ACTION_PLAY_START intent reads
 * the title, index, start time and JSON playlist, starts that item, posts the ongoing notification
 * and starts a polling loop. The loop moves to the next item, wrapping to the first, whenever
 * playback ends or stops. The notification's buttons send play, pause and stop actions back to
 * OnStartCommand. MainActivity binds through PlayServiceConnection and PlayServiceBinder to read
 * the current index and time, and Term cancels the loop and releases the player.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using LibVLCSharp.Shared;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PelriMex.data;
using PelriMex.util;
using AndroidX.Core.App;
using Android.App;

namespace PelriMex.Droid
{
    /// <summary>
    /// ForegroundServiceによる再生制御
    /// </summary>
    [Service(ForegroundServiceType = Android.Content.PM.ForegroundService.TypeMediaPlayback)]
    public class PlayService : Android.App.Service
    {
        /// <summary>
        /// Channel for the playback notification, created in CreateNotification; it is separate
        /// from MainActivity.CHANNEL_ID.
        /// </summary>
        public const string NOTIFICATION_CHANNEL_PLAYER = @"jp.evtetra.dmv.player";
        public const int NOTIFICATION_ID_PLAYER = 10400;

        /// <summary>
        /// These are the actions OnStartCommand dispatches on. START comes from
        /// MainActivity.OnStop, and PLAY, PAUSE and STOP are attached to the notification buttons.
        /// </summary>
        public const string ACTION_PLAY_START = @"jp.evtetra.dmv.start";
        public const string ACTION_PLAY_PLAY = @"jp.evtetra.dmv.play";
        public const string ACTION_PLAY_PAUSE = @"jp.evtetra.dmv.pause";
        public const string ACTION_PLAY_STOP = @"jp.evtetra.dmv.stop";
        public const string ACTION_PLAY_PREV = @"jp.evtetra.dmv.prev";
        public const string ACTION_PLAY_NEXT = @"jp.evtetra.dmv.next";

        // vlibプレーヤー
        protected LibVLC? mLibVLC = null;
        /// <summary>
        /// The media of the current item. Stop disposes it before Play creates the next one.
        /// </summary>
        protected Media? mMedia = null;
        protected MediaPlayer? mMediaPlayer = null;

        /// <summary>
        /// A binder is created on each bind and disposed on unbind.
        /// </summary>
        protected PlayServiceBinder? mBinder = null;

        /// <summary>
        /// Cancels the polling loop started by Start. Term awaits mTask, so disposal waits for the
        /// loop to exit.
        /// </summary>
        private CancellationTokenSource? mToken = null;
        private Task? mTask = null;

        /// <summary>
        /// Deserialized from the START intent; its Count bounds the index wrap in Loop.
        /// </summary>
        protected IList<PlayData> mPlaylists;
        protected string mTitle;
        protected int mCurrentIndex = 0;    // playlistの再生インデックス(ページング情報)
        private bool mIsPlaying = false;    // 再生中フラグ（ページング中は再生をしない）

        /// <summary>
        /// Core.Initialize loads the native LibVLC library and must run before new LibVLC().
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
            Core.Initialize();
            this.mLibVLC = new LibVLC();
            this.mMediaPlayer = new MediaPlayer(this.mLibVLC)
            {
                EnableHardwareDecoding = true
            };
        }

        /// <summary>
        /// This is the shutdown path for both ACTION_PLAY_STOP and OnDestroy. As an async void
        /// method, it returns to its caller at the first await. The player is therefore disposed
        /// only after the loop task finishes, which can take up to a second.
        /// </summary>
        private async void Term()
        {
            this.mToken?.Cancel();
            if (this.mTask is not null)
            {
                await this.mTask;
            }
            // Stop must run while mMediaPlayer still exists, since it may call Stop on the player.
            Stop();

            if (this.mMediaPlayer is not null)
            {
                this.mMediaPlayer.Dispose();
                this.mMediaPlayer = null;
            }

            if (this.mLibVLC is not null)
            {
                this.mLibVLC.Dispose();
                this.mLibVLC = null;
            }

            // StopForegroundFlags.Remove exists from API 24, and the bool overload is used below
            // that. Both forms remove the ongoing notification.
            if ((int)Build.VERSION.SdkInt >= 24)
            {
                StopForeground(StopForegroundFlags.Remove);
            }
            else
            {
                StopForeground(true);
            }

            // StopSelf ends the started state; the service is destroyed once no client remains
            // bound.
            StopSelf();

            this.mIsPlaying = false;
        }


        /// <summary>
        /// Dispatches on the intent action, and START is ignored while a playlist is already
        /// playing. Returning NotSticky means the system does not restart the service after killing
        /// it.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent? intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            if (intent.Action == null)
            {
                ALog.Warning(@"Action is null.");
            }
            else if (intent.Action.Equals(ACTION_PLAY_START))
            {
                if (true == this.mIsPlaying)
                {
                    ALog.Warning(@"play service is already running.");
                }
                else
                {
                    this.mTitle = intent.GetStringExtra(@"title");
                    var info = intent.GetStringExtra(@"infomation") ?? "";
                    var time = intent.GetLongExtra(@"time", 0);
                    // Missing extras fall back to time 0, which starts at the beginning, and index
                    // 0, the first item.
                    this.mCurrentIndex = intent.GetIntExtra(@"currentIndex", 0);
                    this.mPlaylists = AJson.JsonDeserialize<List<PlayData>>(intent.GetStringExtra(@"playlist"));
                    if (this.mPlaylists != null && this.mPlaylists.Count > 0)
                    {
                        // The start time applies only to this first item; items reached later
                        // through Loop start at 0.
                        if (Play(this.mPlaylists[mCurrentIndex], time))
                        {
                            // Start via a Foreground Service.
                            StartForeground(NOTIFICATION_ID_PLAYER, CreateNotification(mTitle, this.mPlaylists[mCurrentIndex].Title));

                            // The polling loop starts only after playback and the foreground
                            // notification are in place.
                            Start();

                            this.mIsPlaying = true;
                        }
                    }
                    else
                    {
                        ALog.Error(@"not have playlist");
                    }
                }
            }
            else if (intent.Action.Equals(ACTION_PLAY_PLAY))
            {
                if (true == this.mIsPlaying)
                {
                    // Resumes after a pause; the PAUSE branch uses SetPause(true), which pauses
                    // without releasing the media.
                    this.mMediaPlayer.Play();
                }
                else
                {
                    ALog.Warning(@"play request is not started media player.");
                }
            }
            else if (intent.Action.Equals(ACTION_PLAY_PAUSE))
            {
                if (true == this.mIsPlaying)
                {
                    this.mMediaPlayer.SetPause(true);
                }
                else
                {
                    ALog.Warning(@"pause request is not started media player.");
                }
            }
            else if (intent.Action.Equals(ACTION_PLAY_NEXT))
            {
                if (true == this.mIsPlaying)
                {
                    // NEXT and PREV move between chapters of the current media, not between
                    // playlist items.
                    this.mMediaPlayer.NextChapter();
                }
                else
                {
                    ALog.Warning(@"next request is not started media player.");
                }
            }
            else if (intent.Action.Equals(ACTION_PLAY_PREV))
            {
                if (true == this.mIsPlaying)
                {
                    this.mMediaPlayer.PreviousChapter();
                }
                else
                {
                    ALog.Warning(@"previous request is not started media player.");
                }
            }
            else if (intent.Action.Equals(ACTION_PLAY_STOP))
            {
                // Term stops playback, removes the notification and stops the service itself.
                Term();
            }
            else
            {
                ALog.Warning("unknown intent action " + intent.Action);
            }
            return StartCommandResult.NotSticky;
        }

        // Handle incoming intents
        public override IBinder OnBind(Intent? intent)
        {
            // Each bind creates a new binder holding this service; PlayServiceConnection reads
            // index and time through it.
            this.mBinder = new PlayServiceBinder(this);
            return this.mBinder;
        }

        public override bool OnUnbind(Intent? intent)
        {
            if (this.mBinder != null)
            {
                this.mBinder.Dispose();
                this.mBinder = null;
            }

            // base.OnUnbind returns false, so a later bind goes through OnBind again and gets a
            // fresh binder.
            return base.OnUnbind(intent);
        }

        public override void OnDestroy()
        {
            Term();
            base.OnDestroy();
        }

        /// <summary>
        /// Foreground通知用作成
        /// </summary>
        private Notification CreateNotification(string title, string info)
        {
            Notification notification;

            if ((int)Build.VERSION.SdkInt >= 26)
            {
                // A client app must create its own channel, which is a
                // NotificationChannel instance, and pass it to the
                // NotificationManager.
                var notificationChan = new NotificationChannel(NOTIFICATION_CHANNEL_PLAYER, @"DMV Play service", NotificationImportance.Default);
                var nmgr = (NotificationManager)GetSystemService(NotificationService);
                nmgr.CreateNotificationChannel(notificationChan);
            }

            if ((int)Build.VERSION.SdkInt >= 26)
            {
                notification = new Notification.Builder(this, NOTIFICATION_CHANNEL_PLAYER)
                                               .SetContentTitle(title)
                                               .SetSmallIcon(Resource.Drawable.Icon)
                                               .SetOngoing(true)
                                               .AddAction(BuildServiceAction(ACTION_PLAY_PLAY, Android.Resource.Drawable.IcMediaPlay, @"PLAY"))
                                               .AddAction(BuildServiceAction(ACTION_PLAY_PAUSE, Android.Resource.Drawable.IcMediaPause, @"PAUSE"))
                                               .AddAction(BuildServiceAction(ACTION_PLAY_STOP, Android.Resource.Drawable.IcMenuDelete, @"STOP"))
                                               .Build();
            }
            else
            {
                notification = new NotificationCompat.Builder(this)
                                                     .SetSmallIcon(Resource.Drawable.Icon)
                                                     .SetContentTitle(title)
                                                     .SetAutoCancel(true)
                                                     .AddAction(BuildServiceActionV4(ACTION_PLAY_PLAY, Android.Resource.Drawable.IcMediaPlay, @"PLAY"))
                                                     .AddAction(BuildServiceActionV4(ACTION_PLAY_PAUSE, Android.Resource.Drawable.IcMediaPause, @"PAUSE"))
                                                     .AddAction(BuildServiceActionV4(ACTION_PLAY_STOP, Android.Resource.Drawable.IcMenuDelete, @"STOP"))
                                                     .Build();
            }
            return notification;
        }

        /// <summary>
        /// Each button is a service PendingIntent addressed to this class with its own action. All
        /// of them use request code 0, but the differing actions make the intents distinct, so
        /// under UpdateCurrent one button does not overwrite another.
        /// </summary>
        private Notification.Action BuildServiceAction(string action, int ic, string label)
        {
            var intent = new Intent(this, GetType());
            intent.SetAction(action);

            PendingIntent pendingIntent;
            if ((int)Build.VERSION.SdkInt >= 31)
            {
                // Starting from Android Build.VERSION_CODES.S, it is required to explicitly specify if the PendingIntent is mutable or immutable
                pendingIntent = PendingIntent.GetService(this, 0, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            }
            else
            {
                pendingIntent = PendingIntent.GetService(this, 0, intent, PendingIntentFlags.UpdateCurrent);
            }

            // Build the notification action.
            return new Notification.Action.Builder(ic, label, pendingIntent).Build();
        }

        /// <summary>
        /// Does the same as BuildServiceAction, but returns the compat action type required by
        /// NotificationCompat.Builder.
        /// </summary>
        private AndroidX.Core.App.NotificationCompat.Action BuildServiceActionV4(string action, int ic, string label)
        {
            var intent = new Intent(this, GetType());
            intent.SetAction(action);

            PendingIntent pendingIntent;
            if ((int)Build.VERSION.SdkInt >= 31)
            {
                // Starting from Android Build.VERSION_CODES.S, it is required to explicitly specify if the PendingIntent is mutable or immutable
                pendingIntent = PendingIntent.GetService(this, 0, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            }
            else
            {
                pendingIntent = PendingIntent.GetService(this, 0, intent, PendingIntentFlags.UpdateCurrent);
            }
            // Build the notification action.
            return new AndroidX.Core.App.NotificationCompat.Action.Builder(ic, label, pendingIntent).Build();
        }

        /// <summary>
        /// Builds a OneShot pending intent that opens MainActivity, with
        /// MainActivity.NOTIFICATION_ID as the request code.
        /// </summary>
        private PendingIntent BuildIntentToShowMainActivity()
        {
            var notificationIntent = new Intent(this, typeof(MainActivity));
            notificationIntent.SetFlags(ActivityFlags.FromBackground | ActivityFlags.LaunchedFromHistory);

            PendingIntent pendingIntent = null;
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                pendingIntent = PendingIntent.GetActivity(this, MainActivity.NOTIFICATION_ID, notificationIntent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            }
            else
            {
                pendingIntent = PendingIntent.GetActivity(this, MainActivity.NOTIFICATION_ID, notificationIntent, PendingIntentFlags.OneShot);
            }
            return pendingIntent;
        }

        /// <summary>
        /// 定期実行管理監視用タスク開始
        /// </summary>
        private void Start()
        {
            // A new token source is created per start, and the loop runs on the thread pool.
            this.mToken = new CancellationTokenSource();
            this.mTask = Task.Run(Loop, this.mToken.Token);
        }

        /// <summary>
        /// 定期実行処理
        /// </summary>
        public async Task Loop()
        {
            // Polls once a second. When the player has ended or stopped, the index advances and
            // wraps. For example, with 3 items, index 2 becomes 3, which is not below Count, so it
            // resets to 0 and the first item plays from the start. An Error state ends the loop
            // and leaves the player as it is.
            try
            {
                while (!this.mToken!.IsCancellationRequested)
                {
                    if (this.mMediaPlayer!.State == VLCState.Ended || this.mMediaPlayer!.State == VLCState.Stopped)
                    {
                        ALog.Info(@"foreground service player stopped. " + this.mCurrentIndex);
                        this.mCurrentIndex++;
                        if (this.mCurrentIndex >= this.mPlaylists!.Count)
                        {
                            this.mCurrentIndex = 0;
                        }
                        Play(this.mPlaylists[this.mCurrentIndex]);
                    }
                    else if (this.mMediaPlayer!.State == VLCState.Error)
                    {
                        break;
                    }
                    // The delay takes no token, so after cancellation the loop sees it only at the
                    // next check, up to a second later.
                    await Task.Delay(1000);
                }
            }
            catch (System.Exception ex)
            {
                ALog.Warning(@"PlayServiceLoop error. " + ex.Message);
            }
        }

        /// <summary>
        /// Replaces any current media, starts the new one and then seeks to time. Exceptions, for
        /// example from a Filename that is not an absolute URI, are logged, and the method returns
        /// true on that path as well.
        /// </summary>
        private bool Play(PlayData playData, long time = 0)
        {
            try
            {
                if (this.mMedia is not null)
                {
                    Stop();
                }
                this.mMedia = new Media(this.mLibVLC!, new System.Uri(playData.Filename));
                this.mMediaPlayer!.Play(this.mMedia);
                // time is in milliseconds, the same unit GetTime returns, so a position read from
                // the player resumes at the same point.
                this.mMediaPlayer!.Time = time;
                ALog.Info(@"foreground service play start. " + this.mCurrentIndex + @", time = " + time);
            }
            catch (System.Exception ex)
            {
                ALog.Warning(@"foreground service play error. " + ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Disposes the media, and stops the player only when it is in the Playing state; a paused
        /// player is left as it is here.
        /// </summary>
        private void Stop()
        {
            if (this.mMedia is not null)
            {
                ALog.Info(@"foreground service player stop. " + this.mCurrentIndex);
                this.mMedia.Dispose();
                this.mMedia = null;
            }
            if (this.mMediaPlayer is not null && this.mMediaPlayer.State == VLCState.Playing)
            {
                this.mMediaPlayer.Stop();
            }
        }

        /// <summary>
        /// MainActivity reads this through the binder when it returns to the foreground.
        /// </summary>
        public int GetCurrentIndex()
        {
            return this.mCurrentIndex;
        }

        /// <summary>
        /// Returns the player position in milliseconds, or 0 once Term has disposed the player.
        /// </summary>
        public long GetTime()
        {
            if (this.mMediaPlayer is not null)
            {
                return this.mMediaPlayer.Time;
            }
            else
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// The binder handed to bound clients. It keeps a reference to the service so that a client in
    /// the same process can call into it directly.
    /// </summary>
    public class PlayServiceBinder : Binder
    {
        public PlayService? Service { get; private set; }
        public PlayServiceBinder(PlayService service)
        {
            this.Service = service;
        }

        /// <summary>
        /// Returns null only when Service is null; otherwise it forwards the call to the service.
        /// </summary>
        public int? GetCurrentIndex()
        {
            return this.Service?.GetCurrentIndex();
        }

        public long? GetTime()
        {
            return this.Service?.GetTime();
        }
    }


    /// <summary>
    /// Connection to the play service.
    /// </summary>
    public class PlayServiceConnection : Java.Lang.Object, IServiceConnection
    {
        MainActivity? mMainActivity = null;
        /// <summary>
        /// True from an OnServiceConnected that delivered a PlayServiceBinder until
        /// OnServiceDisconnected.
        /// </summary>
        public bool IsConnected { get; private set; }
        public PlayServiceBinder? Binder { get; private set; }

        public PlayServiceConnection(MainActivity activity)
        {
            this.mMainActivity = activity;
        }

        public void OnServiceConnected(ComponentName? name, IBinder? service)
        {
            // The as cast yields null when the binder is not a PlayServiceBinder, and IsConnected
            // then stays false.
            this.Binder = service as PlayServiceBinder;
            this.IsConnected = this.Binder != null;
            var c = @"onServiceConnected - ";
            ALog.Debug("OnServiceConnected " + name.ClassName);
            if (this.IsConnected)
            {
                c = c + @" bound to service " + name!.ClassName;
            }
            else
            {
                c = c + @" not bound to service " + name!.ClassName;
            }
            ALog.Info(c);
        }

        public void OnServiceDisconnected(ComponentName? name)
        {
            ALog.Debug("OnServiceDisconnected " + name.ClassName);
            // The last index and time are cached from the binder before it is dropped, so
            // GetCurrentIndex and GetTime still answer after the disconnect.
            this.mCurrentIndex = Binder?.GetCurrentIndex();
            this.mTime = Binder?.GetTime();
            this.IsConnected = false;
            this.Binder = null;
        }

        /// <summary>
        /// Values cached at disconnect; both are null until a disconnect has happened.
        /// </summary>
        private int? mCurrentIndex = null;
        private long? mTime = null;

        /// <summary>
        /// Returns the live value while connected and the cached value otherwise, for example null
        /// if the service never connected.
        /// </summary>
        public int? GetCurrentIndex()
        {
            if (this.IsConnected)
            {
                return Binder?.GetCurrentIndex();
            }
            else
            {
                return this.mCurrentIndex;
            }
        }

        public long? GetTime()
        {
            if (this.IsConnected)
            {
                return Binder?.GetTime();
            }
            else
            {
                return this.mTime;
            }
        }
    }

}
