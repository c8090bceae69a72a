/*
 * Sends one email to several recipients over SMTP, either on the caller's thread or on a
 * thread-pool thread. The constructor stores every setting and copies each attachment's content
 * into memory, so the caller may dispose its attachments before a background send runs. Each
 * recipient gets a separately built MailMessage with fresh attachment streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using System.Threading;

namespace NorviNix
{
	public class AsyncSendMail
	{
		/// <summary>
		/// Holds an attachment's bytes, name and media type apart from any stream.
		/// </summary>
		private class AttachmentData
		{
			public byte[] Content;
			public string Name;
			public string MediaType;
		}

		private readonly string _host;
		private readonly bool _auth;
		private readonly string _user;
		private readonly string _password;
		private readonly int _port;
		private readonly bool _ssl;
		private readonly string[] _to;
		private readonly string _from;
		private readonly string _fromName;
		private readonly string _subject;
		private readonly string _body;
		private readonly string _replyTo;
		private readonly bool _html;
		private readonly List<AttachmentData> _attachments = new List<AttachmentData>();

		public AsyncSendMail(string host, bool auth, string user, string password, int port, bool ssl,
			string[] to, string from, string fromName, string subject, string body, string replyTo,
			bool html, List<Attachment> attachments, bool sendSeparately)
		{
			_host = host;
			_auth = auth;
			_user = user;
			_password = password;
			_port = port;
			_ssl = ssl;
			_to = to;
			_from = from;
			_fromName = fromName;
			_subject = subject;
			_body = body;
			_replyTo = replyTo;
			_html = html;

			if (attachments != null)
				foreach (Attachment attachment in attachments)
					_attachments.Add(CopyAttachment(attachment));
		}

		public void SendSynchronously(bool suppressErrors)
		{
			// one message per recipient, so recipients do not see each other
			foreach (string address in _to)
			{
				// With suppressErrors a failure is logged and the next recipient is tried. Without
				// it, the first failure is rethrown and later recipients get nothing.
				try
				{
					Send(address);
				}
				catch (Exception ex)
				{
					if (!suppressErrors)
						throw;
					ExceptionHandler.LogException("Error sending email '" + _subject + "' to " + address, ex);
				}
			}
		}

		public void SendAsynchronously()
		{
			// Per-recipient errors are already logged because suppressErrors is true. The outer
			// catch covers anything else, such as a null recipient list, so nothing escapes on the
			// pool thread.
			ThreadPool.QueueUserWorkItem(delegate
			{
				try
				{
					SendSynchronously(true);
				}
				catch (Exception ex)
				{
					ExceptionHandler.LogException("Error sending email", ex);
				}
			});
		}

		private void Send(string recipient)
		{
			using (MailMessage message = new MailMessage())
			{
				// A display name, when given, is encoded as UTF-8.
				message.From = string.IsNullOrEmpty(_fromName)
					? new MailAddress(_from)
					: new MailAddress(_from, _fromName, Encoding.UTF8);
				message.To.Add(new MailAddress(recipient));
				if (!string.IsNullOrWhiteSpace(_replyTo))
					message.ReplyToList.Add(new MailAddress(_replyTo.Trim()));

				message.Subject = _subject ?? "";
				message.SubjectEncoding = Encoding.UTF8;
				message.Body = _body ?? "";
				message.BodyEncoding = new UTF8Encoding(false); //Encoding.UTF8 puts a byte-order mark before the body of a mail with attachments
				message.IsBodyHtml = _html;

				foreach (AttachmentData data in _attachments)
					message.Attachments.Add(new Attachment(new MemoryStream(data.Content), data.Name, data.MediaType));

				using (SmtpClient client = new SmtpClient(_host, _port))
				{
					client.EnableSsl = _ssl;
					client.DeliveryMethod = SmtpDeliveryMethod.Network;
					// Credentials are set only when auth is on, and a null user or password
					// becomes an empty string.
					if (_auth)
						client.Credentials = new NetworkCredential(_user ?? "", _password ?? "");
					client.Send(message);
				}
			}
		}

		private static AttachmentData CopyAttachment(Attachment attachment)
		{
			Stream stream = attachment.ContentStream;
			MemoryStream copy = new MemoryStream();
			if (stream != null)
			{
				// The stream is rewound before copying to get the whole content, and again
				// afterwards to leave the caller's stream at its start.
				if (stream.CanSeek)
					stream.Position = 0;
				stream.CopyTo(copy);
				if (stream.CanSeek)
					stream.Position = 0;
			}

			string mediaType = attachment.ContentType != null ? attachment.ContentType.MediaType : null;
			// A missing name falls back to "attachment", and a missing media type to
			// application/octet-stream.
			return new AttachmentData
			{
				Content = copy.ToArray(),
				Name = string.IsNullOrEmpty(attachment.Name) ? "attachment" : attachment.Name,
				MediaType = string.IsNullOrEmpty(mediaType) ? MediaTypeNames.Application.Octet : mediaType
			};
		}
	}
}
