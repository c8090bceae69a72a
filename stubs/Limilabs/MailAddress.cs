// Stand-in for the commercial mail library's address types (MailAddress, MailBox), handing on to MimeKit.
using System.Collections.Generic;

namespace Limilabs.Mail.Headers
{
	public abstract class MailAddress
	{
		public string Name { get; protected set; }

		public abstract IList<MailBox> GetMailboxes();
	}

	public class MailBox : MailAddress
	{
		public string Address { get; private set; }

		internal MailBox(MimeKit.MailboxAddress mailbox)
		{
			Name = mailbox.Name ?? "";
			Address = mailbox.Address ?? "";
		}

		public override IList<MailBox> GetMailboxes()
		{
			return new List<MailBox> { this };
		}
	}
}
