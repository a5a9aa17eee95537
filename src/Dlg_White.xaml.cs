using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;

namespace RGBMatrix
{
    public enum DrawMode
    {
        Brush,
        Fill,
        Dropper
    }
    /// <summary>
    /// Interaktionslogik für WhiteDialog.xaml
    /// </summary>
    public partial class WhiteDialog : Window
    {
        private bool isMouseDown = false;
        private DrawingAttributes drawingAttributes = new DrawingAttributes();
        private Color selectedColor = Colors.White;
        private SiUSBXpDevice device;

        public static readonly DependencyProperty BrightnessLevelProperty = DependencyProperty.Register("BrightnessLevel", typeof(int), typeof(WhiteDialog), new UIPropertyMetadata(0));
        public static readonly DependencyProperty RProperty = DependencyProperty.Register("R", typeof(int), typeof(WhiteDialog), new UIPropertyMetadata(0));
        public static readonly DependencyProperty GProperty = DependencyProperty.Register("G", typeof(int), typeof(WhiteDialog), new UIPropertyMetadata(0));
        public static readonly DependencyProperty BProperty = DependencyProperty.Register("B", typeof(int), typeof(WhiteDialog), new UIPropertyMetadata(0));
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(WhiteDialog), new UIPropertyMetadata(string.Empty));
        /// <summary>
        /// Default marker position 70/70 places the 10x10 marker roughly at the centre of the
        /// 154-pixel wheel.
        /// </summary>
        public static readonly DependencyProperty MarkerTopProperty = DependencyProperty.Register("MarkerTop", typeof(double), typeof(WhiteDialog), new UIPropertyMetadata(70D));
        public static readonly DependencyProperty MarkerLeftProperty = DependencyProperty.Register("MarkerLeft", typeof(double), typeof(WhiteDialog), new UIPropertyMetadata(70D));

        /// <summary>
        /// Initializes a new instance of the <see cref="WhiteDialog"/> class and reads the white balance from the device.
        /// </summary>
        public WhiteDialog()
        {
            InitializeComponent();
            this.DataContext = this;
            // The device is chosen when the dialog is created. Owner is normally still unset
            // inside the constructor.
            device = SiUSBXPDeviceChooser.GetDeviceFromChooser(Owner);
            if (device != null && device.IsConnected)
            {
                if (!LoadWhite())
                {
                    // A failed read disconnects the device, so OK will bring up the chooser again.
                    device.Disconnect();
                    Message = "Beim Lesen des Weißabgleiches ist ein Fehler aufgetreten.\r\nBitte überprüfen Sie die Verbindung zum Gerät.";
                }
                else
                {
                    Message = "Weißabgleich erfolgreich gelesen";
                    // Scales the 6-bit device values back to 8-bit for display, e.g. 63 * 4 = 252,
                    // so a full channel never shows as exactly 255.
                    SelectedColor = Color.FromArgb(255, (byte)(R * 4), (byte)(G * 4), (byte)(B * 4));
                    SetMarker();
                }
            }
            else
            {
                Message = "Beim Lesen des Weißabgleiches ist ein Fehler aufgetreten.\r\nBitte überprüfen Sie die Verbindung zum Gerät.";
            }
        }
        /// <summary>
        /// Gets or sets the current brightness level
        /// </summary>
        public int BrightnessLevel
        {
            get { return (int)GetValue(BrightnessLevelProperty); }
            set { SetValue(BrightnessLevelProperty, value); }
        }
        /// <summary>
        /// Gets or sets the value of red.
        /// </summary>
        public int R
        {
            get { return (int)GetValue(RProperty); }
            set
            {
                SetValue(RProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the value of green.
        /// </summary>
        public int G
        {
            get { return (int)GetValue(GProperty); }
            set
            {
                SetValue(GProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the value of blue.
        /// </summary>
        public int B
        {
            get { return (int)GetValue(BProperty); }
            set
            {
                SetValue(BProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the message for thewhite balance dialog.
        /// </summary>
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }
        /// <summary>
        /// Gets or sets the marker top.
        /// </summary>
        public double MarkerTop
        {
            get { return (double)GetValue(MarkerTopProperty); }
            set { SetValue(MarkerTopProperty, value); }
        }
        /// <summary>
        /// Gets or sets the marker left.
        /// </summary>
        public double MarkerLeft
        {
            get { return (double)GetValue(MarkerLeftProperty); }
            set { SetValue(MarkerLeftProperty, value); }
        }
        /// <summary>
        /// Gets the selected color for WhiteDialog.
        /// </summary>
        public Color SelectedColor
        {
            get { return selectedColor; }
            private set
            {
                if (selectedColor != value)
                {
                    selectedColor = value;
                    UpdateTextBoxes();
                }
            }
        }
        /// <summary>
        /// Handles the Click event of the ButtonOk control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        /// 
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // If the device was lost or never chosen, the chooser is offered again before writing.
            if(device == null || !device.IsConnected)
            {
                device = SiUSBXPDeviceChooser.GetDeviceFromChooser(Owner);
            }

            if (device != null && device.IsConnected)
            {
                SetWhite();
                BrightnessLevel = 1;
                SetWhite();
                BrightnessLevel = 2;
                SetWhite();
                BrightnessLevel = 0;
            }
            // The dialog closes with a positive result even when no device was available and
            // nothing was written.
            DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Handles the Click event of the ButtonCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            if (device != null && device.IsConnected)
            {
                // On cancel, level 255 is written with the unscaled current values.
                BrightnessLevel = 255;
                SetWhite();
            }
            DialogResult = false;
            this.Close();
        }
        /// <summary>
        /// Sets the white balance for current brightness level.
        /// </summary>
        /// <returns><c>true</c> if operation was successful, otherwise <c>false</c></returns>
        private bool SetWhite()
        {
            bool success = false;
            if (device != null && device.IsConnected)
            {
                try
                {
                    // The display is stopped before talking to the device, and an exception
                    // counts as failure; the finally block restarts it whenever the device is
                    // still connected.
                    if (success = MainWindows.StopDisplay(device))
                    {
                        // Channel values are scaled down per brightness level: level 1 uses two
                        // thirds and level 2 half, so R=63 is sent as 42 and 31. Any other level,
                        // including 255, sends the values unscaled.
                        double f = 1.0;
                        if (BrightnessLevel == 1)
                        {
                            f = 0.6666666666666666;
                        }
                        else if (BrightnessLevel == 2)
                        {
                            f = 0.5;
                        }
                        // Short pause after stopping the display before the command is sent, and
                        // again before it is restarted.
                        Thread.Sleep(10);
                        byte[] bSend = new byte[5];
                        // Command byte 87; the device acknowledges with 87 followed by Ack.
                        bSend[0] = 87;
                        bSend[1] = (byte)BrightnessLevel;
                        bSend[2] = (byte)(R * f);
                        bSend[3] = (byte)(G * f);
                        bSend[4] = (byte)(B * f);
                        byte[] bRecv = device.CommunicateToDevice(bSend, 0, 5);
                        if (bRecv != null && bRecv[0] == 87 && bRecv[1] == (byte)CommandAcknowledge.Ack)
                        {
                            success = true;
                        }
                        else
                        {
                            success = false;
                        }
                    }
                }
                catch
                {
                    success = false;
                }
                finally
                {
                    if (device != null && device.IsConnected)
                    {
                        Thread.Sleep(10);
                        MainWindows.StartDisplay(device);
                    }
                }
                if (!success)
                {
                    Message = "Beim Setzen des Weißabgleiches ist ein Fehler aufgetreten.\r\nBitte überprüfen Sie die Verbindung zum Gerät.";
                }
                else
                {
                    Message = "Weißabgleich erfolgreich gesetzt";
                }
            }
            return success;
        }
        /// <summary>
        /// Gets the white balance for current brightness level.
        /// </summary>
        /// <returns><c>true</c> if operation was successful, otherwise <c>false</c></returns>
        private bool LoadWhite()
        {
            bool success = false;
            if (device != null && device.IsConnected)
            {
                try
                {
                    if (success = MainWindows.StopDisplay(device))
                    {
                        Thread.Sleep(10);
                        byte[] bSend = new byte[2];
                        bSend[0] = 119;
                        bSend[1] = (byte)BrightnessLevel;
                        byte[] bRecv = device.CommunicateToDevice(bSend, 0, 10);
                        // The reply must echo the command byte 119; ANSWER.NO in the second byte
                        // is treated as a refusal.
                        if (bRecv != null && bRecv[0] == 119 && bRecv[1] != (byte)ANSWER.NO)
                        {
                            // Only the low 6 bits of each channel are kept, matching the 0..63
                            // range that UpdateTextBoxes produces.
                            R = bRecv[1] % 64;
                            G = bRecv[2] % 64;
                            B = bRecv[3] % 64;
                            success = true;
                            // Writes the values just read straight back for the current brightness
                            // level.
                            SetWhite();
                        }
                        else
                        {
                            success = false;
                        }
                    }
                }
                catch
                {
                    success = false;
                }
                finally
                {
                    if (device != null && device.IsConnected)
                    {
                        Thread.Sleep(10);
                        MainWindows.StartDisplay(device);
                    }
                }
            }
            return success;
        }
        /// <summary>
        /// Updates the red, green and blue values according to the selected color.
        /// </summary>
        private void UpdateTextBoxes()
        {
            // Device channels are 6-bit (0..63); dividing the 8-bit colour by 4 maps 255 to 63 and
            // 128 to 32.
            R = selectedColor.R / 4;
            G = selectedColor.G / 4;
            B = selectedColor.B / 4;
        }
        /// <summary>
        /// Sets the marker top and left according to the current color.
        /// </summary>
        private void SetMarker()
        {
            BitmapSource bmp = (BitmapSource)ColorImage.Source;
            byte[] pixels = new byte[4];
            int stride = (bmp.PixelWidth * bmp.Format.BitsPerPixel + 7) / 8;
            bool found = false;
            for (int x = 0; x < bmp.PixelWidth; x++)
            {
                for (int y = 0; y < bmp.PixelHeight; y++)
                {
                    // CopyPixels reads one pixel into a 4-byte buffer, so the wheel image is
                    // assumed to be 32 bits per pixel in BGRA order; pixels[2] is red, pixels[1]
                    // green and pixels[0] blue.
                    bmp.CopyPixels(new Int32Rect(x, y, 1, 1), pixels, stride, 0);

                    // Matching is done at the device's 6-bit resolution, so the first pixel whose
                    // channels divided by 4 equal R, G and B wins; if no pixel matches, the marker
                    // stays where it was, 70/70 by default.
                    if (R == pixels[2] / 4 && G == pixels[1] / 4 && B == pixels[0] / 4)
                    {
                        // The marker ellipse is 10x10, so subtracting 5 centres it on the matched
                        // pixel.
                        MarkerLeft = x - 5;
                        MarkerTop = y - 5;
                        found = true;
                        break;
                    }
                }
                if (found)
                    break;
            }
        }
        /// <summary>
        /// Handles the MouseMove event of the CanvImage control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void CanvImage_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isMouseDown)
                return;
            try
            {
                // 77 is the centre of the 154x154 canvas; points more than 76 pixels from it lie
                // outside the wheel, so the drag ends and the current colour is written.
                var dx = (int)Mouse.GetPosition(CanvImage).X - 77;
                var dy = (int)Mouse.GetPosition(CanvImage).Y - 77;

                var v = Math.Sqrt(dx * dx + dy * dy);

                if (v > 76)
                {
                    SetWhite();
                    isMouseDown = false;
                    return;
                }

                // The pixel under the mouse is read from the wheel image; if the copy fails, the
                // buffer stays zero and black is selected.
                var cc = new CroppedBitmap(ColorImage.Source as BitmapSource, new Int32Rect((int)Mouse.GetPosition(CanvImage).X, (int)Mouse.GetPosition(CanvImage).Y, 1, 1));

                byte[] pixels = new byte[4];
                try
                {
                    cc.CopyPixels(pixels, 4, 0);
                }
                catch { }

                // Moves the 10x10 marker so that it is centred on the cursor.
                ellipsePixel.SetValue(Canvas.LeftProperty, Mouse.GetPosition(CanvImage).X - 5);
                ellipsePixel.SetValue(Canvas.TopProperty, Mouse.GetPosition(CanvImage).Y - 5);
                CanvImage.InvalidateVisual();
                // SelectedColor only raises an update when the colour actually changes, and that
                // update recalculates R, G and B.
                SelectedColor = Color.FromArgb(255, pixels[2], pixels[1], pixels[0]);
            }
            catch { }
        }
        /// <summary>
        /// Handles the MouseDown event of the CanvImage control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void CanvImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            isMouseDown = true;
        }
        /// <summary>
        /// Handles the MouseUp event of the CanvImage control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void CanvImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Each release of the mouse writes the chosen colour for the current brightness level.
            isMouseDown = false;
            SetWhite();
        }
        /// <summary>
        /// Handles the KeyUp event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (buttonOk.IsEnabled && buttonOk.IsVisible)
                {
                    // Same sequence as the OK button: writes levels 0, 1 and 2, then resets
                    // BrightnessLevel to 0.
                    SetWhite();
                    BrightnessLevel = 1;
                    SetWhite();
                    BrightnessLevel = 2;
                    SetWhite();
                    BrightnessLevel = 0;

                    DialogResult = true;
                    this.Close();
                }
            }
            else if (e.Key == Key.Escape)
            {
                if (device != null && device.IsConnected)
                {
                    BrightnessLevel = 255;
                    SetWhite();
                }
                DialogResult = false;
                this.Close();
            }
        }
        /// <summary>
        /// Handles the Closing event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The device is disconnected whenever the dialog closes, whichever path closes it.
            if (device != null && device.IsConnected)
            {
                device.Disconnect();
            }
        }
        /// <summary>
        /// Handles the MouseLeftButtonDown event of the Ellipse control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The title bar rectangle moves the window, because WindowStyle is None and the window
            // has no system frame.
            DragMove();
        }
    }
}
