using System;

namespace NorviNix
{
	/// <summary>
	/// The request names an instance that does not exist. The message is shown to the user.
	/// </summary>
	public class InstanceNotFoundException : Exception
	{
		public InstanceNotFoundException(string message) : base(message)
		{
		}
	}
}
