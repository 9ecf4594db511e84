// Stand-in for ZXing.Net.Mobile's Android permission relay: the scanner stand-in asks for no camera
// permission (the device grants them all), so no request waits for a result.
namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
