// Stand-in for the ZXing.Net.Mobile.Forms package (not served here): an Image showing the value encoded by ZXing.Net as a 32-bit BMP.
using System;
using System.IO;
using Xamarin.Forms;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingBarcodeImageView : Image
    {
        private BarcodeFormat barcodeFormat;
        private string barcodeValue;
        private EncodingOptions barcodeOptions;

        public BarcodeFormat BarcodeFormat { get => barcodeFormat; set { barcodeFormat = value; Render(); } }
        public string BarcodeValue { get => barcodeValue; set { barcodeValue = value; Render(); } }
        public EncodingOptions BarcodeOptions { get => barcodeOptions; set { barcodeOptions = value; Render(); } }

        // No value or format shows nothing, and so does a value ZXing cannot encode with these settings
        // (e.g. outside CODE_39's characters, or a 1D code while no height is set yet).
        private void Render()
        {
            byte[] bmp = null;
            if (!string.IsNullOrEmpty(barcodeValue) && barcodeFormat != 0)
                try
                {
                    var writer = new BarcodeWriterPixelData { Format = barcodeFormat, Options = barcodeOptions ?? new EncodingOptions() };
                    bmp = ToBmp(writer.Write(barcodeValue));
                }
                catch (Exception) { }
            Source = bmp == null ? null : ImageSource.FromStream(() => new MemoryStream(bmp));
        }

        // Uncompressed 32-bit BMP: 14-byte file header, 40-byte BITMAPINFOHEADER, BGRA rows bottom-up.
        private static byte[] ToBmp(PixelData data)
        {
            int row = data.Width * 4, size = row * data.Height;
            var stream = new MemoryStream(54 + size);
            var w = new BinaryWriter(stream);
            w.Write((byte)'B'); w.Write((byte)'M'); w.Write(54 + size); w.Write(0); w.Write(54);
            w.Write(40); w.Write(data.Width); w.Write(data.Height); w.Write((short)1); w.Write((short)32);
            w.Write(0); w.Write(size); w.Write(2835); w.Write(2835); w.Write(0); w.Write(0);
            for (int y = data.Height - 1; y >= 0; y--)
                w.Write(data.Pixels, y * row, row);
            w.Flush();
            return stream.ToArray();
        }
    }
}
