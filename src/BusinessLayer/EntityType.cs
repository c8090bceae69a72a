/*
 * Names entity kinds with explicit values; None is 4, so default zero matches no member.
 */
namespace ZendeBex.BusinessLayer
{
	public enum EntityType
	{
		Company = 1,
		Contact = 2,
		Project = 3,
		None = 4,
	}
}
