/*
 * Lists lead statuses; each member carries a Description attribute with display text that
 * reflection can read.
 */
using System.ComponentModel;

namespace ZendeBex.BusinessLayer
{
	public enum LeadStatus
	{
		/// <summary>
		/// None is zero, so it is the default value of an unset LeadStatus.
		/// </summary>
		[Description("None")]
		None = 0,
		[Description("Attempted to Contact")]
		AttemptedToContact = 1,
		[Description("Contact in Future")]
		ContactInFuture = 2,
		[Description("Contacted")]
		Contacted = 3,
		[Description("Junk Lead")]
		JunkLead = 4,
		[Description("Lost Lead")]
		LostLead = 5,
		[Description("Not Contacted")]
		NotContacted = 6,
	}
}
