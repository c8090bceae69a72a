/*
 * Small string helpers: ensure a web address has a scheme, split a full name into first and rest,
 * and give a date a relative day label.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace NorviNix
{
	public static class StringUtils
	{
		private static readonly Regex _schemeRegex = new Regex(@"^[a-zA-Z][a-zA-Z0-9+.\-]*://", RegexOptions.Compiled);

		public static string NormalizeHttpAddress(string address)
		{
			if (string.IsNullOrWhiteSpace(address))
				return "";

			address = address.Trim();
			if (_schemeRegex.IsMatch(address))
				return address;
			return "http://" + address;
		}

		public static void GetFirstLastNameFromFullName(string fullName, out string firstName, out string lastName)
		{
			firstName = "";
			lastName = "";
			if (string.IsNullOrWhiteSpace(fullName))
				return;

			// Splits only at the first space or tab, so "Mary Ann Smith" gives the first name
			// "Mary" and the last name "Ann Smith".
			string[] parts = fullName.Trim().Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
			firstName = parts[0];
			if (parts.Length > 1)
				lastName = parts[1].Trim();
		}

		public static string GetDateDayName(object date, DateTime today, string todayText, string yesterdayText, string tomorrowText, bool showTime)
		{
			if (date == null || date is DBNull)
				return "";

			DateTime value = (DateTime)date;
			// Only calendar dates are compared; for example, today the 10th and a value on the 7th
			// give -3, which returns "3 days ago". Seven or more days either way gives the long
			// date format in the current culture.
			int days = (value.Date - today.Date).Days;
			if (days == 0)
				return todayText;
			if (days == -1)
				return yesterdayText;
			if (days == 1)
				return tomorrowText;
			if (days < 0 && days > -7)
				return (-days).ToString(CultureInfo.InvariantCulture) + " days ago";
			if (days > 0 && days < 7)
				return "in " + days.ToString(CultureInfo.InvariantCulture) + " days";
			return value.ToString("D");
		}
	}
}
