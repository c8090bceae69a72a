/*
 * Fetches incoming mail over IMAP or POP3 with MailKit, at most five messages per call, and wraps
 * each as an IMail. IsUselessMessage screens out automated mail by its headers and sender.
 * GetEmailBBCodeBody reduces a message to plain text, falling back to the HTML body rendered by
 * HtmlToText, and can cut off quoted replies. GetAttachmentsFromMessage copies attachments out as
 * file name and bytes. TestImap and TestPop3 only connect, log in and disconnect, to check server
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Limilabs.Mail;
using Limilabs.Mail.Headers;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Pop3;
using MailKit.Search;
using MailKit.Security;
using MimeKit.Text;

namespace NorviNix
{
	public class EmailAttachment
	{
		public string FileName { get; set; }
		public byte[] FileData { get; set; }
	}

	public static class EmailProcessingHelpers
	{
		private const int BatchSize = 5;

		/// <summary>
		/// Any type other than IMAP is handled as POP3. IMAP leaves the messages on the server but
		/// flags them Seen, so the next call's unseen search moves past them. POP3 deletes what it
		/// fetched instead.
		/// </summary>
		public static IEnumerable<IMail> GetNext5Emails(ServerType type, string host, int port, bool ssl, string login, string password)
		{
			var result = new List<IMail>();
			if (type == ServerType.IMAP)
			{
				using (var client = new ImapClient())
				{
					client.Connect(host, port, GetSocketOptions(ssl));
					client.Authenticate(login, password);
					client.Inbox.Open(FolderAccess.ReadWrite);
					// Sorting by UID takes the oldest unseen first; for example, unseen UIDs 9, 3,
					// 7, 12, 5, 4 give the batch 3, 4, 5, 7, 9.
					var uids = client.Inbox.Search(SearchQuery.NotSeen).OrderBy(u => u.Id).Take(BatchSize).ToList();
					foreach (var uid in uids)
						result.Add(new MimeKitMail(client.Inbox.GetMessage(uid)));
					if (uids.Count > 0)
						client.Inbox.AddFlags(uids, MessageFlags.Seen, true);
					client.Disconnect(true);
				}
			}
			else
			{
				using (var client = new Pop3Client())
				{
					client.Connect(host, port, GetSocketOptions(ssl));
					client.Authenticate(login, password);
					int count = Math.Min(client.Count, BatchSize);
					for (int i = 0; i < count; i++)
						result.Add(new MimeKitMail(client.GetMessage(i)));
					// The indexes are zero-based, so this marks exactly the messages 0 to count-1
					// that were just fetched.
					if (count > 0)
						client.DeleteMessages(0, count);
					client.Disconnect(true); //QUIT commits the deletions
				}
			}
			return result;
		}

		public static bool IsUselessMessage(IMail msg)
		{
			HeaderCollection headers = msg.Headers;

			string autoSubmitted = headers["Auto-Submitted"];
			// Only the first token before any ';' counts, so "no" (with or without parameters)
			// means a human sender, while any other value, such as "auto-replied", marks the
			// message as automated.
			if (autoSubmitted != null && !autoSubmitted.Split(';')[0].Trim().Equals("no", StringComparison.OrdinalIgnoreCase))
				return true;

			string precedence = (headers["Precedence"] ?? "").Trim().ToLowerInvariant();
			if (precedence == "bulk" || precedence == "junk" || precedence == "list")
				return true;

			if (headers["X-Autoreply"] != null || headers["X-Autorespond"] != null)
				return true;

			if ((headers["Return-Path"] ?? "").Trim() == "<>") //null sender: bounces and auto-replies
				return true;

			if ((headers["Content-Type"] ?? "").Trim().StartsWith("multipart/report", StringComparison.OrdinalIgnoreCase))
				return true;

			// This also guards the From[0] access below against a message with no sender.
			if (msg.From.Count == 0 || string.IsNullOrEmpty(msg.From[0].Address))
				return true;

			// Only the local part is compared, so a mailer-daemon or postmaster at any domain is
			// caught.
			string localPart = msg.From[0].Address.Split('@')[0].ToLowerInvariant();
			if (localPart == "mailer-daemon" || localPart == "postmaster")
				return true;

			return false;
		}

		/// <summary>
		/// Line endings are unified to \n before splitting. With removeQuotedReplies, reading stops
		/// at an "Original Message" divider or at an "On ... wrote:" attribution, and lines
		/// beginning with "&gt;" are dropped.
		/// </summary>
		public static string GetEmailBBCodeBody(IMail msg, bool removeQuotedReplies)
		{
			string text = msg.Text;
			if (string.IsNullOrWhiteSpace(text))
				text = HtmlToText(msg.Html ?? "");

			var lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
			var result = new StringBuilder();
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i];
				if (removeQuotedReplies)
				{
					string trimmed = line.Trim();
					if (Regex.IsMatch(trimmed, @"^-{2,}\s*Original Message\s*-{2,}$", RegexOptions.IgnoreCase))
						break;
					// The check looks one line ahead because an attribution like "On <date>,
					// <name>" can wrap, leaving "wrote:" on the following line.
					if (trimmed.StartsWith("On ") && (trimmed.EndsWith("wrote:") || (i + 1 < lines.Length && lines[i + 1].Trim().EndsWith("wrote:"))))
						break;
					if (trimmed.StartsWith(">"))
						continue;
				}
				result.Append(line.TrimEnd()).Append('\n');
			}
			// Three or more newlines collapse to one blank line; for example, "a\n\n\n\nb" becomes
			// "a\n\nb".
			return Regex.Replace(result.ToString(), @"\n{3,}", "\n\n").Trim();
		}

		/// <summary>
		/// Walks MimeKit's HtmlTokenizer tokens. Opening li and any br add a newline. Block tags
		/// (p, div, tr, table, blockquote, hr, h1 to h6), whether opening or closing, add a blank
		/// line, and table cells add a space. Any text between an opening script, style, head or
		/// title tag and its matching end tag is dropped.
		/// </summary>
		private static string HtmlToText(string html)
		{
			var sb = new StringBuilder();
			var tokenizer = new HtmlTokenizer(new System.IO.StringReader(html));
			HtmlToken token;
			string skipUntil = null; //inside <script>, <style>, <head>
			while (tokenizer.ReadNextToken(out token))
			{
				if (token.Kind == HtmlTokenKind.Tag)
				{
					var tag = (HtmlTagToken)token;
					string name = tag.Name.ToLowerInvariant();
					if (skipUntil != null)
					{
						if (tag.IsEndTag && name == skipUntil)
							skipUntil = null;
						continue;
					}
					// A self-closing tag such as <script/> starts no skipping, since no end tag
					// will follow to stop it.
					if (!tag.IsEndTag && !tag.IsEmptyElement && (name == "script" || name == "style" || name == "head" || name == "title"))
						skipUntil = name;
					else if (name == "br" || (!tag.IsEndTag && name == "li"))
						sb.Append('\n');
					else if (name == "p" || name == "div" || name == "tr" || name == "table" || name == "blockquote" || name == "hr" || Regex.IsMatch(name, "^h[1-6]$"))
						sb.Append("\n\n");
					else if (name == "td" || name == "th")
						sb.Append(' ');
				}
				else if (token.Kind == HtmlTokenKind.Data && skipUntil == null)
				{
					// Whitespace inside a text run collapses to one space, and leading space is
					// dropped at the start of the output or of a line.
					string data = Regex.Replace(((HtmlDataToken)token).Data, @"\s+", " ");
					if (sb.Length == 0 || sb[sb.Length - 1] == '\n')
						data = data.TrimStart();
					sb.Append(data);
				}
			}
			// Non-breaking spaces become plain spaces. Spaces and tabs around each newline are
			// then removed, and remaining runs of two or more collapse to one.
			string text = Regex.Replace(sb.ToString().Replace('\u00a0', ' '), @"[ \t]*\n[ \t]*", "\n");
			text = Regex.Replace(text, @"[ \t]{2,}", " ");
			return Regex.Replace(text, @"\n{3,}", "\n\n").Trim();
		}

		public static IEnumerable<EmailAttachment> GetAttachmentsFromMessage(IMail msg)
		{
			// The Attachments getter decodes the parts anew on each access, so ToList materialises
			// the result once for repeated enumeration.
			return msg.Attachments.Select(a => new EmailAttachment { FileName = a.FileName, FileData = a.Data }).ToList();
		}

		public static void TestImap(string host, int port, string login, string password, bool ssl)
		{
			using (var client = new ImapClient())
			{
				client.Connect(host, port, GetSocketOptions(ssl));
				client.Authenticate(login, password);
				client.Disconnect(true);
			}
		}

		public static void TestPop3(string host, int port, string login, string password, bool ssl)
		{
			using (var client = new Pop3Client())
			{
				client.Connect(host, port, GetSocketOptions(ssl));
				client.Authenticate(login, password);
				client.Disconnect(true);
			}
		}

		/// <summary>
		/// Every line ending becomes \r\n, including \n, \r\n, \r\r\n and a lone \r; for example,
		/// "a\nb\rc" becomes "a\r\nb\r\nc".
		/// </summary>
		public static string PrepareEmailForParsing(string message)
		{
			return Regex.Replace(message, @"\r*\n|\r", "\r\n");
		}

		private static SecureSocketOptions GetSocketOptions(bool ssl)
		{
			// With MailKit, None means no TLS at all, not even STARTTLS; true means TLS from the
			// moment of connecting.
			return ssl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None;
		}
	}
}
