/*
 * Counts the leads of the current instance for each lead status with Dapper and adds a readable
 * description to each row for the page to show.
 */
using System.Collections.Generic;
using Dapper;
using NorviNix;
using ZendeBex.BusinessLayer;

namespace ZendeBex
{
    public class LeadsReport : CRMPage
    {
        protected IEnumerable<object> _reportData;
        protected void Page_Load(object sender, System.EventArgs e)
        {
            ActiveMenuElement = MenuElements.Reports;

            // total
            Cn.Open();
            _reportData = Cn.Query("SELECT LeadStatus, Count(ContactID) as Count FROM crmContacts WHERE IsLead=1 AND InstanceID=@InstanceID GROUP BY LeadStatus", new { InstanceID = Instance.CurrentInstanceID });
            Cn.Close();

            //add description
            foreach (dynamic o in _reportData)
            {
                // Dapper's dynamic rows accept new members, so the description is stored beside
                // LeadStatus and Count.
                o.LeadStatusDescription = ((LeadStatus)(int)o.LeadStatus).GetDescription();
            }
        }
    }
}
