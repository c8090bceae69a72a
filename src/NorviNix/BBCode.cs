/*
 * Extension methods that strip or convert a small BBCode subset: b, i, u, quote, color and url.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;

namespace NorviNix
{
	public static class BBCode
	{
		private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled;

		/// <summary>
		/// Matches opening and closing tags of the six names, with an optional =value, so stripping
		/// leaves the inner text.
		/// </summary>
		private static readonly Regex _anyTag = new Regex(@"\[/?(b|i|u|quote|url|color)(=[^\[\]\r\n]*)?\]", Options);

		private static readonly Regex _bold = new Regex(@"\[b\](.*?)\[/b\]", Options);
		private static readonly Regex _italic = new Regex(@"\[i\](.*?)\[/i\]", Options);
		private static readonly Regex _underline = new Regex(@"\[u\](.*?)\[/u\]", Options);
		private static readonly Regex _quote = new Regex(@"\[quote\](.*?)\[/quote\]", Options);
		/// <summary>
		/// Colours are limited to #rgb, #rrggbb or a single word of letters.
		/// </summary>
		private static readonly Regex _color = new Regex(@"\[color=(#[0-9a-f]{3}|#[0-9a-f]{6}|[a-z]+)\](.*?)\[/color\]", Options);
		/// <summary>
		/// The URL may not contain brackets, quotes, angle brackets or whitespace.
		/// </summary>
		private static readonly Regex _url = new Regex(@"\[url\]([^\[\]""<>\s]+)\[/url\]", Options);

		public static string StripBBCode(this string s)
		{
			if (string.IsNullOrEmpty(s))
				return s ?? "";
			return _anyTag.Replace(s, "");
		}

		public static string BBCode2HTML(this string s, string baseUrl, bool htmlEncode)
		{
			if (string.IsNullOrEmpty(s))
				return "";

			// Encoding first turns any HTML in the input into plain text. Square brackets are not
			// encoded, so the tag patterns still match.
			s = HttpUtility.HtmlEncode(s);
			// The lazy .*? pairs each opening tag with the nearest closing one, and Singleline
			// lets a pair span lines.
			s = _bold.Replace(s, "<b>$1</b>");
			s = _italic.Replace(s, "<i>$1</i>");
			s = _underline.Replace(s, "<u>$1</u>");
			s = _quote.Replace(s, "<blockquote>$1</blockquote>");
			s = _color.Replace(s, "<span style=\"color:$1\">$2</span>");
			s = _url.Replace(s, "<a href=\"$1\">$1</a>");

			// Line breaks of any style become <br/>.
			return s.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "<br/>");
		}
	}
}
