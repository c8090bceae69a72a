using System;
using Xunit;

namespace ZendeBex.Tests
{
	public class AutocompleteTests
	{
		[Fact]
		public void Tags_companies_contacts_projects_and_users_are_suggested()
		{
			string word = "Zq" + DateTime.Now.ToString("HHmmssfff");
			Db.Exec("INSERT INTO crmTags (InstanceID, Name) VALUES (0, @n)", ("n", word.ToLower() + "tag"));
			Db.Exec("INSERT INTO crmCompanies (InstanceID, Name) VALUES (0, @n)", ("n", word + " Co"));
			int companyId = Convert.ToInt32(Db.Scalar("SELECT MAX(CompanyID) FROM crmCompanies"));
			int contactId = Crm.InsertContact("Al", word);
			Db.Exec("INSERT INTO crmProjects (InstanceID, Name) VALUES (0, @n)", ("n", word + " Project"));
			int projectId = Convert.ToInt32(Db.Scalar("SELECT MAX(ProjectID) FROM crmProjects"));
			Db.Exec("INSERT INTO crmUsers (InstanceID, UserName) VALUES (0, @n)", ("n", word.ToLower() + "user"));
			int userId = Convert.ToInt32(Db.Scalar("SELECT MAX(UserID) FROM crmUsers"));
			try
			{
				var b = Browser.SignIn();
				Assert.Equal("[{\"value\":\"" + word.ToLower() + "tag\", \"type\":\"contact\"}]", b.Raw("GET", "ajaxtagsearchautocomplete.ashx?term=" + word));
				string both = b.Raw("GET", "ajaxsearchautocomplete.ashx?term=" + word);
				Assert.Contains("{\"id\":\"" + companyId + "\", \"value\":\"" + word + " Co\", \"type\":\"company\"}", both);
				Assert.Contains("{\"id\":\"" + contactId + "\", \"value\":\"Al " + word + "\", \"type\":\"contact\"}", both);
				Assert.Equal("[{\"id\":\"" + projectId + "\", \"value\":\"" + word + " Project\"}]", b.Raw("GET", "ajaxprojectsautocomplete.ashx?term=" + word));
				Assert.Equal("[{\"value\":\"" + word.ToLower() + "user\", \"userid\":\"" + userId + "\"}]", b.Raw("GET", "ajaxusersearchautocomplete.ashx?term=" + word));
			}
			finally
			{
				Db.Exec("DELETE FROM crmTags WHERE Name=@n", ("n", word.ToLower() + "tag"));
				Crm.DeleteCompany(companyId);
				Crm.DeleteContact(contactId);
				Db.Exec("DELETE FROM crmProjects WHERE ProjectID=@id", ("id", projectId));
				Db.Exec("DELETE FROM crmUsers WHERE UserID=@id", ("id", userId));
			}
		}
	}
}
