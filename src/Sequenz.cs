using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;

namespace RGBMatrix
{
    /// <summary>
    /// Die Sequenz ist ein Element zu Abspielen einer Bilder- und Aktionsliste und beinhaltet sowohl Informationen über
    /// die zu zeigende Bildersequenz, als auch Informationen über die auszuführende FS20-Aktion.
    /// </summary>
    public class Sequenz : DependencyObject
    {
        /// <summary>
        /// Die Länge einer kompletten Sequenzdatei.
        /// </summary>
        public const int SequenzLength = 32;

        /// <summary>
        /// Der DependencyProperty für die Name.
        /// </summary>
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(string), typeof(Sequenz),
            new UIPropertyMetadata("Unbenannt"));

        /// <summary>
        /// Der DependencyProperty für die ID.
        /// </summary>
        public static readonly DependencyProperty IDProperty =
            DependencyProperty.Register("ID", typeof(int), typeof(Sequenz),
            new UIPropertyMetadata(-1));

        /// <summary>
        /// Der DependencyProperty für die Deleted Kennung.
        /// </summary>
        public static readonly DependencyProperty DeletedProperty =
            DependencyProperty.Register("Deleted", typeof(bool), typeof(Sequenz),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Der DependencyProperty für die Next Kennung.
        /// </summary>
        public static readonly DependencyProperty NextProperty =
            DependencyProperty.Register("Next", typeof(bool), typeof(Sequenz),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Der DependencyProperty für das Repetition Feld.
        /// </summary>
        public static readonly DependencyProperty RepetitionProperty =
            DependencyProperty.Register("Repetition", typeof(int), typeof(Sequenz),
            new UIPropertyMetadata(1));

        /// <summary>
        /// Der DependencyProperty für die Intervall Angabe. Gibt die Anzeigedauer eines einzelnen Bildes in ms.
        /// </summary>
        public static readonly DependencyProperty IntervallProperty =
            DependencyProperty.Register("Intervall", typeof(int), typeof(Sequenz),
            new UIPropertyMetadata(80));

        /// <summary>
        /// Der DependencyProperty für die zu sendenden FS20 Befehle.
        /// </summary>
        public static readonly DependencyProperty FS20CommandProperty =
            DependencyProperty.Register("FS20Command", typeof(FS20Command), typeof(Sequenz),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Der DependencyProperty für die Startaddresse im Sequenzdatenspeicher.
        /// </summary>
        public static readonly DependencyProperty StartAdressProperty =
            DependencyProperty.Register("StartAdress", typeof(uint), typeof(Sequenz),
            new UIPropertyMetadata((uint)0));

        /// <summary>
        /// Der DependencyProperty für die Stopaddresse im Sequenzdatenspeicher.
        /// </summary>
        public static readonly DependencyProperty StopAdressProperty =
            DependencyProperty.Register("StopAdress", typeof(uint), typeof(Sequenz),
            new UIPropertyMetadata((uint)0));

        /// <summary>
        /// Der DependencyProperty für die Bilderliste. Links stehen die letzen Bilder des Frames und
        /// rechts / unten die ersten des auszuführenden Frames.
        /// </summary>
        public static readonly DependencyProperty SequenzImageListProperty =
            DependencyProperty.Register("SequenzImageList", typeof(ObservableCollection<SequenzImage>), typeof(Sequenz),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Anlegen eines neuen Objektes. Der Konstruktor initialisiert auch die Bilderliste.
        /// Diese Liste mit den Bildern darf nur über die Methoden in der Matrix Klasse gefüllt werden.
        /// </summary>
        public Sequenz()
        {
            SequenzImageList = new ObservableCollection<SequenzImage>();
            FS20Command = new FS20Command();
        }

        /// <summary>
        /// Der Name der Sequenz.
        /// </summary>
        public string Name
        {
            get
            {
                return (string)GetValue(NameProperty);
            }
            set
            {
                SetValue(NameProperty, value);
            }
        }


        /// <summary>
        /// Die fortlauftende ID beim Matrix Framebuffer zugriff. Wichtig beim neu sortieren.
        /// </summary>
        public int ID
        {
            get
            {
                return (int)GetValue(IDProperty);
            }
            set
            {
                SetValue(IDProperty, value);
            }
        }

        /// <summary>
        /// Intervallzeit in ms. Minimum ist 40 (25 Hz).
        /// </summary>
        public int Intervall
        {
            get
            {
                return (int)GetValue(IntervallProperty);
            }
            set
            {
                SetValue(IntervallProperty, value);
            }
        }

        /// <summary>
        /// Löschkennung der Sequenz. Wenn gesetzt, wird die Sequenz nicht mehr gezeigt, taucht aber noch in der
        /// Liste der Sequenzen auf.
        /// </summary>
        public bool Deleted
        {
            get
            {
                return (bool)GetValue(DeletedProperty);
            }
            set
            {
                SetValue(DeletedProperty, value);
            }
        }

        /// <summary>
        /// Wert für die Next Steuerung. Die einzige Funktion der Sequenz ist, die Steuerung auf die nächste
        /// innerhalb der Liste zu überreichen.
        /// </summary>
        public bool Next
        {
            get
            {
                return (bool)GetValue(NextProperty);
            }
            set
            {
                SetValue(NextProperty, value);
            }
        }

        /// <summary>
        /// Sequenzwiederholungszahl oder Speziell Einstellungen, welche im Sequenzeditor genau erklärt sind.
        /// </summary>
        public int Repetition
        {
            get
            {
                return (int)GetValue(RepetitionProperty);
            }
            set
            {
                SetValue(RepetitionProperty, value);
            }
        }

        /// <summary>
        /// Die Liste mit Informationen für die zu sendenden FS20 Telegramme.
        /// </summary>
        public FS20Command FS20Command
        {
            get
            {
                return (FS20Command)GetValue(FS20CommandProperty);
            }
            set
            {
                SetValue(FS20CommandProperty, value);
            }
        }

        /// <summary>
        /// Liste aller Bilder in der Sequenz. Warning: Diese Liste muss immer nach dem Lesen der Sequenz neu sortiert
        /// werden, sonst befinden sich die Hintergrundbilder nicht am Anfang. Also oben links und den Rest absteigend.
        /// </summary>
        public ObservableCollection<SequenzImage> SequenzImageList
        {
            get
            {
                return (ObservableCollection<SequenzImage>)GetValue(SequenzImageListProperty);
            }
            set
            {
                SetValue(SequenzImageListProperty, value);
            }
        }

        /// <summary>
        /// Die erste Adresse innerhalb des Matrix Bilderspeichers. Wichtig für die Steuerung.
        /// </summary>
        public uint StartAdress
        {
            get
            {
                return (uint)GetValue(StartAdressProperty);
            }
            set
            {
                SetValue(StartAdressProperty, value);
            }
        }

        /// <summary>
        /// Die letzte Adresse innerhalb des Matrix Bilderspeichers. Wichtig für die Steuerung.
        /// </summary>
        public uint StopAdress
        {
            get
            {
                return (uint)GetValue(StopAdressProperty);
            }
            set
            {
                SetValue(StopAdressProperty, value);
            }
        }

        /// <summary>
        /// Erstellen einer neuen Sequenz aus 32 Bytes.
        /// </summary>
        /// <param name="values">Genau 32 Bytes</param>
        /// <param name="tempID">ID ist nur währende des Matrixspeicherungsorgans brauchbar</param>
        public static Sequenz GetSequenzFromBytes(byte[] values, int tempID)
        {
            // A fresh object already carries an empty FS20Command and image list; the fields below
            // overwrite only the header values, and the image list stays empty here.
            Sequenz source = new Sequenz();
            source.ID = tempID;

            // Byte 0 packs three fields: bit 7 is the delete flag, bit 6 the Next flag, bits 0 to
            // 5 the repetition count.
            if ((values[0] & 0x80) == 0x80)
                source.Deleted = true;
            else
                source.Deleted = false;

            if ((values[0] & 0x40) == 0x40)
                source.Next = true;
            else
                source.Next = false;

            // Keeps only the low six bits, so Repetition is always 0 to 63. Example: 0xC5 gives
            // Deleted, Next and Repetition 5.
            source.Repetition = (values[0] % 64);

            // Bytes 1 to 3 hold a 24-bit little-endian address. Example: 0x10, 0x02, 0x00 gives
            // 0x0210 = 528.
            source.StartAdress = values[1] + values[2] * 256u + values[3] * 65536u;

            source.StopAdress = values[4] + values[5] * 256u + values[6] * 65536u;

            // Byte 7 counts 40 ms steps starting at one step, so 0 gives 40 ms and 255 gives 10240
            // ms, the same range as the dialog slider.
            source.Intervall = ((values[7] + 1) * 40);

            // Bytes 8 to 11 hold the FS20 command in the form BytesToFS20Command reads.
            byte[] commandByteArray = new byte[4];
            commandByteArray[0] = values[8];
            commandByteArray[1] = values[9];
            commandByteArray[2] = values[10];
            commandByteArray[3] = values[11];

            source.FS20Command = FS20Command.BytesToFS20Command(commandByteArray);

            ASCIIEncoding enc = new ASCIIEncoding();

            // Bytes 12 to 31 hold the name as 20 ASCII bytes. Trailing and leading zero bytes are
            // removed, so a short name comes back without padding.
            source.Name = enc.GetString(values, 12, 20).Trim(new char[] { '\0' });

            return source;
        }

        /// <summary>
        /// Wandle aktuelle Sequenz in eine kompakte 32 Byte Liste um.
        /// </summary>
        public byte[] GetSequenzBytes()
        {
            // The array starts zeroed, so a name shorter than 20 characters leaves zero padding
            // that GetSequenzFromBytes trims away again.
            byte[] values = new byte[SequenzLength];

            int temp = 0;

            if (Deleted)
                temp += 0x80;

            if (Next)
                temp += 0x40;

            // Repetition must stay within 0 to 63. A larger value would carry into the Next or
            // Deleted bits.
            temp += Repetition;

            values[0] = (byte)temp;

            // BitConverter writes four bytes for a uint, so this fills bytes 1 to 4. The
            // StopAdress copy must come after it so that byte 4 ends up as the low byte of
            // StopAdress.
            BitConverter.GetBytes(StartAdress).CopyTo(values, 1);
            // Fills bytes 4 to 7. Byte 7 is overwritten by the interval next, so this must stay
            // before that line.
            BitConverter.GetBytes(StopAdress).CopyTo(values, 4);

            // Inverse of the decoding: 80 ms gives 1 and 40 ms gives 0. Intervall is expected to
            // be a multiple of 40 between 40 and 10240, so the result fits in one byte.
            temp = Intervall / 40 - 1;

            values[7] = (byte)temp;

            // Writes the command bytes starting at offset 8, directly after the interval byte.
            FS20Command.FS20CommandToBytes().CopyTo(values, 8);

            ASCIIEncoding enc = new ASCIIEncoding();

            // Only 20 bytes are reserved for the name, from offset 12 to 31. A longer name is cut
            // to 20 characters so the copy stays inside the array.
            if (Name.Length > 20)
                enc.GetBytes(Name.Substring(0, 20)).CopyTo(values, 12);
            else
                enc.GetBytes(Name).CopyTo(values, 12);

            return values;
        }

        /// <summary>
        /// Sequenz kopieren. Wird auch bei der Erzeugung von Hintergründen verwendet, um diese Hintergründe
        /// in der vorgegebenen Veränderung darzustellen.
        /// </summary>
        public Sequenz Clone()
        {
            Sequenz tempSequenz = new Sequenz();
            // Builds a numbered name. "Intro-3" becomes "Intro - 4", "Intro" becomes "Intro - 1",
            // and "a-b" becomes "a-b - 1", because "b" is no number.
            if (Name.Contains("-"))
            {
                tempSequenz.Name = Name.Substring(0, Name.LastIndexOf("-")).TrimEnd();
                int tempCount = 0;
                if (int.TryParse(Name.Substring(Name.LastIndexOf("-") + 1), out tempCount))
                {
                    tempCount++;
                    tempSequenz.Name += " - " + tempCount;
                }
                else
                {
                    tempSequenz.Name = Name + " - " + 1;
                }
            }
            else
            {
                tempSequenz.Name = Name + " - " + 1;
            }

            // ID, StartAdress and StopAdress are not copied. The copy keeps the defaults -1 and 0
            // until it is placed in the device memory.
            tempSequenz.Deleted = Deleted;
            tempSequenz.Intervall = Intervall;
            tempSequenz.Next = Next;
            tempSequenz.Repetition = Repetition;
            // Fields are copied one by one into the copy's own FS20Command instead of sharing the
            // reference. That way, later edits to the copy leave the source unchanged.
            tempSequenz.FS20Command.Adress = FS20Command.Adress;
            tempSequenz.FS20Command.Command = FS20Command.Command;
            tempSequenz.FS20Command.CommandString = FS20Command.CommandString;
            tempSequenz.FS20Command.HouseCode = FS20Command.HouseCode;

            // Each image is cloned rather than shared, so image edits on the copy do not reach the
            // source sequence.
            foreach (SequenzImage item in SequenzImageList)
            {
                tempSequenz.SequenzImageList.Add(item.Clone());
            }
            return tempSequenz;
        }
    }
}
