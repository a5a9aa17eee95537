/*
 * Runs SiUSBXpDevice against the emulated controller. Each test finds it by VID and PID, connects,
 * exchanges frames through CommunicateToDevice and disconnects.
 */
using System;
using System.Collections.Generic;
using RGBMatrix;
using Xunit;

namespace RGBMatrix.Tests
{
    /// <summary>
    /// All device tests share the one emulated controller of stubs/SiUSBXp, so they stay in this class.
    /// </summary>
    public class SiUSBXpDeviceTests
    {
        /// <summary>
        /// Fails the test at once when enumeration yields no device with MainWindows' VID and PID1,
        /// before any connection is tried.
        /// </summary>
        private static SiUSBXpDevice Connect()
        {
            List<Device> devices = SiUSBXpDevice.GetDevices();
            Device controller = devices.Find(device => device.VID == MainWindows.VID && device.PID == MainWindows.PID1);
            Assert.NotNull(controller);
            return new SiUSBXpDevice(controller);
        }

        [Fact]
        public void EnumerationFindsTheControllerAndConnects()
        {
            SiUSBXpDevice device = Connect();
            try
            {
                Assert.True(device.IsConnected);
                Assert.Equal("EMU00001", device.Serial);
                Assert.Equal(MainWindows.PID1, device.PID);
            }
            finally
            {
                // Disconnect sits in finally so the connection is closed even when an assertion
                // throws.
                device.Disconnect();
            }
        }

        [Fact]
        public void StopDisplayFrameIsAcknowledged()
        {
            SiUSBXpDevice device = Connect();
            try
            {
                // The frame and the check of MainWindows.StopDisplay.
                byte[] readBytes = device.CommunicateToDevice(new byte[] { (byte)'0' }, 10, 10);

                Assert.Equal(new byte[] { (byte)'0', (byte)CommandAcknowledge.Ack }, readBytes);
            }
            finally
            {
                device.Disconnect();
            }
        }

        [Fact]
        public void WrittenPageComesBackFromFlashRead()
        {
            byte[] page = new byte[528];
            for (int i = 0; i < page.Length; i++)
            {
                // i * 7 wraps modulo 256, so i = 40 stores 24; neighbouring bytes differ by 7, so
                // a shifted read-back fails.
                page[i] = (byte)(i * 7);
            }
            SiUSBXpDevice device = Connect();
            try
            {
                // The write frame of TransferDialog.SetSequenzList.
                byte[] pageBytes = new byte[531];
                // The frame holds the opcode, two page-number bytes, then 528 data bytes, 531 in
                // all.
                pageBytes[0] = (byte)OPCODE.FLASHWRITE;
                // GetBytes writes four bytes at 1 to 4; the page copy then overwrites 3 and 4,
                // leaving 300's low two bytes, 2C 01 on a little-endian machine.
                BitConverter.GetBytes(300).CopyTo(pageBytes, 1);
                page.CopyTo(pageBytes, 3);
                byte[] writeAnswer = device.CommunicateToDevice(pageBytes, 0, 5);
                Assert.Equal(new byte[] { (byte)OPCODE.FLASHWRITE, (byte)ANSWER.YES }, writeAnswer);

                // The read frame of TransferDialog.GetSequenzList.
                byte[] readFrame = new byte[5];
                readFrame[0] = (byte)OPCODE.FLASHREAD;
                // Here all four bytes of 300 stay, filling the five-byte read frame.
                BitConverter.GetBytes(300).CopyTo(readFrame, 1);
                byte[] readAnswer = device.CommunicateToDevice(readFrame, 0, 538);

                // 529 bytes are the FLASHREAD opcode echoed back followed by the 528 page bytes.
                Assert.Equal(529, readAnswer.Length);
                Assert.Equal((byte)OPCODE.FLASHREAD, readAnswer[0]);
                Assert.Equal(page, readAnswer[1..]);
            }
            finally
            {
                device.Disconnect();
            }
        }

        [Fact]
        public void NoAnswerAfterDisconnect()
        {
            SiUSBXpDevice device = Connect();
            device.Disconnect();

            Assert.False(device.IsConnected);
            // With the connection closed, CommunicateToDevice returns null instead of an answer.
            Assert.Null(device.CommunicateToDevice(new byte[] { (byte)'0' }, 0, 10));
        }
    }
}
