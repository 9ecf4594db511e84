// Stand-in for ZXing.Net.Mobile.Forms' Android setup: the scanner's camera is the Forms renderer
// stand-in, which needs no setup.
namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}
