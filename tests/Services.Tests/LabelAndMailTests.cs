/*
 * Checks the label bitmap made by Irsaliye.GenerateBarkod and the mail sent by Siparis.SendMail.
 * Label decodes the returned bytes as a bitmap, a ZXing reader reads the barcode, and pixel scans
 * check where the caption falls. For mail, a small SMTP responder on loopback port 25 captures the
 * one message so its headers and body can be searched. The mail test binds port 25, so it cannot
 * run while another process holds that port.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

/// <summary>GenerateBarkod and SendMail.</summary>
public class LabelAndMailTests
{
    static Bitmap Label(params string[] titles)
    {
        byte[] bmp = new Services.Irsaliye().GenerateBarkod("869-000000001", titles);
        // Every BMP file starts with the ASCII bytes "BM", so this confirms the format before
        // decoding.
        Assert.Equal("BM", Encoding.ASCII.GetString(bmp, 0, 2));
        return new Bitmap(new MemoryStream(bmp));
    }

    /// <summary>
    /// Returns true as soon as any pixel in rows top up to, but not including, bottom has a
    /// brightness below 0.5.
    /// </summary>
    static bool DarkPixelIn(Bitmap image, int top, int bottom)
    {
        for (int y = top; y < bottom; y++)
            for (int x = 0; x < image.Width; x++)
                if (image.GetPixel(x, y).GetBrightness() < 0.5) return true;
        return false;
    }

    [Fact]
    public void LabelIsAReadableEan13WithTheCaptionInTheFrame()
    {
        Bitmap label = Label("ITEM 1|LOT 7", "QTY 12");
        Assert.Equal("8690000000012", new ZXing.BarcodeReader().Decode(label).Text);
        // The top 20 rows are blank and the bottom 20 rows hold dark pixels, so the caption sits
        // at the foot of the label.
        Assert.False(DarkPixelIn(label, 0, 20));
        Assert.True(DarkPixelIn(label, label.Height - 20, label.Height));
    }

    [Fact]
    public void EachTitleBeyondTheSecondAddsFifteenPixels()
        => Assert.Equal(Label("A", "B").Height + 30, Label("A", "B", "C", "D").Height);

    /// <summary>A mail server on 127.0.0.1:25 for one message: answers the SMTP dialogue and returns the message.</summary>
    static async Task<string> ReceiveOneMail(TcpListener listener)
    {
        using (var client = await listener.AcceptTcpClientAsync())
        {
            var reader = new StreamReader(client.GetStream());
            var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
            var message = new StringBuilder();
            bool data = false;
            // An SMTP client waits for the 220 greeting before it sends any command.
            await writer.WriteLineAsync("220 test");
            for (string line; (line = await reader.ReadLineAsync()) != null;)
            {
                // In data mode, a lone "." ends the message. Every other line is kept, and any
                // command other than DATA or QUIT is answered with 250.
                if (data && line == ".") { data = false; await writer.WriteLineAsync("250 OK"); }
                else if (data) message.AppendLine(line);
                else if (line.StartsWith("DATA")) { data = true; await writer.WriteLineAsync("354 go on"); }
                else if (line.StartsWith("QUIT")) { await writer.WriteLineAsync("221 bye"); break; }
                else await writer.WriteLineAsync("250 OK");
            }
            return message.ToString();
        }
    }

    [Fact]
    public async Task MailIsSentAsHtmlThroughTheServerAndFalseWithoutOne()
    {
        var listener = new TcpListener(IPAddress.Loopback, 25);
        listener.Start();
        // The task is not awaited yet, because the listener must be accepting while SendMail runs
        // its dialogue.
        Task<string> received = ReceiveOneMail(listener);
        Assert.True(new Services.Siparis().SendMail("rep@example.com", "boss@example.com", "Order 7", "<b>Hello</b>"));
        string message = await received;
        listener.Stop();
        Assert.Contains("Subject: Order 7", message);
        Assert.Contains("text/html", message);
        Assert.Contains("<b>Hello</b>", message);

        // With an empty recipient the call returns false; the listener is already stopped, so this
        // message cannot reach it.
        Assert.False(new Services.Siparis().SendMail("rep@example.com", "", "Order 8", "x"));
    }
}
