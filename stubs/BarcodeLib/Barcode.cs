// Stand-in for BarcodeLib, which no registry here serves. It holds only the members that
// src/BusiLayer/Barkod.cs calls: the EAN-13 encoding is handed on to ZXing.Net, and the
// digits under the bars and the titles are drawn here with System.Drawing.
using System.Drawing;

namespace BarcodeLib
{
    public enum TYPE { EAN13 }

    public class Barcode
    {
        /// <summary>The digits to encode; after Encode it holds them with the check digit.</summary>
        public string RawData { get; set; }

        public Image Encode(TYPE type, Color foreColor, Color backColor)
        {
            var matrix = new ZXing.OneD.EAN13Writer().encode(RawData, ZXing.BarcodeFormat.EAN_13, 0, 60);
            if (RawData.Length == 12)
                RawData += CheckDigit(RawData);

            var bmp = new Bitmap(matrix.Width, matrix.Height);
            for (int x = 0; x < matrix.Width; x++)
                for (int y = 0; y < matrix.Height; y++)
                    bmp.SetPixel(x, y, matrix[x, y] ? foreColor : backColor);
            return bmp;
        }

        /// <summary>Writes RawData under the bars, on a white band at the bottom of the image.</summary>
        public Image Generate_Labels(Image img)
        {
            var font = new Font(FontFamily.GenericMonospace, 14, FontStyle.Bold, GraphicsUnit.Pixel);
            return Generate_Title(img, RawData, img.Width / 2, img.Height - font.Height, 0, font.Height, StringAlignment.Center, font);
        }

        /// <summary>
        /// Writes a title on a white background at x, y, in a line lineSpace high: Near starts it at x,
        /// Center centres it in the given width (on x when the width is 0), Far ends it at x + width.
        /// </summary>
        public Image Generate_Title(Image img, string title, int x, int y, int width, int lineSpace, StringAlignment alignment, Font font)
        {
            var bmp = new Bitmap(img);
            using (var g = Graphics.FromImage(bmp))
            {
                SizeF size = g.MeasureString(title ?? "", font);
                float left = x;
                if (alignment == StringAlignment.Center) left = x + width / 2f - size.Width / 2;
                else if (alignment == StringAlignment.Far) left = x + width - size.Width;
                g.FillRectangle(Brushes.White, left, y, size.Width, lineSpace);
                g.DrawString(title ?? "", font, Brushes.Black, left, y);
            }
            return bmp;
        }

        private static int CheckDigit(string digits)
        {
            int sum = 0;
            for (int i = 0; i < digits.Length; i++)
                sum += (digits[i] - '0') * (i % 2 == 0 ? 1 : 3);
            return (10 - sum % 10) % 10;
        }
    }
}
