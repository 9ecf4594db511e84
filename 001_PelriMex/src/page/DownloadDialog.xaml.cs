/*
 * Downloads one content file to a given file name inside a popup and reports the outcome through
 * SetResult. The transfer starts when the appearing animation begins and runs through
 * HttpClientProgress, whose progress events update the bar and percent label on the main thread.
 * Message and IsCancel read that same client afterwards.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using PelriMex.data;
using PelriMex.util;
using Xamarin.Forms;

namespace PelriMex.page
{
    public partial class DownloadDialog : PopupTask
    {
        protected ContentFileData mData;
        protected string mFilename;
        protected int mTotalSize;
        protected int mProgressSize;
        protected HttpClientProgress mHttpClient;

        public DownloadDialog(ContentFileData data, string filename)
        {
            InitializeComponent();

            mData     = data;
            mFilename = filename;
        }

        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();

            BindingContext = mData;

            DownloadProgress();
        }

        private async void DownloadProgress()
        {
            // A null request ends the dialog with a false result without creating any client.
            var request = AApi.Self.DownloadRequest(mData);
            if(request == null)
            {
                SetResult(false, true);
            }
            else
            {
                bool result = false;
                try
                {                    
                    mHttpClient = new HttpClientProgress(request, mFilename);
                    mHttpClient.ProgressChanged += OnProgressChanged;
                    await mHttpClient.StartDownload();
                    // A download that finishes still counts as failed when the client flags an
                    // error. A thrown exception also yields false, and finally reports either
                    // outcome.
                    result = !mHttpClient.IsError;
                }
                catch(Exception)
                {
                    result = false;
                }
                finally
                {
                    SetResult(result, true);
                }
            }
        }

        private void OnProgressChanged(object sender, double? loaded, double? total)
        {
            // Progress events are marshalled to the main thread before they touch the controls.
            Device.BeginInvokeOnMainThread(
                () => 
                {
                    // Skipping an unknown or zero total avoids dividing by zero. For example, 512
                    // of 2048 gives 0.25 on the bar and "25.00%" on the label.
                    if(total != null && total != 0)
                    {
                        mProgressBar.Progress = (double)loaded.Value / (double)total.Value;

                        var percent = 100.0 * (double)loaded.Value / (double)total.Value;
                        mLabelPercent.Text = percent.ToString("F2") + "%";
                    }

                });
        }

        public string Message
        {
            get{ return mHttpClient.Message; }
        }

        public bool IsCancel
        {
            get{ return mHttpClient.IsCancel; }
        }

        #region イベントハンドラ.
        public override Task _onClickCancel()
        {
            // Cancel still reports a true result, so callers tell it apart through IsCancel.
            mHttpClient.Cancel();

            SetResult(true, true);
            
            return Task.CompletedTask;
        }

        public override Task _onClickOk()
        {
            SetResult(true, true);

            return Task.CompletedTask;
        }
        #endregion
    }
}
