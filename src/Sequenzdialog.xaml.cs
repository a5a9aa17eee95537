using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RGBMatrix
{
    /// <summary>
    /// Interaktionslogik für SequenzDialog.xaml
    /// </summary>
    public partial class SequenzDialog : Window
    {
        /// <summary>
        /// Der DependencyProperty für den Sequenznamen.
        /// </summary>
        public static readonly DependencyProperty SequenzNameProperty =
            DependencyProperty.Register("SequenzName", typeof(string), typeof(SequenzDialog),
            new UIPropertyMetadata("Unbenannt"));

        /// <summary>
        /// Der DependencyProperty für die Anzahl an Wiederholungen.
        /// </summary>
        public static readonly DependencyProperty SequenzRepetitionProperty =
            DependencyProperty.Register("SequenzRepetition", typeof(int), typeof(SequenzDialog),
            new UIPropertyMetadata(1));

        /// <summary>
        /// Der DependencyProperty für den Löschwert.
        /// </summary>
        public static readonly DependencyProperty SequenzDeletedProperty =
            DependencyProperty.Register("SequenzDeleted", typeof(bool), typeof(SequenzDialog),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Der DependencyProperty für den Next Wert.
        /// </summary>
        public static readonly DependencyProperty SequenzNextProperty =
            DependencyProperty.Register("SequenzNext", typeof(bool), typeof(SequenzDialog),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Der DependencyProperty für den Sequenzintervall.
        /// </summary>
        public static readonly DependencyProperty SequenzIntervallProperty =
            DependencyProperty.Register("SequenzIntervall", typeof(int), typeof(SequenzDialog),
            new UIPropertyMetadata(80));

        /// <summary>
        /// Der DependencyProperty für den zu bearbeitenden FS20 Befehl.
        /// </summary>
        public static readonly DependencyProperty SequenzFS20CommandProperty =
            DependencyProperty.Register("SequenzFS20Command", typeof(FS20Command), typeof(SequenzDialog),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Der DependencyProperty für die FS20 Liste aus dem RGBMatrix Gerät.
        /// </summary>
        public static readonly DependencyProperty FS20CommandListProperty =
            DependencyProperty.Register("FS20CommandList", typeof(ObservableCollection<FS20Command>), typeof(SequenzDialog),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Der DependencyProperty für den FS20 Modus.
        /// </summary>
        public static readonly DependencyProperty FS20ModeProperty =
            DependencyProperty.Register("FS20Mode", typeof(bool), typeof(SequenzDialog),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Der DependencyProperty für die Wiederholungszahl des normalen Modes.
        /// </summary>
        public static readonly DependencyProperty TempRepetition1Property =
            DependencyProperty.Register("TempRepetition1", typeof(int), typeof(SequenzDialog),
            new UIPropertyMetadata(1));

        /// <summary>
        /// Der DependencyProperty für die Wiederholungszahl der Next Sequenz.
        /// </summary>
        public static readonly DependencyProperty TempRepetition2Property =
            DependencyProperty.Register("TempRepetition2", typeof(int), typeof(SequenzDialog),
            new UIPropertyMetadata(1));

        /// <summary>
        /// Der DependencyProperty für die Sequenzintervall.
        /// </summary>
        public static readonly DependencyProperty IntervallStringProperty =
            DependencyProperty.Register("IntervallString", typeof(string), typeof(SequenzDialog),
            new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Neuen Sequenzdialog anlegen.
        /// </summary>
        public SequenzDialog()
        {
            InitializeComponent();
            // Bindings in the XAML refer to this window's own properties, so the window serves as
            // its own data context.
            this.DataContext = this;

            FS20CommandList = new ObservableCollection<FS20Command>();
            SequenzFS20Command = new FS20Command();
            // These validation rules receive the dialog itself, so they are attached here in code
            // rather than in XAML.
            BindingRepetition1.ValidationRules.Add(new RepetitionExpression(this));
            BindingRepetition2.ValidationRules.Add(new RepetitionExpression(this));
            BindingAdress.ValidationRules.Add(new FS20Expression(this));
            BindingHouseCode.ValidationRules.Add(new FS20Expression(this));
            // Checking this button raises Checked and runs SetRepetition. That only works after
            // InitializeComponent has created the text boxes.
            RadioButtonRepeat1.IsChecked = true;
            FillCommands();
        }

        /// <summary>
        /// Name der Sequenz.
        /// </summary>
        public string SequenzName
        {
            get
            {
                return (string)GetValue(SequenzNameProperty);
            }
            set
            {
                SetValue(SequenzNameProperty, value);
            }
        }

        /// <summary>
        /// Delete Flag der Sequenz.
        /// </summary>
        public bool SequenzDeleted
        {
            get
            {
                return (bool)GetValue(SequenzDeletedProperty);
            }
            set
            {
                SetValue(SequenzDeletedProperty, value);
            }
        }

        /// <summary>
        /// Next Flag der Sequenz.
        /// </summary>
        public bool SequenzNext
        {
            get
            {
                return (bool)GetValue(SequenzNextProperty);
            }
            set
            {
                SetValue(SequenzNextProperty, value);
            }
        }

        /// <summary>
        /// Wiederholungsflag der Sequenz.
        /// </summary>
        public int SequenzRepetition
        {
            get
            {
                return (int)GetValue(SequenzRepetitionProperty);
            }
            set
            {
                SetValue(SequenzRepetitionProperty, value);

                // Keeps the radio buttons in step with the value: 0, 62 and 63 are special modes,
                // and every other value is a count. SequenzNext must be set before this property,
                // because it decides whether the count goes to the Next option or to the plain
                // repeat option.
                if (value == 0)
                {
                    RadioButtonRepeat0.IsChecked = true;
                }
                else if (value == 62)
                {
                    RadioButtonRepeat62.IsChecked = true;
                }
                else if (value == 63)
                {
                    RadioButtonRepeat63.IsChecked = true;
                }
                else
                {
                    if (SequenzNext)
                    {
                        RadioButtonRepeat61.IsChecked = true;
                        // Both text boxes are loaded so that switching between the two count modes
                        // keeps the same number.
                        TempRepetition2 = value;
                        TempRepetition1 = value;
                    }
                    else
                    {
                        RadioButtonRepeat1.IsChecked = true;
                        TempRepetition2 = value;
                        TempRepetition1 = value;
                    }
                }
            }
        }

        /// <summary>
        /// Intervallgeschwindigkeit der Sequenz. Mindestens eine 25 Hz Anzeige (40 ms). D.h. Wartewerte sind 40, 80, 120, ...
        /// </summary>
        public int SequenzIntervall
        {
            get
            {
                // Rounds to the nearest multiple of 40 and writes the result back. Example: 95
                // becomes 80, and 110 becomes 120.
                int tempInt = (int)GetValue(SequenzIntervallProperty);

                // Im Setter muss alles durch 40 ohne Rest teilbar sein.
                if (tempInt % 40 != 0 && tempInt % 40 >= 20)
                {
                    tempInt = tempInt - (tempInt % 40) + 40;
                }
                else if (tempInt % 40 != 0 && tempInt % 40 < 20)
                {
                    tempInt = tempInt - (tempInt % 40);
                }
                SetValue(SequenzIntervallProperty, tempInt);

                return tempInt;
            }
            set
            {
                int tempInt = value;
                // Example: 130 becomes 120 and 150 becomes 160. A value that is exactly 20 above a
                // multiple of 40 rounds up, as in the getter.
                if (tempInt % 40 != 0 && tempInt % 40 >= 20)
                {
                    tempInt = tempInt - (tempInt % 40) + 40;
                }
                else if (tempInt % 40 != 0 && tempInt % 40 < 20)
                {
                    tempInt = tempInt - (tempInt % 40);
                }
                SetValue(SequenzIntervallProperty, tempInt);
            }
        }

        /// <summary>
        /// FS20 Daten der Sequenz.
        /// </summary>
        public FS20Command SequenzFS20Command
        {
            get
            {
                return (FS20Command)GetValue(SequenzFS20CommandProperty);
            }
            set
            {
                SetValue(SequenzFS20CommandProperty, value);
            }
        }

        /// <summary>
        /// Liste mit den FS20 Werten des Rechners.
        /// </summary>
        public ObservableCollection<FS20Command> FS20CommandList
        {
            get
            {
                return (ObservableCollection<FS20Command>)GetValue(FS20CommandListProperty);
            }
            set
            {
                SetValue(FS20CommandListProperty, value);

                // The list appears only if FS20Mode is already set when the list is assigned.
                // Setting FS20Mode later does not show it.
                if (value.Count > 0 && FS20Mode)
                {
                    ListViewFS20Commands.Visibility = Visibility.Visible;
                    RectangleFS20Commands.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Flag ob FS20 Sequenz oder normal.
        /// </summary>
        public bool FS20Mode
        {
            get
            {
                return (bool)GetValue(FS20ModeProperty);
            }
            set
            {
                SetValue(FS20ModeProperty, value);
            }
        }

        /// <summary>
        /// Wiederholungswert normaler Modus
        /// </summary>
        public int TempRepetition1
        {
            get
            {
                return (int)GetValue(TempRepetition1Property);
            }
            set
            {
                SetValue(TempRepetition1Property, value);
            }
        }

        /// <summary>
        /// Wiederholungswert Next Modus
        /// </summary>
        public int TempRepetition2
        {
            get
            {
                return (int)GetValue(TempRepetition2Property);
            }
            set
            {
                SetValue(TempRepetition2Property, value);
            }
        }

        /// <summary>
        /// Texlabel für Intervallwert
        /// </summary>
        public string IntervallString
        {
            get
            {
                return (string)GetValue(IntervallStringProperty);
            }
            set
            {
                SetValue(IntervallStringProperty, value);
            }
        }

        /// <summary>
        /// Eventhandler des Rückgabebuttons.
        /// </summary>
        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            if (Validator.IsValid(this))
            {

                // SetRepetition must run before Close so the number typed into the enabled text
                // box is copied into SequenzRepetition.
                DialogResult = true;
                SetRepetition();

                // Bugfix: Wenn Combo keine Änderung hat, wird der Command nicht aktualisiert
                if (SequenzFS20Command != null)
                {
                    // The combo box binding updates only CommandString, so the numeric command is
                    // rebuilt from it here. Otherwise an unchanged selection would keep a stale
                    // Command value.
                    SequenzFS20Command.Command = FS20Command.StringToCommand(SequenzFS20Command.CommandString);
                }

                Close();
            }
            else
            {
                TransferDialog td = new TransferDialog();
                td.Owner = this;
                td.Message = "Bitte überprüfen Sie den Inhalt der Eingabefelder.\r\nMindestens eines der Datenfelder weist einen ungültigen Wert auf.";
                td.ShowDialog();
            }
        }

        /// <summary>
        /// Eventhandler des Rückgabebuttons.
        /// </summary>
        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Beim Öffnen des Dialoges müssen alle existierenden Kommandos aufgelistet werden.
        /// </summary>
        private void FillCommands()
        {
            ComboBoxCommand.Items.Clear();
            // Offers only the codes 0 to 31 that CommandToString knows. Unknown codes return a
            // text beginning with "unbekannter" and are left out.
            for (byte counter = 0; counter < 32; counter++)
            {
                string temp = FS20Command.CommandToString(counter);
                if (!temp.StartsWith("unbekannter"))
                {
                    ComboBoxCommand.Items.Add(temp);
                }
            }

            // Spezielle Firmware Funktionen
            ComboBoxCommand.Items.Add(FS20Command.CommandToString(255));
        }

        /// <summary>
        /// Auslesen der letzten empfangenen FS20 Kommandos. Lagert die FS20 Kommandos in die Klassenvariable
        /// und übergibt diese Liste auch an die Listanzeige.
        /// </summary>
        private void ButtonLoadFS20Commands_Click(object sender, RoutedEventArgs e)
        {
            bool success = false;
            // Only FS20RGB-SA devices (product ID MainWindows.PID1) can be chosen. Null means the
            // user picked no device.
            SiUSBXpDevice myConnectedDevice = SiUSBXPDeviceChooser.GetDeviceFromChooser(new List<ushort>() { MainWindows.PID1 }, Owner);
            if (myConnectedDevice != null && myConnectedDevice.IsConnected)
            {
                try
                {
                    // The display is stopped before the request is sent. The finally block
                    // restarts it and disconnects in every case, even when stopping fails or an
                    // exception occurs.
                    if(success = MainWindows.StopDisplay(myConnectedDevice))
                    {
                        System.Threading.Thread.Sleep(10);
                        // Sende Kommando mit Länge an RGB
                        byte[] temp = new byte[5];
                        // Request code 0x46. A valid reply starts with the same code, followed by
                        // 500 bytes of stored commands.
                        temp[0] = 0x46;
                        temp = myConnectedDevice.CommunicateToDevice(temp, 0, 501);

                        // Letztes Kommando muss die eigene ID haben
                        if ((temp != null) && (temp[0] == 0x46) && (temp[0] != (byte)ANSWER.NO))
                        {
                            success = true;
                            FS20CommandList = new ObservableCollection<FS20Command>();
                            // The reply is split into 5-byte records: 501 bytes give one header
                            // byte plus 100 commands.
                            for (int counter = 1; counter < temp.Length; counter += 5)
                            {
                                byte[] commandTemp = new byte[5];
                                commandTemp[0] = temp[counter];
                                commandTemp[1] = temp[counter + 1];
                                commandTemp[2] = temp[counter + 2];
                                commandTemp[3] = temp[counter + 3];
                                commandTemp[4] = temp[counter + 4];
                                FS20CommandList.Add(FS20Command.BytesToFS20Command(commandTemp));
                            }
                        }
                        else
                        {
                            success = false;
                        }
                    }
                }
                catch
                {
                    // Any communication error counts as failure and shows the error dialog below
                    // instead of leaving the method.
                    success = false;
                }
                finally
                {
                    System.Threading.Thread.Sleep(10);
                    MainWindows.StartDisplay(myConnectedDevice);
                    myConnectedDevice.Disconnect();
                }

                if (success)
                {
                    if (FS20CommandList.Count > 0 && FS20Mode)
                    {
                        ListViewFS20Commands.Visibility = Visibility.Visible;
                        RectangleFS20Commands.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    TransferDialog td = new TransferDialog();
                    td.Owner = this;
                    td.Message = "Beim Auslesen der zuletzt empfangenen FS20 Befehle ist ein Fehler aufgetreten.\r\nBitte überprüfen Sie die Verbindung zum Gerät.\r\nFunktion nur bei angeschlossenem FS20 RGBSA möglich.";
                    td.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Eventhandler wenn Radio Button geändert wird.
        /// </summary>
        private void RadioButtonRepeat_Checked(object sender, RoutedEventArgs e)
        {
            SetRepetition();
        }

        /// <summary>
        /// Setze Wiederholung auf den gewünschten Modus.
        /// </summary>
        private void SetRepetition()
        {
            // All options start reset. The checked option then sets Next, enables its own text box
            // and fixes the repetition value.
            SequenzNext = false;
            textBoxRepeat1.IsEnabled = false;
            textBoxRepeat2.IsEnabled = false;
            if ((bool)RadioButtonRepeat1.IsChecked)
            {
                textBoxRepeat1.IsEnabled = true;
                SequenzRepetition = TempRepetition1;
            }
            else if ((bool)RadioButtonRepeat61.IsChecked)
            {
                SequenzNext = true;
                textBoxRepeat2.IsEnabled = true;
                SequenzRepetition = TempRepetition2;
            }
            else if ((bool)RadioButtonRepeat62.IsChecked)
            {
                SequenzRepetition = 62;
            }
            else if ((bool)RadioButtonRepeat63.IsChecked)
            {
                SequenzRepetition = 63;
            }
            else if ((bool)RadioButtonRepeat0.IsChecked)
            {
                SequenzRepetition = 0;
            }
        }

        /// <summary>
        /// Einfache Eventhandler für Keydown. Enter akzeptiert Änderungen, ESC verwirft Änderungen.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter / Return Key gedrückt
                if (this.button1.IsEnabled && Validator.IsValid(this))
                {

                    // Same steps as the OK button, including the validation check. It also
                    // requires the OK button to be enabled.
                    DialogResult = true;
                    SetRepetition();

                    // Bugfix: Wenn Combo keine Änderung hat, wird der Command nicht aktualisiert
                    if (SequenzFS20Command != null)
                    {
                        SequenzFS20Command.Command = FS20Command.StringToCommand(SequenzFS20Command.CommandString);
                    }

                    Close();
                }
            }
            else if (e.Key == Key.Escape)
            {
                // ESC gedrückt
                DialogResult = false;
                Close();
            }
        }

        /// <summary>
        /// Übernehme aktuellen Sequenzstatus von der FS20 Command Liste.
        /// </summary>
        private void ListViewFS20Commands_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView senderList = (ListView)sender;
            FS20Command temp = (FS20Command)senderList.SelectedItem;
            if (temp != null)
            {
                // A new object is assigned instead of changing the selected entry, so the list
                // entry stays untouched and the bindings on SequenzFS20Command pick up the new
                // values.
                SequenzFS20Command = new FS20Command();
                SequenzFS20Command.HouseCode = temp.HouseCode;
                SequenzFS20Command.Adress = temp.Adress;
                SequenzFS20Command.Command = temp.Command;
                SequenzFS20Command.CommandString = temp.CommandString;
            }
        }

        /// <summary>
        /// Setze Intervallangabe auf den totalen Wert, welcher aus den Dreierpaketen ausgelesen wird.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double intervall = ((Slider)sender).Value;
            // Same rounding as in SequenzIntervall, so the text shows the stored value. Example:
            // 80 ms shows "80 ms bzw. 12.50 Hz".
            if (intervall % 40 != 0 && intervall % 40 > 20)
            {
                intervall = intervall - (intervall % 40) + 40;
            }
            else if (intervall % 40 != 0 && intervall % 40 < 20)
            {
                intervall = (intervall - (intervall % 40));
            }

            this.SequenzIntervall = (int)intervall;
            this.IntervallString = intervall + " ms bzw. " + (1000 / intervall).ToString("F") + " Hz";
        }

        /// <summary>
        /// Ziehen des Dialoges an jeder freien Stelle möglich.
        /// </summary>
        private void Ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The window has no title bar, so the background rectangle serves as the drag handle.
            DragMove();
        }
    }
}
