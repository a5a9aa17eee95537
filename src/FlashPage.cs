using System.Linq;

namespace RGBMatrix
{
    /// <summary>
    /// Eine Page des Flash Speichers im Controller mit ihrer Nummer und ihren Bytes.
    /// </summary>
    public class FlashPage
    {
        /// <summary>
        /// Anlegen einer Page.
        /// </summary>
        /// <param name="pageID">Nummer der Page im Flash Speicher</param>
        /// <param name="pageBytes">Die Bytes der Page: 528 zum Schreiben, 529 (Antwortbyte und 528 Bytes) wenn gelesen</param>
        public FlashPage(int pageID, byte[] pageBytes)
        {
            PageID = pageID;
            PageBytes = pageBytes;
        }

        /// <summary>
        /// Die Nummer der Page im Flash Speicher.
        /// </summary>
        public int PageID { get; set; }

        /// <summary>
        /// Die Bytes der Page, so wie sie übergeben wurden.
        /// </summary>
        public byte[] PageBytes { get; set; }

        /// <summary>
        /// Gleich sind Pages mit den gleichen Bytes.
        /// </summary>
        public bool Equals(FlashPage other)
        {
            return other != null && PageBytes.SequenceEqual(other.PageBytes);
        }
    }
}
