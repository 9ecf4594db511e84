/*
 * Covers how the app starts. Boot launches it and Register completes a first start. StopServer and
 * StartServer take the server away and back with its state, which reaches the offline branches.
 * Each test checks the screen and State.Devices, whose count shows whether a registration reached
 * the server.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PelriMex.Tests
{
    /// <summary>JOBS 1, 2, 19: first start, returning start (and App.Auth's branches), terms/help/about.</summary>
    public class StartTests : AppTest
    {
        [Fact]
        public void FirstStartRegistersAndShowsHomeWithMenu()
        {
            Boot();
            See("== 利用規約");
            Tap("[同意する]");
            See("== ≡ DMVホーム");
            Phone.Command("menu");
            var menu = See("-- menu --");
            // Every menu entry must be present.
            foreach (var entry in new[] { "DMVホーム", "お知らせ", "ショップ", "URL読込", "訪問履歴", "プレイリスト", "パッケージ削除・並び替え", "お問い合わせ", "利用規約", "お引越し", "引継ぎ", "設定", "ヘルプ", "ABOUT" })
                Assert.Contains(entry, menu);
            Assert.Single(State.Devices);
        }

        [Fact]
        public void RefusingTheTermsAsksWhetherToQuitAndQuits()
        {
            Boot();
            Tap("[同意しない]");
            See("アプリを終了しますか？");
            Tap("OK");
            Phone.WaitFor("(the app has closed its last activity)");
            // Refusing the terms registers no device.
            Assert.Empty(State.Devices);
        }

        [Fact]
        public void ReturningStartSignsInStraightToHome()
        {
            Register();
            Boot();
            See("== ≡ DMVホーム");
            Assert.DoesNotContain("利用規約", Phone.Console);
            Assert.Single(State.Devices);
        }

        [Fact]
        public void ChangedTermsAreShownAgainBeforeSignIn()
        {
            Register();
            // A different terms URL means the terms the device accepted have changed, so they are
            // shown again before sign-in.
            State.TermsUrl = "terms-dmv-v3.html";
            Boot();
            See("利用規約が更新されました");
            Tap("OK");
            See("== 利用規約");
            Tap("[同意する]");
            See("== ≡ DMVホーム");
            Assert.Single(State.Devices);
        }

        [Fact]
        public void UnreachableServerRunsOfflineUntilSignedInAgain()
        {
            Register();
            // StopServer returns the server state, and passing it to StartServer keeps the device
            // known.
            var state = StopServer();
            Boot();
            See("オフラインで動作します");
            Tap("OK");
            See("== ≡ DMVホーム");
            StartServer(state);
            // This toolbar icon appears while running offline and offers re-authentication;
            // cancelling leaves it in place.
            Tap("toolbar: {F015B}");
            See("再認証しますか？");
            Tap("キャンセル");
            Tap("toolbar: {F015B}");
            See("再認証しますか？");
            Tap("OK");
            Phone.WaitFor("再認証に成功しました。");
            // After re-authentication the icon is gone and the success message appears exactly
            // once.
            Assert.DoesNotContain("{F015B}", See("== ≡ DMVホーム"));
            Assert.Single(Regex.Matches(Phone.Console, "再認証に成功しました"));
            RegisterUrl("https://app.player.example/dp/MOVIE001");
            See("DMV Sample Movie |");
        }

        [Fact]
        public void UnknownDeviceIsOfferedANewRegistration()
        {
            Register();
            // Clearing the server's devices makes the app's saved device unknown to it.
            State.Devices.Clear();
            Boot();
            See("新規登録を行いますか？");
            Tap("新規登録");
            See("== 利用規約");
            Tap("[同意する]");
            See("== ≡ DMVホーム");
            Assert.Single(State.Devices);
        }

        [Fact]
        public void FailedRegistrationShowsTheErrorPageWhoseBackQuits()
        {
            Boot();
            // Waits for the terms page to load before stopping the server, so that only the
            // registration fails.
            See("(loaded)");
            StopServer();
            Tap("[同意する]");
            See("新規登録エラー");
            Phone.Command("back");
            See("アプリを終了しますか？");
            Tap("OK");
            Phone.WaitFor("(the app has closed its last activity)");
        }

        [Fact]
        public void OfflineStartWithoutASavedPackageListShowsAnEmptyHome()
        {
            Register();
            See("読込済みのパッケージはありません。"); // home has loaded and saved the list
            StopServer();
            // Deletes the saved package list, so the offline start has nothing to show.
            File.Delete(Directory.GetFiles(Phone.DataDir, "packages.xml", SearchOption.AllDirectories).Single());
            Boot();
            See("オフラインで動作します");
            Tap("OK");
            See("読込済みのパッケージはありません。");
        }

        [Fact]
        public void TermsHelpAndAboutOpenFromTheMenu()
        {
            Register();
            Menu("利用規約");
            See("web: " + BaseUrl + "terms (loaded");
            Menu("ヘルプ");
            See("web: " + BaseUrl + "help-dmv.html (loaded");
            Menu("ABOUT");
            var about = See("== ≡ About");
            Assert.Contains("1.0[1]", about);
            Assert.Contains("Android", about);
            // The about page shows the registered device's uuid.
            Assert.Contains(State.Devices.Values.Single().uuid, about);
        }
    }
}
