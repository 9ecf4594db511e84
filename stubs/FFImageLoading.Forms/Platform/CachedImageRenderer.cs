// Stand-in for FFImageLoading.Forms' Android renderer registration: CachedImage loads by itself here,
// so there is no renderer to register.
namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}
