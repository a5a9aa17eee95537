using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace RGBMatrix
{
    /// <summary>
    /// Interaktionslogik für PlasmaDialog.xaml: erzeugt die gewünschte Anzahl Bilder eines Plasma Effektes.
    /// </summary>
    public partial class PlasmaDialog : Window
    {
        /// <summary>
        /// Neuen Plasmadialog anlegen.
        /// </summary>
        public PlasmaDialog()
        {
            InitializeComponent();
            NewImages = new List<SequenzImage>();
        }

        /// <summary>
        /// Die nach OK erzeugten Bilder.
        /// </summary>
        public List<SequenzImage> NewImages { get; private set; }

        /// <summary>
        /// Erzeugt die Bilder und schließt den Dialog, oder meldet eine ungültige Anzahl.
        /// </summary>
        private void Accept()
        {
            int count;
            if (int.TryParse(TextBoxCount.Text, out count) && count >= 1)
            {
                for (int frame = 0; frame < count; frame++)
                {
                    NewImages.Add(CreatePlasmaImage(frame));
                }
                DialogResult = true;
                Close();
            }
            else
            {
                TransferDialog td = new TransferDialog();
                td.Owner = this;
                td.Message = "Bitte geben Sie als Anzahl eine ganze Zahl von mindestens 1 ein.";
                td.ShowDialog();
            }
        }

        /// <summary>
        /// Ein Bild des Plasmas: die Farbe jeder LED folgt aus Sinuswellen über x, y und die Bildnummer, so
        /// dass jedes Bild in das nächste übergeht.
        /// </summary>
        private static SequenzImage CreatePlasmaImage(int frame)
        {
            double t = frame * 0.3;
            Color[] pixels = new Color[64];
            for (int i = 0; i < 64; i++)
            {
                int x = i % 8;
                int y = i / 8;
                double value = Math.Sin(x * 0.6 + t)
                    + Math.Sin(y * 0.5 - t * 0.7)
                    + Math.Sin((x + y) * 0.4 + t * 1.3)
                    + Math.Sin(Math.Sqrt((x - 3.5) * (x - 3.5) + (y - 3.5) * (y - 3.5)) * 0.8 - t);
                double phase = value * Math.PI / 4;
                pixels[i] = Color.FromRgb(ToByte(phase), ToByte(phase + 2 * Math.PI / 3), ToByte(phase + 4 * Math.PI / 3));
            }
            // Assigning the whole array also builds PixelImage.
            SequenzImage image = new SequenzImage();
            image.Pixels = pixels;
            return image;
        }

        private static byte ToByte(double phase)
        {
            return (byte)((Math.Sin(phase) + 1) * 127.5);
        }

        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            Accept();
        }

        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Enter akzeptiert, ESC bricht ab.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Accept();
            }
            else if (e.Key == Key.Escape)
            {
                DialogResult = false;
                Close();
            }
        }

        /// <summary>
        /// Ziehen des Dialoges an jeder freien Stelle möglich.
        /// </summary>
        private void Ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
