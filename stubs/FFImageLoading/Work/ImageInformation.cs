// Stand-in for FFImageLoading's ImageInformation: the pixel size of a loaded image, as read from its header.
namespace FFImageLoading.Work
{
    public class ImageInformation
    {
        public ImageInformation(int width, int height)
        {
            CurrentWidth = width;
            CurrentHeight = height;
        }

        public int CurrentWidth { get; }
        public int CurrentHeight { get; }
    }
}
