/*
 * Value type holding an image's original size, scaled size and X and Y scale factors; the
 * constructor starts unscaled, sizes equal and factors 1.
 */
namespace Evernote.UI.Controllers
{
    public struct ThumbnailArgs
    {
        public int Width;
        public int Height;

        public int ScaledWidth;
        public int ScaledHeight;

        public double ScaleX;
        public double ScaleY;

        public ThumbnailArgs(int width, int height)
        {
            Width = width;
            Height = height;

            ScaledWidth = width;
            ScaledHeight = height;

            ScaleY = 1;
            ScaleX = 1;
        }
    }
}
