/*
 * Shows the upgrade panel when the running version does not start with the version text served at
 * the VersionCheckUrl app setting. Page_Load relies on IsNewVersionAvailable, which keeps its
 * answer in the application cache under newVer for one day.
 */
namespace ZendeBex
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.SqlClient;
	using ZendeBex.BusinessLayer;
	using NorviNix;


	/// <summary>
	///	Code-behind for the main admin page
	/// </summary>
	public class Admin : CRMAdminPage
	{
		#region User Interface Controls

		protected HtmlGenericControl divUpgrade;
		protected Label lnkSettings, lblSettings;
		protected Label lnkUsers, lblUsers;
		protected Label lnkCustomFields, lblCustomFields;

		#endregion

		protected void Page_Load(object sender, EventArgs e)
		{
			divUpgrade.Visible = this.IsNewVersionAvailable();
		}

		private bool IsNewVersionAvailable()
		{
			bool isNewVersionAvailable;

			if (Cache["newVer"] == null)
			{
				// On a cache miss, non-zero instances return false and cache nothing, so they
				// never reach the remote fetch.
				if (Instance.CurrentInstanceID != 0)
					return false;

				try
				{
					using (System.Net.WebClient wc = new System.Net.WebClient())
					using (System.IO.Stream str = wc.OpenRead(System.Configuration.ConfigurationManager.AppSettings["VersionCheckUrl"]))
					{
						string serverVersion = new System.IO.StreamReader(str).ReadToEnd();
						str.Close();

						// This is a prefix match: running 2.1.5 against server text 2.1 gives
						// StartsWith true, so no upgrade is shown.
						isNewVersionAvailable = !ZendeBexMaster.GetVersion().StartsWith(serverVersion);
					}
				}
				catch
				{
					// Any network or read failure counts as no upgrade, and that false is cached
					// for the day like a real answer.
					isNewVersionAvailable = false;
				}

				Cache.Add("newVer", isNewVersionAvailable, null, DateTime.Now.AddDays(1), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);
			}

			return (bool)Cache["newVer"];
		}
	}
}
