using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace RGBMatrix
{
    /// <summary>
    /// Eine offene Verbindung zu einem Controller über dessen USB Treiber SiUSBXp.dll.
    /// </summary>
    public class SiUSBXpDevice
    {
        private const string DriverLibrary = "SiUSBXp.dll";
        private const int SI_SUCCESS = 0;
        private const uint SI_RETURN_SERIAL_NUMBER = 0;
        private const uint SI_RETURN_DESCRIPTION = 1;
        private const uint SI_RETURN_VID = 3;
        private const uint SI_RETURN_PID = 4;
        /// <summary>
        /// Lese- und Schreibzeitlimit in ms, damit eine ausbleibende Antwort nicht blockiert.
        /// </summary>
        private const uint Timeout = 1000;

        [DllImport(DriverLibrary)]
        private static extern int SI_GetNumDevices(ref uint numDevices);

        [DllImport(DriverLibrary)]
        private static extern int SI_GetProductString(uint deviceNum, byte[] deviceString, uint options);

        [DllImport(DriverLibrary)]
        private static extern int SI_Open(uint deviceNum, ref IntPtr handle);

        [DllImport(DriverLibrary)]
        private static extern int SI_Close(IntPtr handle);

        [DllImport(DriverLibrary)]
        private static extern int SI_Write(IntPtr handle, byte[] buffer, uint bytesToWrite, ref uint bytesWritten, IntPtr overlapped);

        [DllImport(DriverLibrary)]
        private static extern int SI_Read(IntPtr handle, byte[] buffer, uint bytesToRead, ref uint bytesReturned, IntPtr overlapped);

        [DllImport(DriverLibrary)]
        private static extern int SI_SetTimeouts(uint readTimeout, uint writeTimeout);

        private IntPtr handle;

        /// <summary>
        /// Öffnet die Verbindung zum angegebenen Gerät. Ob das gelang, sagt IsConnected.
        /// </summary>
        /// <param name="device">Das Gerät aus GetDevices</param>
        public SiUSBXpDevice(Device device)
        {
            Serial = device.Serial;
            PID = device.PID;
            SI_SetTimeouts(Timeout, Timeout);
            IsConnected = SI_Open(device.Number, ref handle) == SI_SUCCESS;
        }

        /// <summary>
        /// true, solange die Verbindung offen ist.
        /// </summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// Die Seriennummer des Gerätes.
        /// </summary>
        public string Serial { get; private set; }

        /// <summary>
        /// Die Produkt ID des Gerätes.
        /// </summary>
        public ushort PID { get; private set; }

        /// <summary>
        /// Liefert alle angeschlossenen Geräte. Ist der Treiber nicht installiert, ist die Liste leer.
        /// </summary>
        public static List<Device> GetDevices()
        {
            List<Device> devices = new List<Device>();
            try
            {
                uint count = 0;
                if (SI_GetNumDevices(ref count) == SI_SUCCESS)
                {
                    for (uint i = 0; i < count; i++)
                    {
                        devices.Add(new Device
                        {
                            Number = i,
                            Serial = GetProductString(i, SI_RETURN_SERIAL_NUMBER),
                            Description = GetProductString(i, SI_RETURN_DESCRIPTION),
                            VID = HexToUshort(GetProductString(i, SI_RETURN_VID)),
                            PID = HexToUshort(GetProductString(i, SI_RETURN_PID))
                        });
                    }
                }
            }
            catch (DllNotFoundException)
            {
            }
            catch (BadImageFormatException)
            {
            }
            return devices;
        }

        /// <summary>
        /// Schließt die Verbindung.
        /// </summary>
        public void Disconnect()
        {
            if (IsConnected)
            {
                SI_Close(handle);
                IsConnected = false;
            }
        }

        /// <summary>
        /// Sendet die Daten, wartet delay ms und liest die Antwort des Controllers.
        /// </summary>
        /// <param name="data">Die zu sendenden Bytes</param>
        /// <param name="delay">Wartezeit in ms zwischen Senden und Lesen</param>
        /// <param name="maxRead">Höchstzahl der zu lesenden Bytes</param>
        /// <returns>Genau die empfangenen Bytes, oder null ohne Verbindung, bei einem Schreibfehler oder ohne Antwort</returns>
        public byte[] CommunicateToDevice(byte[] data, int delay, int maxRead)
        {
            if (!IsConnected)
            {
                return null;
            }
            uint written = 0;
            if (SI_Write(handle, data, (uint)data.Length, ref written, IntPtr.Zero) != SI_SUCCESS || written != data.Length)
            {
                return null;
            }
            Thread.Sleep(delay);
            return ReadBytes(maxRead);
        }

        /// <summary>
        /// Liest die Antwort des Controllers ohne vorher zu senden.
        /// </summary>
        /// <param name="maxRead">Höchstzahl der zu lesenden Bytes</param>
        /// <returns>Genau die empfangenen Bytes, oder null ohne Verbindung oder ohne Antwort</returns>
        public byte[] ReadBytes(int maxRead)
        {
            if (!IsConnected)
            {
                return null;
            }
            byte[] buffer = new byte[maxRead];
            uint read = 0;
            // Auch bei abgelaufenem Zeitlimit können Bytes angekommen sein, daher zählt nur deren Anzahl.
            SI_Read(handle, buffer, (uint)maxRead, ref read, IntPtr.Zero);
            if (read == 0)
            {
                return null;
            }
            Array.Resize(ref buffer, (int)read);
            return buffer;
        }

        private static string GetProductString(uint deviceNum, uint options)
        {
            byte[] buffer = new byte[256];
            if (SI_GetProductString(deviceNum, buffer, options) != SI_SUCCESS)
            {
                return string.Empty;
            }
            int length = Array.IndexOf(buffer, (byte)0);
            return Encoding.ASCII.GetString(buffer, 0, length < 0 ? buffer.Length : length);
        }

        private static ushort HexToUshort(string hex)
        {
            ushort value;
            ushort.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
            return value;
        }
    }
}
