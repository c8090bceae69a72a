/*
 * Lists comment kinds, each pinned to an explicit integer from one to eight.
 */
namespace ZendeBex.BusinessLayer
{
	public enum CommentType
	{
		Misc = 1,
		Meeting = 2,
		Phonecall = 3,
		OutgoingEmail = 4,
		System = 5,
		IncomingEmail = 6,
		Task = 7,
		File = 8
	}
}
