// Stand-in for LibVLCSharp.Forms' LifecycleMessage: the MessagingCenter sender type for the app's
// OnStart/OnResume/OnSleep notices to video views.
namespace LibVLCSharp.Forms.Shared
{
    public class LifecycleMessage
    {
    }
}
