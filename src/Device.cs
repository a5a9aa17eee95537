namespace RGBMatrix
{
    /// <summary>
    /// Ein über den USB Treiber gefundener Controller.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Die Nummer des Gerätes beim Treiber, mit der es geöffnet wird.
        /// </summary>
        public uint Number { get; set; }

        /// <summary>
        /// Die Seriennummer des Gerätes.
        /// </summary>
        public string Serial { get; set; }

        /// <summary>
        /// Die Beschreibung des Gerätes.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Die Hersteller ID.
        /// </summary>
        public ushort VID { get; set; }

        /// <summary>
        /// Die Produkt ID.
        /// </summary>
        public ushort PID { get; set; }
    }
}
