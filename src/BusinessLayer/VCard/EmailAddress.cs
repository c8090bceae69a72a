/*
 * Holds one email address and a flag marking it as preferred.
 */
namespace ZendeBex.BusinessLayer.VCard
{
	public class EmailAddress
	{
		public string Address { get; set; }
		public bool Pref { get; set; }
	}
}
