using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xamarin.Forms;
using Xunit;

namespace PelriMex.Tests
{
    /// <summary>JOBS 14-18, 20: notifications, contacts, move and take over, settings, push.</summary>
    public class AccountTests : AppTest
    {
        /// <summary>
        /// Single throws when State.Devices holds no entry or more than one, so tests read User
        /// only where exactly one is expected.
        /// </summary>
        global::Server.User User => State.Devices.Values.Single();

        /// <summary>The text colour of the label in the list's group headers (notifications) that shows text.</summary>
        Color HeaderColor(string text) => Phone.Run(() =>
        {
            // Walks the logical tree depth-first: the element itself, then each LogicalChildren
            // descendant, recursively.
            IEnumerable<Element> All(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(All));
            // The current page must hold exactly one ListView, or Single throws.
            var list = All(PelriMex.App.Self.CurrentPage).OfType<ListView>().Single();
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            // Each group's HeaderContent is cast to ViewCell, and the search covers the labels
            // beneath every header. Exactly one label across all groups may contain text, and
            // labels with null Text are skipped by the == true test.
            return Enumerable.Range(0, items.Count).Select(g => (ViewCell)items.GetGroup(g).HeaderContent)
                .SelectMany(c => All(c.View)).OfType<Label>().Single(l => l.Text?.Contains(text) == true).TextColor;
        });

        [Fact]
        public void NotificationsListTheServersWithCautionMarked()
        {
            Register();
            Menu("お知らせ");
            See("2024年04月01日 INFO");
            // Tapping the CAUTION entry opens it, and its message body is then shown.
            Tap("2024年05月20日 CAUTION");
            See("6月1日 2:00〜4:00はメンテナンスのためご利用いただけません。");
            Assert.Equal(Color.Red, HeaderColor("CAUTION"));
            Assert.Equal(Color.Black, HeaderColor("INFO"));
        }

        [Fact]
        public void ReplyToSupportsMessage()
        {
            Register();
            Menu("お問い合わせ");
            Tap("サポート |");
            See("ご不明な点はこちらへ返信してください。");
            // TapItem matches the whole numbered line, so it hits the reply button and not the row
            // that also shows it.
            TapItem("[{F05B8}返信]");
            See("== < お問い合わせ");
            Tap("picker");
            Tap("ご要望");
            // Passing a second argument sends the item number followed by the typed text, which
            // fills the editor.
            Tap("editor:", "曲を増やしてください。");
            Tap("[送信]");
            See("お問い合わせを受け付けました。");
            Tap("OK");
            See("ご要望 |");
            // The reply is checked on the server side: the newest contact must be flagged as a
            // reply and carry the typed text.
            var reply = User.contacts.Last();
            Assert.True(reply.is_reply);
            Assert.Equal("曲を増やしてください。", reply.message);
        }

        [Fact]
        public void NewContactIsSentOnlyWithAMessage()
        {
            Register();
            Menu("お問い合わせ");
            Tap("新規お問い合わせ");
            Tap("picker");
            TapItem("その他");
            Tap("[送信]");
            See("必須項目に入力がないため送信できません。");
            Tap("OK");
            // The refused send added nothing, so the user still has exactly one contact.
            Assert.Single(User.contacts);
            Tap("editor:", "質問です。");
            Tap("[送信]");
            See("お問い合わせを受け付けました。");
            Assert.False(User.contacts.Last().is_reply);
            Assert.Equal("その他", User.contacts.Last().type);
        }

        [Fact]
        public void MovingCodeIsShownCopiedAndCancelled()
        {
            Register();
            Menu("お引越し");
            Tap("[お引越し登録]");
            // The code is the run of word characters after the full-width colon. Without a match,
            // Groups[1] is empty and the next assertion fails.
            var code = Regex.Match(See("お引越しコード："), @"お引越しコード：(\w+)").Groups[1].Value;
            Assert.Equal(User.moving_code, code);
            Tap("[{F018F}]");
            // The copy shows up only in the device's console, not on its screen.
            Phone.WaitFor("clipboard: " + code);
            Tap("[お引越し解除]");
            See("== ≡ DMVホーム");
            Assert.Null(User.moving_code);
        }

        [Fact]
        public void TakeOverSignsTheSecondDeviceInAsTheFirstsUser()
        {
            Register();
            User.packages.Add(new global::Server.Owned { pkg = State.Seed.packages.Single(p => p.uuid == "p-movie"), at = global::Server.State.Now });
            Menu("お引越し");
            Tap("[お引越し登録]");
            var code = Regex.Match(See("お引越しコード："), @"お引越しコード：(\w+)").Groups[1].Value;
            var user = User.uuid;
            // Boot disposes device a's Phone and starts device b with its own data folder.
            Register("b");
            Menu("引継ぎ");
            Tap("entry:", code);
            Tap("[引継ぎ]");
            See("DMV Sample Movie |");
            Assert.Equal(user, User.uuid);
            // Device a's data folder is kept, so on restart it finds it has moved away.
            Boot("a");
            See("別端末へのお引越しが完了しています。");
        }

        [Fact]
        public void WrongMovingCodeIsRefused()
        {
            Register();
            var user = User.uuid;
            Menu("引継ぎ");
            Tap("entry:", "WRONG123");
            Tap("[引継ぎ]");
            // The refusal is a toast, which appears only in the console.
            Phone.WaitFor("toast: お引越しコードが正しくありません。");
            See("== ≡ この端末に引継ぎ");
            Assert.Equal(user, User.uuid);
        }

        [Fact]
        public void SettingsAreSavedAndShownAgainAfterARestart()
        {
            Register();
            Menu("設定");
            Tap("ニックネーム", "たろう");
            Tap("コンテンツ追加: on");
            Tap("[保存]");
            See("設定を保存しました。");
            Assert.Equal(("たろう", false, true), (User.nickname, User.notify_content, User.notify_alert));
            // A restart with the same data folder, so the screen must show the saved values again.
            Boot();
            See("== ≡ DMVホーム");
            Menu("設定");
            var screen = See("ニックネーム: \"たろう\"");
            Assert.Contains("コンテンツ追加: off", screen);
            Assert.Contains("アラート: on", screen);
        }

        [Fact]
        public void PushTokenReachesTheServerAndAMessageIsNotified()
        {
            Register();
            Phone.Command("token");
            Phone.WaitFor("Refreshed token: ");
            // The console may hold several refreshed tokens, so the last one is taken, and Until
            // waits for the server to hold it.
            var token = Regex.Matches(Phone.Console, @"Refreshed token: (\S+)").Last().Groups[1].Value;
            Until(() => User.fcm_token == token);
            Phone.Command("push お知らせ|新しいコンテンツが追加されました。");
            Phone.WaitFor("notification #100: お知らせ - 新しいコンテンツが追加されました。");
            // After this data-only push the count of "#100" lines must reach 2, so the test
            // expects it to be notified under the same number.
            Phone.Command("push ||ref=news"); // a data-only message: no notification part
            Until(() => Regex.Matches(Phone.Console, "notification #100: ").Count == 2);
            Assert.DoesNotContain("FATAL", Phone.Console);
            Phone.Command("home");
            See("== home screen ==");
            // Tapping the notification from the home screen must bring the app back to its home
            // page.
            Phone.Command("notify");
            See("== ≡ DMVホーム");
        }
    }
}
