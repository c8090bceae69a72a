// Stand-in for the commercial mail library's MailBuilder, handing on to MimeKit's parser.
using System.IO;
using System.Text;

namespace Limilabs.Mail
{
	public class MailBuilder
	{
		public IMail CreateFromEml(string eml)
		{
			using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(eml)))
				return new MimeKitMail(MimeKit.MimeMessage.Load(stream));
		}
	}
}
