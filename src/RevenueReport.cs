/*
 * Builds two revenue tables for closed projects in the current instance, one grouped by linked
 * company and one by linked contact, each giving the summed Value and a project count. The rows
 * are kept as dynamic Dapper results in protected fields for the page to render.
 */
using System;
using ZendeBex.BusinessLayer;
using System.Collections.Generic;
using Dapper;

namespace ZendeBex
{
	public partial class RevenueReport : CRMPage
	{
		protected IEnumerable<dynamic> _companiesReport;
		protected IEnumerable<dynamic> _contactsReport;

		protected void Page_Load(object sender, EventArgs e)
		{
			Cn.Open();

			// A project linked to two companies counts toward both, and companies that share a
			// name merge into one row; SUM skips NULL values, and Reveue is NULL when all of a
			// group's values are NULL.
			_companiesReport=Cn.Query(@"SELECT SUM(crmProjects.Value) as Reveue, crmCompanies.Name, COUNT(crmProjects.ProjectID) as ProjectNum
				FROM crmProjects
				INNER JOIN crmProjectCompanies ON crmProjects.ProjectID=crmProjectCompanies.ProjectID
				INNER JOIN crmCompanies ON crmProjectCompanies.CompanyID=crmCompanies.CompanyID
				WHERE crmProjects.InstanceID=@InstanceID AND crmProjects.IsClosed=1
				GROUP BY crmCompanies.Name", new
			{
				InstanceID = NorviNix.Instance.CurrentInstanceID
			});
				

			// Contacts that share both first and last name fall into one row.
			_contactsReport=Cn.Query(@"SELECT SUM(crmProjects.Value) as Reveue, crmContacts.FirstName, crmContacts.LastName, COUNT(crmProjects.ProjectID) as ProjectNum
				FROM crmProjects
				INNER JOIN crmProjectContacts ON crmProjects.ProjectID=crmProjectContacts.ProjectID
				INNER JOIN crmContacts ON crmProjectContacts.ContactID=crmContacts.ContactID
				WHERE crmProjects.InstanceID=@InstanceID AND crmProjects.IsClosed=1
				GROUP BY crmContacts.FirstName, crmContacts.LastName", new
			{
				InstanceID = NorviNix.Instance.CurrentInstanceID
			});

			// Dapper buffers query results by default, so the rows are still readable after the
			// connection closes.
			Cn.Close();
		}
	}
}
