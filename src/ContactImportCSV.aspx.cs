/*
 * Imports contacts or leads from an uploaded CSV file, for admins only. The first sixteen columns
 * of each record map by position to contact fields, and one contact is created per record. Tags
 * and a company are attached when those columns are non-empty. Afterwards the user returns to the
 * contacts or leads list.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using System.Web.UI.WebControls;
using ZendeBex.BusinessLayer;
using NorviNix.Csv;

namespace ZendeBex
{
	public class ContactImportCSV : CRMPage
	{
		bool _isLead;

		protected Label lblTitle;
		protected FileUpload uploadCSV;
		protected Button btnImport;

		protected void Page_Load(object sender, EventArgs e)
		{
			// Only Leads=1 exactly selects lead mode; any other value imports ordinary contacts.
			_isLead = Request.QueryString["Leads"]=="1";

			if (!IsAdmin)
				Response.Redirect("Contacts.aspx");

			ActiveMenuElement = MenuElements.Contacts;
		}

		protected void btnImport_Click(object sender, EventArgs e)
		{
			Cn.Open();

			var reader = new CsvReader(new StreamReader(uploadCSV.PostedFile.InputStream),false);

			while (reader.ReadNextRecord())
			{
				string firstName="", lastName="", title="", phone="", fax="", mobile="",
						email="", comments="", address1="", address2="", postalCode="", city="",
						stateRegion="", country="", tags="", company="";

				// If reading a column throws, the catch keeps that column and every later one at
				// their empty defaults.
				try
				{
					firstName = reader[0];
					lastName = reader[1];
					title = reader[2];
					email = reader[3];
					phone = reader[4];
					fax = reader[5];
					mobile = reader[6];
					address1 = reader[7];
					address2 = reader[8];
					city = reader[9];
					stateRegion = reader[10];
					country = reader[11];
					postalCode = reader[12];
					comments = reader[13];
					company = reader[14];
					tags = reader[15];
				}
				catch { }


				int newContactID = BusinessLayer.Contact.CreateContact(Cmd, NorviNix.Instance.CurrentInstanceID, CurrentUserID, 0,
					firstName, lastName, title, email, phone, mobile, address1, address2, city, stateRegion,
					country, postalCode, comments, fax, _isLead);

				if (!string.IsNullOrEmpty(tags))
					TagUtils.TagContact(tags, NorviNix.Instance.CurrentInstanceID, newContactID);

				try { company = reader[14]; }
				catch { }

				// An empty company skips the lookup, and the contact is linked only when the name
				// lookup yields an id.
				int? companyId = company == ""? null: BusinessLayer.Company.GetCompanyByName(Cmd,company,NorviNix.Instance.CurrentInstanceID);

				if (companyId.HasValue)
					BusinessLayer.Contact.UpdateContactCompany(Cmd, newContactID, companyId.Value);

			}

			Cn.Close();

			Response.Redirect("Contacts.aspx" + (_isLead?"?Leads=1":""));
		}		
	}
}
