using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace RGBMatrix
{
    /// <summary>
    /// Interaktionslogik für PaintPanel.xaml: der Bildeditor des Hauptfensters. Zeigt die 64 LEDs des aktuellen
    /// Bildes und malt mit der ersten Farbe im aktuellen Modus.
    /// </summary>
    public partial class PaintPanel : UserControl
    {
        private readonly Ellipse[] leds = new Ellipse[64];
        private SequenzImage currentImage;
        private Color firstColor = Colors.White;
        private Color secondColor = Colors.Black;

        /// <summary>
        /// Neuen Bildeditor anlegen. Die LEDs stehen in der Reihenfolge von SequenzImage: LED i ist Spalte
        /// i % 8 und Zeile i / 8.
        /// </summary>
        public PaintPanel()
        {
            InitializeComponent();
            for (int i = 0; i < 64; i++)
            {
                leds[i] = new Ellipse() { Margin = new System.Windows.Thickness(3), Tag = i };
                leds[i].MouseLeftButtonDown += Led_MouseLeftButtonDown;
                leds[i].MouseEnter += Led_MouseEnter;
                GridLeds.Children.Add(leds[i]);
            }
            SetSliders(firstColor);
            Redraw();
        }

        /// <summary>
        /// Das zu bearbeitende Bild.
        /// </summary>
        public SequenzImage CurrentImage
        {
            get { return currentImage; }
            set
            {
                currentImage = value;
                Redraw();
            }
        }

        /// <summary>
        /// Der Malmodus: Pinsel, Füllen oder Pipette.
        /// </summary>
        public DrawMode CurrentMode { get; set; }

        /// <summary>
        /// Übernimmt die Vorlage (ihr erstes Bild), auf 8x8 verkleinert, in das aktuelle Bild.
        /// </summary>
        /// <param name="filename">Die Bilddatei</param>
        public void LoadImage(string filename)
        {
            if (currentImage == null)
            {
                return;
            }
            using (System.Drawing.Image image = System.Drawing.Image.FromFile(filename))
            using (System.Drawing.Bitmap resizedImage = new System.Drawing.Bitmap(image, 8, 8))
            {
                for (int p = 0; p < 64; p++)
                {
                    currentImage.Pixels[p] = SequenzImage.ColorFromColor(resizedImage.GetPixel(p % 8, p / 8));
                }
            }
            ImageChanged();
        }

        /// <summary>
        /// Schiebt das Bild um eine LED nach oben; die oberste Zeile kommt unten wieder herein.
        /// </summary>
        public void MoveUp() => Shift(0, 1);

        /// <summary>
        /// Schiebt das Bild um eine LED nach unten; die unterste Zeile kommt oben wieder herein.
        /// </summary>
        public void MoveDown() => Shift(0, 7);

        /// <summary>
        /// Schiebt das Bild um eine LED nach links; die linke Spalte kommt rechts wieder herein.
        /// </summary>
        public void MoveLeft() => Shift(1, 0);

        /// <summary>
        /// Schiebt das Bild um eine LED nach rechts; die rechte Spalte kommt links wieder herein.
        /// </summary>
        public void MoveRight() => Shift(7, 0);

        /// <summary>
        /// Macht alle LEDs schwarz.
        /// </summary>
        public void ClearImage()
        {
            if (currentImage == null)
            {
                return;
            }
            for (int i = 0; i < 64; i++)
            {
                currentImage.Pixels[i] = Colors.Black;
            }
            ImageChanged();
        }

        /// <summary>
        /// Tauscht die erste und die zweite Farbe.
        /// </summary>
        public void SwitchColor()
        {
            Color temp = firstColor;
            firstColor = secondColor;
            secondColor = temp;
            SetSliders(firstColor);
            Redraw();
        }

        /// <summary>
        /// LED (x, y) erhält die Farbe von LED (x + dx, y + dy), jeweils modulo 8.
        /// </summary>
        private void Shift(int dx, int dy)
        {
            if (currentImage == null)
            {
                return;
            }
            Color[] old = (Color[])currentImage.Pixels.Clone();
            for (int i = 0; i < 64; i++)
            {
                currentImage.Pixels[i] = old[(i % 8 + dx) % 8 + (i / 8 + dy) % 8 * 8];
            }
            ImageChanged();
        }

        /// <summary>
        /// Wendet den Malmodus auf die LED an.
        /// </summary>
        private void Paint(int index)
        {
            if (currentImage == null)
            {
                return;
            }
            if (CurrentMode == DrawMode.Dropper)
            {
                firstColor = currentImage.Pixels[index];
                SetSliders(firstColor);
                Redraw();
                return;
            }
            if (CurrentMode == DrawMode.Fill)
            {
                Fill(index);
            }
            else
            {
                currentImage.Pixels[index] = firstColor;
            }
            ImageChanged();
        }

        /// <summary>
        /// Gibt der LED und allen über Seiten durch LEDs ihrer alten Farbe verbundenen LEDs die erste Farbe.
        /// </summary>
        private void Fill(int index)
        {
            Color oldColor = currentImage.Pixels[index];
            if (oldColor == firstColor)
            {
                return;
            }
            Stack<int> open = new Stack<int>();
            open.Push(index);
            while (open.Count > 0)
            {
                int i = open.Pop();
                if (currentImage.Pixels[i] != oldColor)
                {
                    continue;
                }
                currentImage.Pixels[i] = firstColor;
                if (i % 8 > 0) open.Push(i - 1);
                if (i % 8 < 7) open.Push(i + 1);
                if (i >= 8) open.Push(i - 8);
                if (i < 56) open.Push(i + 8);
            }
        }

        /// <summary>
        /// Writing into Pixels skips the setter of SequenzImage, so the preview image is rebuilt here.
        /// </summary>
        private void ImageChanged()
        {
            currentImage.PixelImage = currentImage.PixelsAsBitmapImage();
            Redraw();
        }

        private void Redraw()
        {
            for (int i = 0; i < 64; i++)
            {
                leds[i].Fill = new SolidColorBrush(currentImage == null ? Colors.Black : currentImage.Pixels[i]);
            }
            RectangleFirstColor.Fill = new SolidColorBrush(firstColor);
            RectangleSecondColor.Fill = new SolidColorBrush(secondColor);
        }

        /// <summary>
        /// Stellt die Regler auf die Farbe. Jeder Regler setzt dabei die erste Farbe aus allen drei Reglern,
        /// nach dem letzten ist sie wieder die gegebene Farbe.
        /// </summary>
        private void SetSliders(Color color)
        {
            SliderRed.Value = color.R;
            SliderGreen.Value = color.G;
            SliderBlue.Value = color.B;
        }

        private void Slider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (SliderRed == null || SliderGreen == null || SliderBlue == null)
            {
                return;
            }
            firstColor = Color.FromRgb((byte)SliderRed.Value, (byte)SliderGreen.Value, (byte)SliderBlue.Value);
            RectangleFirstColor.Fill = new SolidColorBrush(firstColor);
        }

        private void Led_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Paint((int)((Ellipse)sender).Tag);
        }

        private void Led_MouseEnter(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Paint((int)((Ellipse)sender).Tag);
            }
        }
    }
}
