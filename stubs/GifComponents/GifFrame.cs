// Stand-in for GifComponents.GifFrame: one frame of an animated GIF.
namespace GifComponents
{
    /// <summary>
    /// Ein Bild eines animierten GIF.
    /// </summary>
    public class GifFrame
    {
        /// <summary>
        /// Anlegen eines Bildes.
        /// </summary>
        /// <param name="image">Das Bild</param>
        public GifFrame(System.Drawing.Image image)
        {
            Image = image;
        }

        /// <summary>
        /// Das Bild.
        /// </summary>
        internal System.Drawing.Image Image { get; private set; }
    }
}
