using Xunit;

namespace PelriMex.Tests
{
    /// <summary>JOBS 1, 2, 19: first start, returning start, terms/help/about.</summary>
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
            foreach (var entry in new[] { "DMVホーム", "お知らせ", "ショップ", "URL読込", "訪問履歴", "プレイリスト", "パッケージ削除・並び替え", "お問い合わせ", "利用規約", "お引越し", "引継ぎ", "設定", "ヘルプ", "ABOUT" })
                Assert.Contains(entry, menu);
            Assert.Single(State.Devices);
        }
    }
}
