using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;

using NorviNix;
using ZendeBex.BusinessLayer;

namespace ZendeBex
{
	public partial class AutoLogin : CRMPage
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			// A request flagged by the brute-force check ends here with an empty response, before
			// any parameter is read.
			if (Login.IsBruteForce(Context))
			{
				return;
			}

			//parameters
			var username = Request.QueryString["username"]; //only this one is always required
			//user already exists in the CRM
			var pswHash = Request.QueryString["pswHash"]; //this is only used if the user EXISTS in the CRM and CAN log in in it directly
			//user can be created in the CRM
			var email = Request.QueryString["email"];
			var userHash = Request.QueryString["userHash"];

			//page to return when complete
			string returnUrl;
			if (Request.QueryString["ReturnUrl"] != null)
			{
				returnUrl = Request.QueryString["ReturnUrl"];

				//HACK: asp would truncate %-symbols if any, this hack should fix it
				if (!string.IsNullOrEmpty(returnUrl) && !returnUrl.Contains("/") && returnUrl.Contains("%"))
					returnUrl = HttpUtility.UrlDecode(returnUrl);

				//only redirect within the application
				if (!IsLocalUrl(returnUrl))
					returnUrl = "Default.aspx";
			}
			else
			{
				returnUrl = "Default.aspx";
			}

			//basic validation
			if (username == null || pswHash == null && (email == null || userHash == null))
			{
				// Reached when username is missing, or when neither pswHash nor both email and
				// userHash are given, because && binds tighter than ||.
				Login.LogInvalidLoginAttempt(Context);
				Response.Write("Invalid parameters passed. Wait 5 minutes ang try again");
				Response.End();
				return;
			}

			//no shared key based auth - try to autologin user into the CRM right away
			if (pswHash != null)
			{
				Cn.Open();

				Cmd.Parameters.Clear();
				Cmd.CommandText = "SELECT UserID, Password FROM crmUsers WHERE UserName=@UserName and Disabled=0 AND InstanceID=" +
								  (Instance.CurrentInstanceID);
				Cmd.Parameters.AddWithValue("@UserName", username);

				var reader = Cmd.ExecuteReader();
				if (reader.Read())
				{
					// The stored password matches if pswHash equals either its MD5 hash or the
					// stored value itself, compared case-insensitively.
					if (CryptoUtils.MD5Hash(reader["Password"].ToString()).ToLower() == pswHash.ToLower() ||
						reader["Password"].ToString().ToLower() == pswHash.ToLower())
					{
						//yeah, all good, lets go in	
						CurrentUserID = (int)reader["UserID"];
						// Closed here because the redirect below ends the response, so the closing
						// lines after the if/else never run on success.
						reader.Close();
						Cn.Close();

						Login.FormsAuthLogin(username, false, Context);
						Response.Redirect(returnUrl);

						return;
					}
					else
					{
						Response.Write("Invalid parameters passed. Wait 5 minutes and try again.");
					}
				}
				else
				{
					Response.Write("Invalid parameters passed. Wait 5 minutes and try again.");
				}

				reader.Close();
				Cn.Close();
				Login.LogInvalidLoginAttempt(Context);

				return;
			}


			//user can be created in the CRM - verify the hash
			if (email != null && userHash != null)
			{
				//make sure the shared key is available
				if (string.IsNullOrEmpty(Settings.AutoLoginSharedSecret))
				{
					// Without a secret no hash can be checked, and this case is not counted as an
					// invalid attempt.
					Response.Write("No shared key configured in the application settings.");
					return;
				}

				// A caller must concatenate username, email and the secret in this order, with no
				// separator, to produce a matching hash.
				var expectedHash = CryptoUtils.MD5Hash(username + email + Settings.AutoLoginSharedSecret);
				if (userHash.ToLower() != expectedHash.ToLower())
				{
					Response.Write("Invalid parameters passed. Wait 5 minutes and try again.");
					Login.LogInvalidLoginAttempt(Context);
					return;
				}

				var firstName = Request.QueryString["FirstName"] ?? "";
				var lastName = Request.QueryString["LastName"] ?? "";

				var userID = BusinessLayer.User.GetUserIDByUsername(username, Instance.CurrentInstanceID);
				// A result of 0 means no such user in this instance, so the user is created from
				// the query values. Missing names become empty strings.
				if (userID == 0)
					userID = BusinessLayer.User.AddNewUser(username, "", email, firstName, lastName, "", "", Instance.CurrentInstanceID);

				//username/email eat OK
				CurrentUserID = userID;
				Login.FormsAuthLogin(username, false, Context);
				Response.Redirect(returnUrl);
				return;

			}
		}

		/// <summary>
		/// Only paths inside this site pass. "/x" and a relative "x" are accepted. "//host",
		/// "/\host", a leading backslash, whitespace or control character, and any absolute URI are
		/// rejected.
		/// </summary>
		private static bool IsLocalUrl(string url)
		{
			if (string.IsNullOrEmpty(url)) return false;
			var first = url[0];
			if (first == '\\' || char.IsWhiteSpace(first) || char.IsControl(first)) return false;
			if (first == '/')
				return url.Length == 1 || (url[1] != '/' && url[1] != '\\');
			Uri uri;
			return Uri.TryCreate(url, UriKind.Relative, out uri);
		}
	}
}
