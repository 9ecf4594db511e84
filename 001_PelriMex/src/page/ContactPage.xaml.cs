/*
 * Runs a contact form that sends a category, title and message to the server, either as a new
 * inquiry or as a reply to an earlier ContactData item. The send handler checks required fields,
 * posts through AApi, shows the result in a popup, and on success flags the app for reload and
 * returns to the previous page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelriMex.util;
using PelriMex.data;

namespace PelriMex.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactPage : AContentPage
    {
        /// <summary>
        /// Null means a new inquiry; otherwise its id is sent as the reply target.
        /// </summary>
        protected ContactData mReplyData;

        // コンストラクタ
        public ContactPage(ContactData reply = null)
        {
            InitializeComponent();

            mReplyData = reply;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        // 送信ボタン選択時の処理
        async void OnClickSend(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            btn.IsEnabled = false; // 多重送信を防ぐため

            // Only the category and message are required; the title may be empty.
            if (mType.SelectedItem == null || string.IsNullOrEmpty(mMessage.Text))
            {
                await PopupControl.WarningAlert("お問い合わせ", "必須項目に入力がないため送信できません。");
            }
            else
            {
                ulong? replyid = null; // 返信の場合はデータID
                if(mReplyData != null)
                {
                    replyid = mReplyData.id;
                }

                // Webサーバーに送信
                AResponse res = await AApi.Self.Contact(mType.SelectedItem.ToString(), mTitle.Text, mMessage.Text, replyid);
                // Only the status "OK" counts as success, and the server's own message text is
                // shown.
                if (res.status == "OK")
                {
                    await PopupControl.InfoAlert("お問い合わせ", res.message);
                    App.Self.IsReload = true; // 外部データをリロード指定
                    App.Self.BackPage(); // 前画面に戻る
                }
                else
                {
                    await PopupControl.WarningAlert("お問い合わせ", "お問い合わせに失敗しました。ネットワーク環境をご確認の上、再度お試しください。");
                }
            }

            // Re-enabled after either outcome so the user can correct the form or retry.
            btn.IsEnabled = true;
        }
    }
}
