using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xunit;
using ZXing;

namespace PelriMex.Tests
{
    /// <summary>JOBS 3, 4, 6, 7, 8, 9: home, a content's page, registration by QR code, URL and link, history, removal.</summary>
    public class HomeTests : AppTest
    {
        /// <summary>
        /// Registration URLs the backend resolves to the "DMV Sample Movie" and "DMV Sample Photo"
        /// packages, as later screens show.
        /// </summary>
        const string MovieUrl = "https://app.player.example/dp/MOVIE001", PhotoUrl = "https://app.player.example/dp/PHOTO001";

        /// <summary>Opens a content of a registered package from home.</summary>
        void OpenContent(string package, string content)
        {
            // Tapping the package row expands it to show its contents.
            Tap(package);
            // The leading ". " and trailing " |" match only a content row, such as "3. Movie |",
            // and not the package title that contains the same word.
            Tap(". " + content + " |");
            // The banner image marks the content page as loaded.
            See("(image banner1.jpg)");
        }

        /// <summary>How many copyright notes the open content's meta view shows.</summary>
        int Copyrights() => Phone.Run(() => ((ContentView)PelriMex.App.Self.CurrentPage.FindByName<StackLayout>("mStackLayoutMeta").Children.Single())
            .FindByName<StackLayout>("mStackLayoutCopyright").Children.Count);

        [Fact]
        public void HomeListsRegisteredPackagesAndOpensAContentWithItsMeta()
        {
            Register();
            See("読込済みのパッケージはありません。");
            RegisterUrl(MovieUrl);
            RegisterUrl(PhotoUrl);
            Tap("DMV Sample Photo");
            See(". Photo |");
            Tap("DMV Sample Movie");
            // Opening Movie must also collapse Photo.
            Until(() => Phone.Screen.Contains(". Movie |") && !Phone.Screen.Contains(". Photo |")); // one package open at a time
            Tap(". Movie |");
            // See returns the whole screen, which the next assertion checks.
            var page = See("ストリーミング再生]");
            Assert.Contains("Sample Movie", page);
            See("(image banner1.jpg)");
            Assert.Equal(1, Copyrights());
            Tap("(image banner1.jpg)");
            See("外部サイト");
        }

        [Fact]
        public void MovieDownloadsPlaysSharesAndIsDeleted()
        {
            Register();
            RegisterUrl(MovieUrl);
            OpenContent("DMV Sample Movie", "Movie");
            Tap("ダウンロード]");
            See("ダウンロードに成功しました");
            // The download menu was shown as a popup earlier, and by now it is left only in the
            // console.
            Assert.Contains("-- popup --\n1. ダウンロード", Phone.Console);
            Tap("OK");
            See("再生ボタンからコンテンツをご覧ください。");
            // Single requires exactly one downloaded copy anywhere under the device's data folder.
            var file = Directory.GetFiles(Phone.DataDir, "f-movie.wav", SearchOption.AllDirectories).Single();
            // The file on disk must be as long as the size the seed lists for the first file.
            Assert.Equal(State.Seed.packages.First().contents.First().files.First().size, (ulong)new FileInfo(file).Length);
            Tap("{F0497}");
            Phone.WaitFor("share: Movieをシェア - f-movie.wav");
            Tap("再生]");
            See("== Movie");
            // The position has reached one second, so playback is running.
            See("0:01 /");
            // The download must survive a restart of the device.
            Boot();
            OpenContent("DMV Sample Movie", "Movie");
            See("再生ボタンからコンテンツをご覧ください。");
            Tap("{F01B4}");
            Tap("OK");
            Assert.DoesNotContain("再生ボタンから", See("ダウンロード]"));
            // Deleting removes the file itself, and sharing then asks for a download first.
            Assert.False(File.Exists(file));
            Tap("{F0497}");
            See("シェアするためにはダウンロードが必要です。");
        }

        [Fact]
        public void ContentListedWithoutItsFilesOpensAndSaysItHasNone()
        {
            Register();
            // The audio content's files are dropped on the server before the package is loaded, so
            // the app sees the content without files.
            State.Seed.packages.Single(p => p.uuid == "p-movie").contents.Single(c => c.uuid == "c-audio").files = null;
            RegisterUrl(MovieUrl);
            Tap("DMV Sample Movie");
            Tap(". Audio |");
            See("Sample Audio");
            Tap("ダウンロード]");
            See("コンテンツファイルが見つかりません。");
        }

        [Fact]
        public void ImageContentOpensInTheImagePage()
        {
            Register();
            RegisterUrl(PhotoUrl);
            OpenContent("DMV Sample Photo", "Photo");
            Assert.Equal(1, Copyrights());
            var file = State.Seed.packages.Single(p => p.uuid == "p-image").contents.Single().files.Single();
            file.uuid = "f-gone";                       // the server no longer has the file: it answers with its message
            Tap("ダウンロード]");
            See("ファイルが見つかりません。");
            Tap("OK");
            // With the uuid restored, the same download succeeds.
            file.uuid = "f-image";
            Tap("ダウンロード]");
            See("ダウンロードに成功しました");
            Tap("OK");
            Tap("再生]");
            See("== (PlayImagePage)");
        }

        /// <summary>Writes what a camera sees: a QR code of text (or a blank wall) as a PGM frame.</summary>
        string Frame(string text)
        {
            // Pixel data is four bytes per pixel. A null text still encodes "-", only so that the
            // blank frame has the same 120×120 size.
            var px = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = { Width = 120, Height = 120, Margin = 2 } }.Write(text ?? "-");
            var path = Path.Combine(Phone.DataDir, "frame.pgm");
            using var f = File.Create(path);
            // The binary PGM (P5) header gives width, height and a maximum grey of 255, and the
            // raw bytes follow.
            f.Write(System.Text.Encoding.ASCII.GetBytes("P5\n" + px.Width + " " + px.Height + "\n255\n"));
            // The first byte of each four-byte pixel serves as its grey value, since the code is
            // pure black and white; a null text turns every pixel white.
            for (int i = 0; i < px.Pixels.Length; i += 4) f.WriteByte(text == null ? (byte)255 : px.Pixels[i]);
            return path;
        }

        [Fact]
        public void ScanningAQrCodeRegistersItsPackage()
        {
            Register();
            Tap("toolbar: QRコード読込");
            See("camera: scanning");
            Phone.Command("scan " + Frame(null));
            // A frame without a code changes nothing, so the camera keeps scanning.
            Assert.Contains("camera: scanning", Phone.Screen);
            Phone.Command("scan " + Frame(PhotoUrl));
            See("登録に成功しました。");
            Tap("OK");
            See("DMV Sample Photo");
            Tap("toolbar: QRコード読込");
            See("camera: scanning");
            System.Threading.Thread.Sleep(500); // the reader takes codes again once its last one is handled
            Phone.Command("scan " + Frame("https://app.player.example/dp/UNKNOWN"));
            See("QRコード登録に失敗しました。");
        }

        [Fact]
        public void LinksRegisterWhileRunningAndWhenTheyStartTheApp()
        {
            Register();
            // A link opens a new MainActivity with its own App; the one behind still takes the link
            // until it goes to sleep, so both may say so.
            Phone.Command("link " + PhotoUrl);
            See("登録に成功しました");
            // Waits up to 20 s for the photo row, answering every success alert on the way, since
            // both Apps may raise one.
            for (var until = System.DateTime.UtcNow.AddSeconds(20); !Phone.Screen.Contains("DMV Sample Photo |"); System.Threading.Thread.Sleep(50))
            {
                Assert.True(System.DateTime.UtcNow < until, Phone.Screen);
                if (Phone.Screen.Contains("-- alert: 登録成功")) Tap("OK");
            }
            // A fresh device b is started by the movie link, so it must first agree to the terms
            // before the registration goes through.
            Boot("b", MovieUrl);
            Tap("[同意する]");
            See("登録に成功しました");
            Tap("OK");
            See("DMV Sample Movie |");
            // Splitting on the marker gives one more part than there are markers. After Skip(1), a
            // single part left means device b logged exactly one success.
            Assert.Single(Phone.Console.Split("登録成功::").Skip(1));
            // Each of the two server users owns exactly one package.
            Assert.Equal(new[] { 1, 1 }, State.Devices.Values.Select(u => u.packages.Count));
        }

        [Fact]
        public void AResetLinkToThisServerStartsAgainFromTheTerms()
        {
            Register();
            // The reset link carries the server's base URL as its query, and the prompt quotes it
            // back.
            Phone.Command("link valdevel://reset?" + BaseUrl);
            See("アプリを+「" + BaseUrl + " 」にリセットしますか？");
            Tap("OK");
            See("== 利用規約");
        }

        [Fact]
        public void ASoundPlayedSoonAfterAnotherIsKeptItsOwnThreeSeconds()
        {
            Register();
            // The sound is started inside Phone.Run through the IAudio service.
            void Play() => Phone.Run(() => DependencyService.Get<PelriMex.native.IAudio>().Play("readQR.mp3"));
            Play();
            System.Threading.Thread.Sleep(1500);          // the first sound has ended and is kept for 3 s
            var started = System.DateTime.UtcNow;
            Play();
            Phone.WaitFor("audio: stopped readQR.mp3");
            // The second sound must outlast three seconds from its start, so the first sound's
            // delayed release did not cut it off.
            Assert.True(System.DateTime.UtcNow - started > System.TimeSpan.FromSeconds(3), "the second sound was stopped by the first's release");
        }

        [Fact]
        public void UnknownUrlGivesTheCodesOwnWarning()
        {
            Register();
            Menu("URL読込");
            // An empty entry is refused before any request is made.
            Tap("[読込]");
            See("URLが入力されていません。");
            Tap("OK");
            Tap("entry:", "https://app.player.example/dp/NOSUCH");
            Tap("[読込]");
            See("URL読込に失敗しました。");
        }

        [Fact]
        public void HistoryListsRegistrationsAndShowsOneOnHome()
        {
            Register();
            RegisterUrl(MovieUrl);
            RegisterUrl(PhotoUrl);
            Menu("訪問履歴");
            // A history entry returns home with that package already open.
            Tap("DMV Sample Photo");
            See("== ≡ DMVホーム");
            See(". Photo |");
        }

        [Fact]
        public void RemovingAPackageTakesItOffHomeWithItsFilesAndKeepsTheOrder()
        {
            Register();
            // Rock Hits 1 is given to the user directly on the server before the two URLs are
            // registered.
            State.Devices.Values.Single().packages.Add(new global::Server.Owned { pkg = State.Seed.packages.Single(p => p.uuid == "s01"), at = global::Server.State.Now });
            RegisterUrl(MovieUrl);
            RegisterUrl(PhotoUrl);
            OpenContent("DMV Sample Photo", "Photo");
            Tap("ダウンロード]");
            See("ダウンロードに成功しました");
            Tap("OK");
            Phone.Command("back");
            Menu("パッケージ削除・並び替え");
            See("Rock Hits 1");
            // Taps the first row's move button, then waits until DMV Sample Movie sits above Rock
            // Hits 1.
            Tap(". [{F072E}]");
            Until(() => Phone.Screen.IndexOf("DMV Sample Movie") < Phone.Screen.IndexOf("Rock Hits 1"));
            Tap("DMV Sample Photo");
            Tap("削除]");
            Tap("OK");
            See("パッケージ削除しました。");
            Tap("OK");
            Until(() => Phone.Screen.Contains("Rock Hits 1") && !Phone.Screen.Contains("DMV Sample Photo"));
            Assert.True(Phone.Screen.IndexOf("DMV Sample Movie") < Phone.Screen.IndexOf("Rock Hits 1"), Phone.Screen);
            Menu("DMVホーム");
            var home = See("Rock Hits 1 |");
            Assert.DoesNotContain("DMV Sample Photo", home);
            Assert.True(home.IndexOf("DMV Sample Movie") < home.IndexOf("Rock Hits 1"), home);
            // No downloaded f-image file may remain after its package is removed.
            Assert.Empty(Directory.GetFiles(Phone.DataDir, "f-image.*", SearchOption.AllDirectories));
        }
    
        [Theory]
        [InlineData("https://app.player.example/dp/ABC", "tol://dp/ABC")]
        [InlineData("https://stg.player.example/dp/ABC?utm=1", "tol://dp/ABC")]
        [InlineData("dmv://dp/ABC", "dmv://dp/ABC")]
        [InlineData("valdevel://dp/ABC", "valdevel://dp/ABC")]
        public void QrCodeAndUrlReadersParseTheSameForms(string url, string code)
        {
            Assert.Equal(code, PelriMex.page.QrcodeReaderPage.ParseQrcode(url));
            Assert.Equal(code, PelriMex.page.UrlReaderPage.ParseQrcode(url));
        }

        [Fact]
        public void ReadersRefuseWhatIsNoUrl()
        {
            // Text that does not form an absolute URL makes both parsers throw UriFormatException.
            Assert.Throws<System.UriFormatException>(() => PelriMex.page.QrcodeReaderPage.ParseQrcode("ABC"));
            Assert.Throws<System.UriFormatException>(() => PelriMex.page.UrlReaderPage.ParseQrcode("dp/ABC"));
        }

        [Fact]
        public void ContentsPlayOnlyWhileEnabledAndUnexpiredUnlessTheirPackageIsSpecial()
        {
            Register();
            RegisterUrl(MovieUrl);
            var pkg = State.Seed.packages.Single(p => p.uuid == "p-movie");
            var content = pkg.contents.Single(c => c.uuid == "c-movie");
            const string past = "2020-01-01 00:00:00", future = "2099-01-01 00:00:00";
            // Each row sets the package's special flag, both enabled flags and both end dates,
            // then gives the expected answer. A past end date or a disabled flag blocks playing,
            // unless the package is special, as the last row shows.
            foreach (var (special, pkgOn, contentOn, pkgEnd, contentEnd, playable) in new[]
            {
                (false, true, true, (string)null, (string)null, true),
                (false, true, true, future, future, true),
                (false, true, true, past, null, false),
                (false, true, true, null, past, false),
                (false, false, true, null, null, false),
                (false, true, false, null, null, false),
                (true, false, false, past, past, true),
            })
            {
                (pkg.is_special, pkg.is_enabled, content.is_enabled, pkg.end_at, content.end_at) = (special, pkgOn, contentOn, pkgEnd, contentEnd);
                var data = PelriMex.App.Self.DataMngr;
                var answer = Phone.Run(async () =>
                {
                    // Packages are reloaded so the data manager sees the flags just changed on the
                    // server.
                    await data.LoadPackages();
                    return await data.IsDownloadAndPlay("c-movie", false);
                });
                // Result waits for the task Phone.Run hands back.
                Assert.True(playable == answer.Result, $"special {special}, enabled {pkgOn}/{contentOn}, end {pkgEnd}/{contentEnd}");
            }
        }

        [Fact]
        public void HomeKeepsTheSavedOrderAcrossARestart()
        {
            Register();
            RegisterUrl(MovieUrl);
            RegisterUrl(PhotoUrl);
            Menu("パッケージ削除・並び替え");
            See("DMV Sample Photo");
            Tap(". [{F072E}]");
            Menu("DMVホーム");
            See("DMV Sample Photo");
            Boot();
            var home = See("DMV Sample Movie |");
            Assert.True(home.IndexOf("DMV Sample Photo") < home.IndexOf("DMV Sample Movie"), home);
        }
    }
}
