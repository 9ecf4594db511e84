using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LibVLCSharp.Forms.Shared;
using LibVLCSharp.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PelriMex.data;
using PelriMex.util;

namespace PelriMex.page
{
    /// <summary>
    /// 動画・音楽プレイヤー（LibVLC）
    /// Plays Playlist from CurrentIndex; at the end of an item it moves on to the next one and
    /// wraps back to the first, as PlayService does in the background. While the app sleeps the
    /// page lets go of its media but keeps IsPlaying, so MainActivity hands the playlist, index
    /// and Time to PlayService, and on resume it plays on from the index and time written back.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlayMoviePage : APlayPage
    {
        // vlibプレーヤー
        protected LibVLC mLibVLC;
        protected MediaPlayer mMediaPlayer;
        protected Media mMedia;

        public PlayMoviePage(List<PlayData> playlist, string title)
        {
            InitializeComponent();

            Playlist = playlist;
            // The title also names the background playback notification; a single content has none.
            Title = title ?? playlist.FirstOrDefault()?.Title;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Playlist.Count == 0)
            {
                await PopupControl.WarningAlert("再生エラー", "再生できるコンテンツが見つかりません。");
                App.Self.BackPage();
                return;
            }

            MessagingCenter.Subscribe<LifecycleMessage>(this, "OnSleep", _ => OnSleep());
            // Posted, so it runs after MainActivity.OnResume has written back CurrentIndex and Time.
            MessagingCenter.Subscribe<LifecycleMessage>(this, "OnResume", _ => Device.BeginInvokeOnMainThread(OnResume));

            if (mMediaPlayer == null)
            {
                Core.Initialize();
                mLibVLC = new LibVLC();
                mMediaPlayer = new MediaPlayer(mLibVLC)
                {
                    EnableHardwareDecoding = true
                };
                mMediaPlayer.TimeChanged += OnTimeChanged;
                mMediaPlayer.LengthChanged += OnLengthChanged;
                mMediaPlayer.EndReached += OnEndReached;
                mMediaPlayer.EncounteredError += OnEncounteredError;
                mVideoView.MediaPlayer = mMediaPlayer;
            }

            Play(Time);
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<LifecycleMessage>(this, "OnSleep");
            MessagingCenter.Unsubscribe<LifecycleMessage>(this, "OnResume");

            if (mMediaPlayer != null)
            {
                Stop();
                mVideoView.MediaPlayer = null;
                mMediaPlayer.Dispose();
                mMediaPlayer = null;
                mLibVLC.Dispose();
                mLibVLC = null;
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// With no time, paused media plays on; otherwise the current item starts at time (ms), or
        /// at Time when none is given.
        /// </summary>
        public override void Play(long? time = null)
        {
            if (mMediaPlayer == null)
            {
                return;
            }
            if (time == null && mMedia != null && mMediaPlayer.State == VLCState.Paused)
            {
                mMediaPlayer.SetPause(false);
            }
            else
            {
                if (CurrentIndex < 0 || CurrentIndex >= Playlist.Count)
                {
                    CurrentIndex = 0;
                }
                long start = time ?? Time;
                ReleaseMedia();
                // The start position is a media option: a Time set right after Play is lost while
                // the media is still opening.
                var options = start > 0
                    ? new[] { ":start-time=" + (start / 1000.0).ToString(CultureInfo.InvariantCulture) }
                    : new string[0];
                mMedia = new Media(mLibVLC, new Uri(GetPlayData().Filename), options);
                Time = start;
                Duration = 0;
                mMediaPlayer.Play(mMedia);
                ALog.Info("play start. " + CurrentIndex + ", time = " + start);
            }
            IsPlaying = true;
            UpdateView();
        }

        public override void Pause()
        {
            if (mMedia != null)
            {
                mMediaPlayer.SetPause(true);
            }
            IsPlaying = false;
            UpdateView();
        }

        public override void Stop()
        {
            ReleaseMedia();
            IsPlaying = false;
            Time = 0;
            UpdateView();
        }

        public override void PreviousTrack()
        {
            if (mMediaPlayer == null)
            {
                return;
            }
            CurrentIndex = (CurrentIndex - 1 + Playlist.Count) % Playlist.Count;
            Play(0);
        }

        public override void NextTrack()
        {
            if (mMediaPlayer == null)
            {
                return;
            }
            // After the last item comes the first, as in PlayService.
            CurrentIndex = (CurrentIndex + 1) % Playlist.Count;
            Play(0);
        }

        private void ReleaseMedia()
        {
            if (mMedia == null)
            {
                return;
            }
            var media = mMedia;
            mMedia = null;
            mMediaPlayer.Stop();
            media.Dispose();
        }

        /// <summary>
        /// The app goes to the background: the media is let go, Time and IsPlaying stay for
        /// MainActivity, which starts PlayService from them.
        /// </summary>
        private void OnSleep()
        {
            if (IsPlaying)
            {
                ReleaseMedia();
            }
        }

        private void OnResume()
        {
            if (IsPlaying)
            {
                Play(Time);
            }
        }

        //--------------------------------------------
        // LibVLC events come on LibVLC's own threads: the page and the player are only touched on
        // the main thread.
        //--------------------------------------------
        private void OnTimeChanged(object sender, MediaPlayerTimeChangedEventArgs e)
        {
            if (mMedia != null)
            {
                Time = e.Time;
                Device.BeginInvokeOnMainThread(UpdatePosition);
            }
        }

        private void OnLengthChanged(object sender, MediaPlayerLengthChangedEventArgs e)
        {
            Duration = e.Length;
            Device.BeginInvokeOnMainThread(UpdatePosition);
        }

        private void OnEndReached(object sender, EventArgs e)
        {
            var media = mMedia;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (media != null && media == mMedia)
                {
                    NextTrack();
                }
            });
        }

        private void OnEncounteredError(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                IsPlaying = false;
                UpdateView();
                await PopupControl.WarningAlert("再生エラー", GetPlayData()?.Title + "の再生に失敗しました。");
            });
        }

        private void UpdateView()
        {
            mLabelTitle.Text = GetPlayData()?.Title;
            mButtonPlay.Text = IsPlaying ? "\U000F03E4一時停止" : "\U000F040A再生";
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            string text = (CurrentIndex + 1) + "/" + Playlist.Count + "  " + FormatTime(Time) + " / " + FormatTime(Duration);
            // Set only when the shown second changes.
            if (mLabelPosition.Text != text)
            {
                mLabelPosition.Text = text;
            }
        }

        private static string FormatTime(long ms)
        {
            var ts = TimeSpan.FromMilliseconds(Math.Max(0, ms));
            return (int)ts.TotalMinutes + ":" + ts.Seconds.ToString("00");
        }

        void OnClickPlay(object sender, EventArgs e)
        {
            if (IsPlaying)
            {
                Pause();
            }
            else
            {
                Play();
            }
        }

        void OnClickPrevious(object sender, EventArgs e)
        {
            PreviousTrack();
        }

        void OnClickNext(object sender, EventArgs e)
        {
            NextTrack();
        }
    }
}
