/*
 * Describes a phone number, its home/work kind, preference flag and phone kinds.
 */
using System;

namespace ZendeBex.BusinessLayer.VCard
{
	public class PhoneNumber
	{
		public string Number { get; set; }
		public HomeWorkTypes HomeWorkTypes { get; set; }
		public bool Pref { get; set; }
		public PhoneTypes PhoneTypes { get; set; }
	}

	/// <summary>
	/// Powers of two combine: VOICE | CELL equals 9.
	/// </summary>
	[Flags]
	public enum PhoneTypes
	{
		None = 0,
		VOICE = 1,
		FAX = 2,
		MSG = 4,
		CELL = 8,
		PAGER = 16,
	}

	public enum HomeWorkTypes
	{
		None,
		HOME,
		WORK
	}
}
