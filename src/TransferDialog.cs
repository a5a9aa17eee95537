/*
 * Moves sequence data between the application and the flash memory of a USB-attached device
 * through a modal WPF dialog, running one operation chosen by Mode when the window initializes.
 * For a write, PrepareSequenzList assigns IDs and image start and stop addresses.
 * GetSequenzListBytes then lays the sequence records and images into page buffers, keeping only
 * pages that differ from the FlashPages mirror, and SetSequenzList sends those pages; if the
 * device serial differs from OldSerial, the flash is erased through DeleteFlash first. A read
 * fetches the pages, rebuilds SequenzList with its images and makes the snapshot the new mirror.
 * FlashPages and OldSerial together record what the dialog takes the flash to hold, and every
 * operation reports its outcome through Message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;

namespace RGBMatrix
{
    /// <summary>
    /// Interaction logic for TransferDialog.xaml
    /// </summary>
    public partial class TransferDialog : Window
    {
        /// <summary>
        /// Backing field for SequenzList; CheckFS20Commands uses it directly, the other methods go
        /// through the property.
        /// </summary>
        ObservableCollection<Sequenz> sequenzList;
        public ObservableCollection<Sequenz> SequenzList
        {
            get { return sequenzList; }
            set { sequenzList = value; }
        }

        /// <summary>
        /// Percentage bound to the progress display; the transfer loops set it and then pump the
        /// dispatcher so the new value is drawn before the loop continues.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(int), typeof(TransferDialog), new UIPropertyMetadata(0));
        public int Progress
        {
            get { return (int)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        /// <summary>
        /// Starts Visible, while MessageVisibly starts Collapsed; Window_Initialized swaps the two
        /// once the chosen operation has returned.
        /// </summary>
        public static readonly DependencyProperty ProgressVisiblyProperty = DependencyProperty.Register("ProgressVisibly", typeof(Visibility), typeof(TransferDialog), new UIPropertyMetadata(Visibility.Visible));
        public Visibility ProgressVisibly
        {
            get { return (Visibility)GetValue(ProgressVisiblyProperty); }
            set { SetValue(ProgressVisiblyProperty, value); }
        }

        public static readonly DependencyProperty MessageVisiblyProperty = DependencyProperty.Register("MessageVisibly", typeof(Visibility), typeof(TransferDialog), new UIPropertyMetadata(Visibility.Collapsed));
        public Visibility MessageVisibly
        {
            get { return (Visibility)GetValue(MessageVisiblyProperty); }
            set { SetValue(MessageVisiblyProperty, value); }
        }

        /// <summary>
        /// Result text written by each operation; SetSequenzList also uses it as the text of the
        /// exception it throws on a serial mismatch.
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(TransferDialog), new UIPropertyMetadata(string.Empty));
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// Selects what Window_Initialized does, as a TransferMode: Read, Write_Update or Write_Send,
        /// Clear, OK (OK/cancel question), NotNeeded (plain message); any other value shows only Cancel.
        /// </summary>
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(int), typeof(TransferDialog), new UIPropertyMetadata(0));
        public int Mode
        {
            get { return (int)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        /// <summary>
        /// Mirror of the device flash, indexed by page ID. GetSequenzListBytes compares against it
        /// to drop unchanged pages. DeleteFlash replaces it with an all-0xFF image, and a
        /// successful read replaces it with the read snapshot.
        /// </summary>
        public static readonly DependencyProperty FlashDataProperty = DependencyProperty.Register("FlashData", typeof(ObservableCollection<FlashPage>), typeof(TransferDialog), new UIPropertyMetadata(null));
        public ObservableCollection<FlashPage> FlashPages
        {
            get { return (ObservableCollection<FlashPage>)GetValue(FlashDataProperty); }
            set { SetValue(FlashDataProperty, value); }
        }

        /// <summary>
        /// Serial of the device the FlashPages mirror belongs to; a write to a device with another
        /// serial erases the whole flash first so that the mirror matches again.
        /// </summary>
        public static readonly DependencyProperty OldSerialProperty = DependencyProperty.Register("OldSerial", typeof(string), typeof(TransferDialog), new UIPropertyMetadata(string.Empty));
        public string OldSerial
        {
            get { return (string)GetValue(OldSerialProperty); }
            set { SetValue(OldSerialProperty, value); }
        }

        /// <summary>
        /// Setting DataContext to the window itself lets the XAML bind to the dependency properties
        /// above; the flash mirror starts empty.
        /// </summary>
        public TransferDialog()
        {
            InitializeComponent();
            DataContext = this;
            FlashPages = new ObservableCollection<FlashPage>();
        }

        /// <summary>
        /// Renames the sequence so that no entry of SequenzList already uses the name, and returns
        /// the same object. A trailing "-number" is split off as a counter. Example: for "Clock",
        /// when "Clock" already exists, counter 0 is taken, so "Clock - 1" is tried next and used
        /// if free. For "Clock - 2", the base is "Clock", and "Clock - 2", "Clock - 3", and so on
        /// are tried.
        /// </summary>
        private Sequenz GetUniqName(Sequenz sequenz)
        {
            bool unique = false;
            string name = sequenz.Name;
            if (sequenz.Name.Contains("-") && int.TryParse(sequenz.Name.Substring(sequenz.Name.LastIndexOf("-") + 1), out _))
            {
                // Text before the last '-' is the base name when a counter follows it; a name such
                // as "A-B" is kept whole.
                name = sequenz.Name.Substring(0, sequenz.Name.LastIndexOf("-")).Trim();
            }
            int uniqNumber = 0;
            if (sequenz.Name.Contains("-"))
            {
                // A non-numeric suffix leaves uniqNumber at 0, so the whole name alone is tried
                // first.
                int.TryParse(sequenz.Name.Substring(sequenz.Name.LastIndexOf("-") + 1), out uniqNumber);
            }
            // Each pass checks one candidate against the whole list; a clash raises the counter
            // and repeats, so the loop ends at the first free counter.
            while (!unique)
            {
                unique = true;
                foreach (Sequenz item in SequenzList)
                {
                    // Counter 0 stands for the bare name, but "name - 0" is treated as taken as
                    // well.
                    if (item.Name == name + " - " + uniqNumber || (item.Name == name && uniqNumber == 0))
                    {
                        unique = false;
                        break;
                    }
                }
                if (unique && uniqNumber == 0)
                {
                    sequenz.Name = name;
                }
                else if (unique)
                {
                    sequenz.Name = name + " - " + uniqNumber;
                }
                else
                {
                    uniqNumber++;
                }
            }
            return sequenz;
        }

        /// <summary>
        /// Assigns consecutive IDs and packs the images of all sequences back to back from
        /// FirstPicturePage. An address is page * 1024 + offset, and the offset wraps at
        /// PageLenght. Example: three images starting at offset 0 give a last-image offset of 2 *
        /// 192 = 384, assuming that fits the page. The next sequence then starts at 384 + 192 =
        /// 576, or at 576 - PageLenght on the next page if that passes the page end.
        /// </summary>
        private void PrepareSequenzList()
        {
            int sequenzID = 0;
            uint pageID = MainWindows.FirstPicturePage;
            uint byteIDinPage = 0;
            uint upperPageID = 0x00;
            uint stopOffset = 0;

            foreach (Sequenz item in SequenzList)
            {
                item.ID = sequenzID;
                item.StartAdress = pageID * 1024 + byteIDinPage;
                // StopAdress points at the start of the last image, not past its end, which is why
                // 192 is added afterwards to find the next free byte.
                stopOffset = (uint)(byteIDinPage + (item.SequenzImageList.Count - 1) * 192);
                // Full pages crossed by the stop offset move the page number forward, and the
                // remainder becomes the offset within that page.
                upperPageID = pageID + (stopOffset - stopOffset % MainWindows.PageLenght) / MainWindows.PageLenght;
                stopOffset = stopOffset % MainWindows.PageLenght;
                item.StopAdress = upperPageID * 1024 + stopOffset;
                byteIDinPage = stopOffset + 192;
                pageID = upperPageID;
                // A wrap at the page end moves the next sequence to offset 0, or further, of the
                // following page.
                if (byteIDinPage >= MainWindows.PageLenght)
                {
                    byteIDinPage -= MainWindows.PageLenght;
                    pageID += 1;
                }
                sequenzID++;
            }
        }



        /// <summary>
        /// Finds pairs of active sequences that share an FS20 command and lists them in one
        /// message. A nested OK/Cancel dialog then asks whether to resolve them. On OK, every later
        /// duplicate is marked Deleted and the first one is kept. Example: A, B and C share a
        /// command, so B and C become deleted. On Cancel, false is returned and the caller skips
        /// the transfer.
        /// </summary>
        private bool CheckFS20Commands()
        {
            string message = "Jede Kombination aus Hauscode, Kanal und Befehl darf nur bei einer aktiven Sequenz verwendet werden.\r\nAktuell sind diese bei folgenden identisch:\r\n";
            bool check = false;
            for (int i = 0; i < sequenzList.Count; i++)
            {
                if (!sequenzList[i].Deleted)
                {
                    // j starts at i, and the i < j test skips comparing a sequence with itself, so
                    // each pair is reported once.
                    for (int j = i; j < sequenzList.Count; j++)
                    {
                        if ((i < j) && (!sequenzList[j].Deleted) && (sequenzList[i].FS20Command.Equals(sequenzList[j].FS20Command)))
                        {
                            check = true;
                            message += sequenzList[i].Name + " und " + sequenzList[j].Name + ".\r\n";
                        }
                    }
                }
            }
            if (check)
            {
                message += "\r\n\r\nWollen Sie die Sequenzen deaktivieren, die einen bereits benutzte Kombination verwenden?\r\nAndernfalls wird die Übertragung abgebrochen und die Einstellung muss manuell geändert werden";
                // TransferMode.OK makes the nested dialog a plain question with OK and Cancel.
                TransferDialog dialog = new TransferDialog() { Owner = this, Mode = (int)TransferMode.OK, Message = message };
                // ShowDialog returns a nullable result; Value is true only when the nested dialog
                // was closed with OK.
                if (dialog.ShowDialog().Value)
                {
                    for (int i = 0; i < sequenzList.Count; i++)
                    {
                        if (!sequenzList[i].Deleted)
                        {
                            // The same pair scan as above. A sequence marked here is skipped when
                            // it later comes up as i, so only later duplicates are changed.
                            for (int j = i; j < sequenzList.Count; j++)
                            {
                                if ((i < j) && (!sequenzList[j].Deleted) && (sequenzList[i].FS20Command.Equals(sequenzList[j].FS20Command)))
                                {
                                    sequenzList[j].Deleted = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the page images for a write. Header pages hold the sequence records back to back
        /// from page 0. Images go to the addresses set by PrepareSequenzList, with all unused bytes
        /// left at 0xFF. Pages equal to the FlashPages mirror are then dropped, so the result holds
        /// only pages to send. This relies on FlashPages having an entry at every page index built
        /// here.
        /// </summary>
        private ObservableCollection<FlashPage> GetSequenzListBytes()
        {
            List<uint> specialPages = new List<uint>();
            ObservableCollection<FlashPage> bytesOfSequenz = new ObservableCollection<FlashPage>();
            // Header pages start filled with 0xFF, the erased state, so gaps between records read
            // back as empty.
            for (int x = 0; x < MainWindows.FirstPicturePage; x++)
            {
                bytesOfSequenz.Add(new FlashPage(x, DefaultBytes()));
            }
            int pageID = 0;
            int pageOffset = 0;
            foreach (Sequenz item in SequenzList)
            {
                // Below this offset the whole record is copied at once; otherwise it is copied
                // byte by byte so that any part past the page end spills into the next page.
                if (pageOffset < (512 - 16))
                {
                    item.GetSequenzBytes().CopyTo(bytesOfSequenz[pageID].PageBytes, pageOffset);
                }
                else
                {
                    byte[] sequenceBytes = item.GetSequenzBytes();
                    for (int i = 0; i < sequenceBytes.Length; i++)
                    {
                        if (i < MainWindows.PageLenght - pageOffset)
                        {
                            bytesOfSequenz[pageID].PageBytes[pageOffset + i] = sequenceBytes[i];
                        }
                        else
                        {
                            // Bytes past the page end continue at the start of the following
                            // header page.
                            bytesOfSequenz[pageID + 1].PageBytes[(pageOffset + i) % MainWindows.PageLenght] = sequenceBytes[i];
                        }
                    }
                }
                pageOffset += Sequenz.SequenzLength;

                // Once a record reaches or passes the page end, later records continue in the next
                // header page at the wrapped offset.
                if (pageOffset >= MainWindows.PageLenght)
                {
                    pageOffset = pageOffset % MainWindows.PageLenght;
                    pageID++;
                }
                // Splits the start address into a page number (address / 1024) and an offset; e.g.
                // 5 * 1024 + 400 gives page 5, offset 400.
                uint sAdress = item.StartAdress % 1024;
                uint sPageID = (item.StartAdress - sAdress) / 1024;
                uint sEndPageID = item.StopAdress / 1024;

                // Adds pages until the list extends one page past the last image page, which
                // leaves room for an image that spills into the next page.
                while (sEndPageID + 1 >= bytesOfSequenz.Count)
                {
                    bytesOfSequenz.Add(new FlashPage(bytesOfSequenz.Count, DefaultBytes()));
                }
                foreach (SequenzImage varImage in item.SequenzImageList)
                {
                    // Pages holding a white image are recorded and later sent even if they equal
                    // the mirror.
                    if (varImage.WhiteImage())
                    {
                        specialPages.Add(sPageID);
                    }
                    // An image that fits before the page end is copied in one block; otherwise its
                    // 192 bytes are written one at a time and wrap to offset 0 of the next page.
                    if (sAdress + 192 < MainWindows.PageLenght)
                    {
                        varImage.ImageToBytes().CopyTo(bytesOfSequenz[(int)sPageID].PageBytes, (int)sAdress);
                        sAdress += 192;
                    }
                    else
                    {
                        byte[] bImage = varImage.ImageToBytes();
                        for (int i = 0; i < 192; i++)
                        {
                            bytesOfSequenz[(int)sPageID].PageBytes[sAdress] = bImage[i];
                            if (sAdress < MainWindows.PageLenght - 1)
                            {
                                sAdress++;
                            }
                            else
                            {
                                sAdress = 0;
                                sPageID++;
                            }
                        }
                        // After a split image, the page it ended in is also recorded as special.
                        if (varImage.WhiteImage())
                        {
                            specialPages.Add(sPageID);
                        }
                    }
                }
            }
            // Runs backwards so that RemoveAt does not shift the indices still to be compared.
            for (int i = bytesOfSequenz.Count - 1; i >= 0; i--)
            {
                if (FlashPages[i].Equals(bytesOfSequenz[i]) && !specialPages.Contains((uint)i))
                {
                    // page identical => do not update
                    bytesOfSequenz.RemoveAt(i);
                }
            }
            return bytesOfSequenz;
        }

        /// <summary>
        /// Writes the changed pages to the device chosen by the user, then sends the number of
        /// sequence slots. On success OldSerial is updated; in every case Message is set to the
        /// outcome.
        /// </summary>
        private void SetSequenzList()
        {
            bool done = false;
            SiUSBXpDevice usbDevice = SiUSBXPDeviceChooser.GetDeviceFromChooser(Owner);
            bool checkFS20 = true;
            if (usbDevice != null && usbDevice.IsConnected)
            {
                // The FS20 duplicate check runs only for devices with PID1; other devices go
                // straight to writing.
                if (usbDevice.PID == MainWindows.PID1)
                {
                    checkFS20 = CheckFS20Commands();
                }
                if (checkFS20)
                {
                    // A device other than the one the mirror came from is erased first, so that
                    // every page differing from 0xFF is sent.
                    if (usbDevice.Serial != OldSerial)
                    {
                        DeleteFlash(usbDevice);
                    }
                    try
                    {
                        // DeleteFlash takes the new serial only after a good erase; otherwise the
                        // mirror does not match the device and nothing is written.
                        if (usbDevice.Serial != OldSerial)
                        {
                            throw new InvalidOperationException(Message);
                        }
                        ObservableCollection<FlashPage> pages = GetSequenzListBytes();
                        int UIrefresh = 0;
                        int size = 0;

                        // The slot count is the ID of the last sequence that is not deleted, plus
                        // one; deleted sequences in between still count.
                        foreach (Sequenz item in SequenzList)
                        {
                            if (!item.Deleted)
                            {
                                size = item.ID + 1;
                            }
                        }
                        try
                        {
                            // done takes the result of StopDisplay, so if no page differs, the
                            // loop is skipped and only the slot count is sent.
                            if (done = MainWindows.StopDisplay(usbDevice))
                            {
                                for (int i = 0; i < pages.Count; i++)
                                {
                                    // Write packet: opcode at byte 0, page ID from byte 1, page
                                    // data from byte 3.
                                    byte[] pageBytes = new byte[531];
                                    pageBytes[0] = (byte)OPCODE.FLASHWRITE;
                                    BitConverter.GetBytes(pages[i].PageID).CopyTo(pageBytes, 1);
                                    pages[i].PageBytes.CopyTo(pageBytes, 3);
                                    pageBytes = usbDevice.CommunicateToDevice(pageBytes, 0, 5);
                                    // A page counts as written only if the reply echoes FLASHWRITE
                                    // with YES; any other reply stops the loop with done false.
                                    if (pageBytes != null && pageBytes[0] == (byte)OPCODE.FLASHWRITE && pageBytes[1] == (byte)ANSWER.YES)
                                    {
                                        done = true;
                                        if (FlashPages.Count >= i + 1)
                                        {
                                            // The mirror takes each page as soon as the device
                                            // confirms it, so after a failure it still matches the
                                            // pages already written.
                                            FlashPages[pages[i].PageID] = pages[i];
                                        }
                                        else
                                        {
                                            FlashPages.Add(pages[i]);
                                        }
                                        Action EmptyDelegate = delegate () { };
                                        // Progress is refreshed every 100 pages in Write_Send
                                        // and every 10 in Write_Update.
                                        if (UIrefresh >= 100 && Mode == (int)TransferMode.Write_Send)
                                        {
                                            // Integer percentage of pages sent so far; e.g. page
                                            // 250 of 500 gives 50.
                                            Progress = (i * 100) / (pages.Count);
                                            UIrefresh = 0;
                                        }
                                        else if (UIrefresh >= 10 && Mode == (int)TransferMode.Write_Update)
                                        {
                                            Progress = (i * 100) / (pages.Count);
                                            UIrefresh = 0;
                                        }
                                        else
                                        {
                                            UIrefresh++;
                                        }
                                        // A synchronous invoke at Render priority lets the
                                        // dispatcher draw pending changes, such as Progress, while
                                        // this loop blocks the UI thread.
                                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);
                                    }
                                    else
                                    {
                                        done = false;
                                        break;
                                    }
                                }
                                if (done)
                                {
                                    // Slot count, low byte first; e.g. 300 is sent as 44 and 1.
                                    byte[] pageBytes = new byte[5];
                                    pageBytes[0] = (byte)OPCODE.FLASHSET;
                                    pageBytes[1] = (byte)(size % 256);
                                    pageBytes[2] = (byte)(size / 256);
                                    pageBytes = usbDevice.CommunicateToDevice(pageBytes, 0, 5);
                                }
                            }
                        }
                        catch
                        {
                            done = false;
                        }
                        finally
                        {
                            // Whatever the outcome, the display is restarted after a short pause
                            // and the device is disconnected.
                            Thread.Sleep(10);
                            MainWindows.StartDisplay(usbDevice);
                            usbDevice.Disconnect();
                        }
                    }
                    catch
                    {
                        done = false;
                        usbDevice.Disconnect();
                    }
                }
                else
                {
                    usbDevice.Disconnect();
                }
            }
            // A declined FS20 check takes precedence; a missing device leaves done false and
            // yields the connection error. The success count includes deleted sequences.
            if (!checkFS20)
            {
                Message = "Die Übertragung wurde nicht durchgeführt.";
            }
            else if (!done)
            {
                Message = "Beim Übertragen der Sequenzen ist ein Fehler aufgetreten.\r\nBitte überprüfen Sie die Verbindung zum Gerät.";
            }
            else
            {
                OldSerial = usbDevice.Serial;
                Message = SequenzList.Count + "  Sequenzen erfolgreich übertragen.";
            }
        }


        /// <summary>
        /// Reads the device flash page by page into a snapshot and rebuilds SequenzList from the
        /// header records and image data. It then shows OK so that the user can accept the list.
        /// Any exception thrown while rebuilding appends its text to Message.
        /// </summary>
        private void GetSequenzList()
        {
            try
            {
                bool done = false;
                int progressStep = 0;
                SiUSBXpDevice usbDevice = SiUSBXPDeviceChooser.GetDeviceFromChooser(Owner);
                ObservableCollection<FlashPage> flashSnapshot = new ObservableCollection<FlashPage>();
                if (usbDevice != null && usbDevice.IsConnected)
                {
                    try
                    {
                        // The display is stopped for the read and restarted in the finally block,
                        // even if a page read fails.
                        if (done = MainWindows.StopDisplay(usbDevice))
                        {
                            Thread.Sleep(5);
                            // Requests page IDs 0 through 4095 in order; the first bad reply stops
                            // the read, and done becomes false.
                            for (int i = 0; i < 4096; i++)
                            {
                                byte[] pageBytes = new byte[5];
                                pageBytes[0] = (byte)OPCODE.FLASHREAD;
                                BitConverter.GetBytes(i).CopyTo(pageBytes, 1);                                      // pageID
                                pageBytes = usbDevice.CommunicateToDevice(pageBytes, 0, 538);                       // read pages
                                if (pageBytes != null && pageBytes[0] == (byte)OPCODE.FLASHREAD && pageBytes[0] != (byte)ANSWER.NO)
                                {
                                    done = true;
                                    // The snapshot stores each reply as read, with the FLASHREAD
                                    // echo in its first byte.
                                    flashSnapshot.Add(new FlashPage(i, pageBytes));
                                    if (progressStep >= 100)
                                    {
                                        Progress = (i * 100) / (4096);
                                        progressStep = 0;
                                    }
                                    else
                                    {
                                        progressStep++;
                                    }
                                    Action EmptyDelegate = delegate () { };
                                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);
                                }
                                else
                                {
                                    done = false;
                                    break;
                                }
                            }
                        }
                    }
                    catch
                    {
                        done = false;
                    }
                    finally
                    {
                        MainWindows.StartDisplay(usbDevice);
                        usbDevice.Disconnect();
                    }
                }
                if (!done)
                {
                    Message = "Beim Auslesen der Sequenzen ist ein Fehler aufgetreten.\r\nBitte überprüfen Sie die Verbindung zum Gerät.";
                }
                else
                {
                    FlashPages = flashSnapshot;
                    OldSerial = usbDevice.Serial;
                    SequenzList = new ObservableCollection<Sequenz>();
                    List<byte> allPageBytes = new List<byte>();
                    // Concatenates the header pages and removes each page's leading echo byte, so
                    // the records lie back to back as they were written.
                    for (int i = 0; i < MainWindows.FirstPicturePage; i++)
                    {
                        allPageBytes.AddRange(flashSnapshot[i].PageBytes);
                        allPageBytes.RemoveAt((i * MainWindows.PageLenght));
                    }
                    // Scans the first 32000 header bytes one record at a time; if the header pages
                    // hold fewer bytes, indexing throws and the outer catch appends the error.
                    for (int i = 0; i < 32000; i += Sequenz.SequenzLength)
                    {
                        byte[] sequenceBytes = new byte[Sequenz.SequenzLength];
                        int checkSUM = 0;
                        for (int j = 0; j < Sequenz.SequenzLength; j++)
                        {
                            sequenceBytes[j] = allPageBytes[i + j];
                            checkSUM += sequenceBytes[j];
                        }
                        int index = i / Sequenz.SequenzLength;
                        // The integer average can be 255 only if every byte is 0xFF, so a fully
                        // erased record is skipped and any other record becomes a sequence.
                        if (checkSUM / Sequenz.SequenzLength != 255)
                        {
                            // The record's position is passed as its index, and the name is made
                            // unique against the sequences rebuilt so far.
                            SequenzList.Add(GetUniqName(Sequenz.GetSequenzFromBytes(sequenceBytes, index)));
                        }
                    }
                    foreach (Sequenz item in SequenzList)
                    {
                        // check image start and stop address
                        uint sAdress = item.StartAdress % 1024;
                        uint sPageID = (item.StartAdress - sAdress) / (1024);
                        uint sEndAdress = item.StopAdress % 1024;
                        uint sEndPageID = (item.StopAdress - sEndAdress) / (1024);
                        uint byteCounter = 0;

                        // Number of image bytes from the first image's start to the end of the
                        // last one; e.g. offsets 0 and 384 on one page give 576 bytes, that is
                        // three images.
                        if (sPageID == sEndPageID)
                        {
                            byteCounter = sEndAdress - sAdress + 192;
                        }
                        else
                        {
                            // Across pages: the rest of the first page, the last page up to the
                            // end of its last image, and every full page in between.
                            byteCounter = MainWindows.PageLenght - sAdress;
                            byteCounter += sEndAdress + 192;
                            byteCounter += MainWindows.PageLenght * (sEndPageID - sPageID - 1);
                        }
                        uint imagesCount = (byteCounter / 192);
                        // filter images adresses in sequence
                        for (uint iImage = 0; iImage < imagesCount; iImage++)
                        {

                            byte[] imageBytes = new byte[192];
                            for (int i = 0; i < imageBytes.Length; i++)
                            {
                                // The +1 skips each page's leading echo byte, matching the header
                                // handling above.
                                imageBytes[i] = flashSnapshot[(int)sPageID].PageBytes[(int)sAdress + 1];
                                // Offsets wrap to 0 of the next page after 527.
                                if (sAdress < 527)
                                {
                                    sAdress += 1;
                                }
                                else
                                {
                                    sAdress = 0;
                                    sPageID++;
                                }
                            }
                            SequenzImage newImage = new SequenzImage();
                            newImage.BytesToImage(imageBytes);
                            item.SequenzImageList.Add(newImage);
                        }
                    }
                    // OK is shown only after a successful read, so the user can accept the rebuilt
                    // list.
                    buttonOk.Visibility = Visibility.Visible;
                    Message = SequenzList.Count + " Sequenzen erfolgreich ausgelesen.\r\nMöchten Sie diese übernehmen und die aktuelle Sequenzliste überschreiben?";
                }
            }
            catch (Exception exc)
            {
                // Appended rather than replaced, so any message already set is kept.
                Message += "\r\n" + exc.Message;
            }
        }

        /// <summary>
        /// DeleteFlash deletes the whole flash memory.
        /// </summary>
        /// <param name="device">Specifies the usb device</param>
        private void DeleteFlash(SiUSBXpDevice device)
        {
            // The erased image covers pages 0 through LastPicturePage inclusive and becomes the
            // mirror only if the erase succeeds.
            ObservableCollection<FlashPage> emptyFlashPages = new ObservableCollection<FlashPage>();
            for (int x = 0; x <= MainWindows.LastPicturePage; x++)
            {
                emptyFlashPages.Add(new FlashPage(x, DefaultBytes()));
            }
            bool done = false;
            if (device != null && device.IsConnected)
            {
                try
                {
                    if (done = MainWindows.StopDisplay(device))
                    {
                        Thread.Sleep(10);
                        byte[] pageBytes = new byte[5];
                        pageBytes[0] = (byte)OPCODE.FLASHERASE;
                        // Sends one erase request. The reply is checked, and then further replies
                        // report progress.
                        pageBytes = device.CommunicateToDevice(pageBytes, 0, 10);
                        if (pageBytes != null && pageBytes[0] == (byte)OPCODE.FLASHERASE && pageBytes[0] != (byte)ANSWER.NO)
                        {
                            // The device reports erase progress as a percentage in byte 1; it is
                            // polled once a second until it reaches 100 or more.
                            while (pageBytes != null && pageBytes[0] == (byte)OPCODE.FLASHERASE && pageBytes[0] != (byte)ANSWER.NO && pageBytes[1] < 100)
                            {
                                Progress = pageBytes[1];
                                Action EmptyDelegate = delegate () { };
                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);
                                Thread.Sleep(1000);
                                pageBytes = device.ReadBytes(10);
                            }
                            // Success needs exactly 100. A null reply ends the loop and makes this
                            // index throw, which the catch turns into done false.
                            if (pageBytes[1] == 100)
                            {
                                done = true;
                            }
                        }
                        else
                        {
                            done = false;
                        }
                    }
                }
                catch
                {
                    done = false;
                }
                finally
                {
                    // Restarts the display but leaves the device connected; callers disconnect it.
                    Thread.Sleep(10);
                    MainWindows.StartDisplay(device);
                }
            }
            if (!done)
            {
                Message = "Beim Löschen des Speichers ist ein Fehler aufgetreten.\r\nBitte überprüfen Sie die Verbindung zum Gerät.";
            }
            else
            {
                // Taking the serial here lets SetSequenzList continue after the erase; on failure
                // OldSerial stays different and the write is refused.
                OldSerial = device.Serial;
                Message = "Speicher erfolgreich gelöscht";
                FlashPages = emptyFlashPages;
            }
        }

        /// <summary>
        /// Returns one page of 0xFF, the erased state that the read path recognises as empty.
        /// </summary>
        private byte[] DefaultBytes()
        {
            byte[] emptySequenceBytes = new byte[MainWindows.PageLenght];
            for (int i = 0; i < emptySequenceBytes.Length; i++)
            {
                emptySequenceBytes[i] = 0xFF;
            }
            return emptySequenceBytes;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Runs the operation selected by Mode synchronously during initialization, then hides the
        /// progress display and shows the resulting message.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            if (Mode == (int)TransferMode.Write_Update || Mode == (int)TransferMode.Write_Send)
            {
                PrepareSequenzList();
                SetSequenzList();
                buttonOk.Visibility = Visibility.Visible;
            }
            else if (Mode == (int)TransferMode.Clear)
            {
                // Clear erases the device and disconnects it, ignoring any exception.
                SiUSBXpDevice usbDevice = SiUSBXPDeviceChooser.GetDeviceFromChooser(this.Owner);
                try
                {
                    DeleteFlash(usbDevice);
                }
                catch { }
                finally
                {
                    if (usbDevice != null && usbDevice.IsConnected)
                    {
                        usbDevice.Disconnect();
                    }
                }
                buttonOk.Visibility = Visibility.Visible;
            }
            else if (Mode == (int)TransferMode.Read)
            {
                // Read offers both buttons, so the user accepts or rejects the list that was read.
                GetSequenzList();
                buttonOk.ToolTip = "Übernehmen";
                buttonCancel.ToolTip = "Abbrechen";
                buttonOk.Visibility = Visibility.Visible;
                buttonCancel.Visibility = Visibility.Visible;
            }
            else if (Mode == (int)TransferMode.OK)
            {
                buttonOk.ToolTip = "Ok";
                buttonCancel.ToolTip = "Abbrechen";
                buttonOk.Visibility = Visibility.Visible;
                buttonCancel.Visibility = Visibility.Visible;
            }
            else if (Mode == (int)TransferMode.NotNeeded)
            {
                buttonOk.ToolTip = "Ok";
                buttonOk.Visibility = Visibility.Visible;
            }
            else
            {
                buttonCancel.Visibility = Visibility.Visible;
            }
            // Reached for every Mode, so the message always replaces the progress display.
            ProgressVisibly = Visibility.Collapsed;
            MessageVisibly = Visibility.Visible;
        }

        /// <summary>
        /// Return confirms only when OK is visible and enabled; Escape always cancels.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (this.buttonOk.IsEnabled && buttonOk.IsVisible)
                {
                    this.DialogResult = true;
                    this.Close();
                    return;
                }
            }
            else if (e.Key == Key.Escape)
            {
                this.DialogResult = false;
                this.Close();
            }
        }

        /// <summary>
        /// Lets the user move the window by dragging the ellipse.
        /// </summary>
        private void Ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }

    /// <summary>
    /// Validation rule for a repetition count that also enables or disables button1 of its
    /// SequenzDialog.
    /// </summary>
    public class RepetitionExpression : ValidationRule
    {
        SequenzDialog sequenzDialog;

        public RepetitionExpression(SequenzDialog sequenzDialog)
        {
            this.sequenzDialog = sequenzDialog;
        }

        /// <summary>
        /// Accepts any integer of 0 or more and enables button1; anything else, including
        /// non-numeric text, disables it and fails.
        /// </summary>
        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            int result = 0;
            if (int.TryParse(value.ToString(), out result))
            {
                if (result >= 0)
                {
                    sequenzDialog.button1.IsEnabled = true;
                    return new ValidationResult(true, null);
                }
            }
            sequenzDialog.button1.IsEnabled = false;
            return new ValidationResult(false, "Der eingegebene Text muss eine Zahl größer 0 sein");
        }
    }
}
