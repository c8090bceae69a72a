/*
 * Stores the parts of a postal address plus a home or work kind. Each string setter trims trailing
 * '\n' and '\r' characters before storing.
 */
using System;

namespace ZendeBex.BusinessLayer.VCard
{
	public class Address
	{
		public string POBox
		{
			get { return po; }
			// TrimEnd removes any mix of the two characters at the end, so "Box 5\r\n" is stored
			// as "Box 5". Assigning null throws, because TrimEnd is called on the value.
			set { po = value.TrimEnd(lineBreak); }
		}

		public string Ext
		{
			get { return ext; }
			set { ext = value.TrimEnd(lineBreak); }
		}

		public string Street
		{
			get { return street; }
			set { street = value.TrimEnd(lineBreak); }
		}

		public string Locality
		{
			get { return locality; }
			set { locality = value.TrimEnd(lineBreak); }
		}

		public string Region
		{
			get { return region; }
			set { region = value.TrimEnd(lineBreak); }
		}

		public string Postcode
		{
			get { return postcode; }
			set { postcode = value.TrimEnd(lineBreak); }
		}

		public string Country
		{
			get { return country; }
			set { country = value.TrimEnd(lineBreak); }
		}

		public HomeWorkTypes HomeWorkType
		{
			get { return homeWorkType; }
			set { homeWorkType = value; }
		}

		/// <summary>
		/// Every string setter shares this array; readonly fixes the reference but not its
		/// elements.
		/// </summary>
		private readonly char[] lineBreak = { '\n', '\r' };

		private string po;
		private string ext;
		private string street;
		private string locality;
		private string region;
		private string postcode;
		private string country;
		private HomeWorkTypes homeWorkType;
	}
}
