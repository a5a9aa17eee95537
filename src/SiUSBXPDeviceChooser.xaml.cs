using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace RGBMatrix
{
    /// <summary>
    /// Sucht die angeschlossenen Controller und lässt, wenn mehrere passen, den Benutzer einen wählen.
    /// </summary>
    public partial class SiUSBXPDeviceChooser : Window
    {
        /// <summary>
        /// Anlegen des Dialoges. Füllt DeviceList mit den angeschlossenen Geräten der VID MainWindows.VID.
        /// </summary>
        public SiUSBXPDeviceChooser()
        {
            InitializeComponent();
            DeviceList = FindDevices();
        }

        /// <summary>
        /// Die angeschlossenen Geräte.
        /// </summary>
        public List<Device> DeviceList { get; private set; }

        /// <summary>
        /// Verbindet mit einem angeschlossenen Controller der PIDs MainWindows.PID1 oder MainWindows.PID2.
        /// </summary>
        /// <param name="owner">Besitzer des Auswahldialoges</param>
        /// <returns>Das verbundene Gerät oder null</returns>
        public static SiUSBXpDevice GetDeviceFromChooser(Window owner)
        {
            return GetDeviceFromChooser(new List<ushort>() { MainWindows.PID1, MainWindows.PID2 }, owner);
        }

        /// <summary>
        /// Verbindet mit einem angeschlossenen Controller der angegebenen PIDs. Passen mehrere, wählt der
        /// Benutzer einen aus.
        /// </summary>
        /// <param name="pids">Die erlaubten Produkt IDs</param>
        /// <param name="owner">Besitzer des Auswahldialoges</param>
        /// <returns>Das verbundene Gerät, oder null ohne passendes Gerät oder bei Abbruch</returns>
        public static SiUSBXpDevice GetDeviceFromChooser(List<ushort> pids, Window owner)
        {
            List<Device> devices = FindDevices().Where(device => pids.Contains(device.PID)).ToList();
            Device chosen = null;
            if (devices.Count == 1)
            {
                chosen = devices[0];
            }
            else if (devices.Count > 1)
            {
                // Der Dialog wird nur angelegt, wenn er auch gezeigt wird.
                SiUSBXPDeviceChooser chooser = new SiUSBXPDeviceChooser();
                chooser.Owner = owner;
                chooser.ListViewDevices.ItemsSource = devices;
                chooser.ListViewDevices.SelectedIndex = 0;
                if (chooser.ShowDialog() == true)
                {
                    chosen = (Device)chooser.ListViewDevices.SelectedItem;
                }
            }
            if (chosen == null)
            {
                return null;
            }
            SiUSBXpDevice usbDevice = new SiUSBXpDevice(chosen);
            return usbDevice.IsConnected ? usbDevice : null;
        }

        /// <summary>
        /// Die angeschlossenen Geräte der VID MainWindows.VID.
        /// </summary>
        private static List<Device> FindDevices()
        {
            return SiUSBXpDevice.GetDevices().Where(device => device.VID == MainWindows.VID).ToList();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                DialogResult = true;
            }
            else if (e.Key == Key.Escape)
            {
                DialogResult = false;
            }
        }

        private void Ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
