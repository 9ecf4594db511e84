/*
 * Tests the shop pages and point purchases against the test server's catalog, on a device that
 * starts with 500 points after registration. OpenSearch and OpenSale navigate by menu and screen
 * text. Sales polls the screen until exactly the expected number of sale rows is listed and
 * returns their names from top to bottom. Results are checked on screen and in State.Devices
 * (points, packages). They are also checked in State.UsedTokens, which stays empty when a store
 * purchase goes unverified and gains one entry when it is verified.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Plugin.InAppBilling;
using Xunit;

namespace PelriMex.Tests
{
    /// <summary>JOBS 12, 13: the shop (search, sort, paging, sale, buying with points) and buying points.</summary>
    public class ShopTests : AppTest
    {
        /// <summary>Opens the shop, whose search page comes first, once the page has its genres (items shift then).</summary>
        void OpenSearch()
        {
            Menu("ショップ");
            // Waiting for the genre row matters because rows shift when the genres arrive, and an
            // earlier tap could hit the wrong one.
            See("映像 | >");
        }

        /// <summary>Opens the shop, searches for all and opens the named sale.</summary>
        void OpenSale(string name)
        {
            OpenSearch();
            // A search with empty criteria lists every sale.
            Tap("[検索]");
            Tap(name);
            See("== < 販売パッケージ詳細");
        }

        /// <summary>Waits until the shop lists count sales and gives their names in screen order.</summary>
        string[] Sales(int count)
        {
            var until = DateTime.UtcNow.AddMilliseconds(20000);
            while (true)
            {
                // A sale row is any line with the points label; its name lies between the "N. "
                // prefix and the first " |", and a row that fails the pattern yields an empty
                // name.
                var names = Phone.Screen.Split('\n').Where(l => l.Contains("販売ポイント："))
                    .Select(l => Regex.Match(l, @"^\d+\. (.*?) \|").Groups[1].Value).ToArray();
                // Requiring the exact count keeps waiting while a page is only partly loaded; a
                // count of 0 returns as soon as no rows show.
                if (names.Length == count) return names;
                if (DateTime.UtcNow > until) throw new TimeoutException(count + " sales not listed:\n" + Phone.Screen);
                Thread.Sleep(30);
            }
        }

        [Fact]
        public void SearchOpenASaleAndBuyItWithPoints()
        {
            Register();
            OpenSearch();
            Tap("entry: \"\"", "Jazz");
            Tap("音楽");
            Tap("ジャズ");
            // Picking the genre path fills the entry, and the search results then echo the genre
            // filter.
            See("entry: \"> 音楽 > ジャズ\"");
            Tap("[検索]");
            See("ジャンル：音楽,ジャズ");
            Assert.Equal(new[] { "Jazz Night 3", "Jazz Night 2", "Jazz Night 1" }, Sales(3));
            Tap("Jazz Night 1");
            See("販売ポイント：150pt");
            Tap("[{F0C19}購入]");
            See("パッケージ購入最終確認");
            Tap("[{F0C19}購入]");
            See("Jazz Night 1の購入が完了しました。");
            Tap("OK");
            See("== ≡ DMVホーム");
            See("Jazz Night 1 | 有効期限");
            // 500 starting points minus the 150-point price gives 350.
            Assert.Equal(350, State.Devices.Values.Single().points);
            OpenSale("Jazz Night 1");
            // The sale page of an owned package shows a disabled purchased button.
            See("[購入済] (disabled)");
        }

        [Fact]
        public void SearchWithNoHitsShowsThatThereAreNoSales()
        {
            Register();
            OpenSearch();
            Tap("entry: \"\"", "存在しない名前");
            Tap("[検索]");
            See("名前：存在しない名前");
            See("現在、アプリ内商品はありません。");
            Assert.Empty(Sales(0));
        }

        [Fact]
        public void SortByPriceOrdersEveryPageOfSales()
        {
            Register();
            OpenSearch();
            Tap("[検索]");
            Sales(12);
            Tap("toolbar: {F04BA}");
            See("choose: 並び替え");
            Tap("価格高い順");
            See("ソート：価格高い順");
            // 12 sales at 10 a page: the last two come from the second page.
            Assert.Equal(new[] { "Drama Photo 2", "Live Movie 3", "Rock Hits 4", "Jazz Night 3", "Live Movie 2", "Live Movie 1",
                "Drama Photo 1", "Rock Hits 3", "Jazz Night 2", "Rock Hits 2", "Jazz Night 1", "Rock Hits 1" }, Sales(12));
        }

        [Fact]
        public void PriceAbovePointsOffersPointsInsteadOfBuying()
        {
            Register();
            // This sale costs more than the 500 points held, so the app offers to buy points and
            // never reaches the final confirmation.
            OpenSale("Jazz Night 3");
            Tap("[{F0C19}購入]");
            See("DMVポイントが不足しています。DMVポイントを購入しますか？");
            Tap("OK");
            See("== DMVポイント購入");
            See("所持DMVポイント：500pt");
            Assert.DoesNotContain("パッケージ購入最終確認", Phone.Console);
            Assert.Equal(500, State.Devices.Values.Single().points);
        }

        [Fact]
        public void PriceEqualToPointsIsEnoughToBuy()
        {
            Register();
            // This sale costs exactly 500, so equality is enough and the balance drops to 0.
            OpenSale("Live Movie 2");
            Tap("[{F0C19}購入]");
            See("パッケージ購入最終確認");
            Tap("[{F0C19}購入]");
            See("Live Movie 2の購入が完了しました。");
            Assert.Equal(0, State.Devices.Values.Single().points);
        }

        [Fact]
        public void PointsSpentElsewhereMakeTheServerRefuseTheBuy()
        {
            Register();
            OpenSale("Jazz Night 1");
            // Points are lowered on the server after the sale page shows, so the app's own check
            // passes but the server refuses the buy, leaving packages and points unchanged.
            State.Devices.Values.Single().points = 100;
            Tap("[{F0C19}購入]");
            See("パッケージ購入最終確認");
            Tap("[{F0C19}購入]");
            See("Jazz Night 1の購入が失敗しました。");
            Assert.Empty(State.Devices.Values.Single().packages);
            Assert.Equal(100, State.Devices.Values.Single().points);
        }

        [Fact]
        public void StoreProductsAreOfferedAndAnUnpaidPurchaseIsNotVerified()
        {
            Register();
            Phone.Command("menu");
            Tap("[{F0415}]");
            See("== DMVポイント購入");
            Assert.Contains("100ポイント | 100ポイントを購入します。 | 100pt | [¥120 購入]", See("[¥1,200 購入]"));
            // Without SetPurchase the store reports no purchase, so no points are added and no
            // token is used.
            TapItem("[¥120 購入]");
            See("100ポイントは購入されませんでした。");
            Assert.Equal(500, State.Devices.Values.Single().points);
            Assert.Empty(State.UsedTokens);
        }

        [Fact]
        public void APaidPurchaseIsVerifiedAndAddsItsPoints()
        {
            Register();
            Phone.Command("menu");
            Tap("[{F0415}]");
            // SetPurchase makes the billing plugin report this product bought; the server verifies
            // it, uses one token and adds 500 to the 500 held.
            CrossInAppBilling.SetPurchase("dmv_point_500");
            TapItem("[¥600 購入]");
            See("500ポイントの購入が完了しました。");
            Tap("OK");
            See("== ≡ DMVホーム");
            Assert.Equal(1000, State.Devices.Values.Single().points);
            Assert.Single(State.UsedTokens);
            Phone.Command("menu");
            Assert.Contains("DMVポイント：\n3. 1000", See("-- menu --"));
        }
    }
}
