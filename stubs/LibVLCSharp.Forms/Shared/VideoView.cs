// Stand-in for LibVLCSharp.Forms' VideoView: the view a MediaPlayer plays into; playback itself is
// LibVLCSharp core, and the view draws nothing here.
using LibVLCSharp.Shared;
using Xamarin.Forms;

namespace LibVLCSharp.Forms.Shared
{
    public class VideoView : View
    {
        public static readonly BindableProperty MediaPlayerProperty = BindableProperty.Create(
            nameof(MediaPlayer), typeof(MediaPlayer), typeof(VideoView), null);

        public MediaPlayer MediaPlayer
        {
            get => (MediaPlayer)GetValue(MediaPlayerProperty);
            set => SetValue(MediaPlayerProperty, value);
        }
    }
}
