// Stand-in for Rg.Plugins.Popup's Android entry point: popups are kept by PopupNavigation and shown by
// the Forms renderer stand-in, so there is nothing to hook into the activity.
using Android.Content;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(Context context)
        {
        }
    }
}
