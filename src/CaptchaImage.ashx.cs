/*
 * Serves the captcha text as an uncached PNG, with one bold monospace glyph drawn per 24-pixel
 * cell.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.SessionState;

namespace ZendeBex
{
	// Draws the registration code that Register keeps in Session["CaptchaImageText"] as a PNG picture.
	public class CaptchaImage : IHttpHandler, IReadOnlySessionState
	{
		public void ProcessRequest(HttpContext context)
		{
			string text = context.Session["CaptchaImageText"] as string ?? "";

			context.Response.ContentType = "image/png";
			context.Response.Cache.SetCacheability(HttpCacheability.NoCache);

			// The width is 20 pixels plus 24 per character. Six characters give a 164x40 image
			// with glyphs at x 10, 34, 58 and so on, and missing session text gives a blank 20x40
			// image.
			using (Bitmap bitmap = new Bitmap(20 + text.Length * 24, 40))
			using (Graphics g = Graphics.FromImage(bitmap))
			using (Font font = new Font(FontFamily.GenericMonospace, 24, FontStyle.Bold, GraphicsUnit.Pixel))
			{
				g.Clear(Color.White);
				for (int i = 0; i < text.Length; i++)
					g.DrawString(text[i].ToString(), font, Brushes.Black, 10 + i * 24, 4);

				MemoryStream ms = new MemoryStream();
				bitmap.Save(ms, ImageFormat.Png);
				ms.WriteTo(context.Response.OutputStream);
			}
		}

		public bool IsReusable
		{
			// The handler keeps no fields, so one instance can serve many requests.
			get { return true; }
		}
	}
}
