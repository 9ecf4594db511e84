/*
 * Shows one content item of a package, lets the user download, play, stream, delete or share it,
 * and loads its detail view. On each appearance the page binds the content, makes sure its folder
 * exists and shows its download state. It then fetches movie/audio or image details from the API,
 * caching them when the response is OK and falling back to the cache when offline or when the
 * fetch fails. The play and stream handlers pass through IsDownloadAndPlay before acting. Download
 * and delete both finish through setDownloaded, which keeps the flag, buttons and movie detail
 * view in step.
 */
using FFImageLoading;
using FFImageLoading.Work;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PelriMex.data;
using PelriMex.page;
using PelriMex.native;
using PelriMex.util;
using System.IO;

namespace PelriMex.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PackageContentPage : AContentPage
    {
        /// <summary>
        /// Package that holds the content; its special, enabled and end date fields decide in
        /// IsDownloadAndPlay whether the content may be used.
        /// </summary>
        protected PackageData mPackage;

        protected ContentData mContent;

        /// <summary>
        /// Download state the buttons reflect; it is written only by setDownloaded, so the label,
        /// delete button and movie view never disagree.
        /// </summary>
        protected bool mIsDownloaded;

        /// <summary>
        /// Created only for MOVIE or AUDIO content that has detail data, and stays null for images,
        /// which is why setDownloaded checks it before use.
        /// </summary>
        protected MetaMovieView mMetaMovieView;

        /// <summary>
        /// Image information from the last successful thumbnail load, stored by OnSuccess.
        /// </summary>
        protected ImageInformation mImageInfo;

        public PackageContentPage(PackageData package, ContentData content)
        {
            InitializeComponent();

            mPackage = package;
            mContent = content;
        }

        /// <summary>
        /// Runs every time the page is shown, so the detail view is rebuilt each time rather than
        /// once.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            BindingContext = mContent;

            // Making the folder here means download and delete always find a base directory to
            // work in.
            if (!Directory.Exists(mContent.base_path))
            {
                Directory.CreateDirectory(mContent.base_path);
            }
            // Runs before the detail fetch; the new movie view gets the same state at its creation
            // below.
            setDownloaded(mContent.is_download);

            if (mContent.type == "MOVIE" || mContent.type == "AUDIO")
            {
                AContentMetaMovieResponse rsp = null;
                // Offline only the cached response is read; if none was saved, rsp stays null and
                // no detail view is added.
                if (App.Self.IsOffline)
                {
                    rsp = AContentMetaMovieResponse.Load(mContent.uuid);
                }
                else
                {
                    rsp = await AApi.Self.MetaMovie(mContent.uuid);
                    // Only responses with status OK are cached, so a failed reply never overwrites
                    // an earlier good copy.
                    if (rsp != null && rsp.status == "OK")
                    {
                        rsp.Save(mContent.uuid);
                    }
                    else
                    {
                        // After the warning the cached copy is loaded, so the page can still show
                        // older details.
                        await PopupControl.WarningAlert("コンテンツ詳細情報", "コンテンツ詳細情報取得エラー");
                        rsp = AContentMetaMovieResponse.Load(mContent.uuid);
                    }
                }
                if (rsp != null && rsp.data != null)
                {
                    // Clearing first stops repeated appearances from stacking several detail
                    // views.
                    mStackLayoutMeta.Children.Clear();
                    mMetaMovieView = new MetaMovieView(rsp.data);
                    mMetaMovieView.OnStreamingPlay += OnStreamingPlay;
                    mMetaMovieView.SetDownloaded(mIsDownloaded);
                    // The go button is enabled by the server's download flag in the details, not
                    // by whether the file is on the device.
                    mButtonGo.IsEnabled = rsp.data.is_download;
                    mStackLayoutMeta.Children.Add(mMetaMovieView);
                }
            }
            else if (mContent.type == "IMAGE")
            {
                AContentMetaImageResponse rsp = null;
                if (App.Self.IsOffline)
                {
                    rsp = AContentMetaImageResponse.Load(mContent.uuid);
                }
                else
                {
                    rsp = await AApi.Self.MetaImage(mContent.uuid);
                    if (rsp != null && rsp.status == "OK")
                    {
                        rsp.Save(mContent.uuid);
                    }
                    else
                    {
                        await PopupControl.WarningAlert("コンテンツ詳細情報", "コンテンツ詳細情報取得エラー");
                        rsp = AContentMetaImageResponse.Load(mContent.uuid);
                    }
                }
                if (rsp != null && rsp.data != null)
                {
                    // Same clearing reason as for the movie view; image details add no event
                    // handler.
                    mStackLayoutMeta.Children.Clear();
                    mStackLayoutMeta.Children.Add(new MetaImageView(rsp.data));
                }
            }
        }

        /// <summary>
        /// ダウンロード可能か返します。
        /// </summary>
        public async System.Threading.Tasks.Task<bool> IsDownloadAndPlay()
        {
            DateTime now = DateTime.Now;

            // Special packages skip every check below and never show a warning.
            if(mPackage.is_special)
            {
                return true;
            }

            // The checks run in order (disabled flags, then package end date, then content end
            // date) and only the first failure shows its warning and returns false. A null end
            // date means no limit; an end date of yesterday makes now later than it, so the
            // content is refused.
            if (!mPackage.is_enabled || !mContent.is_enabled)
            {
                await PopupControl.WarningAlert("無効です", "パッケージまたはコンテンツ有効期限切れです。");
            }
            else if (mPackage.end_at != null && now > DateTime.Parse(mPackage.end_at))
            {
                await PopupControl.WarningAlert("パッケージ", "パッケージ有効期限切れです。");
            }
            else if (mContent.end_at != null && now > DateTime.Parse(mContent.end_at))
            {
                await PopupControl.WarningAlert("コンテンツ", "コンテンツ有効期限切れです。");
            }else 
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// 再生ボタンクリック
        /// </summary>
        async void OnClickedGo(object sender, EventArgs e)
        {
            // A refused check leaves the page as it is, with no download or play.
            if(!await IsDownloadAndPlay())
            {
                return;
            }

            // The same button downloads when the file is missing and plays once it is present.
            if (!mIsDownloaded)
            {
                download();
            }
            else
            {
                play();
            }
        }

        /// <summary>
        /// ダウンロードします。
        /// </summary>
        protected async void download()
        {
            // Only the first file is downloaded, so the list must hold at least one.
            if (mContent.files == null || mContent.files.Count == 0)
            {
                await PopupControl.WarningAlert("コンテンツファイル", "コンテンツファイルが見つかりません。");
                return;
            }

            bool ret = true;

            try
            {
                ContentFileData file = mContent.files.Count > 0 ? mContent.files[0] : null;
                string filename = mContent.content_filename;
                // The platform service reports free space for the target file name; with 500 bytes
                // free and a file of 800, the error shows and nothing is fetched.
                if (DependencyService.Get<IAssemblyInfo>().GetUsableSpace(filename) < file.size)
                {
                    await PopupControl.ErrorAlert("コンテンツファイル", mContent.name + "のダウンロードに失敗しました。デバイスの空き容量が足りません。空き容量を増やしてください。");
                    ret = false;
                }
                else
                {
                    DownloadDialog dlg = new DownloadDialog(file, filename);
                    // A failed download removes the whole folder and recreates it empty, so no
                    // partial file is left behind.
                    if (!await dlg.Show())
                    {
                        await PopupControl.ErrorAlert("コンテンツファイル", mContent.name + "のダウンロードに失敗しました。ネットワーク環境をご確認の上、再度お試しください。" + dlg.Message);
                        Directory.Delete(mContent.base_path, true);
                        Directory.CreateDirectory(mContent.base_path);
                        ret = false;
                    }
                    else
                    {
                        // A cancelled download shows no message and leaves the state unchanged.
                        if (dlg.IsCancel)
                        {
                            ret = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await PopupControl.ErrorAlert("コンテンツファイル", mContent.name + "のダウンロードに失敗しました。" + ex.Message);
                ret = false;
            }

            // Only a completed, uncancelled download marks the content as downloaded and switches
            // the button to play.
            if (ret)
            {
                await PopupControl.InfoAlert("コンテンツファイル", "コンテンツファイルのダウンロードに成功しました。");
                mContent.is_download = true;
                setDownloaded(true);
            }
        }

        /// <summary>
        /// 再生します。
        /// </summary>
        protected async void play()
        {
            // Images open by file name alone, while movie and audio need play data parsed by the
            // data manager; a null result means the file was not found.
            if (mContent.type == "IMAGE")
            {
                string filename = mContent.content_filename;
                if (!string.IsNullOrEmpty(filename))
                {
                    App.Self.CurrentMainPage.Push(new PlayImagePage(filename));
                }
                else
                {
                    await PopupControl.WarningAlert("再生エラー", "コンテンツファイルが見つかりません。");
                }
            }
            else if (mContent.type == "MOVIE" || mContent.type == "AUDIO")
            {
                PlayData play = await App.Self.DataMngr.ParsePlayData(mContent);
                if (play != null)
                {
                    App.Self.CurrentMainPage.Push(new PlayMoviePage(new List<PlayData>() { play }, null));
                }
                else
                {
                    await PopupControl.WarningAlert("再生エラー", "コンテンツファイルが見つかりません。");
                }
            }
            else
            {
                await PopupControl.WarningAlert("再生エラー", "未対応のタイプ[" + mContent.type + "]です。");
            }
        }

        /// <summary>
        /// Raised by the movie detail view; it passes the validity check but ignores the download
        /// state.
        /// </summary>
        private async void OnStreamingPlay(object sender, EventArgs e)
        {
            if (!await IsDownloadAndPlay())
            {
                return;
            }

            PlayData play = await App.Self.DataMngr.ParsePlayData(mContent);
            if (play != null)
            {
                App.Self.CurrentMainPage.Push(new PlayMoviePage(new List<PlayData>() { play }, null));
            }
            else
            {
                await PopupControl.WarningAlert("再生エラー", "コンテンツファイルが見つかりません。");
            }
        }

        /// <summary>
        /// ダウンロード状態で設定変更
        /// </summary>
        /// <param name="isDownloaded"></param>
        protected void setDownloaded(bool isDownloaded)
        {
            // Delete is enabled only while the file is present.
            mIsDownloaded = isDownloaded;
            if (mIsDownloaded)
            {
                mButtonGo.Text = "\U000F040A再生";
                mButtonGo.BackgroundColor = Color.Red;
                mButtonDelete.IsEnabled = true;
            }
            else
            {
                mButtonGo.Text = "\U000F01DAダウンロード";
                mButtonGo.BackgroundColor = Color.Gray;
                mButtonDelete.IsEnabled = false;
            }
            // The movie view is told the state too, so its own controls match the page's buttons.
            if (mMetaMovieView != null)
            {
                mMetaMovieView.SetDownloaded(isDownloaded);
            }
        }

        /// <summary>
        /// 削除ボタンクリック
        /// </summary>
        async void OnClickedDelete(object sender, EventArgs e)
        {
            // Nothing is deleted unless the user confirms.
            if (!await PopupControl.OkCancelAlert("削除確認", "このコンテンツをデバイスから削除してよろしいですか？", "OK", "キャンセル"))
            {
                return;
            }

            // The whole base folder is removed and recreated empty, so a later download can write
            // into it again.
            if (Directory.Exists(mContent.base_path) && !string.IsNullOrEmpty(mContent.content_filename) )
            {
                Directory.Delete(mContent.base_path, true);
                Directory.CreateDirectory(mContent.base_path);

                mContent.is_download = false;
                setDownloaded(false);
            }
        }

        /// <summary>
        /// シェアボタンクリック
        /// </summary>
        async void OnClickedShare(object sender, EventArgs e)
        {
            // Share tests mContent.is_download, while the go button tests mIsDownloaded.
            if(!mContent.is_download)
            {
                await PopupControl.WarningAlert("シェア", "シェアするためにはダウンロードが必要です。");
            }
            else
            {
                try
                {
                    // Any exception here, including a null play result when Filename is read, ends
                    // in the single generic share error.
                    PlayData play = await App.Self.DataMngr.ParsePlayData(mContent);

                    var shareFile = new ShareFileRequest
                    {
                        Title=mContent.name_short+"をシェア",
                        File=new ShareFile(play.Filename)
                    };

                    await Share.RequestAsync(shareFile);
                }
                catch
                {
                    await PopupControl.ErrorAlert("シェア", "コンテンツシェアに失敗しました。");
                }
            }
        }

        /// <summary>
        /// Resizes the thumbnail grid to the loaded image's aspect ratio.
        /// </summary>
        private void OnSuccess(object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e)
        {
            mImageInfo = e.ImageInformation;
            int curW = e.ImageInformation.CurrentWidth;
            int curH = e.ImageInformation.CurrentHeight;

            if (curW > curH)
            {
                // Landscape keeps the grid width and sets its height; a 400x200 image in a grid
                // 300 wide gives a height of 150.
                mGridThumbnail.HeightRequest = mGridThumbnail.Width * curH / curW;
            }
            else
            {
                // Portrait or square images are centred and keep the grid height; a 200x400 image
                // in a grid 300 high gives a width of 150.
                mGridThumbnail.HorizontalOptions = LayoutOptions.Center;
                mGridThumbnail.WidthRequest = mGridThumbnail.Height * curW / curH;
            }
        }
    }
}
