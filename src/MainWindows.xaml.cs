/*
 * Runs the main editor window for 8×8 pixel image sequences: the user creates, copies, deletes,
 * reorders, imports, exports and plays sequences of images and sends them to a USB controller.
 * State sits in dependency properties bound from XAML via DataContext = this; the CurrentSequenz
 * and CurrentImage callbacks keep selection flags, paint panel and play timer in step. Most edits
 * end in AutoSave, writing the list and FS20Mode to an XML file that OpenAutoSave reloads at
 * startup. Device commands share one pattern: StopDisplay, send a command byte and payload, then
 * StartDisplay and Disconnect in finally. Flash transfers go through TransferDialog, whose results
 * are copied back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace RGBMatrix
{
    public partial class MainWindows : Window
    {
        /// <summary>
        /// die vielen Konstanten beschreiben den Speicheraufbau des RGBMatrix Controllers.
        /// der Controller hat 4096 Pages a 528 Byte; die Sequenzen beginnen ab Page 0,
        /// die Bilder ab Page 0x3D.
        /// </summary>
        public const ushort LastPicturePage = 4095;
        public const ushort FirstPicturePage = 61;
        public const ushort FirstSequencePage = 0;
        public const ushort PageLenght = 528;
        /// <summary>
        /// VID and the two PIDs identify the controller's USB device; in this file only PID1 is
        /// compared, in the constructor, where finding a device with that PID switches FS20Mode on.
        /// </summary>
        public const ushort VID = 6383;
        public const ushort PID1 = 57372;
        public const ushort PID2 = 57373;
        /// <summary>
        /// Upper limits for the whole list, not per sequence. Creating actions require the current
        /// count to be strictly below the limit, so with 999 sequences one more may be added and
        /// with 1000 none. Transfer and open only refuse counts strictly above the limit.
        /// </summary>
        private const int MaxImages = 11096;
        private const int MaxSequenz = 1000;

        /// <summary>
        /// Abhängigkeitseigenschaft für IsSequenzSelected.
        /// </summary>
        public static readonly DependencyProperty IsSequenzSelectedProperty =
            DependencyProperty.Register("IsSequenzSelected",
            typeof(bool), typeof(MainWindows), new UIPropertyMetadata(false));
        /// <summary>
        /// Abhängigkeitseigenschaft für IsImageSelected.
        /// </summary>
        public static readonly DependencyProperty IsImageSelectedProperty =
            DependencyProperty.Register("IsImageSelected",
            typeof(bool), typeof(MainWindows), new UIPropertyMetadata(false));
        /// <summary>
        /// Abhängigkeitseigenschaft für SequenzList.
        /// </summary>
        public static readonly DependencyProperty SequenzListProperty =
            DependencyProperty.Register("SequenzList", typeof(ObservableCollection<Sequenz>), typeof(MainWindows),
            new UIPropertyMetadata(null));
        /// <summary>
        /// Abhängigkeitseigenschaft für CurrentSequenz.
        /// </summary>
        public static readonly DependencyProperty CurrentSequenzProperty =
            DependencyProperty.Register("CurrentSequenz", typeof(Sequenz), typeof(MainWindows),
            new UIPropertyMetadata(null, OnSequenzChanged));
        /// <summary>
        /// Abhängigkeitseigenschaft für CurrentImage.
        /// </summary>
        public static readonly DependencyProperty CurrentImageProperty =
            DependencyProperty.Register("CurrentImage", typeof(SequenzImage), typeof(MainWindows),
            new UIPropertyMetadata(null, OnSequenzImageChanged));
        /// <summary>
        /// Abhängigkeitseigenschaft für FlashData.
        /// </summary>
        public static readonly DependencyProperty FlashDataProperty =
            DependencyProperty.Register("FlashData", typeof(ObservableCollection<FlashPage>), typeof(MainWindows),
            new UIPropertyMetadata(null));
        /// <summary>
        /// Abhängigkeitseigenschaft für FS20ReceivedCommands.
        /// </summary>
        public static readonly DependencyProperty FS20ReceivedCommandsProperty =
            DependencyProperty.Register("FS20ReceivedCommands", typeof(ObservableCollection<FS20Command>), typeof(MainWindows),
            new UIPropertyMetadata(null));
        /// <summary>
        /// Abhängigkeitseigenschaft für FS20Mode.
        /// </summary>
        public static readonly DependencyProperty FS20ModeProperty =
            DependencyProperty.Register("FS20Mode", typeof(bool), typeof(MainWindows),
            new UIPropertyMetadata(false));
        /// <summary>
        /// Abhängigkeitseigenschaft für OldSerial.
        /// </summary>
        public static readonly DependencyProperty OldSerialProperty =
            DependencyProperty.Register("OldSerial", typeof(string), typeof(MainWindows),
            new UIPropertyMetadata(string.Empty));
        /// <summary>
        /// Abhängigkeitseigenschaft für LastDeletedSequenz.
        /// </summary>
        public static readonly DependencyProperty LastDeletedSequenzProperty =
            DependencyProperty.Register("LastDeletedSequenz", typeof(Sequenz), typeof(MainWindows),
            new UIPropertyMetadata(null));
        /// <summary>
        /// gibt an, ob eine Sequenz ausgewählt ist.
        /// gültige Werte: true oder false. 
        /// </summary>
        public bool IsSequenzSelected
        {
            // OnSequenzChanged keeps this flag equal to CurrentSequenz != null, so XAML bindings
            // can enable sequence-related controls without a converter.
            get { return (bool)GetValue(IsSequenzSelectedProperty); }
            set { SetValue(IsSequenzSelectedProperty, value); }
        }
        /// <summary>
        /// gibt an, ob ein Bild ausgewählt ist.
        /// gültige Werte: true oder false. 
        /// </summary>
        public bool IsImageSelected
        {
            // OnSequenzImageChanged keeps this flag equal to CurrentImage != null and switches
            // paintPanel.IsEnabled along with it.
            get { return (bool)GetValue(IsImageSelectedProperty); }
            set { SetValue(IsImageSelectedProperty, value); }
        }
        /// <summary>
        /// Liste der Sequenzen.
        /// gültige Werte: Liste mit Sequenzen
        /// </summary>
        public ObservableCollection<Sequenz> SequenzList
        {
            // Open, read, transfer and New replace this collection outright rather than clearing
            // it, so any code that keeps a reference to the old collection must read this property
            // again after those calls.
            get { return (ObservableCollection<Sequenz>)GetValue(SequenzListProperty); }
            set { SetValue(SequenzListProperty, value); }
        }
        /// <summary>
        /// gibt die aktuelle Sequenz an.
        /// </summary>
        public Sequenz CurrentSequenz
        {
            get { return (Sequenz)GetValue(CurrentSequenzProperty); }
            set
            {
                // WPF bindings and SetValue calls go straight to the dependency property and
                // bypass this wrapper, so the scrolling below only happens when code assigns
                // through this setter.
                SetValue(CurrentSequenzProperty, value);
                // Skipping the scroll while the left button is down keeps the list from moving
                // under a click or a drag that is still in progress.
                if (Mouse.LeftButton != MouseButtonState.Pressed)
                {
                    listViewSequenzList.ScrollIntoView(CurrentSequenz);
                }
            }
        }
        /// <summary>
        /// gibt das aktuelle Bild an.
        /// </summary>
        public SequenzImage CurrentImage
        {
            get { return (SequenzImage)GetValue(CurrentImageProperty); }
            set
            {
                SetValue(CurrentImageProperty, value);
                // This is the one place in this file that hands the image to paintPanel;
                // OnSequenzImageChanged assigns through this setter so that changes arriving by
                // binding reach the panel as well.
                paintPanel.CurrentImage = CurrentImage;
                if (Mouse.LeftButton != MouseButtonState.Pressed)
                {
                    // Both lists are scrolled, so the image list and the sequence list show the
                    // current pair after keyboard actions such as paste, delete or playback.
                    listViewSequenz.ScrollIntoView(CurrentImage);
                    listViewSequenzList.ScrollIntoView(CurrentSequenz);
                }
            }
        }
        /// <summary>
        /// enthält die auf dem Controller vorhandenen Flash-Pages mit aktuellem Sync-Status.
        /// gültige Werte: Flash-Page-Liste mit allen Pages des RGBMatrix Controller
        /// </summary>
        public ObservableCollection<FlashPage> FlashData
        {
            get { return (ObservableCollection<FlashPage>)GetValue(FlashDataProperty); }
            set { SetValue(FlashDataProperty, value); }
        }
        /// <summary>
        /// enthält die vom Controller gelesenen empfangenen Sequenz-Aktivierungen
        /// gültige Werte: FS20Command-Liste aller vom Controller gelesenen Aktivierungen
        /// </summary>
        public ObservableCollection<FS20Command> FS20ReceivedCommands
        {
            get { return (ObservableCollection<FS20Command>)GetValue(FS20ReceivedCommandsProperty); }
            set { SetValue(FS20ReceivedCommandsProperty, value); }
        }
        /// <summary>
        /// gibt den aktuellen Modus-Status des RGBMatrix Controller
        /// true: RGBMatrix Controller
        /// false: RGBMM8x8 Controller
        /// </summary>
        public bool FS20Mode
        {
            // Decides which TransferDialog mode UpdateSequenzList uses, is passed into
            // SequenzDialog, and is stored in and restored from the XML file. At startup the
            // autosave value is loaded first and a detected device can then only switch it on.
            get { return (bool)GetValue(FS20ModeProperty); }
            set { SetValue(FS20ModeProperty, value); }
        }
        /// <summary>
        /// enthält die zuletzt erkannte Seriennummer des Controllers
        /// </summary>
        public string OldSerial
        {
            // Passed into TransferDialog for update and read and taken back from it after clear,
            // update and read, so each dialog sees the serial of the previous transfer.
            get { return (string)GetValue(OldSerialProperty); }
            set { SetValue(OldSerialProperty, value); }
        }
        /// <summary>
        /// enthält zwischengepspeicherte, zuletzt gelöschte Sequenz. 
        /// </summary>
        public Sequenz LastDeletedSequenz
        {
            get { return (Sequenz)GetValue(LastDeletedSequenzProperty); }
            set
            {
                // Only one deleted sequence is kept; DeleteSequenz and ImageSequenceDel_Click
                // overwrite it, so only the most recent deletion can be undone. Assigning null
                // disables the undo button.
                SetValue(LastDeletedSequenzProperty, value);
                ButtonUndoDelete.IsEnabled = !(value == null);
            }
        }
        /// <summary>
        /// gibt den aktuellen Status des Playtimer an.
        /// </summary>
        public bool IsPlaying
        {
            // Reflects the DispatcherTimer directly, so it turns false as soon as PlayTimer_Tick,
            // OnSequenzChanged, a drag or the stop button stops the timer.
            get { return playTimer.IsEnabled; }
        }
        /// <summary>
        /// Fensterbreite vor dem Maximieren.
        /// </summary>
        private double oldwidth;
        /// <summary>
        /// Fensterhöhe vor dem Maximieren.
        /// </summary>
        private double oldheight;
        /// <summary>
        /// obere Fensterposition vor dem Maximieren.
        /// </summary>
        private double oldtop;
        /// <summary>
        /// linke Fensterposition vor dem Maximieren.
        /// </summary>
        private double oldleft;
        /// <summary>
        /// Timer für das Abspielen der aktuellen Sequenz.
        /// </summary>
        private DispatcherTimer playTimer;
        /// <summary>
        /// Dateiname der aktuell geöffneten Sequenzliste.
        /// </summary>
        private string filename;
        /// <summary>
        /// zuletzt verwendetes Verzeichnis zum Öffnen und Speichern.
        /// </summary>
        private string defaultSavePath;
        /// <summary>
        /// Anzahl bereits abgespielter Wiederholungen.
        /// </summary>
        private int loopcounter;
        /// <summary>
        /// Startposition der Maus für Drag-and-Drop.
        /// </summary>
        private Point startPoint;
        /// <summary>
        /// Zwischenablage für kopierte Bilder.
        /// </summary>
        private List<SequenzImage> coppiedImages;
        /// <summary>
        /// Konstruktor des Fensters, initialisiert Abhängigkeitseigenschaften und komponenten.
        /// </summary>
        public MainWindows()
        {
            // InitializeComponent must run first because the property setters touch
            // listViewSequenzList, listViewSequenz, paintPanel and ButtonUndoDelete, which it
            // creates.
            InitializeComponent();
            // The collections must exist before OpenAutoSave, which adds to SequenzList and reads
            // FS20ReceivedCommands-independent state from the file.
            coppiedImages = new List<SequenzImage>();
            SequenzList = new ObservableCollection<Sequenz>();
            FlashData = new ObservableCollection<FlashPage>();
            FS20ReceivedCommands = new ObservableCollection<FS20Command>();
            DataContext = this; // wichtig für Datenbindungen im XAML-Code
            // The timer has to exist before OpenAutoSave: assigning CurrentSequenz runs
            // OnSequenzChanged, which reads playTimer.IsEnabled and would fail on a null timer.
            playTimer = new DispatcherTimer();
            // The 100 ms default is only a starting value; PlaySequenz sets the interval from the
            // sequence's Intervall before each start.
            playTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            playTimer.Tick += PlayTimer_Tick;
            filename = string.Empty;
            // Loads the last list and its FS20Mode, or seeds one empty sequence with one image
            // when no autosave file exists yet.
            OpenAutoSave();
            SiUSBXPDeviceChooser chooser = new SiUSBXPDeviceChooser();
            // Runs after OpenAutoSave so a detected device overrides the saved mode; it only ever
            // sets FS20Mode to true, so without a PID1 device the saved value stays.
            if (chooser.DeviceList.Count != 0)
            {
                foreach (Device device in chooser.DeviceList)
                {
                    if (device.PID == MainWindows.PID1)
                    {
                        FS20Mode = true;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// hält alle Display-Ausgaben des Controllers an.
        /// static
        /// </summary>
        /// <param name="device">Quell-Controller der Ausgabe</param>
        /// <returns>true: Befehl vom Controller bestätigt; false: keine Bestätigung</returns>
        /// <seealso cref="PlaySequenz"/>
        /// <seealso cref="StopSequenz"/>
        /// <seealso cref="PreviewCurrentImage"/>
        public static bool StopDisplay(SiUSBXpDevice device)
        {
            // Sends the single command byte '0' and retries up to five times, but only while no
            // reply at all comes back.
            bool result = false;
            if ((device != null) && device.IsConnected)
            {
                byte[] writeBytes = new byte[1];
                writeBytes[0] = (byte)'0';
                byte[] readBytes = null;
                for (int i = 0; (readBytes == null) && (i < 5); i++)
                {
                    readBytes = device.CommunicateToDevice(writeBytes, 10, 10);
                    // The loop ends at the first non-null reply, so a reply whose second byte is
                    // not Ack ends the attempts and returns false.
                    if ((readBytes != null) && (readBytes[1] == (byte)CommandAcknowledge.Ack))
                    {
                        result = true;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// startet alle Display-Ausgaben des Controllers.
        /// static
        /// </summary>
        /// <param name="device">Quell-Controller der Ausgabe</param>
        /// <returns>true: Befehl vom Controller bestätigt; false: keine Bestätigung</returns>
        /// <seealso cref="PlaySequenz"/>
        /// <seealso cref="StopSequenz"/>
        /// <seealso cref="PreviewCurrentImage"/>
        public static bool StartDisplay(SiUSBXpDevice device)
        {
            // Same retry scheme as StopDisplay with the command byte '1'; the device commands
            // below call it in a finally block so the display is restarted even after an
            // exception.
            bool result = false;
            if ((device != null) && device.IsConnected)
            {
                byte[] writeBytes = new byte[1];
                writeBytes[0] = (byte)'1';
                byte[] readBytes = null;
                for (int i = 0; (readBytes == null) && (i < 5); i++)
                {
                    readBytes = device.CommunicateToDevice(writeBytes, 10, 10);
                    if ((readBytes != null) && (readBytes[1] == (byte)CommandAcknowledge.Ack))
                    {
                        result = true;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// setzt das aktuell gewählte Bild.
        /// static
        /// </summary>
        /// <param name="d">betroffenes Fenster</param>
        /// <param name="e">neue Sequenz</param>
        /// <seealso cref="CurrentSequenz"/>
        private static void OnSequenzChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Any change of the sequence stops playback, which also guarantees PlayTimer_Tick
            // never runs after CurrentSequenz became null.
            if (((MainWindows)d).playTimer.IsEnabled)
            {
                ((MainWindows)d).playTimer.Stop();
            }
            // Selecting a sequence selects its first image; an empty or missing image list leaves
            // CurrentImage as it was.
            if (((MainWindows)d).CurrentSequenz != null && ((MainWindows)d).CurrentSequenz.SequenzImageList != null && ((MainWindows)d).CurrentSequenz.SequenzImageList.Count > 0)
            {
                ((MainWindows)d).CurrentImage = ((MainWindows)d).CurrentSequenz.SequenzImageList[0];
            }
            if (((MainWindows)d).CurrentSequenz == null)
            {
                ((MainWindows)d).IsSequenzSelected = false;
            }
            else
            {
                ((MainWindows)d).IsSequenzSelected = true;
            }
        }
        /// <summary>
        /// setzt das aktuell gewählte Bild.
        /// static
        /// </summary>
        /// <param name="d">betroffenes Fenster</param>
        /// <param name="e">neue Sequenz-Image</param>
        /// <seealso cref="CurrentImage"/>
        private static void OnSequenzImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SequenzImage newValue = (SequenzImage)e.NewValue;
            // Assigning through the CLR setter pushes the image to paintPanel and scrolls the
            // lists. Setting the same value again does not raise this callback a second time,
            // because WPF only calls it when the value actually changes.
            if (e.NewValue != null)
            {
                ((MainWindows)d).IsImageSelected = true;
                ((MainWindows)d).paintPanel.IsEnabled = true;
                ((MainWindows)d).CurrentImage = newValue;
            }
            else
            {
                ((MainWindows)d).IsImageSelected = false;
                ((MainWindows)d).paintPanel.IsEnabled = false;
            }
        }
        /// <summary>
        /// liefert das übergeordnete Element und einen bestimmten Typ.
        /// static
        /// </summary>
        /// <typeparam name="T">gesuchter Typ</typeparam>
        /// <param name="current">aktuelles Element</param>
        /// <returns>gesuchter Typ oder null</returns>
        /// <seealso cref="ListViewSequenz_Drop"/> 
        /// <seealso cref="ListViewSequenzList_Drop"/>
        private static T FindAnchestor<T>(DependencyObject current)
      where T : DependencyObject
        {
            // Walks up the visual tree, starting with the element itself, and returns the first
            // element of type T, or null when the root is passed without a match; the drag
            // handlers use it to find the ListViewItem under the mouse.
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);

            return null;
        }
        /// <summary>
        /// liefert einen Sequenz mit eindeutigem Namen.
        /// </summary>
        /// <param name="sequenz">zu prüfender Sequenz</param>
        /// <returns>Sequenz mit eindeutigem Namen</returns>
        /// <seealso cref="SequenzList"/> 
        /// <seealso cref="NewSequenz"/>
        /// <seealso cref="CopySequenz"/>
        /// <seealso cref="Sequenz"/>
        private Sequenz GetUniqName(Sequenz sequenz)
        {
            // gibt einer neuen Sequenz einen eindeutigen Namen
            string baseName = sequenz.Name;
            // Splits a name of the form "base - n" at its last hyphen. Example: "Demo - 2" gives
            // baseName "Demo".
            if (sequenz.Name.Contains("-"))
            {
                baseName = sequenz.Name.Substring(0, sequenz.Name.LastIndexOf("-")).Trim();
            }
            int postfix = 0;
            if (sequenz.Name.Contains("-"))
            {
                // int.TryParse accepts the leading space, so " 2" becomes 2. A non-numeric suffix
                // such as in "A-B" leaves postfix at 0, and the name is then treated as base "A".
                int.TryParse(sequenz.Name.Substring(sequenz.Name.LastIndexOf("-") + 1), out postfix);
            }
            bool foundUniqName = false;
            // Tries postfix values upward until no list entry matches. Example: with "Demo" and
            // "Demo - 1" in the list, a new "Demo" tries 0, then 1, then ends as "Demo - 2".
            while (!foundUniqName)
            {
                foundUniqName = true;
                foreach (Sequenz item in SequenzList)
                {
                    // With postfix 0 the bare base name counts as taken, and "base - 0" is checked
                    // as well, so a free bare name is preferred over any numbered one.
                    if (item.Name == baseName + " - " + postfix || (item.Name == baseName && postfix == 0))
                    {
                        foundUniqName = false;
                        break;
                    }
                }
                if (foundUniqName && postfix == 0)
                {
                    sequenz.Name = baseName;
                }
                else if (foundUniqName)
                {
                    sequenz.Name = baseName + " - " + postfix;
                }
                else
                {
                    postfix++;
                }
            }
            return sequenz;
        }
        /// <summary>
        /// liefert die Gesamtzahl an Bildern.
        /// </summary>
        /// <returns>Anzahl Bilder</returns>
        /// <seealso cref="SequenzList"/> 
        /// <seealso cref="NewSequenz"/>
        /// <seealso cref="CopySequenz"/>
        /// <seealso cref="CurrentSequenz"/>
        /// <seealso cref="CurrentImage"/>
        private int CountImages()
        {
            // Sums the images of all sequences; the image limit checks compare this total against
            // MaxImages.
            int result = 0;

            foreach (Sequenz sequenz in SequenzList)
            {
                result += sequenz.SequenzImageList.Count;
            }
            return result;
        }
        /// <summary>
        /// liefert die Gesamtzahl an Sequenzen.
        /// </summary>
        /// <returns>Anzahl Sequenzen</returns>
        /// <seealso cref="SequenzList"/> 
        /// <seealso cref="NewSequenz"/>
        /// <seealso cref="CopySequenz"/>
        /// <seealso cref="Sequenz"/>
        private int CountSequenzes()
        {
            return SequenzList.Count;
        }
        /// <summary>
        /// wird aufgerufen, wenn der playTimer abgelaufen ist.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        private void PlayTimer_Tick(object sender, EventArgs e)
        {
            // An empty sequence stops playback at once, since there is no next image to show.
            if (CurrentSequenz.SequenzImageList.Count < 1)
            {
                playTimer.Stop();
                return;
            }
            // IndexOf returns -1 when CurrentImage is not in this sequence, so playback then
            // continues with index 0.
            int imageIndex = CurrentSequenz.SequenzImageList.IndexOf(CurrentImage);
            // Advances one image per tick; at the end it restarts while loopcounter + 1 <
            // Repetition and Repetition < 62. Example: Repetition 3 restarts with loopcounter 1
            // and 2 and stops at the end of the third pass; Repetition 62 or more plays one pass
            // only.
            if (CurrentSequenz.SequenzImageList.Count > imageIndex + 1)
            {
                CurrentImage = CurrentSequenz.SequenzImageList[imageIndex + 1];
            }
            else if (loopcounter + 1 < CurrentSequenz.Repetition && CurrentSequenz.Repetition < 62)
            {
                loopcounter++;
                CurrentImage = CurrentSequenz.SequenzImageList[0];
            }
            else
            {
                playTimer.Stop();
            }
        }
        /// <summary>
        /// wird aufgerufen, wenn der Button "ButtonNewSequenz" gedrückt wird.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="CurrentSequenz"/>
        /// <seealso cref="NewSequenz"/> 
        /// <seealso cref="SequenzList"/>
        /// <seealso cref="GetUniqName"/>
        /// <seealso cref="FS20ReceivedCommands"/>
        /// <seealso cref="CountSequenzes"/>
        /// <seealso cref="CountImages"/>
        /// <seealso cref="SequenzList"/>
        private void ButtonNewSequenz_Click(object sender, RoutedEventArgs e) => NewSequenz();
        private void NewSequenz()
        {
            // Both limits must still have room; otherwise one of the two messages below explains
            // which one is full.
            if (MainWindows.MaxSequenz > CountSequenzes() && MainWindows.MaxImages > CountImages())
            {
                SequenzDialog sequenzDialog = new SequenzDialog();
                sequenzDialog.Owner = this;
                // The dialog position is derived from this window. Example: Top 100 and Height 800
                // give dialog Top 250; Left 50 and Width 1200 give dialog Left 390.
                sequenzDialog.Top = Top + (Height - 500) / 2;
                sequenzDialog.Left = Left + Width / 2 - 260;
                // Mask is shown while a modal dialog is open and hidden again afterwards; the
                // other dialogs in this file use the same pairing.
                Mask.Visibility = Visibility.Visible;
                sequenzDialog.FS20Mode = this.FS20Mode;
                // The received commands are only handed over when there are any, so the dialog
                // keeps its own list otherwise.
                if (FS20ReceivedCommands.Count > 0)
                {
                    sequenzDialog.FS20CommandList = FS20ReceivedCommands;
                }
                if (sequenzDialog.ShowDialog() == true)
                {
                    Sequenz newSequenz = new Sequenz();
                    newSequenz.FS20Command = sequenzDialog.SequenzFS20Command;
                    newSequenz.Intervall = sequenzDialog.SequenzIntervall;
                    newSequenz.Name = sequenzDialog.SequenzName;
                    newSequenz.Next = sequenzDialog.SequenzNext;
                    newSequenz.Repetition = sequenzDialog.SequenzRepetition;
                    newSequenz.Deleted = sequenzDialog.SequenzDeleted;
                    // The name is made unique before the sequence is added, so it is never
                    // compared against itself.
                    newSequenz = GetUniqName(newSequenz);
                    SequenzList.Add(newSequenz);
                    CurrentSequenz = newSequenz;
                    // NewImage inserts into CurrentSequenz, so it must come after CurrentSequenz
                    // is set; a new sequence therefore always starts with one image.
                    NewImage();
                }
                // Commands the dialog read from the device are taken over even when the dialog was
                // cancelled.
                if (sequenzDialog.FS20CommandList.Count > 0)
                {
                    FS20ReceivedCommands = sequenzDialog.FS20CommandList;
                }
                Mask.Visibility = Visibility.Hidden;
            }
            else
            {
                if (MainWindows.MaxSequenz <= CountSequenzes())
                {
                    TransferDialog transferDialog = new TransferDialog();
                    transferDialog.Owner = this;
                    transferDialog.Message = "Die maximale Anzahl an Sequenzen ist bereits angelegt.\r\nSie müssen zuerst bestehende löschen um Neue anlegen zu können";
                    transferDialog.ShowDialog();
                }
                else
                {
                    TransferDialog transferDialog = new TransferDialog();
                    transferDialog.Owner = this;
                    transferDialog.Message = "Die maximale Anzahl an Bilder ist bereits angelegt.\r\nSie müssen zuerst bestehende löschen um Neue anlegen zu können";
                    transferDialog.ShowDialog();
                }
            }
            // Runs after cancel and after a limit message too, so the autosave file is rewritten
            // on each call.
            AutoSave();
        }
        /// <summary>
        /// wird aufgerufen, wenn der Button "ButtonDeleteSequenz" gedrückt wird.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="CurrentSequenz"/>
        /// <seealso cref="DeleteSequenz"/>
        /// <seealso cref="SequenzList"/>
        private void ButtonDeleteSequenz_Click(object sender, RoutedEventArgs e) => DeleteSequenz();
        private void DeleteSequenz()
        {
            // The removed sequence is kept in LastDeletedSequenz before removal, which enables the
            // undo button through its setter.
            if (SequenzList.Count >= 1 && CurrentSequenz != null)
            {
                LastDeletedSequenz = CurrentSequenz;
                SequenzList.Remove(CurrentSequenz);
                if (SequenzList.Count >= 1)
                {
                    // After deleting, the first remaining sequence becomes current; that
                    // assignment also selects its first image.
                    CurrentSequenz = SequenzList[0];
                }
                AutoSave();
            }
        }
        /// <summary>
        /// wird aufgerufen, wenn der Button "ButtonUndoDelSequenz" gedrückt wird.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="CurrentSequenz"/>
        /// <seealso cref="LastDeletedSequenz"/>
        /// <seealso cref="SequenzList"/>
        private void ButtonUndoDelSequenz_Click(object sender, RoutedEventArgs e)
        {
            // The restored sequence is appended at the end of the list, not at its former
            // position; no AutoSave is called here.
            if (LastDeletedSequenz != null)
            {
                SequenzList.Add(LastDeletedSequenz);
                CurrentSequenz = LastDeletedSequenz;
                LastDeletedSequenz = null;
            }
        }
        /// <summary>
        /// wird aufgerufen, wenn der Button "ButtonCopySequenz" gedrückt wird.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="GetUniqName"/> 
        /// <seealso cref="CurrentSequenz"/>
        /// <seealso cref="CopySequenz"/>
        /// <seealso cref="CountSequenzes"/>
        /// <seealso cref="CountImages"/>
        /// <seealso cref="SequenzList"/>
        private void ButtonCopySequenz_Click(object sender, RoutedEventArgs e) => CopySequenz();
        private void CopySequenz()
        {
            if (SequenzList.Count >= 1 && CurrentSequenz != null)
            {
                // The check counts the images the copy will add. Example: with 11000 images in
                // total and 100 in the current sequence, 11100 is not below the limit, so the copy
                // is refused.
                if (MainWindows.MaxSequenz > CountSequenzes() && MainWindows.MaxImages > CountImages() + CurrentSequenz.SequenzImageList.Count)
                {
                    Sequenz newSequenz = CurrentSequenz.Clone();
                    newSequenz = GetUniqName(newSequenz);
                    SequenzList.Add(newSequenz);
                    CurrentSequenz = newSequenz;
                }
                else
                {
                    if (MainWindows.MaxSequenz <= CountSequenzes())
                    {
                        TransferDialog transferDialog = new TransferDialog();
                        transferDialog.Owner = this;
                        transferDialog.Message = "Die maximale Anzahl an Sequenzen ist bereits angelegt.\r\nSie müssen zuerst bestehende löschen um Neue anlegen zu können";
                        transferDialog.ShowDialog();
                    }
                    else
                    {
                        TransferDialog transferDialog = new TransferDialog();
                        transferDialog.Owner = this;
                        transferDialog.Message = "Durch das Kopieren der Sequenz würde die maximale Anzahl an Bilder überschritten werden.\r\nSie müssen zuerst bestehende löschen um die Sequenz kopieren zu können";
                        transferDialog.ShowDialog();
                    }
                }
                // Saved whether or not the copy was made.
                AutoSave();
            }
        }
        /// <summary>
        /// wird aufgerufen, wenn der Button "ButtonNewImage" gedrückt wird.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="CurrentSequenz"/> 
        /// <seealso cref="NewImage"/>
        private void ButtonNewImage_Click(object sender, RoutedEventArgs e)
        {
            // NewImage inserts into CurrentSequenz without checking it, so callers have to make
            // sure a sequence is selected.
            if (CurrentSequenz != null)
            {
                NewImage();
            }
        }
        private void NewImage()
        {
            // Only the total image count is checked; the new image goes directly after the current
            // one.
            if (MainWindows.MaxImages > CountImages())
            {
                SequenzImage newImage = new SequenzImage();
                // With no current image in this sequence IndexOf returns -1, so the new image is
                // inserted at position 0.
                int currentIndex = CurrentSequenz.SequenzImageList.IndexOf(CurrentImage);
                CurrentSequenz.SequenzImageList.Insert(currentIndex + 1, newImage);
                CurrentImage = newImage;
            }
            else
            {
                TransferDialog transferDialog = new TransferDialog();
                transferDialog.Owner = this;
                transferDialog.Message = "Die maximale Anzahl an Bilder ist bereits angelegt.\r\nSie müssen zuerst bestehende löschen um Neue anlegen zu können";
                transferDialog.ShowDialog();
            }
            AutoSave();
        }
        /// <summary>
        /// wird aufgerufen, wenn der Button "ButtonCopyImage" gedrückt wird.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="CurrentSequenz"/>
        /// <seealso cref="CopyImage"/>
        /// <seealso cref="CountImages"/>
        private void ButtonCopyImage_Click(object sender, RoutedEventArgs e) => CopyImage();
        private void CopyImage()
        {
            if (CurrentSequenz != null)
            {
                // One more image must fit under the total limit before the current image is
                // duplicated.
                if (MainWindows.MaxImages > CountImages())
                {
                    // The clone is inserted directly after its source and becomes the current
                    // image.
                    SequenzImage newImage = CurrentImage.Clone();
                    int currentIndex = CurrentSequenz.SequenzImageList.IndexOf(CurrentImage);
                    CurrentSequenz.SequenzImageList.Insert(currentIndex + 1, newImage);
                    CurrentImage = newImage;
                }
                else
                {
                    TransferDialog transferDialog = new TransferDialog();
                    transferDialog.Owner = this;
                    transferDialog.Message = "Die maximale Anzahl an Bilder ist bereits angelegt.\r\nSie müssen zuerst bestehende löschen um Neue anlegen zu können";
                    transferDialog.ShowDialog();
                }
                AutoSave();
            }
        }
        /// <summary>
        /// wird aufgerufen, wenn der Button "ButtonDeleteImage" gedrückt wird.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="CurrentSequenz"/>
        /// <seealso cref="DeleteImage"/>
        private void ButtonDeleteImage_Click(object sender, RoutedEventArgs e) => DeleteImage();
        private void DeleteImage()
        {

            // Needs a selected sequence with at least one image and a current image.
            if (CurrentSequenz != null && CurrentSequenz.SequenzImageList.Count >= 1 && CurrentImage != null)
            {
                int currentIndex = CurrentSequenz.SequenzImageList.IndexOf(CurrentImage);
                // With more than one selected list entry all selected images are removed;
                // otherwise only CurrentImage is removed.
                if (listViewSequenz.SelectedItems.Count > 1)
                {
                    // Walking from the end keeps the remaining indices valid if SelectedItems
                    // shrinks while items leave the bound list.
                    for (int i = listViewSequenz.SelectedItems.Count - 1; i >= 0; i--)
                    {
                        CurrentSequenz.SequenzImageList.Remove((SequenzImage)listViewSequenz.SelectedItems[i]);
                    }
                }
                else
                {
                    CurrentSequenz.SequenzImageList.Remove(CurrentImage);
                }
                // A sequence is never left empty: removing its last image adds a fresh blank one.
                if (CurrentSequenz.SequenzImageList.Count == 0)
                {
                    NewImage();
                }
                // currentIndex is the position before removal. Example: deleting index 3 in a list
                // of 6 leaves 5 images and selects index 2. When more images were removed and
                // currentIndex is beyond the new count, the last image is selected; index 0
                // selects the new first image.
                if (currentIndex > 0 && currentIndex <= CurrentSequenz.SequenzImageList.Count)
                {
                    CurrentImage = CurrentSequenz.SequenzImageList[currentIndex - 1];
                }
                else if (currentIndex > 0)
                {
                    CurrentImage = CurrentSequenz.SequenzImageList[CurrentSequenz.SequenzImageList.Count - 1];
                }
                else
                {
                    CurrentImage = CurrentSequenz.SequenzImageList[0];
                }
                AutoSave();
            }
        }
        /// <summary>
        /// wird aufgerufen, wenn der Button "ButtonClearImage" gedrückt wird.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="CurrentSequenz"/>
        /// <seealso cref="AutoSave"/>
        private void ButtonClearImage_Click(object sender, RoutedEventArgs e)
        {
            // The confirmation dialog uses TransferMode.OK, so ShowDialog returns the user's
            // choice.
            if (CurrentSequenz.SequenzImageList.Count >= 1 && CurrentImage != null)
            {
                Mask.Visibility = Visibility.Visible;
                TransferDialog transferDialog = new TransferDialog();
                transferDialog.Owner = this;
                transferDialog.Mode = (int)TransferMode.OK;
                transferDialog.Message = "Wollen Sie wirklich alle Bilder dieser Sequenz löschen?";
                if (transferDialog.ShowDialog().Value)
                {
                    // A new collection replaces the old one instead of clearing it, and a single
                    // blank image keeps the sequence non-empty.
                    CurrentSequenz.SequenzImageList = new ObservableCollection<SequenzImage>();
                    SequenzImage newImage = new SequenzImage();
                    CurrentSequenz.SequenzImageList.Add(newImage);
                    CurrentImage = newImage;
                    AutoSave();
                }
                Mask.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// wird aufgerufen, wenn der Button "ButtonPlaySequenz" gedrückt wird.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="CurrentSequenz"/> 
        /// <seealso cref="CurrentImage"/> 
        /// <seealso cref="PlaySequenz"/>
        private void ButtonPlaySequenz_Click(object sender, RoutedEventArgs e) => PlaySequenz();
        private void PlaySequenz()
        {
            // Playback needs at least one image; the preview in the window runs whether or not a
            // device is present.
            if (CurrentSequenz != null && CurrentSequenz.SequenzImageList.Count >= 1)
            {
                // Intervall is read as milliseconds. Example: 250 gives four images per second.
                playTimer.Interval = new TimeSpan(0, 0, 0, 0, CurrentSequenz.Intervall);
                CurrentImage = CurrentSequenz.SequenzImageList[0];
                loopcounter = 0;
                playTimer.Start();
                // The device part only runs when the chooser returns a connected device.
                SiUSBXpDevice device = SiUSBXPDeviceChooser.GetDeviceFromChooser(this);
                if (device != null && device.IsConnected)
                {
                    try
                    {
                        // The play command is only sent after the display has acknowledged the
                        // stop command.
                        if (StopDisplay(device))
                        {
                            Thread.Sleep(10);
                            // The command byte 'R' is followed by the bytes BitConverter produces
                            // for the sequence ID, in the machine's byte order; the array has room
                            // for four.
                            byte[] writeBytes = new byte[5];
                            writeBytes[0] = (byte)'R';
                            BitConverter.GetBytes(CurrentSequenz.ID).CopyTo(writeBytes, 1);
                            device.CommunicateToDevice(writeBytes, 0, 10);
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Runs even after an exception or a refused stop, so the display is always
                        // restarted and the device released. The 10 ms pauses separate consecutive
                        // commands.
                        Thread.Sleep(10);
                        StartDisplay(device);
                        device.Disconnect();
                    }
                }
            }
        }
        /// <summary>
        /// wird aufgerufen, wenn der Button "ButtonStopPlaying" gedrückt wird.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        private void ButtonStopPlaying_Click(object sender, RoutedEventArgs e)
        {
            // Stops the local preview; StopSequenz then sends the stop command to the device.
            if (playTimer.IsEnabled)
            {
                playTimer.Stop();
            }
            StopSequenz();
        }
        private void StopSequenz()
        {
            // Same device pattern as PlaySequenz, with the single command byte 'Q' and no payload.
            if (CurrentSequenz != null && CurrentSequenz.SequenzImageList.Count >= 1)
            {
                SiUSBXpDevice device = SiUSBXPDeviceChooser.GetDeviceFromChooser(this);
                if (device != null && device.IsConnected)
                {
                    try
                    {
                        if (StopDisplay(device))
                        {
                            Thread.Sleep(10);
                            byte[] writeBytes = new byte[1];
                            writeBytes[0] = (byte)'Q';
                            device.CommunicateToDevice(writeBytes, 0, 10);
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        Thread.Sleep(10);
                        StartDisplay(device);
                        device.Disconnect();
                    }
                }
            }
        }
        /// <summary>
        /// wird aufgerufen, wenn der Drag-and-Drop SequenzImage-Vorgang beginnt.
        /// </summary>
        /// <param name="sender">wird mit der Quelle des Vorgangs verglichen</param>
        /// <param name="e">Daten des Drag-and-Drop-Vorgangs</param>
        /// <seealso cref="ListViewSequenz_Drop"/>
        private void ListViewSequenz_DragEnter(object sender, DragEventArgs e)
        {
            // Starting a drag over the image list stops playback, so the timer does not change
            // CurrentImage while images are being reordered.
            if (playTimer.IsEnabled)
            {
                playTimer.Stop();
            }
            // Refuses drops that carry no "mySequenzImage" data or whose source is the list
            // itself.
            if (!e.Data.GetDataPresent("mySequenzImage") || sender == e.Source)
            {
                e.Effects = DragDropEffects.None;
            }
        }
        /// <summary>
        /// wird aufgerufen, wenn der Drag-and-Drop SequenzImage-Vorgang abgeschlossen wird.
        /// </summary>
        /// <param name="sender">benötigt zum ermitteln des Ziels</param>
        /// <param name="e">Daten des Drag-and-Drop-Vorgangs</param>
        private void ListViewSequenz_Drop(object sender, DragEventArgs e)
        {
            // Reorders the dragged image inside the current sequence.
            if (e.Data.GetDataPresent("mySequenzImage"))
            {
                SequenzImage image = (SequenzImage)e.Data.GetData("mySequenzImage");
                ListViewItem item = MainWindows.FindAnchestor<ListViewItem>((DependencyObject)e.OriginalSource);
                if (item != null)
                {
                    SequenzImage targetItem = (SequenzImage)((ListView)sender).ItemContainerGenerator.ItemFromContainer(item);
                    // The target index is taken before removal. Example: moving index 1 onto a
                    // target at 4 removes it, shifting the target to 3, and inserts at 4, so the
                    // image lands after the target; moving index 4 onto a target at 1 inserts at
                    // 1, before the target.
                    int newIndex = CurrentSequenz.SequenzImageList.IndexOf(targetItem);
                    CurrentSequenz.SequenzImageList.Remove(image);
                    CurrentSequenz.SequenzImageList.Insert(newIndex, image);
                }
                else
                {
                    // Dropping on empty list space, where no ListViewItem is found, moves the
                    // image to the end.
                    CurrentSequenz.SequenzImageList.Remove(image);
                    CurrentSequenz.SequenzImageList.Add(image);
                }
                // The moved image becomes current and the new order is saved.
                CurrentImage = image;
                AutoSave();
            }
        }
        /// <summary>
        /// wird aufgerufen, wenn der Drag-and-Drop SequenzImage-Vorgang initialisiert wird.
        /// </summary>
        /// <param name="sender">ListView Element der einzelnen Sequenzen</param>
        /// <param name="e">zur Ermittlung der Mausposition</param>
        private void ListViewSequenz_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            //  Drag-and-Drop der Bilder für die Sortierung
            Point mousePos = e.GetPosition(null);
            // Any movement at all from startPoint counts, with no minimum drag distance.
            bool diffRange = startPoint.X != mousePos.X || startPoint.Y != mousePos.Y;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (diffRange)
                {
                    ListView listView = (ListView)sender;
                    ListViewItem listViewItem = MainWindows.FindAnchestor<ListViewItem>((DependencyObject)e.OriginalSource);
                    if (listViewItem != null)
                    {
                        SequenzImage image = (SequenzImage)listView.ItemContainerGenerator.ItemFromContainer(listViewItem);
                        DataObject dragData = new DataObject("mySequenzImage", image);
                        // DoDragDrop blocks until the drop has finished; the data format name must
                        // match the one the DragEnter and Drop handlers check.
                        DragDrop.DoDragDrop(listViewItem, dragData, DragDropEffects.Move);
                    }
                }
            }
        }
        /// <summary>
        /// wird aufgerufen, wenn der Drag-and-Drop Sequenz-Vorgang beginnt.
        /// </summary>
        /// <param name="sender">wird mit der Quelle des Vorgangs verglichen</param>
        /// <param name="e">Daten des Drag-and-Drop-Vorgangs</param>
        /// <seealso cref="ListViewSequenzList_Drop"/>
        private void ListViewSequenzList_DragEnter(object sender, DragEventArgs e)
        {
            // Refuses drops that carry no "mySequenz" data or whose source is the list itself.
            if (!e.Data.GetDataPresent("mySequenz") || sender == e.Source)
            {
                e.Effects = DragDropEffects.None;
            }
        }
        /// <summary>
        /// wird aufgerufen, wenn der Drag-and-Drop Sequenz-Vorgang abgeschlossen wird.
        /// </summary>
        /// <param name="sender">benötigt zum ermitteln des Ziels</param>
        /// <param name="e">Daten des Drag-and-Drop-Vorgangs</param>
        private void ListViewSequenzList_Drop(object sender, DragEventArgs e)
        {
            // Same reordering rules as ListViewSequenz_Drop, applied to SequenzList: dropping on
            // an item places the sequence at that item's former index, dropping on empty space
            // appends it.
            if (e.Data.GetDataPresent("mySequenz"))
            {
                Sequenz sequenz = (Sequenz)e.Data.GetData("mySequenz");
                ListViewItem item = MainWindows.FindAnchestor<ListViewItem>((DependencyObject)e.OriginalSource);
                if (item != null)
                {
                    Sequenz targetItem = (Sequenz)((ListView)sender).ItemContainerGenerator.ItemFromContainer(item);
                    int newIndex = SequenzList.IndexOf(targetItem);
                    SequenzList.Remove(sequenz);
                    SequenzList.Insert(newIndex, sequenz);
                }
                else
                {
                    SequenzList.Remove(sequenz);
                    SequenzList.Add(sequenz);
                }
                CurrentSequenz = sequenz;
                AutoSave();
            }
        }
        /// <summary>
        /// merkt sich beim Drücken einer Maustaste die Startposition für Drag-and-Drop.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">zur Ermittlung der Position</param>
        /// <seealso cref="listViewSequenz"/>
        private void ListViewSequenzList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The only place startPoint is set; both PreviewMouseMove handlers compare against it.
            startPoint = e.GetPosition(null);
        }
        /// <summary>
        /// wird aufgerufen, wenn der Drag-and-Drop Sequenzvorgang initialisiert wird.
        /// </summary>
        /// <param name="sender">ListView-Element des Sequenzen-Fensters</param>
        /// <param name="e">zur Ermittlung der Mausposition</param>
        private void ListViewSequenzList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            //  Drag-and-Drop der Sequenzen für die Sortierung
            Point mousePos = e.GetPosition(null);
            // Moves that start on a Button or CheckBox inside a row do not start a drag, so clicks
            // on those controls reach them.
            if (e.LeftButton == MouseButtonState.Pressed && !(e.OriginalSource is Button) && !(e.OriginalSource is CheckBox))
            {
                if (startPoint.X != mousePos.X || startPoint.Y != mousePos.Y)
                {
                    ListView listView = (ListView)sender;
                    ListViewItem listViewItem = MainWindows.FindAnchestor<ListViewItem>((DependencyObject)e.OriginalSource);
                    if (listViewItem != null)
                    {
                        Sequenz sequenz = (Sequenz)listView.ItemContainerGenerator.ItemFromContainer(listViewItem);
                        DataObject dragData = new DataObject("mySequenz", sequenz);
                        DragDrop.DoDragDrop(listViewItem, dragData, DragDropEffects.Move);
                    }
                }
            }
        }
        /// <summary>
        /// wird aufgerufen, wenn ein Element in der Sequenzliste mit der Maus angeklickt wird.
        /// </summary>
        /// <param name="sender">Bild Element</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="CurrentSequenz"/>
        /// <seealso cref="FS20ReceivedCommands"/>
        /// <seealso cref="SequenzList"/>
        /// <seealso cref="AutoSave"/>
        private void ImageSequenceEdit_Click(object sender, MouseButtonEventArgs e)
        {
            // The clicked image sits inside a row whose DataContext is the row's Sequenz; that
            // sequence becomes current before the dialog opens.
            Sequenz currentSequenz = (Sequenz)((Image)sender).DataContext;
            CurrentSequenz = currentSequenz;
            SequenzDialog sequenzDialog = new SequenzDialog();
            sequenzDialog.Owner = this;
            sequenzDialog.Top = Top;
            sequenzDialog.Left = Left + Width / 2 - 260;
            Mask.Visibility = Visibility.Visible;
            // All editable values are copied into the dialog first, so OK writes back a full set.
            sequenzDialog.SequenzName = currentSequenz.Name;
            sequenzDialog.SequenzNext = currentSequenz.Next;
            sequenzDialog.SequenzIntervall = currentSequenz.Intervall;
            sequenzDialog.SequenzRepetition = currentSequenz.Repetition;
            sequenzDialog.SequenzFS20Command = currentSequenz.FS20Command;
            sequenzDialog.SequenzDeleted = currentSequenz.Deleted;
            sequenzDialog.FS20Mode = this.FS20Mode;
            if (FS20ReceivedCommands.Count > 0)
            {
                sequenzDialog.FS20CommandList = FS20ReceivedCommands;
            }
            // Values are only written back on OK; the edited name is not passed through
            // GetUniqName, so it may match another sequence's name.
            if (sequenzDialog.ShowDialog() == true)
            {
                currentSequenz.Intervall = sequenzDialog.SequenzIntervall;
                currentSequenz.Name = sequenzDialog.SequenzName;
                currentSequenz.Repetition = sequenzDialog.SequenzRepetition;
                currentSequenz.FS20Command = new FS20Command();
                currentSequenz.FS20Command = sequenzDialog.SequenzFS20Command;
                currentSequenz.Deleted = sequenzDialog.SequenzDeleted;
                currentSequenz.Next = sequenzDialog.SequenzNext;
            }
            if (sequenzDialog.FS20CommandList.Count > 0)
            {
                FS20ReceivedCommands = sequenzDialog.FS20CommandList;
            }
            Mask.Visibility = Visibility.Hidden;
            // Saved whether or not the dialog was confirmed.
            AutoSave();
        }
        /// <summary>
        /// wird aufgerufen, wenn das "X" im Sequenzelement in der Sequenzliste mit der Maus angeklickt wird.
        /// </summary>
        /// <param name="sender">Bild Element</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="LastDeletedSequenz"/>
        /// <seealso cref="SequenzList"/>
        /// <seealso cref="AutoSave"/>
        private void ImageSequenceDel_Click(object sender, MouseButtonEventArgs e)
        {
            // Deletes the sequence of the clicked row, which need not be CurrentSequenz;
            // CurrentSequenz is left unchanged.
            Sequenz currentSequenz = (Sequenz)((Image)sender).DataContext;
            LastDeletedSequenz = currentSequenz;
            SequenzList.Remove(currentSequenz);
            AutoSave();
        }
        /// <summary>
        /// wird aufgerufen, wenn das MenuItem "MenuItem_Clear" in der Menüliste gewählt wurde.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="OldSerial"/>
        /// <seealso cref="FlashData"/>
        private void MenuItem_Clear(object sender, RoutedEventArgs e)
        {
            // Two dialogs are used: the first asks for confirmation, the second runs the clear in
            // TransferMode.Clear.
            Mask.Visibility = Visibility.Visible;
            TransferDialog transferDialog = new TransferDialog();
            transferDialog.Owner = this;
            transferDialog.Mode = (int)TransferMode.OK;
            transferDialog.Message = "Wollen Sie den Speicher wirklich komplett löschen?";
            if (transferDialog.ShowDialog().Value)
            {
                transferDialog = new TransferDialog();
                transferDialog.Owner = this;
                transferDialog.FlashPages = FlashData;
                transferDialog.Mode = (int)TransferMode.Clear;
                transferDialog.ShowDialog();
                // The clear dialog's serial and page list replace the window's values; the
                // sequence list itself is not touched.
                OldSerial = transferDialog.OldSerial;
                FlashData = transferDialog.FlashPages;
            }
            Mask.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// wird aufgerufen, wenn das MenuItem "MenuItem_TransferUpdate" in der Menüliste gewählt wurde.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="AutoSave"/>
        private void MenuItem_TransferUpdate(object sender, RoutedEventArgs e) => UpdateSequenzList();
        private void UpdateSequenzList()
        {
            // Refuses only counts above the limits; a list exactly at a limit may still be
            // transferred.
            if ((this.CountImages() > MainWindows.MaxImages) || (this.CountSequenzes() > MainWindows.MaxSequenz))
            {
                TransferDialog transferDialog = new TransferDialog();
                transferDialog.Owner = this;
                transferDialog.Message = "Die aktuelle Sequenzliste enthält zuviele Bilder bzw. Sequenzen.\r\nEine Übertragung an die Geräte ist nicht möglich.\r\nBitte löschen Sie zuerst überzählige Bilder bzw. Sequenzen.";
                transferDialog.ShowDialog();
            }
            else
            {
                Mask.Visibility = Visibility.Visible;
                TransferDialog transferDialog = new TransferDialog();
                transferDialog.Owner = this;
                transferDialog.SequenzList = SequenzList;
                transferDialog.FlashPages = FlashData;
                transferDialog.OldSerial = OldSerial;
                // FS20Mode picks the transfer mode: Write_Update when true, Write_Send when false.
                if (this.FS20Mode)
                {
                    transferDialog.Mode = (int)TransferMode.Write_Update;
                }
                else
                {
                    transferDialog.Mode = (int)TransferMode.Write_Send;
                }
                transferDialog.ShowDialog();
                // The dialog's list, pages and serial replace the window's values after the
                // transfer, then the result is saved.
                SequenzList = transferDialog.SequenzList;
                FlashData = transferDialog.FlashPages;
                OldSerial = transferDialog.OldSerial;
                Mask.Visibility = Visibility.Hidden;
                AutoSave();
            }
        }
        /// <summary>
        /// wird aufgerufen, wenn der Button "MenuItem_Read" in der Menüliste gewählt wurde.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="SequenzList"/>
        /// <seealso cref="FlashData"/>
        /// <seealso cref="OldSerial"/>
        /// <seealso cref="AutoSave"/>
        private void MenuItem_Read(object sender, RoutedEventArgs e)
        {
            Mask.Visibility = Visibility.Visible;
            TransferDialog transferDialog = new TransferDialog();
            transferDialog.Owner = this;
            transferDialog.SequenzList = SequenzList;
            transferDialog.FlashPages = FlashData;
            transferDialog.Mode = (int)TransferMode.Read;
            transferDialog.OldSerial = OldSerial;
            // The list read from the device is only taken over on success; flash pages and serial
            // are taken over in all cases.
            if (transferDialog.ShowDialog() == true)
            {
                SequenzList = transferDialog.SequenzList;
                // Clearing filename makes the next Save ask for a file name, so a list read from
                // the device is not written over a previously opened file.
                filename = string.Empty;
            }
            FlashData = transferDialog.FlashPages;
            OldSerial = transferDialog.OldSerial;
            Mask.Visibility = Visibility.Hidden;
            AutoSave();
        }
        /// <summary>
        /// wird aufgerufen, wenn der Button "MenuItem_Open" in der Menüliste gewählt wurde.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="OpenSequenzList"/>
        private void MenuItem_Open(object sender, RoutedEventArgs e) => FileOpen();

        private void FileOpen()
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            // Directory.Exists returns false for a null path, so before the first open or save the
            // dialog starts in the user's documents folder.
            if (System.IO.Directory.Exists(defaultSavePath))
            {
                openFileDialog.InitialDirectory = defaultSavePath;
            }
            else
            {
                openFileDialog.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            openFileDialog.Filter = "XML-Datei|*.xml";
            if (openFileDialog.ShowDialog() == true)
            {
                // The chosen folder becomes the starting folder for later open and save dialogs.
                filename = openFileDialog.FileName;
                defaultSavePath = System.IO.Path.GetDirectoryName(filename);
                OpenSequenzList(filename);
            }
        }

        /// <summary>
        /// öffnet eine Sequenzliste als XML-Datei.
        /// </summary>
        /// <param name="filename">Dateiname der Sequenzliste</param>
        /// <seealso cref="SequenzList"/> 
        /// <seealso cref="FS20Mode"/> 
        /// <seealso cref="OpenAutoSave"/>
        /// <seealso cref="MenuItem_Open"/>
        /// <seealso cref="AutoSave"/>
        private void OpenSequenzList(string filename)
        {
            //  Sequenzliste aus XML-Datei lesen
            SaveSequenzList saveSequenzList = new SaveSequenzList();
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(SaveSequenzList));
            // The outer try catches failures to open the file and ignores them without a message;
            // the inner one reports read errors. In both cases SequenzList keeps its old content.
            try
            {
                using (TextReader reader = new StreamReader(filename))
                {
                    try
                    {
                        // The file holds a SaveSequenzList container with both the list and
                        // FS20Mode, the same shape SaveCurrentSequenceList writes.
                        saveSequenzList = (SaveSequenzList)xmlSerializer.Deserialize(reader);
                        SequenzList = saveSequenzList.SequenzList;
                        FS20Mode = saveSequenzList.FS20Mode;
                    }
                    catch (Exception ex)
                    {
                        TransferDialog transferDialog = new TransferDialog();
                        transferDialog.Owner = this;
                        transferDialog.Message = "Die Sequenzliste konnte nicht gelesen werden.\r\n" + ex.Message;
                        transferDialog.ShowDialog();
                    }
                }
            }
            catch
            {
            }
            // Oversized lists are still loaded; the message only warns that transfer will be
            // refused until images or sequences are deleted.
            if ((this.CountImages() > MainWindows.MaxImages) || (this.CountSequenzes() > MainWindows.MaxSequenz))
            {
                TransferDialog transferDialog = new TransferDialog();
                transferDialog.Message = "Die geöffnete Sequenzliste enthält zuviele Bilder bzw. Sequenzen.\r\nEine Übertragung an die Geräte ist nicht möglich.\r\nBitte löschen Sie zuerst überzählige Bilder bzw. Sequenzen.";
                transferDialog.ShowDialog();
            }
            // Also runs when the autosave file itself was opened, so it is rewritten right away at
            // startup.
            AutoSave();
        }
        /// <summary>
        /// wird aufgerufen, wenn der "MenuItem_Save" Button in der Menüliste gewählt wurde.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="SaveCurrentSequenceList"/>
        /// <seealso cref="MenuItem_SaveAs"/>
        private void MenuItem_Save(object sender, RoutedEventArgs e)
        {
            // An empty filename means the list has never been saved or opened under a name, so
            // Save falls back to Save As.
            if (filename == string.Empty)
            {
                SaveCurrentSequenceListAs();
                return;
            }
            SaveCurrentSequenceList(filename);
        }

        private void MenuItem_SaveAs(object sender, RoutedEventArgs e) => SaveCurrentSequenceListAs();

        private void SaveCurrentSequenceListAs()
        {
            //  Sequenzliste als XML-Datei speichern
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            if (System.IO.Directory.Exists(defaultSavePath))
            {
                saveFileDialog.InitialDirectory = defaultSavePath;
            }
            else
            {
                saveFileDialog.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            saveFileDialog.Filter = "XML-Datei|*.xml";
            // The current filename is suggested in the dialog; after a read or New it is empty.
            saveFileDialog.FileName = filename;
            if (saveFileDialog.ShowDialog() == true)
            {
                filename = saveFileDialog.FileName;
                defaultSavePath = System.IO.Path.GetDirectoryName(filename);
                SaveCurrentSequenceList(filename);
            }
        }

        /// <summary>
        /// speichert die aktuelle Sequenzliste in eine XML-Datei.
        /// </summary>
        /// <param name="filename">Dateiname um Sequenzliste zu spechern</param>
        /// <seealso cref="MainWindows"/>
        private void SaveCurrentSequenceList(string filename)
        {
            // Writes SequenzList and FS20Mode wrapped in SaveSequenzList, the type OpenSequenzList
            // expects.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(SaveSequenzList));
            try
            {
                // Errors opening the file and serialization errors are both reported.
                using (TextWriter writer = new StreamWriter(filename))
                {
                    try
                    {
                        // Wrapping the list with FS20Mode lets opening a file also restore the
                        // controller mode.
                        SaveSequenzList saveSequenzList = new SaveSequenzList();
                        saveSequenzList.SequenzList = SequenzList;
                        saveSequenzList.FS20Mode = FS20Mode;
                        xmlSerializer.Serialize(writer, saveSequenzList);
                    }
                    catch (Exception ex)
                    {
                        TransferDialog transferDialog = new TransferDialog();
                        transferDialog.Owner = this;
                        transferDialog.Message = "Die Sequenzliste konnte nicht gespeichert werden.\r\n" + ex.Message;
                        transferDialog.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                TransferDialog transferDialog = new TransferDialog();
                transferDialog.Owner = this;
                transferDialog.Message = "Die Sequenzliste konnte nicht gespeichert werden.\r\n" + ex.Message;
                transferDialog.ShowDialog();
            }
        }

        /// <summary>
        /// speichert die aktuelle Sequenzliste in die AutoSave-Datei.
        /// </summary>
        /// <seealso cref="SequenzList"/>
        /// <seealso cref="FS20Mode"/>
        /// <seealso cref="OpenAutoSave"/>
        /// <seealso cref="SaveCurrentSequenceList"/>
        private void AutoSave()
        {
            //  Sequenzliste als XML-Datei speichern
            string path = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MIROTOR\\Matrix");
            // This folder must match the path OpenAutoSave builds by string concatenation;
            // changing one without the other loses the autosave. CreateDirectory also creates
            // missing parent folders.
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            // Errors are reported by SaveCurrentSequenceList through a dialog and not rethrown.
            SaveCurrentSequenceList(System.IO.Path.Combine(path, "AutoSave.xml"));
        }

        /// <summary>
        /// öffnet die AutoSave XML-Datei als die zuletzt geöffnete Sequenzliste.
        /// </summary>
        private void OpenAutoSave()
        {
            //  Sequenzliste aus XML-Datei lesen
            string path = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\MIROTOR\Matrix\AutoSave.xml";
            // A missing file is the first-start case handled in the else branch.
            if (System.IO.File.Exists(path))
            {
                OpenSequenzList(path);
                // Opening does not set the selection, so the first sequence and its first image
                // are selected here; an empty saved list leaves nothing selected.
                if (SequenzList.Count >= 1)
                {
                    CurrentSequenz = SequenzList[0];
                    if (CurrentSequenz.SequenzImageList.Count >= 1)
                    {
                        CurrentImage = CurrentSequenz.SequenzImageList[0];
                    }
                }
            }
            else
            {
                // First start: one blank sequence with one blank image, so the editor always has
                // something to paint on.
                SequenzList.Add(new Sequenz());
                CurrentSequenz = SequenzList[0];
                NewImage();
            }
        }
        /// <summary>
        /// wird aufgerufen, wenn der Button "MenuItem_Quit" in der Menüliste gewählt wurde.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="AutoSave"/>
        private void MenuItem_Quit(object sender, RoutedEventArgs e)
        {
            // Saves before the application shuts down.
            AutoSave();
            Application.Current.Shutdown();
        }
        /// <summary>
        /// wird aufgerufen, wenn der Button "ButtonExport" gedrückt wird.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="CurrentSequenz"/>
        /// <seealso cref="CurrentImage"/>
        private void ButtonExport_Click(object sender, RoutedEventArgs e)
        {
            // Exports only the current image and needs both a sequence and an image.
            if (CurrentSequenz == null || CurrentImage == null)
            {
                return;
            }

            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            saveFileDialog.Filter = "png-Dateien|*.png|gif-Datei|*.gif";
            if (saveFileDialog.ShowDialog() == true)
            {
                // PixelsAsImage returns a System.Drawing.Bitmap, which Bitmap.Save writes to the
                // chosen file name.
                System.Drawing.Bitmap sourceImage = CurrentImage.PixelsAsImage();
                sourceImage.Save(saveFileDialog.FileName);
            }
        }
        /// <summary>
        /// wird aufgerufen, wenn der Button "ButtonImportTemplate" gedrückt wird.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="paintPanel"/>
        private void ButtonImportTemplate_Click(object sender, RoutedEventArgs e)
        {
            // Passes the chosen file to paintPanel.LoadImage; no image is added to the sequence
            // here.
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            openFileDialog.Filter = "Bild-Dateien(*.png;*.bmp;*.jpg;*.gif)|*.png;*.bmp;*.jpg;*.gif|Animierte gif-Dateien|*.gif";
            if (openFileDialog.ShowDialog() == true)
            {
                //  Quelldatei lesen
                paintPanel.LoadImage(openFileDialog.FileName);
            }
        }

        /// <summary>
        /// wird aufgerufen, wenn der Button "ButtonImport" gedrückt wird.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="CurrentSequenz"/>
        private void ButtonImport_Click(object sender, RoutedEventArgs e)
        {
            // Imported images are added to the current sequence, so one must be selected.
            if (CurrentSequenz == null)
            {
                return;
            }
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            openFileDialog.Filter = "Bild-Dateien(*.png;*.bmp;*.jpg;*.gif)|*.png;*.bmp;*.jpg;*.gif|Animierte gif-Dateien|*.gif";
            if (openFileDialog.ShowDialog() == true)
            {
                //  Quelldatei lesen
                System.Drawing.Image image = System.Drawing.Image.FromFile(openFileDialog.FileName);
                //  Wenn Datei ein animiertes GIF ist, in eine Sequenz konvertieren.
                if (openFileDialog.FileName.EndsWith("gif", System.StringComparison.OrdinalIgnoreCase))
                {
                    // For files ending in "gif", every frame of the first frame dimension is
                    // imported; a still GIF has a frame count of 1 and gives one image.
                    System.Drawing.Imaging.FrameDimension dimension = new System.Drawing.Imaging.FrameDimension(image.FrameDimensionsList[0]);
                    int frameCount = image.GetFrameCount(dimension);
                    // The limit is checked per frame, so an animation stops growing the sequence
                    // once the total reaches MaxImages.
                    for (int i = 0; i < frameCount; i++)
                    {
                        if (MainWindows.MaxImages > CountImages())
                        {
                            image.SelectActiveFrame(dimension, i);
                            // The Bitmap(image, width, height) constructor scales the frame down
                            // to 8×8 pixels.
                            System.Drawing.Bitmap resizedImage = new System.Drawing.Bitmap(image, 8, 8);
                            SequenzImage newSequenzImage = new SequenzImage();
                            for (int p = 0; p < 64; p++)
                            {
                                // Pixel p is read at column p % 8 and row (p − p % 8) / 8, i.e.
                                // row by row. Example: p = 19 reads x = 3, y = 2.
                                newSequenzImage.Pixels[p] = SequenzImage.ColorFromColor(resizedImage.GetPixel(p % 8, ((p - p % 8) / 8)));
                            }
                            resizedImage.Dispose();
                            newSequenzImage.PixelImage = newSequenzImage.PixelsAsBitmapImage();
                            // Imported images are appended at the end of the sequence, not after
                            // the current image.
                            CurrentSequenz.SequenzImageList.Add(newSequenzImage);
                        }
                        else
                        {
                            TransferDialog transferDialog = new TransferDialog();
                            transferDialog.Owner = this;
                            transferDialog.Message = "Die maximale Anzahl an Bilder ist bereits angelegt.\r\nSie müssen zuerst bestehende löschen um Neue anlegen zu können";
                            transferDialog.ShowDialog();
                        }
                    }
                }
                else
                {
                    // Other formats give one image, under the same limit rule.
                    if (MainWindows.MaxImages > CountImages())
                    {
                        System.Drawing.Bitmap resizedImage = new System.Drawing.Bitmap(image, 8, 8);
                        SequenzImage newSequenzImage = new SequenzImage();
                        for (int p = 0; p < 64; p++)
                        {
                            newSequenzImage.Pixels[p] = SequenzImage.ColorFromColor(resizedImage.GetPixel(p % 8, ((p - p % 8) / 8)));
                        }
                        resizedImage.Dispose();
                        newSequenzImage.PixelImage = newSequenzImage.PixelsAsBitmapImage();
                        CurrentSequenz.SequenzImageList.Add(newSequenzImage);
                    }
                    else
                    {
                        TransferDialog transferDialog = new TransferDialog();
                        transferDialog.Owner = this;
                        transferDialog.Message = "Die maximale Anzahl an Bilder ist bereits angelegt.\r\nSie müssen zuerst bestehende löschen um Neue anlegen zu können";
                        transferDialog.ShowDialog();
                    }
                }
                // Image.FromFile keeps the file open until the image is disposed.
                image.Dispose();
            }
            // Saved even when the file dialog was cancelled.
            AutoSave();
        }
        /// <summary>
        /// wird aufgerufen, wenn der Button "ButtonExportAnimated_Click" gedrückt wird.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="CurrentSequenz"/>
        private void ButtonExportAnimated_Click(object sender, RoutedEventArgs e)
        {
            // Needs at least one image to build an animation.
            if (CurrentSequenz == null || CurrentSequenz.SequenzImageList == null || CurrentSequenz.SequenzImageList.Count == 0)
            {
                return;
            }
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            saveFileDialog.Filter = "gif-Datei|*.gif";
            if (saveFileDialog.ShowDialog() == true)
            {
                // The logical screen matches the 8×8 image size.
                System.Drawing.Size size = new System.Drawing.Size(8, 8);
                int repeatCount = CurrentSequenz.Repetition;
                GifComponents.ColourTableStrategy gifMode = GifComponents.ColourTableStrategy.UseLocal;
                GifComponents.AnimatedGifEncoder gif = new GifComponents.AnimatedGifEncoder();
                gif.LogicalScreenSize = size;
                // The sequence's Repetition becomes the GIF repeat count.
                gif.RepeatCount = repeatCount;
                // UseLocal gives each frame its own colour table.
                gif.ColourTableStrategy = gifMode;
                for (int i = 0; i < CurrentSequenz.SequenzImageList.Count; i++)
                {
                    // One frame per image, in list order.
                    gif.AddFrame(new GifComponents.GifFrame(CurrentSequenz.SequenzImageList[i].PixelsAsImage()));
                }
                gif.WriteToFile(saveFileDialog.FileName);
            }
        }
        /// <summary>
        /// wird aufgerufen, wenn der Button "ButtonPlasma_Click" gedrückt wird.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="CurrentSequenz"/>
        /// <seealso cref="SequenzImage.Clone"/>
        /// <seealso cref="PlasmaDialog.NewImages"/>
        private void ButtonPlasma_Click(object sender, RoutedEventArgs e)
        {
            // The images generated by PlasmaDialog are appended as clones to the current sequence
            // after OK.
            Mask.Visibility = Visibility.Visible;
            PlasmaDialog plasmaDialog = new PlasmaDialog();
            plasmaDialog.Owner = this;
            if (plasmaDialog.ShowDialog() == true)
            {
                foreach (SequenzImage image in plasmaDialog.NewImages)
                {
                    CurrentSequenz.SequenzImageList.Add(image.Clone());
                }
                AutoSave();
            }
            Mask.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// wird aufgerufen, wenn Button "MenuItem_New" in der Menüliste gewählt wurde.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="CurrentImage"/> 
        /// <seealso cref="CurrentSequenz"/> 
        /// <seealso cref="SequenzList"/> 
        /// <seealso cref="AutoSave"/>
        private void MenuItem_New(object sender, RoutedEventArgs e)
        {
            // CurrentImage is cleared first, which disables paintPanel, then CurrentSequenz, which
            // stops playback and clears IsSequenzSelected.
            CurrentImage = null;
            CurrentSequenz = null;
            SequenzList = new ObservableCollection<Sequenz>();
            filename = string.Empty;
            // The empty list is saved, so the next start opens an empty list instead of seeding a
            // new one.
            AutoSave();
        }
        /// <summary>
        /// reagiert auf eine Änderung des Fensters.
        /// </summary>
        /// <param name="sender">das Fenster</param>
        /// <param name="e">wird nicht verwendet</param>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            // A real maximize is turned back into Normal state sized to the work area, offset by
            // 3. Example: a 1920×1040 work area gives Width 1919 and Height 1040.
            if (((MainWindows)sender).WindowState == WindowState.Maximized)
            {
                // The position is kept in locals, so the restore position that
                // ButtonMaximize_Click saved in the fields is untouched.
                double left = ((MainWindows)sender).Left + 3;
                double top = ((MainWindows)sender).Top + 3;
                ((MainWindows)sender).WindowState = WindowState.Normal;
                ((MainWindows)sender).Top = top;
                ((MainWindows)sender).Left = left;
                ((MainWindows)sender).Width = SystemParameters.WorkArea.Width - 1;
                ((MainWindows)sender).Height = SystemParameters.WorkArea.Height;
            }
        }
        /// <summary>
        /// DragMove needs the left mouse button to be down, which holds inside a
        /// MouseLeftButtonDown handler.
        /// </summary>
        private void Ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();

        private void ButtonMaximize_Click(object sender, RoutedEventArgs e)
        {
            // oldheight and oldwidth both at zero mean no saved size, so this click saves the
            // bounds and maximizes; Window_StateChanged then resizes to the work area.
            if (oldheight == 0 && oldwidth == 0)
            {
                oldtop = Top;
                oldleft = Left;
                oldheight = this.Height;
                oldwidth = this.Width;
                WindowState = WindowState.Maximized;
            }
            else
            {
                // The second click restores the saved bounds and zeroes them, so the next click
                // maximizes again.
                this.Height = oldheight;
                oldheight = 0;
                this.Width = oldwidth;
                oldwidth = 0;
                Top = oldtop;
                oldtop = 0;
                Left = oldleft;
                oldleft = 0;
            }
        }

        private void ButtonMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// wird aufgerufen, wenn der Button "ButtonPreview_Click" gedrückt wird.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        /// <seealso cref="CurrentImage"/> 
        /// <seealso cref="PreviewCurrentImage"/>
        private void ButtonPreview_Click(object sender, RoutedEventArgs e)
        {
            PreviewCurrentImage();
        }
        private void PreviewCurrentImage()
        {
            // Sends the current image to the device as a preview; without a connected device
            // nothing happens and no message appears.
            SiUSBXpDevice device = SiUSBXPDeviceChooser.GetDeviceFromChooser(this);
            bool transferOK = false;
            if (device != null && device.IsConnected)
            {
                try
                {
                    if (StopDisplay(device))
                    {
                        Thread.Sleep(10);
                        // One command byte 'P' plus 192 bytes for the image. CopyTo at offset 1
                        // requires ImageToBytes to return no more than 192 bytes.
                        byte[] writeBytes = new byte[193];
                        writeBytes[0] = (byte)'P';
                        CurrentImage.ImageToBytes().CopyTo(writeBytes, 1);
                        byte[] readBytes = device.CommunicateToDevice(writeBytes, 0, 10);
                        // Success requires an Ack in the reply's second byte; otherwise the error
                        // dialog below is shown.
                        if (readBytes != null && readBytes[1] == (byte)CommandAcknowledge.Ack)
                        {
                            transferOK = true;
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    Thread.Sleep(10);
                    StartDisplay(device);
                    device.Disconnect();
                }
                // Reached only with a connected device, so the error message means the transfer
                // failed, not that no device was found.
                if (!transferOK)
                {
                    TransferDialog transferDialog = new TransferDialog();
                    transferDialog.Owner = this;
                    transferDialog.Message = "Bei der Übertragung des Vorschau Bildes ist ein Fehler aufgetreten.\r\nBitte überprüfen Sie die Verbindung zum Gerät.";
                    transferDialog.ShowDialog();
                    return;
                }
            }
        }

        private void ButtonWhite_Click(object sender, RoutedEventArgs e)
        {
            // Shows WhiteDialog modally under the mask; nothing is read back from it here.
            WhiteDialog whiteDialog = new WhiteDialog();
            whiteDialog.Owner = this;
            Mask.Visibility = Visibility.Visible;
            whiteDialog.ShowDialog();
            Mask.Visibility = Visibility.Hidden;
        }

        private void ButtonAbout_Click(object sender, RoutedEventArgs e) => ShowInfo();

        private void ShowInfo()
        {
            // Also reached by F1 through ShowInfo.
            AboutDialog aboutDialog = new AboutDialog();
            aboutDialog.Owner = this;
            Mask.Visibility = Visibility.Visible;
            aboutDialog.ShowDialog();
            Mask.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// wird aufgerufen, wenn im Fenster eine Taste losgelassen wird.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird benötigt, um die gedrückte Taste und die Tastenkombination zu testen</param>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Tastenkombinationen werden der Reihe nach abgefragt 
            if (e.Key == System.Windows.Input.Key.S && e.KeyboardDevice.Modifiers == System.Windows.Input.
                ModifierKeys.Control)
            {
                // Ctrl+S behaves like MenuItem_Save.
                if (filename == string.Empty)
                {
                    SaveCurrentSequenceListAs();
                }
                else
                {
                    SaveCurrentSequenceList(filename);
                }
            }
            else if (e.Key == System.Windows.Input.Key.O && e.KeyboardDevice.Modifiers == System.Windows.Input.
                     ModifierKeys.Control)
            {
                FileOpen();
            }
            else if (e.Key == System.Windows.Input.Key.N && e.KeyboardDevice.Modifiers == System.Windows.Input.
                     ModifierKeys.Control)
            {
                // Modifiers is compared for equality, so Ctrl+N is matched here and the plain N
                // branch below catches N with any other modifier combination, such as Shift+N; the
                // same order holds for Delete and Insert.
                NewSequenz();
            }
            else if (e.Key == System.Windows.Input.Key.N)
            {
                // N adds an image after the current one.
                if (CurrentSequenz != null)
                {
                    NewImage();
                }
            }
            else if (e.Key == System.Windows.Input.Key.Delete && e.KeyboardDevice.Modifiers == System.Windows.Input.
                     ModifierKeys.Control)
            {
                // Ctrl+Delete deletes the whole sequence, plain Delete the current or selected
                // images.
                DeleteSequenz();
            }
            else if (e.Key == System.Windows.Input.Key.Delete)
            {
                DeleteImage();
            }
            else if (e.Key == System.Windows.Input.Key.Insert && e.KeyboardDevice.Modifiers == System.Windows.Input.
                     ModifierKeys.Control)
            {
                CopySequenz();
            }
            else if (e.Key == System.Windows.Input.Key.Insert)
            {
                // Ctrl+Insert copies the sequence, plain Insert the current image.
                CopyImage();
            }
            else if (e.Key == System.Windows.Input.Key.F5)
            {
                UpdateSequenzList();
            }
            else if (e.Key == System.Windows.Input.Key.F1)
            {
                ShowInfo();
            }
            else if (e.Key == System.Windows.Input.Key.Space)
            {
                PreviewCurrentImage();
            }
            else if (e.Key == System.Windows.Input.Key.Up && e.KeyboardDevice.Modifiers == System.Windows.Input.
                     ModifierKeys.Control)
            {
                // Ctrl plus an arrow key shifts the image in paintPanel; Ctrl+1 to Ctrl+5 clear
                // it, pick a drawing mode or switch the colour.
                paintPanel.MoveUp();
            }
            else if (e.Key == System.Windows.Input.Key.Down && e.KeyboardDevice.Modifiers == System.Windows.Input.
                     ModifierKeys.Control)
            {
                paintPanel.MoveDown();
            }
            else if (e.Key == System.Windows.Input.Key.Left && e.KeyboardDevice.Modifiers == System.Windows.Input.
                     ModifierKeys.Control)
            {
                paintPanel.MoveLeft();
            }
            else if (e.Key == System.Windows.Input.Key.Right && e.KeyboardDevice.Modifiers == System.Windows.Input.
                     ModifierKeys.Control)
            {
                paintPanel.MoveRight();
            }
            else if (e.Key == System.Windows.Input.Key.D1 && e.KeyboardDevice.Modifiers == System.Windows.Input.
                     ModifierKeys.Control)
            {
                paintPanel.ClearImage();
            }
            else if (e.Key == System.Windows.Input.Key.D2 && e.KeyboardDevice.Modifiers == System.Windows.Input.
                     ModifierKeys.Control)
            {
                paintPanel.CurrentMode = DrawMode.Dropper;
            }
            else if (e.Key == System.Windows.Input.Key.D3 && e.KeyboardDevice.Modifiers == System.Windows.Input.
                     ModifierKeys.Control)
            {
                paintPanel.CurrentMode = DrawMode.Fill;
            }
            else if (e.Key == System.Windows.Input.Key.D4 && e.KeyboardDevice.Modifiers == System.Windows.Input.
                     ModifierKeys.Control)
            {
                paintPanel.CurrentMode = DrawMode.Brush;
            }
            else if (e.Key == System.Windows.Input.Key.D5 && e.KeyboardDevice.Modifiers == System.Windows.Input.
                     ModifierKeys.Control)
            {
                paintPanel.SwitchColor();
            }
            // copy - paste - delete
            else if (e.Key == System.Windows.Input.Key.C && e.KeyboardDevice.Modifiers == System.Windows.Input.
                     ModifierKeys.Control)
            {
                // Copy stores references to the selected images, not copies; paste clones them, so
                // the same clipboard can be pasted many times.
                coppiedImages.Clear();
                for (int i = 0; i < listViewSequenz.SelectedItems.Count; i++)
                {
                    coppiedImages.Add((SequenzImage)listViewSequenz.SelectedItems[i]);
                }
            }
            else if (e.Key == System.Windows.Input.Key.X && e.KeyboardDevice.Modifiers == System.Windows.Input.
                     ModifierKeys.Control && CurrentSequenz != null)
            {
                // Cut keeps the removed images in coppiedImages, removes them from the sequence,
                // and no AutoSave runs until the next saving action.
                coppiedImages.Clear();
                for (int i = 0; i < listViewSequenz.SelectedItems.Count; i++)
                {
                    coppiedImages.Add((SequenzImage)listViewSequenz.SelectedItems[i]);
                }
                for (int i = 0; i < coppiedImages.Count; i++)
                {
                    CurrentSequenz.SequenzImageList.Remove(coppiedImages[i]);
                }
                // As with DeleteImage, a sequence emptied by cut gets a blank image.
                if (CurrentSequenz.SequenzImageList.Count == 0)
                {
                    NewImage();
                }
            }
            else if (e.Key == System.Windows.Input.Key.V && e.KeyboardDevice.Modifiers == System.Windows.Input.
                     ModifierKeys.Control)
            {
                // Paste needs stored images and a selected sequence.
                if (coppiedImages.Count > 0 && CurrentSequenz != null)
                {
                    // The whole paste must fit. Example: with 11094 images and three stored, 11097
                    // is not below the limit, so nothing is pasted and the message is shown.
                    if (MainWindows.MaxImages > CountImages() + coppiedImages.Count)
                    {
                        // Pasting goes after the item in SelectedItems that was selected last,
                        // which need not be the lowest one in the list. Example: insertion point 4
                        // and three copies put the new images at 5, 6 and 7, and index 7 becomes
                        // CurrentImage. Without a selection, e.g. right after a cut, they go at the end.
                        int currentIndex = listViewSequenz.SelectedItems.Count == 0 ? CurrentSequenz.SequenzImageList.Count - 1 : CurrentSequenz.SequenzImageList.IndexOf((SequenzImage)listViewSequenz.SelectedItems[listViewSequenz.SelectedItems.Count - 1]);
                        for (int i = 0; i < coppiedImages.Count; i++)
                        {
                            CurrentSequenz.SequenzImageList.Insert(currentIndex + 1 + i, coppiedImages[i].Clone());
                        }
                        CurrentImage = CurrentSequenz.SequenzImageList[currentIndex + coppiedImages.Count];
                    }
                    else
                    {
                        TransferDialog transferDialog = new TransferDialog();
                        transferDialog.Owner = this;
                        transferDialog.Message = "Die maximale Anzahl an Bilder ist bereits angelegt oder würde durch das Einfügen überschritten werden.\r\nSie müssen zuerst bestehende löschen um die Kopierten einfügen zu können";
                        transferDialog.ShowDialog();
                    }
                    AutoSave();
                }
            }
        }

        /// <summary>
        /// wird aufgerufen, wenn der Button einen der Ticker-Buttons gedrückt wird.
        /// </summary>
        /// <param name="direction">int Richtung in die der Ticker gehen soll 0= oben, 1= unten, 2= links, 3= rechts</param>
        /// <seealso cref="CurrentImage"/>
        /// <seealso cref="CurrentSequenz"/>
        /// <seealso cref="CountImages"/>
        private void CreateTicker(int direction)
        {
            // Builds a scroll animation: between each pair of neighbouring images, seven frames in
            // which the first image moves out by n pixels and the next moves in. With k images the
            // result has k + 7·(k − 1) images, e.g. 17 for 3.
            ObservableCollection<SequenzImage> oldImages = CurrentSequenz.SequenzImageList;
            ObservableCollection<SequenzImage> newImages = new ObservableCollection<SequenzImage>();
            // The check adds seven per existing image on top of the current total, which is more
            // than the 7·(k − 1) frames actually added.
            if (MainWindows.MaxImages > CountImages() + oldImages.Count * 7)
            {
                for (int p = 0; p < oldImages.Count; p++)
                {
                    // Each original image is kept as a clone; the last one gets no frames after
                    // it.
                    newImages.Add(oldImages[p].Clone());
                    if (p + 1 < oldImages.Count)
                    {
                        // n is the shift in pixels, 1 to 7; shift 0 and shift 8 are the two
                        // original images.
                        for (int n = 1; n < 8; n++)
                        {
                            SequenzImage newImage = new SequenzImage();
                            for (int x = 0; x < 8; x++)
                            {
                                for (int y = 0; y < 8; y++)
                                {
                                    int index = x + y * 8;
                                    if (direction == 0)
                                    {
                                        // Direction 0 (up) reads row y + n wrapped to 0..7;
                                        // directions 1 to 3 do the same downward, to the left and
                                        // to the right.
                                        index = x + (y + n) % 8 * 8;
                                    }
                                    else if (direction == 1)
                                    {
                                        index = x + (y - n + 8) % 8 * 8;
                                    }
                                    else if (direction == 2)
                                    {
                                        index = (x + n) % 8 + y * 8;
                                    }
                                    else if (direction == 3)
                                    {
                                        index = (x - n + 8) % 8 + y * 8;
                                    }
                                    // Pixels whose shifted position stays inside the grid come
                                    // from the current image, the rest from the next image.
                                    // Example: left, n = 3: x = 2 reads column 5 of the current
                                    // image; x = 6 reads column 1 of the next image.
                                    if ((x + n < 8 && direction == 2) || (x - n >= 0 && direction == 3) || (y + n < 8 && direction == 0) || (y - n >= 0 && direction == 1))
                                    {
                                        newImage.Pixels[x + y * 8] = oldImages[p].Pixels[index];
                                    }
                                    else {
                                        newImage.Pixels[x + y * 8] = oldImages[p + 1].Pixels[index];
                                    }
                                }
                            }
                            // PixelImage is refreshed from the new pixels so the list shows the
                            // frame.
                            newImage.PixelImage = newImage.PixelsAsBitmapImage();
                            newImages.Add(newImage);
                        }
                    }
                }
                // The generated list replaces the sequence's list and its first image becomes
                // current.
                CurrentSequenz.SequenzImageList = newImages;
                if (newImages.Count > 0)
                {
                    CurrentImage = CurrentSequenz.SequenzImageList[0];
                }
            }
            else
            {
                TransferDialog transferDialog = new TransferDialog();
                transferDialog.Owner = this;
                transferDialog.Message = "Das erzeugen des Bildlaufes würde die maximale Anzahl an Bilder überschreiten.\r\nSie müssen zuerst bestehende löschen um den Bildlauf zu erzeugen.";
                transferDialog.ShowDialog();
            }
            AutoSave();
        }
        private void ButtonTickerUp_Click(object sender, RoutedEventArgs e) => CreateTicker(0);

        private void ButtonTickerDown_Click(object sender, RoutedEventArgs e) => CreateTicker(1);

        private void ButtonTickerLeft_Click(object sender, RoutedEventArgs e) => CreateTicker(2);

        private void ButtonTickerRight_Click(object sender, RoutedEventArgs e) => CreateTicker(3);

        /// <summary>
        /// The two mode buttons set FS20Mode directly; the value decides the transfer mode and is
        /// stored with the next save.
        /// </summary>
        private void ButtonRGBMatrix_Click(object sender, RoutedEventArgs e) => FS20Mode = true;

        private void ButtonRGBMM8x8_Click(object sender, RoutedEventArgs e) => FS20Mode = false;

        private void MenuItem_CheckFlash(object sender, RoutedEventArgs e)
        {
            // Builds the usage text from the current counts. Example: "12 von 1000" for sequences.
            string FlashUsageString = string.Empty;
            FlashUsageString += "Speicherauslastung\r\n";
            FlashUsageString += "Sequenzen:\r\n";
            FlashUsageString += CountSequenzes() + " von " + MainWindows.MaxSequenz + "\r\n";
            FlashUsageString += "\r\n";
            FlashUsageString += "Bilder:\r\n";
            FlashUsageString += CountImages() + " von " + MainWindows.MaxImages;
            TransferDialog transferDialog = new TransferDialog();
            transferDialog.Owner = this;
            transferDialog.Message = FlashUsageString;
            transferDialog.Mode = (int)TransferMode.NotNeeded;
            transferDialog.ShowDialog();
        }
        /// <summary>
        /// wird aufgerufen, wenn der Button "ButtonDisplaytest_Click" gedrückt wird.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        private void ButtonDisplaytest_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the device's display test: it asks for the state with 'A','?' and sends the
            // opposite value.
            SiUSBXpDevice device = SiUSBXPDeviceChooser.GetDeviceFromChooser(this);
            string message = "Bei der Übertragung des Vorschau Bildes ist ein Fehler aufgetreten.\r\nBitte überprüfen Sie die Verbindung zum Gerät.";
            TransferDialog transferDialog=new TransferDialog();
            transferDialog.Owner=this;
            transferDialog.Message=message;
            if (device != null && device.IsConnected)
            {
                try
                {
                    if (StopDisplay(device))
                    {
                        Thread.Sleep(10);
                        byte[] writeBytes = new byte[2];
                        writeBytes[0] = (byte)'A';
                        writeBytes[1] = (byte)'?';
                        // The reply's second byte carries the current state, '1' or '0'.
                        byte[] readBytes = device.CommunicateToDevice(writeBytes, 0, 10);
                        if (readBytes != null)
                        {
                            // '1' leads to 'A','0' (test off), '0' to 'A','1' (test on).
                            if (readBytes[1] == (byte)'1')
                            {
                                writeBytes = new byte[2];
                                writeBytes[0] = (byte)'A';
                                writeBytes[1] = (byte)'0';
                                message = "Display-Test wurde deaktiviert";
                            }
                            else if (readBytes[1] == (byte)'0')
                            {
                                writeBytes = new byte[2];
                                writeBytes[0] = (byte)'A';
                                writeBytes[1] = (byte)'1';
                                message = "Display-Test wurde aktiviert";
                            }
                            // Any other reply leaves writeBytes as 'A','?', which is sent again,
                            // and the message stays the error text.
                            readBytes = device.CommunicateToDevice(writeBytes, 0, 10);
                            transferDialog.Mode = (int)TransferMode.NotNeeded;
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    Thread.Sleep(10);
                    StartDisplay(device);
                    device.Disconnect();
                }
                // The message is only shown when a connected device was found.
                transferDialog.Message = message;
                transferDialog.ShowDialog();
            }
        }
        /// <summary>
        /// wird aufgerufen, wenn der Button "ButtonManual_Click" gedrückt wird.
        /// </summary>
        /// <param name="sender">wird nicht verwendet</param>
        /// <param name="e">wird nicht verwendet</param>
        private void ButtonManual_Click(object sender, RoutedEventArgs e)
        {
            // Each button opens its own manual through OpenManual.
            OpenManual("Bedienungsanleitung_FS20RGB-SA.pdf");
        }

        private void ButtonManual1_Click(object sender, RoutedEventArgs e)
        {
            OpenManual("Bedienungsanleitung_RGBMM8x8.pdf");
        }
        /// <summary>
        /// öffnet die angegebene Anleitung (mit dem zugeordneten Programm).
        /// </summary>
        /// <param name="filename">Dateinamen der anzuzeigenden Anleitung</param>
        private void OpenManual(string filename)
        {
            try
            {
                // The relative name is resolved against the current working directory. Any
                // exception from starting the process is shown as a message instead of being
                // thrown.
                ProcessStartInfo openManualInfo = new ProcessStartInfo(filename);
                Process.Start(openManualInfo);
            }
            catch (Exception ex)
            {
                TransferDialog transferDialog = new TransferDialog();
                transferDialog.Owner = this;
                transferDialog.Message = ex.Message;
                transferDialog.ShowDialog();
            }
        }
    }
}
