/*
 * Renders the EAN-13 barcode for a code string, with dashes removed, as a bitmap and returns it as
 * BMP bytes. BarcodeLib encodes the bars, and the image is then doubled in size and labelled.
 * Title lines are drawn in one or two columns, a 20-pixel white frame is added, and a caption from
 * the BarkodBaslik app setting goes along the bottom. A PictureBox holds the current image between
 * steps, and SetImage swaps in each new image and disposes the one it replaces.
 */
using System;
using System.Configuration;

namespace Services.BusiLayer
{
	public class Barkod
	{
		#region Barkod
              
        public static byte[] GenerateBarkod(string strBarcode, string[] strTitles)
        {
            BarcodeLib.Barcode barcode = new BarcodeLib.Barcode();
            System.Windows.Forms.PictureBox pb = new System.Windows.Forms.PictureBox();

            barcode.RawData = strBarcode.Replace("-", "");

            try
            {
                SetImage(pb, barcode.Encode(BarcodeLib.TYPE.EAN13, System.Drawing.Color.Black, System.Drawing.Color.White));
                pb.Width = pb.Image.Width;
                pb.Height = pb.Image.Height;
                try
                {
                    // Doubles both sides and adds 15 pixels of height for each title beyond two,
                    // so a 100x50 encoding with 6 titles becomes 200x160; with a single title the
                    // extra term is minus 15.
                    SetImage(pb, new System.Drawing.Bitmap(pb.Image, new System.Drawing.Size(pb.Image.Width * 2, pb.Image.Height * 2 + (strTitles.GetLength(0) - 2) * 15)));
                    SetImage(pb, barcode.Generate_Labels(pb.Image));
                    int startY = 0;
                    int titleNo = 0;
                    foreach (string strTitle in strTitles)
                    {
                        // Text before the first '|' is drawn at the left edge, and the second
                        // part, if present, at half the image width; any further parts are
                        // ignored.
                        string[] strTmp = strTitle.Split('|');

                        // Title index 2 uses 15pt with 20-pixel spacing, indices 3 to 6 use 11pt
                        // with 15, and all others use 13pt with 18.
                        int fontSize = 13;
                        int LineSpace = 18;
                        if (titleNo == 2)
                        {
                            fontSize = 15;
                            LineSpace = 20;
                        }
                        if (titleNo > 2 && titleNo < 7)
                        {
                            fontSize = 11;
                            LineSpace = 15;
                        }

                        System.Drawing.Font font = new System.Drawing.Font("Microsoft Sans Serif", fontSize, System.Drawing.FontStyle.Bold);
                        SetImage(pb, barcode.Generate_Title(pb.Image, strTmp[0], 0,
                            startY, 0, LineSpace, System.Drawing.StringAlignment.Near,
                            font));

                        if (strTmp.GetUpperBound(0) >= 1)
                        {
                            SetImage(pb, barcode.Generate_Title(pb.Image, strTmp[1], pb.Image.Width / 2,
                           startY, pb.Image.Width / 2, LineSpace, System.Drawing.StringAlignment.Near,
                           font));
                        }
                        font.Dispose();

                        // The vertical position advances by each line's own spacing, so mixed
                        // sizes stack without overlap.
                        startY = startY + LineSpace;
                        titleNo = titleNo + 1;
                    }
                }
                catch
                {
                }
                pb.Width = 350;
                pb.Height = 420;
                // AddFrame works from the image's own size, giving 40 more pixels in each
                // dimension.
                SetImage(pb, AddFrame(pb.Image));
                pb.Width = 350 + 40;
                pb.Height = 420 + 40;
                System.Drawing.Font captionFont = new System.Drawing.Font("Microsoft Sans Serif", 11, System.Drawing.FontStyle.Bold);
                // The caption is centred on half the framed width, 18 pixels above the bottom
                // edge.
                SetImage(pb, barcode.Generate_Title(pb.Image, ConfigurationManager.AppSettings["BarkodBaslik"], (pb.Image.Width) / 2,
                    pb.Image.Height - 18, 0, 15, System.Drawing.StringAlignment.Center,
                    captionFont));
                captionFont.Dispose();

                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                try
                {
                    // The bytes are copied out with ToArray before the finally block disposes the
                    // stream.
                    pb.Image.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                    ms.Flush();
                    byte[] img = ms.ToArray();
                    return img;
                }
                finally
                {
                    if (ms != null)
                        ms.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                // Earlier images were disposed as SetImage replaced them, so only the last one
                // held and the box itself remain to release here.
                if (pb.Image != null)
                    pb.Image.Dispose();
                pb.Dispose();
            }
        }

        /// <summary>
        /// Puts the next image in the picture box and disposes the one it replaces.
        /// </summary>
        private static void SetImage(System.Windows.Forms.PictureBox pb, System.Drawing.Image next)
        {
            System.Drawing.Image previous = pb.Image;
            pb.Image = next;
            // The identity check keeps an image from being disposed when a drawing call returns
            // the same object it was given.
            if (previous != null && previous != next)
                previous.Dispose();
        }


        private static System.Drawing.Image AddFrame(System.Drawing.Image img)
        {
            // Draws the original at offset 20 on a white canvas that is 40 pixels larger, so a
            // 300x400 image becomes 340x440. The input is not disposed here, and the caller owns
            // the returned bitmap.
            System.Drawing.Bitmap temp = new System.Drawing.Bitmap(img.Width + 40, img.Height + 40);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(temp))
            using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.White))
            {
                g.FillRectangle(brush, new System.Drawing.Rectangle(0, 0, img.Width + 40, img.Height + 40));
                g.DrawImage(img, 20, 20, img.Width, img.Height);
            }

            return temp;
        }
        #endregion

    }
}
