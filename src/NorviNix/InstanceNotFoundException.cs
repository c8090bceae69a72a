/*
 * Thrown when a host carries the instance-host suffix but names no instance.
 */
using System;

namespace NorviNix
{
	public class InstanceNotFoundException : Exception
	{
		public InstanceNotFoundException(string message) : base(message)
		{
		}
	}
}
