/*
 * Serves the menu tab background as PNG in the configured tab colour. The stock colour D5783A
 * returns images/tab-round.png unchanged; any other colour redraws that file with D5783A pixels
 * mapped to the setting. Results are cached as bytes in application state per instance, so each
 * instance renders once per application lifetime and a later colour change keeps serving the
 * cached image.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.SessionState;
using ZendeBex.BusinessLayer;
using Image = System.Drawing.Image;

namespace ZendeBex
{
    public class MenuImage : IHttpHandler, IReadOnlySessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            HttpResponse response = context.Response;
            HttpRequest request = context.Request;

            response.ContentType = "image/png";

            response.Cache.SetCacheability(HttpCacheability.Private);
            response.Cache.SetMaxAge(new TimeSpan(1, 0, 0, 0));
            response.Cache.SetExpires(DateTime.Now.AddDays(1));

            // ToUpper makes the comparison case-insensitive, so d5783a also takes this path.
            if (Settings.MenuBarTabColor.ToUpper() == "D5783A")
            {
                response.WriteFile(request.MapPath("images/tab-round.png"));
                return;
            }

            int instanceID = NorviNix.Instance.CurrentInstanceID;
            //return cached image if we did this before
            if (context.Application["MenuBgImage" + instanceID] != null)
            {
                var imageBytes = context.Application["MenuBgImage" + instanceID] as byte[];
                response.OutputStream.Write(imageBytes, 0, imageBytes.Length);
                return;
            }

            Bitmap bitmap = new Bitmap(request.MapPath("images/tab-round.png"));

            // Only pixels that exactly match #D5783A are replaced, and other shades in the file
            // stay as they are.
            ColorMap[] remapTable = { new ColorMap() };
            remapTable[0].OldColor = System.Drawing.ColorTranslator.FromHtml("#D5783A");
            remapTable[0].NewColor = System.Drawing.ColorTranslator.FromHtml("#" + Settings.MenuBarTabColor);

            using (ImageAttributes imageAttr = new ImageAttributes())
            {
                imageAttr.SetRemapTable(remapTable);
                Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
                // Drawing the bitmap onto itself through the remap attributes applies the colour
                // swap in place.
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
                    g.DrawImage(bitmap, rect, 0, 0, rect.Width, rect.Height,
                        GraphicsUnit.Pixel, imageAttr);
            }



            var ms = new MemoryStream();
            bitmap.Save(ms, ImageFormat.Png);
            bitmap.Dispose();
            ms.WriteTo(response.OutputStream);

            byte[] bytes = new byte[ms.Length];
            // Save leaves the stream position at the end, so it is reset before the bytes are
            // copied for the cache.
            ms.Position = 0;
            ms.Read(bytes, 0, (int)ms.Length);
            context.Application["MenuBgImage" + instanceID] = bytes;
        }

        public bool IsReusable
        {
            get { return true; }
        }
    }
}
