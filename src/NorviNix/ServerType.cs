/*
 * Names the two mail server kinds, with POP first at value zero.
 */
namespace NorviNix
{
	using ZendeBex.BusinessLayer.VCard;

	public enum ServerType
	{
		POP,
		IMAP
	}
}
