/// <summary>
/// Declarations of constant used in code
/// </summary>
namespace ZendeBex
{
	/// <summary>
	/// enumeration which states
	/// which menu item should be selected
	/// </summary>
	public enum MenuElements
	{
		/// <summary>
		/// Home
		/// </summary>
		Home,
		/// <summary>
		/// Companies
		/// </summary>
		Companies,
		/// <summary>
		/// Contacts
		/// </summary>
		Contacts,
		/// <summary>
		/// Admin menu
		/// </summary>
		Admin,
		/// <summary>
		/// Projects
		/// </summary>
		Projects,
		/// <summary>
		/// Leads
		/// </summary>
		Leads,
		/// <summary>
		/// Reports
		/// </summary>
		Reports,
		/// <summary>
		/// No selection
		/// </summary>
		NONE
	}
}
