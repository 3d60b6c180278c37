/*
 * Works as a modal signature pad: Clear empties the ink, and OK renders the canvas at its
 * on-screen size to a 96-dpi bitmap, encodes it as JPEG into Signature and closes the dialog with
 * a true result.
 */
namespace Normetra.InspectionsApp
{
    using System.IO;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Takes a signature drawn with the mouse, pen or finger and gives it back as JPEG bytes.
    /// </summary>
    public partial class SignatureWindow : Window
    {
        public SignatureWindow()
        {
            InitializeComponent();
            Style = (Style)FindResource(typeof(Window));
        }

        public byte[] Signature { get; private set; }

        private void Clear_Clicked(object sender, RoutedEventArgs e)
        {
            SignatureCanvas.Strokes.Clear();
        }

        private void Ok_Clicked(object sender, RoutedEventArgs e)
        {
            // With no strokes, OK does nothing: the window stays open and Signature stays null.
            if (SignatureCanvas.Strokes.Count == 0)
                return;

            // The size in device-independent units is truncated to whole pixels, and at 96 dpi one
            // unit is one pixel.
            var bitmap = new RenderTargetBitmap((int)SignatureCanvas.ActualWidth, (int)SignatureCanvas.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(SignatureCanvas);
            var encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                Signature = stream.ToArray();
            }

            DialogResult = true;
        }
    }
}
