// Stand-in for the commercial mail library's header collection type, handing on to MimeKit.
// The message headers in their order, with decoded values; names match without regard to case.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Limilabs.Mail.Headers
{
	public class HeaderCollection : IEnumerable<KeyValuePair<string, string>>
	{
		private readonly List<KeyValuePair<string, string>> _headers;

		internal HeaderCollection(IEnumerable<MimeKit.Header> headers)
		{
			_headers = headers.Select(h => new KeyValuePair<string, string>(h.Field, h.Value)).ToList();
		}

		// The first value of the named header, or null when it is absent.
		public string this[string name]
		{
			get
			{
				foreach (var h in _headers)
					if (string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase))
						return h.Value;
				return null;
			}
		}

		// Every value of the named header (empty when it is absent).
		public IList<string> GetValues(string name)
		{
			return _headers.Where(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Select(h => h.Value).ToList();
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return _headers.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
