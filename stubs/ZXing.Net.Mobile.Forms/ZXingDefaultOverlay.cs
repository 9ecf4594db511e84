// Stand-in for ZXing.Net.Mobile.Forms' ZXingDefaultOverlay: the frame drawn over the camera preview;
// it has nothing to show on a text screen.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingDefaultOverlay : Grid
    {
    }
}
