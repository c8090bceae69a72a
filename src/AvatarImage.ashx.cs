/*
 * Serves a contact's or company's stored avatar as a file download, picked by ContactID or
 * CompanyID in the query string. It first looks in the application-wide HttpRuntime cache. On a
 * miss it reads one row from the matching image table and caches the result for 15 minutes,
 * including a "no image" marker. With no row the client is redirected to a bundled default GIF;
 * otherwise the stored bytes are written under the stored file name.
 */
using System;
using System.Web;

using System.Data.SqlClient;

using NorviNix;

namespace ZendeBex
{
	public class AvatarImage : IHttpHandler
	{
		public void ProcessRequest(HttpContext context)
		{
			HttpRequest request = context.Request;
			HttpResponse response = context.Response;

			var isContact = request.QueryString["ContactID"] != null;
			var isCompany = request.QueryString["CompanyID"] != null;

			// With neither parameter the request ends with an empty response; when both are
			// present the contact branch below wins.
			if (!isCompany && !isContact)
				return;

			var contactId = 0;
			var companyId = 0;
			string defaultImageName;
			string cacheKey = "";

			if (isContact)
			{
				defaultImageName = "contact.gif";
				// The value is known non-null here, but non-numeric text makes int.Parse throw
				// before any cache or database access.
				contactId = int .Parse(request.QueryString["ContactID"]);
				// The prefix keeps contact 5 and company 5 apart, as "contactImage5" and
				// "companyImage5".
				cacheKey = "contactImage" + contactId;
			}
			else
			{
				defaultImageName = "company.gif";
				companyId = int .Parse(request.QueryString["CompanyID"]);
				cacheKey = "companyImage" + companyId;
			}

			//load image from cache or database
			ImageFile loadedFromDb = new ImageFile();
			if (HttpRuntime.Cache[cacheKey] != null)
			{
				loadedFromDb = (ImageFile)HttpRuntime.Cache[cacheKey];
			}
			else
			{
				//vanilla ADO, no linq
				using (var cmd = DBUtils.GetNewCommandObject())
				using (cmd.Connection)
				{
					cmd.CommandText = isContact ? "SELECT * FROM crmContactImages WHERE ContactID=" + contactId : "SELECT * FROM crmCompanyImages WHERE CompanyID=" + companyId;
					cmd.Connection.Open();
					var reader = cmd.ExecuteReader();
					if (reader.Read())
					{
						loadedFromDb.FileData = (byte[])reader["ImageFileData"];
						loadedFromDb.FileName = reader["ImageFileName"].ToString();
					}
					else
					{
						// A missing image is cached as well, so for the next 15 minutes requests
						// for that id skip the database and go straight to the default redirect.
						loadedFromDb.UseDefault = true;
					}
					cmd.Connection.Close();
				}

				//cache it for 15 mins!
				HttpRuntime.Cache.Add(cacheKey, loadedFromDb, null, DateTime.Now.AddMinutes(15), System.Web.Caching.Cache.NoSlidingExpiration,
									  System.Web.Caching.CacheItemPriority.Normal, null);
			}

			//output the avatar
			if (loadedFromDb.UseDefault)
			{
				response.Redirect("images/" + defaultImageName, true);
				return;
			}
			
			// The generic binary type plus the attachment disposition send the image as a download
			// named after the stored file name.
			response.ContentType = "application/octet-stream";
			response.AddHeader("Content-Length", loadedFromDb.FileData.Length.ToString());
			response.AppendHeader("Content-Disposition", "attachment;filename=\"" + loadedFromDb.FileName + "\";");
			response.BinaryWrite(loadedFromDb.FileData);
		}

		public bool IsReusable
		{
			// Instances may be reused across requests; ProcessRequest keeps all per-request data
			// in locals.
			get { return true; }
		}

		/// <summary>
		/// The cache entry: either FileData and FileName are filled from the row, or UseDefault is
		/// set.
		/// </summary>
		private class ImageFile
		{
			public string FileName;
			public byte[] FileData;
			public int FileLength;
			public string ContentType;
			public bool UseDefault;

			public ImageFile()
			{
				FileName = null;
				FileData = null;
				FileLength = 0;
				ContentType = null;
				UseDefault = false;
			}
		}

	}
}
