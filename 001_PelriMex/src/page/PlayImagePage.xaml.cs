/*
 * Shows one image file from the given path and passes the image view to the base page as
 * TargetView.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelriMex.page
{
    /// <summary>
    /// 静止画表示（ピンチで拡大、パンで移動、タップでステータスバー表示）
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlayImagePage : APlayPage
    {
        public PlayImagePage(string filename)
        {
            InitializeComponent();

            mImage.Source = ImageSource.FromFile(filename);
            TargetView = mImage;
        }
    }
}
