// Stand-in for GifComponents.ColourTableStrategy: the one value RGBMatrix uses.
namespace GifComponents
{
    /// <summary>
    /// Wie die Farbtabellen eines animierten GIF angelegt werden.
    /// </summary>
    public enum ColourTableStrategy
    {
        /// <summary>
        /// Jedes Bild erhält seine eigene Farbtabelle.
        /// </summary>
        UseLocal
    }
}
