using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace NorviNix
{
	public static class StringUtils
	{
		private static readonly Regex _schemeRegex = new Regex(@"^[a-zA-Z][a-zA-Z0-9+.\-]*://", RegexOptions.Compiled);

		/// <summary>
		/// A web address ready for an href: "" for an empty one, otherwise trimmed and with
		/// "http://" in front when it has no scheme ("www.example.com" gives
		/// "http://www.example.com"). Never null.
		/// </summary>
		public static string NormalizeHttpAddress(string address)
		{
			if (string.IsNullOrWhiteSpace(address))
				return "";

			address = address.Trim();
			if (_schemeRegex.IsMatch(address))
				return address;
			if (address.StartsWith("//"))
				return "http:" + address;
			return "http://" + address;
		}

		/// <summary>
		/// Splits a display name such as "John Smith" (or "Smith, John") into first and last
		/// name. The first word is the first name and the rest the last name; a single word is a
		/// first name only. Both outs are never null.
		/// </summary>
		public static void GetFirstLastNameFromFullName(string fullName, out string firstName, out string lastName)
		{
			firstName = "";
			lastName = "";
			if (string.IsNullOrWhiteSpace(fullName))
				return;

			string name = fullName.Trim().Trim('"', '\'').Trim();

			int comma = name.IndexOf(',');
			if (comma > -1)
			{
				lastName = name.Substring(0, comma).Trim();
				firstName = name.Substring(comma + 1).Trim();
				return;
			}

			string[] parts = name.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length > 0)
				firstName = parts[0].Trim();
			if (parts.Length > 1)
				lastName = parts[1].Trim();
		}

		/// <summary>
		/// The day of a date relative to today: todayText, yesterdayText or tomorrowText, "2 days
		/// ago" / "in 2 days" within a week, otherwise the date itself. With showTime the time of
		/// day is added. A null or DBNull date gives "".
		/// </summary>
		public static string GetDateDayName(object date, DateTime today, string todayText, string yesterdayText, string tomorrowText, bool showTime)
		{
			if (date == null || date is DBNull)
				return "";

			DateTime value;
			if (date is DateTime)
				value = (DateTime)date;
			else if (!DateTime.TryParse(date.ToString(), out value))
				return date.ToString();

			int days = (value.Date - today.Date).Days;
			string result;
			if (days == 0)
				result = todayText;
			else if (days == -1)
				result = yesterdayText;
			else if (days == 1)
				result = tomorrowText;
			else if (days < 0 && days > -7)
				result = (-days).ToString(CultureInfo.InvariantCulture) + " days ago";
			else if (days > 0 && days < 7)
				result = "in " + days.ToString(CultureInfo.InvariantCulture) + " days";
			else
				result = value.ToString("D");

			if (showTime)
				result += " " + value.ToString("t");
			return result;
		}
	}
}
