using System;
using System.Text.RegularExpressions;
using System.Web;

namespace NorviNix
{
	/// <summary>
	/// The BBCode that comments and mails are written in: [b], [i], [u], [color=...],
	/// [url] / [url=...] and [quote].
	/// </summary>
	public static class BBCode
	{
		private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled;

		private static readonly Regex _anyTag = new Regex(@"\[/?(b|i|u|quote|url|color)(=[^\[\]\r\n]*)?\]", Options);
		private static readonly Regex _urlWithText = new Regex(@"\[url=([^\[\]\r\n]+)\](.*?)\[/url\]", Options);

		private static readonly Regex _bold = new Regex(@"\[b\](.*?)\[/b\]", Options);
		private static readonly Regex _italic = new Regex(@"\[i\](.*?)\[/i\]", Options);
		private static readonly Regex _underline = new Regex(@"\[u\](.*?)\[/u\]", Options);
		private static readonly Regex _quote = new Regex(@"\[quote\](.*?)\[/quote\]", Options);
		private static readonly Regex _color = new Regex(@"\[color=(#[0-9a-f]{3}|#[0-9a-f]{6}|[a-z]+)\](.*?)\[/color\]", Options);
		private static readonly Regex _url = new Regex(@"\[url\]([^\[\]""<>\s]+)\[/url\]", Options);
		private static readonly Regex _urlNamed = new Regex(@"\[url=([^\[\]""<>\s]+)\](.*?)\[/url\]", Options);
		private static readonly Regex _safeUrl = new Regex(@"^(https?://|mailto:|ftp://)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly Regex _anyScheme = new Regex(@"^[a-z][a-z0-9+.\-]*:", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		/// <summary>
		/// The text without its BBCode tags; a [url=address]text[/url] keeps both as
		/// "text (address)". Anything else, HTML included, is left as it is.
		/// </summary>
		public static string StripBBCode(this string s)
		{
			if (string.IsNullOrEmpty(s))
				return s ?? "";
			s = _urlWithText.Replace(s, m => m.Groups[2].Value == m.Groups[1].Value ? m.Groups[2].Value : m.Groups[2].Value + " (" + m.Groups[1].Value + ")");
			return _anyTag.Replace(s, "");
		}

		/// <summary>
		/// BBCode text as HTML: the tags become their HTML elements and line breaks become
		/// &lt;br/&gt;. Unmatched tags stay as text.
		/// </summary>
		/// <param name="baseUrl">put in front of relative link addresses ([url=page.aspx]), so
		/// they work outside the site, e.g. in a mail; "" leaves them as they are</param>
		/// <param name="htmlEncode">the text is plain text and is HTML-encoded first; false when
		/// it is HTML already</param>
		public static string BBCode2HTML(this string s, string baseUrl, bool htmlEncode)
		{
			if (string.IsNullOrEmpty(s))
				return "";

			if (htmlEncode)
				s = HttpUtility.HtmlEncode(s);

			s = ReplaceNested(_bold, s, "<b>$1</b>");
			s = ReplaceNested(_italic, s, "<i>$1</i>");
			s = ReplaceNested(_underline, s, "<u>$1</u>");
			s = ReplaceNested(_quote, s, "<blockquote>$1</blockquote>");
			s = ReplaceNested(_color, s, "<span style=\"color:$1\">$2</span>");
			s = _url.Replace(s, m => Link(m.Groups[1].Value, m.Groups[1].Value, baseUrl));
			s = _urlNamed.Replace(s, m => Link(m.Groups[1].Value, m.Groups[2].Value, baseUrl));

			return s.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "<br/>");
		}

		// inner pairs of the same tag ([b]..[b]..[/b]..[/b]) are turned over by repeating
		private static string ReplaceNested(Regex regex, string s, string replacement)
		{
			for (int i = 0; i < 10; i++)
			{
				string replaced = regex.Replace(s, replacement);
				if (replaced == s)
					break;
				s = replaced;
			}
			return s;
		}

		private static string Link(string address, string text, string baseUrl)
		{
			if (!_safeUrl.IsMatch(address))
			{
				// javascript: and the like stay plain text
				if (_anyScheme.IsMatch(address))
					return text;
				if (!string.IsNullOrEmpty(baseUrl))
					address = baseUrl.TrimEnd('/') + "/" + address.TrimStart('/');
			}
			return "<a href=\"" + address.Replace("\"", "&quot;") + "\">" + text + "</a>";
		}
	}
}
