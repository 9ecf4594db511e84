// Stand-in for LibVLCSharp.Forms' Android renderer registration: VideoView draws nothing here, so
// there is no renderer to register.
namespace LibVLCSharp.Forms.Shared
{
    public static class LibVLCSharpFormsRenderer
    {
        public static void Init()
        {
        }
    }
}
