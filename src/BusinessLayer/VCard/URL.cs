/*
 * Holds one web address with its home or work kind.
 */
namespace ZendeBex.BusinessLayer.VCard
{
	public class URL
	{
		public string Address { get; set; }
		public HomeWorkTypes HomeWorkTypes { get; set; }
	}
}
