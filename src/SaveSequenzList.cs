using System.Collections.ObjectModel;

namespace RGBMatrix
{
    /// <summary>
    /// Der Inhalt einer gespeicherten Sequenzliste (XML-Datei und AutoSave): die Sequenzen und der FS20 Modus.
    /// </summary>
    public class SaveSequenzList
    {
        /// <summary>
        /// Die Liste der Sequenzen.
        /// </summary>
        public ObservableCollection<Sequenz> SequenzList { get; set; }

        /// <summary>
        /// true: FS20RGB-SA Controller, false: RGBMM8x8 Controller.
        /// </summary>
        public bool FS20Mode { get; set; }
    }
}
