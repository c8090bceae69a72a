/*
 * Holds a contact's name, organisation, title and lists of addresses, phones, emails and URLs, and
 * serialises them as one vCard 3.0 text. WriteToString writes lines that end in CRLF and skips
 * empty entries. It relies on the private helpers to escape values and to build the TYPE
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZendeBex.BusinessLayer.VCard
{
	public class VCard
	{
		public string GivenName { get; set; }
		public string MiddleName { get; set; }
		public string Surname { get; set; }
		public string Org { get; set; }
		public string Title { get; set; }

		public List<Address> Addresses { get; } = new List<Address>();
		public List<PhoneNumber> Phones { get; } = new List<PhoneNumber>();
		public List<EmailAddress> Emails { get; } = new List<EmailAddress>();
		public List<URL> URLs { get; } = new List<URL>();

		public string WriteToString()
		{
			var sb = new StringBuilder();
			sb.Append("BEGIN:VCARD\r\n");
			sb.Append("VERSION:3.0\r\n");

			// N keeps all five positions even when parts are empty, because Escape turns null into
			// an empty string.
			sb.Append("N:" + Escape(Surname) + ";" + Escape(GivenName) + ";" + Escape(MiddleName) + ";;\r\n");

			// Example: GivenName "Ann", MiddleName null and Surname "Lee" give "Ann Lee". With all
			// three blank, FN falls back to Org, or to an empty string.
			string fullName = String.Join(" ", new[] { GivenName, MiddleName, Surname }.Where(x => !String.IsNullOrWhiteSpace(x)));
			if (fullName == "")
				fullName = Org ?? "";
			sb.Append("FN:" + Escape(fullName) + "\r\n");

			if (!String.IsNullOrWhiteSpace(Org))
				sb.Append("ORG:" + Escape(Org) + "\r\n");

			if (!String.IsNullOrWhiteSpace(Title))
				sb.Append("TITLE:" + Escape(Title) + "\r\n");

			foreach (Address adr in Addresses)
			{
				string value = Escape(adr.POBox) + ";" + Escape(adr.Ext) + ";" + Escape(adr.Street) + ";" + Escape(adr.Locality) + ";"
					+ Escape(adr.Region) + ";" + Escape(adr.Postcode) + ";" + Escape(adr.Country);
				// An address whose seven parts are all blank is dropped.
				if (value.Replace(";", "").Trim() == "")
					continue;
				sb.Append("ADR" + TypeParam(HomeWorkTypeName(adr.HomeWorkType)) + ":" + value + "\r\n");
			}

			foreach (PhoneNumber phone in Phones)
			{
				if (String.IsNullOrWhiteSpace(phone.Number))
					continue;
				var types = new List<string>();
				types.Add(HomeWorkTypeName(phone.HomeWorkTypes));
				// Only the VOICE and CELL flags are written; any other PhoneTypes bits are
				// ignored.
				foreach (PhoneTypes t in new[] { PhoneTypes.VOICE, PhoneTypes.CELL })
				{
					if ((phone.PhoneTypes & t) == t)
						types.Add(t.ToString());
				}
				if (phone.Pref)
					types.Add("PREF");
				sb.Append("TEL" + TypeParam(types.ToArray()) + ":" + OneLine(phone.Number) + "\r\n");
			}

			foreach (EmailAddress email in Emails)
			{
				if (String.IsNullOrWhiteSpace(email.Address))
					continue;
				// Every email is typed INTERNET. PREF is added only when set, and the null
				// otherwise passed is dropped by TypeParam.
				sb.Append("EMAIL" + TypeParam("INTERNET", email.Pref ? "PREF" : null) + ":" + Escape(email.Address) + "\r\n");
			}

			foreach (URL url in URLs)
			{
				if (String.IsNullOrWhiteSpace(url.Address))
					continue;
				sb.Append("URL" + TypeParam(HomeWorkTypeName(url.HomeWorkTypes)) + ":" + OneLine(url.Address) + "\r\n");
			}

			sb.Append("END:VCARD\r\n");
			return sb.ToString();
		}

		private static string HomeWorkTypeName(HomeWorkTypes type)
		{
			// None maps to null, which TypeParam drops.
			return type == HomeWorkTypes.None ? null : type.ToString();
		}

		private static string TypeParam(params string[] types)
		{
			// Example: ("INTERNET", null) gives ";TYPE=INTERNET", while all nulls give "", so no
			// TYPE parameter is written.
			string list = String.Join(",", types.Where(x => x != null));
			return list == "" ? "" : ";TYPE=" + list;
		}

		// a phone number or a URI keeps its commas and semicolons, only line breaks go
		private static string OneLine(string value)
		{
			return value.Trim().Replace("\r", "").Replace("\n", "");
		}

		private static string Escape(string value)
		{
			if (value == null)
				return "";
			// Backslashes are doubled first, so the escapes added afterwards are not doubled
			// again. CRLF is replaced before a lone LF or CR, so one line break becomes one \n.
			return value.Trim().Replace("\\", "\\\\").Replace(",", "\\,").Replace(";", "\\;")
				.Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
		}
	}
}
