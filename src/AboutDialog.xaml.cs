using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace RGBMatrix
{
    /// <summary>
    /// Interaktionslogik für AboutDialog.xaml: zeigt Name und Version des Programmes.
    /// </summary>
    public partial class AboutDialog : Window
    {
        /// <summary>
        /// Neuen Infodialog anlegen.
        /// </summary>
        public AboutDialog()
        {
            InitializeComponent();
            TextBlockVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Enter und ESC schließen den Dialog.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Escape)
            {
                DialogResult = true;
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
