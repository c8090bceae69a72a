/*
 * Holds a tag's name, identifier and count as a mutable value type.
 */
namespace ZendeBex.BusinessLayer
{
	using System.Web.UI.WebControls;

	public struct Tag
	{
		public int Count;
		public string Name;
		public int TagID;
	}
}
