using System.ComponentModel;

namespace RGBMatrix
{
    /// <summary>
    /// Ein FS20 Befehl aus Hauscode, Adresse und Befehlscode. Er löst eine Sequenz aus bzw. wird von ihr gesendet
    /// und wird mit jeder Sequenz im XML gespeichert.
    /// </summary>
    public class FS20Command : INotifyPropertyChanged
    {
        /// <summary>
        /// Die Namen der FS20 Befehlscodes 0x00 bis 0x1F.
        /// </summary>
        private static readonly string[] CommandNames = new string[]
        {
            "Aus",
            "Dimmen auf 6,25 %",
            "Dimmen auf 12,5 %",
            "Dimmen auf 18,75 %",
            "Dimmen auf 25 %",
            "Dimmen auf 31,25 %",
            "Dimmen auf 37,5 %",
            "Dimmen auf 43,75 %",
            "Dimmen auf 50 %",
            "Dimmen auf 56,25 %",
            "Dimmen auf 62,5 %",
            "Dimmen auf 68,75 %",
            "Dimmen auf 75 %",
            "Dimmen auf 81,25 %",
            "Dimmen auf 87,5 %",
            "Dimmen auf 93,75 %",
            "Ein (100 %)",
            "Ein (alter Wert)",
            "Umschalten",
            "Heller dimmen",
            "Dunkler dimmen",
            "Heller und dunkler dimmen",
            "Timer programmieren",
            "Status senden",
            "Aus für Timerzeit",
            "Ein (100 %) für Timerzeit, danach aus",
            "Ein (alter Wert) für Timerzeit, danach aus",
            "Reset",
            "Rampenzeit Einschalten",
            "Rampenzeit Ausschalten",
            "Ein (alter Wert) für Timerzeit, danach vorheriger Zustand",
            "Ein (100 %) für Timerzeit, danach vorheriger Zustand"
        };

        /// <summary>
        /// Der Name der speziellen Firmware Funktion des Controllers (Code 255).
        /// </summary>
        private const string SpecialFunctionName = "Spezielle Firmware Funktion";

        private int houseCode;
        private int adress;
        private byte command;
        private string commandString;

        /// <summary>
        /// Anlegen eines neuen Befehls mit Hauscode 11111111, Adresse 1111 und dem Befehl "Aus".
        /// </summary>
        public FS20Command()
        {
            HouseCode = 11111111;
            Adress = 1111;
            Command = 0;
            CommandString = CommandToString(0);
        }

        /// <summary>
        /// Wird bei jeder Änderung eines Feldes ausgelöst, damit die Eingabefelder des Sequenzdialoges folgen.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Der Hauscode in FS20 Schreibweise: 8 Ziffern von 1 bis 4.
        /// </summary>
        public int HouseCode
        {
            get { return houseCode; }
            set { houseCode = value; OnPropertyChanged("HouseCode"); }
        }

        /// <summary>
        /// Die Adresse in FS20 Schreibweise: 4 Ziffern von 1 bis 4.
        /// </summary>
        public int Adress
        {
            get { return adress; }
            set { adress = value; OnPropertyChanged("Adress"); }
        }

        /// <summary>
        /// Der Befehlscode.
        /// </summary>
        public byte Command
        {
            get { return command; }
            set { command = value; OnPropertyChanged("Command"); }
        }

        /// <summary>
        /// Der Text zum Befehlscode, wie ihn CommandToString liefert.
        /// </summary>
        public string CommandString
        {
            get { return commandString; }
            set { commandString = value; OnPropertyChanged("CommandString"); }
        }

        /// <summary>
        /// Liefert den deutschen Namen eines Befehlscodes. Unbekannte Codes ergeben einen Text, der mit
        /// "unbekannter" beginnt.
        /// </summary>
        public static string CommandToString(byte command)
        {
            if (command < CommandNames.Length)
            {
                return CommandNames[command];
            }
            if (command == 255)
            {
                return SpecialFunctionName;
            }
            return "unbekannter Befehl " + command;
        }

        /// <summary>
        /// Liefert den Befehlscode zu einem Namen aus CommandToString.
        /// </summary>
        public static byte StringToCommand(string commandString)
        {
            if (commandString == SpecialFunctionName)
            {
                return 255;
            }
            int index = System.Array.IndexOf(CommandNames, commandString);
            return index < 0 ? (byte)0 : (byte)index;
        }

        /// <summary>
        /// Erstellt einen Befehl aus 4 Bytes (oder einem 5 Byte Eintrag der empfangenen Befehle, dessen letztes
        /// Byte nicht zum Befehl gehört): Bytes 0 und 1 Hauscode, Byte 2 Adresse, Byte 3 Befehl. Jede Ziffer d
        /// steht als 2 Bit Wert d - 1, die erste Ziffer in den oberen Bits.
        /// </summary>
        public static FS20Command BytesToFS20Command(byte[] values)
        {
            FS20Command result = new FS20Command();
            result.HouseCode = BitsToDigits(values[0] * 256 + values[1], 8);
            result.Adress = BitsToDigits(values[2], 4);
            result.Command = values[3];
            result.CommandString = CommandToString(values[3]);
            return result;
        }

        /// <summary>
        /// Wandelt den Befehl in die 4 Bytes um, die BytesToFS20Command liest.
        /// </summary>
        public byte[] FS20CommandToBytes()
        {
            int houseBits = DigitsToBits(HouseCode, 8);
            return new byte[] { (byte)(houseBits / 256), (byte)(houseBits % 256), (byte)DigitsToBits(Adress, 4), Command };
        }

        /// <summary>
        /// Gleich sind Befehle mit gleichem Hauscode, gleicher Adresse und gleichem Befehlscode.
        /// </summary>
        public bool Equals(FS20Command other)
        {
            return other != null && HouseCode == other.HouseCode && Adress == other.Adress && Command == other.Command;
        }

        /// <summary>
        /// Macht aus einer Zahl mit Ziffern von 1 bis 4 je Ziffer 2 Bits, die erste Ziffer zuoberst.
        /// </summary>
        private static int DigitsToBits(int value, int digits)
        {
            int bits = 0;
            int divisor = 1;
            for (int i = 1; i < digits; i++)
            {
                divisor *= 10;
            }
            for (; divisor > 0; divisor /= 10)
            {
                bits = bits * 4 + (value / divisor) % 10 - 1;
            }
            return bits;
        }

        /// <summary>
        /// Umkehrung von DigitsToBits.
        /// </summary>
        private static int BitsToDigits(int bits, int digits)
        {
            int value = 0;
            for (int i = digits - 1; i >= 0; i--)
            {
                value = value * 10 + ((bits >> (2 * i)) & 3) + 1;
            }
            return value;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
