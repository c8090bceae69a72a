/*
 * Streams a stored file attachment chosen by the FileID query value. ProcessRequest reads the row,
 * picks a content type from the file name's extension through GetContentType and writes the bytes
 * with their length. Types outside the image list are sent as a download under the stored file
 * name. A missing or non-numeric id, or no matching row, yields status 404.
 */
using System.Data.SqlClient;
using System.Web;
using NorviNix;

namespace ZendeBex
{
    public class GetAttachment : IHttpHandler
    {
        private int _fileID;

        public void ProcessRequest(HttpContext context)
        {
            HttpResponse response = context.Response;

            if (!int.TryParse(context.Request.QueryString["FileID"], out _fileID))
            {
                response.StatusCode = 404;
                return;
            }

            using (SqlCommand cmd = DBUtils.GetNewCommandObject())
            {
                cmd.CommandText = "SELECT * FROM crmFileAttachments WHERE FileID=" + _fileID;

                cmd.Connection.Open();
                SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    byte[] fileData = (byte[]) dr["FileData"];
                    string fileName = dr["FileName"].ToString();

                    string contentType = GetContentType(fileName);
                    response.ContentType = contentType;
                    // Only the octet-stream fallback forces a download; png, jpg, jpeg and gif are
                    // left to display inline.
                    if (contentType == "application/octet-stream")
                    {
                        context.Response.AppendHeader("Content-Disposition", "attachment;filename=\"" + fileName + "\";");
                    }

                    response.AddHeader("Content-Length", fileData.Length.ToString());

                    response.BinaryWrite(fileData);
                }
                else
                {
                    response.StatusCode = 404;
                }

                cmd.Connection.Close();
            }
        }

        public static string GetContentType(string filename)
        {
            // Takes the text after the last dot in lowercase, so Photo.JPG gives jpg; a name with
            // no dot is used whole and falls to the default.
            string extension = filename.Substring(filename.LastIndexOf(".") + 1).ToLower();
            switch (extension)
            {
                case "png":
                    return "image/png";
                case "jpg":
                case "jpeg":
                    return "image/jpeg";
                case "gif":
                    return "image/gif";
                default:
                    return "application/octet-stream";
            }
        }

        public bool IsReusable { get { return true; } }
    }
}
