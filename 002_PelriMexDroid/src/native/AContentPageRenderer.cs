/*
 * Registered as the renderer for every ContentPage. Each time a page's window visibility changes,
 * it sets MainActivity.Self's requested orientation: free rotation for visible PlayMoviePage and
 * PlayImagePage, and portrait in every other case.
 */
using Android.Content;
using Android.Content.PM;
using Android.Views;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using PelriMex.page;

[assembly: ExportRenderer(typeof(ContentPage), typeof(PelriMex.Droid.native.AContentPageRenderer))]
namespace PelriMex.Droid.native
{
    public class AContentPageRenderer : PageRenderer
    {
        private global::Android.Content.PM.ScreenOrientation _previousOrientation = global::Android.Content.PM.ScreenOrientation.Unspecified;

        public AContentPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);

        }

        protected override void OnWindowVisibilityChanged(ViewStates visibility)
        {
            base.OnWindowVisibilityChanged(visibility);
            // Only a window that has become visible can unlock rotation. Gone or invisible states
            // fall through to portrait.
            if (visibility == ViewStates.Visible)
            {
                if (this.Element is PlayMoviePage || this.Element is PlayImagePage)
                {
                    // FullUser lets the sensor choose any orientation unless the user has locked
                    // rotation. The early return skips the portrait lock below.
                    MainActivity.Self.RequestedOrientation = global::Android.Content.PM.ScreenOrientation.FullUser;
                    return;
                }
            }
            // This line is reached for visible pages of other types and for any non-visible state
            // of any page, including the two media pages.
            MainActivity.Self.RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;
        }
    }
}
