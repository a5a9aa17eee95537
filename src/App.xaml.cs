using System.Windows;

namespace RGBMatrix
{
    /// <summary>
    /// Die Anwendung. Sie startet mit dem Hauptfenster MainWindows und endet, wenn es geschlossen wird.
    /// </summary>
    public partial class App : Application
    {
    }
}
