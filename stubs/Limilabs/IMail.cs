// Stand-in for the commercial mail library's message type (IMail), handing on to MimeKit's MimeMessage.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Limilabs.Mail.Headers;
using Limilabs.Mail.MIME;

namespace Limilabs.Mail
{
	public interface IMail
	{
		IList<MailBox> From { get; }
		// Recipients; a group address is given as its member mailboxes.
		IList<MailAddress> To { get; }
		string Subject { get; }
		HeaderCollection Headers { get; }
		// The text/plain body, or null when there is none.
		string Text { get; }
		// The text/html body, or null when there is none.
		string Html { get; }
		IList<MimeData> Attachments { get; }
	}

	internal class MimeKitMail : IMail
	{
		private readonly MimeKit.MimeMessage _message;

		public MimeKitMail(MimeKit.MimeMessage message)
		{
			_message = message;
			From = message.From.Mailboxes.Select(m => new MailBox(m)).ToList();
			To = message.To.Mailboxes.Select(m => (MailAddress)new MailBox(m)).ToList();
			//MimeKit keeps the top-level Content-* headers on the body part; the collection shows them with the others
			Headers = new HeaderCollection(message.Body == null ? message.Headers : message.Headers.Concat(message.Body.Headers));
		}

		public IList<MailBox> From { get; private set; }
		public IList<MailAddress> To { get; private set; }
		public HeaderCollection Headers { get; private set; }

		public string Subject
		{
			get { return _message.Subject ?? ""; }
		}

		public string Text
		{
			get { return _message.TextBody; }
		}

		public string Html
		{
			get { return _message.HtmlBody; }
		}

		// Parts marked as attachments or carrying a file name, and attached messages.
		public IList<MimeData> Attachments
		{
			get
			{
				var list = new List<MimeData>();
				foreach (var entity in _message.BodyParts)
				{
					using (var ms = new MemoryStream())
					{
						var part = entity as MimeKit.MimePart;
						if (part != null && part.Content != null && (part.IsAttachment || !string.IsNullOrEmpty(part.FileName)))
						{
							part.Content.DecodeTo(ms);
							list.Add(new MimeData(string.IsNullOrEmpty(part.FileName) ? "attachment" : part.FileName, ms.ToArray()));
						}
						var attached = entity as MimeKit.MessagePart;
						if (attached != null && attached.Message != null)
						{
							attached.Message.WriteTo(ms);
							list.Add(new MimeData(attached.ContentDisposition?.FileName ?? "message.eml", ms.ToArray()));
						}
					}
				}
				return list;
			}
		}
	}
}
