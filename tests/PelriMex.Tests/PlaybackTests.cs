/*
 * Drives the app's player and PlayService on the emulated phone by tapping screen text, then
 * checks the screen, the console and the server state. The first three tests go through pages: the
 * player, the playlist editor, and home handing playback to the service. The last three talk to
 * PlayService directly. Send delivers an intent action as a notification button would, and Start
 * writes a tone file and sends START with two items. Bind opens a connection whose GetTime and
 * GetCurrentIndex are then polled with Until. Shows and Position parse the player's "index/count
 * time / length" line, so every timing check depends on that format.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Content;
using PelriMex.data;
using PelriMex.Droid;
using PelriMex.page;
using PelriMex.util;
using Xunit;

namespace PelriMex.Tests
{
    /// <summary>JOBS 5, 10, 11: the player page, playlists, background playback in PlayService (and the service's rules).</summary>
    public class PlaybackTests : AppTest
    {
        /// <summary>
        /// Package URL the playback tests register; they expect its package to list a movie item
        /// first and an audio item second.
        /// </summary>
        const string Movie = "https://app.player.example/dp/MOVIE001";
        /// <summary>
        /// The package's play button as it appears on a home row, which is why taps prefix it with
        /// ". ".
        /// </summary>
        const string PlayButton = "[{F040A}]";

        [Fact]
        public void DownloadedMovieAndStreamedAudioPlayToTheirEndsWithPauseNextAndPrevious()
        {
            Register();
            RegisterUrl(Movie);
            Tap(". DMV Sample Movie");
            Tap(". Movie |");
            Tap("ダウンロード]");
            See("コンテンツファイルのダウンロードに成功しました。");
            Tap("OK");
            // After a successful download the button turns into a play button; back returns to
            // home, where the package row's play button is.
            See("{F040A}再生]");
            Phone.Command("back");
            Tap(". " + PlayButton); // the package's play button: its movie (now a file) and its audio (streamed)
            See("== DMV Sample Movie");
            // Reads the playlist on the phone's thread through Phone.Run; the cast relies on the
            // player page being current, which the See just before guarantees.
            var files = Phone.Run(() => ((PlayMoviePage)App.Self.CurrentPage).GetPlaylistStrings());
            // The downloaded movie plays from a file under the data directory, while the audio,
            // not downloaded, plays from a streaming URL.
            Assert.StartsWith(Phone.DataDir, files[0]);
            Assert.StartsWith(BaseUrl + "api/streaming3?", files[1]);
            Shows("Movie", "1/2  0:02");
            Shows("Audio", "2/2  0:02"); // the movie reached its end; the audio streams
            // "0:0" matches any time below ten seconds, so this waits for the player to come back
            // to item 1 after the audio ends.
            Shows("Movie", "1/2  0:0");  // and the audio reached its end too
            Tap("一時停止]");
            See("{F040A}再生]");
            // The first sleep lets the pause take hold; the position must then stay the same
            // across a further 1.5 s.
            Thread.Sleep(300);
            string held = Position();
            Thread.Sleep(1500);
            Assert.Equal(held, Position());
            // Next and previous each reach the other item, and 0:01 shows it has started playing.
            Tap("次へ]");
            Shows("Audio", "2/2  0:01");
            Tap("前へ]");
            Shows("Movie", "1/2  0:01");
        }

        [Fact]
        public void PlaylistIsCreatedFilledRenamedReorderedPlayedFromItsSecondItemAndDeleted()
        {
            Register();
            RegisterUrl(Movie);
            See("DMV Sample Movie |"); // home has loaded it
            Menu("プレイリスト");
            See("プレイリストはありません。");
            Tap("{F0412}追加]");
            See("== < プレイリスト詳細");
            Tap("entry:", "お気に入り");
            // Each pass opens the content list, picks one item and returns to the details page, so
            // the playlist starts as movie, audio.
            foreach (var content in new[] { "Movie |", "Audio |" })
            {
                Tap("{F0415}追加]");
                See("== < コンテンツ一覧");
                Tap(". " + content);
                See("== < プレイリスト詳細");
            }
            Tap(". [{F072E}]"); // the first row (the movie) goes down
            Tap(". Movie |");   // and is picked, now second
            Tap("再生開始]");
            See("== お気に入り");
            // "2/2" shows that playback starts from the picked row, not from the top.
            Shows("Movie", "2/2  0:01");
            var playlist = State.Devices.Values.Single().playlists.Single();
            Assert.Equal("お気に入り", playlist.name);
            // The server stores the playlist's content ids in the reordered sequence.
            Assert.Equal(new[] { "c-audio", "c-movie" }, playlist.contents);
            Phone.Command("back");
            See("== < プレイリスト詳細");
            Phone.Command("back");
            Tap(". お気に入り");
            Tap("{F01B4}削除]");
            Phone.WaitFor("プレイリストを削除しました。");
            See("プレイリストはありません。");
            Assert.Empty(State.Devices.Values.Single().playlists);
        }

        [Fact]
        public void HomeHandsPlaybackToPlayServiceAndOpenTakesBackItsIndexAndTime()
        {
            Register();
            RegisterUrl(Movie);
            Tap(". " + PlayButton);
            See("1/2  0:01");
            Phone.Command("home");
            // Sent to the background, the app hands playback to the service, which posts a
            // foreground notification with PLAY, PAUSE and STOP buttons.
            Phone.WaitFor("notification #10400 (foreground PlayService): DMV Sample Movie  [1 PLAY]  [2 PAUSE]  [3 STOP]");
            Phone.WaitFor("foreground service play start. 1"); // the service went on to the audio
            Thread.Sleep(1500);
            Phone.Command("notify 2");                         // PAUSE
            // If PAUSE had not held, the audio would have finished during this wait, and the index
            // or time read back would differ.
            Thread.Sleep(5000);                                // longer than the rest of the audio
            Phone.Command("open");
            // On open the player takes back the service's index and time: audio, item 2 of 2, at
            // 0:01 or 0:02.
            Assert.Matches(@"\n\d+\. Audio\n\d+\. 2/2  0:0[12] / ", See("== DMV Sample Movie"));
            Phone.WaitFor("notification #10400 removed");
            Shows("Audio", "2/2  0:03");
        }

        [Fact]
        public void PlayServiceIgnoresPlayPauseAndNextBeforeStart()
        {
            Register();
            // Before any START, these actions must leave the time at zero or below and post no
            // notification.
            Send(PlayService.ACTION_PLAY_PLAY);
            Send(PlayService.ACTION_PLAY_PAUSE);
            Send(PlayService.ACTION_PLAY_NEXT);
            var service = Bind();
            Thread.Sleep(500);
            Assert.True(Phone.Run(() => service.GetTime()) <= 0);
            Assert.DoesNotContain("notification #10400", Phone.Console);
            Start(0, 0);
            Phone.WaitFor("notification #10400 (foreground PlayService)");
            // Time above 1000 ms means START began playback and the earlier actions left the
            // service in a usable state.
            Until(() => Phone.Run(() => service.GetTime()) > 1000);
            Assert.DoesNotContain("FATAL", Phone.Console);
        }

        [Fact]
        public void PlayServicePausesOnEveryPauseAndPlaysOnPlay()
        {
            Register();
            var service = Bind();
            Start(0, 0);
            Until(() => Phone.Run(() => service.GetTime()) > 500);
            Send(PlayService.ACTION_PLAY_PAUSE);
            // PAUSE does not toggle: a second one keeps playback paused instead of resuming it.
            Send(PlayService.ACTION_PLAY_PAUSE); // a second PAUSE leaves it paused
            Thread.Sleep(500);
            // GetTime returns a nullable value, read once playback has stopped, then compared
            // after 1.5 s to prove it holds.
            long held = Phone.Run(() => service.GetTime()).Value;
            Thread.Sleep(1500);
            Assert.Equal(held, Phone.Run(() => service.GetTime()));
            Send(PlayService.ACTION_PLAY_PLAY);
            Until(() => Phone.Run(() => service.GetTime()) > held + 500);
        }

        [Fact]
        public void PlayServiceGoesFromTheLastItemBackToTheFirst()
        {
            Register();
            var service = Bind();
            // Starts at the second item, 4000 ms in; once that item ends, playback wraps to index
            // 0 and the time grows again.
            Start(1, 4000);
            Assert.Equal(1, Phone.Run(() => service.GetCurrentIndex()));
            Until(() => Phone.Run(() => service.GetCurrentIndex()) == 0);
            Until(() => Phone.Run(() => service.GetTime()) > 500);
        }

        /// <summary>Waits until the player shows the item's title over its position ("index/count  time").</summary>
        void Shows(string title, string position) =>
            Until(() => Regex.IsMatch(Phone.Screen, @"\n\d+\. " + Regex.Escape(title) + @"\n\d+\. " + Regex.Escape(position)), 20000);

        /// <summary>The player's position line: "index/count  time / length".</summary>
        string Position() => Regex.Match(Phone.Screen, @"\d+/\d+  \d+:\d\d / \d+:\d\d").Value;

        /// <summary>An intent with an action to PlayService, as a notification button sends it.</summary>
        void Send(string action, Action<Intent> extras = null) => Phone.Run(() =>
        {
            // The intent is built and sent on the phone's thread; extras, when given, are added
            // before StartService.
            var intent = new Intent(MainActivity.Self, typeof(PlayService)).SetAction(action);
            extras?.Invoke(intent);
            MainActivity.Self.StartService(intent);
        });

        /// <summary>START as MainActivity sends it, with two items of the served tone saved as files.</summary>
        void Start(int index, long time)
        {
            // Both playlist items point to the same tone file, so their lengths are equal.
            var tone = Path.Combine(Phone.DataDir, "tone.wav");
            File.WriteAllBytes(tone, global::Server.Media.Tone);
            var playlist = new[] { "One", "Two" }.Select(t => new PlayData { Filename = tone, Title = t }).ToList();
            // Extras match the keys the service reads: title, currentIndex, time, and the playlist
            // as JSON.
            Send(PlayService.ACTION_PLAY_START, i => i
                .PutExtra("title", "test")
                .PutExtra("currentIndex", index)
                .PutExtra("time", time)
                .PutExtra("playlist", AJson.JsonSerialize(playlist)));
        }

        /// <summary>A connection to PlayService as MainActivity makes it, to read its index and time.</summary>
        PlayServiceConnection Bind()
        {
            var connection = Phone.Run(() => new PlayServiceConnection(MainActivity.Self));
            // AutoCreate creates the service if it is not running, so reads work even before
            // START; Until then waits for the connection.
            Phone.Run(() => MainActivity.Self.BindService(new Intent(MainActivity.Self, typeof(PlayService)), connection, Android.Content.Bind.AutoCreate));
            Until(() => connection.IsConnected);
            return connection;
        }
    }
}
