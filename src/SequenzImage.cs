using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Xml.Serialization;
using Color = System.Windows.Media.Color;

namespace RGBMatrix
{
  public class SequenzImage : DependencyObject
  {

    #region -------------- Dependency -------------

    /// <summary>
    /// DependencyProperty des Colorwertes jedes LED
    /// </summary>
    public static readonly DependencyProperty PixelsProperty =
      DependencyProperty.Register("Pixels", typeof(Color[]), typeof(SequenzImage), new UIPropertyMetadata(null));
    /// <summary>
    /// DependencyProperty des BitmapSource
    /// </summary>
    public static readonly DependencyProperty PixelImageProperty =
      DependencyProperty.Register("PixelImage", typeof(BitmapSource), typeof(SequenzImage), new UIPropertyMetadata(null));


    #endregion -------------- Dependency -------------

    #region -------------- Construktor -------------

    /// <summary>
    /// standard Konstruktor
    /// </summary>
    public SequenzImage()
    {
      // Every new frame starts with 64 black, opaque LEDs, one for each LED of the 8×8 matrix.
      Pixels = new Color[64];
      for (int i = 0; i < 64; i++)
      {
        Pixels[i] = Color.FromRgb(0, 0, 0);
      }
    }

    #endregion -------------- Construktor -------------

    #region -------------- Properties -------------

    /// <summary>
    /// Only PixelsAsInt is written to XML. These properties would store every colour and the
    /// preview image as well.
    /// </summary>
    [XmlIgnore]
    /// <summary>
    /// Wenn Colorwert des Pixels im Array geändert wird, wird auch direkt die PixelImage mit erneuert
    /// </summary>
    public Color[] Pixels
    {
      get { return (Color[])GetValue(PixelsProperty); }
      set
      {
        SetValue(PixelsProperty, value);
        // The preview is rebuilt only when the whole array is assigned. Writing to one element
        // through the getter leaves PixelImage stale.
        PixelImage = PixelsAsBitmapImage();
      }
    }
    [XmlIgnore]
    /// <summary>
    /// Bitmap Repräsentation des Bildes (nur zur Anzeige in der GUI)
    /// </summary>
    public BitmapSource PixelImage
    {
      get { return (BitmapSource)GetValue(PixelImageProperty); }
      set { SetValue(PixelImageProperty, value); }
    }
    /// <summary>
    /// Wird zum Serializieren verwendet, da sonst zu viel in der Datei steht
    /// </summary>
    public int[] PixelsAsInt
    {
      get
      {
        int[] returnValue = new int[Pixels.Length];
        for (int i = 0; i < Pixels.Length; i++)
        {
          returnValue[i] = IntFromColor(Pixels[i]);
        }
        return returnValue;
      }
      set
      {
        // The array length follows the stored data. Colours come back opaque because IntToColor
        // takes no alpha.
        Color[] newPixels = new Color[value.Length];
        for (int i = 0; i < value.Length; i++)
        {
          newPixels[i] = IntToColor(value[i]);
        }
        Pixels = newPixels;
      }
    }

    /// <summary>
    /// Konvertiert ein Media zu einer Drawing Color
    /// </summary>
    /// <param name="value">Farbe als Media Object</param>
    /// <returns>Farbe als Drawing Object</returns>
    public static System.Drawing.Color ColorFromColor(Color value)
    {
      // Alpha is not carried over in either direction, and the result is always opaque.
      return System.Drawing.Color.FromArgb(value.R, value.G, value.B);
    }
    /// <summary>
    /// Konvertiert ein Drawing zu einer Media Color
    /// </summary>
    /// <param name="value">Farbe als Drawing Object</param>
    /// <returns>Farbe als Media Object</returns>
    public static Color ColorFromColor(System.Drawing.Color value)
    {
      return Color.FromRgb(value.R, value.G, value.B);
    }

    #endregion -------------- Properties -------------

    /// <summary>
    /// Macht eine Kopie der Matrix
    /// </summary>
    /// <returns>SequenzImage Matrix</returns>
    public SequenzImage Clone()
    {
      return new SequenzImage
      {
        Pixels = (Color[])Pixels.Clone()
      };
    }
    /// <summary>
    /// Färbt eine Bitmap anhand der in der SequenzImage gesetzen Pixel
    /// </summary>
    /// <returns>Bitmap of SequenzImage</returns>
    public Bitmap PixelsAsImage()
    {
      Bitmap tempImage = new Bitmap(8, 8);
      // Fixed at 64 pixels, so Pixels must hold at least 64 entries.
      for (int i = 0; i < 64; i++)
      {
        // Row-major order: x is i % 8 and y is i / 8. Example: i = 10 gives (2, 1).
        tempImage.SetPixel(i % 8, (i - i % 8) / 8, ColorFromColor(Pixels[i]));
      }
      return tempImage;
    }
    /// <summary>
    /// Färbt einen BitmapSource anhand der in der SequenzImage gesetzen Pixel
    /// </summary>
    /// <returns>BitmapSource of SequenzImage</returns>
    public BitmapSource PixelsAsBitmapImage()
    {

      PixelFormat pf = PixelFormats.Bgr32;
      int width = 8;
      int height = 8;
      int rawStride = (width * pf.BitsPerPixel + 7) / 8;
      byte[] rawImage = new byte[rawStride * height];
      // initialize pixels
      int i;
      for (i = 0; i < Pixels.Length; i++)
      {
        // Bgr32 holds 4 bytes per pixel, so the stride is 8 * 32 / 8 = 32 bytes and the buffer
        // holds 256 bytes. That is exactly 64 pixels, so Pixels must not hold more than 64
        // colours.
        rawImage[i * 4] = Pixels[i].B;
        rawImage[i * 4 + 1] = Pixels[i].G;
        rawImage[i * 4 + 2] = Pixels[i].R;
        rawImage[i * 4 + 3] = Pixels[i].A;
      }
      return BitmapSource.Create(width, height, 96, 96, pf, null, rawImage, rawStride);
    }
    /// <summary>
    /// Prüft ob eine BitmapSource von den Colorwerten her gleich mit den gesetzen Colorwerten im Array Pixels ist
    /// </summary>
    /// <param name="tempBitmap">zu prüfenden BitmapSource</param>
    /// <returns>True, wenn gleich</returns>
    public bool Equals(BitmapSource tempBitmap)
    {
      int width = tempBitmap.PixelWidth;
      int height = tempBitmap.PixelHeight;
      int stride = (width * tempBitmap.Format.BitsPerPixel + 7) / 8;
      byte[] pixels = new byte[stride * height];
      tempBitmap.CopyPixels(pixels, stride, 0);
      for (int i = 0; i < Pixels.Length; i++)
      {
        // Assumes 4 bytes per pixel in B, G, R, A order, as PixelsAsBitmapImage writes them. Alpha
        // takes part in the comparison.
        if (Color.FromArgb(pixels[i * 4 + 3], pixels[i * 4 + 2], pixels[i * 4 + 1], pixels[i * 4]) != Pixels[i])
        {
          return false;
        }
      }
      return true;
    }
    /// <summary>
    /// Wandelt die Colorwerte aller Pixels des Array Pixels in ein Byte Array um, eingesetzt zur Übertragung in die Matrix
    /// </summary>
    /// <returns>Byte-Array</returns>
    public byte[] ImageToBytes()
    {
      byte[] imageBytes = new byte[Pixels.Length * 3];
      int w = 0;
      for (int i = 0; i < Pixels.Length; i++)
      {
        //Colorwert des Pixels[i] wird in den entsprechenden Byte-Wert des Arrays vorbereitet
        //Die Matrix besteht aus 8 Spalten und 8 Reihen. Dabei werden die Pixel ( wird ausgehend von der Deckseite der Matrix gezählt!):
        //    1,  2,  3,  4,  5,  6,  7,  8
        //    9, 10, 11, 12, 13, 14, 15, 16
        //   17, ....................., 24
        //   25, ....................., 32
        //   33, ....................., 40
        //   41, ....................., 48
        //   49, ....................., 56
        //   57, ....................., 64
        //gezählt. Obwohl in der Realität die Pixel zick-zack artig gezählt werden (erste Zeile links nach rechts und danach)
        //man sich doch der Einfachheit halber an dieses Zählverfahren gewöhnen sollte ...... -.-'
        //w ist entsprechend ein Arraykoeffizent um über mehrere Zeilen verteilt auf den Byte-Wert zuweisen zu können
        w = (7 - i % 8) * 8;//jede 8. Position wird das w um einen Wert erhöht (Anzahl an Pixel pro Zeile-1)
        // Hardware index: column flipped then row added, so w = (7 - col) * 8 + row. Example: i =
        // 10 (row 1, col 2) gives w = 5 * 8 + 1 = 41, bytes 123..125. Each LED takes three bytes
        // in R, G, B order.
        w += (i - i % 8) / 8;
        Color tempColor = Pixels[i];
        imageBytes[w * 3] = tempColor.R;
        imageBytes[w * 3 + 1] = tempColor.G;
        imageBytes[w * 3 + 2] = tempColor.B;
      }
      return imageBytes;
    }
    public void BytesToImage(byte[] imageBytes)
    {
      int w = 0;
      for (int i = 0; i < Pixels.Length; i++)
      {
        // Reverse of ImageToBytes: byte slot i maps back to pixel w = col(i) * 8 + 7 - row(i).
        // Example: slot 41 gives 1 * 8 + 7 - 5 = 10. The two mappings must stay inverse, or a
        // frame sent and read back lands on other LEDs.
        w = (i % 8) * 8;
        w += 7 - (i - i % 8) / 8;
        // Reads 3 bytes per pixel, so imageBytes needs at least Pixels.Length * 3 entries. Alpha
        // is always set to 255 here.
        Pixels[w] = Color.FromRgb(imageBytes[i * 3], imageBytes[i * 3 + 1], imageBytes[i * 3 + 2]);
      }
      // Pixels is changed in place, which skips the setter, so the preview has to be rebuilt by
      // hand.
      PixelImage = PixelsAsBitmapImage();
    }
    /// <summary>
    /// Überprüft ob die SequenzImage die Colorwerte weiss (alle Pixel 255,255,255) besitzt
    /// </summary>
    /// <returns>True, wenn weiss</returns>
    public bool WhiteImage()
    {
      for (int i = 0; i < Pixels.Length; i++)
      {
        // Alpha is ignored, so only the RGB channels decide whether a frame is white.
        if (Pixels[i].R != 255 || Pixels[i].G != 255 || Pixels[i].B != 255)
        {
          return false;
        }
      }
      return true;
    }

    #region -------------- Helfermethoden -------------
    /// <summary>
    /// Umwandlung des Colorwertes in einen Integerwert
    /// </summary>
    /// <param name="color">Farbe für das Umwandeln</param>
    /// <returns>Farbwert in Integer</returns>
    private int IntFromColor(Color color)
    {
      // Packs as R * 65536 + G * 256 + B. Example: (1, 2, 3) gives 65536 + 512 + 3 = 66051. Alpha
      // is dropped.
      return color.R * 256 * 256 + color.G * 256 + color.B;
    }
    /// <summary>
    /// Umwandlung des Integerwertes in einen Colorwert
    /// </summary>
    /// <param name="rgb">Farbe in Integerform für die Umwandlung</param>
    /// <returns>Colorwert</returns>
    private Color IntToColor(int rgb)
    {
      // Unpacks the 24-bit value again. Example: 66051 gives b = 3, g = 2, r = 1.
      int b = rgb % 256;
      int g = (rgb - b) / 256 % 256;
      int r = (rgb - b - g * 256) / 256 / 256;
      return Color.FromRgb((byte)r, (byte)g, (byte)b);
    }

    #endregion -------------- Helfermethoden -------------

  }
}
