// Stand-in for GifComponents.AnimatedGifEncoder: collects frames and writes them as an animated GIF
// through SixLabors.ImageSharp.
using System.Collections.Generic;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.PixelFormats;

namespace GifComponents
{
    /// <summary>
    /// Schreibt die hinzugefügten Bilder der Reihe nach als animiertes GIF.
    /// </summary>
    public class AnimatedGifEncoder
    {
        /// <summary>
        /// Anzeigedauer jedes Bildes in Hundertstelsekunden.
        /// </summary>
        private const int FrameDelay = 10;

        private readonly List<GifFrame> frames = new List<GifFrame>();

        /// <summary>
        /// Die Größe des GIF; jedes Bild wird darauf skaliert.
        /// </summary>
        public System.Drawing.Size LogicalScreenSize { get; set; }

        /// <summary>
        /// Wie oft die Animation wiederholt wird; 0 wiederholt sie endlos.
        /// </summary>
        public int RepeatCount { get; set; }

        /// <summary>
        /// Wie die Farbtabellen angelegt werden.
        /// </summary>
        public ColourTableStrategy ColourTableStrategy { get; set; }

        /// <summary>
        /// Fügt ein Bild am Ende der Animation an.
        /// </summary>
        public void AddFrame(GifFrame frame)
        {
            frames.Add(frame);
        }

        /// <summary>
        /// Schreibt die Animation in die Datei.
        /// </summary>
        public void WriteToFile(string fileName)
        {
            int width = LogicalScreenSize.Width;
            int height = LogicalScreenSize.Height;
            using (Image<Rgba32> gif = new Image<Rgba32>(width, height))
            {
                gif.Metadata.GetGifMetadata().RepeatCount = (ushort)RepeatCount;
                foreach (GifFrame frame in frames)
                {
                    using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(frame.Image, width, height))
                    using (Image<Rgba32> image = new Image<Rgba32>(width, height))
                    {
                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++)
                            {
                                System.Drawing.Color color = bitmap.GetPixel(x, y);
                                image[x, y] = new Rgba32(color.R, color.G, color.B, color.A);
                            }
                        }
                        image.Frames.RootFrame.Metadata.GetGifMetadata().FrameDelay = FrameDelay;
                        gif.Frames.AddFrame(image.Frames.RootFrame);
                    }
                }
                // The empty first frame only carried the size.
                gif.Frames.RemoveFrame(0);
                GifColorTableMode mode = ColourTableStrategy == ColourTableStrategy.UseLocal ? GifColorTableMode.Local : GifColorTableMode.Global;
                gif.SaveAsGif(fileName, new GifEncoder() { ColorTableMode = mode });
            }
        }
    }
}
