/*
 * Shows a given URL as text and as a QR code encoded with medium error correction. Each dark
 * module becomes one black pixel in a blank figure. The figure is shown at 200 by 200 with
 * nearest-neighbour scaling and aliased edges, so the modules stay sharp squares.
 */
using System.Windows.Controls;

namespace Flux; public class QrHelp : FXWindow {
	public QrHelp(string url) {
		QRCode qr = QRCode.Encode(url, QRCode.ECC.M);
		Init("FluxFS Mobil", EFlag.PosMemo | EFlag.SizeMemo | EFlag.Resizeable | EFlag.CloseOnEsc | EFlag.Modal);
		MaxWidth = 650;
		SizeToContent = System.Windows.SizeToContent.WidthAndHeight;

		// The module matrix is square, so a 25 module code gives a 25 by 25 bitmap scaled to 200.
		int num = qr.Data.GetLength(0);
		var bd = Figure.Blank(new(num, num));
		for (int i = 0; i < num; i++) for (int j = 0; j < num; j++) if (qr.Data[i, j]) bd.SetPixel(i, j, Color32.Black);
		var image = new Image() { Source = bd.Bitmap, Width = 200, Height = 200, Stretch = System.Windows.Media.Stretch.Uniform };
		System.Windows.Media.RenderOptions.SetBitmapScalingMode(image, System.Windows.Media.BitmapScalingMode.NearestNeighbor);
		System.Windows.Media.RenderOptions.SetEdgeMode(image, System.Windows.Media.EdgeMode.Aliased);

		var x = new StackPanel();
		x.Children.Add(new TextBlock() { Text = "QR code with following url\r\n" + url, TextWrapping = System.Windows.TextWrapping.Wrap, Margin = new(12, 0, 12, 12) });
		x.Children.Add(image);
		x.Margin = new(0, 0, 0, 15);
		Panel.Add(x);
	}
}
