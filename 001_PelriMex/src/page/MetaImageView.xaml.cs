using System;

using PelriMex.data;
using PelriMex.native;
using PelriMex.util;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace PelriMex.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MetaImageView : ContentView
    {
        /// <summary>
        /// Replaced on every binding context change, and set to null when the new context is not a
        /// MetaImageData.
        /// </summary>
        public MetaImageData mImageData;

        public MetaImageView()
        {
            InitializeComponent();
        }

        public MetaImageView(MetaImageData meta = null)
        {
            InitializeComponent();

            mImageData = meta;
            BindingContext = mImageData;

            // Setting BindingContext above already filled the copyright, so it is filled once anew.
            mStackLayoutCopyright.Children.Clear();
            if (mImageData.media_copyright_image != null && mImageData.media_copyright_image.Length > 0)
            {
                Image lObj = new Image()
                {
                    Source = ImageSource.FromUri(new Uri(mImageData.thumbnail_copyright)),
                };
                mStackLayoutCopyright.Children.Add(lObj);
            }
            else
            {
                Label lObj = new Label()
                {
                    Text = mImageData.copyright,
                };
                mStackLayoutCopyright.Children.Add(lObj);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            mImageData = BindingContext as MetaImageData;
            if (mImageData != null)
            {
                // Each context change replaces the copyright of the previous one.
                mStackLayoutCopyright.Children.Clear();
                if (mImageData.media_copyright_image != null && mImageData.media_copyright_image.Length > 0)
                {
                    Image lObj = new Image()
                    {
                        Source = ImageSource.FromUri(new Uri(mImageData.thumbnail_copyright)),
                    };
                    mStackLayoutCopyright.Children.Add(lObj);
                }
                else
                {
                    Label lObj = new Label()
                    {
                        Text = mImageData.copyright,
                    };
                    mStackLayoutCopyright.Children.Add(lObj);
                }
            }
        }

        private void OnClickedBanner1(object sender, EventArgs e)
        {
            openUrl(mImageData.link1);
        }

        private void OnClickedBanner2(object sender, EventArgs e)
        {
            openUrl(mImageData.link2);
        }

        private void OnClickedBanner3(object sender, EventArgs e)
        {
            openUrl(mImageData.link3);
        }

        protected async void openUrl(String url)
        {
            try
            {
                // The link is parsed before the prompt, so a null or malformed link throws here,
                // is logged and shows no dialog.
                Uri uri = new Uri(url);
                Boolean bRet = await PopupControl.OkCancelAlert("バナーリンク", "外部サイト「" + url + "」を開きますか？", "OK", "キャンセル");
                if (bRet == true)
                {
                    // DependencyService resolves the platform's IWebBrowser, so the opening itself
                    // is platform-specific.
                    IWebBrowser browser = DependencyService.Get<IWebBrowser>();
                    browser.Open(uri);
                }
            }
            catch(Exception ex)
            {
                // Since the method is async void, callers cannot await it or see its exceptions,
                // so failures end here as a warning.
                ALog.Warning(ex.Message);
            }
        }

        public MetaImageData MetaData
        {
            get{ return mImageData; }
        }
    }
}
