using System;
using FFImageLoading.Forms;
using PelriMex.data;
using PelriMex.native;
using PelriMex.util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelriMex.page
{
    /// <summary>
    /// メタデータ内容表示.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MetaMovieView : ContentView
    {
        /// <summary>
        /// 作品詳細情報.
        /// </summary>
        public MetaMovieData mMovieData;

        /// <summary>
        /// ストリーミング視聴ボタンイベント.
        /// </summary>
        public event EventHandler OnStreamingPlay;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public MetaMovieView()
        {
            // With this constructor mMovieData stays null until a BindingContext is assigned,
            // which lets OnBindingContextChanged fill it.
            this.InitializeComponent();
        }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="meta">作品詳細情報.</param>
        public MetaMovieView(MetaMovieData meta = null)
        {
            this.InitializeComponent();
            this.mMovieData = meta;
            this.BindingContext = this.mMovieData;

            // ストリーミングボタン有効無効化
            this.mButtonStreamingPlay.IsEnabled = this.mMovieData.is_streaming;

            // コピーライト画像. Setting BindingContext above already filled it, so it is filled once anew.
            this.mStackLayoutCopyright.Children.Clear();
            // An image is used only when media_copyright_image holds at least one element; its URI
            // comes from thumbnail_copyright.
            if (mMovieData.media_copyright_image != null && mMovieData.media_copyright_image.Length > 0)
            {
                this.mStackLayoutCopyright.Children.Add(new Image()
                {
                    Source = ImageSource.FromUri(new Uri(this.mMovieData.thumbnail_copyright)),
                });
            }
            else
            {
                this.mStackLayoutCopyright.Children.Add(new Label()
                {
                    Text = this.mMovieData.copyright,
                });
            }
        }

        /// <summary>
        /// 画面コンテキスト設定時にコール.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            this.mMovieData = this.BindingContext as MetaMovieData;
            if (this.mMovieData != null)
            {
                // コピーライト画像.
                this.mStackLayoutCopyright.Children.Clear();
                if (mMovieData.media_copyright_image != null && mMovieData.media_copyright_image.Length > 0)
                {
                    this.mStackLayoutCopyright.Children.Add(new Image()
                    {
                        Source = ImageSource.FromUri(new Uri(this.mMovieData.thumbnail_copyright)),
                    });
                }
                else
                {
                    this.mStackLayoutCopyright.Children.Add(new Label()
                    {
                        Text = this.mMovieData.copyright,
                    });
                }
            }
        }

        /// <summary>
        /// ストリーミング再生のボタンイベント.
        /// </summary>
        /// <param name="sender">送信者.</param>
        /// <param name="e">引数.</param>
        private void OnClickedStreamingPlay(object sender, EventArgs e)
        {
            // Subscribers receive this view as sender and empty EventArgs.
            this.OnStreamingPlay.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// バナー1クリック.
        /// </summary>
        private void OnClickedBanner1(object sender, EventArgs e)
        {
            // The banner handlers differ only in which link field they pass to openUrl.
            this.openUrl(this.mMovieData.link1);
        }

        /// <summary>
        /// バナー2クリック
        /// </summary>
        private void OnClickedBanner2(object sender, EventArgs e)
        {
            this.openUrl(this.mMovieData.link2);
        }

        /// <summary>
        /// バナー3クリック.
        /// </summary>
        private void OnClickedBanner3(object sender, EventArgs e)
        {
            this.openUrl(this.mMovieData.link3);
        }

        /// <summary>
        /// URLを開く.
        /// </summary>
        /// <param name="url">URL文字列.</param>
        protected async void openUrl(string url)
        {
            try
            {
                // A null or malformed URL throws here, before the dialog, so no prompt appears and
                // only a warning is logged.
                var uri = new Uri(url);
                // The message inserts the raw URL string by replacing the {0} placeholder. The
                // awaited result is true only when OK is chosen.
                var popup = await PopupControl.OkCancelAlert("バナーリンク", "外部サイト「{0}」を開きますか？".Replace("{0}", url), "OK", "キャンセル");
                if (popup)
                {
                    // The browser is resolved per call through the platform DependencyService.
                    DependencyService.Get<IWebBrowser>().Open(uri);
                }
            }
            catch (Exception ex)
            {
                // Because the method is async void, catching here keeps failures from escaping to
                // the caller.
                ALog.Warning(ex.Message);
            }
        }

        /// <summary>
        /// ダウンロード済みセット.
        /// </summary>
        /// <param name="isDownloaded">ダウンロード済みの場合はTrue.</param>
        public void SetDownloaded(bool isDownloaded)
        {
            // ストリーミング再生可能の場合
            if (this.mMovieData.is_streaming)
            {
                // ダウンロード済みの場合は無効
                this.mButtonStreamingPlay.IsEnabled = !isDownloaded;
            }
        }
    }
}
