namespace ZendeBex.BusinessLayer
{
	using Enterprise;
	using System.Web.UI.WebControls;
	using ZendeBex.Web;

	/// <summary>
	/// Tag is a struct, so changing Count on a copy leaves the original untouched.
	/// </summary>
	public struct Tag
	{
		public int Count;
		public string Name;
		public int TagID;
	}
}
