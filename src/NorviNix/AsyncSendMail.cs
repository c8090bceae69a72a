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
	/// <summary>
	/// One outgoing mail over SMTP (System.Net.Mail), sent now or in the background. Everything
	/// it needs, the attachment contents included, is copied when it is made, so it does not
	/// depend on the request or on the caller's attachment streams afterwards.
	/// </summary>
	public class AsyncSendMail
	{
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
		private readonly bool _sendSeparately;

		/// <param name="to">recipients; empty entries are left out, and with none left nothing is sent</param>
		/// <param name="fromName">display name of the sender, may be null</param>
		/// <param name="replyTo">reply-to address, may be null or ""</param>
		/// <param name="html">the body is HTML</param>
		/// <param name="attachments">may be null; their content is read now, the caller keeps the objects</param>
		/// <param name="sendSeparately">one message per recipient, so recipients do not see each
		/// other; otherwise one message to all of them</param>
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
			List<string> recipients = new List<string>();
			if (to != null)
				foreach (string address in to)
					if (!string.IsNullOrWhiteSpace(address))
						recipients.Add(address.Trim());
			_to = recipients.ToArray();
			_from = from;
			_fromName = fromName;
			_subject = subject;
			_body = body;
			_replyTo = replyTo;
			_html = html;
			_sendSeparately = sendSeparately;

			if (attachments != null)
				foreach (Attachment attachment in attachments)
					if (attachment != null)
						_attachments.Add(CopyAttachment(attachment));
		}

		/// <summary>
		/// Sends now. With suppressErrors false a failure is thrown to the caller; with true it
		/// is logged and sending goes on with the next recipient.
		/// </summary>
		public void SendSynchronously(bool suppressErrors)
		{
			if (_to.Length == 0)
				return;

			List<string[]> messages = new List<string[]>();
			if (_sendSeparately)
				foreach (string address in _to)
					messages.Add(new[] { address });
			else
				messages.Add(_to);

			foreach (string[] recipients in messages)
			{
				try
				{
					Send(recipients);
				}
				catch (Exception ex)
				{
					if (!suppressErrors)
						throw;
					ExceptionHandler.LogException("Error sending email '" + _subject + "' to " + string.Join(", ", recipients), ex);
				}
			}
		}

		/// <summary>
		/// Sends in the background and returns at once. Failures are logged.
		/// </summary>
		public void SendAsynchronously()
		{
			if (_to.Length == 0)
				return;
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

		private void Send(string[] recipients)
		{
			using (MailMessage message = new MailMessage())
			{
				message.From = string.IsNullOrEmpty(_fromName)
					? new MailAddress(_from)
					: new MailAddress(_from, _fromName, Encoding.UTF8);
				foreach (string address in recipients)
					message.To.Add(new MailAddress(address));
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
					if (_auth)
						client.Credentials = new NetworkCredential(_user ?? "", _password ?? "");
					client.Send(message);
				}
			}
		}

		/// <summary>
		/// The whole content of an attachment, read from the start of its stream; the stream is
		/// left at its start again, so the caller can hand the same attachment on once more.
		/// </summary>
		private static AttachmentData CopyAttachment(Attachment attachment)
		{
			Stream stream = attachment.ContentStream;
			MemoryStream copy = new MemoryStream();
			if (stream != null)
			{
				if (stream.CanSeek)
					stream.Position = 0;
				stream.CopyTo(copy);
				if (stream.CanSeek)
					stream.Position = 0;
			}

			string mediaType = attachment.ContentType != null ? attachment.ContentType.MediaType : null;
			return new AttachmentData
			{
				Content = copy.ToArray(),
				Name = string.IsNullOrEmpty(attachment.Name) ? "attachment" : attachment.Name,
				MediaType = string.IsNullOrEmpty(mediaType) ? MediaTypeNames.Application.Octet : mediaType
			};
		}
	}
}
